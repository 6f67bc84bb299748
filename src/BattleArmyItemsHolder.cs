/*
 * Tracks how much of each army slot is used during a battle, where each slot is one ArmyItemData
 * holding either a unit or a spell. The constructor totals unit counts, unit weight and spell
 * counts once. UseUnitByIndex then advances the slot's usage and the running counters together,
 * keeping totals and used counts consistent. Spells also share one cap across all slots, on top of
 * each slot's own amount. Slots are addressed by their index in the array given to the
 * constructor.
 */
using UnityEngine;
// корисный холдер, который сильно облегчает доступ к даным об юнитах и их рспеределнии по категориям
// так же в нем сосредотачиваются методы работы с юнитами
public class BattleArmyItemsHolder : IBattleArmyItemsHolder
{
    /// <summary>
    /// Per-slot counter; amountOfNotUsed falls from amount to zero as TryToUse succeeds and never
    /// goes below zero.
    /// </summary>
    private sealed class BattleArmyItemHolder
    {
        private ArmyItemData _data;
        private int _used;

        public BattleArmyItemHolder(ArmyItemData data)
        {
            _data = data;
            _used = 0;
        }

        public bool TryToUse()
        {
            if (CanUse())
            {
                _used++;
                return true;
            }
            return false;
        }

        public bool CanUse()
        {
            return _used < _data.amount;
        }

        public LibraryItem libraryItem { get { return _data.libraryItem; } }
        public int amountAll { get { return _data.amount; } }
        public int amountOfNotUsed { get { return _data.amount - _used; } }
    }

    // свойства
    private BattleArmyItemHolder[] _armyItemHolders;

    private int _weightTotal;
    private int _weightLanded;
    private int _weightCapacity;

    private int _unitsNumTotal;
    private int _unitsNumUsed;

    private int _spellsNumTotal;
    private int _spellsNumUsed;
    private int _spellsUseLimit;
    public BattleArmyItemsHolder(ArmyItemData[] armyItems, int weightCapacity)
    {
        _weightTotal = 0;
        _weightLanded = 0;
        _unitsNumTotal = 0;
        _unitsNumUsed = 0;

        _weightCapacity = weightCapacity;

        _spellsNumTotal = 0;
        _spellsNumUsed = 0;
        _spellsUseLimit = 3;

        int len = armyItems.Length;
        ArmyItemData armyItem = null;
        _armyItemHolders = new BattleArmyItemHolder[len];
        for (int i = 0; i < len; ++i)
        {
            armyItem = armyItems[i];
            _armyItemHolders[i] = new BattleArmyItemHolder(armyItem);

            // Items with neither a unit nor a magic entry count toward no total, and the check and
            // use methods reject them.
            if (armyItem.libraryItem.unit != null)
            {
                _weightTotal += armyItem.libraryItem.unit.weight * armyItem.amount;
                _unitsNumTotal += armyItem.amount;
            }
            else if (armyItem.libraryItem.magic != null)
            {
                _spellsNumTotal += armyItem.amount;
            }
        }

        // Spell casts are capped at three per battle, or fewer if the army holds fewer spells.
        // Example: spell slots of 2 and 4 give a cap of 3, while a single slot of 1 gives 1.
        _spellsUseLimit = Mathf.Min(_spellsNumTotal, _spellsUseLimit);
    }

    /// <summary>
    /// Mirrors UseUnitByIndex without changing state; out-of-range indexes give false, and a spell
    /// slot also needs room under the shared cap.
    /// </summary>
    public bool CheckCanUseByIndex(int idx)
    {
        if (idx > -1 && idx < _armyItemHolders.Length)
        {
            BattleArmyItemHolder holder = _armyItemHolders[idx];
            if (holder.libraryItem.unit != null)
                return holder.CanUse();
            else if (holder.libraryItem.magic != null)
                return spellsNumAvailable > 0 && holder.CanUse();
        }
        return false;
    }

    /// <summary>
    /// Consumes one item and returns its library item, or null when the index is out of range, the
    /// slot is used up, the spell cap is reached, or the item is neither unit nor spell. Each unit
    /// use adds one unit's weight to the landed weight.
    /// </summary>
    public LibraryItem UseUnitByIndex(int idx)
    {
        BattleArmyItemHolder holder = null;
        if (idx >= 0 && idx < _armyItemHolders.Length)
        {
            holder = _armyItemHolders[idx];
            if (holder.libraryItem.unit != null)
            {
                if (holder.TryToUse())
                {
                    _weightLanded += holder.libraryItem.unit.weight;
                    _unitsNumUsed += 1;
                    return holder.libraryItem;
                }
            }
            else if (holder.libraryItem.magic != null)
            {
                if (spellsNumAvailable > 0 && holder.TryToUse())
                {
                    _spellsNumUsed += 1;
                    return holder.libraryItem;
                }
            }
        }
        return null;
    }

    public int GetNumOfUnitByIdx(int idx)
    {
        if (idx >= 0 && idx < _armyItemHolders.Length)
            return _armyItemHolders[idx].amountOfNotUsed;
        return 0;
    }

    public int GetTotalNumOfUnitByIdx(int idx)
    {
        if (idx >= 0 && idx < _armyItemHolders.Length)
            return _armyItemHolders[idx].amountAll;
        return 0;
    }

    public LibraryItem GetLibraryItemOfUnitByIdx(int idx)
    {
        if (idx >= 0 && idx < _armyItemHolders.Length)
            return _armyItemHolders[idx].libraryItem;
        return null;
    }

    /// <summary>
    /// Matches on library item id and returns the first matching slot, or -1; a null argument
    /// throws NullReferenceException.
    /// </summary>
    public int GetIndexOfLibraryItem(LibraryItem libraryItem)
    {
        for (int i = 0; i < _armyItemHolders.Length; ++i)
        {
            if (_armyItemHolders[i].libraryItem.id == libraryItem.id)
                return i;
        }
        return -1;
    }

    #region MEMBER ACCESSORS
    public int numOfArmyItems
    { get { return _armyItemHolders.Length; } }

    public int weightTotal
    { get { return _weightTotal; } }
    public int weightLanded
    { get { return _weightLanded; } }
    public int weightCapacity
    { get { return _weightCapacity; } }

    public int unitsNumTotal
    { get { return _unitsNumTotal; } }
    public int unitsNumUsed
    { get { return _unitsNumUsed; } }

    public int spellsUseLimit
    { get { return _spellsUseLimit; } }
    public int spellsNumTotal
    { get { return _spellsNumTotal; } }
    public int spellsNumUsed
    { get { return _spellsNumUsed; } }

    /// <summary>
    /// Measured against the cap, not slot amounts, so it can be positive while every spell slot is
    /// used up.
    /// </summary>
    public int spellsNumAvailable
    { get { return _spellsUseLimit - _spellsNumUsed; } }
    #endregion
}
