namespace Effects
{
    /// <summary>
    /// The flash of a mage's hit, shown at the mage for its lifetime.
    /// </summary>
    public class EffectMagicAttack : EffectFactoryItem
    {
    }
}
