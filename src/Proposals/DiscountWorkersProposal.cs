using Discounts;

namespace Proposals
{
    /// <summary>
    /// Shows the running discount on the workers' house upgrade that fits its current level.
    /// </summary>
    public class DiscountWorkersProposal : DiscountProposal
    {
        public DiscountWorkersProposal() : base(Discount.ClassWorker2, Discount.ClassWorker3)
        {
        }
    }
}
