using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    /// <summary>
    /// A membership event filed in the clan group, naming the player (uid, title) it is about.
    /// </summary>
    public abstract class AbstractClanMemberMessage : AbstractMessage
    {
        public string uid { get; protected set; }

        public string title { get; protected set; }

        protected AbstractClanMemberMessage(JsonData obj) : base(obj, MessageGroup.CLAN)
        {
            uid = JSONHelper.GetStringParamAuto(obj, "uid");
            title = JSONHelper.GetStringParamAuto(obj, "title");
        }
    }
}
