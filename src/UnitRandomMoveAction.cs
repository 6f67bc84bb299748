/*
 * Makes a unit take one step in a random direction close to its current facing. Start draws
 * candidate directions, without repeats, until one leads to a cell the unit's NPC type may enter.
 * It then sets Walk or Jump, turns the unit and stores a one-cell movement vector; the stepping
 * itself is left to the inherited Update. If no candidate passes, the action finishes straight
 * from Start.
 */
using System.Collections.Generic;

public class UnitRandomMoveAction : BaseUnitMoveAction
{
    private GameField _field;
    private bool _jumping;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="unit"></param>
    /// <param name="field"></param>
    /// <param name="duration"></param>
    public UnitRandomMoveAction(BaseUnit unit, GameField field, int duration = 30, bool jumping = false)
        : base(unit)
    {
        _field = field;
        // Defaults to 30 frames. A jumping unit differs only in the state it is given.
        _duration = duration;
        _jumping = jumping;
    }
    
    /// <summary>
    /// Начало выполнения действия
    /// </summary>
    public override void Start()
    {
        base.Start();
        
        Direction[] allDirections = Direction.GetCloseDirections(unit.direction);

        if (allDirections != null)
        {
            var directions = new List<Direction>(allDirections.Length);
            directions.InsertRange(0, allDirections);
            var pos = IsoPoint.zero;
            // The loop ends when a direction passes its check or the candidate list runs out. Each
            // rejected pick is removed from the list, so every close direction is tried at most
            // once.
            for (int i = 0; _direction == null && directions.Count > 0; i++)
            {
                int index = UnityEngine.Random.Range(0, directions.Count);

                _direction = directions[index];
                directions.RemoveAt(index);

                pos = new IsoPoint(unit.positionIso.x + _direction.offsetX, unit.positionIso.y + _direction.offsetY, 0);

                // Village, wild and army NPCs each check the cell with their own field test. A
                // non-NPC refuses only cells that hold a living building, and any other type takes
                // the first direction drawn.
                if (unit.npcType == BaseUnit.NPCType.VillageNPC)
                {
                    if (_field.CanWalkVillageNPC(pos.x, pos.y) == false)
                    {
                        _direction = null;
                    }
                }
                else if (unit.npcType == BaseUnit.NPCType.WildNPC)
                {
                    if (_field.CanWalkWildNPC(pos.x, pos.y) == false)
                    {
                        _direction = null;
                    }
                }
                else if (unit.npcType == BaseUnit.NPCType.ArmyNPC)
                {
                    if (_field.CanWalkArmyNPC(pos.x, pos.y) == false)
                    {
                        _direction = null;
                    }
                }
                else if (unit.npcType == BaseUnit.NPCType.NotNPC)
                {
                    var building = _field.GetBuildingAt(pos.x, pos.y);

                    if (building != null && building.isDead == false)
                    {
                        _direction = null;
                    }
                }
            }
        }

        if (_direction != null)
        {
            if (_jumping == false)
                unit.state = UnitState.Walk;
            else
                unit.state = UnitState.Jump;
            
            unit.direction = _direction;
            _vector = new UnityEngine.Vector2(_direction.offsetX, _direction.offsetY);
        }
        else
        {
            Finish();
        }
    }
}
