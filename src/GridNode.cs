/// <summary>
/// A cell of a path. Nodes are compared by reference, so one node object stands for its cell
/// during a search.
/// </summary>
public class GridNode
{
    public readonly int x;
    public readonly int y;

    public GridNode(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
