/*
 * Window announcing one discount. ShowDiscount hides the previously chosen block, then picks the
 * block and texts by the discount's class. "real" shows a percentage. "worker2" and "worker3" show
 * the workers block, with old and reduced prices when the next workers-house level has exactly one
 * construction price. The chosen block decides which event the action button publishes, while
 * OpenBank always publishes the buy event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GUI.Billing
{
    public class DiscountPanel : AbstractWindow
    {
        [SerializeField]
        private WindowTitle _windowTitlePrefab;
        [SerializeField]
        private GameObject _rubiesBlock;
        [SerializeField]
        private GameObject _workersBlock;
        [SerializeField]
        private Text _textDiscountSize;
        [SerializeField]
        private Image _imageResource;
        [SerializeField]
        private Text _textOldPrice;

        // priv
        private WindowTitle _windowTitle;

        // block to activate on ShowDiscount()
        private GameObject _activeBlock;

        public override void OnCreate()
        {
            base.OnCreate();

            _windowTitle = Instantiate(_windowTitlePrefab, transform, false);
            _windowTitle.Text = Strings.Get("DISCOUNT_TITLE");
            _windowTitle.addCloseListener(HandlerCloseButtonClick);
        }

        public void ShowDiscount(Discounts.Discount discount)
        {
            if (_activeBlock != null)
            {
                _activeBlock.SetActive(false);
                _activeBlock = null;
            }

            // The price widgets are hidden every time; only the workers branch turns them back on,
            // and only when it finds a single price.
            _imageResource.gameObject.SetActive(false);
            _textOldPrice.gameObject.SetActive(false);
            // Any other class leaves _activeBlock null, so no block shows and the action button
            // only closes the window.
            switch (discount.DiscountClass)
            {
                case "real":
                    _activeBlock = _rubiesBlock;
                    _textDiscountSize.text = "+" + discount.DiscountSize + "%";
                    break;
                case "worker2":
                case "worker3":
                    _activeBlock = _workersBlock;

                    var bh = WorkersManager.instance.GetWorkersHouse();
                    // Requires a workers house with a next level; otherwise the workers block
                    // shows without price texts.
                    if (bh != null && bh.libraryItem.child != null)
                    {
                        var prices = bh.libraryItem.child.building.constructionPrices;
                        if (prices.Length == 1)
                        {
                            _textOldPrice.gameObject.SetActive(true);
                            _textOldPrice.text = prices[0].value.ToString();
                            _imageResource.gameObject.SetActive(true);
                            // Here DiscountSize is subtracted as an amount; for example old price
                            // 250 with size 50 shows 200.
                            _textDiscountSize.text = (prices[0].value - discount.DiscountSize).ToString();
                        }
                    }
                    break;
            }

            if (_activeBlock != null)
            {
                _activeBlock.SetActive(true);
            }
        }

        public void OpenBank()
        {
            // TryClose runs before the event is published, so the window is asked to close before
            // the next screen is requested.
            TryClose();
            AudioManager.Instance.PlayClick();
            GUIEventAggregator.ClickBuyReal.Push(new Assets.Scripts.Utils.GameEvents.GameEventArgs());
        }

        public void HandlerButtonClick()
        {
            TryClose();
            AudioManager.Instance.PlayClick();
            // Compares by reference against the block chosen in ShowDiscount.
            if (_activeBlock == _rubiesBlock)
            {
                GUIEventAggregator.ClickBuyReal.Push(Assets.Scripts.Utils.GameEvents.GameEventArgs.Empty);
            }
            else if (_activeBlock == _workersBlock)
            {
                GUIEventAggregator.ClickUpgradeWorkersHousePanelOpen.Push(Assets.Scripts.Utils.GameEvents.GameEventArgs.Empty);
            }
        }
    }
}
