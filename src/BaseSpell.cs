/*
 * Places a spell on the iso grid and turns it into a shot. OnCreate resets the state. CastAt then
 * moves the spell to the target cell, picks the shot kind from the library item's most-parent id,
 * registers the shot with the battle controller and returns it. Area spells share one cached list
 * of cell offsets built from the magic radius. GetObjectIgnoreBounds narrows a single-target cast
 * to an object whose footprint holds the cell.
 */
using System.Collections.Generic;
using UnityEngine;
using Effects;

public class BaseSpell : MonoBehaviour, IFieldObject
{
    protected int _startFrame;
    protected int _id;
    protected Transform _transform;
    protected IsoPoint _positionIso;
    protected List<IsoPoint> _damageZone;

    public LibraryItem libraryItem { get; private set; }
    public int sizeX { get; private set; }
    public int sizeY { get; private set; }
    public bool isDead { get; private set; }

    /// <summary>
    /// Must run before CastAt or the position setters, since both write through _transform;
    /// clearing _damageZone makes the next area cast rebuild it for this item's radius.
    /// </summary>
    public void OnCreate(LibraryItem libraryItem, int frame, int id)
    {
        this.libraryItem = libraryItem;
        sizeX = 0;
        sizeY = 0;
        isDead = false;
        _startFrame = frame;
        _id = id;
        _transform = transform;
        _positionIso = IsoPoint.zero;
        _damageZone = null;
    }

    public BaseShot CastAt(IsoPoint positionIso, IBattleController battleController)
    {
        // Goes through the property setter, so the transform also moves to the cell's world
        // position.
        this.positionIso = positionIso;
        BaseShot baseShot = null;

        switch (libraryItem.mostParentId)
        {
            case "fireball_l01":
                IFieldObject target = battleController.GetObjectAt(positionIso.x, positionIso.y);
                if (target != null)
                {
                    // Keeps the object only if the cast cell lies inside its footprint; otherwise
                    // the fireball gets a null target.
                    target = GetObjectIgnoreBounds(this.positionIso, target);
                }
                baseShot = Singleton<EffectFactory>.Instance.GetFireBallShot(this, target, libraryItem.magic.damage);
                break;
            case "stonefall_l01":
                if (_damageZone == null)
                {
                    FillDamageZone();
                }
                // magic.time is scaled by 30, in step with GlobalParams.FIXED_FPS, so a time of 4
                // is passed as 120.
                baseShot = Singleton<EffectFactory>.Instance.GetStoneFallShot(this, _damageZone, battleController, libraryItem.magic.damage, libraryItem.magic.time * 30, _startFrame);
                break;
            case "hurricane_l01":
                if (_damageZone == null)
                {
                    FillDamageZone();
                }
                baseShot = Singleton<EffectFactory>.Instance.GetHurricaneShot(this, _damageZone, battleController, libraryItem.magic.damage, libraryItem.magic.time * 30, _startFrame);
                break;
            default:
                break;
        }
        // An id matched by no case leaves baseShot null, so nothing is registered and null is
        // returned.
        if (baseShot != null) battleController.AddShot(baseShot);
        return baseShot;
    }

    public void OnUpdate()
    {
    }

    /// <summary>
    /// Builds cell offsets for i and j from 1 - radius to radius - 1. Each offset is pushed half a
    /// cell away from zero on both axes, with zero counted as positive, and the cell is kept when
    /// that point lies strictly within radius. Radius 1 keeps only (0,0). Radius 2 keeps (0,0),
    /// (1,0), (-1,0), (0,1) and (0,-1), because (1,1) tests (1.5,1.5), whose length is about 2.12.
    /// </summary>
    private void FillDamageZone()
    {
        _damageZone = new List<IsoPoint>();
        int radius = libraryItem.magic.radius;
        Vector2 d = Vector2.zero;
        for (int i = -radius + 1; i < radius; i++)
        {
            for (int j = -radius + 1; j < radius; j++)
            {
                if (i < 0)
                {
                    if (j < 0)
                    {
                        d.x = i - 0.5f;
                        d.y = j - 0.5f;
                    }
                    else
                    {
                        d.x = i - 0.5f;
                        d.y = j + 0.5f;
                    }
                }
                else
                {
                    if (j < 0)
                    {
                        d.x = i + 0.5f;
                        d.y = j - 0.5f;
                    }
                    else
                    {
                        d.x = i + 0.5f;
                        d.y = j + 0.5f;
                    }
                }
                if (d.magnitude < radius)
                {
                    _damageZone.Add(new IsoPoint(i, j));
                }
            }
        }
    }

    public int id
    {
        get
        {
            return _id;
        }
    }

    public virtual IsoPoint positionIso
    {
        get
        {
            return _positionIso;
        }
        set
        {
            _positionIso = value;
            // Every write snaps the transform to the world position of the new cell.
            _transform.position = IsoMath.isoToWorld2(_positionIso);
        }
    }

    public virtual Vector2 centerIso
    {
        get
        {
            return new Vector2(_positionIso.x, _positionIso.y);
        }
    }

    public virtual Vector3 positionWorld
    {
        get
        {
            return _transform.position;
        }
        set
        {
            // The world value is converted to a cell and back, so the transform ends on a grid
            // position rather than exactly at value.
            _positionIso = IsoMath.worldToIso2(value);
            _transform.position = IsoMath.isoToWorld2(_positionIso);
        }
    }

    public virtual Vector3 centerWorld
    {
        get
        {
            return positionWorld;
        }
    }

    /// <summary>
    /// Returns target only when positionIso falls in the half-open rectangle from the target's cell
    /// to that cell plus sizeX and sizeY: a 2 by 2 target at (5,5) accepts (6,6) but not (7,5), and
    /// an object of size 0 never matches.
    /// </summary>
    public static IFieldObject GetObjectIgnoreBounds(IsoPoint positionIso, IFieldObject target)
    {
        if (positionIso.x >= target.positionIso.x && positionIso.x < target.positionIso.x + target.sizeX)
        {
            if (positionIso.y >= target.positionIso.y && positionIso.y < target.positionIso.y + target.sizeY)
            {
                return target;
            }
        }
        return null;
    }
}
