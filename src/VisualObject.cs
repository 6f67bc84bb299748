/*
 * Builds the renderer layers for a library item: a main layer from its sprite or sequence, extra
 * layers for buildings, and a polygon collider for buildings and construction sites. Layer
 * positions come from pixel origins and a vertical offset taken from the sprite height, divided by
 * GlobalParams.PIX_PER_UNT. The sorting-order and sorting-offset setters later restack the layers'
 * local z inside one Z_SPACE step. SetColor and SetMaterial apply to every layer.
 */
using UnityEngine;
using System.Collections.Generic;
 
public class VisualObject : MonoBehaviour
{
    private float _width;
    private float _height;
    private ZSortingLayer _zSortingLayer;
    private LibraryItem _libraryItem;
    private Transform _transform;
    private List<SpriteRendererObject> _rendererLayers;
    private PolygonCollider2D _collider;

    /// <summary>
    /// Initialize VisualObject known library item
    /// </summary>
    /// <param name="libraryItem"></param>
    public void OnCreate (LibraryItem libraryItem)
    {
        _rendererLayers = new List<SpriteRendererObject> ();
        _libraryItem = libraryItem;
        _transform = transform;

        // Находим спрайт для главного слоя (дома, сооружения, юнита)
        SpriteSequence ss = null;
        Sprite s = null;
        SpritesStorage spritesStorage = SpritesStorage.instance;

        // у модели нет цельной спрайт-последовательности
        s = spritesStorage.GetSprite (libraryItem.id);
        // Looks up a single sprite first, then a sequence, then both again for mostParent. When
        // the fallback runs, the local libraryItem becomes the parent, so the crane test, origins
        // and building layers below use the parent, while _libraryItem keeps the original.
        if (s == null) {
            ss = spritesStorage.GetSpriteSeq (libraryItem.id);
            if (ss == null) {
                // данные о спрайте могут содержаться в родительской модели
                libraryItem = libraryItem.mostParent;
                s = spritesStorage.GetSprite (libraryItem.id);
                if (s == null) {
                    ss = spritesStorage.GetSpriteSeq (libraryItem.id);
                }
            } 
        }

        int offsetY;

        // Для кранов смещение по высоте не нужно
        if (libraryItem.id != "crane_3x3"
            && libraryItem.id != "crane_4x4"
            && libraryItem.id != "crane_5x5"
            )
        {
            if (s != null) {
                Rect r = s.rect;
                offsetY = (int)r.height;
            } else {
                offsetY = ss == null ? 0 : ss.height;
            }
        } else
        {
            offsetY = 0;
        }

        // Добавляем главный слой отрисовки для модели
        SpriteRendererObject spriteRenderer = GameObject.Instantiate (Singleton<PrefabsList>.Instance.spriteRendererObject);
        spriteRenderer.transform.SetParent (_transform, false);
        // If neither a sprite nor a sequence was found, Init receives a null sequence and only
        // logs a warning.
        if (s != null) {
            spriteRenderer.Init (s); 
        } else {
            spriteRenderer.Init (ss);
        }
        // Assigns a world position. With originY 50 and a sprite 200 pixels tall, y is 150 pixels
        // converted to units.
        spriteRenderer.transform.position = new Vector3 (
            libraryItem.originX / GlobalParams.PIX_PER_UNT, 
            (offsetY - libraryItem.originY) / GlobalParams.PIX_PER_UNT,
            0);
        AddLayer (spriteRenderer);

        // Добавляем дополнительные слои, если нужно
        if (libraryItem.building != null) {
            if (libraryItem.building.layers != null) {
                foreach (LibraryItemLayer layer in libraryItem.building.layers) {
                    spriteRenderer = GameObject.Instantiate (Singleton<PrefabsList>.Instance.spriteRendererObject);
                    spriteRenderer.transform.SetParent (_transform, false);
                    // Extra layers look for a sequence before a single sprite, the reverse of the
                    // main layer's order. Their x and y are offsets added to the item's origin.
                    ss = spritesStorage.GetSpriteSeq (layer.assetId);
                    if (ss != null) {
                        spriteRenderer.Init (ss);
                    } else {
                        spriteRenderer.Init (spritesStorage.GetSprite (layer.assetId));
                    }
                    AddLayer (spriteRenderer);
                    spriteRenderer.transform.position = new Vector3 (
                        (layer.x + libraryItem.originX) / GlobalParams.PIX_PER_UNT, 
                        (offsetY - (layer.y + libraryItem.originY)) / GlobalParams.PIX_PER_UNT,
                        0);
                }
            }

            GenerateCollider ();

        } else if (libraryItem.id == "construction_site_3x3"
                   || libraryItem.id == "construction_site_4x4"
                   || libraryItem.id == "construction_site_5x5"
                   )
        {
            GenerateCollider ();
        }
    }

    public void GenerateCollider ()
    {
        if (_collider == null && _rendererLayers.Count > 0) {
            // Attached to the main layer, which OnCreate adds first. Later calls do nothing once a
            // collider exists.
            _collider = _rendererLayers [0].gameObject.AddComponent<PolygonCollider2D> ();
        }
    }

    /// <summary>
    /// Add layer to VisualObject
    /// </summary>
    public void AddLayer (SpriteRendererObject layer)
    {
        _rendererLayers.Add (layer);
    }

    /// <summary>
    /// List of layers
    /// </summary>
    public List<SpriteRendererObject> layers {
        get {
            return _rendererLayers;
        }
    }

    public void SetColor (Color color)
    {
        foreach (SpriteRendererObject layer in _rendererLayers) {
            layer.color = color;
        }
    }

    /// <summary>
    /// Set Material
    /// </summary>
    /// <param name="material">Material</param>
    public void SetMaterial (Material material)
    {
        foreach (SpriteRendererObject layer in _rendererLayers) {
            // Every layer receives the same Material object.
            layer.material = material;
        }
    }

    /// <summary>
    /// Глубина (z значение) VisualObject
    /// </summary>
    public float zSortingValue {
        // _zSortingLayer is a struct held in a field, so the setters below change it in place and
        // then restack the layers.
        get { 
            return _zSortingLayer.z; 
        }
    }

    public int zSortingOrder {
        get {
            return _zSortingLayer.order;
        }
        set{
            _zSortingLayer.order = value;
            RefreshZSorting ();
        }
    }

    public int zSortingOffset {
        get {
            return _zSortingLayer.offset;
        }
        set {
            _zSortingLayer.offset = value;
            RefreshZSorting ();
        }
    }

    private void RefreshZSorting ()
    {
        int layersCount = _rendererLayers.Count;
        // Splits one Z_SPACE among the layers. With two layers, order 10 and offset 0, z is -0.1,
        // so layer 0 sits at -0.1 and layer 1 at -0.105.
        float elevation = ZSortingLayer.Z_SPACE / (float)layersCount;
        Vector3 v;

        for (int i = 0; i < layersCount; i++) {

            v = _rendererLayers [i].localPosition;
            v.z = _zSortingLayer.z - (elevation * (float)i);

            _rendererLayers [i].localPosition = v;
        }
    }

    public LibraryItem libraryItem {
        get {
            return _libraryItem;
        }
    }
}
