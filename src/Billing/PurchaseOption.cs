/*
 * A purchasable option granting a base plus a bonus amount; for example, 100 and 20 give 120.
 */
namespace Billing
{
    public class PurchaseOption : BillingItem
    {
        public int BaseAmount;
        public int BonusAmount;

        public PurchaseOption()
        {
        }

        public int TotalAmount
        {
            get
            {
                return BaseAmount + BonusAmount;
            }
        }
    }
}
