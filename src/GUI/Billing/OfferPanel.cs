/*
 * Personal-offer window holding a fixed set of OfferPanelItem tiles. Until the wait completes,
 * OnShow waits behind the please-wait overlay for BillingManager to initialize, then fills each
 * tile's price. ShowOffer activates only the tiles whose OfferId matches the given id.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;

namespace GUI.Billing
{
    public class OfferPanel : AbstractWindow
    {
        [SerializeField]
        private OfferPanelItem[] _offers;
        [SerializeField]
        private WindowTitle _windowTitlePrefab;

        // priv
        private WindowTitle _windowTitle;
        /// <summary>
        /// Set at the end of the wait coroutine; once it is true, OnShow skips the wait.
        /// </summary>
        private bool _isPricesFilled;

        public override void OnCreate()
        {
            base.OnCreate();

            _windowTitle = Instantiate(_windowTitlePrefab, transform, false);
            _windowTitle.Text = Strings.Get("PERSONAL_OFFER_TITLE");
            _windowTitle.addCloseListener(HandlerCloseButtonClick);
        }

        public override void OnShow()
        {
            if (!_isPricesFilled)
            {
                StartCoroutine(WaitForBillingInitialization());
            }
        }

        private IEnumerator WaitForBillingInitialization()
        {
            GameGUI.Instance.isPleaseWaitShown = true;
            while (!Singleton<global::Billing.BillingManager>.Instance.Initialized)
            {
                yield return new WaitForSeconds(0.1f);
            }

            foreach (var item in _offers)
            {
                item.InitAfterBilling();
            }

            GameGUI.Instance.isPleaseWaitShown = false;

            _isPricesFilled = true;
        }

        public void ShowOffer(String offerId)
        {
            foreach (var item in _offers)
            {
                // Every tile with a matching id is shown and the rest are hidden; an unknown id
                // hides all tiles.
                item.gameObject.SetActive(item.OfferId == offerId);
            }
        }
    }
}
