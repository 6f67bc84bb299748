/*
 * Fans each analytics call out to two backends so one IAnalyticsController can report to both;
 * every method forwards its arguments unchanged to backend1 and then to backend2.
 */
using System.Collections.Generic;

namespace Analytics
{
    public class ComboAnalytcis : IAnalyticsController
    {
        private readonly List<IAnalyticsController> _backends;

        public ComboAnalytcis(IAnalyticsController backend1, IAnalyticsController backend2)
        {
            // Neither backend is checked for null here; a null one makes every Track call throw
            // when the loop reaches it, after earlier backends have already been called.
            _backends = new List<IAnalyticsController> {backend1, backend2};
        }

        public void TrackLaunch()
        {
            // An exception from the first backend ends the loop, so the second one misses that
            // event.
            foreach (var backend in _backends)
            {
                backend.TrackLaunch();
            }
        }

        public void TrackFirstLaunch()
        {
            foreach (var backend in _backends)
            {
                backend.TrackFirstLaunch();
            }
        }

        public void TrackAnotherLaunch()
        {
            foreach (var backend in _backends)
            {
                backend.TrackAnotherLaunch();
            }
        }

        public void TrackTutorialComplete()
        {
            foreach (var backend in _backends)
            {
                backend.TrackTutorialComplete();
            }
        }

        public void TrackPurchase(string productId, string currency, decimal value)
        {
            foreach (var backend in _backends)
            {
                backend.TrackPurchase(productId, currency, value);
            }
        }

        public void TrackFacebookConnect()
        {
            foreach (var backend in _backends)
            {
                backend.TrackFacebookConnect();
            }
        }
    }
}
