
/// <summary>
/// Класс действия "Ожидание юнита"
/// </summary>
public class UnitWaitAction : BaseUnitAction
{
    #region Constructor

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="unit"></param>
    /// <param name="duration"></param>
    /// <param name="direction"></param>
    public UnitWaitAction(BaseUnit unit, int duration, Direction direction, bool tiltState = false) : base(unit)
    {
        _frames = 0;
        _duration = duration;
        _direction = direction;
        _isTilt = tiltState;
    }
    #endregion

    /// <summary>
    /// Applies the stored facing, and shows Tilt instead of Idle when the tilt flag was passed.
    /// </summary>
    public override void Start()
    {
        base.Start();
        unit.direction = _direction;
        unit.state = !_isTilt ? UnitState.Idle : UnitState.Tilt;
    }

    public override void Update()
    {
        // The pre-increment finishes on the Update where the count reaches the duration. A
        // duration of 25 ends on the 25th call, and zero or less ends on the first.
        if (++_frames >= _duration)
        {
            Finish();
        }
    }

    #region Fields

    private int _frames;
    private int _duration;
    private Direction _direction;
    private bool _isTilt;

    #endregion
}
