/*
 * Unit moving at fixed speed 10 and exposing its current action for reading.
 */
using UnityEngine;

public class WorkerUnit : BaseUnit
{
    public override float speed
    {
        get
        {
            return 10F;
        }
    }

    public BaseUnitAction activeAction
    {
        get
        {
            return _activeAction;
        }
    }
}
