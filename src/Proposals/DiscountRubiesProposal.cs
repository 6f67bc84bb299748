using Discounts;

namespace Proposals
{
    /// <summary>
    /// Shows the running discount on rubies.
    /// </summary>
    public class DiscountRubiesProposal : DiscountProposal
    {
        public DiscountRubiesProposal() : base(Discount.ClassReal)
        {
        }
    }
}
