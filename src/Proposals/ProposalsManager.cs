using System.Collections.Generic;
using Assets.Scripts.Simulation;
using Assets.Scripts.Simulation.Abstract;
using UnityEngine;

namespace Proposals
{
    /// <summary>
    /// Runs the proposals once started: every few seconds, while the home village is shown with no
    /// window open, it shows the first proposal (in turn) whose period is over and whose condition
    /// holds. Proposals keep a gap between each other and wait a while after the start.
    /// </summary>
    public class ProposalsManager : Singleton<ProposalsManager>
    {
        private const float CheckInterval = 5f;
        private const float FirstDelay = 60f;
        private const float Gap = 180f;

        private List<Proposal> _proposals;
        private Dictionary<Proposal, float> _nextShowTimes;
        private float _nextAnyShowTime;
        private int _nextIndex;
        private bool _running;
        private bool _atHome;
        private Simulator _simulator;

        public void Initialize()
        {
            _proposals = new List<Proposal>();
            _nextShowTimes = new Dictionary<Proposal, float>();
            _running = false;
        }

        public void AddProposal(Proposal proposal)
        {
            _proposals.Add(proposal);
        }

        /// <summary>
        /// Called on the first home start of a session; each proposal waits its own period first.
        /// </summary>
        public void StartProposals()
        {
            if (_running)
            {
                return;
            }
            _running = true;
            _atHome = true;
            float now = Time.time;
            _nextAnyShowTime = now + FirstDelay;
            foreach (var proposal in _proposals)
            {
                _nextShowTimes[proposal] = now + proposal.period;
            }
            _simulator = Game.instance.Simulator;
            _simulator.AfterSimulationStart += HandlerAfterSimulationStart;
            _simulator.BeforeSimulationStop += HandlerBeforeSimulationStop;
            InvokeRepeating("CheckProposals", CheckInterval, CheckInterval);
        }

        /// <summary>
        /// Stops until the next StartProposals; the proposals stay registered.
        /// </summary>
        public void ReInitialize()
        {
            CancelInvoke("CheckProposals");
            if (_simulator != null)
            {
                _simulator.AfterSimulationStart -= HandlerAfterSimulationStart;
                _simulator.BeforeSimulationStop -= HandlerBeforeSimulationStop;
                _simulator = null;
            }
            _running = false;
        }

        private void CheckProposals()
        {
            float now = Time.time;
            if (!_atHome || now < _nextAnyShowTime || Singleton<WindowManager>.Instance.ActiveWindow != null)
            {
                return;
            }
            for (int i = 0; i < _proposals.Count; i++)
            {
                Proposal proposal = _proposals[(_nextIndex + i) % _proposals.Count];
                if (now >= _nextShowTimes[proposal] && proposal.CanShow())
                {
                    _nextShowTimes[proposal] = now + proposal.period;
                    _nextAnyShowTime = now + Gap;
                    _nextIndex = (_nextIndex + i + 1) % _proposals.Count;
                    proposal.Show();
                    return;
                }
            }
        }

        private void HandlerAfterSimulationStart(AbstractSimulation simulation)
        {
            _atHome = simulation is HomeSimulation;
        }

        private void HandlerBeforeSimulationStop(AbstractSimulation simulation)
        {
            _atHome = false;
        }
    }
}
