/*
 * A named bucket of messages with an unread counter. The common and clan ids are the group names
 * that messages pass to their base constructor.
 */
using System.Collections.Generic;

namespace Data.Messages
{
    public class MessageGroup
    {
        public const string COMMON = "common";
        public const string CLAN = "clan";
        
        public string id { get; protected set; }
        
        /// <summary>
        /// Starts at 0. addNewMessage does not change it, so callers keep it in step.
        /// </summary>
        public int unreadedMessages { get; set; }
        
        public List<AbstractMessage> messages;

        public MessageGroup(string id)
        {
            this.id = id;
            
            messages = new List<AbstractMessage>();

            unreadedMessages = 0;
        }
        
        /// <summary>
        /// Appends in arrival order with no duplicate check.
        /// </summary>
        public void addNewMessage(AbstractMessage message)
        {
            messages.Add(message);
        }
    }
}
