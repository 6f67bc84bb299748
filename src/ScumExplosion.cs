/*
 * Plays a big explosion at the origin point and ends at once: creation marks the target reached
 * and kills the shot. The shot exposes a fixed radius of 3.
 */
using Effects;
using UnityEngine;

public class ScumExplosion : BaseShot
{
    private const int RADIUS = 3;

    public override void OnCreateShot(UnityEngine.Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
    {
        base.OnCreateShot(originPoint, origin, target, damage);

        EffectController.instance.ShowBigExplosionEffect(originPoint);

        _targetReached = true;
        Kill();
    }

    public int radius { get { return RADIUS; } }
}
