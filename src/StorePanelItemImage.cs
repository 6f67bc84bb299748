/*
 * Shows a store preview of a library item as a stack of UI images placed inside a container. Awake
 * caches the parent RectTransform of the serialized default Image and creates the layer list. The
 * libraryItem setter then does the work once: it puts the item's own sprite on the default image,
 * then clones that image for each building layer. Each image is centred horizontally in the parent
 * and shifted by the layer offsets, the item origin and the sprite pivot. The setter relies on
 * Awake having run first, because it uses _layers and _parentTransform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StorePanelItemImage : MonoBehaviour
{
    //Fields
    [SerializeField]
    Image _defaultLayer;

    RectTransform _parentTransform;

    /// <summary>
    /// Holds every image placed for the item: the default image first, then one clone per building
    /// layer, including hidden clones.
    /// </summary>
    List<Image> _layers;

    LibraryItem _libraryItem;

    private void Awake()
    {
        _layers = new List<Image>();

        _parentTransform = _defaultLayer.transform.parent as RectTransform;
    }

    public LibraryItem libraryItem
    {
        get
        {
            return _libraryItem;
        }
        set
        {
            // Only the first assignment builds images; any later assignment logs a message and
            // changes nothing.
            if (_libraryItem == null)
            {
                _libraryItem = value;

                //Main layer
                if (_libraryItem.building != null)
                {
                    RectTransform imageTransform = _defaultLayer.gameObject.transform as RectTransform;
                    Image imageImage = _defaultLayer.gameObject.GetComponent<Image>();

                    // A sprite sequence shows its first frame; without one, a static sprite stored
                    // under the same id is used.
                    SpriteSequence spriteSeq = SpritesStorage.instance.GetSpriteSeq(_libraryItem.id);
                    if (spriteSeq != null)
                    {
                        imageImage.sprite = spriteSeq.GetSpriteByIndex(0);
                    }
                    else
                    {
                        imageImage.sprite = SpritesStorage.instance.GetSprite(_libraryItem.id);
                    }

                    // Sizing the rect to the sprite first is what makes the width and height read
                    // below match the shown sprite.
                    imageImage.SetNativeSize();

                    _layers.Add(imageImage);

                    // This is the main image's height, not the parent's; layer y values are
                    // flipped against it.
                    float parentHeight = imageTransform.rect.height;
                    // Horizontal offset that centres the main image, e.g. parent width 300 and
                    // image width 200 give 50.
                    float posX = (_parentTransform.rect.width - imageTransform.rect.width) / 2f;

                    // originY is negated because it counts downward while anchored y grows upward.
                    imageTransform.anchoredPosition = new Vector2(_libraryItem.originX + posX, -_libraryItem.originY);


                    //Other layers
                    if (_libraryItem.building.layers != null)
                    {
                        GameObject imageObject;

                        int i = 0;
                        while (i < _libraryItem.building.layers.Length)
                        {
                            LibraryItemLayer item = _libraryItem.building.layers[i];

                            // Each layer is a clone of the default image, so it copies that
                            // image's components and settings.
                            imageObject = Object.Instantiate(_defaultLayer.gameObject) as GameObject;
                            imageTransform = imageObject.transform as RectTransform;

                            // Parenting with worldPositionStays false, then zeroing position and
                            // setting unit scale, starts every clone from the same local state
                            // before it is placed.
                            imageTransform.SetParent(_parentTransform, false);
                            imageTransform.position = Vector3.zero;
                            imageTransform.localPosition = Vector3.zero;
                            imageTransform.localScale = Vector2.one;

                            imageImage = imageObject.GetComponent<Image>();

                            spriteSeq = SpritesStorage.instance.GetSpriteSeq(item.assetId);
                            if (spriteSeq != null)
                            {
                                imageImage.sprite = spriteSeq.GetSpriteByIndex(0);
                            }
                            else
                            {
                                imageImage.sprite = SpritesStorage.instance.GetSprite(item.assetId);
                            }

                            imageImage.SetNativeSize();
                            // A layer without a sprite is hidden and uses a zero pivot, but it
                            // still goes into _layers.
                            imageObject.SetActive(imageImage.sprite != null);
                            Vector2 pivot = imageImage.sprite != null ? imageImage.sprite.pivot : Vector2.zero;

                            _layers.Add(imageImage);

                            // Example: item.x 10, originX 5, pivot.x 20, posX 50 give x 45;
                            // parentHeight 200, item.y 30, originY 10, pivot.y 15 give y 145.
                            imageTransform.anchoredPosition = new Vector2(item.x + _libraryItem.originX - pivot.x + posX, parentHeight - (item.y + _libraryItem.originY) - pivot.y);

                            ++i;
                        }
                    }
                }
            }
            else
            {
                Debug.Log("StorePanelItemImage is already has LibraryItem");
            }
        }
    }
}
