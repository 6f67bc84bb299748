namespace Assets.Scripts.Simulation.Abstract
{
    /// <summary>
    /// A mediator joins one running simulation to the controller and the GUI. The simulator starts
    /// and stops it with the simulation, and tells it when the camera has moved.
    /// </summary>
    public interface IMediator
    {
        void OnSimulatorStart(AbstractSimulation simulation);
        void OnSimulatorStop();
        void OnCameraMoved();
    }
}
