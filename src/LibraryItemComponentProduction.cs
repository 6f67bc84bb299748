/*
 * Reads the product id and hourly output from the item's own node, logging an error for an empty
 * product or a zero rate while still keeping those values.
 */
using UnityEngine;
using System.Xml;

public class LibraryItemComponentProduction : LibraryItemComponent
{
	public LibraryItemComponentProduction (LibraryItem libraryItem, XmlNode node) : base (libraryItem)
	{
		XmlAttributeCollection attributes = node.Attributes;

		productId = attributes ["product"] == null ? string.Empty : attributes ["product"].Value;
		productionPerHour = GetIntFromAttributes (attributes, "production_per_hour", 0);
		if (string.IsNullOrEmpty (productId)) {
			Debug.LogError ("Production component productId is null " + libraryItem.id);
		}
		// Only exactly zero is logged, so a negative rate passes without an error.
		if(productionPerHour == 0){
			Debug.LogError ("Production component productionPerHour == 0 " + libraryItem.id);
		}
	}

	public string productId { get; private set; }
	public int productionPerHour { get; private set; }
}
