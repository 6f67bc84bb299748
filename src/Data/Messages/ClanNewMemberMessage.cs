/*
 * New-member message that inherits all parsing and behaviour from its base.
 */
using LitJson;

namespace Data.Messages
{
    public class ClanNewMemberMessage : AbstractClanMemberMessage
    { 
        public ClanNewMemberMessage(JsonData obj) : base(obj) {}
    }
}
