/*
 * Runs a spider along a pathfinder route one node at a time by overriding how each next node
 * becomes a step. A node one cell away in some direction is walked with a timed vector. A node
 * exactly two cells away ends the run and hands over to a spider jump. Any other node, or the end
 * of the path, just finishes the action.
 */
using Assets.Scripts.Pathfinding.NS;
using UnityEngine;

public class SpiderRunAlongPathAction : UnitRunAlongPathAction {

    public SpiderRunAlongPathAction(BaseUnit unit, PathID pathId, GameField field) : base(unit, pathId) {
    }

    public override void Start() {
        base.Start ();
    }
    protected override void RefreshNode() {
        // Advances from the current node, and a null result ends the action in the else branch
        // below.
        _node = PathFinder.instance.GetNextPathNode(_pathId, _node);
        if (_node != null) {
            _direction = null;
            IsoPoint newPoint;
            var resultPoint = IsoPoint.zero;
            foreach (var direction in _allDirections) {
                newPoint = new IsoPoint(unit.positionIso.x + direction.offsetX, unit.positionIso.y + direction.offsetY, 0);
                if (newPoint.x == _node.x && newPoint.y == _node.y) {
                    resultPoint = newPoint;
                    _direction = direction;
                }
            }
            // No adjacent cell matched, so the cells two steps out in each direction are tested
            // instead.
            if (_direction == null) {
                foreach (var direction in _allDirections) {
                    newPoint = new IsoPoint(unit.positionIso.x + direction.offsetX * 2, unit.positionIso.y + direction.offsetY * 2, 0);
                     if (newPoint.x == _node.x && newPoint.y == _node.y) {
                        resultPoint = newPoint;
                        _direction = direction;
                    }
                }
               if (_direction != null) {
                    if (unit.direction != _direction) {
                        unit.direction = _direction;
                    }
                    // The unit faces across the gap first, then this run finishes and the jump
                    // action starts on the unit.
                    Finish();
                    unit.StartAction(new SpiderJumpAction(unit));
                }
                else {
                    Finish();
                }
                return;

            }
            if (unit.direction != _direction) {
                unit.direction = _direction;
            }
            var v = new Vector3(_direction.offsetX, _direction.offsetY, 0);
            // Duration is the step length divided by speed, so a diagonal offset of (1,1) at speed
            // 2 takes sqrt(2)/2, about 0.71.
            _duration = Mathf.Sqrt(v.x * v.x + v.y * v.y) / _speed;
            _vector = new Vector2(_direction.offsetX, _direction.offsetY);
            // Resetting the counter restarts frame progress for the new step.
            _frameCounter = 0;
        }
        else {
            Finish();
        }
    }
}
