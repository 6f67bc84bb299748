/*
 * Fills one parameter row's title and value labels; OnShow sets both texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeUnitScreenParam : MonoBehaviour
{
    #region Member Variables

    [SerializeField]
    private Text _title;

    [SerializeField]
    private Text _value;

    #endregion

    #region Public Methods

    public void OnShow(string title, string value)
    {
        _title.text = title;
        _value.text = value;
    }

    #endregion
}
