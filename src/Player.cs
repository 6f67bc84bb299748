using Assets.Scripts.Utils.GameEvents;
using Inventory;

/// <summary>
/// The signed-in player's profile. Level and experience are mirrored into the current inventory's
/// items "level" and "xp"; gaining experience past a threshold raises the level, and a level change
/// (other than the first value after start) pushes GameEventAggregator.OnPlayerLevelChanged.
/// </summary>
public class Player
{
    private static Player _instance;

    private int _level;
    private long _experience;

    public static Player instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Player();
            }
            return _instance;
        }
    }

    public string villageTitle { get; set; }

    public RevengeList RevengeList { get; set; }

    public bool canSendFreeMana { get; set; }

    public int level
    {
        get { return _level; }
        set
        {
            if (_level == value)
            {
                return;
            }
            int oldLevel = _level;
            _level = value;
            SetInventoryValue("level", value);
            if (oldLevel > 0 && GameEventAggregator.OnPlayerLevelChanged != null)
            {
                GameEventAggregator.OnPlayerLevelChanged.Push(new GameEventArgs<long>(value));
            }
        }
    }

    /// <summary>
    /// An increase that reaches a higher level's threshold sets that level (several levels at once
    /// give one change). The level never goes down here.
    /// </summary>
    public long experience
    {
        get { return _experience; }
        set
        {
            long oldExperience = _experience;
            _experience = value;
            SetInventoryValue("xp", value);
            if (value > oldExperience && _level > 0)
            {
                int levelByExperience = GlobalParams.GetLevelByExperience(value);
                if (levelByExperience > _level)
                {
                    level = levelByExperience;
                }
            }
        }
    }

    /// <summary>
    /// Read from the current inventory's item "morale"; 0 before an inventory exists.
    /// </summary>
    public int morale
    {
        get
        {
            InventoryContainer inventory = InventoryContainer.current;
            return inventory == null ? 0 : (int)inventory.GetItemById("morale").value;
        }
    }

    private static void SetInventoryValue(string id, long value)
    {
        InventoryContainer inventory = InventoryContainer.current;
        if (inventory != null)
        {
            inventory.GetItemById(id).value = value;
        }
    }
}
