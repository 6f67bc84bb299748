namespace Assets.Scripts.Simulation {
	using Assets.Scripts.Simulation.Abstract;
	using UnityEngine;
	using global::Utils.GameEvents;

	/// <summary>
	/// Inherits the PVP statistics, battle log and analyzer; the start music is always the clan
	/// war track, and the finished battle counts at once as the viewer's war attack.
	/// </summary>
	public class BattleClanWarMediator : BattlePVPMediator {
		public BattleClanWarMediator(GameController controller, GameGUI gui, CommandMonoBehaviour listener, BattleSimulationData data, IArmyManager army) : base(controller, gui, listener, data, army) {
		}

		public override void OnSimulatorStart(AbstractSimulation simulation) {
			base.OnSimulatorStart(simulation);

			Singleton<AudioManager>.Instance.PlayClanWarFightMusicRepeatedly();
		}

		protected override void OnBattleFinished() {
			base.OnBattleFinished();
			Singleton<global::Clans.ClansManager>.Instance.updateClanWarAfterMatch(_statistics);
		}
	}
}
