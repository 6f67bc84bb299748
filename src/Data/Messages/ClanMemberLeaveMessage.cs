/*
 * Member-leave message that inherits all parsing and behaviour from its base.
 */
using LitJson;

namespace Data.Messages
{
    public class ClanMemberLeaveMessage : AbstractClanMemberMessage
    {
        public ClanMemberLeaveMessage(JsonData obj) : base(obj) {}
    }
}
