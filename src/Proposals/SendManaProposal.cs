namespace Proposals
{
    /// <summary>
    /// Invites the player to send free mana to friends while the server allows it.
    /// </summary>
    public class SendManaProposal : Proposal
    {
        public SendManaProposal() : base(600f)
        {
        }

        public override bool CanShow()
        {
            return Player.instance.canSendFreeMana;
        }

        public override void Show()
        {
            Gui.SendMana.SendManaPanel.TryShowSendManaWindow();
        }
    }
}
