/*
 * Adds a skip button to a player-versus-player battle, priced by the player's level, and plays the
 * normal fight music.
 */
namespace Assets.Scripts.Simulation {
	using Assets.Scripts.Simulation.Abstract;
	using UnityEngine;
	using global::Utils.GameEvents;

	public class BattleRandomRivalMediator : BattlePVPMediator {
		public BattleRandomRivalMediator(GameController controller, GameGUI gui, CommandMonoBehaviour listener, BattleSimulationData data, IArmyManager army) : base(controller, gui, listener, data, army) {

		}

		public override void OnSimulatorStart(AbstractSimulation simulation) {
			base.OnSimulatorStart(simulation);

			InventoryItem level = Game.inventory.GetItemById("level");
			// The price comes from the player's current level item, so it can change as the level
			// rises.
			Price surrendPrice = GlobalParams.GetRandomRivalPrice(level.value);

			_guiGameplay.ShowSkipButton(surrendPrice);
			Singleton<AudioManager>.Instance.PlayFightMusicRepeatedly();
		}
	}
}
