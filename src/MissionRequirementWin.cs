/*
 * Counts PvP wins that meet one of three conditions picked by the type string: a star threshold,
 * winning with exactly one dispatched unit type matching a configured unit, or the analyzer
 * reporting castle levels greater or equal. The constructor turns the inherited value into stars
 * or a library unit according to type. onPVPBattleFinished adds one to count and returns true for
 * each qualifying win.
 */
using Library;
using Assets.Scripts;

public class MissionRequirementWin : MissionRequirement
{
    public const string TYPE_STR = "winWithStars";
    public const string TYPE_STR_2 = "winUsingOnly";
	public const string TYPE_STR_3 = "winWithSameOrGreaterCastle";
	
    #region public methods
    public int stars {get; private set;}
    public LibraryItem usingOnlyUnit { get; private set; }

    public MissionRequirementWin(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
        if (type.Equals(TYPE_STR))
        {
            // int.Parse throws if the value is not an integer.
            stars = int.Parse(value);
        }
        else if (type.Equals(MissionRequirementWin.TYPE_STR_2))
        {
            usingOnlyUnit = LibraryContainer.instance.GetItemById(value);
        }
    }

    public bool onPVPBattleFinished(IBattleAnalyzer analyzer)
    {
        if (analyzer.battleWin)
        {
            if (type.Equals(TYPE_STR))
            {
                if (analyzer.stars >= stars)
                {
                    count++;
                    return true;
                }
            }
            else if (type.Equals(MissionRequirementWin.TYPE_STR_2))
            {
                LibraryItem[] dispatchedUnitTypes = analyzer.dispatchedUnitTypes;
                // Two dispatched unit types fail here even if both match the configured unit.
                if (dispatchedUnitTypes.Length == 1)
                {
                    LibraryItem unit = dispatchedUnitTypes[0];

                    // Matches on mostParent with an equal or higher level, e.g. configured level 2
                    // and dispatched level 3 with the same mostParent counts.
                    if (unit.level >= usingOnlyUnit.level && unit.mostParent == usingOnlyUnit.mostParent)
                    {
                        count++;
                        return true;
                    }
                }
            }
			else if (type.Equals(MissionRequirementWin.TYPE_STR_3) && analyzer.isCastleLevelsGreaterOrEqual)
			{
				count++;
				return true;
			}
        }
        // Losses and wins that miss the condition leave count unchanged.
        return false;
    }
    #endregion
}
