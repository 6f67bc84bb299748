// Stand-in for UnityEngine.Analytics (Unity Analytics): each event is logged and kept in Sent; nothing leaves the machine.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        // Every event sent so far, as "name key=value ...", oldest first.
        public static readonly List<string> Sent = new List<string>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) =>
            Record(customEventName + (eventData == null ? "" : " " + string.Join(" ", eventData.Select(p => p.Key + "=" + p.Value))));

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature, bool usingIAPService) =>
            Record("transaction productId=" + productId + " amount=" + amount.ToString(CultureInfo.InvariantCulture) + " currency=" + currency + " receipt=" + receiptPurchaseData);

        private static AnalyticsResult Record(string line)
        {
            lock (Sent) Sent.Add(line);
            Debug.Log("[Analytics] " + line);
            return AnalyticsResult.Ok;
        }
    }
}
