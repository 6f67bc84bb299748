/// <summary>
/// The army taken into a battle, slot by slot, as the battle panels read it.
/// </summary>
public interface IBattleArmyItemsHolder
{
    int numOfArmyItems { get; }
    int spellsNumAvailable { get; }

    int GetNumOfUnitByIdx(int idx);
    int GetTotalNumOfUnitByIdx(int idx);
    LibraryItem GetLibraryItemOfUnitByIdx(int idx);
}
