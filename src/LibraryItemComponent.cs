/*
 * Base class for item components: it keeps the owning item and supplies attribute readers that
 * fall back to a given default.
 */
using UnityEngine;
using System.Xml;
using System.Globalization;

public class LibraryItemComponent
{
	public LibraryItemComponent (LibraryItem libraryItem)
	{
		this.libraryItem = libraryItem;
	}

	public LibraryItem libraryItem { get; private set; }

	/// <summary>
	/// The default is returned when the attribute is missing or not a plain integer, so "7" gives 7
	/// while "7a" or "" give defaultValue.
	/// </summary>
	protected int GetIntFromAttributes(XmlAttributeCollection attributes, string name, int defaultValue){
		int value = 0;
		if (attributes [name] != null && int.TryParse (attributes[name].Value, out value)) {
			return value;
		}
		return defaultValue;
	}

	protected float GetFloatFromAttributes(XmlAttributeCollection attributes, string name, float defaultValue){
		float value = 0f;
		// Parses with the invariant culture, so the decimal separator does not depend on the machine's
		// locale.
		if (attributes [name] != null && float.TryParse (attributes[name].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value)) {
			return value;
		}
		return defaultValue;
	}
}
