/// <summary>
/// One entry of a battle log. The Type numbers are the ones the server stores. On the wire every
/// entry is {type, data:[frame, ...]}; Dispatch and CastSpell carry [frame, libId, source, cellx, celly],
/// SelectTarget and BuildingDestroyed [frame, source, target], the damage/attack entries
/// [frame, source, target, value], StartFrame and FinishFrame only [frame].
/// </summary>
public class BattleLogEntryData
{
    public enum Type
    {
        Unknown = 0,
        Dispatch = 1,
        CastSpell = 2,
        SelectTarget = 3,
        BuildingDestroyed = 4,
        StartFrame = 5,
        FinishFrame = 6,
        StartAttack = 7,
        StartDefend = 8,
        DamageBuilding = 9,
        DamageUnit = 10
    }

    /// <summary>
    /// Unknown for any number that is not a Type.
    /// </summary>
    public static Type IntToType(int value)
    {
        if (value >= (int)Type.Dispatch && value <= (int)Type.DamageUnit)
            return (Type)value;
        return Type.Unknown;
    }

    public BattleLogEntryData(Type type, int frame)
    {
        this.type = type;
        this.frame = frame;
    }

    /// <summary>
    /// Dispatch / CastSpell: the item put on the field, its id (source) and the cell.
    /// </summary>
    public BattleLogEntryData(Type type, int frame, LibraryItem libraryItem, int source, int x, int y)
        : this(type, frame)
    {
        this.libraryItem = libraryItem;
        this.source = source;
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// BuildingDestroyed as logged locally: the building item, the destroyer (source) and the building oid (target).
    /// </summary>
    public BattleLogEntryData(Type type, int frame, LibraryItem libraryItem, int source, int target)
        : this(type, frame)
    {
        this.libraryItem = libraryItem;
        this.source = source;
        this.target = target;
    }

    public BattleLogEntryData(Type type, int frame, int source, int target)
        : this(type, frame)
    {
        this.source = source;
        this.target = target;
    }

    public BattleLogEntryData(Type type, int frame, int source, int target, int value)
        : this(type, frame, source, target)
    {
        this.value = value;
    }

    public Type type { get; private set; }
    public int frame { get; private set; }
    public LibraryItem libraryItem { get; private set; }
    public int source { get; private set; }
    public int target { get; private set; }
    public int x { get; private set; }
    public int y { get; private set; }
    public int value { get; private set; }
}
