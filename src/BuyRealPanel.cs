/*
 * Shop window listing the products from GlobalParams.PurchaseOptions. On first show it waits
 * behind the please-wait overlay for BillingManager to initialize, then creates one
 * BuyRealPanelItem per product id. After that it applies the active "real" discount. Later shows
 * skip the wait and only reapply the discount and the hot marker. Closing publishes a cancel event
 * rather than closing the window itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class BuyRealPanel : AbstractWindow
{
    [SerializeField]
    private WindowTitle _windowTitlePrefab;
    [SerializeField]
    private GameObject _discountRibbon;
    [SerializeField]
    private GameObject _discountTimeLeftBlock;
    [SerializeField]
    private Text _discountTimeLeftText;
    [SerializeField]
    private Transform _container;

    [SerializeField]
    private BuyRealPanelItem _itemPrefab;
    
    // private
    private WindowTitle _title;
    /// <summary>
    /// Null until the billing wait finishes; OnShow uses this to decide whether the items still
    /// need building.
    /// </summary>
    private List<BuyRealPanelItem> _items;

    public override void OnCreate()
    {
        _title = Instantiate(_windowTitlePrefab, transform, false);
        _title.Text = Strings.instance.Get("BUY_REAL_TITLE");
        _title.addCloseListener(HandlerCloseButtonClick);
    }

    /// <summary>
    /// Closing (the close button or Escape) cancels: the home mediator drops the waiting retry and
    /// closes the window.
    /// </summary>
    protected override void HandlerCloseButtonClick()
    {
        Singleton<AudioManager>.Instance.PlayClick();
        GUIEventAggregator.ClickCancelBuyReal.Push(Assets.Scripts.Utils.GameEvents.GameEventArgs.Empty);
    }

    public override void OnShow()
    {
        // Hidden first so nothing stale shows during the billing wait. OnShowImpl turns them back
        // on only when a discount exists.
        _discountRibbon.SetActive(false);
        _discountTimeLeftBlock.SetActive(false);

        if (_items == null)
        {
            StartCoroutine(WaitForBillingInitialization());
        }
        else
        {
            OnShowImpl();
        }
    }

    private void OnShowImpl()
    {
        var activeDiscount = Singleton<Game>.Instance.Discounts.GetActiveDiscountByClass("real");

        _discountRibbon.SetActive(activeDiscount != null);
        _discountTimeLeftBlock.SetActive(activeDiscount != null);
        // Zero when there is no discount, which hides each item's discount block.
        var discountSize = activeDiscount == null ? 0 : activeDiscount.DiscountSize;

        UpdateDiscountTimeLeft(activeDiscount);

        foreach (var buyRealPanelItem in _items)
        {
            buyRealPanelItem.Discount = discountSize;
            // Only the item whose product id equals "real_500" gets the hot marker.
            buyRealPanelItem.IsHot = buyRealPanelItem.ProductId == "real_500";
        }
    }

    private void UpdateDiscountTimeLeft(Discounts.Discount discount)
    {
        if (discount == null)
        {
            _discountTimeLeftText.text = "-";
            return;
        }

        // Game time is converted to a UTC DateTime so that subtracting it from DateFinish gives
        // the remaining span. The finish date itself is shown in local time.
        var nowDateTime = TimeUtil.UnixToDateTime(Game.time.GetUnixTimeInt32()).ToUniversalTime();
        var dateFinish = discount.DateFinish.ToLocalTime().ToString("M/d hh:mm");
        var timeLeftText = TimeUtil.GetTimeLeftTextHorM(discount.DateFinish - nowDateTime);
        // Fills the {1} and {2} placeholders of the localized template with the finish date and
        // the remaining-time text.
        _discountTimeLeftText.text = Strings.Get("OFFER_VALID_TILL").Replace("{1}", dateFinish).Replace("{2}", timeLeftText);
    }

    private IEnumerator WaitForBillingInitialization()
    {
        GameGUI.Instance.isPleaseWaitShown = true;
        // Polls every 0.1 s. If billing never initializes, the overlay stays up and no items are
        // built.
        while (!Singleton<Billing.BillingManager>.Instance.Initialized)
        {
            yield return new WaitForSeconds(0.1f);
        }

        _items = new List<BuyRealPanelItem>();

        var idx = 0;
        foreach (var productId in GlobalParams.PurchaseOptions.Keys)
        {
            var item = Instantiate(_itemPrefab, _container, false);
            item.InitAfterBilling(productId);
            // Sets the sibling index in iteration order, so items appear in key order ahead of any
            // other children of the container.
            item.transform.SetSiblingIndex(idx++);
            _items.Add(item);
        }

        GameGUI.Instance.isPleaseWaitShown = false;

        OnShowImpl();
    }

}
