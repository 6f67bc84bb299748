/*
 * Marks the player-versus-player battle log as a revenge battle and plays the normal fight music.
 */
namespace Assets.Scripts.Simulation {
	using Assets.Scripts.Simulation.Abstract;
	using UnityEngine;
	using global::Utils.GameEvents;

	public class BattleRevengeMediator : BattlePVPMediator {
		public BattleRevengeMediator(GameController controller, GameGUI gui, CommandMonoBehaviour listener, BattleSimulationData data, IArmyManager army) : base(controller, gui, listener, data, army) {
		}

		protected override void InitStatistics() {
			base.InitStatistics();
			// This step depends on the base call above, which creates the log.
			_log.IsRevenge = true;
		}

		public override void OnSimulatorStart(AbstractSimulation simulation) {
			base.OnSimulatorStart(simulation);

			Singleton<AudioManager>.Instance.PlayFightMusicRepeatedly();
		}
	}
}
