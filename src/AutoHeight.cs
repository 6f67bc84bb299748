/*
 * Each GUI pass, sets this object's RectTransform height so it reaches the bottom of a referenced
 * container plus a fixed border.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoHeight : MonoBehaviour 
{
    private VerticalLayoutGroup gr;
    private RectTransform rt;
    [SerializeField] private RectTransform varCont;
    private const int BORDER_ELEMENT_HEIGHT = 16;

    private float _minHeight;

    public void Start()
    {
        rt = GetComponent<RectTransform>();
    }

    public void OnGUI()
    {
        var delta = rt.sizeDelta;
        var cont = varCont.GetComponent<RectTransform>();
        // Example: container at local y -40 with height 100 gives 40 + 100 + 16 = 156.
        delta.y = -cont.transform.localPosition.y + cont.sizeDelta.y + BORDER_ELEMENT_HEIGHT;
        rt.sizeDelta = delta;
    }
}
