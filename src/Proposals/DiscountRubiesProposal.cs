using Discounts;

namespace Proposals
{
    /// <summary>
    /// Shows the running discount on rubies.
    /// </summary>
    public class DiscountRubiesProposal : Proposal
    {
        public DiscountRubiesProposal() : base(900f)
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
            Discount discount = discounts.GetActiveDiscountByClass(Discount.ClassReal);
            return discount != null && discounts.CanUseDiscount(discount) ? discount : null;
        }
    }
}
