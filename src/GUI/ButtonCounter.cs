/*
 * Shows a numeric badge that hides its own GameObject whenever the value is 0 or below: setting 3
 * shows "3", setting 0 hides it, and Awake hides it at the default 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GUI
{
    public class ButtonCounter : MonoBehaviour {

        [SerializeField]
        private Text _text;
        
        private int _value;

        void Awake ()
        {
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            gameObject.SetActive(_value > 0);
        }

        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                _text.text = value.ToString();
                UpdateVisibility();
            }
        }
    }
}
