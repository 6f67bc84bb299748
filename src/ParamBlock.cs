/*
 * Shows a title and a value, passed by the caller, in two text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParamBlock : MonoBehaviour {

    [SerializeField] Text _title;
    [SerializeField] Text _value;

    public void OnShow(string title, string value) {
        _title.text = title;
        _value.text = value;
    }
}
