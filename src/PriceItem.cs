using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

/// <summary>
/// Shows an amount with its resource icon, and can also show a discounted amount next to a
/// struck-through price.
/// </summary>
public class PriceItem : TextAndIcon {

    [SerializeField]
    Transform _discountStrikeout = null;
    [SerializeField]
    Text _discountText = null;
    Price _price;
    Discounts.Discount _discount;

    public Price price {
        get {
            return _price;
        }
        set {
            // This is a reference comparison, so assigning the same Price object again does not
            // redraw, even if its value has changed.
            if (value != _price) {
                _price = value;

                _text.text = _price.value.ToString();
                _image.sprite = Singleton<SerializedSpritesList>.Instance.GetResourceSmallIcon(_price.productId);
            }
        }
    }

    public Discounts.Discount discount {
        get {
            return _discount;
        }
        set {
            // A discount assigned before any price is ignored and is not stored.
            if (value != null) {
                // this item was got as parameter of dialog, price must be already set up
                if(_price != null) {
                    _discount = value;

                    if (_discountText != null && _discountStrikeout != null) {
                        // the only thing to do is refresh the text of the text component
                        _discountStrikeout.gameObject.SetActive(true);
                        _discountText.gameObject.SetActive(true);
                        // The discounted amount shown is the full value minus DiscountSize; for
                        // example 100 with a size of 25 shows 75.
                        _discountText.text = (_price.value - _discount.DiscountSize).ToString();
                    }
                }
            }
            else {
                _discount = value;

                // we must disable the discount strikeout and text components
                if(_discountText!=null)
                    _discountText.gameObject.SetActive(false);

                if (_discountStrikeout != null)
                    _discountStrikeout.gameObject.SetActive(false);
            }
        }
    }
}
