namespace Proposals
{
    /// <summary>
    /// A pop-up offered to the player at home from time to time, when its condition holds.
    /// </summary>
    public abstract class Proposal
    {
        protected Proposal(float period)
        {
            this.period = period;
        }

        /// <summary>
        /// Seconds of game time at least between two shows of this proposal.
        /// </summary>
        public float period { get; private set; }

        public abstract bool CanShow();

        public abstract void Show();
    }
}
