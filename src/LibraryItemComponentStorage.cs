/*
 * Reads a storage's product id and capacity from the item node, logging an error for an empty
 * product or zero capacity but keeping whatever was read.
 */
using UnityEngine;
using System.Xml;

public class LibraryItemComponentStorage : LibraryItemComponent
{
	public LibraryItemComponentStorage (LibraryItem libraryItem, XmlNode node) : base (libraryItem)
	{
		XmlAttributeCollection attributes = node.Attributes;

		productId = attributes ["product"] == null ? string.Empty : attributes ["product"].Value;
		capacity = GetIntFromAttributes (attributes, "capacity", 0);
		if (string.IsNullOrEmpty (productId)) {
			Debug.LogError ("Storage component productId is null " + libraryItem.id);
		}
		if(capacity == 0){
			Debug.LogError ("Storage component capacity == 0 " + libraryItem.id);
		}
	}

	public string productId { get; private set; }
	public int capacity { get; private set; }
}
