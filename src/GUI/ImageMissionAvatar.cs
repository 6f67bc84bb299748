/*
 * Shows a mission avatar. Buildings, or a null item, go through the base class's layered building
 * layout at unit scale. A unit gets one avatar sprite in the first image, and every other image is
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GUI
{
    public class ImageMissionAvatar : ImageOfFieldObject
    {
        public override LibraryItem libraryItem
        {
            get { return _libraryItem; }

            set
            {
                // A building or null item uses the base setter, which applies a 2.2 scale. The
                // next line sets the scale back to 1 for this avatar.
                if (value == null || value.building != null)
                {
                    base.libraryItem = value;
                    transform.localScale = new Vector3(1, 1);
                }
                else if (value.unit != null)
                {

                    // These images may still hold the native size and offset from an earlier
                    // building layout. So each image with a sprite is cleared, moved back to its
                    // origin and stretched to fill its parent.
                    if (_libraryItem != null)
                    {
                        foreach (Image image in _images)
                        {
                            if (image.sprite != null)
                            {
                                image.sprite = null;

                                RectTransform trans = image.transform as RectTransform;

                                trans.anchoredPosition = new Vector2();
                                trans.sizeDelta = new Vector2((trans.parent.transform as RectTransform).rect.width,
                                                              (trans.parent.transform as RectTransform).rect.height);
                            }
                        }
                    }
                    _color = _images.Length > 0 ? _images[0].color : Color.white;

                    _libraryItem = value;
                    for (int i = 0; i < _images.Length; i++)
                    {
                        Image image = _images[i];
                        if (i == 0)
                        {
                            // The sprite is looked up by the unit's own id. An item that is
                            // neither a unit nor a building changes nothing, not even the stored
                            // item.
                            image.sprite = Singleton<SerializedSpritesList>.Instance.UnitAvatarClassName(_libraryItem.id);
                        
                            image.gameObject.SetActive(true);
                        }
                        else
                        {
                            image.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }
}
