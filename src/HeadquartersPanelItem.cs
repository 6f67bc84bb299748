/*
 * Shows one army row: the unit's class avatar and its count.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeadquartersPanelItem : MonoBehaviour
{
    [SerializeField]
    private Image _image;

    [SerializeField]
    private Text _textCount;

    private int _count;

    private LibraryItem _libraryItem;

    public LibraryItem LibraryItem
    {
        get
        {
            return _libraryItem;
        }
        set
        {
            _libraryItem = value;
            Sprite sprite = null;
            // The avatar comes from the item's topmost parent id. A null item, or one with no
            // parent, clears the image.
            if (_libraryItem != null && _libraryItem.mostParent != null)
            {
                sprite = Singleton<SerializedSpritesList>.Instance.UnitAvatarClassName(_libraryItem.mostParent.id);
            }
            // The sprite is always assigned, so a stale avatar never survives a reassignment.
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
}
