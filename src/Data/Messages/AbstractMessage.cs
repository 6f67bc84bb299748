using LitJson;
using UnityEngine;
using Utils.JSON;

namespace Data.Messages
{
    /// <summary>
    /// One inbox message: its kind (the "t" field), the group it is counted in and its unix time.
    /// The hooks do nothing unless a message kind overrides them.
    /// </summary>
    public abstract class AbstractMessage
    {
        public string type { get; protected set; }

        public string group { get; protected set; }

        public int time { get; protected set; }

        protected AbstractMessage(JsonData obj, string group)
        {
            this.group = group;
            type = JSONHelper.GetStringParam(obj, "t");
            time = JSONHelper.GetIntParamAuto(obj, "time");
        }

        /// <summary>
        /// initial is true for the messages of the load reply, false for those that arrive later.
        /// </summary>
        public virtual void onMessageReceived(bool initial)
        {
        }

        public virtual bool canOpen()
        {
            return false;
        }

        public virtual void onOpen()
        {
        }

        public virtual GameObject createMessageItem()
        {
            return null;
        }
    }
}
