using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    /// <summary>
    /// A clan event filed in the clan group, naming the clan it is about.
    /// </summary>
    public abstract class AbstractClanMessage : AbstractMessage
    {
        public string clan_id { get; protected set; }

        public string clan_name { get; protected set; }

        public string clan_icon { get; protected set; }

        public int clan_level { get; protected set; }

        protected AbstractClanMessage(JsonData obj) : base(obj, MessageGroup.CLAN)
        {
            clan_id = JSONHelper.GetStringParamAuto(obj, "clan_id");
            clan_name = JSONHelper.GetStringParamAuto(obj, "clan_name");
            clan_icon = JSONHelper.GetStringParamAuto(obj, "clan_icon");
            clan_level = JSONHelper.GetIntParamAuto(obj, "clan_level");
        }
    }
}
