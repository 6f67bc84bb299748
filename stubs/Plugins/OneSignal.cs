// Stand-in for the OneSignal push SDK for Unity (global namespace). No push service here: the device id is made
// here (a new Guid, kept for the process), there is no push token, tags live in memory, callbacks run at once.
using System;
using System.Collections.Generic;

public class OSNotificationOpenedResult
{
}

public static class OneSignal
{
    public delegate void IdsAvailableCallback(string playerID, string pushToken);
    public delegate void NotificationOpened(OSNotificationOpenedResult result);
    public delegate void TagsReceived(Dictionary<string, object> tags);

    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }

    public class UnityBuilder
    {
        public string appID;
        public NotificationOpened notificationOpenedDelegate;

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            notificationOpenedDelegate = inNotificationOpenedDelegate;
            return this;
        }

        public void EndInit()
        {
            Console.WriteLine("[OneSignal] init " + appID);
        }
    }

    private static readonly string UserId = Guid.NewGuid().ToString();

    /// <summary>Tags sent with SendTag so far.</summary>
    public static readonly Dictionary<string, object> Tags = new Dictionary<string, object>();

    public static OSInFocusDisplayOption inFocusDisplayType { get; set; }

    public static UnityBuilder StartInit(string appID)
    {
        return new UnityBuilder { appID = appID };
    }

    public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
    {
        inIdsAvailableDelegate(UserId, null);
    }

    public static void GetTags(TagsReceived inTagsReceivedDelegate)
    {
        inTagsReceivedDelegate(new Dictionary<string, object>(Tags));
    }

    public static void SendTag(string tagName, string tagValue)
    {
        Tags[tagName] = tagValue;
        Console.WriteLine("[OneSignal] tag " + tagName + "=" + tagValue);
    }
}
