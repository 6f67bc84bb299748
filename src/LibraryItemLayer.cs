/*
 * Holds one drawable layer, made of an asset id and integer x/y offsets, and builds arrays of
 * layers from the children of an XML node.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class LibraryItemLayer
{
	public LibraryItemLayer (XmlNode node)
	{
		XmlAttributeCollection attributes = node.Attributes;

		// Coordinates default to 0 when absent or unparsable, and the asset id defaults to empty.
		assetId = attributes ["asset"] == null ? String.Empty : attributes ["asset"].Value;
		int val = 0;
		x = 0;
		if (attributes ["x"] != null && int.TryParse (attributes ["x"].Value, out val)) {
			x = val;
		}
		val = 0;
		y = 0;
		if (attributes ["y"] != null && int.TryParse (attributes ["y"].Value, out val)) {
			y = val;
		}
	}

	public string assetId { get; private set; }
	public int x { get; private set; }
	public int y { get; private set; }

	/// <summary>
	/// Children whose asset id is empty are dropped, so three children with one lacking an asset
	/// give a two-element array.
	/// </summary>
	public static LibraryItemLayer[] CreateArrayFromXml(XmlNode node){
		List<LibraryItemLayer> list = new List<LibraryItemLayer>();
		LibraryItemLayer lile = null;
		for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling) {
			lile = new LibraryItemLayer (child);
			if (!string.IsNullOrEmpty (lile.assetId)) {
				list.Add (lile);
			}
		}
		return list.ToArray ();
	}
}
