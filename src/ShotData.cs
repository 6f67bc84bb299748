/*
 * Read-only description of one shot: its kind, start point, origin and target objects, damage,
 * radius and final frame, all fixed by the constructor.
 */
using UnityEngine;

public class ShotData
{
    public readonly Type type;

    public readonly Vector3 originPoint;

    public readonly IFieldObject origin;

    public readonly IFieldObject target;

    public readonly int damage;

    public readonly float radius;

    /// <summary>
    /// Given for every kind of shot; this class does not tie it to ShotWithFinalFrame.
    /// </summary>
    public readonly int finalFrame;

    public enum Type
    {
        ArrowShot,
        CannonShot,
        FireShot,
        MortarShot,
        LightningShot,
        ScumExplosion,
        ShotWithFinalFrame
    }
    
    public ShotData(Type type, Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage, float radius, int finalFrame)
    {
        this.type = type;
        this.originPoint = originPoint;
        this.origin = origin;
        this.target = target;
        this.damage = damage;
        this.radius = radius;
        this.finalFrame = finalFrame;
    }
}
