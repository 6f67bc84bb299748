/*
 * Shows a title and a row of price items on a button, drawing the items from a pool so repeated
 * SetPrice calls reuse objects instead of creating new ones. Awake builds the pool, so it must run
 * before any SetPrice, UpdatePriceValue or SetDiscount call. Each SetPrice first returns every
 * active item, then pulls one item per price into _priceContainer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ButtonWithPrice : MonoBehaviour 
{
    [SerializeField]
    private Text _title;

    [SerializeField]
    private Transform _priceContainer;

    [SerializeField]
    private Transform _priceCacheContainer;

    [SerializeField]
    private PriceItem _priceElementPrefab;

    private Utils.Cache<PriceItem> _cache;

    public void Awake()
    {
        _cache = new Utils.Cache<PriceItem>(_priceElementPrefab, _priceCacheContainer);
    }

    public string Title 
    { 
        get
        {
            return _title.text;
        }
        set
        {
            _title.text = value;
        }
    }

    public void SetPrice(string resource, long value)
    {
        SetPrice(new Price(resource, value));
    }

    public void SetPrice(Price price)
    {
        SetPrice(new Price[] { price } );
    }

    public void SetPrice(Price[] price)
    {
        //enable all to cache
        _cache.ReturnToCacheAll();

        if(price == null)
        {
            return;
        }

        for(int i = 0; i < price.Length; i++)
        {
            PriceItem priceItem = _cache.GetFromCache();
            priceItem.transform.SetParent(_priceContainer, false);
            priceItem.price = price[i];
        }
    }

    public void UpdatePriceValue(int idx, long value)
    {
        // An index outside the active items, such as 2 when only two prices are shown, is ignored.
        if(idx < 0 || idx >= _cache.ActiveItems.Count)
        {
            return;
        }
        _cache.ActiveItems[idx].Text = value.ToString();
    }

    public void SetDiscount(Discounts.Discount discount)
    {
        // Only the first active item gets the discount; with no prices shown the call does
        // nothing.
        if (_cache.ActiveItems.Count > 0)
        {
            _cache.ActiveItems[0].discount = discount;
        }
    }
}
