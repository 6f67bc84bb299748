/*
 * Runs a standard attack, choosing the clan war or normal fight music at start depending on
 * whether a clan war is current. It caps the loot at the defender's coins, food and opals, each
 * scaled by the looting multiplier. When the battle ends, it reports only the win flag to the
 * missions.
 */
namespace Assets.Scripts.Simulation {
	using Assets.Scripts.Simulation.Abstract;
	using UnityEngine;
	using UnityEngine.Analytics;
	using global::Utils.GameEvents;
	using Clans;

	public class BattleMediator : AbstractBattleMediator, IAnotherMediator {
		public event System.Action OnRequestReturnHome;

		public BattleMediator(GameController controller, GameGUI gui, CommandMonoBehaviour listener, BattleSimulationData data, IArmyManager army) : base(controller, gui, listener, data, army) {
		}

		public override void OnSimulatorStart(AbstractSimulation simulation) {
			base.OnSimulatorStart(simulation);

			// A null current clan war means an ordinary fight, so the normal track plays; any
			// current war switches to the clan war track.
			if (Singleton<ClansManager>.Instance.GetCurrentClanWar() == null) {
				Singleton<AudioManager>.Instance.PlayFightMusicRepeatedly();
			} else {
				Singleton<AudioManager>.Instance.PlayClanWarFightMusicRepeatedly();
			}
		}

		protected override void InitStatistics() {
			var def = _data.profileDefender;
			var coinsMaxStolen = def.coins;
			var foodMaxStolen = def.food;
			var opalsMaxStolen = def.opals;
			var defenseMorale = def.morale;
			var reducedMorale = Game.inventory.GetItemById("morale").value;

			// The (long) cast drops any fractional part of each scaled amount: for example, 1005
			// coins times a multiplier of 0.25 gives 251.25, stored as 251.
			_statistics = new BattleStatistics((long) (coinsMaxStolen * GlobalParams.LOOTING_MULTIPLIER), (long) (foodMaxStolen * GlobalParams.LOOTING_MULTIPLIER), (long) (opalsMaxStolen * GlobalParams.LOOTING_MULTIPLIER), reducedMorale, defenseMorale, true);
		}

		protected override void OnBattleFinished() {
			Game.missions.OnPVPBattleFinished(_statistics.battleWin);
		}
	}
}
