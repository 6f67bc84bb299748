/// <summary>
/// A shield that protects the village from attacks for a time. Id 0 means "no shield"; 1 to 3 are
/// the shields sold for rubies (one, three and seven days).
/// </summary>
public class Shield
{
    private const int Day = 24 * 60 * 60;

    private static readonly Shield[] All =
    {
        new Shield(0, 0, 0),
        new Shield(1, 100, Day),
        new Shield(2, 250, 3 * Day),
        new Shield(3, 500, 7 * Day)
    };

    private Shield(int id, long price, int duration)
    {
        this.id = id;
        this.price = price;
        this.duration = duration;
    }

    public int id { get; private set; }

    /// <summary>
    /// Price in rubies ("real").
    /// </summary>
    public long price { get; private set; }

    /// <summary>
    /// Protection time in seconds.
    /// </summary>
    public int duration { get; private set; }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public static Shield GetShieldById(int id)
    {
        foreach (var shield in All)
        {
            if (shield.id == id)
            {
                return shield;
            }
        }
        return null;
    }
}
