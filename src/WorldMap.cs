using System.Collections.Generic;

/// <summary>
/// Locations of the campaign map and the player's progress on each. A location with no recorded
/// progress is open when it has no parent or its parent is completed, and locked otherwise.
/// </summary>
public class WorldMap
{
    private static WorldMap _instance;

    private readonly Dictionary<string, WorldMapItem> _items = new Dictionary<string, WorldMapItem>();
    private readonly Dictionary<string, WorldMapItem.State> _states = new Dictionary<string, WorldMapItem.State>();

    public static WorldMap instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new WorldMap();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Forgets every location and all progress.
    /// </summary>
    public void Reset()
    {
        _items.Clear();
        _states.Clear();
    }

    /// <summary>
    /// A location with an id already present replaces it.
    /// </summary>
    public void AddItem(WorldMapItem item)
    {
        _items[item.id] = item;
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public WorldMapItem GetWorldItemById(string id)
    {
        WorldMapItem item;
        return id != null && _items.TryGetValue(id, out item) ? item : null;
    }

    /// <summary>
    /// Keeps the better of the recorded and the new state, so losing a replay never takes progress
    /// back. Stars and the two trailing values (battle loot, or star regeneration times on load)
    /// are not read back by anything, so they are not kept.
    /// </summary>
    public void ChangeLocationState(string id, WorldMapItem.State state, int stars, long value1, long value2)
    {
        WorldMapItem.State oldState;
        if (!_states.TryGetValue(id, out oldState) || state > oldState)
        {
            _states[id] = state;
        }
    }

    public WorldMapItem.State GetStateOfLocationById(string id)
    {
        WorldMapItem.State state;
        if (id != null && _states.TryGetValue(id, out state))
        {
            return state;
        }
        WorldMapItem item = GetWorldItemById(id);
        if (item == null)
        {
            return WorldMapItem.State.Locked;
        }
        if (string.IsNullOrEmpty(item.parentId))
        {
            return WorldMapItem.State.Opened;
        }
        WorldMapItem.State parentState;
        if (_states.TryGetValue(item.parentId, out parentState) &&
            (parentState == WorldMapItem.State.Completed || parentState == WorldMapItem.State.CompletedFinal))
        {
            return WorldMapItem.State.Opened;
        }
        return WorldMapItem.State.Locked;
    }

    /// <summary>
    /// Sum of the location's bonus prices in that resource; 0 for an unknown location.
    /// </summary>
    public long GetBonusResourceValueOfLocationById(string id, string resource)
    {
        long total = 0;
        WorldMapItem item = GetWorldItemById(id);
        if (item != null && item.bonus != null)
        {
            foreach (var price in item.bonus)
            {
                if (price != null && price.productId == resource)
                {
                    total += price.value;
                }
            }
        }
        return total;
    }
}
