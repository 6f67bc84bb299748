namespace Analytics
{
    /// <summary>
    /// Analytics backend: launch, tutorial, purchase and Facebook events.
    /// </summary>
    public interface IAnalyticsController
    {
        void TrackLaunch();

        void TrackFirstLaunch();

        void TrackAnotherLaunch();

        void TrackTutorialComplete();

        void TrackPurchase(string productId, string currency, decimal value);

        void TrackFacebookConnect();
    }
}
