/*
 * Base component for a simulation. It exposes its mediator, touch-busy state and camera start
 * position, and takes start, stop, per-update and touch callbacks.
 */
using UnityEngine;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Simulation.Abstract
{
	public abstract class AbstractSimulation : MonoBehaviour
	{
		public abstract IMediator							mediator					{ get; }
		public abstract bool								isTouchBusy					{ get; }
		public abstract Vector3 							cameraStartPosition			{ get; }

		public abstract void OnSimulatorStart (IMediator mediator);
		public abstract void OnSimulatorStop ();
		public abstract void OnGameUpdate ();
		public abstract void TouchBegan (CustomTouch touch);
		public abstract void TouchEnded (CustomTouch touch);
		public abstract void TouchMoved (CustomTouch touch);

		/// <summary>
		/// Returns false unless a subclass overrides it.
		/// </summary>
		public virtual bool EscapeAction()
		{
			return false;
		}

	}
}
