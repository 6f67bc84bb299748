/*
 * Reports game events to AppMetrica by sending a fixed event name for each IAnalyticsController
 * call, and for purchases a parameter dictionary with the product, currency and amount.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Analytics
{
    public class AppmetricaAnalytics : IAnalyticsController
    {
        /// <summary>
        /// Names sent as the event identifier for each tracked action.
        /// </summary>
        private const string EventLaunch = "LAUNCH";
        private const string EventFirstLaunch = "FIRST_LAUNCH";
        private const string EventAnotherLaunch = "ANOTHER_LAUNCH";
        private const string EventTutorialComplete = "TUTORIAL_COMPLETE";
        private const string EventPurchase = "PURCHASE";
        private const string EventFacebookLogin = "FACEBOOK_LOGIN";

        public void TrackLaunch()
        {
            AppMetrica.Instance.ReportEvent(EventLaunch);
        }

        public void TrackFirstLaunch()
        {
            AppMetrica.Instance.ReportEvent(EventFirstLaunch);
        }

        public void TrackAnotherLaunch()
        {
            AppMetrica.Instance.ReportEvent(EventAnotherLaunch);
        }

        public void TrackTutorialComplete()
        {
            AppMetrica.Instance.ReportEvent(EventTutorialComplete);
        }

        public void TrackPurchase(string productId, string currency, decimal value)
        {
            // The amount is written with four decimals in the en-US culture, so 1.5 becomes
            // "1.5000" with a period as separator whatever the device locale is; the product id
            // and currency go through unchanged.
            var eventParams = new Dictionary<string, object>
            {
                {"product", productId},
                {"currency", currency},
                {"value", value.ToString("F4", CultureInfo.CreateSpecificCulture("en-US"))}
            };

            AppMetrica.Instance.ReportEvent(EventPurchase, eventParams);
        }

        public void TrackFacebookConnect()
        {
            AppMetrica.Instance.ReportEvent(EventFacebookLogin);
        }
    }
}
