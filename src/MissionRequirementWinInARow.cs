/*
 * Tracks a PvP win streak in count, with the type string choosing what a streak win needs: any
 * win, a star threshold, or exactly one dispatched unit type matching a configured unit.
 * Qualifying wins add one to count, and any loss resets it to zero. A true result means count
 * changed, not that the battle was won.
 */
using Library;

public class MissionRequirementWinInARow : MissionRequirement
{
    public const string TYPE_STR = "winInARow";
	public const string TYPE_STR_2 = "winInARowWithStars";
	public const string TYPE_STR_3 = "winInARowUsingOnly";

    #region public properties
    public int stars { get; private set; }
    public LibraryItem usingOnlyUnit { get; private set; }

    public MissionRequirementWinInARow(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
        if (type.Equals(TYPE_STR_2))
        {
            stars = int.Parse(value);
        }
        else if (type.Equals(MissionRequirementWinInARow.TYPE_STR_3))
        {
            usingOnlyUnit = LibraryContainer.instance.GetItemById(value);
        }
    }

    public bool OnPVPBattleFinished(IBattleAnalyzer analyzer)
    {
        if (analyzer.battleWin)
        {
			if (type.Equals(TYPE_STR))
			{
				count++;
				return true;
			}
			else if (type.Equals(TYPE_STR_2))
			{
				if (analyzer.stars >= stars)
				{
					count++;
					return true;
				}
			}
            else if (type.Equals(MissionRequirementWinInARow.TYPE_STR_3))
            {
                LibraryItem[] dispatchedUnitTypes = analyzer.dispatchedUnitTypes;
                if (dispatchedUnitTypes.Length == 1)
                {
                    LibraryItem unit = dispatchedUnitTypes[0];

                    if (unit.level >= usingOnlyUnit.level && unit.mostParent == usingOnlyUnit.mostParent)
                    {
                        count++;
                        return true;
                    }
                }
            }
        }
        else
        {
            // The reset applies to every type, so a loss also returns true.
            count = 0;
            return true;
        }

        // A win that misses the condition neither extends nor breaks the streak.
        return false;
    }
    #endregion
}
