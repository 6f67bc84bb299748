/*
 * Builds one catalogue entry from an XML node carried by a proto object. The constructor reads the
 * identity, class, title and origin attributes, then scans the child elements for descriptions,
 * framesets, unit, building and magic nodes. It then attaches the components that the parsed type
 * calls for. Links to the parent, most-parent and child items are resolved later by
 * FillParentsAndChild, which reads the libraryItem of each linked proto, so those items must
 * already be constructed. Equality is by id, and ordering compares barrack level for units and
 * mage house level for magic items.
 */
using UnityEngine;
using System.Xml;
using Loader.Processes;

public class LibraryItem : System.IComparable<LibraryItem>
{
	/// <summary>
	/// Unknown is the first member, so an item with no usable class_id keeps it as the default
	/// value of type.
	/// </summary>
	public enum Type { Unknown, Bitmap, SpriteSheet, Storage, Production, Building, Unit, Tower, Fence, OpenTerritory, Magic }

	public LibraryItem parent { get; private set; }
	public LibraryItem mostParent { get; private set; }
	public LibraryItem child { get; private set; }
	public int level { get; private set; }

	public string id { get; private set; }
	public string parentId { get; private set; }
	public string mostParentId { get; private set; }
	public Type type { get; private set; }
	public string title { get; private set; }

	public int originX { get; private set; }
	public int originY { get; private set; }

	/// <summary>
	/// Fence and OpenTerritory give 0 here, while only OpenTerritory gives 0 in gridOffsetOut, so a
	/// fence is 0 in and 1 out.
	/// </summary>
	public int gridOffsetIn { get { return type == Type.Fence || type == Type.OpenTerritory ? 0 : 1; } }
	public int gridOffsetOut { get { return type == Type.OpenTerritory ? 0 : 1; } }

	public string shortDescription { get; private set; }
	public string description { get; private set; }

	public LibraryItemComponentFramesets framesets { get; private set; }
	public LibraryItemComponentStorage storage { get; private set; }
	public LibraryItemComponentProduction production { get; private set; }
	public LibraryItemComponentTower tower { get; private set; }
	public LibraryItemComponentUnit unit { get; private set; }
	public LibraryItemComponentBuilding building { get; private set; }
	public LibraryItemComponentMagic magic { get; private set; }

	private InitializeLibraryProcess.ProtoLibraryItem _proto;

	public LibraryItem (InitializeLibraryProcess.ProtoLibraryItem proto)
	{
		_proto = proto;
		XmlNode node = proto.node;
		XmlAttributeCollection attributes = node.Attributes;
		level = _proto.level;
		parent = null;
		mostParent = null;
		child = null;
		// A missing attribute becomes an empty string rather than null, so later IsNullOrEmpty
		// checks and id comparisons never see null from here.
		id = attributes ["id"] == null ? string.Empty : attributes ["id"].Value;
		parentId = attributes ["parent_id"] == null ? string.Empty : attributes ["parent_id"].Value;
		mostParentId = attributes ["most_parent_id"] == null ? string.Empty : attributes ["most_parent_id"].Value;
		// The parse ignores case, so "unit" maps to Type.Unit, and a name that is not in the enum
		// throws out of the constructor.
		if (attributes ["class_id"] != null && !string.IsNullOrEmpty (attributes ["class_id"].Value)) {
			type = (Type)System.Enum.Parse (typeof(Type), attributes ["class_id"].Value, true);
		}
		title = attributes ["title"] == null ? string.Empty : attributes ["title"].Value;

		int originI = 0;
		originX = 0;
		// originX stays 0 when the attribute is absent or is not a whole number, for example
		// "12.5".
		if (attributes ["originx"] != null && int.TryParse (attributes ["originx"].Value, out originI)) {
			originX = originI;
		}
		originI = 0;
		originY = 0;
		if (attributes ["originy"] != null && int.TryParse (attributes ["originy"].Value, out originI)) {
			originY = originI;
		}
	
		XmlNode frameSetsNode = null;
		XmlNode unitNode = null;
		// Building and magic components are built during the scan whatever the type is, while the
		// framesets and unit nodes are only remembered for the type switch below. If a name
		// repeats, its later element overwrites the earlier one.
		for (XmlNode childNode = node.FirstChild; childNode != null; childNode = childNode.NextSibling) {
			switch (childNode.Name) {
			case "short_description":
				shortDescription = childNode.InnerText;
				break;
			case "description":
				description = childNode.InnerText;
				break;
			case "framesets":
				frameSetsNode = childNode;
				break;
			case "unit":
				unitNode = childNode;
				break;
			case "building":
				building = new LibraryItemComponentBuilding(this, childNode);
				break;
			case "magic":
				magic = new LibraryItemComponentMagic(this, childNode);
				break;
			}
		}

		// Production items get both a production and a storage component read from the item node
		// itself. A Unit's component also serves as its framesets, because the unit component
		// derives from the framesets component. A SpriteSheet without a framesets child passes
		// null, which leaves the frameset map empty.
		switch (type) {
		case Type.SpriteSheet:
			framesets = new LibraryItemComponentFramesets (this, frameSetsNode);
			break;
		case Type.Storage:
			storage = new LibraryItemComponentStorage (this, node);
			break;
		case Type.Production:
			production = new LibraryItemComponentProduction (this, node);
			storage = new LibraryItemComponentStorage (this, node);
			break;
		case Type.Tower:
			tower = new LibraryItemComponentTower (this, node);
			break;
		case Type.Unit:
			unit = new LibraryItemComponentUnit (this, unitNode, frameSetsNode);
			framesets = unit;
			break;
		}
	}

	/// <summary>
	/// Only the first call does work, because the proto is cleared afterwards. An empty title is
	/// copied from the most parent, so for a chain the most parent should be filled first.
	/// </summary>
	public void FillParentsAndChild()
	{
		if (_proto != null) {
			mostParent = _proto.mostParent == null ? null : _proto.mostParent.libraryItem;
			parent = _proto.parent == null ? null : _proto.parent.libraryItem;
			child = _proto.child == null ? null : _proto.child.libraryItem;

			_proto = null;

			if (string.IsNullOrEmpty (title) && mostParent != null){
				title = mostParent.title;
			}
		}
	}

	public override string ToString ()
	{
		return string.Format ("[LibraryItem: id={0}]", id);
	}

	public override bool Equals (object obj)
	{
		return obj is LibraryItem && (obj as LibraryItem).id == id;
	}

	/// <summary>
	/// Ties compare as 0, and so do items that have neither component. For example, units with
	/// barrack levels 2 and 3 return -1.
	/// </summary>
	public int CompareTo (LibraryItem other)
	{
		if (unit != null) {
			if (unit.barrackLevel < other.unit.barrackLevel) {
				return -1;
			} else if (unit.barrackLevel > other.unit.barrackLevel) {
				return 1;
			}
		} else if (magic != null) {
			if (magic.mageHouseLevel < other.magic.mageHouseLevel) {
				return -1;
			} else if (magic.mageHouseLevel > other.magic.mageHouseLevel) {
				return 1;
			}
		}
		return 0;
	}
}
