/*
 * Shows a title with an appended colon next to a free-text value, such as the "+1" workers row.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeBuildingPanelRowItem : MonoBehaviour {

    [SerializeField]
    private Text _title;
    [SerializeField]
    private Text _value;

    public void OnShow(string title, string value)
    {
        _title.text = title + ":";
        _value.text = value;
    }
}
