/// <summary>
/// Predefined refill options, each pairing a resource name with a percents value: food, coins and
/// opals at 10, 50 and 100, and mana at 1, 3 and 5. All groups these twelve presets in declaration
/// order.
/// </summary>
public class ResourcesRefill
{
    public static ResourcesRefill FOOD_10 = new ResourcesRefill("food", 10);
    public static ResourcesRefill FOOD_50 = new ResourcesRefill("food", 50);
    public static ResourcesRefill FOOD_100 = new ResourcesRefill("food", 100);

    public static ResourcesRefill COINS_10 = new ResourcesRefill("coins", 10);
    public static ResourcesRefill COINS_50 = new ResourcesRefill("coins", 50);
    public static ResourcesRefill COINS_100 = new ResourcesRefill("coins",100);

    public static ResourcesRefill OPALS_10 = new ResourcesRefill("opals", 10);
    public static ResourcesRefill OPALS_50 = new ResourcesRefill("opals", 50);
    public static ResourcesRefill OPALS_100 = new ResourcesRefill("opals",100);

    public static ResourcesRefill MANA_1 = new ResourcesRefill("mana", 1);
    public static ResourcesRefill MANA_3 = new ResourcesRefill("mana", 3);
    public static ResourcesRefill MANA_5= new ResourcesRefill("mana",5);

    /// <summary>
    /// Static initializers run in textual order, so this array sees the presets above already
    /// built. Moving it above them would fill it with nulls. Reassigning a preset field later does
    /// not change this array.
    /// </summary>
    public static ResourcesRefill[] All =
        {
            FOOD_10, FOOD_50, FOOD_100,
            COINS_10, COINS_50, COINS_100,
            OPALS_10, OPALS_50, OPALS_100,
            MANA_1, MANA_3, MANA_5
        };

    public ResourcesRefill(string resource, int percents)
    {
        this.resource = resource;
        this.percents = percents;
    }
	
	public int percents { get; private set; }
	
	public string resource { get; private set; }
}
