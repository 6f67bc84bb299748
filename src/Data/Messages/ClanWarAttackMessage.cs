/*
 * Attack message filed in the common group that also carries the war id from the JSON "war" key.
 */
using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    public class ClanWarAttackMessage : AbstractAttackMessage
    {
        public string war;

        public ClanWarAttackMessage(JsonData obj) : base(obj, MessageGroup.COMMON)
        {
            war = JSONHelper.GetStringParam(obj, "war");
        }
    }
}
