/*
 * Window title bar with a close button, whose background widens to fit the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowTitle : MonoBehaviour
{
    [SerializeField]
    private Text _text;
    [SerializeField]
    private Button _btnClose;
    [SerializeField]
    private RectTransform _background;

    private const float minWidth = 200;

    public string Text
    {
        get { return _text.text; }
        set
        {
            _text.text = value;
            // Background width is the text's preferred width plus 200; the height is fixed at 150.
            _background.sizeDelta = new Vector2(_text.preferredWidth + minWidth, 150);
        }
    }

    public void addCloseListener(UnityEngine.Events.UnityAction f)
    {
        _btnClose.onClick.AddListener(f);
    }
}
