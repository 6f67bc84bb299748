/*
 * Holds the personal offers the server makes available and shows one of them at random. Initialize
 * must run first, because ReInitialize and ParseOffersData use the list it creates.
 * ParseOffersData appends to the list, so ReInitialize is what clears the offers from an earlier
 * response.
 */
using System;
using System.Collections.Generic;
using Inventory;
using LitJson;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Billing
{
    /// <summary>
    /// Links an offer id with its App Store product id.
    /// </summary>
    public class Offer : BillingItem
    {
        public string OfferId;

        public Offer(string offerId, string appleProductId)
        {
            OfferId = offerId;
            AppleProductId = appleProductId;
        }
    }

    /// <summary>
    /// Start and duration are kept as the server sends them; nothing here checks whether an offer
    /// has expired.
    /// </summary>
    public class AvailableOffer
    {
        public AvailableOffer(string offerId, int offerStarted, int offerDuration)
        {
            OfferId = offerId;
            OfferStarted = offerStarted;
            OfferDuration = offerDuration;
        }

        public string OfferId { get; private set; }
        public int OfferStarted { get; private set; }
        public int OfferDuration { get; private set; }
    }

    public class OffersManager : Singleton<OffersManager>
    {
        private List<AvailableOffer> _availableOffers;

        public bool Verbose;

        public OffersManager()
        {
            
        }
        
        public void Initialize()
        {
            _availableOffers = new List<AvailableOffer>();
        }

        public void ReInitialize()
        {
            Log("reInitialize");
            _availableOffers.Clear();
        }

        public void ParseOffersData(JsonData response)
        {
            Log("parsing offers data");

            if (!response.Keys.Contains("available_offers"))
            {
                Log("offers data not found");
                return;
            }

            var offersData = response["available_offers"];
            var offerIds = offersData.Keys;

            foreach (var offerId in offerIds)
            {
                Log($@"adding available offer {offerId}");
                // Each key under available_offers is an offer id whose object must carry integer
                // started and duration fields.
                var offerStarted = (int)offersData[offerId]["started"];
                var offerDuration = (int)offersData[offerId]["duration"];
                _availableOffers.Add(new AvailableOffer(offerId, offerStarted, offerDuration));
            }
        }

        public void TryShowRandomOffer()
        {
            Log("trying to show random offer");
            if (_availableOffers == null || _availableOffers.Count == 0)
            {
                return;
            }

            // Unity's integer Random.Range excludes the upper bound, so any index from 0 to Count
            // - 1 can be picked.
            var randomOffer = _availableOffers[Random.Range(0, _availableOffers.Count)];
            Log($@"show offer {randomOffer.OfferId}");
            GameGUI.Instance.ShowPersonalOffer(randomOffer.OfferId);
        }

        private void Log(string message)
        {
            // Messages are logged only when Verbose is set.
            if (!Verbose)
            {
                return;
            }
            Debug.Log("Offers manager: " + message);
        }
    }
}
