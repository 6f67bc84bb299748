/*
 * Moves a hurricane visual along a ten-cell random walk inside a damage zone and hits whatever
 * stands on each cell in turn. OnCreateShot must run first. It sets the total frame count, which
 * CreateHurricanePath splits into ten equal steps while building the path of zone offsets. Each
 * RefreshProgress advances the frame. When the frame crosses into a new step, it spawns a damage
 * shot on that cell's object and aims the visual at the next cell, and RefreshVisual then moves
 * the visual along that line.
 */
using Effects;
using System;
using System.Collections.Generic;
using UnityEngine;

public class HurricaneShot : BaseShot
{
    private const int NUM_STEPS = 10;

    private IBattleController _battleController;
    /// <summary>
    /// Cell offsets relative to origin.positionIso. A cell may appear twice where the walk backs
    /// out of a dead end.
    /// </summary>
    private List<IsoPoint> _path;
    private int _stepDuration;
    /// <summary>
    /// Starts at -1 so that step 0, reached on frame 1, counts as new.
    /// </summary>
    private int _shotsCounter;
    private Vector3 _visualPosition;
    private Vector3 _visualVector;
    private Vector3 _offset;

    public void OnCreateShot(BaseSpell origin, List<IsoPoint> damageZone, IBattleController battleController, int damage, int duration, int initialFrame)
    {
        base.OnCreateShot(origin.positionWorld, origin, null, damage);

        _offset = Vector3.zero;
        _offset.z = -50;
        _transform.position = origin.positionWorld + _offset;

        _shotsCounter = -1;
        _battleController = battleController;
        // Must be set before CreateHurricanePath, which divides it into _stepDuration.
        _finalFrame = duration;

        CreateHurricanePath(damageZone, initialFrame);

        Game.instance.WorldSearchlight.target = origin.transform;
        Game.instance.WorldSearchlight.SetRadius(0.2f);

        Singleton<AudioManager>.Instance.PlayFireball();
        Singleton<AudioManager>.Instance.PlayHurricaneSound();
        Game.instance.CameraShaker.Shake(5.0f, 7.0f, 0.04f, 0.07f, 50, 70);
    }

    protected override void RefreshProgress()
    {
        _frame += 1;
        _shotProgress = (float)_frame / _finalFrame;

        if (_shotProgress < 1)
        {
            // Example with duration 100: _stepDuration is 10, so frames 1 to 9 give step 0 and
            // frames 10 to 19 give step 1, up to step 9 at frame 90. At frame 100 progress reaches
            // 1 and stepping stops.
            int shotsCounter = _frame / _stepDuration;
            if (shotsCounter > _shotsCounter)
            {
                _shotsCounter = shotsCounter;
                if (_shotsCounter < _path.Count)
                {
                    IsoPoint zoneOffset = new IsoPoint(origin.positionIso.x + _path[_shotsCounter].x, origin.positionIso.y + _path[_shotsCounter].y, 0);
                    IFieldObject target = _battleController.GetObjectAt(zoneOffset.x, zoneOffset.y); 
                    
                    if (target != null) {
                        target = BaseSpell.GetObjectIgnoreBounds(zoneOffset, target);
                    }

                    if (target != null)
                    {
                        // With damage 60 and _stepDuration 10, each hit deals 60 * 10 / 30 = 20,
                        // and the child shot ends after 5 frames.
                        BaseShot shot = Singleton<Effects.EffectFactory>.Instance.GetShotWithFinalFrame(origin.positionWorld, origin, target, damage * _stepDuration / 30, _stepDuration / 2);
                        EffectController.instance.ShowSmallExplosionEffect(target.positionWorld);
                        _battleController.AddShot(shot);
                    }

                    _visualPosition = IsoMath.isoToWorld2(zoneOffset.x + 0.5f, zoneOffset.y + 0.5f) + _offset;

                    if (_shotsCounter + 1 < _path.Count)
                    {
                        IsoPoint nextOffset = new IsoPoint(origin.positionIso.x + _path[_shotsCounter + 1].x,
                                                           origin.positionIso.y + _path[_shotsCounter + 1].y, 0);
                        // Per-frame velocity that carries the visual to the next cell center over
                        // one step. The last cell gets zero, so the visual stops there.
                        _visualVector = (IsoMath.isoToWorld2(nextOffset.x + 0.5f, nextOffset.y + 0.5f) - _visualPosition) /
                                        _stepDuration;
                    }
                    else
                    {
                        _visualVector = Vector3.zero;
                    }
                }
            }
        }
    }

    protected override void RefreshVisual(float frameProgress)
    {
        if (!_targetReached) {
            _visualPosition += _visualVector * frameProgress;
            _visualPosition.z = _offset.z;
            _transform.position = _visualPosition;
        }
    }

    protected override void OnTargetReached()
    {
        Singleton<Game>.Instance.WorldSearchlight.target = null;
    }

    /// <summary>
    /// The start cell is drawn from damageZone. Each later step moves to one of the eight
    /// surrounding cells until NUM_STEPS cells are listed.
    /// </summary>
    private void CreateHurricanePath(List<IsoPoint> damageZone, int initialFrame)
    {
        _path = new List<IsoPoint>();

        _stepDuration = _finalFrame / NUM_STEPS;
        CustomRandom randomizer = CustomRandom.CreateRandomStoneFall(origin.positionIso.x, origin.positionIso.y, initialFrame);
        double rndVal = randomizer.NextDouble();
        int rnd = (int)(damageZone.Count * rndVal);
        IsoPoint point = damageZone[rnd];
        _path.Add(point);

        IsoPoint newPoint;
        List<IsoPoint> neighbors = new List<IsoPoint>();
        List<IsoPoint> pathNeighbors = new List<IsoPoint>();

        neighbors = GetNeighborsFor(point);
        while (_path.Count < NUM_STEPS) {
            rnd = (int)(neighbors.Count * randomizer.NextDouble());
            
            newPoint = neighbors[rnd];
            neighbors.RemoveAt(rnd);

            // A candidate is accepted if it is inside the zone, is not the cell just left and is
            // not next to it. point and pathNeighbors then move on to the cell just left.
            if (IsZoneContains(damageZone, newPoint) && (newPoint.x != point.x || newPoint.y != point.y) &&!IsZoneContains(pathNeighbors, newPoint)) {
                point = _path[_path.Count - 1];
                _path.Add(newPoint);
                neighbors = GetNeighborsFor(newPoint);
                pathNeighbors = GetNeighborsFor(point);
                continue;
            }

            // When every neighbor is rejected, the walk steps back onto the previous cell and
            // lists it again. From there it avoids the dead-end cell and its neighborhood, and
            // this branch also keeps the path growing.
            if (neighbors.Count == 0) {
                _path.Add(point);
                neighbors = GetNeighborsFor(point);
                point = _path[_path.Count - 2];
                pathNeighbors = GetNeighborsFor(point);
            }
        }
    }

    private List<IsoPoint> GetNeighborsFor(IsoPoint point) {
        List<IsoPoint> neighbors = new List<IsoPoint>();
        
        for (int i = -1; i <= 1; i++) {
            for (int j = -1; j <= 1; j++) {
                if (i == 0 && j == 0) {
                    continue;
                }
                neighbors.Add(new IsoPoint(point.x + i, point.y + j, 0));
            }
        }

        return neighbors;
    }

    private bool IsZoneContains(List<IsoPoint> zone, IsoPoint point) {
        foreach (IsoPoint tmpPoint in zone) {
            if (tmpPoint.x == point.x && tmpPoint.y == point.y) {
                return true;
            }
        }

        return false;
    }
}
