/*
 * Runs a battle tied to a world map location. It plays the normal fight music and builds mission
 * statistics from the defender profile and that location. When the battle ends, it turns the win
 * flag and star count into a new location state. It then stores that state with the attacker's
 * gathered coins and food, sends an analytics event, and notifies the missions.
 */
namespace Assets.Scripts.Simulation {
	using Assets.Scripts.Simulation.Abstract;
	using UnityEngine;
	using UnityEngine.Analytics;
	using global::Utils.GameEvents;

	public class BattleMissionMediator : AbstractBattleMediator, IAnotherMediator {
		public event System.Action OnRequestReturnHome;

		public BattleMissionMediator(GameController controller, GameGUI gui, CommandMonoBehaviour listener, BattleSimulationData data, IArmyManager army) : base(controller, gui, listener, data, army) {
		}

		public override void OnSimulatorStart(AbstractSimulation simulation) {
			base.OnSimulatorStart(simulation);

			Singleton<AudioManager>.Instance.PlayFightMusicRepeatedly();
		}

		/// <summary>
		/// The mission cap uses the defender's resources as they are, with no looting multiplier,
		/// and passes the map location into the statistics.
		/// </summary>
		protected override void InitStatistics() {
			var def = _data.profileDefender;
			var coinsMaxStolen = def.coins;
			var foodMaxStolen = def.food;
			var opalsMaxStolen = def.opals;

			var defenseMorale = def.morale;
			var reducedMorale = Game.inventory.GetItemById("morale").value;

			_statistics = new BattleStatisticsMission(_data.mapItem, coinsMaxStolen, foodMaxStolen, opalsMaxStolen, reducedMorale, defenseMorale, true);
		}

		protected override void OnBattleFinished() {
			// Without a map location, nothing is recorded: no state change, no analytics event and
			// no mission callback.
			if (_data.mapItem == null) {
				return;
			}

			// The order matters: any win gives Completed, a loss gives Opened, and three stars
			// override both with CompletedFinal.
			var newState = WorldMapItem.State.Completed;
			if (!_statistics.battleWin) {
				newState = WorldMapItem.State.Opened;
			}

			// As traced, a loss with three stars still ends as CompletedFinal, because this check
			// runs last.
			if (_statistics.stars == 3) {
				newState = WorldMapItem.State.CompletedFinal;
			}

			WorldMap.instance.ChangeLocationState(_data.mapItem.id,
				newState,
				_statistics.stars,
				_statistics.attackerCoins,
				_statistics.attackerFood);

			var result = Analytics.CustomEvent("mapMissionComplete", new System.Collections.Generic.Dictionary<string, object>
				{
					{ "location", _data.mapItem.id },
					{ "stars", _statistics.stars }
				});

			// Missions are notified only after the map state has been saved.
			Game.missions.OnPVEBattleFinished(_data.mapItem, _statistics.battleWin);
		}
	}
}
