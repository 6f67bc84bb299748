/*
 * Pairs a UI Text and an Image so callers can set a label and its sprite together or separately,
 * writing straight to both components.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextAndIcon : MonoBehaviour
{
    [SerializeField]
    protected Text _text;
    [SerializeField]
    protected Image _image;

    public void SetSpriteAndText(Sprite sprite, string text)
    {
        _image.sprite = sprite;
        _text.text = text;
    }

    public Sprite Sprite
    {
        get { return _image.sprite; }
        set { _image.sprite = value; }
    }

    public string Text
    {
        get { return _text.text; }
        set { _text.text = value; }
    }
}
