/*
 * Draws a building library item as a stack of UI images. The first image holds the main sprite and
 * each later image holds one building layer. All are placed from the item's origin and centred
 * horizontally in this object's rect. The class also reports the images' bounds, and it pushes a
 * shared material and color to every image. Items that are not buildings only clear the old
 * sprites and store the item.
 */
using UnityEngine;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.GameEvents;
using UnityEngine.UI;

public class ImageOfFieldObject : MonoBehaviour
{
    [SerializeField]
    protected Image[] _images;
    
    protected LibraryItem _libraryItem;

    private bool _animationEnabled = false;

    private RectTransform _transform;

    protected Color _color;
    private Material _material;

    public virtual LibraryItem libraryItem
    {
        get { return _libraryItem; }
        
        set 
        {
            // The 2.2 scale is applied on every assignment, including null and non-building items.
            Vector3 scale = new Vector3(2.2f, 2.2f);
            // Old sprites are cleared only when an item was assigned before.
            if (_libraryItem != null)
            {
                //unload currnet sprite
                for (int i = 0; i < _images.Length; i++)
                {
                    if (_images[i].sprite != null)
                    {
                        _images[i].sprite = null;
                    }
                }
            }

            // Reads the current color back from the first image. The color setter compares against
            // this value, so it must match what the images show.
            _color = _images.Length > 0 ? _images[0].color : Color.white;
            transform.localScale = scale;

            _libraryItem = value;

            if (_libraryItem != null && _libraryItem.building != null)
            {
                if (_transform == null)
                {
                    _transform = transform as RectTransform;
                }
                if (_images.Length > 0)
                {
                    int i = 0;
                    int layersId = 0;
                    //first and main image
                    Image image = _images[i];
                    RectTransform imageTransform = image.transform as RectTransform;
                    // The main sprite is looked up in this order: the item's own id, then its
                    // topmost parent's id, then frame 0 of a sequence under the item's own id.
                    Sprite sprite = SpritesStorage.instance.GetSprite(_libraryItem.id);

                    if (sprite == null && _libraryItem.mostParent != null)
                    {
                        sprite = SpritesStorage.instance.GetSprite(_libraryItem.mostParent.id);
                    }

                    if (sprite == null)
                    {
                        SpriteSequence seq = SpritesStorage.instance.GetSpriteSeq(_libraryItem.id);
                        sprite = seq == null ? null : seq.GetSpriteByIndex(0);                        
                    }

                    image.sprite = sprite;
                    // Native size makes the rect match the sprite's pixels. The height and
                    // centring offset below are read from that rect.
                    image.SetNativeSize();

                    float mainImgHeight = imageTransform.rect.height;
                    // This is the horizontal offset that centres the main image. A 200 wide
                    // container with a 120 wide image gives 40, so originX 10 places the image at
                    // x 50.
                    float width = (_transform.rect.width - imageTransform.rect.width) / 2.0f;
                    Vector2 pos = imageTransform.anchoredPosition;
                    pos.x =  _libraryItem.originX + width;
                    pos.y = -1.0f * _libraryItem.originY;
                    imageTransform.anchoredPosition = pos;
                    
                    i++;

                    LibraryItemLayer [] layers = _libraryItem.building.layers;

                    while (i < _images.Length)
                    {
                        image = _images [i];
                        // Layers map to images by index, starting at image 1. Spare images are
                        // hidden. Layers beyond the last image are not drawn.
                        if (layers != null && layersId < layers.Length)
                        {
                            LibraryItemLayer layer = layers [layersId];
                            image.gameObject.SetActive(true);
                            // For layers a sprite sequence is tried before a single sprite, the
                            // reverse of the main image's order.
                            SpriteSequence seq = SpritesStorage.instance.GetSpriteSeq(layer.assetId);
                            if (seq != null)
                            {
                                image.sprite = seq.GetSpriteByIndex(0);
                            }
                            else
                            {
                                image.sprite = SpritesStorage.instance.GetSprite(layer.assetId);
                            }
                            image.SetNativeSize();
                            // A layer with no sprite is hidden, and its position uses a zero
                            // pivot.
                            image.gameObject.SetActive(image.sprite != null);
                            Vector2 pivot = image.sprite != null ? image.sprite.pivot : Vector2.zero;
                            
                            imageTransform = image.transform as RectTransform;
                            
                            pos = imageTransform.anchoredPosition;
                            pos.x = layer.x + _libraryItem.originX - pivot.x + width;
                            // The layer's y is measured down from the top of the main image and
                            // corrected by the sprite pivot. For example, height 100, layer.y 20,
                            // originY 10 and pivot.y 5 give 65.
                            pos.y = mainImgHeight - (layer.y + _libraryItem.originY) - pivot.y;
                            imageTransform.anchoredPosition = pos;
                        }
                        else
                        {
                            image.gameObject.SetActive(false);
                        }

                        i++;
                        layersId++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the widest image rect, counting hidden images too. It returns 0 when there are no
    /// images.
    /// </summary>
    public float getMaxWidth()
    {
        float width = 0;
        for (int i = 0; i < _images.Length; ++i)
        {
            RectTransform trans = _images[i].transform as RectTransform;
            if (trans.rect.width > width)
            {
                width = trans.rect.width;
            }
        }

        return width;
    }

    /// <summary>
    /// Returns the highest top edge, taken as height plus anchored y. Because it starts at 0,
    /// images that lie wholly below zero give 0.
    /// </summary>
    public float getMaxHeight()
    {
        float height = 0;
        for (int i = 0; i < _images.Length; ++i)
        {
            RectTransform trans = _images[i].transform as RectTransform;
            var trans_sizeDelta = trans.sizeDelta;
            if (trans_sizeDelta.y + trans.anchoredPosition.y > height)
            {
                var trans_sizeDelta2 = trans.sizeDelta;
                height = trans_sizeDelta2.y + trans.anchoredPosition.y;
            }
        }

        return height;
    }
    
    /// <summary>
    /// Only stores the flag. Nothing in this class reads it.
    /// </summary>
    public bool animationEnabled
    {
        get { return _animationEnabled; }

        set { _animationEnabled = value; }
    }

    public Material material
    {
        get { return _material; }

        set
        {
            // The material is pushed to every image only when it changes.
            if (_material != value)
            {
                _material = value;
                for (int i = 0; i < _images.Length; i++)
                {
                    _images[i].material = material;
                }
            }
        }
    }

    public Color color
    {
        get { return _color; }

        set
        {
            // The color is pushed to every image only when it differs from the cached value.
            if (_color != value)
            {
                _color = value;

                for (int i = 0; i < _images.Length; i++)
                {
                    _images[i].color = color;
                }
            }
        }
    }
}
