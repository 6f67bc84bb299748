/*
 * Reads a building's size, hit points, timing, army size, castle level, per-castle-level limits,
 * layers and construction prices from its XML node. It logs a non-positive size or hp as an error
 * but keeps the values. Limit lookups and the is* checks rely on mostParent, so they give
 * meaningful answers only after FillParentsAndChild has run.
 */
using UnityEngine;
using System.Xml;

public class LibraryItemComponentBuilding : LibraryItemComponent
{
	public LibraryItemComponentBuilding (LibraryItem libraryItem, XmlNode node) : base (libraryItem)
	{
		XmlAttributeCollection attributes = node.Attributes;

		sizeX = GetIntFromAttributes (attributes, "sizex", 0);
		sizeY = GetIntFromAttributes (attributes, "sizey", 0);
		if(sizeX <= 0 || sizeY <= 0){
			Debug.LogError ("Incorrect building size " + libraryItem.id);
		}
		hp = GetIntFromAttributes (attributes, "hp", 0);
		if(hp <= 0){
			Debug.LogError ("Incorrect hp " + libraryItem.id);
		}
		constructionTime = GetIntFromAttributes (attributes, "construction_time", 0);
		armySize = GetIntFromAttributes (attributes, "army_size", 0);
		castleLevel = GetIntFromAttributes (attributes, "castle_level", 0);

		// The limits are '|'-separated, and an entry that does not parse becomes 0, so "1|2|x"
		// gives [1, 2, 0].
		if (attributes ["limits"] != null) {
			string[] arr = attributes["limits"].Value.Split ('|');
			_limits = new int[arr.Length];
			int val = 0;
			for (int i = 0; i < arr.Length; i++) {
				int.TryParse (arr[i], out val);
				_limits [i] = val;
			}
		} else {
			_limits = null;
		}

		layers = null;
		constructionPrices = null;
		for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling) {
			switch (child.Name) {
			case "layers":
				layers = LibraryItemLayer.CreateArrayFromXml (child);
				break;
			case "construction_price":
				constructionPrices = Price.CreateArrayFromXml(child);
				break;
			}
		}
		// The fallback ensures constructionPrices is never null, even with no construction_price
		// element.
		if (constructionPrices == null) {
			constructionPrices = new Price[0];
		}
	}

	private int[] _limits;

	public int sizeX { get; private set; }
	public int sizeY { get; private set; }
	public int hp { get; private set; }
	public int constructionTime { get; private set; }
	public int armySize { get; private set; }
	public int castleLevel { get; private set; }
	public Price[] constructionPrices { get; private set; }

	public LibraryItemLayer[] layers { get; private set; }

	/// <summary>
	/// Non-root items defer to their most parent's building. For the root, no limits gives -1, a
	/// castle level of 0 or less gives 0, and a single entry applies at every level. Otherwise the
	/// level is clamped to the list: with "1|2|3", level 2 reads index 1 (2) and level 5 reads
	/// index min(3,5)-1 = 2 (3).
	/// </summary>
	public int GetLimitByCastleLevel(int castleLevel) {
		if (libraryItem.mostParent != null && libraryItem.id != libraryItem.mostParent.id) {
			return libraryItem.mostParent.building.GetLimitByCastleLevel (castleLevel);
		} else {
			if (_limits != null) {
				if (castleLevel > 0) {
					if (_limits.Length > 1) {
						return _limits [Mathf.Min (_limits.Length, castleLevel) - 1];
					} else
						return _limits [0];
				} else
					return 0;
			} else
				return -1;
		}
	}

	/// <summary>
	/// Each of these checks compares the most parent's id with a fixed id, so an item whose
	/// mostParent is still null returns false.
	/// </summary>
	public bool isCastle {
		get {
			return libraryItem.mostParent != null && libraryItem.mostParent.id == "castle_l01";
		}
	}

	public bool isBarrack {
		get {
			return libraryItem.mostParent != null && libraryItem.mostParent.id == "barrack_l01";
		}
	}

	public bool isMageHouse {
		get {
			return libraryItem.mostParent != null && libraryItem.mostParent.id == "mage_house_l01";
		}
	}

	public bool isWorkerHouse {
		get {
			return libraryItem.mostParent != null && libraryItem.mostParent.id == "worker_house_l01";
		}
	}

	public bool isHeadquarters {
		get {
			return libraryItem.mostParent != null && libraryItem.mostParent.id == "headquarters_l01";
		}
	}

	public bool isForge {
		get {
			return libraryItem.mostParent != null && libraryItem.mostParent.id == "forge_l01";
		}
	}
}
