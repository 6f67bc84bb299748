/*
 * Shows one unit in the upgrade list with its avatar, owned count and current level, greyed out
 * and unclickable when it cannot be selected. Refresh reads the unit's actual level, permit and
 * count from the ArmyManager singleton and the permits checker. HandlerClick forwards taps to the
 * handler given in OnCreate.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeUnitScreenItem : MonoBehaviour
{
    [SerializeField]
    private Image _image;

    [SerializeField]
    private Text _textCount;

    [SerializeField]
    private Text _textLevel;

    [SerializeField]
    private Button _button;

    private LibraryItem _libraryItem;
    private System.Action<UpgradeUnitScreenItem> _clickHandler;

    private int _count;
    private int _level;
    private bool _canSelect;

    #region Public Methods

    public void OnCreate(LibraryItem libraryItem, System.Action<UpgradeUnitScreenItem> clickHandler)
    {
        _libraryItem = libraryItem;
        _clickHandler = clickHandler;

        // The counters are reset without touching the labels; the first Refresh or canSelect
        // change writes them.
        _count = 0;
        _level = 0;

        Sprite sprite = null;

        if (_libraryItem != null)
        {
            sprite = Singleton<SerializedSpritesList>.Instance.UnitAvatarClassName(_libraryItem.id);
        }

        _image.sprite = sprite;
    }

    public void OnShow()
    {
        Refresh();
    }

    public void OnHide()
    {
        // Hiding greys the tile and disables its button until the next Refresh.
        this.canSelect = false;
    }

    /// <summary>
    /// Looks up the actual level through the ArmyManager singleton, not the army passed to the
    /// screen. A null upgrade entry means the maximum level, and the tile stays selectable.
    /// </summary>
    public void Refresh()
    {
        if (_libraryItem != null)
        {
            LibraryItem actualItem = Singleton<ArmyManager>.Instance.GetActualLibraryItem(_libraryItem);

            StorePermits.IUnitForUpgrade unit = StorePermits.PermitsChecker.Instance.GetUnitForUpgrade(actualItem.id);
            // Apart from the null case, the tile is selectable only when the permit is Allow,
            // NotEnoughResource1 or WrongBlacksmithLevel; any other permit greys it out.
            this.canSelect = unit == null || unit.Permit == StorePermits.Permits.UnitUpgrade.Allow || unit.Permit == StorePermits.Permits.UnitUpgrade.NotEnoughResource1 || unit.Permit == StorePermits.Permits.UnitUpgrade.WrongBlacksmithLevel;

            // canSelect is set first, so on a disabled tile Level and Count are stored but their
            // labels keep their old text until the tile is enabled again.
            this.Level = actualItem.level;
            this.Count = Singleton<ArmyManager>.Instance.GetAmountOfUnit(actualItem);
        }
    }

    public void HandlerClick()
    {
        if (_clickHandler != null)
        {
            _clickHandler(this);
        }
    }

    #endregion

    #region Public Properties

    public LibraryItem libraryItem 
    {
        get 
        {
            return _libraryItem;
        }
    }

    public bool canSelect
    {
        get
        {
            return _canSelect;
        }
        set
        {
            _canSelect = value;
            _image.material = !_canSelect ? Singleton<SerializedSpritesList>.Instance.MaterialGrayscale : null;
            _button.enabled = _canSelect;
            _textCount.enabled = _canSelect;
            _textLevel.enabled = _canSelect;
            // Re-enabling writes the stored count and level, catching up on values set while the
            // labels were disabled.
            if (_canSelect)
            {
                _textCount.text = _count.ToString();
                _textLevel.text = _level.ToString();
            }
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
            // While the label is disabled, only the field changes.
            if (_textCount.enabled)
            {
                _textCount.text = _count.ToString();
            }
        }
    }

    public int Level
    {
        get
        {
            return _level;
        }
        set
        {
            _level = value;
            if (_textLevel.enabled)
            {
                _textLevel.text = _level.ToString();
            }
        }
    }

    #endregion
}
