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
            // As TryShowSendManaWindow, which opens the window only with an in-app friend.
            return Player.instance.canSendFreeMana && Singleton<Social.SocialManager>.Instance.friendsList != null
                && Singleton<Social.SocialManager>.Instance.friendsList.GetInAppFriends().Count > 0;
        }

        public override void Show()
        {
            Gui.SendMana.SendManaPanel.TryShowSendManaWindow();
        }
    }
}
