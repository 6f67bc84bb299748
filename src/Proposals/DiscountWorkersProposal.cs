using Discounts;

namespace Proposals
{
    /// <summary>
    /// Shows the running discount on the workers' house upgrade that fits its current level.
    /// </summary>
    public class DiscountWorkersProposal : Proposal
    {
        public DiscountWorkersProposal() : base(900f)
        {
        }

        public override bool CanShow()
        {
            return GetDiscount() != null;
        }

        public override void Show()
        {
            GameGUI.ShowDiscountPanel(GetDiscount());
        }

        private static Discount GetDiscount()
        {
            IDiscountsController discounts = Game.instance.Discounts;
            foreach (var discountClass in new[] { Discount.ClassWorker2, Discount.ClassWorker3 })
            {
                Discount discount = discounts.GetActiveDiscountByClass(discountClass);
                if (discount != null && discounts.CanUseDiscount(discount))
                {
                    return discount;
                }
            }
            return null;
        }
    }
}
