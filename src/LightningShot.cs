/*
 * Draws a lightning bolt as a particle effect stretched between the shot's origin and its target.
 * Progress rises linearly over DURATION frames. At frame PREPARE_DELAY, the visual centers the
 * transform between the two points, sizes and rotates all three particle systems to match, and
 * starts the effect.
 */
using UnityEngine;

public class LightningShot : BaseShot
{

    [SerializeField] private ParticleSystem _particle;
    [SerializeField] private ParticleSystem _particle1;
    [SerializeField] private ParticleSystem _particle2;

    public const int DURATION = 20;
    public const int PREPARE_DELAY = 14;

    public override void OnCreateShot(UnityEngine.Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
    {
        base.OnCreateShot(originPoint, origin, target, damage);

        _finalFrame = DURATION;
    }

    protected override void RefreshProgress()
    {
        _frame += 1;
        _shotProgress = (float)_frame / _finalFrame;
    }

    protected override void RefreshVisual(float frameProgress)
    {
        // The isPlaying check keeps the setup from repeating if RefreshVisual runs more than once
        // during that frame.
        if (_frame == PREPARE_DELAY && !_targetReached && !_particle.isPlaying)
        {
            _transform.position = originPoint;

            Vector3 targetCenter = target.centerWorld;
            if (target is BaseUnit)
            {
                targetCenter += (target as BaseUnit).offsetWorld;
            }

            float dx = targetCenter.x - originPoint.x;
            float dy = targetCenter.y - originPoint.y;

            float angle = Mathf.Atan2(dy, dx);
            // Example: dx 3 and dy 4 give a length of 5, so the transform sits at originPoint plus
            // (1.5, 2) and each particle starts 5 units in size.
            _distWorld = Mathf.Sqrt(dx * dx + dy * dy);

            Vector3 currentWorldPosition = originPoint;
            currentWorldPosition.x += Mathf.Cos(angle) * (_distWorld * 0.5f);
            currentWorldPosition.y += Mathf.Sin(angle) * (_distWorld * 0.5f);
            _transform.position = currentWorldPosition;

            // The rotation uses the mirrored y difference plus a quarter turn.
            angle = Mathf.Atan2(-dy, dx) + Mathf.PI / 2;
            ParticleSystem.MainModule main = _particle.main;
            main.startSize = _distWorld;
            main.startRotation = angle;
            main = _particle1.main;
            main.startSize = _distWorld;
            main.startRotation = angle;
            main = _particle2.main;
            main.startSize = _distWorld;
            main.startRotation = angle;
            _particle.Play();
        }
    }
}
