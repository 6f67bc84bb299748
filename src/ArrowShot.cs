/*
 * Flies an arrow along an arc from the shooter's world point to a random spot within the target's
 * footprint. Hit timing comes from the base class, which measures progress along the straight iso
 * distance. This class only redraws the sprite on that arc between game ticks.
 */
using UnityEngine;

public class ArrowShot : BaseShot {

    private bool _tmpAvoidRotation;
    private Vector2 _targetOffsetIso;

    #region implemented abstract members of BaseShot
    public override void OnCreateShot (Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
    {
        base.OnCreateShot (originPoint, origin, target, damage);
        // Each axis of the offset is picked from half the target's size either side of its center.
        // For example, sizeX 2 gives an x offset between -1 and 1, so arrows spread over the
        // target.
        _targetOffsetIso = new Vector2(Random.Range(-(float)target.sizeX/2, target.sizeX/2f), Random.Range(-(float)target.sizeY/2, target.sizeY/2f));
        // Set after the base call, because the base resets _speed to 1; at 0.4 iso units per tick,
        // a 10-unit shot lands on tick 25.
        _speed = 0.4f;
    }

    protected override void RefreshVisual (float frameProgress)
    {
        if (!_targetReached) {
            float xDist = _targetPositionIso.x - _originPositionIso.x;
            float yDist = _targetPositionIso.y - _originPositionIso.y;
            
            float distIso = Mathf.Sqrt(xDist*xDist+yDist*yDist);
            
            // Uses the same formula as the base progress, plus the fraction of the current tick,
            // so the drawn arrow stays in step with the hit tick.
            float visualProgress = (_frame+frameProgress)*_speed/distIso;
            
            Vector3 visualPointIso = IsoMath.isoToWorld2(_targetPositionIso.x+_targetOffsetIso.x, _targetPositionIso.y+_targetOffsetIso.y);
            
            xDist = visualPointIso.x-originPoint.x;
            yDist = visualPointIso.y-originPoint.y;
            
            _distWorld = Mathf.Sqrt(xDist*xDist+yDist*yDist);
            
            Vector3 newPos = _transform.position;
            newPos.x = originPoint.x+xDist*visualProgress;
            // Adds a parabolic lift that is zero at both ends and peaks at half progress. There it
            // equals _distWorld/6, so a 12-unit shot rises 2 units at its midpoint.
            newPos.y = originPoint.y+yDist*visualProgress+((1-(2*visualProgress-1)*(2*visualProgress-1))*_distWorld/6);
            
                _transform.position = newPos;
          
            if (!_avoidRotation)
            {
                Vector2 lookDirection = new Vector2(visualPointIso.x - _transform.position.x, visualPointIso.y - _transform.position.y);
                Vector3 newRotation = _transform.eulerAngles;
                // Aims the sprite at the landing point from its current spot, so it tilts down as
                // it falls. The -90 turns the sprite's up axis toward that direction.
                newRotation.z = Mathf.Atan2(lookDirection.y, lookDirection.x) * Mathf.Rad2Deg - 90f;
                _transform.rotation = Quaternion.Euler(newRotation); 
            }
        }
    }
    #endregion
}
