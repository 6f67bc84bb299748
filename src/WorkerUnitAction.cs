/*
 * Keeps a worker unit busy around the building it is assigned to. The target setter builds a ring
 * of cells around the building. A first assignment places the unit on a random ring cell; a later
 * one switches to pathfinding toward the new building. Update runs one child action at a time and
 * asks GetNextAction for another whenever one finishes, and the phase decides whether that is an
 * idle choice, a path run, or the return to idle. Idle choices either walk a few ring cells or
 * wait, working toward the building unless it is a worker house.
 */
using System.Collections.Generic;
using Assets.Scripts.Pathfinding.NS;
using UnityEngine;

/// <summary>
/// Класс действия "Работа юнита на строящемся здании"
/// </summary>
public class WorkerUnitAction : BaseUnitAction
{
    /// <summary>
    /// Decides what GetNextAction produces next. The setter picks Idle or Pathfinding, and a
    /// started run moves the phase to RunningToTarget.
    /// </summary>
    public enum Phase
    {
        Idle,
        Pathfinding,
        RunningToTarget
    }

    private BaseUnitAction _action;
    private GameField _field;
    private BaseBuilding _target;
    private IsoPoint[] _path;
    private Phase _phase;

    #region WorkerUnitMoveAction

    /// <summary>
    /// Класс действия "Перемещение воркера"
    /// </summary>
    private class WorkerUnitMoveAction : BaseUnitAction
    {
        #region Constructor
        public WorkerUnitMoveAction(BaseUnit unit, IsoPoint[] path, int points)
            : base(unit)
        {
            _path = path;
            _points = points;
        }
        #endregion

        /// <summary>
        /// Начало выполнения действия
        /// </summary>
        public override void Start()
        {
            base.Start();

            if (_path.Length > 0)
            {
                // Walks the ring forward or backward with equal chance.
                _dirIndex = (Random.value < 0.5f) ? -1 : 1;

                _index = 0;

                // Finds the unit's ring cell. If the unit is not on the ring, _index ends at the
                // path length, and the first step wraps it to 1 going forward or to the last cell
                // going back.
                for(_index = 0; _index < _path.Length; _index++)
                {
                    if (_path[_index].x == unit.positionIso.x)
                    {
                        if (_path[_index].y == unit.positionIso.y)
                        {
                            break;
                        }
                    }
                }

                RefreshNextPoint();
                
                if (unit.state != UnitState.Walk)
                {
                    unit.state = UnitState.Walk;
                }
            }
            else
            {
                Finish();
            }
        }

        public override void Update()
        {
            _frames++;
            var progress = (float)_frames / (float)_duration;

            // Each step moves the offset linearly over 30 frames toward the next ring cell, then
            // commits the rounded cell and clears the offset.
            unit.offsetIso = _vector * progress;

            if (_frames >= _duration)
            {
                unit.positionIso = new IsoPoint(Mathf.RoundToInt(unit.positionIso.x + _vector.x), Mathf.RoundToInt(unit.positionIso.y + _vector.y), 0);
                unit.offsetIso = Vector2.zero;

                if (--_points > 0)
                {
                    RefreshNextPoint();
                }
                else
                {
                    Finish();
                }
            }
        }

        private void RefreshNextPoint()
        {
            _index += _dirIndex;
            if (_index >= _path.Length)
            {
                _index %= _path.Length;
            }
            else if (_index < 0)
            {
                // Wraps a step below zero: on a 12-cell ring, index -1 becomes -1 % 12 + 12 = 11.
                _index = _index % _path.Length + _path.Length;
            }

            _nextPoint = _path[_index];
            _vector = new Vector2(_nextPoint.x - unit.positionIso.x, _nextPoint.y - unit.positionIso.y);
            _frames = 0;
            _duration = 30;

            unit.direction = Direction.GetDirectionByCoord(_nextPoint.x - unit.positionIso.x, _nextPoint.y - unit.positionIso.y);
        }

        #region Fields

        private IsoPoint[] _path;
        private int _index;
        private int _dirIndex;
        private int _points;
        private IsoPoint _nextPoint;
        private int _frames;
        private int _duration;
        private Vector2 _vector;
        #endregion
    }
    #endregion

    #region WorkerUnitWaitAction

    /// <summary>
    /// Класс действия "Ожидание воркера"
    /// </summary>
    private class WorkerUnitWaitAction : BaseUnitAction
    {
        #region Constructor

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="duration"></param>
        /// <param name="direction"></param>
        public WorkerUnitWaitAction(BaseUnit unit, int duration, Direction direction, UnitState unitState)
            : base(unit)
        {
            _frames = 0;
            _duration = duration;
            _direction = direction;
            this._unitState = unitState;
        }
        #endregion

        public override void Start()
        {
            base.Start();
            unit.direction = _direction;
            unit.state = _unitState;
        }

        public override void Update()
        {
            if (++_frames >= _duration)
            {
                Finish();
            }
        }

        #region Fields

        private int _frames;
        private int _duration;
        private Direction _direction;
        private UnitState _unitState;

        #endregion
    }
    #endregion

    #region Constructor

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="unit"></param>
    /// <param name="field"></param>
    public WorkerUnitAction(BaseUnit unit, GameField field)
        : base(unit)
    {
        _action = null;
        _field = field;
        _target = null;
        _path = null;
        _phase = Phase.Idle;
    }
    #endregion

    public override void Update()
    {
        // A finished child is killed and replaced in the same Update. If none can be made, or the
        // new one is not active after Start, the worker action finishes.
        if (_action != null && _action.state == UnitActionState.Finished)
        {
            _action.Kill();
            _action = null;
        }

        if (_action == null)
        {
            _action = GetNextAction();
            if (_action != null)
            {
                _action.Start();
            }
        }

        if (_action != null && _action.state == UnitActionState.Active)
        {
            _action.Update();
        }
        else
        {
            Finish();
        }
    }

    /// <summary>
    /// Получение следующего действия
    /// </summary>
    /// <returns></returns>
    private BaseUnitAction GetNextAction()
    {
        if (_phase == Phase.Idle)
        {
            // About 30% of idle choices walk the ring, and only once a target has supplied a path.
            // Integer Range excludes its max, so a 12-cell ring walks 1 to 5 cells and the
            // smallest, 8-cell ring walks 1 to 3.
            if (Random.value >= 0.7f && _path != null)
            {
                var points = Random.Range(1, _path.Length / 2);
                return new WorkerUnitMoveAction(unit, _path, points);
            }
            else
            {
                // Otherwise the unit waits 60 to 299 frames. With no target or a worker house it
                // idles in its current facing; any other target makes it work facing the building
                // centre, with coordinates truncated to int.
                int duration = Random.Range(60, 300);
                UnitState unitState = UnitState.Idle;
                Direction direction = unit.direction;

                if (_target != null && _target.libraryItem.building.isWorkerHouse == false)
                {
                    unitState = UnitState.Work;
                    var root = new UnityEngine.Vector2(_target.centerIso.x, _target.centerIso.y);
                    direction = Direction.GetDirectionByCoord((int)(root.x - unit.positionIso.x), (int)(_target.centerIso.y - unit.positionIso.y));
                }

                return new WorkerUnitWaitAction(unit, duration, direction, unitState);
            }
        }
        else if (_phase == Phase.RunningToTarget)
        {
            // After a run, the target is cleared and the phase drops to Idle, so the recursion
            // returns the first idle choice.
            unit.target = null;
            _phase = Phase.Idle;
            return GetNextAction();
        }
        else if (_phase == Phase.Pathfinding)
        {
            // Aims at a random ring cell. If the pathfinder returns an empty path, null is
            // returned and Update finishes the worker action.
            var point = _path[Random.Range(0, _path.Length)];
            unit.target = new TargetForUnit(_target, point);

            var pathId = PathFinder.instance.FindPathForUnit(unit, _field);
            if (pathId.Equals(PathID.EMPTY) == false)
            {
                _phase = Phase.RunningToTarget;
                return new UnitRunAlongPathAction(unit, pathId);
            }
        }

        return null;
    }

    public BaseBuilding target
    {
        set
        {
            // Ending the active child makes the next Update replace it, using the phase set here.
            if (_action != null && _action.state == UnitActionState.Active)
            {
                _action.Finish();
            }

            if (value != null)
            {
                _path = DefinePathAroundTarget(value);

                // With no earlier target, the unit is placed directly on a random ring cell and
                // idles there. Otherwise it has to walk to the new building.
                if (_target == null)
                {
                    _phase = Phase.Idle;
                    var point = _path[Random.Range(0, _path.Length)];
                    
                    unit.positionIso = point;
                }
                else
                {
                    _phase = Phase.Pathfinding;
                }
            }

            // A null value only clears the target; the ring and the phase stay as they were.
            _target = value;
        }
        get
        {
            return _target;
        }
    }

    private IsoPoint[] DefinePathAroundTarget(BaseBuilding target)
    {
        if (target != null)
        {
            var path = new List<IsoPoint>();

            // The ring lies one cell outside the building. It starts at (-1,-1), runs along y =
            // -1, up x = sizeX, back along y = sizeY and down x = -1, with each corner appearing
            // once. It holds 2·sizeX + 2·sizeY + 4 cells: 8 for a 1×1 building and 12 for a 2×2.
            int x = 0;
            int y = -1;
            for (x = -1; x <= target.sizeX; x++)
            {
                path.Add(new IsoPoint(target.positionIso.x + x, target.positionIso.y + y, 0));
            }
            x = target.sizeX;
            for (y = 0; y <= target.sizeY; y++)
            {
                path.Add(new IsoPoint(target.positionIso.x + x, target.positionIso.y + y, 0));
            }
            y = target.sizeY;
            for (x = target.sizeX - 1; x >= -1; x--)
            {
                path.Add(new IsoPoint(target.positionIso.x + x, target.positionIso.y + y, 0));
            }
            x = -1;
            for (y = target.sizeY - 1; y > -1; y--)
            {
                path.Add(new IsoPoint(target.positionIso.x + x, target.positionIso.y + y, 0));
            }
            
            return path.ToArray();
        }
        else
        {
            return new IsoPoint[0];
        }
    }
}
