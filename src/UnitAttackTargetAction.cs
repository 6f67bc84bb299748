/*
 * Runs a unit's attack on a building. When there is a building target, the constructor re-aims the
 * unit at the building cell nearest to it. It then turns the unit toward the neighbouring step
 * that lands closest to that cell. Update counts frames at 30 per second and, while the building
 * is alive, deals a hit whenever the unit reports an attack frame or more than 2.5 seconds have
 * passed since the last hit. Hits go through an IBattleController supplied by SetBattleController.
 * Once the target is gone or dead, the action finishes on the unit's start frame.
 */
using Effects;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class UnitAttackTargetAction : BaseUnitAction
{
    private TargetForUnit _target;
    private int _frameCounter;
    private float _deltaTime;
    private IBattleController _battleController = null;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="unit"></param>
    public UnitAttackTargetAction(BaseUnit unit) : base(unit)
    {
        _target = unit.target;
        if (_target != null && _target.building != null)
        {
            #region refresh target
            // Scans every cell the building covers and keeps the one with the smallest squared
            // distance to the unit. The scan runs from the highest x and y down, and on a tie the
            // first cell found is kept.
            float minDist = float.MaxValue;
            IsoPoint newTargetPoint = _target.point;
            float dist;

            for (int x = _target.building.sizeX - 1; x >= 0; x--)
            {
                for (int y = _target.building.sizeY - 1; y >= 0; y--)
                {
                    dist = MathUtil.SqrDistBetweenPointAndPoint(
                        unit.positionIso.x, unit.positionIso.y,
                        _target.building.positionIso.x + x,
                        _target.building.positionIso.y + y);

                    if (dist < minDist)
                    {
                        minDist = dist;
                        newTargetPoint = new IsoPoint(_target.building.positionIso.x + x, _target.building.positionIso.y + y, 0);
                    }
                }
            }

            // unit.target is replaced only when the nearest cell differs, so afterwards the unit
            // and this action share one target object.
            if (_target.point.Equals(newTargetPoint) == false)
            {
                _target = new TargetForUnit(_target.building, newTargetPoint);
                unit.target = _target;
            }
            #endregion

            Direction[] allDirections = Direction.All;
            IsoPoint coord = IsoPoint.zero;
            Direction newdirection = null;
            float manhattanDistance;
            float minManhattanDistance = float.MaxValue;

            // Picks the direction whose one-step neighbour has the smallest Manhattan distance to
            // the target cell. Because the test is strictly less-than, the earliest direction in
            // Direction.All wins a tie.
            foreach (var dir in allDirections)
            {
                coord = new IsoPoint(unit.positionIso.x + dir.offsetX, unit.positionIso.y + dir.offsetY, 0);
                manhattanDistance = MathUtil.ManhattanDistance(_target.point.x, _target.point.y, coord.x, coord.y);
                if (manhattanDistance < minManhattanDistance)
                {
                    minManhattanDistance = manhattanDistance;
                    newdirection = dir;
                }
            }

            if (unit.direction != newdirection)
            {
                unit.direction = newdirection;
            }
        }
    }

    public override void Start()
    {
        base.Start();

        if (_target != null && _target.building != null)
        {
            unit.state = UnitState.Attack;
            _frameCounter = 0;
        }
    }

    public override void Update()
    {
        _frameCounter++;
        // Seconds since the last hit. At 30 frames per second the 76th frame gives 2.53 s, the
        // first value above 2.5. So with no attack frame, a hit lands every 76 frames.
        _deltaTime = _frameCounter / (float)30.0f;

        if (_target != null &&
            _target.building != null &&
            _target.building.isDead == false)
        {
            //если по текущему таймеру юнит должен атаковать или истекло 2,5 секунды после первой атаки - наносим повреждения
            if (unit.frameAttack || _deltaTime > 2.5f)
            {
                unit.PlayAttackSoundFX();
                
                // With no controller set, the sound still plays and the counter still resets, but
                // no shot or damage is produced.
                if (_battleController != null)
                {
                    BaseShot shot = null;

                    // The most-parent library id chooses the hit: an arrow shot, a scum explosion
                    // shot, or immediate damage for every other unit.
                    if (unit.libraryItem.mostParent.id == "elf_l01")
                    {
                        shot = EffectFactory.Instance.GetArrowShot(unit.positionWorld + unit.offsetWorld, unit, _target.building, unit.attackDamage);

                        _battleController.AddShot(shot);
                    }
                    else if (unit.libraryItem.mostParent.id == "scum_l01")
                    {
                        shot = EffectFactory.Instance.GetScumExplosion(unit.positionWorld + unit.offsetWorld, unit, _target.building, unit.attackDamage);

                        _battleController.AddShot(shot);
                    }
                    else
                    {
                        _battleController.AddDamage(unit, _target.building, unit.attackDamage);
                    }
                }

                _frameCounter = 0;
            }
        }
        else
        {
            // Finishing waits for the unit's frameStart flag instead of happening right away.
            if (unit.frameStart)
            {
                Finish();
            }
        }
    }

    public override void Finish()
    {
        base.Finish();
    }

    public override void Kill()
    {
        base.Kill();

        // Clears the target reference, so any later Update call takes the no-target branch.
        _target = null;
    }

    public void SetBattleController(IBattleController battleController)
    {
        _battleController = battleController;
    }
}
