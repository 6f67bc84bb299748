/*
 * Moves a unit cell by cell along a path that the PathFinder holds under a PathID. Start sets Walk
 * and calls RefreshNode, which fetches the next node, turns the unit toward it and times the step
 * from the unit's speed. Update slides the iso offset across the step at 30 frames per second,
 * then commits the new cell and refreshes again. When no next node comes back, the action
 * finishes.
 */
using Assets.Scripts.Pathfinding.NS;
using UnityEngine;

/// <summary>
/// Класс действия "Перемещение юнита по пути"
/// </summary>
public class UnitRunAlongPathAction : BaseUnitAction
{
    #region Fields

    protected PathID _pathId;

    protected int _frameCounter;
    protected float _deltaTime;

    protected float _speed;
    protected float _duration;
    protected Direction _direction;
    protected GridNode _node;
    protected Vector2 _vector;

    protected readonly Direction[] _allDirections;

    #endregion

    #region Constructor

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="unit"></param>
    /// <param name="pathId"></param>
    public UnitRunAlongPathAction(BaseUnit unit, PathID pathId): base(unit)
    {
        _speed = unit.speed;
        _pathId = pathId;
        _direction = null;
        _node = null;
        _vector = Vector2.zero;
        _allDirections = Direction.All;
    }
    #endregion

    /// <summary>
    /// Старт действия
    /// </summary>
    public override void Start()
    {
        base.Start();

        if (unit.state != UnitState.Walk)
        {
            unit.state = UnitState.Walk;
        }

        // The node returned for a null predecessor only seeds RefreshNode, which moves on to the
        // node after it.
        _node = PathFinder.instance.GetNextPathNode(_pathId, null);

        RefreshNode();
    }

    /// <summary>
    /// Update
    /// </summary>
    public override void Update()
    {
        if(state == UnitActionState.Active)
        {
            _frameCounter++;
            _deltaTime = _frameCounter / (float) 30.0f;

            // The offset is the fraction of the step already done. For example, 0.2 s into a 0.4 s
            // step the unit is halfway along the vector.
            if (_deltaTime < _duration)
            {
                unit.offsetIso = new Vector3(_vector.x * _deltaTime / _duration,
                    _vector.y * _deltaTime / _duration, 0);
            }
            else
            {
                unit.offsetIso = Vector2.zero;
                unit.positionIso = new IsoPoint(unit.positionIso.x + _direction.offsetX, unit.positionIso.y + _direction.offsetY, 0);

                RefreshNode();
            }
        }
    }

    /// <summary>
    /// Finish
    /// </summary>
    public override void Finish()
    {
        base.Finish();
    }

    /// <summary>
    /// Kill
    /// </summary>
    public override void Kill()
    {
        base.Kill();
    }

    protected virtual void RefreshNode()
    {
        _node = PathFinder.instance.GetNextPathNode(_pathId, _node);
        if (_node != null)
        {
            IsoPoint coord;
            IsoPoint nextCoord = IsoPoint.zero;
            // The next node must be one of the unit's direct neighbours, and the direction that
            // reaches it is kept for the step.
            foreach (var dir in _allDirections)
            {
                coord = new IsoPoint(unit.positionIso.x + dir.offsetX, unit.positionIso.y + dir.offsetY, 0);
                if(coord.x == _node.x && coord.y == _node.y)
                {
                    nextCoord = coord;
                    _direction = dir;
                }
            }
            
            var dist = new Vector3(_direction.offsetX, _direction.offsetY, 0);
            
            if (unit.direction != _direction)
            {
                unit.direction = _direction;
            }
            
            // Step time in seconds is step length divided by speed. With speed 2, offsets (1,0)
            // take 0.5 s (15 frames) and offsets (1,1) take about 0.71 s.
            _duration = Mathf.Sqrt(dist.x * dist.x + dist.y * dist.y) / _speed;

            _vector = new Vector2(_direction.offsetX, _direction.offsetY);

            _frameCounter = 0;
        }
        else
        {
            Finish();
        }   
    }
}
