/*
 * One product tile. InitAfterBilling looks up the product id in the BillingManager catalogue. If
 * found, it shows the store's localized price and the base and bonus amounts from
 * GlobalParams.PurchaseOptions, then marks the option available. Setting Discount shows the bonus
 * plus the extra a percentage discount adds. It also stores the percentage, which OnBuyClick
 * passes to InitiatePurchase.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class BuyRealPanelItem : MonoBehaviour
{
    [SerializeField]
    private Text _priceText;
    [SerializeField]
    private Text _amount1;
    [SerializeField]
    private GameObject _freeRubiesBlock;
    [SerializeField]
    private GameObject _crossMark;
    [SerializeField]
    private Text _freeRubiesText;
    [SerializeField]
    private GameObject _discountRubiesBlock;
    [SerializeField]
    private Text _discountRubiesText;

    [SerializeField]
    private GameObject _hot;

    // priv
    private string _productId;
    private Billing.PurchaseOption _purchaseOption;
    private int _storeIndex;
    private int _discountSize;

    public bool OptionAvailable { get; private set; }

    public void InitAfterBilling(string productId)
    {
        // Reset first, so a product missing from the catalogue leaves the tile unavailable and
        // clicks only log a warning.
        OptionAvailable = false;
        _productId = productId;

        var product = Singleton<Billing.BillingManager>.Instance.Products.WithID(_productId);
        if (product == null)
        {
            Debug.LogWarning("Product not found after billing initialized " + _productId);
            return;
        }

        _purchaseOption = GlobalParams.PurchaseOptions[_productId];

        _priceText.text = product.metadata.localizedPriceString;
        _amount1.text = _purchaseOption.BaseAmount.ToString();

        _freeRubiesText.text = _purchaseOption.BonusAmount.ToString();
        _freeRubiesBlock.SetActive(_purchaseOption.BonusAmount > 0);

        OptionAvailable = true;
    }

    public string ProductId => _productId;

    public int Discount
    {
        set
        {
            _discountSize = value;
            // The cross mark is null-checked here, unlike the other discount objects.
            if (_crossMark != null)
            {
                _crossMark.SetActive(_discountSize > 0);
            }
            _discountRubiesBlock.SetActive(_discountSize > 0);
            _discountRubiesText.text = CalculateBonusRubies(_discountSize).ToString();
        }
    }

    private int CalculateBonusRubies(int discountSize)
    {
        // Integer arithmetic truncates. For example, base 500, bonus 50 and discount 15 give 50 +
        // 7500 / 100 = 125, and base 99 at 10% adds 9, not 9.9.
        return _purchaseOption.BonusAmount + _purchaseOption.BaseAmount * discountSize / 100;
    }

    public bool IsHot { set { _hot.SetActive(value); }}

    public void OnBuyClick()
    {
        if (!OptionAvailable)
        {
            Debug.LogWarning("Unavailable option clicked " + _productId);
            return;
        }

        AudioManager.Instance.PlayClick();
        // The stored discount percentage is sent along with the purchase request.
        Singleton<Billing.BillingManager>.Instance.InitiatePurchase(_productId, _discountSize);
    }
}
