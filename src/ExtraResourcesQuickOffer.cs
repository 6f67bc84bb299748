/// <summary>
/// Offer to buy a missing amount of one resource for rubies (quickPrice).
/// </summary>
public class ExtraResourcesQuickOffer
{
    public ExtraResourcesQuickOffer(string resource, long amount, long quickPrice)
    {
        this.resource = resource;
        this.amount = amount;
        this.quickPrice = quickPrice;
    }

    public string resource { get; private set; }

    public long amount { get; private set; }

    public long quickPrice { get; private set; }
}
