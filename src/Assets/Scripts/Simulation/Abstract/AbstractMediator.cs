using Assets.Scripts.Data;
using Assets.Scripts.Gui.Gameplay;
using Assets.Scripts.Objects.Buildings;
using Assets.Scripts.Objects.Units;
using UnityEngine;
using Utils.Gui;

namespace Assets.Scripts.Simulation.Abstract
{
	/// <summary>
	/// Contract between the game controller, its GUI and a running simulation; each concrete
	/// mediator drives one mode of play.
	/// </summary>
	public abstract class AbstractMediator
	{
		public abstract void OnCreate(GameController controller, GameGUI gui, global::Utils.GameEvents.CommandMonoBehaviour listener);
		public abstract void OnSimulatorStart(AbstractSimulation simulation);
		public abstract void OnSimulatorStop();
		public abstract void OnCameraMoved();
	}
}
