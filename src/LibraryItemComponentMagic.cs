/*
 * Reads a spell's damage, duration, radius, production and upgrade times, required mage house
 * level and its two price lists from a magic node; each number defaults to 0 when absent or
 * unparsable.
 */
using UnityEngine;
using System.Xml;

public class LibraryItemComponentMagic : LibraryItemComponent
{
	public LibraryItemComponentMagic (LibraryItem libraryItem, XmlNode node) : base (libraryItem)
	{
		XmlAttributeCollection attributes = node.Attributes;

		damage = GetIntFromAttributes (attributes, "damage", 0);
		time = GetIntFromAttributes (attributes, "time", 0);
		radius = GetIntFromAttributes (attributes, "radius", 0);
		productionTime = GetIntFromAttributes (attributes, "production_time", 0);
		// The attribute is named upgrade_time, but it is stored as upgradingTime.
		upgradingTime = GetIntFromAttributes (attributes, "upgrade_time", 0);
		mageHouseLevel = GetIntFromAttributes (attributes, "mage_house_level", 0);

		// With no production_price or upgrade_price child, the matching array stays null rather
		// than becoming empty.
		for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling) {
			switch (child.Name) {
			case "production_price":
				productionPrices = Price.CreateArrayFromXml(child);
				break;
			case "upgrade_price":
				upgradingPrices = Price.CreateArrayFromXml(child);
				break;
			}
		}
	}

	public int damage { get; private set; }
	public int time { get; private set; }
	public int radius { get; private set; }
	public int productionTime { get; private set; }
	public int upgradingTime { get; private set; }
	public int mageHouseLevel { get; private set; }
	public Price[] productionPrices { get; private set; }
	public Price[] upgradingPrices { get; private set; }
}
