/*
 * Drives one store tile that sells a resource refill for real currency. OnCreate must run first.
 * It stores the refill and a click callback, picks the picture and localized title by matching the
 * refill against known ResourcesRefill values, and picks the small resource icon by the refill's
 * resource name. The tile starts greyed out. UpdatePrice works out the amount and price from
 * inventory space and turns buying on or off. A click reaches the callback only while the tile is
 * buyable. The showed property hides the tile and detaches its click listener, or shows it and
 * attaches the listener again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StoreScreenResourceItem : MonoBehaviour
{
    //Properties
    public long resourceValue { get; private set; }

    public long price { get; private set; }

    public ResourcesRefill resource
    {
        get
        {
            return _resource;
        }
    }

    public bool canBuy
    {
        get
        {
            return _canBuy;
        }
    }

    public bool showed
    {
        get
        {
            return _showed;
        }

        set
        {
            // Acting only on a real change keeps the listener from being added twice; OnCreate
            // adds it and sets _showed true, so the first hide removes that listener.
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

    //Fields
    [SerializeField]
    Text _textTitle;
    [SerializeField]
    Text _textCost;
    [SerializeField]
    Image _imageCost;
    [SerializeField]
    Button _button;
    [SerializeField]

    Image _image;
    [SerializeField]
    Image _imageBack;
    [SerializeField]
    Text _addQty;
    [SerializeField]
    Image _addRes;

    ResourcesRefill _resource;
    System.Action<StoreScreenResourceItem> _callback;

    bool _canBuy;
    bool _showed;

    GameObject _gameObject;

    Color _defImageColor;
    Color _defImageBackColor;

    //Public methods

    public void OnCreate(ResourcesRefill resource, System.Action<StoreScreenResourceItem> callback)
    {
        _resource = resource;
        _callback = callback;

        // Starts unbuyable; only UpdatePrice can enable the tile.
        _canBuy = false;

        _showed = true;

        _gameObject = gameObject;

        // Saved so SetCanBuy can restore the tint after greying.
        _defImageColor = _image.color;

        // Cost stays blank until UpdatePrice runs.
        _textCost.text = string.Empty;
        _imageCost.sprite = Singleton<SerializedSpritesList>.Instance.realIcon;

        if (_resource == ResourcesRefill.FOOD_10)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.food_refill_10;
            _textTitle.text = Strings.instance.Get("FILL_BARN_TEN_PERCENTS");
        }
        else if (_resource == ResourcesRefill.FOOD_50)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.food_refill_50;
            _textTitle.text = Strings.instance.Get("FILL_BARN_HALF");
        }
        else if (_resource == ResourcesRefill.FOOD_100)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.food_refill_100;
            _textTitle.text = Strings.instance.Get("FILL_BARN_FULL");
        }
        else if (_resource == ResourcesRefill.COINS_10)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.coins_refill_10;
            _textTitle.text = Strings.instance.Get("FILL_TREASURY_TEN_PERCENTS");
        }
        else if (_resource == ResourcesRefill.COINS_50)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.coins_refill_50;
            _textTitle.text = Strings.instance.Get("FILL_TREASURY_HALF");
        }
        else if (_resource == ResourcesRefill.COINS_100)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.coins_refill_100;
            _textTitle.text = Strings.instance.Get("FILL_TREASURY_FULL");
        }
        else if (_resource == ResourcesRefill.OPALS_10)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.opals_refill_10;
            _textTitle.text = Strings.instance.Get("FILL_OPALS_STORE_TEN_PERCENTS");
        }
        else if (_resource == ResourcesRefill.OPALS_50)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.opals_refill_50;
            _textTitle.text = Strings.instance.Get("FILL_OPALS_STORE_HALF");
        }
        else if (_resource == ResourcesRefill.OPALS_100)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.opals_refill_100;
            _textTitle.text = Strings.instance.Get("FILL_OPALS_STORE_FULL");
        }
        else if (_resource == ResourcesRefill.MANA_1)
        {
            // The three mana options share one title key and differ only in their picture.
            _image.sprite = Singleton<SerializedSpritesList>.Instance.mana_buy_1;
            _textTitle.text = Strings.instance.Get("BUY_MANA_TITLE_0");
        }
        else if (_resource == ResourcesRefill.MANA_3)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.mana_buy_3;
            _textTitle.text = Strings.instance.Get("BUY_MANA_TITLE_0");
        }
        else if (_resource == ResourcesRefill.MANA_5)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.mana_buy_5;
            _textTitle.text = Strings.instance.Get("BUY_MANA_TITLE_0");
        }
        else
        {
            // A refill that matches none of the known values gets no picture and an empty title.
            _image.sprite = null;
            _textTitle.text = string.Empty;
        }

        // An unmatched resource name leaves the small icon's sprite as it was.
        if (_resource.resource == "coins")
        {
            _addRes.sprite = Singleton<SerializedSpritesList>.Instance.coinsIcon;
        }
        else if (_resource.resource == "food")
        {
            _addRes.sprite = Singleton<SerializedSpritesList>.Instance.foodIcon;
        }
        else if (_resource.resource == "opals")
        {
            _addRes.sprite = Singleton<SerializedSpritesList>.Instance.opalsIcon;
        }
        else if (_resource.resource == "mana")
        {
            _addRes.sprite = Singleton<SerializedSpritesList>.Instance.manaIcon;
        }

        _button.onClick.AddListener(HandlerClickButton);
        SetCanBuy(_canBuy);
    }

    public void UpdatePrice()
    {
        // Takes free space and limit from the inventory entry whose id is the refill's resource
        // name.
        InventoryItem item = Game.inventory.GetItemById(resource.resource);
        UpdatePrice(item.GetFreeSpace(), item.limit);
    }

    public void UpdatePrice(long freeSpace, long maxSpace)
    {
        if(_resource.resource == "mana")
        {
            // For mana, percents is used directly as the amount and priced by the mana table,
            // whatever the space.
            resourceValue = _resource.percents;
            price = GlobalParams.getManaPriceInReal(resourceValue);
        }
        else
        {
            if (maxSpace > 0)
            {
                // A refill of 100 percent or more takes all free space; a smaller one takes a
                // floored share of the limit. E.g. limit 1000 at 10 percent gives 100, and limit
                // 1000 with 300 free at 100 percent gives 300.
                resourceValue = _resource.percents >= 100 ? freeSpace : Mathf.FloorToInt(maxSpace * _resource.percents / 100f);
            }
            else
            {
                // A limit of zero or less gives amount 0, which blocks buying below.
                resourceValue = 0;
            }

            if (_resource.resource == "opals")
            {
                price = GlobalParams.getOpalsPriceInReal(resourceValue);
            }
            else
            {
                price = GlobalParams.getResourcePriceInReal(resourceValue);
            }
        }

        // Despite its name, this is true when the tile must be blocked: a partial refill that does
        // not fit the free space, or a zero amount. E.g. limit 1000, 40 free, 10 percent gives 100
        // > 40, so it is blocked. The same test also applies to mana amounts.
        bool canBuy = (resourceValue > freeSpace && _resource.percents < 100) || resourceValue == 0;

        _textCost.text = price.ToString();

        // Inverted because the local flag means blocked.
        SetCanBuy(!canBuy);

        _addQty.text = resourceValue.ToString();
    }

    //Private methods
    private void HandlerClickButton()
    {
        // Clicks on a greyed tile are ignored.
        if (_canBuy && _callback != null)
        {
            _callback(this);
        }
    }

    /// <summary>
    /// Greys the tile with a grey tint and a grayscale material on both images; when buyable, the
    /// saved tint returns and the materials are cleared.
    /// </summary>
    void SetCanBuy(bool val)
    {
        _canBuy = val;

        _image.color = !_canBuy ? Color.gray : _defImageColor;
        _image.material = !_canBuy ? Singleton<SerializedSpritesList>.Instance.MaterialGrayscale : null; ;

        _imageBack.material = !_canBuy ? Singleton<SerializedSpritesList>.Instance.MaterialGrayscale : null; ;
    }
}
