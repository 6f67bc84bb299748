/// <summary>
/// One side of a logged battle (attacker or defender village).
/// </summary>
public class Location
{
    public int castleLevel;
}
