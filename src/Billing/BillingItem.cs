/*
 * Base for purchasable items, holding their App Store product id.
 */
namespace Billing
{
    public class BillingItem
    {
        public string AppleProductId;

        public BillingItem()
        {
        }
    }
}
