/*
 * Clan message that adds the role string read from the JSON "role" key to the base clan fields.
 */
using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    public class ClanSetRoleMessage : AbstractClanMessage
    { 
        public string role;
        
        public ClanSetRoleMessage(JsonData obj) : base(obj) 
        {
            role = JSONHelper.GetStringParam(obj, "role");
        }
    }
}
