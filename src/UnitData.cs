/// <summary>
/// Pairs a library item id with an amount. Both are set once, and the read-only properties expose
/// them; subclasses can change the protected fields.
/// </summary>
public class UnitData
{
    protected string _libraryItemId;

    protected int _amount;

    public UnitData(string libraryItemId, int amount)
    {
        _libraryItemId = libraryItemId;
        _amount = amount;
    }

    public string libraryItemId
    {
        get { return _libraryItemId; }
    }

    public int amount
    {
        get { return _amount; }
    }
}
