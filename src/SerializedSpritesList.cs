/*
 * Stores sprites and materials set in the inspector and exposes them through getter-only
 * properties: resource icons in two sizes, unit and spell avatars, grid cell materials, shop and
 * mail artwork, glory stars and rendering materials. Four methods turn a string id into a sprite.
 * GetResourceIcon and UnitAvatarClassName go through lazily built static dictionaries that map
 * each key to a switch case number, while GetResourceSmallIcon and SpellAvatarClassName switch on
 * the string directly. The two avatar methods first cut the id at its first underscore, and
 * GetUnitOrSpellAvatar chains them, trying units before spells. Every lookup returns null when
 * nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Список сериализованных спрайтов, доступных напрямую из любого места проекта.
/// </summary>
[Prefab("Prefabs/SerSpritesList")]
public class SerializedSpritesList : Singleton<SerializedSpritesList>
{
	#region Sprites



	#region Resource icons
	/// <summary>
	/// These are the large resource icons. _armyIcon has no small counterpart in the next group.
	/// </summary>
	[SerializeField, Header("Resource icons")]
	private Sprite _coinsIcon;

	[SerializeField]
	private Sprite _foodIcon;

	[SerializeField]
	private Sprite _opalsIcon;

	[SerializeField]
	private Sprite _manaIcon;

	[SerializeField]
	private Sprite _realIcon;

	[SerializeField]
	private Sprite _xpIcon;

	[SerializeField]
	private Sprite _timeIcon;

	[SerializeField]
	private Sprite _armyIcon;
	#endregion

	#region Small Resource icons (used in price blocks)
	
	/// <summary>
	/// Small icons exist for coins, food, opals, mana, real, xp and time; there is no army entry.
	/// </summary>
	[SerializeField, Header("Small resource icons (for price blocks)")]
	private Sprite _coinsSmallIcon;

	[SerializeField]
	private Sprite _foodSmallIcon;

	[SerializeField]
	private Sprite _opalsSmallIcon;

	[SerializeField]
	private Sprite _manaSmallIcon;

	[SerializeField]
	private Sprite _realSmallIcon;

	[SerializeField]
	private Sprite _xpSmallIcon;

	[SerializeField]
	private Sprite _timeSmallIcon;

	#endregion


	#region Unit avatars
	/// <summary>
	/// Avatar fields are read through their properties or through UnitAvatarClassName, whose
	/// dictionary numbers must stay aligned with the cases in its switch.
	/// </summary>
	[SerializeField, Header("Unit avatars")]
	private Sprite _unitGnomekAvatar;

	[SerializeField]
	private Sprite _unitHobbitAvatar;

	[SerializeField]
	private Sprite _unitElfAvatar;

	[SerializeField]
	private Sprite _unitOrcAvatar;

	[SerializeField]
	private Sprite _unitEagleAvatar;

	[SerializeField]
	private Sprite _unitMageAvatar;

	[SerializeField]
	private Sprite _unitTrollAvatar;

	[SerializeField]
	private Sprite _unitScumAvatar;

	[SerializeField]
	private Sprite _unitSpiderAvatar;

	#endregion

	#region Spell avatars
	[SerializeField, Header("Spell avatars")]
	private Sprite _spellFireballAvatar;

	[SerializeField]
	private Sprite _spellHurricaneAvatar;

	[SerializeField]
	private Sprite _spellStonefallAvatar;

	#endregion

	
	#region Field grid cell materials
	[SerializeField, Header("Field grid cell materials")]
	private Material _gridMaterial;

	[SerializeField]
	private Material _gridMaterialSelected;

	[SerializeField]
	private Material _gridMaterialWrongPosition;

	[SerializeField]
	private Material _gridMaterialTowerAttackArea;

	[SerializeField]
	private Material _gridMaterialNearWall;

	[SerializeField]
	private Material _gridMaterialForbiddenZone;

	
	#endregion

	#region Any Sprites
	[SerializeField, Header("Any Sprites")]
	private Sprite _shield512_1;

	[SerializeField]
	private Sprite _shield512_2;

	[SerializeField]
	private Sprite _shield512_3;


	[SerializeField]
	private Sprite _food_refill_10;

	[SerializeField]
	private Sprite _food_refill_50;

	[SerializeField]
	private Sprite _food_refill_100;


	[SerializeField]
	private Sprite _coins_refill_10;

	[SerializeField]
	private Sprite _coins_refill_50;

	[SerializeField]
	private Sprite _coins_refill_100;

	[SerializeField]
	private Sprite _opals_refill_10;

	[SerializeField]
	private Sprite _opals_refill_50;

	[SerializeField]
	private Sprite _opals_refill_100;

	[SerializeField]
	private Sprite _mana_buy_1;

	[SerializeField]
	private Sprite _mana_buy_3;

	[SerializeField]
	private Sprite _mana_buy_5;


	[SerializeField]
	private Sprite _mail_bg_win;

	[SerializeField]
	private Sprite _mail_bg_lose;

	[SerializeField]
	private Sprite _helpArrow;

	[SerializeField]
	private Sprite _defaultUserAvatar;
	#endregion


	#region Glory Stars
	[SerializeField, Header("Glory Stars")]
	private Sprite _starOn;

	[SerializeField]
	private Sprite _starOff;
	#endregion


	#region Materials
	[SerializeField, Header("Materials")]
	private Material _materialGreyScale;

	[SerializeField]
	private Material _materialBlendLayer;
	
	[SerializeField]
	private Material _materialAddBlender;

	[SerializeField]
	private Material _unitsMasked;
	
	#endregion

	#endregion

	//статический словарь из строкового идентификатора ресурса в ID для switch, используется только методом GetResourceIcon
	private static Dictionary<string, int> _resourceIds;

	//статический словарь из mostParentUnitId в ID для switch, используется только методом UnitAvatarClassName
	private static Dictionary<string, int> _unitAvatarIds;


	#region Property

	#region Resource Icons

	/// <summary>
	/// Each property here returns its field as stored, with no checks.
	/// </summary>
	public Sprite coinsIcon { get { return _coinsIcon; } }
	public Sprite foodIcon { get { return _foodIcon; } }
	public Sprite opalsIcon { get { return _opalsIcon; } }
	public Sprite manaIcon { get { return _manaIcon; } }
	public Sprite realIcon { get { return _realIcon; } }
	public Sprite xpIcon { get { return _xpIcon; } }
	public Sprite timeIcon { get { return _timeIcon; } }

	/// <summary>
	/// The PascalCase properties return the same fields as the lowercase ones above, so either name
	/// gives the same sprite. For example, coinsIcon and CoinsIcon both read _coinsIcon.
	/// </summary>
	public Sprite CoinsIcon { get { return _coinsIcon; } }
	public Sprite FoodIcon { get { return _foodIcon; } }
	public Sprite OpalsIcon { get { return _opalsIcon; } }
	public Sprite ManaIcon { get { return _manaIcon; } }
	public Sprite RealIcon { get { return _realIcon; } }
	public Sprite XPIcon { get { return _xpIcon; } }

	public Sprite TimeIcon { get { return _timeIcon; } }

	public Sprite ArmyIcon { get { return _armyIcon; } }

	/// <summary>
	/// Получение главной иконки ресурса, которая отображается например при покупке.
	/// </summary>
	/// <returns>спрайт</returns>
	/// <param name="resource">Resource.</param>
	public Sprite GetResourceIcon(string resource)
	{
		// A null name skips the dictionary setup and returns null.
		if (resource != null)
		{
			//существование ключа в словаре дополнительно является флагом допустимости ресурса.
			//во время первого же запуска метода вызывается его инициализация, поэтому поиск будет работать

			//последующие же вызовы эти операции не выполняют
			if (_resourceIds == null)
			{
				// Built once, on the first call with a non-null name, and kept in a static field
				// shared by all instances; the argument 7 is only the starting capacity. There is
				// no "time" key, so the time icon is reached only through its properties. "army"
				// is a key here even though GetResourceSmallIcon has no army case.
				_resourceIds = new Dictionary<string, int>(
					7 //размер словаря заведомо известен и он fixed size (не меняется)
				//при добавлении/удалении ресурса тут нужно внести соответствующую поправку
				) {
					//key (resource), id for switch
					{"coins",0},
					{"food",1},
					{"opals",2},
					{"mana",3},
					{"real",4},
					{"xp",5},
					{"army",6}
				};
			}


			int resourceId;
			// Example: "opals" maps to 2 and case 2 returns _opalsIcon, while an unknown name such
			// as "time" misses and falls through to return null.
			if (_resourceIds.TryGetValue(resource, out resourceId))
			{
				switch (resourceId)
				{
					case 0:
						return _coinsIcon;
					case 1:
						return _foodIcon;
					case 2:
						return _opalsIcon;
					case 3:
						return _manaIcon;
					case 4:
						return _realIcon;
					case 5:
						return _xpIcon;
					case 6:
						return _armyIcon;
				}
			}
		}
		return null;
	}

	#endregion

	#region Small Resource Icons

	public Sprite CoinsSmallIcon { get { return _coinsSmallIcon; } }
	public Sprite FoodSmallIcon { get { return _foodSmallIcon; } }
	public Sprite OpalsSmallIcon { get { return _opalsSmallIcon; } }
	public Sprite ManaSmallIcon { get { return _manaSmallIcon; } }
	public Sprite RealSmallIcon { get { return _realSmallIcon; } }
	public Sprite TimeSmallIcon { get { return _timeSmallIcon; } }
	public Sprite XPSmallIcon { get { return _xpSmallIcon; } }


	/// <summary>
	/// Получение маленькой иконки ресурса, которая отображается в значках цен
	/// </summary>
	/// <returns>спрайт</returns>
	/// <param name="resource">Resource.</param>
	public Sprite GetResourceSmallIcon(string resource)
	{
		if (resource != null)
		{
			// Unlike GetResourceIcon, this switches on the string itself and uses no dictionary.
			// "time" has a small icon field but no case here, so "time" and "army" both return
			// null.
			switch (resource)
			{
				case "coins":
					return _coinsSmallIcon;
				case "food":
					return _foodSmallIcon;
				case "opals":
					return _opalsSmallIcon;
				case "mana":
					return _manaSmallIcon;
				case "real":
					return _realSmallIcon;
				case "xp":
					return _xpSmallIcon;

			}
		}
		return null;
	}


	#endregion

	#region Units avatars
	public Sprite GnomeAvatar { get { return _unitGnomekAvatar; } }
	public Sprite HobbitAvatar { get { return _unitHobbitAvatar; } }
	public Sprite ElfAvatar { get { return _unitElfAvatar; } }
	public Sprite OrcAvatar { get { return _unitOrcAvatar; } }
	public Sprite EagleAvatar { get { return _unitEagleAvatar; } }
	public Sprite MageAvatar { get { return _unitMageAvatar; } }
	public Sprite TrollAvatar { get { return _unitTrollAvatar; } }
	public Sprite ScumAvatar { get { return _unitScumAvatar; } }
	public Sprite SpiderAvatar { get { return _unitSpiderAvatar; } }

	/// <summary>
	/// Maps the part of libItemId before its first underscore to an avatar. Example: "troll_l01"
	/// has its underscore at index 5, which gives "troll"; that maps to 6 and returns
	/// _unitTrollAvatar. Only nine unit types have avatars, so "rabbit" returns null, and so does
	/// "peasant_woman", which is cut to "peasant".
	/// </summary>
	public Sprite UnitAvatarClassName(string libItemId)
	{
		int separatorIndex = libItemId.IndexOf("_");
		// Substring(0, separatorIndex) keeps everything before the underscore. When there is no
		// underscore, IndexOf returns -1 and the whole id is used, as with "spider".
		string baseId = separatorIndex >= 0 ? libItemId.Substring(0, separatorIndex) : libItemId;

		if (baseId != null)
		{
			//существование ключа в словаре дополнительно является флагом допустимости libraryItemId.
			//во время первого же запуска метода вызывается его инициализация, поэтому поиск будет работать

			//последующие же вызовы эти операции не выполняют
			if (_unitAvatarIds == null)
			{
				// These keys are bare names without the _l01 suffix, because the id has already
				// been cut at the underscore. The dictionary is static and built once; 9 is only
				// the starting capacity, and every key needs a matching case below.
				_unitAvatarIds = new Dictionary<string, int>(
					9   //размер словаря заведомо известен и он fixed size (не меняется)
				    //при добавлении/удалении юнита тут нужно внести соответствующую поправку
					) {
						//key (mostParentUnitId), id for switch
						{"gnome",0},
					    {"hobbit",1},
					    {"elf",2},
					    {"orc",3},
					    {"eagle",4},
					    {"mage",5},
					    {"troll",6},
					    {"scum",7},
					    {"spider",8}
					};
			}


			int layerId;
			// A missing key means the id is not a unit with an avatar. The method then returns
			// null, which lets GetUnitOrSpellAvatar go on to try the spell names.
			if (_unitAvatarIds.TryGetValue(baseId, out layerId))
			{
				switch (layerId)
				{
					case 0:
						return _unitGnomekAvatar;
					case 1:
						return _unitHobbitAvatar;
					case 2:
						return _unitElfAvatar;
					case 3:
						return _unitOrcAvatar;
					case 4:
						return _unitEagleAvatar;
					case 5:
						return _unitMageAvatar;
					case 6:
						return _unitTrollAvatar;
					case 7:
						return _unitScumAvatar;
					case 8:
						return _unitSpiderAvatar;
				}
			}
		}
		return null;
	}

	#endregion

	#region Spell Avatars

	public Sprite FireballAvatar { get { return _spellFireballAvatar; } }
	public Sprite HurricaneAvatar { get { return _spellHurricaneAvatar; } }
	public Sprite StonefallAvatar { get { return _spellStonefallAvatar; } }


	/// <summary>
	/// Cuts the id at its first underscore in the same way as UnitAvatarClassName, then matches the
	/// prefix against the three spell names directly. Example: "fireball_l01" becomes "fireball"
	/// and returns _spellFireballAvatar, and "hurricane" with no underscore is used whole.
	/// </summary>
	public Sprite SpellAvatarClassName(string libItemId)
	{
		int separatorIndex = libItemId.IndexOf("_");
		string baseId = separatorIndex >= 0 ? libItemId.Substring(0, separatorIndex) : libItemId;

		if (baseId != null)
		{
			switch (baseId)
			{
				case "fireball":
					return _spellFireballAvatar;
				case "hurricane":
					return _spellHurricaneAvatar;
				case "stonefall":
					return _spellStonefallAvatar;

			}
		}
		return null;
	}


	#endregion

	#region Avatars

	/// <summary>
	/// Tries the unit lookup first and falls back to the spell lookup only when that returns null.
	/// With the key sets shown, no name is both a unit and a spell, so the order does not change
	/// any result. Returns null when neither lookup matches.
	/// </summary>
	public Sprite GetUnitOrSpellAvatar(string libItemId)
	{
		Sprite ava = null;

		if (ava == null)
		{
			ava = UnitAvatarClassName(libItemId);
		}

		if (ava == null)
		{
			ava = SpellAvatarClassName(libItemId);
		}

		return ava;

	}
	#endregion


	#region field grid cell materials
	/// <summary>
	/// Grid materials are returned as stored; this class does not choose between them.
	/// </summary>
	public Material GridMaterial { get { return _gridMaterial; } }
	public Material GridMaterialSelected { get { return _gridMaterialSelected; } }
	public Material GridMaterialWrongPosition { get { return _gridMaterialWrongPosition; } }
	public Material GridMaterialTowerAttackArea { get { return _gridMaterialTowerAttackArea; } }
	public Material GridMaterialNearWall { get { return _gridMaterialNearWall; } }
	public Material GridMaterialForbiddenZone { get { return _gridMaterialForbiddenZone; } }

	#endregion

	#region other sprites
	/// <summary>
	/// Artwork properties keep their fields' names, amount suffixes included, so coins_refill_50
	/// returns _coins_refill_50.
	/// </summary>
	public Sprite shield512_1 { get { return _shield512_1; } }
	public Sprite shield512_2 { get { return _shield512_2; } }
	public Sprite shield512_3 { get { return _shield512_3; } }


	public Sprite food_refill_10 { get { return _food_refill_10; } }
	public Sprite food_refill_50 { get { return _food_refill_50; } }
	public Sprite food_refill_100 { get { return _food_refill_100; } }


	public Sprite coins_refill_10 { get { return _coins_refill_10; } }
	public Sprite coins_refill_50 { get { return _coins_refill_50; } }
	public Sprite coins_refill_100 { get { return _coins_refill_100; } }

	public Sprite opals_refill_10 { get { return _opals_refill_10; } }
	public Sprite opals_refill_50 { get { return _opals_refill_50; } }
	public Sprite opals_refill_100 { get { return _opals_refill_100; } }

	public Sprite mana_buy_1 { get { return _mana_buy_1; } }
	public Sprite mana_buy_3 { get { return _mana_buy_3; } }
	public Sprite mana_buy_5 { get { return _mana_buy_5; } }


	public Sprite mail_bg_win { get { return _mail_bg_win; } }
	public Sprite mail_bg_lose { get { return _mail_bg_lose; } }

	/// <summary>
	/// This HelpArrow is a Sprite, separate from the HelpArrow field of the same name in
	/// PrefabsList.
	/// </summary>
	public Sprite HelpArrow { get { return _helpArrow; } }


	public Sprite DefaultUserAvatar { get { return _defaultUserAvatar; } }
	#endregion


	#region GloryLevels

	public Sprite StarOnSprite { get { return _starOn; } }
	public Sprite StarOffSprite { get { return _starOff; } }

	#endregion

	#region materials

	/// <summary>
	/// MaterialGrayscale reads _materialGreyScale, and MaterialUnitsMasked below reads
	/// _unitsMasked; the property names and the field names differ.
	/// </summary>
	public Material MaterialGrayscale { get { return _materialGreyScale; } }

	public Material BlendLayerMaterial { get { return _materialBlendLayer; } }

    public Material MaterialAddBlender{ get{ return _materialAddBlender; } }
	public Material MaterialUnitsMasked{ get{ return _unitsMasked; } }

	#endregion
	#endregion
}
