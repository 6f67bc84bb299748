/*
 * Animates one falling stone toward a zone cell over STONE_FALLING_FRAMES frames. The stone starts
 * high and large, eases down to the cell at normal size, and then shows a small explosion. It also
 * stores child shots passed in through AddChildShot so callers can read them back.
 */
using Effects;
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Utils.Easing;

public class StoneShot : BaseShot
{
    public const int STONE_FALLING_FRAMES = 20;

    private const float OFFSET_SIZE = 0.3f;
    private const float START_SCALE = 5.0f;
    private const float START_HEIGHT = 4.5f;

    private IsoPoint _offset;
    private List<BaseShot> _childShots;
    private Vector3 _referencePoint;
    private float _rotation;

    [SerializeField] private GameObject _effectContainer;

    public void OnCreateShot(IFieldObject origin, IsoPoint offset)
    {
        base.OnCreateShot(origin.positionWorld, origin, null, 0);

        _offset = offset;
        _childShots = new List<BaseShot>();

        var tmp = new IsoPoint(_offset.x + origin.positionIso.x, offset.y + origin.positionIso.y, 0);
        // The reference point is the world position of the cell at the origin's iso position plus
        // the offset.
        _referencePoint = IsoMath.isoToWorld2(tmp);

        _renderer.gameObject.SetActive(true);
        _effectContainer.GetComponent<ParticleSystem>().Play();
        _animationTailTimeout = 3;
    }

    public void AddChildShot(BaseShot shot)
    {
        _childShots.Add(shot);
    }

    public List<BaseShot> GetChildChots()
    {
        return _childShots;
    }

    public Vector3 GetReferencePoint()
    {
        return _referencePoint;
    }


    protected override void RefreshProgress()
    {
        _frame += 1;
        _shotProgress = _frame / Convert.ToSingle(STONE_FALLING_FRAMES);
    }

    protected override void RefreshVisual(float frameProgress)
    {
        if (!_targetReached)
        {
            // Read as start 1 and change -1, the eased value runs from 1 down to 0. Height,
            // sideways shift and scale therefore all settle at the cell when the fall ends.
            var progress = Quadratic.EaseOut(_frame + frameProgress, 1.0f, -1.0f, STONE_FALLING_FRAMES);

            var pos = _transform.position;
            pos.x = _referencePoint.x + _offset.x * OFFSET_SIZE * progress;
            // Example with offset (2, 1) at the start: x is 0.6 right of the reference and y is
            // 4.5 - 0.015 = 4.485 above it.
            pos.y = _referencePoint.y + (START_HEIGHT * progress - 0.05f * _offset.y * OFFSET_SIZE * progress);
            pos.z = -50.0f;
            _transform.position = pos;

            var scale = Quadratic.EaseOut(_frame + frameProgress, START_SCALE, 1.0f - START_SCALE, STONE_FALLING_FRAMES);
            _transform.localScale = new Vector3(scale, scale, 0);
        }
    }

    protected override void OnTargetReached()
    {
        EffectController.instance.ShowSmallExplosionEffect(_transform.position);
        // Hiding the renderer object removes the stone sprite, and OnCreateShot turns it back on.
        _renderer.gameObject.SetActive(false);
    }
}
