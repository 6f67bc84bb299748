/// <summary>
/// Read-only result records: a destroyed building paired with the library id of the unit credited
/// for it, and a loot amount credited to one unit for one resource.
/// </summary>
public class DestroyedBuildingInfo
{
    public DestroyedBuildingInfo(string buildingLibraryItemId, string unitLibraryItemId)
    {
        this.buildingLibraryItemId = buildingLibraryItemId;
        this.unitLibraryItemId = unitLibraryItemId;
    }
    public string buildingLibraryItemId { get; private set; }
    public string unitLibraryItemId { get; private set; }
}

public class UnitLootInfo
{
    public UnitLootInfo(string unitLibraryId, string resourceId, long value)
    {
        unitLibraryItemId = unitLibraryId;
        this.resourceId = resourceId;
        this.value = value;
    }
    public string unitLibraryItemId { get; private set; }
    public string resourceId { get; private set; }
    public long value { get; private set; }
}
