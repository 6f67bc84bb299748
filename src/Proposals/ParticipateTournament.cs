namespace Proposals
{
    /// <summary>
    /// Invites the player into a running tournament not joined yet; the panel joins it through
    /// TournamentsManager.Participate.
    /// </summary>
    public class ParticipateTournament : Proposal
    {
        public ParticipateTournament() : base(900f)
        {
        }

        public override bool CanShow()
        {
            return TournamentsManager.Instance.GetTournamentToJoin() != null;
        }

        public override void Show()
        {
            Singleton<WindowManager>.Instance.OpenWindow(Singleton<PrefabsList>.Instance.ParticipatePanel);
        }
    }
}
