/*
 * Reads a tower's dps attribute, using 3 when it is absent or not an integer.
 */
using System.Xml;

public class LibraryItemComponentTower : LibraryItemComponent
{
    public LibraryItemComponentTower (LibraryItem libraryItem, XmlNode node) : base (libraryItem)
	{
		dps = GetIntFromAttributes (node.Attributes, "dps", 3);
	}

	public int dps { get; private set; }
}
