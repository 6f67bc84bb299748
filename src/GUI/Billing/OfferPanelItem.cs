/*
 * One offer tile bound to a store product id set in the inspector. After billing initializes,
 * InitAfterBilling shows the localized price when a text is assigned and marks the tile
 * purchasable. OnBuyClick then starts the purchase with no discount and closes the current window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

namespace GUI.Billing
{
    public class OfferPanelItem : MonoBehaviour
    {
        [SerializeField]
        private String _offerId;
        [SerializeField]
        private Text _priceText;

        public String OfferId => _offerId;

        public bool OptionAvailable { get; private set; }

        public void InitAfterBilling()
        {
            var product = Singleton<global::Billing.BillingManager>.Instance.Products.WithID(_offerId);
            if (product == null)
            {
                // An unknown product leaves OptionAvailable false, so clicks do nothing.
                return;
            }

            if (_priceText != null)
            {
                _priceText.text = product.metadata.localizedPriceString;
            }

            OptionAvailable = true;
        }

        public void OnBuyClick()
        {
            if (!OptionAvailable)
            {
                return;
            }

            AudioManager.Instance.PlayClick();
            // Unlike BuyRealPanelItem, this passes a discount of zero.
            Singleton<global::Billing.BillingManager>.Instance.InitiatePurchase(_offerId, 0);
            WindowManager.Instance.CloseWindow();
        }
    }
}
