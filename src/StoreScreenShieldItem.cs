/*
 * Drives one store tile that sells a shield for real currency. OnCreate must run first: it stores
 * the shield and click callback, shows the price, and picks picture and localized title by shield
 * id 1 to 3. The tile starts unbuyable until the owner calls RefreshCanBuy. A click reaches the
 * callback only while the tile is buyable. The showed property toggles visibility and attaches or
 * detaches the click listener, acting only on a real change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StoreScreenShieldItem : MonoBehaviour
{
    //Properties
    public Shield shield
    {
        get
        {
            return _shield;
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

    Shield _shield;
    System.Action<StoreScreenShieldItem> _callback;

    bool _canBuy;
    /// <summary>
    /// Set true in OnCreate, along with the listener added there, so the first hide through showed
    /// removes that listener.
    /// </summary>
    bool _showed;

    GameObject _gameObject;

    //Public methods

    public void OnCreate(Shield shield, System.Action<StoreScreenShieldItem> callback)
    {
        _shield = shield;
        _callback = callback;

        _canBuy = false;
        _showed = true;

        _gameObject = gameObject;

        // The price is shown once at creation and never recalculated here.
        _textCost.text = _shield.price.ToString();
        _imageCost.sprite = Singleton<SerializedSpritesList>.Instance.realIcon;

        if (_shield.id == 1)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.shield512_1;
            _textTitle.text = Strings.instance.Get("SHOP_SHIELD_1_DAY");
        }
        else if (_shield.id == 2)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.shield512_2;
            _textTitle.text = Strings.instance.Get("SHOP_SHIELD_2_DAYS");
        }
        else if (_shield.id == 3)
        {
            _image.sprite = Singleton<SerializedSpritesList>.Instance.shield512_3;
            _textTitle.text = Strings.instance.Get("SHOP_SHIELD_3_DAYS");
        }
        else
        {
            // Shield ids other than 1 to 3 get no picture and an empty title.
            _image.sprite = null;
            _textTitle.text = string.Empty;
        }

        _button.onClick.AddListener(HandlerClickButton);
        // Starts greyed out; buying is enabled only through RefreshCanBuy.
        SetCanBuy(_canBuy);
    }

    public void RefreshCanBuy(bool canBuy)
    {
        SetCanBuy(canBuy);
    }

    //Private methods
    private void HandlerClickButton()
    {
        // Clicks on an unbuyable tile are ignored.
        if (_canBuy && _callback != null)
        {
            _callback(this);
        }
    }

    /// <summary>
    /// Greys the tile only by a grayscale material on both images, with no tint change.
    /// </summary>
    void SetCanBuy(bool val)
    {
        _canBuy = val;

        _image.material = !_canBuy ? Singleton<SerializedSpritesList>.Instance.MaterialGrayscale : null; ;
        _imageBack.material = !_canBuy ? Singleton<SerializedSpritesList>.Instance.MaterialGrayscale : null; ;
    }
}
