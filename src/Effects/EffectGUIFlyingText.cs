using UnityEngine;
using UnityEngine.UI;

namespace Effects
{
    /// <summary>
    /// A text (damage, loot) shown in the GUI effects layer for its lifetime, then it goes
    /// back to the pool.
    /// </summary>
    public class EffectGUIFlyingText : EffectFactoryItem
    {
        [SerializeField]
        private Text _text;

        public string text
        {
            set { _text.text = value; }
        }
    }
}
