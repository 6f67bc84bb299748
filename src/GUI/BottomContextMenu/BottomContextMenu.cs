/*
 * Shows a bottom context menu with a title, an optional level badge and a row of buttons pooled
 * through a cache. ShowButtons returns every pooled button, then adds one per data entry. A tap on
 * any button pushes that button's data through GUIEventAggregator.ClickFieldGUIPopupButton rather
 * than acting here. Awake builds the pool, so it must run before buttons are added.
 */
using UnityEngine;
using Utils;
using UnityEngine.UI;
using Assets.Scripts.Utils.GameEvents;

namespace GUI.BottomContextMenu
{
    public class BottomContextMenu : MonoBehaviour
    {
        [SerializeField]
        private Text _text;

        [SerializeField]
        private Text _level;

        [SerializeField]
        private Image _levelBack;

        [SerializeField]
        private Transform _buttonsContainer;

        [SerializeField]
        private Transform _cacheContainer;

        [SerializeField]
        private BottomContextMenuButton _buttonInstance;

        private Cache<BottomContextMenuButton> _cacheOfButtons;

        public void Awake()
        {
            _cacheOfButtons = new Cache<BottomContextMenuButton>(_buttonInstance, _cacheContainer);
        }

        public string Title
        {
            set
            {
                _text.text = value;
            }
        }

        public int Level
        {
            set
            {
                // A level of 0 or below hides the badge and number: 0 hides them, while 5 shows
                // "5".
                _levelBack.enabled = value > 0;
                _level.enabled = value > 0;
                _level.text = value.ToString();
            }
        }

        public void ShowButtons(int oid, FieldGUIPopupButtonData[] buttons)
        {
            ClearButtons();

            int length = buttons.Length;
            for (int i = 0; i < length; i++)
            {
                AddButton(buttons[i]);
            }
        }
        public void OnCreate()
        {

        }

        public void ClearButtons()
        {
            _cacheOfButtons.ReturnToCacheAll();
        }

        public BottomContextMenuButton AddButton(FieldGUIPopupButtonData buttonData)
        {
            BottomContextMenuButton button = _cacheOfButtons.GetFromCache();
            // The callback is set on every fetch, since a pooled button may come back from an
            // earlier use.
            button.Callback = HandlerButtonTap;
            button.transform.SetParent(_buttonsContainer, false);
            button.Data = buttonData;
            // Data is assigned first, which builds the title and price rows, and OnShow then
            // starts the button's animation.
            button.OnShow();
            return button;
        }

        private void HandlerButtonTap(BottomContextMenuButton button)
        {
            GUIEventAggregator.ClickFieldGUIPopupButton.Push(new GameEventArgs<FieldGUIPopupButtonData>(button.Data));
        }
    }
}
