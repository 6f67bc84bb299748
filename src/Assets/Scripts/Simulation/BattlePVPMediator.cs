/*
 * Sets up player-versus-player battles. Loot limits are scaled by the looting multiplier, and a
 * new battle log is created that records the attacker's castle level. At the end, the log,
 * statistics and army manager are bundled into an analyzer and handed to the missions. Subclasses
 * reuse this setup and add to it.
 */
namespace Assets.Scripts.Simulation {
	using LitJson;
	using Assets.Scripts.Simulation.Abstract;
	using UnityEngine;
	using global::Utils.GameEvents;

	public class BattlePVPMediator : AbstractBattleMediator, IAnotherMediator {
		public event System.Action OnRequestReturnHome;

		public BattlePVPMediator(GameController controller, GameGUI gui, CommandMonoBehaviour listener, BattleSimulationData data, IArmyManager army) : base(controller, gui, listener, data, army) {
		}

		protected override void InitStatistics() {
			var def = _data.profileDefender;
			var reducedCoins = def.coins;
			var reducedFood = def.food;
			var reducedOpals = def.opals;

			var reducedMorale = Game.inventory.GetItemById("morale").value;
			var defenseMorale = def.morale;

			_statistics = new BattleStatistics((long) (reducedCoins * GlobalParams.LOOTING_MULTIPLIER), (long) (reducedFood * GlobalParams.LOOTING_MULTIPLIER), (long) (reducedOpals * GlobalParams.LOOTING_MULTIPLIER), reducedMorale, defenseMorale, true);

			// The log exists only after this runs, so subclasses that touch it must call base
			// InitStatistics first.
			_log = new BattleLog();
			_log.AttackerLocation.castleLevel = StorePermits.PermitsChecker.Instance.SimContainerInfo.castleLevel;
		}

		protected override void OnBattleFinished() {
			BattleAnalyzer analyzer = new BattleAnalyzer(_log, _statistics, _armyManager);
			Game.missions.OnPVPBattleAnalyzerReady(analyzer);
		}
	}
}
