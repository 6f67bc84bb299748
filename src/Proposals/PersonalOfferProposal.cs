namespace Proposals
{
    /// <summary>
    /// Shows one of the personal offers available to the player.
    /// </summary>
    public class PersonalOfferProposal : Proposal
    {
        public PersonalOfferProposal() : base(1800f)
        {
        }

        public override bool CanShow()
        {
            return true;
        }

        public override void Show()
        {
            Game.instance.Offers.TryShowRandomOffer();
        }
    }
}
