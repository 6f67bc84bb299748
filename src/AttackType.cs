/// <summary>
/// Read from the library's "attack_type" attribute (case-insensitive).
/// </summary>
public enum AttackType
{
    Melee,
    Range
}
