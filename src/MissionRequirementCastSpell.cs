/*
 * Counts casts of spells that share the configured spell's mostParent and are at least its level.
 * The spell is resolved from value once, at construction. An empty value, or one that resolves to
 * no item, leaves the spell null, and the requirement never advances.
 */
using Library;
using System;

public class MissionRequirementCastSpell : MissionRequirement
{
	public const string TYPE_STR = "castSpell";
	
	public MissionRequirementCastSpell(Attrs attrs) : base(attrs) {
		spell = String.IsNullOrEmpty(value) ? null : LibraryContainer.instance.GetItemById(value);
	}
	
	public LibraryItem spell {
		get;
		
		private set;
	}
	
	/// <summary>
	/// Example: the required spell is level 2. A cast of level 3 from the same root counts; level 1
	/// does not. Returns true only when count grew.
	/// </summary>
	public bool OnSpellUsed(string spellId) {
		LibraryItem spellItem = LibraryContainer.instance.GetItemById(spellId);
		
		if(spell != null && spellItem != null){
			if (spell.level <= spellItem.level && spell.mostParent == spellItem.mostParent)
			{
				count++;
				return true;	
			}

		}			
		return false;
	}
}
