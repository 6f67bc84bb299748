/*
 * Computes battle results from progress fractions supplied by the caller: stars, win or loss,
 * resource loot and morale changes for both sides. The constructor fixes the defender's stock, the
 * steal caps and the largest possible morale swings. CalcProgress must run before the result
 * accessors mean anything. SetStoragesCapacity and AddResourceDamageByUnit feed LootByUnits.
 * BattleStatisticsMission reuses the calculation but ties every resource's loot to the destruction
 * percentage and reports zero morale change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleStatistics
{
    private Dictionary<string, Dictionary<string, long>> _resourceDamageByUnits
        = new Dictionary<string, Dictionary<string, long>>();

    // запасы ресурсов защищающегося
    private long _defenderCoins = 0;
    private long _defenderFood = 0;
    private long _defenderOpals = 0;

    // общая вместимость хранилищ защищающегося
    private long _defenderCoinsTotalCapacity = 0;
    private long _defenderFoodTotalCapacity = 0;
    private long _defenderOpalsTotalCapacity = 0;

    // добыча атакующего
    private long _attackerCoins = 0;
    private long _attackerFood = 0;
    private long _attackerOpals = 0;

    // лимиты на воровство
    private long _coinsStealLimit = 0;
    private long _foodStealLimit = 0;
    private long _opalsStealLimit = 0;

    // начльное значение морали
    private long _startAttackerMorale;
    private long _startDefenderMorale;

    // макс. возможное значение изменения морали (зависит от морали обеих сторон)
    private long _maxWinMorale;
    private long _maxLoseMorale;

    // изменение морали атакующего
    private long _attackerMoraleDelta = 0;

    // изменение морали защищающегося
    private long _defenderMoraleDelta = 0;
    private long _defenderMoraleCanWin = 0;

    // сумма весов аттакующей армии
    private int _attackArmyWeight = 0;

    // процент от разрушения строений
    protected int _attackProgress = 0;

    // разрушен ли замок? 
    private bool _castleDestroyed = false;

    // количество звезд (вычисляется на основе процентов 
    // и был ли разрушен замок или нет)
    private int _stars = 0;

    // выигрыш или нет
    private bool _battleWin = false;

    public BattleStatistics(
        long defenderCoins,
        long defenderFood,
        long defenderOpals,
        long attackerMorale,
        long defenderMorale,
        bool limits = true)
    {

        _defenderCoins = defenderCoins;
        _defenderFood = defenderFood;
        _defenderOpals = defenderOpals;

        if (limits)
        {
            InventoryItem inventoryItemCoins = Game.inventory.GetItemById("coins");
            InventoryItem inventoryItemFood = Game.inventory.GetItemById("food");
            InventoryItem inventoryItemOpals = Game.inventory.GetItemById("opals");

            // Each steal cap is the room left below the inventory item's limit, or zero when the
            // value is at or over it. Example: value 800 and limit 1000 give a cap of 200.
            _coinsStealLimit = inventoryItemCoins.value >= inventoryItemCoins.limit ? 0 : inventoryItemCoins.limit - inventoryItemCoins.value;
            _foodStealLimit  = inventoryItemFood.value >= inventoryItemFood.limit ? 0 : inventoryItemFood.limit - inventoryItemFood.value;
            _opalsStealLimit = inventoryItemOpals.value >= inventoryItemOpals.limit ? 0 : inventoryItemOpals.limit - inventoryItemOpals.value;
        }
        else
        {
            // Without limits, Math.Min in CalcProgress always returns the computed loot.
            _coinsStealLimit = long.MaxValue;
            _foodStealLimit  = long.MaxValue;
            _opalsStealLimit = long.MaxValue;

        }

        _startAttackerMorale = attackerMorale;
        _startDefenderMorale = defenderMorale;
        // The win swing takes attacker then defender, and the lose swing the reverse, so a weaker
        // attacker can gain more than it risks. Example: attacker 1000 and defender 1400 give win
        // 45 and lose 4.
        _maxWinMorale = calculateEloRating((int)_startAttackerMorale,(int)_startDefenderMorale);
        _maxLoseMorale = calculateEloRating((int)_startDefenderMorale,(int)_startAttackerMorale);

        // ограничения по хранилищам
        _defenderCoinsTotalCapacity = 0;
        _defenderFoodTotalCapacity = 0;
        _defenderOpalsTotalCapacity = 0;
    }


    /// <summary>
    /// Share of a 50-point pool, computed as 50 / (1 + 10^((A - B) / 400)), truncated and floored
    /// at 0. Equal ratings give 25; A = 1400 and B = 1000 give 50 / 11, which truncates to 4.
    /// </summary>
    public static int calculateEloRating(int ratingA, int ratingB)
    {
        const int winK = 50;
        int res = (int)((float)winK / (1 + Mathf.Pow(10, ((float)ratingA - (float)ratingB) / 400)));
        return res <= 0 ? 0 : res;
    }

    public void SetStoragesCapacity(long coins, long food, long opals)
    {
        _defenderCoinsTotalCapacity = coins;
        _defenderFoodTotalCapacity = food;
        _defenderOpalsTotalCapacity = opals;
    }

    public virtual void CalcProgress(float stealingCoinsProgress, float stealingFoodProgress, float stealingOpalsProgress, float defenderBuildingsDestroyProgress, bool isCastleAlive, float deployArmyWeightProgress)
    {
        _castleDestroyed = !isCastleAlive;


        _attackProgress = Mathf.FloorToInt(defenderBuildingsDestroyProgress * 100f);

        // 100% or more gives 3 stars; 66% or more with the castle destroyed gives 2; 66% or more
        // with the castle standing, or under 66% with it destroyed, gives 1; otherwise 0. Any star
        // counts as a win.
        _stars = _attackProgress >= 100 ? 3 : _attackProgress >= 66 && _castleDestroyed ? 2 : _attackProgress >= 66 && !_castleDestroyed || _attackProgress < 66 && _castleDestroyed ? 1 : 0;
        _battleWin = _stars >= 1;

        // Loot is the stolen fraction of the defender's stock, truncated and then capped. Example:
        // 1000 coins at 0.5 is 500, but a cap of 200 yields 200.
        _attackerCoins = Math.Min(_coinsStealLimit, (long)(_defenderCoins * stealingCoinsProgress));
        _attackerFood = Math.Min(_foodStealLimit, (long)(_defenderFood * stealingFoodProgress));
        _attackerOpals = Math.Min(_opalsStealLimit, (long)(_defenderOpals * stealingOpalsProgress));

        // handle morale 
        _defenderMoraleCanWin = _maxWinMorale;
        if (_battleWin)
        {
            // Example: a win swing of 25 at 70% gives ceil(17.5) = 18 to the attacker, the
            // defender loses 18, and 7 remains in defenderMoraleCanWin.
            _attackerMoraleDelta = (long)Mathf.Ceil(_maxWinMorale * _attackProgress / 100f); // resulting morale gained from attack, depending on the attack percent. 
            _defenderMoraleDelta = -_attackerMoraleDelta;
            _defenderMoraleCanWin = _maxWinMorale - _attackerMoraleDelta;

            // avoid negative morale
            _defenderMoraleDelta = AvoidNegativeMorale(_defenderMoraleDelta, _startDefenderMorale);
        }
        else
        {
            // On a loss, the attacker loses the lose swing scaled by the deployed-weight fraction
            // and rounded up. The defender's gain is set before the clamp, so it keeps the full
            // amount even when the attacker's loss is cut.
            _attackerMoraleDelta = -(long)Mathf.Ceil(_maxLoseMorale * deployArmyWeightProgress);
            _defenderMoraleDelta = -_attackerMoraleDelta;
            _attackerMoraleDelta = AvoidNegativeMorale(_attackerMoraleDelta, _startAttackerMorale);
        }
    }

    /// <summary>
    /// Shrinks a negative change so the resulting value stops at zero. Example: current 10 with
    /// change -18 gives -8, so the change becomes -10.
    /// </summary>
    private long AvoidNegativeMorale(long morale, long currValue)
    {
        long delta = currValue + morale;
        if (delta < 0)
            morale -= delta;
        return morale;
    }

    /// <summary>
    /// Accumulates per resource and per unit library id, so repeated calls for the same pair add
    /// up.
    /// </summary>
    public void AddResourceDamageByUnit(string resourceId, string unitLibraryItemId, long damageCapacity)
    {
        Dictionary<string, long> unitLibraryItemDamageDict = null;
        if (!_resourceDamageByUnits.TryGetValue(resourceId, out unitLibraryItemDamageDict))
        {
            unitLibraryItemDamageDict = new Dictionary<string, long>();
            _resourceDamageByUnits.Add(resourceId, unitLibraryItemDamageDict);
        }
        if (!unitLibraryItemDamageDict.ContainsKey(unitLibraryItemId))
            unitLibraryItemDamageDict.Add(unitLibraryItemId, 0);
        unitLibraryItemDamageDict[unitLibraryItemId] += damageCapacity;
    }

    public UnitLootInfo[] LootByUnits
    {
        get
        {
            List<UnitLootInfo> lootInfos = new List<UnitLootInfo>();

            foreach (KeyValuePair<string, Dictionary<string, long>> kv in _resourceDamageByUnits)
            {
                Dictionary<string, long> unitDamageDict = kv.Value;
                string resource = kv.Key;

                long total = getDefenderResourceTotalValue(resource);
                long capacity = getResourceTotalCapacity(resource);

                foreach (KeyValuePair<string, long> mkv in unitDamageDict)
                {
                    // Each unit's share is the defender's starting stock times its damage over the
                    // total storage capacity, using integer division. Example: stock 1000, damage
                    // 300 and capacity 2000 give 150. A zero capacity, which includes any resource
                    // other than coins, food or opals, throws DivideByZeroException.
                    long looted = total * mkv.Value / capacity;

                    lootInfos.Add(new UnitLootInfo(mkv.Key, resource, looted));
                }
            }

            return lootInfos.ToArray();
        }
    }

    protected long getDefenderResourceTotalValue(string resourceId)
    {
        switch (resourceId)
        {
            case "coins": return _defenderCoins;
            case "food": return _defenderFood;
            case "opals": return _defenderOpals;
            default: return 0;
        }
    }

    protected long getResourceTotalCapacity(string resource)
    {
        switch (resource)
        {
            case "coins": return _defenderCoinsTotalCapacity;
            case "food": return _defenderFoodTotalCapacity;
            case "opals": return _defenderOpalsTotalCapacity;
            default: return 0;
        }
    }

    #region MEMBER ACCESSORS

    public virtual long defenderMoraleCanWin
    { get { return _defenderMoraleCanWin; } }

    public virtual long defenderMoraleDelta
    { get { return _defenderMoraleDelta; } }

    /// <summary>
    /// What the defender keeps is the starting stock minus the loot from the last CalcProgress.
    /// </summary>
    public long defenderCoins { get { return _defenderCoins - _attackerCoins; } }
    public long defenderFood { get { return _defenderFood - _attackerFood; } }
    public long defenderOpals { get { return _defenderOpals - _attackerOpals; } }

    public virtual long attackerMoraleDelta
    { get { return _attackerMoraleDelta; } }

    public long attackerCoins { get { return _attackerCoins; } }
    public long attackerFood { get { return _attackerFood; } }
    public long attackerOpals { get { return _attackerOpals; } }

    public bool battleWin { get { return _battleWin; } }
    public bool castleDestroyed { get { return _castleDestroyed; } }

    public int attackProgress { get { return _attackProgress; } }
    public int stars { get { return _stars; } }

    #endregion
}

public class BattleStatisticsMission : BattleStatistics
{
    public BattleStatisticsMission(WorldMapItem mapItem,
        long defenderCoins,
        long defenderFood,
        long defenderOpals,
        long attackerMorale,
        long defenderMorale,
        bool limits = true)
        : base(
            defenderCoins,
            defenderFood,
            defenderOpals,
            attackerMorale,
            defenderMorale,
            limits
            )
    {
    }

    public override void CalcProgress(float stealingCoinsProgress, float stealingFoodProgress, float stealingOpalsProgress, float defenderBuildingsDestroyProgress, bool isCastleAlive, float deployArmyWeightProgress)
    {
        // All three resources are looted at the destruction fraction floored to a whole percent,
        // so 0.737 becomes 0.73; stars still use the raw fraction.
        _attackProgress = Mathf.FloorToInt(defenderBuildingsDestroyProgress * 100f);
        var attackProgress = _attackProgress / 100f;

        base.CalcProgress(attackProgress, attackProgress, attackProgress, defenderBuildingsDestroyProgress, isCastleAlive, deployArmyWeightProgress);
    }

    /// <summary>
    /// Missions report no morale change, whatever CalcProgress computed.
    /// </summary>
    public override long attackerMoraleDelta { get { return 0; } }

    public override long defenderMoraleDelta { get { return 0; } }

    public override long defenderMoraleCanWin { get { return 0; } }
}
