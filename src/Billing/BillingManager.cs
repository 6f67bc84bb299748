/*
 * Runs in-app purchases through Unity Purchasing, with the game server deciding what each purchase
 * grants. Initialize registers every purchase option and offer as a consumable product. After
 * OnInitialized, InitiatePurchase shows a wait indicator and remembers the product and discount.
 * ProcessPurchase sends the receipt to the server and leaves the transaction pending. Only an "ok"
 * reply grants resources, shields or units and confirms the purchase with the store. Success and
 * failure both end in StopPurchasing, which hides the wait indicator.
 */
using System;
using System.Globalization;
using Interfaces;
using Inventory;
using LitJson;
using Network;
using Network.Packets;
using UnityEngine;
using UnityEngine.Purchasing;
using Utils.JSON;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Billing
{
    public class BillingManager : Singleton<BillingManager>, IStoreListener
    {
        private IInventoryController _inventoryController;
        private IShieldController _shieldController;
        private IArmyController _armyController;
        private IStoreController _storeController;
        private IExtensionProvider _extensionProvider;

        private string _initiatedPurchaseProduct;
        private int _initiatedPurchaseDiscount;

        private bool _initialized;

        public BillingManager()
        {
            
        }
        
        //======================================================
        // init
        //======================================================
        public void Initialize(IInventoryController inventoryController, IShieldController shieldController, IArmyController armyController)
        {
            _inventoryController = inventoryController;
            _shieldController = shieldController;
            _armyController = armyController;

            // Controllers are replaced on every call, but the store is configured only once, so
            // later calls only change where granted items go.
            if (_initialized)
            {
                return;
            }
            _initialized = true;

            var module = StandardPurchasingModule.Instance();
            var builder = ConfigurationBuilder.Instance(module);

            foreach (var pair in GlobalParams.PurchaseOptions)
            {
                // Each product uses its dictionary key as both its product id and its Google Play
                // id, and its AppleProductId for the App Store.
                builder.AddProduct(pair.Key, ProductType.Consumable, new IDs
                {
                    {pair.Key, GooglePlay.Name},
                    {pair.Value.AppleProductId, AppleAppStore.Name}
                });
            }
            foreach (var pair in GlobalParams.Offers)
            {
                builder.AddProduct(pair.Key, ProductType.Consumable, new IDs
                {
                    {pair.Key, GooglePlay.Name},
                    {pair.Value.AppleProductId, AppleAppStore.Name}
                });
            }

            UnityPurchasing.Initialize(this, builder);
        }


        //======================================================
        // IStoreListener impl
        //======================================================

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError($@"Billing initialization failed {error}");
        }


        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // The price is sent with four decimals in en-US format whatever the device culture, so
            // 4.99 becomes "4.9900". The discount is the one saved by InitiatePurchase, or 0 for a
            // purchase not started in this session.
            Singleton<GameNetwork>.Instance.SendPacket(new ProcessPurchase(e.purchasedProduct.receipt, e.purchasedProduct.metadata.localizedPrice.ToString("F4", CultureInfo.CreateSpecificCulture("en-US")), e.purchasedProduct.metadata.isoCurrencyCode, _initiatedPurchaseDiscount), (packet, response) =>
            {
                if (JSONHelper.GetStringParam(response, "result") == "ok")
                {
                    if (!response.Keys.Contains("products"))
                    {
                        throw new Exception("Invalid purchase response. No products specified.");
                    }

                    // Each granted id is tried as an inventory resource, then a shield, then an
                    // army unit; an id matching none is skipped.
                    foreach (JsonData product in response["products"])
                    {
                        var resourceId = JSONHelper.GetStringParamAuto(product, "resource", null);
                        var amount = JSONHelper.GetLongParamAuto(product, "value", 0);

                        if (_inventoryController.IsValidInventoryItem(resourceId))
                        {
                            _inventoryController.AddResource(resourceId, amount);
                        }
                        else if (_shieldController.IsValidShieldId(resourceId))
                        {
                            _shieldController.AddShield(resourceId);
                        }
                        else if (_armyController.IsValidArmyUnit(resourceId))
                        {
                            _armyController.AddUnits(resourceId, (int)amount);
                        }
                    }
                

                    // Confirming only after the grants keeps the store transaction open when the
                    // reply is not "ok".
                    _storeController.ConfirmPendingPurchase(e.purchasedProduct);

                    UnityEngine.Analytics.Analytics.Transaction(e.purchasedProduct.definition.id,
                        e.purchasedProduct.metadata.localizedPrice,
                        e.purchasedProduct.metadata.isoCurrencyCode,
                        e.purchasedProduct.receipt, null, true);

                    TrackAnalytics(e.purchasedProduct);

                    StopPurchasing();

                    Singleton<WindowManager>.Instance.CloseWindow();
                    ActionStack.Instance.ExecAll();
                }
                else
                {
                    StopPurchasing();
                    throw new Exception("Purchase processing failed");
                }
            });

            // Pending keeps Unity Purchasing from finishing the transaction until
            // ConfirmPendingPurchase runs in the server callback.
            return PurchaseProcessingResult.Pending;
        }

        private static void TrackAnalytics(Product product)
        {
            Singleton<Game>.Instance.Analytics.TrackPurchase(product.definition.id, product.metadata.isoCurrencyCode, product.metadata.localizedPrice);
        }

        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            Debug.LogError($@"Purchase failed product: {i.definition.id} reason: {p}");
            StopPurchasing();
        }

        /// <summary>
        /// Storing the controller sets Initialized to true and makes Products and InitiatePurchase
        /// usable.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _storeController = controller;
            _extensionProvider = extensions;
        }

        //======================================================
        // purchasing
        //======================================================

        public bool Initialized => _storeController != null;

        /// <summary>
        /// Reading this before OnInitialized throws NullReferenceException, because the controller
        /// is still null.
        /// </summary>
        public ProductCollection Products => _storeController.products;

        public void InitiatePurchase(string productId, int discount = 0)
        {
            Debug.Log($"InitiatingPurchase {productId} discount={discount}");
            StartPurchasing(productId, discount);
            // The discount also goes to the store as the developer payload string.
            string developerPayload = discount.ToString();
            _storeController.InitiatePurchase(productId, developerPayload);
        }

        private void StartPurchasing(string productId, int discount)
        {
            _initiatedPurchaseProduct = productId;
            _initiatedPurchaseDiscount = discount;
            GameGUI.Instance.isPleaseWaitShown = true;
        }

        private void StopPurchasing()
        {
            // Returns early when no purchase is in progress, so extra calls leave the wait
            // indicator alone.
            if (_initiatedPurchaseProduct == null)
            {
                return;
            }
            GameGUI.Instance.isPleaseWaitShown = false;
            _initiatedPurchaseProduct = null;
            _initiatedPurchaseDiscount = 0;
        }
    }
}
