/*
 * A proposal that offers a discount. CanShow and Show each look the discount up again through
 * Game.instance.Discounts, checking the class names in the order given and taking the first one
 * that is active and usable.
 */
using Discounts;

namespace Proposals
{
    /// <summary>
    /// Shows the first running discount of the given classes that the player can still use.
    /// </summary>
    public abstract class DiscountProposal : Proposal
    {
        private readonly string[] _discountClasses;

        protected DiscountProposal(params string[] discountClasses) : base(900f)
        {
            _discountClasses = discountClasses;
        }

        public override bool CanShow()
        {
            return GetDiscount() != null;
        }

        public override void Show()
        {
            GameGUI.ShowDiscountPanel(GetDiscount());
        }

        private Discount GetDiscount()
        {
            IDiscountsController discounts = Game.instance.Discounts;
            // An earlier class wins when several are usable. With no classes the result is null
            // and CanShow is false.
            foreach (var discountClass in _discountClasses)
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
