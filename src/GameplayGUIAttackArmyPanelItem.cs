/*
 * Drives one slot of the attack army panel: the avatar, the count label, the 1-based index label
 * and a button that reports clicks back to the panel through onClick. Assigning libraryItem
 * switches the slot between filled and empty. ItemEnabled grays out the visible parts with a
 * shared grayscale material.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class GameplayGUIAttackArmyPanelItem : MonoBehaviour
{
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Text _textCount;
    [SerializeField]
    private Text _textIndex;
    [SerializeField]
    private Button _button;
    [SerializeField]
    private Image _emptyBackground;
    [SerializeField]
    private Image _avatarFrame;
    [SerializeField]
    private Image _levelBackground;
    [SerializeField]
    private Image _countBackground;
    private LibraryItem _libraryItem;
    private int _count;

    private int _index;

    private Action<GameplayGUIAttackArmyPanelItem> _onClick;

    public bool _itemEnabled;

    public LibraryItem libraryItem
    {
        get { return _libraryItem; }
        set
        {
            _libraryItem = value;
            // A non-null item shows every part and enables the slot. ItemEnabled is set last so
            // the material reaches the parts that were just turned on.
            if (_libraryItem != null)
            {
                _image.sprite = Singleton<SerializedSpritesList>.Instance.GetUnitOrSpellAvatar(_libraryItem.id);
                _image.enabled = true;
                _textCount.enabled = true;
                _textIndex.enabled = true;
                _emptyBackground.gameObject.SetActive(false);
                _avatarFrame.gameObject.SetActive(true);
                _levelBackground.gameObject.SetActive(true);
                _countBackground.gameObject.SetActive(true);
                ItemEnabled = true;
            }
            else
            {
                _image.sprite = null;
                _image.enabled = false;
                _textCount.enabled = false;
                _textIndex.enabled = false;
                _emptyBackground.gameObject.SetActive(true);
                _avatarFrame.gameObject.SetActive(false);
                _levelBackground.gameObject.SetActive(false);
                _countBackground.gameObject.SetActive(false);
                ItemEnabled = false;
            }
        }
    }

    public int count
    {
        get { return _count; }
        set
        {
            _count = value;
            _textCount.text = _count.ToString();
        }
    }

    public int index
    {
        get { return _index; }
        set
        {
            _index = value;
            // The index is stored 0-based but shown 1-based, so index 0 displays "1".
            _textIndex.text = (_index + 1).ToString();
        }
    }

    public bool ItemEnabled
    {
        get { return _itemEnabled; }
        set
        {
            _itemEnabled = value;
            // A null material restores each graphic's default look. Disabling swaps in grayscale
            // and also turns the button off.
            Material material = _itemEnabled ? null : Singleton<SerializedSpritesList>.Instance.MaterialGrayscale;
            _button.enabled = _itemEnabled;
            // Only parts that are currently shown get the material, so an empty slot leaves its
            // hidden parts untouched.
            if (_image.enabled)
            {
                _image.material = material;
            }
            if (_levelBackground.gameObject.activeSelf)
            {
                _levelBackground.material = material;
            }
            if (_countBackground.gameObject.activeSelf)
            {
                _countBackground.material = material;
            }
        }
    }

    public Action<GameplayGUIAttackArmyPanelItem> onClick
    {
        get { return _onClick; }
        set { _onClick = value; }
    }

    public void HandlerButtonClick()
    {
        // Clicks on a disabled slot, or on a slot with no handler, are ignored.
        if (_itemEnabled && _onClick != null)
        {
            _onClick(this);
        }
    }
}
