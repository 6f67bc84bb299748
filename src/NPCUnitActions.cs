/*
 * Chooses an NPC's next random peaceful action. A coin flip decides whether to draw one of the
 * unit's available states. Walk and Jump become a random move with the matching duration, and Tilt
 * becomes a tilted wait. Every other case becomes an idle wait that may turn toward a nearby
 * direction.
 */
using UnityEngine;

public class NPCUnitActions : UnitRandomPeacefulActions {

    public NPCUnitActions(BaseUnit unit, GameField field) : base(unit, field) {
    }

    protected override BaseUnitAction GetRandomAction() {
        // Integer Random.Range excludes the upper bound, so the roll is only 0 or 1.
        var diceRoll = Random.Range(0, 2);
        var isTilt = false;
        if (diceRoll == 1) {
            var actions = unit.AvailableActions;
            if (actions.Length > 0) {
                var actionIndex = Random.Range(0, actions.Length);
                var new_action_type = actions[actionIndex];
                if (new_action_type == UnitState.Walk) return new UnitRandomMoveAction(unit, _field, unit.GetWalkDuration(), false);
                if (new_action_type == UnitState.Jump) return new UnitRandomMoveAction(unit, _field, unit.GetJumpDuration(), true);
                if (new_action_type == UnitState.Tilt) isTilt = true;
            }
        }
        var directions = Direction.GetCloseDirections(unit.direction);
        var newDirectionIndex = Random.Range(0, directions.Length - 1);
        // Units with a fixed direction keep their current facing during the wait.
        return new UnitWaitAction(unit, !isTilt ? unit.GetIdleDuration() : unit.GetTiltDuration(), !unit.FixedDirection() ? directions[newDirectionIndex] : unit.direction, isTilt);
    }
}
