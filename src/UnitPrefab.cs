using UnityEngine;

/// <summary>
/// The animated model of a unit. BaseUnit advances frame once per game update; the frame loops
/// over the current state's animation and starts again at 0 when the state changes. In attack
/// the hit lands on attackFrame. The sprites are blank placeholders; the frame counts are the
/// prefab's settings.
/// </summary>
public class UnitPrefab : MonoBehaviour
{
    [SerializeField]
    private int _totalFrames = 30;
    [SerializeField]
    private int _totalAttackFrames = 30;
    [SerializeField]
    private int _attackFrame = 15;

    private int _frame;
    private UnitState _state;
    private Direction _direction;

    public void OnCreate()
    {
        _frame = 0;
        _state = UnitState.Idle;
    }

    public int frame
    {
        get { return _frame; }
        set
        {
            int length = (_state == UnitState.Attack) ? _totalAttackFrames : _totalFrames;
            _frame = (length > 0 && value >= length) ? value % length : value;
        }
    }

    public int attackFrame { get { return _attackFrame; } }

    public int totalAttackFrames { get { return _totalAttackFrames; } }

    public UnitState state
    {
        get { return _state; }
        set
        {
            if (_state != value)
            {
                _state = value;
                _frame = 0;
            }
        }
    }

    public Direction direction
    {
        get { return _direction; }
        set { _direction = value; }
    }
}
