using System.Collections.Generic;

namespace Library
{
    /// <summary>
    /// Read access to the item catalogue that the army needs.
    /// </summary>
    public interface ILibrary
    {
        LibraryItem GetItemById(string id);

        /// <summary>
        /// The first level of the item's chain, or the item itself when it has no chain.
        /// </summary>
        LibraryItem GetBaseItem(LibraryItem item);

        bool IsArmyUnit(LibraryItem item);

        bool IsSpell(LibraryItem item);

        /// <summary>
        /// Base items of every hireable army unit.
        /// </summary>
        List<LibraryItem> GetUnits();
    }
}
