/*
 * Attack message in the common group whose revenge property always returns true.
 */
using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    public class RevengeMessage : AbstractAttackMessage
    {
        public override bool revenge
        {
            get { return true; }
        }

        public RevengeMessage(JsonData obj) : base(obj, MessageGroup.COMMON)
        {}
    }
}
