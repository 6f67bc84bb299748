/*
 * Plays a unit's jump as an action counted in frames. Start takes the unit's current direction,
 * sets the Jump state and aims the move two cells along that direction. From frame 16 to frame 29
 * each Update slides the unit's iso offset in a straight line toward that two-cell vector. After
 * that the offset holds the full vector, and the action finishes once 50 frames have passed.
 */
using UnityEngine;

public class SpiderJumpAction : BaseUnitMoveAction
{
    private int _jumpDuration;
    private int _jumpFrame;
    private bool _newUnitPosition;
    
    private const int JUMP_START = 16;
    private const int JUMP_CENTER = 23;
    private const int JUMP_END = 29;
    private const float JUMP_HEIGHT = 0.3f;
    
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="unit"></param>
    public SpiderJumpAction(BaseUnit unit) : base(unit)
    {
        // Total length in frames. Update finishes the action only once, when the counter reaches
        // this value.
        _duration = 50;
        
        _origin = new Vector3(unit.positionIso.x, unit.positionIso.y, 0);
    }
    
    /// <summary>
    /// Start
    /// </summary>
    public override void Start()
    {
        base.Start();
        
        _direction = unit.direction;
        
        unit.state = UnitState.Jump;
        
        _origin = new Vector3(unit.positionIso.x, unit.positionIso.y, 0);
        _vector = new Vector2(_direction.offsetX * 2, _direction.offsetY * 2);
        
        _jumpFrame = 0;
        
        // The slide spans 29 - 16 = 13 frames, so progress runs from 0/13 at frame 16 to 13/13 at
        // frame 29.
        _jumpDuration = JUMP_END - JUMP_START;
        
        _newUnitPosition = false;
    }

    /// <summary>
    /// Update
    /// </summary>
    public override void Update()
    {
        _frames++;
        
        if (_frames >= JUMP_START)
        {
            if (_frames <= JUMP_CENTER)
            {
                _jumpFrame = _frames - JUMP_START;
                _newUnitPosition = true;
            }
            else if (_frames <= JUMP_END)
            {
                _jumpFrame = _frames - JUMP_START;
                _newUnitPosition = true;
            }
        }
        
        if (_newUnitPosition != false)
        {
            // Example: at frame 20 the jump frame is 4 and progress is 4/13 ≈ 0.31, so the offset
            // is about a third of the two-cell vector. Before frame 16 the flag is still false and
            // the offset is left alone.
            var progress = (float)_jumpFrame / (float)_jumpDuration;
            
            unit.offsetIso = _vector * progress;
        }
        
        if (_frames >= _duration)
        {
            if (state != UnitActionState.Finished)
            {
                Finish();
            }
        }
    }
}
