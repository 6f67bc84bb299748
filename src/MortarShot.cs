/*
 * Flies a mortar round along a straight world-space line from origin to target while lifting it on
 * a sine arc. Both the arc's peak and the flight time grow with distance. The radius overload
 * stores an area radius that attackAreaRadus exposes.
 */
using UnityEngine;

public class MortarShot : CannonShot
{
    private float _shotLife;
    private float _shotMaxHeight;
    private float _attackAreaRadius;

    private Vector3 _vector;
    private float _sinus;

    public void OnCreateShot(Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage, float radius)
    {
        // The four-argument override resets the radius to 0, so it must run before the radius is
        // stored.
        OnCreateShot(originPoint, origin, target, damage);

        _attackAreaRadius = radius;
        Singleton<AudioManager>.Instance.PlayMortarShot();
    }

    public override void OnCreateShot(Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
    {
        base.OnCreateShot(originPoint, origin, target, damage);

        _attackAreaRadius = 0.0f;

        Vector2 targetCenter = target.centerIso;
        if (target is BaseUnit)
        {
            targetCenter += (target as BaseUnit).offsetIso;
        }

        Vector2 direction = (targetCenter - _originPositionIso);
        _vector = IsoMath.isoToWorld2(direction.x, direction.y);

        // Example: a world distance of 2 gives a peak of floor(150 + 200 / 2) = 250 and a life of
        // floor(1.8 * sqrt(250)) = 28 frames. The peak is then scaled to a height of 2.5 world
        // units.
        _shotMaxHeight = Mathf.Floor(150.0f + Mathf.Sqrt(_vector.sqrMagnitude * 10000.0f) / 2.0f);
        _shotLife = Mathf.Floor(1.8f * Mathf.Sqrt(_shotMaxHeight));
        _shotMaxHeight = _shotMaxHeight / 100.0f;
    }

    protected override void RefreshProgress()
    {
        _frame += 1;
        if (_frame > _shotLife)
        {
            _shotProgress = 1.0f;
        }

        RefreshSprite();
    }

    protected override void RefreshVisual(float frameProgress)
    {
        base.RefreshVisual(frameProgress);

        float t = (_frame + frameProgress) / _shotLife;

        // The sine is 0 at both ends and 1 at mid-flight, so height peaks halfway.
        _sinus = Mathf.Sin(Mathf.PI * t);

        Vector3 v = (_transform.position);
        v.x = originPoint.x + _vector.x * t;
        v.y = originPoint.y + _vector.y * t + _sinus * _shotMaxHeight;

        _transform.position = v;
    }

    public float attackAreaRadus { get { return _attackAreaRadius; } }
}
