/*
 * Implements every IAnalyticsController method with an empty body, giving callers an analytics
 * controller that sends nothing and ignores all arguments.
 */
namespace Analytics
{
    public class FakeAnalytics : IAnalyticsController
    {
        public void TrackLaunch()
        {
        }

        public void TrackFirstLaunch()
        {
        }

        public void TrackAnotherLaunch()
        {
        }

        public void TrackTutorialComplete()
        {
        }

        public void TrackPurchase(string productId, string currency, decimal value)
        {
        }

        public void TrackFacebookConnect()
        {
        }
    }
}
