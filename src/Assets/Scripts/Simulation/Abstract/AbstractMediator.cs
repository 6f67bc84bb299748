/*
 * Declares the hooks a mediator implements: creation with controller, GUI and listener, simulator
 * start and stop, and camera moves.
 */
using UnityEngine;

namespace Assets.Scripts.Simulation.Abstract
{
	public abstract class AbstractMediator
	{
		public abstract void OnCreate(GameController controller, GameGUI gui, global::Utils.GameEvents.CommandMonoBehaviour listener);
		public abstract void OnSimulatorStart(AbstractSimulation simulation);
		public abstract void OnSimulatorStop();
		public abstract void OnCameraMoved();
	}
}
