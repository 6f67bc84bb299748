/*
 * Spreads a ring of fire from the center of the origin's footprint, without moving any sprite. For
 * the first 19 ticks nothing grows. From tick 20 the radius eases up to its maximum, and the shot
 * counts as reached at tick 70. Other code reads radius and startPointIso. It calls TryToFireUnit
 * so that each unit is affected at most once per shot.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Utils.Easing;

public class FireShot : BaseShot {

    public const int FIRE_SHOT_DELAY = 20;
    public const int FIRE_SHOT_DURATION = 70;
    public const int FIRE_RADIUS_MIN = 2;
    public const int FIRE_RADIUS_MAX = 9;

    private float _radius;
    private List<BaseUnit> _firedUnit;
    private Vector2 _startPointIso;

    #region implemented abstract members of BaseShot

    public override void OnCreateShot (UnityEngine.Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
    {
        base.OnCreateShot (originPoint, origin, target, damage);

        _finalFrame = FIRE_SHOT_DURATION;
        _firedUnit = new List<BaseUnit>();
        _radius = 0;
        // Center of the origin's footprint: its iso position plus half its size on each axis.
        _startPointIso = new Vector2(origin.positionIso.x+origin.sizeX*0.5f, origin.positionIso.y+origin.sizeY*0.5f);
    }

    protected override void RefreshProgress ()
    {
        _frame++;

        // Before tick 20, progress stays 0 and the radius stays 0.
        if (_frame >= FIRE_SHOT_DELAY){

            _shotProgress = (float)_frame/(float)_finalFrame;

            if (_shotProgress < 1f){
                _radius = Quintic.EaseIn((float)_frame, (float)FIRE_RADIUS_MIN, (float)(FIRE_RADIUS_MAX-FIRE_RADIUS_MIN), (float)_finalFrame);
            }else{
                // At tick 70, progress is exactly 1, so the radius snaps to 9 on the same tick
                // that the base update marks the target reached.
                _radius = FIRE_RADIUS_MAX;
            }
        }
    }

    protected override void RefreshVisual (float frameProgress)
    {}
    #endregion

    public bool TryToFireUnit(BaseUnit unit){
        // Returns true only the first time a unit is passed in. The list is renewed in each
        // OnCreateShot, so a reused shot starts empty.
        if (!_firedUnit.Contains(unit)){
            _firedUnit.Add(unit);
            return true;
        }
        return false;
    }

    public float radius{
        get{return _radius;}
    }

    public Vector2 startPointIso{
        get{return _startPointIso;}
    }
}
