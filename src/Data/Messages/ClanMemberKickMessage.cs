/*
 * Kick message with no fields or behaviour beyond the base clan message.
 */
using LitJson;

namespace Data.Messages
{
    public class ClanMemberKickMessage : AbstractClanMessage
    {
        public ClanMemberKickMessage(JsonData obj) : base(obj) {}
    }
}
