/*
 * Drops ten stones one after another on random cells of a damage zone. Each stone damages objects
 * on its cell and on the eight cells around it. OnCreateShot plans every stone up front through
 * CreateStoneFall, which needs _battleController and _finalFrame already set. RefreshProgress then
 * releases one stone every _stonesFrameDelta frames, as a stone shot plus one delayed damage shot
 * per target, and shrinks the searchlight as progress grows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoneFallShot : BaseShot
{
    private class StoneData
    {
        public readonly IsoPoint pos;
        public Stack<IFieldObject> targets;
        /// <summary>
        /// Parallel to targets: both stacks are pushed together, so popping one from each pairs a
        /// target with its damage.
        /// </summary>
        public Stack<int> damages;

        public StoneData(IsoPoint pos)
        {
            this.pos = pos;
            targets = new Stack<IFieldObject>();
            damages = new Stack<int>();
        }
    }

    public const int NumOfStones = 10;

    private IBattleController _battleController;
    /// <summary>
    /// A stack, so stones fall in the reverse of the order they were planned.
    /// </summary>
    private Stack<StoneData> _stones;
    private int _stonesFrameDelta;
    private int _afterLastStone;
    private Searchlight _searchlight;
    private BaseShot _lastShot = null;

    public void OnCreateShot(BaseSpell origin, List<IsoPoint> damageZone,
                           IBattleController battleController, int damage,
                           int duration, int initialFrame)
    {
        base.OnCreateShot(origin.centerWorld, origin, target, 0);
        _battleController = battleController;
        _finalFrame = duration;

        CreateStoneFall(damageZone, damage, initialFrame);
        // Starting the counter at the interval makes the first stone fall on the very first
        // RefreshProgress.
        _afterLastStone = _stonesFrameDelta;


        _searchlight = Singleton<Game>.Instance.WorldSearchlight;
        _searchlight.target = origin.transform;
        _searchlight.SetRadius(0.2f);
        _lastShot = null;

        Singleton<AudioManager>.Instance.PlayFireball();
    }

    protected override void RefreshProgress()
    {
        _frame += 1;

        _afterLastStone += 1;
        // The radius goes from 0.7 at progress 0 to 0.1 at progress 1.
        _searchlight.SetRadius(0.7f - _shotProgress * 0.6f);

        if (_afterLastStone >= _stonesFrameDelta && _stones.Count > 0)
        {
            var stone = _stones.Pop();
            BaseShot shot = Singleton<Effects.EffectFactory>.Instance.GetStoneShot(origin, stone.pos);
            _battleController.AddShot(shot);

            while (stone.targets.Count > 0 && stone.damages.Count > 0)
            {
                // Damage shots end after 20 frames, the same count StoneShot uses for its fall.
                shot = Singleton<Effects.EffectFactory>.Instance.GetShotWithFinalFrame(origin.positionWorld, origin, stone.targets.Pop(), stone.damages.Pop(), 20);
                _battleController.AddShot(shot);
                _lastShot = shot;
            }

            _afterLastStone = 0;
        }

        // Completion waits on the last damage shot issued, not only on the stone count.
        if (_stones.Count == 0 && _lastShot != null && _lastShot.targetReached)
        {
            _shotProgress = 1.0f;
            _searchlight.target = null;
            _lastShot = null;
        }
    }

    protected override void RefreshVisual(float progress)
    {

    }

    private void CreateStoneFall(List<IsoPoint> damageZone, int damage, int initialFrame)
    {
        _stones = new Stack<StoneData>();

        // Example: a duration of 100 gives a stone every 10 frames.
        _stonesFrameDelta = _finalFrame / NumOfStones;

        IsoPoint zoneOffset = IsoPoint.zero;
        CustomRandom randomizer = CustomRandom.CreateRandomStoneFall(origin.positionIso.x, origin.positionIso.y, initialFrame);

        while (_stones.Count < NumOfStones)
        {
            var index = (int)(damageZone.Count * randomizer.NextDouble());
            var point = damageZone[index];

            _stones.Push(new StoneData(point));
            // Chosen cells are removed from the caller's list, so no cell gets two stones and the
            // passed list ends ten entries shorter.
            damageZone.Remove(point);

            zoneOffset = new IsoPoint(origin.positionIso.x + point.x, 
                                      origin.positionIso.y + point.y, 0);

            var targets = new List<IFieldObject>();
            var target = _battleController.GetObjectAt(zoneOffset.x, zoneOffset.y);
            if (target != null) {
                target = BaseSpell.GetObjectIgnoreBounds(zoneOffset, target);
            }
            if (target != null)
            {
                _stones.Peek().targets.Push(target);
                _stones.Peek().damages.Push(damage);
                targets.Add(target);
            }

            // The 3x3 loop covers the center cell again; the Contains check skips objects already
            // taken for this stone.
            for (var j = -1; j < 2; j++)
                for (var k = -1; k < 2; k++)
                {
                    zoneOffset = new IsoPoint(origin.positionIso.x + point.x + j, 
                                              origin.positionIso.y + point.y + k, 0);
                    target = _battleController.GetObjectAt(zoneOffset.x, zoneOffset.y);
                    if (target != null && !targets.Contains(target))
                    {
                        target = BaseSpell.GetObjectIgnoreBounds(zoneOffset, target);
                        if (target != null)
                        {
                            _stones.Peek().targets.Push(target);
                            _stones.Peek().damages.Push(damage);
                            targets.Add(target);
                        }
                    }
                }
        }
    }

    /// <summary>
    /// Integer average of the zone offsets, truncated: (1,2) and (2,3) give (1,2).
    /// </summary>
    private IsoPoint FindZoneCenter(List<IsoPoint> zone)
    {
        var xSum = 0;
        var ySum = 0;

        foreach (var point in zone)
        {
            xSum += point.x;
            ySum += point.y;
        }

        return new IsoPoint(xSum / zone.Count, ySum / zone.Count, 0);
    }
}
