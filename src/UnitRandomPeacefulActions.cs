/*
 * Keeps a unit busy with random idle behaviour by running one child action at a time. Update kills
 * a finished child, asks GetRandomAction for the next one, starts it, and updates it while it
 * stays active. If a freshly started child is already not active, for example a random step with
 * nowhere to go, this action finishes itself.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnitRandomPeacefulActions : BaseUnitAction
{
    protected int _waitDuration;
    protected BaseUnitAction _action;
    protected GameField _field;

    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="unit"></param>
    /// <param name="field"></param>
    public UnitRandomPeacefulActions(BaseUnit unit, GameField field): base(unit)
    {
        _action = null;
        // Every wait lasts 25 frames.
        _waitDuration = 25;
        _field = field;
    }
    #endregion

    /// <summary>
    /// Update
    /// </summary>
    public override void Update()
    {
        if (_action != null && _action.state == UnitActionState.Finished)
        {
            _action.Kill();
            _action = null;
        }

        if (_action == null)
        {
            _action = GetRandomAction();
            _action.Start();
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
    /// Получение рандомного действия
    /// </summary>
    /// <returns></returns>
    protected virtual BaseUnitAction GetRandomAction()
    {
        // Integer Range excludes 5, so ids run 0 to 4. One time in five the unit walks a step, one
        // in five it turns to a close direction and waits, and three in five it waits facing the
        // same way.
        int id = UnityEngine.Random.Range(0, 5);

        switch (id)
        {
            case 0:
                return new UnitRandomMoveAction(unit, _field);
            case 1:
                Direction newDir = unit.direction;
                Direction[] dirArr = Direction.GetCloseDirections(newDir);
                if (dirArr != null)
                {
                    var dirId = Random.Range(0, dirArr.Length);
                    newDir = dirArr[dirId];
                }

                return new UnitWaitAction(unit, _waitDuration, newDir);
            default:
                return new UnitWaitAction(unit, _waitDuration, unit.direction);
        }
    }
}
