using System;

namespace Assets.Scripts.Simulation.Abstract
{
    /// <summary>
    /// Mediator of a tutorial scene; it asks for the next tutorial scene once its goal is met.
    /// </summary>
    public interface ITutorialMediator : IMediator
    {
        event Action OnRequestNextTutorialSimulation;
    }
}
