/// <summary>
/// Read-only player profile holding an id, long resource amounts (real, coins, food, opals, mana,
/// morale), level, xp, title, army size, shield, and the current unit and spell upgrade data. Every
/// value is fixed in the constructor; the parameters unitUpgData and spellsUpgData go to
/// unitUpgradeData and spellsUpgradeData.
/// </summary>
public class ProfileData
{
    public ProfileData(string id, long real, long coins, long food, long opals, long mana, long morale, int level, long xp, string title, int armySize, ShieldData shield, UnitUpgradeData unitUpgData, UnitUpgradeData spellsUpgData)
    {
        this.id = id;
        this.real = real;
        this.coins = coins;
        this.food = food;
        this.opals = opals;
        this.mana = mana;
        this.morale = morale;
        this.level = level;
        this.xp = xp;
        this.title = title;
        this.armySize = armySize;
		this.shield = shield;
        unitUpgradeData = unitUpgData;
        spellsUpgradeData = spellsUpgData;
	}

    public string id { get; private set; }

	public long real { get; private set; }

	public long coins { get; private set; }

	public long food { get; private set; }

	public long opals { get; private set; }

	public long mana { get; private set; }

	public long morale { get; private set; }

	public int level { get; private set; }

	public long xp { get; private set; }

	public string title { get; private set; }

	public int armySize { get; private set; }

	public ShieldData shield { get; private set; }
    
    public UnitUpgradeData unitUpgradeData { get; private set; }
    public UnitUpgradeData spellsUpgradeData { get; private set; }
}
