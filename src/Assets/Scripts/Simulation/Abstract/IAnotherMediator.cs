using System;

namespace Assets.Scripts.Simulation.Abstract
{
    /// <summary>
    /// Mediator of a scene away from home (battle, replay, visit) that can ask to go back home.
    /// </summary>
    public interface IAnotherMediator : IMediator
    {
        event Action OnRequestReturnHome;
    }
}
