/*
 * Renders one context-menu button: a title, price rows drawn from a pool, and an entry animation.
 * Setting Data rebuilds the rows. When the data carries only a resource name and value, one row is
 * kept, and Update rewrites its text whenever the data's value changes. A click hands the button
 * to Callback, which BottomContextMenu sets to push the button's data as an event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace GUI.BottomContextMenu
{
    public class BottomContextMenuButton : MonoBehaviour
    {
        [SerializeField]
        private Transform _container;

        [SerializeField]
        private Transform _cacheContainer;

        [SerializeField]
        private Text _title;

        [SerializeField]
        private Transform _spacer;

        [SerializeField]
        private PriceItem _priceInstance;

        [SerializeField]
        private Animator _animator;

        public Action<BottomContextMenuButton> Callback { get; set; }

        private FieldGUIPopupButtonData _data;

        private Cache<PriceItem> _cachePrices;

        /// <summary>
        /// Set only for a row built from resource and value; null when the button shows a Price
        /// array or no price.
        /// </summary>
        private TextAndIcon _updatingPrice;

        private long _updatingPriceLastValue;

        private void Awake()
        {
            _cachePrices = new Cache<PriceItem>(_priceInstance, _cacheContainer);
        }

        private void Update()
        {
            // Polls each frame, so a value changed on the data object after display shows up; a
            // change from 100 to 120 rewrites the text once, and the values then match again.
            if (_data != null && _updatingPriceLastValue != _data.value && _updatingPrice != null)
            {
                _updatingPriceLastValue = _data.value;
                _updatingPrice.Text = _updatingPriceLastValue.ToString();
            }
        }


        public void OnShow()
        {
            // Random.value lies between 0 and 1, so each button plays at between 1x and 2x speed.
            _animator.speed = 1f + UnityEngine.Random.value;
            _animator.Play("BottomBarBtn");
        }

        public void HandlerButtonClick()
        {
            if (Callback != null)
            {
                Callback(this);
            }
        }

        public FieldGUIPopupButtonData Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                if(_data!=null)
                {
                    _title.text = _data.text;
                    // Rows are placed from sibling index 3 onward inside _container, one step per
                    // row, so two prices land at 3 and 4.
                    int siblingIndex = 3;

                    ReInitialize();

                    if (_data.Price != null)
                    {
                        // Several prices each get a row without discount; a single price carries
                        // the data's discount. An empty array adds no rows and leaves the spacer
                        // visible.
                        if(_data.Price.Length > 1)
                        {
                            _spacer.gameObject.SetActive(false);
                            foreach(var p in _data.Price)
                            {
                                AddPriceRow(p, null, siblingIndex++);
                            }
                        }
                        else if(_data.Price.Length == 1)
                        {
                            _spacer.gameObject.SetActive(false);
                            AddPriceRow(_data.Price[0], _data.discount, siblingIndex++);
                        }
                        
                    }
                    else if (!string.IsNullOrEmpty(_data.resource))
                    {
                        _spacer.gameObject.SetActive(false);
                        _updatingPrice = AddPriceRow(new Price(_data.resource, _data.value), null, siblingIndex++);
                        _updatingPriceLastValue = _data.value;
                    }
                }
                else
                {
                    _title.text = "data is null";
                }
            }
        }

        private void ReInitialize()
        {
            // Returns every row to the pool and shows the spacer again, so a button left with no
            // prices keeps the spacer.
            _cachePrices.ReturnToCacheAll();
            _spacer.gameObject.SetActive(true);
            _updatingPrice = null;
        }

        private TextAndIcon AddPriceRow(Price price, Discounts.Discount discount, int siblingIndex)
        {
            Sprite sprite = Singleton<SerializedSpritesList>.Instance.GetResourceIcon(price.productId);

            PriceItem priceItem = _cachePrices.GetFromCache();
            priceItem.price = price;
            priceItem.discount = discount;
            priceItem.transform.SetParent(_container, false);
            priceItem.transform.SetSiblingIndex(siblingIndex);

            // The pooled PriceItem is returned as a TextAndIcon so Update can rewrite the updating
            // row's text.
            return priceItem;
        }
    }
}
