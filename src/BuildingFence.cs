/*
 * Fence segment that picks its sprite frame from which diagonal neighbours are linked. NE and SW
 * present without NW or SE give VERTICAL, NW and SE present without NE or SW give HORIZONTAL, and
 * anything else gives CORNER. AddNeighbor and RemoveNeighbor keep a set keyed by direction name
 * and refresh the frame only on a real change. The set is cleared when the fence goes back to the
 * pool.
 */
using UnityEngine;
using System.Collections.Generic;
using Library;

public class BuildingFence : BaseBuilding 
{
    private Dictionary<string, Direction> _neighbors;
    private FenceType _type;

    public BuildingFence() : base() {}

    public override void OnCreate(LibraryItem libraryItem)
    {
        base.OnCreate(libraryItem);

        _neighbors = new Dictionary<string, Direction>();
    }

    public override void OnPopFromCache(LibraryItem libraryItem)
    {
        base.OnPopFromCache(libraryItem);

        // A fence whose stored type is CORNER skips this refresh on reuse.
        if (_type != FenceType.CORNER) 
        {
            RefreshFenceType();
        }
    }

    public override void OnPushToCache()
    {
        _neighbors.Clear();

        base.OnPushToCache();
    }

    public void AddNeighbor(Direction dir) 
    {
        if (!_neighbors.ContainsKey(dir.name)) 
        {
            _neighbors.Add(dir.name, dir);
            RefreshFenceType();
        }
    }

    public void RemoveNeighbor(Direction dir) 
    {
        if (_neighbors.ContainsKey(dir.name)) 
        {
            _neighbors.Remove(dir.name);
            RefreshFenceType();
        }
    }

    /// <summary>
    /// Returns the opposite of the first neighbour whose opposite is not itself a neighbour; for
    /// example, if only NE is linked it returns SW. With no neighbours, or only opposite pairs, it
    /// returns null.
    /// </summary>
    public Direction GetNextDirection() 
    {
        Direction next = null;

        foreach (KeyValuePair<string, Direction> dir in _neighbors)
        {
            next = Direction.GetDirectionByCoord(dir.Value.offsetX * -1, dir.Value.offsetY * -1);
            if (!_neighbors.ContainsKey(next.name)) 
            {
                break;
            }
            next = null;
        }

        return next;
    }

    private void RefreshFenceType() 
    {
        FenceType type = FenceType.CORNER;

        if (_neighbors.ContainsKey(Direction.NE.name) && 
            _neighbors.ContainsKey(Direction.SW.name) && 
            !_neighbors.ContainsKey(Direction.NW.name) && 
            !_neighbors.ContainsKey(Direction.SE.name)) 
        {
            type = FenceType.VERTICAL;
        }
        else if (_neighbors.ContainsKey(Direction.NW.name) && 
            _neighbors.ContainsKey(Direction.SE.name) && 
            !_neighbors.ContainsKey(Direction.NE.name) &&
            !_neighbors.ContainsKey(Direction.SW.name)) 
        {
            type = FenceType.HORIZONTAL;
        }


        _type = type;

        RefreshVisual();
    }

    private void RefreshVisual() 
    {
        // The enum value is used as the frame index and is applied only to layers that have that
        // many frames.
        int t = (int)_type;
        if (_visualObject != null) 
        {
            List<SpriteRendererObject> layers = _visualObject.layers;
            foreach (SpriteRendererObject obj in layers)
            {
                if (obj.totalFrames > t) 
                {
                    obj.currentFrame = t;
                }
            }
        }
    }

    public enum FenceType 
    {
        CORNER = 0,
        HORIZONTAL = 1,
        VERTICAL = 2
    }
}
