/*
 * Wraps another IAnalyticsController and uses PlayerPrefs keys to tell a first launch from later
 * ones and to report tutorial completion only once while those preferences are kept; other calls
 * pass straight through.
 */
using System;
using UnityEngine;

namespace Analytics
{
    public class DecisionMaker : IAnalyticsController
    {
        private const string FirstLaunch = "first_launch";
        private const string TutorialComplete = "tutorial_complete";

        private readonly IAnalyticsController _backend;

        public DecisionMaker(IAnalyticsController backend)
        {
            _backend = backend;
        }

        public void TrackLaunch()
        {
            _backend.TrackLaunch();

            // Every launch is forwarded first; the key is then saved before TrackFirstLaunch so
            // later launches take the other branch.
            if (!PlayerPrefs.HasKey(FirstLaunch))
            {
                PlayerPrefs.SetString(FirstLaunch, GetDateTimeNowStr());
                PlayerPrefs.Save();
                TrackFirstLaunch();
            }
            else
            {
                TrackAnotherLaunch();
            }
        }

        public void TrackFirstLaunch()
        {
            _backend.TrackFirstLaunch();
        }

        public void TrackAnotherLaunch()
        {
            _backend.TrackAnotherLaunch();
        }

        public void TrackTutorialComplete()
        {
            // Once the key exists, later calls return early and the backend never hears about the
            // tutorial again.
            if (PlayerPrefs.HasKey(TutorialComplete))
            {
                return;
            }
            PlayerPrefs.SetString(TutorialComplete, GetDateTimeNowStr());
            PlayerPrefs.Save();

            _backend.TrackTutorialComplete();
        }

        public void TrackPurchase(string productId, string currency, decimal value)
        {
            _backend.TrackPurchase(productId, currency, value);
        }

        public void TrackFacebookConnect()
        {
            _backend.TrackFacebookConnect();
        }

        /// <summary>
        /// The stored value is a UTC ISO 8601 timestamp with milliseconds; the code only checks
        /// that the key exists.
        /// </summary>
        private static string GetDateTimeNowStr()
        {
            return DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'");
        }
    }
}
