/*
 * Extends the frameset map with unit stats, enum-typed unit, target and attack kinds, and training
 * and upgrade prices. GetSpriteSequence turns a state and direction into a frameset key and
 * fetches the sequence from SpritesStorage. A derived item always defers to its most parent's
 * unit. A missing key falls back to a one-frame sequence that is built once and cached per key.
 */
using System.Xml;
using UnityEngine;
using System.Collections.Generic;

public class LibraryItemComponentUnit : LibraryItemComponentFramesets
{
	/// <summary>
	/// Flag values combine bitwise, so All is 3 and both Ground and Air are set in it.
	/// </summary>
	[System.FlagsAttribute]
	public enum UnitType
	{
		Ground = 1 << 0,
		Air    = 1 << 1,
		All    = Ground | Air
	}

    /// <summary>
    /// SP1 joins state and direction into a frameset key such as "walk_left". SP2 joins the item id
    /// and frameset id into the storage key.
    /// </summary>
    private const char SP1 = '_';
	private const char SP2 = ':';

	private string[] _framesetsIds;
	/// <summary>
	/// Caches the single-frame substitutes by requested key, so each missing key is built only
	/// once.
	/// </summary>
	private Dictionary<string, SpriteSequence> _lostSpriteSequences;

	public LibraryItemComponentUnit (LibraryItem libraryItem, XmlNode unitNode, XmlNode framesetsNode) : base (libraryItem, framesetsNode)
	{
		XmlAttributeCollection attributes = unitNode.Attributes;

		hp = GetIntFromAttributes (attributes, "hp", 0);
		dps = GetIntFromAttributes (attributes, "dps", 1);
		weight = GetIntFromAttributes (attributes, "weight", 1);
		trainingTime = GetIntFromAttributes (attributes, "training_time", 0);
		// The stored speed is the attribute divided by 10: the default 10 gives 1.0 and "25" gives
		// 2.5.
		speed = GetFloatFromAttributes (attributes, "speed", 10f) / 10f;
		barrackLevel = GetIntFromAttributes (attributes, "barracks_level", 1);
		forgeLevel = GetIntFromAttributes (attributes, "blacksmith_level", 1);
		attackDistance = GetIntFromAttributes (attributes, "distance", 1);
		upgradeTime = GetIntFromAttributes (attributes, "upgrade_time", 0);

		// Parsing ignores case and accepts comma-separated flag names such as "ground, air". An
		// unknown name throws.
		if (attributes ["unit_type"] != null) {
			unitType = (UnitType)System.Enum.Parse (typeof(UnitType), attributes ["unit_type"].Value, true);
		}
		if (attributes ["target"] != null) {
			targetType = (TargetType)System.Enum.Parse (typeof(TargetType), attributes ["target"].Value, true);
		}
		if (attributes ["attack_type"] != null) {
			attackType = (AttackType)System.Enum.Parse (typeof(AttackType), attributes ["attack_type"].Value, true);
		}

		trainingPrices = null;
		upgradePrices = null;
		for (XmlNode child = unitNode.FirstChild; child != null; child = child.NextSibling) {
			if (child.Name == "training_price") {
				trainingPrices = Price.CreateArrayFromXml (child);
			} else if (child.Name == "upgrade_price") {
				upgradePrices = Price.CreateArrayFromXml (child);
			}
		}
		if (trainingPrices == null) {
			trainingPrices = new Price[0];
		}
		if (upgradePrices == null) {
			upgradePrices = new Price[0];
		}

		// The key snapshot gives the fallback a "first" frameset id, which is the first in the
		// dictionary's enumeration order; both fields stay null when there are no framesets.
		if (_framesets != null) {
			_framesetsIds = new string[_framesets.Count];
			_framesets.Keys.CopyTo(_framesetsIds, 0);
			_lostSpriteSequences = new Dictionary<string, SpriteSequence>();
		}
	}

	public int hp { get; private set; }
	public int dps { get; private set; }
	public int weight { get; private set; }
	public int trainingTime { get; private set; }
	public float speed { get; private set; }
	public int barrackLevel { get; private set; }
	public int forgeLevel { get; private set; }
	public int attackDistance { get; private set; }
	public int upgradeTime { get; private set; }
	public Price[] trainingPrices { get; private set; }
	public Price[] upgradePrices { get; private set; }

	public UnitType unitType { get; private set; }
	public TargetType targetType { get; private set; }
	public AttackType attackType { get; private set; }

	/// <summary>
	/// For state name "attack" and direction name "up", the key is "attack_up" and the storage key
	/// is the item id plus ":attack_up". If that key is missing, it tries "walk_up" and then the
	/// first stored frameset, and wraps frame 0 in a new sequence with the source's size. It
	/// returns null with no framesets or when the fallback sequence is not found.
	/// </summary>
	public SpriteSequence GetSpriteSequence (UnitState state, Direction direction) {
		if (libraryItem.mostParent != null && libraryItem.id != libraryItem.mostParent.id) {
			return libraryItem.mostParent.unit.GetSpriteSequence(state, direction);
		} else {
			if (_framesets != null) {
				string id = state.name + SP1 + direction.name;
				if (_framesets.ContainsKey (id)) {
					return SpritesStorage.instance.GetSpriteSeq (libraryItem.id + SP2 + _framesets [id].id);
				} else {
					if(!_lostSpriteSequences.ContainsKey(id)){
						string firstFramesetId = UnitState.Walk.name + SP1 + direction.name;
						if (!_framesets.ContainsKey (firstFramesetId)) {
							firstFramesetId = _framesetsIds[0];
						}

						SpriteSequence firstSprites = SpritesStorage.instance.GetSpriteSeq (libraryItem.id + SP2 + firstFramesetId);

						// Logged, and no sequence is returned.
						if(firstSprites == null){
							Debug.LogError (libraryItem.id);
							return null;
						}

						Sprite firstFrame = firstSprites.GetSpriteByIndex (0);
						SpriteSequence result = new SpriteSequence(new Sprite[]{ firstFrame }, firstSprites.width, firstSprites.height);
						_lostSpriteSequences.Add(id, result);
					}
					return _lostSpriteSequences[id];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// A unit counts as an army unit exactly when it has at least one training price.
	/// </summary>
	public bool isArmyUnit {
		get {
			return trainingPrices.Length > 0;
		}
	}

	public bool isWorkerUnit {
		get {
			return libraryItem.id == "worker";
		}
	}
}
