using Assets.Scripts.Utils.GameEvents;

/// <summary>
/// One resource of the player. Value is not clamped to the limit; every change of value or limit
/// is announced through GameEventAggregator with the item id and the new number.
/// </summary>
public class InventoryItem
{
    private long _value;
    private long _limit;

    /// <summary>
    /// Starts empty and unlimited; storages set the limit of the resources they hold.
    /// </summary>
    public InventoryItem(string id)
    {
        this.id = id;
        _value = 0;
        _limit = long.MaxValue;
    }

    public string id { get; private set; }

    public long value
    {
        get { return _value; }
        set
        {
            if (_value == value)
            {
                return;
            }
            _value = value;
            if (GameEventAggregator.OnInventoryItemAmountChanged != null)
            {
                GameEventAggregator.OnInventoryItemAmountChanged.Push(new GameEventArgs<string, long>(id, _value));
            }
        }
    }

    public long limit
    {
        get { return _limit; }
        set
        {
            if (_limit == value)
            {
                return;
            }
            _limit = value;
            if (GameEventAggregator.OnInventoryItemLimitChanged != null)
            {
                GameEventAggregator.OnInventoryItemLimitChanged.Push(new GameEventArgs<string, long>(id, _limit));
            }
        }
    }

    /// <summary>
    /// Room left under the limit, never below 0: value 800 with limit 1000 gives 200.
    /// </summary>
    public long GetFreeSpace()
    {
        return _value < _limit ? _limit - _value : 0;
    }
}
