/*
 * Builds a map from frameset id to offset/count records out of the children of a framesets node; a
 * null node leaves the map null.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class LibraryItemComponentFramesets : LibraryItemComponent
{
	public LibraryItemComponentFramesets (LibraryItem libraryItem, XmlNode node) : base (libraryItem)
	{
		if (node != null) {
			_framesets = new Dictionary<string, LibraryItemFrameset> (node.ChildNodes.Count);

			string id;
			int offset, count;
			XmlAttributeCollection attributes = null;
			for(XmlNode child = node.FirstChild; child != null; child = child.NextSibling) {
				attributes = child.Attributes;
				id = attributes["id"] == null ? string.Empty : attributes["id"].Value;
				offset = GetIntFromAttributes(attributes, "offset", 0);
				count = GetIntFromAttributes(attributes, "count", 0);
				// Add throws on duplicate ids, and a child without an id is stored under the empty
				// string.
				_framesets.Add( id, new LibraryItemFrameset ( id, offset, count ) );
			}
		} else {
				_framesets = null;
		}

	}

	/// <summary>
	/// Kept protected so that the unit subclass can look frames up by key.
	/// </summary>
	protected Dictionary<string, LibraryItemFrameset> _framesets;
}
