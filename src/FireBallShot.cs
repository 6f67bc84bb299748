/*
 * Drops a fireball from high above the casting spell's position, shrinking it as it falls. The
 * fall lasts a fixed 40 ticks, whatever the distance. At launch it shakes the camera, plays a
 * sound and points the world searchlight at the ball. That spotlight narrows over the fall. On
 * arrival the ball is hidden and the spotlight released. The object is kept for 3 more seconds
 * before Finish.
 */
using UnityEngine;

public class FireBallShot : BaseShot {
    private const float START_HEIGHT = 10f;
    public const int DURATION_FRAMES = 40;
    public const float HORIZONTAL_OFFSET_MAX = 3f;
    private Vector3 _offset;

    private Material _mat;
    [SerializeField] private float _vingetteRadius;

    [SerializeField]private GameObject _ball;
    private Searchlight _searchlight;

    public void OnCreateShot (BaseSpell origin, IFieldObject target, int damage)
    {
        base.OnCreateShot (origin.centerWorld, origin, target, damage);
        _animationTailTimeout = 3;
        _offset = Vector3.zero;
        _offset.y = START_HEIGHT;
        _offset.x = Random.value * HORIZONTAL_OFFSET_MAX - HORIZONTAL_OFFSET_MAX / 2;
        _offset.z = -50f;
        // The base class's origin is the spell, so the ball starts and lands over the spell's
        // world position rather than the target's.
        _transform.position = origin.positionWorld + _offset;
        _ball.SetActive(true);

        //initiating datk searchlight effect
        _searchlight = Game.instance.WorldSearchlight;
        _searchlight.target = _transform;
        Game.instance.CameraShaker.Shake(HORIZONTAL_OFFSET_MAX, 3);
        Singleton<AudioManager>.Instance.PlayFireball();
    }

    protected override void RefreshProgress ()
    {
        _frame++;
        // Progress depends only on elapsed ticks, so the shot lands on tick 40.
        _shotProgress = (float)_frame/DURATION_FRAMES;

        // The radius narrows from 0.7 to 0.1 at landing; tick 20 gives 0.4.
        _searchlight.SetRadius(0.7f-_shotProgress*.6f);
    }


    protected override void RefreshVisual (float frameProgress)
    {
        if (!_targetReached) {
            float visualProgress = (float)(_frame+frameProgress) / DURATION_FRAMES;
            // Scale falls as time passes to the power -0.4: 1 at tick 1, and 0.25 at tick 32.
            float scaleCoeff = Mathf.Pow(_frame+frameProgress, -0.4f);
            
            _offset.y = START_HEIGHT - visualProgress * START_HEIGHT;
            // The sideways drift shrinks by 2% on each rendered frame, so it decays with frame
            // rate, not with ticks.
            _offset.x *= .98f;

            _transform.position = origin.positionWorld + _offset;

            _transform.localScale = new Vector3(scaleCoeff, scaleCoeff);
        }
    }
    protected override void OnTargetReached ()
    {
        _searchlight.target = null;

        _ball.SetActive(false);
    }

}
