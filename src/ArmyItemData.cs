/// <summary>
/// An amount of one army item (unit or spell), as loaded from the server or built for a battle.
/// </summary>
public class ArmyItemData
{
    public ArmyItemData(LibraryItem libraryItem, int amount)
    {
        this.libraryItem = libraryItem;
        this.amount = amount;
    }

    public LibraryItem libraryItem { get; private set; }
    public int amount { get; private set; }
}
