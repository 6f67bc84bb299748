/*
 * Gift of mana from another user, filed in the common group. It holds the sender uid and title and
 * starts as takeable.
 */
using LitJson;
using UnityEngine;
using Utils.JSON;

namespace Data.Messages
{
    public class ManaGiftMessage : AbstractMessage
    {
        public string uid;
        public string title;
        public bool canTake;

        public ManaGiftMessage(JsonData obj) : base(obj, MessageGroup.COMMON)
        {
            uid = JSONHelper.GetStringParam(obj, "uid");
            
            // A missing title becomes "-", so the title is never null.
            title = JSONHelper.GetStringParam(obj, "title", null);
            if (title == null)
                title = "-";

            canTake = true;
        }

        /// <summary>
        /// No list item object is produced for this message.
        /// </summary>
        public override GameObject createMessageItem()
        {
            return null;
        }
    }
}
