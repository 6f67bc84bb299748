/*
 * Shows one building offer in the store with its title, a price, a build time and an
 * owned-versus-limit counter, greyed out when it cannot be bought. OnCreate fills the fixed parts
 * once and starts unbuyable. RefreshLimit recomputes buyability for a castle level while the entry
 * is shown. Clicks reach HandlerClick only when the entry is buyable. The showed setter hides or
 * shows the object and removes or re-adds the button listener, so each listener add is matched by
 * a removal.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StoreScreenLibraryItem : MonoBehaviour
{
    [SerializeField]
    private Text _textTitle;
    [SerializeField]
    private Text _textCost1;
    [SerializeField]
    private Image _imageCost1;
    [SerializeField]
    private Text _textCost2;
    [SerializeField]
    private Image _imageCost2;
    [SerializeField]
    private Text _textCount;
    [SerializeField]
    private Button _button;
    [SerializeField]
    private Image _imageBack;
    [SerializeField]
    private ImageOfFieldObject _imageOfFieldObject;

    private LibraryItem _libraryItem;
    private bool _canBuy;
    private bool _showed;
    private GameObject _gameObject;

    public event Action<StoreScreenLibraryItem> HandlerClick;

    public void OnCreate(LibraryItem libraryItem)
    {
        _libraryItem = libraryItem;
        _showed = true;
        _canBuy = false;
        _gameObject = gameObject;
        _button.onClick.AddListener(HandlerClickButton);
        _textTitle.text = _libraryItem.title;
        //taking first price
        if (_libraryItem.building.constructionPrices.Length == 1)
        {
            var priceItem = _libraryItem.building.constructionPrices[0];

            Sprite sprite = null;
            if (priceItem.productId == "coins")
            {
                sprite = Singleton<SerializedSpritesList>.Instance.coinsIcon;
            }
            else
            if (priceItem.productId == "food")
            {
                sprite = Singleton<SerializedSpritesList>.Instance.foodIcon;
            }
            else
            if (priceItem.productId == "real")
            {
                sprite = Singleton<SerializedSpritesList>.Instance.realIcon;
            }

            _imageCost1.sprite = sprite;
            _textCost1.text = priceItem.value.ToString();
        }
        else
        {
            Debug.LogError("store library item price error: " + _libraryItem.id);
        }

        // A zero or negative construction time hides the time text and icon instead of showing the
        // duration.
        if (_libraryItem.building.constructionTime > 0)
        {
            _imageCost2.sprite = Singleton<SerializedSpritesList>.Instance.timeIcon;
            _textCost2.text = TimeUtil.SecondsLeftToHuman4(_libraryItem.building.constructionTime);
        }
        else
        {
            _textCost2.enabled = false;
            _imageCost2.enabled = false;
        }

        _textCount.text = string.Empty;
        _imageOfFieldObject.libraryItem = _libraryItem;
        SetCanBuy(false);
    }

    public void RefreshLimit(int castleLevel)
    {
        if (_showed)
        {
            // A positive limit counts the built objects of this item and of every level down its
            // child chain. With limit 3 and counts 1 and 1, the label reads "2/3" and the entry
            // stays buyable. A limit of zero blocks buying, and a negative limit allows it with no
            // counter shown.
            var limit = _libraryItem.building.GetLimitByCastleLevel(castleLevel);
            if (limit > 0)
            {
                var count = 0;
                for (LibraryItem item = _libraryItem; item != null; item = item.child)
                {
                    count += Singleton<Library.LibraryContainer>.Instance.GetNumOfLinkedObjects(item.id);
                }

                _textCount.text = count.ToString() + "/" + limit.ToString();
                SetCanBuy(count < limit);
            }
            else
            {
                _textCount.text = string.Empty;
                SetCanBuy(limit < 0);
            }
        }
    }

    private void HandlerClickButton()
    {
        if (_canBuy && HandlerClick != null)
        {
            HandlerClick(this);
        }
    }

    /// <summary>
    /// Not buyable applies the grayscale material to both the object image and the background;
    /// buyable clears both to null.
    /// </summary>
    private void SetCanBuy(bool val)
    {
        _canBuy = val;
        _imageOfFieldObject.material = !_canBuy ? Singleton<SerializedSpritesList>.Instance.MaterialGrayscale : null;
        _imageBack.material = !_canBuy ? Singleton<SerializedSpritesList>.Instance.MaterialGrayscale : null;
    }

    public LibraryItem libraryItem
    {
        get { return _libraryItem; }
    }

    public bool canBuy
    {
        get { return _canBuy; }
    }

    public bool showed
    {
        get { return _showed; }
        set
        {
            if (_showed != value)
            {
                _showed = value;
                if (!_showed)
                {
                    _button.onClick.RemoveListener(HandlerClickButton);
                }
                _gameObject.SetActive(_showed);
                if (_showed)
                {
                    _button.onClick.AddListener(HandlerClickButton);
                }
            }
        }
    }
}
