/// <summary>
/// The player's current shield and the unix time it ends.
/// </summary>
public class ShieldData
{
    /// <summary>
    /// The shield ends timeLeft seconds after now.
    /// </summary>
    public ShieldData(Shield shield, int timeLeft)
    {
        Set(shield, timeLeft);
    }

    public Shield shield { get; private set; }

    public int finishTime { get; private set; }

    public void Set(Shield shield, int timeLeft)
    {
        this.shield = shield;
        finishTime = Singleton<TimeManager>.Instance.GetUnixTimeInt32() + timeLeft;
    }
}
