/*
 * Shows the spell currently being created as an overlay with its icon, a progress slider and a
 * time label. Setting LibraryItem looks up the spell's avatar by id, or clears the image when
 * given null. The value setter clamps its input to 0..1 (for example 1.3 becomes 1 and -0.2
 * becomes 0). It shows the slider only while the result is above zero and hides it at zero. The
 * text property reads and writes the label, returning an empty string when no label is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateSpellPanelReserchingItem : MonoBehaviour
{
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Slider _sliderProgress;
    [SerializeField]
    private Text _textProgress;

    private LibraryItem _libraryItem;

    private float _value;

    public LibraryItem LibraryItem
    {
        get { return _libraryItem; }
        set
        {
            _libraryItem = value;
            Sprite icon = null;
            if (_libraryItem != null)
            {
                icon = Singleton<SerializedSpritesList>.Instance.SpellAvatarClassName(_libraryItem.id);
            }
            _image.sprite = icon;
        }
    }

    public float value
    {
        get { return _value; }
        set
        {
            _value = (value < 0) ? 0 : ((value > 1) ? 1 : value);
            if (_sliderProgress != null)
            {
                if (_value > 0)
                {
                    if (!_sliderProgress.gameObject.activeSelf)
                    {
                        _sliderProgress.gameObject.SetActive(true);
                    }
                    _sliderProgress.value = _value;
                }
                else
                {
                    if (_sliderProgress.gameObject.activeSelf)
                    {
                        _sliderProgress.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    public string text
    {
        get { return _textProgress != null ? _textProgress.text : string.Empty; }
        set
        {
            if (_textProgress != null)
            {
                _textProgress.text = value;
            }
        }
    }
}
