/// <summary>
/// A saved training queue of one building: start time of its head item, and items with their
/// counts as parallel arrays in queue order.
/// </summary>
public class HiringQueueProcessData
{
    public HiringQueueProcessData(int oid, int time, LibraryItem[] order, int[] amounts)
    {
        this.oid = oid;
        this.time = time;
        this.order = order;
        this.amounts = amounts;
    }

    public int oid { get; private set; }
    public int time { get; private set; }
    public LibraryItem[] order { get; private set; }
    public int[] amounts { get; private set; }
}
