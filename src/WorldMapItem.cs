/*
 * Holds one world map point: its id, an optional parent id, its position, a title and optional
 * bonus prices, all set once by the constructor. State lists the stages from Locked to
 * CompletedFinal.
 */
using JetBrains.Annotations;

public class WorldMapItem
{
    [NotNull]
    public readonly string id;
    [CanBeNull]
    public readonly string parentId;
    public readonly int posX;
    public readonly int posY;
    [NotNull]
    public readonly string title;
    [CanBeNull]
    public readonly Price[] bonus;

    public WorldMapItem(
        [NotNull] string id,
        [CanBeNull] string parentId,
        int x,
        int y,
        [NotNull] string title,
        [CanBeNull] Price[] bonus)
    {
        this.id = id;
        this.parentId = parentId;
        posX = x;
        posY = y;
        this.title = title;
        this.bonus = bonus;
    }

    public enum State
    {
        Locked,
        Opened,
        Completed,
        CompletedFinal
    }
}
