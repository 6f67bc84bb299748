/*
 * Reports launches, tutorial completion, purchases and Facebook logins to AppsFlyer, setting up
 * the SDK in the constructor; first and repeated launches send nothing here.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Analytics
{
    public class AppsFlyerAnalytics : IAnalyticsController
    {
        private const string AppsFlyerKey = "YOUR_APPSFLYER_DEV_KEY";
        private const string AppleAppId = "YOUR_APPLE_APP_ID";
        private const string AndroidAppId = "YOUR_ANDROID_APP_ID";

        public AppsFlyerAnalytics()
        {
            // The app id is set before init, and init comes before conversion data loading, all
            // ahead of any tracking call made through this instance.
            AppsFlyer.setAppID(AndroidAppId);
            AppsFlyer.init(AppsFlyerKey);
            AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks");
        }

        public void TrackLaunch()
        {
            AppsFlyer.trackAppLaunch();
        }

        public void TrackFirstLaunch()
        {
        }

        public void TrackAnotherLaunch()
        {
        }

        public void TrackTutorialComplete()
        {
            AppsFlyer.trackRichEvent("tutorial_complete", new Dictionary<string, string>());
        }

        public void TrackPurchase(string productId, string currency, decimal value)
        {
            // The customer id is set again on every purchase, joining GlobalParams.BASE_NETWORK_ID
            // and GlobalParams.UserId with a colon; the product id is not sent, and the amount
            // uses four decimals in en-US format, so 2.99 becomes "2.9900".
            AppsFlyer.setCustomerUserID(GlobalParams.BASE_NETWORK_ID + ":" + GlobalParams.UserId);

            var eventParams = new Dictionary<string, string>
            {
                {"af_currency", currency},
                {"af_revenue", value.ToString("F4", CultureInfo.CreateSpecificCulture("en-US"))},
                {"af_quantity", "1"}
            };

            AppsFlyer.trackRichEvent("af_purchase", eventParams);
        }

        public void TrackFacebookConnect()
        {
            AppsFlyer.trackRichEvent("facebook_login", new Dictionary<string, string>());
        }
    }
}
