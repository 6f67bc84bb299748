using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What towers, shots, spells and unit actions may ask of the running battle (BattleSimulation).
/// </summary>
public interface IBattleController
{
    void AddShot(BaseShot shot);
    void AddDamage(IFieldObject origin, IFieldObject target, int damage);
    IFieldObject GetObjectAt(int x, int y);
    List<BaseUnit> GetUnitsNearPoint(Vector2 pointIso, float distance);
}
