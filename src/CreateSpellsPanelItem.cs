/*
 * Displays one spell tile in the creation grid and reports clicks to the panel. OnCreate binds a
 * base spell and its avatar, resetting count and level to zero. OnShow then sets level and count
 * through their setters, and each setter fires the Animator "Start" trigger, so OnShow fires it
 * twice. Available tints the image white or gray without blocking clicks. HandlerButtonClick
 * raises OnClick with the tile itself when any handler is subscribed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CreateSpellsPanelItem : MonoBehaviour
{
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Text _textCount;
    [SerializeField]
    private Text _textLevel;

    private LibraryItem _libraryItem;
    private int _count;
    private int _level;

    private bool _available;

    public event Action<CreateSpellsPanelItem> OnClick;

    public void OnCreate(LibraryItem libraryItem)
    {
        _libraryItem = libraryItem;
        _count = 0;
        _level = 0;
        Sprite icon = null;
        if (_libraryItem != null)
        {
            icon = Singleton<SerializedSpritesList>.Instance.SpellAvatarClassName(_libraryItem.id);
        }
        _image.sprite = icon;
    }

    public void OnShow(int level, int count)
    {
        Level = level;
        Count = count;
    }

    public bool Available
    {
        get { return _available; }
        set
        {
            _available = value;
            _image.color = _available ? Color.white : Color.gray;
        }
    }

    public void HandlerButtonClick()
    {
        if (OnClick != null)
        {
            OnClick(this);
        }
    }

    public LibraryItem libraryItem
    {
        get { return _libraryItem; }
    }

    public int Count
    {
        get { return _count; }
        set
        {
            _count = value;
            _textCount.text = _count.ToString();
            GetComponent<Animator>().SetTrigger("Start");
        }
    }

    public int Level
    {
        get { return _level; }
        set
        {
            _level = value;
            _textLevel.text = _level.ToString();
            GetComponent<Animator>().SetTrigger("Start");
        }
    }
}
