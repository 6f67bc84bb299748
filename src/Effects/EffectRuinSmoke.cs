namespace Effects
{
    /// <summary>
    /// Smoke over a damaged building; it stays until the battle clears its effects.
    /// </summary>
    public class EffectRuinSmoke : EffectFactoryItem
    {
    }
}
