/*
 * Exposes a price string that reads and writes a Text label's content directly; the Update method
 * is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonUpgradePriceBlock : MonoBehaviour {

    [SerializeField] private Text _price;

    public string price
    {
        get
        {
            return _price.text;
        }
        set
        {
            _price.text = value;
        }
    }

    private void Update()
    {
        
    }
}
