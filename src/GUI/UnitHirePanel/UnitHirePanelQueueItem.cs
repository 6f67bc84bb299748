/*
 * Displays one entry of a unit hire queue: a unit avatar looked up by the item's id, a count
 * label, and an optional progress slider and text. Each property setter stores its value and
 * pushes it straight to the bound UI elements, so callers only assign properties.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GUI.UnitHirePanel
{
    public class UnitHirePanelQueueItem : MonoBehaviour
    {
        [SerializeField]
        Image _image;

        [SerializeField]
        Text _textCount;

        [SerializeField]
        Slider _sliderProgress;

        [SerializeField]
        Text _textProgress;

        LibraryItem _libraryItem;

        int _count;
        float _value;

        #region Public Properties

        public LibraryItem LibraryItem
        {
            get
            {
                return _libraryItem;
            }
            set
            {
                _libraryItem = value;

                // Assigning null clears the avatar sprite instead of leaving the previous unit's
                // picture in place.
                Sprite sprite = null;

                if (_libraryItem != null)
                {
                    sprite = Singleton<SerializedSpritesList>.Instance.UnitAvatarClassName(_libraryItem.id);
                }

                _image.sprite = sprite;
            }
        }

        public int Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
                _textCount.text = _count.ToString();
            }
        }

        public float Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Clamps to the 0..1 slider range, so 1.3 becomes 1 and -0.2 becomes 0; the getter
                // returns the clamped value.
                _value = value < 0 ? 0 : (value > 1 ? 1 : value);

                if (_sliderProgress != null)
                {
                    // The slider is shown only while progress is above zero. A value of exactly 0
                    // hides it and leaves its old slider value untouched until progress resumes.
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

        public string Text
        {
            get
            {
                // With no progress text bound, reads return an empty string and writes are
                // dropped.
                return _textProgress != null ? _textProgress.text : string.Empty;
            }
            set
            {
                if (_textProgress != null)
                {
                    _textProgress.text = value;
                }
            }
        }

        #endregion

    }
}
