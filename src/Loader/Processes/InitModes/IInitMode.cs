using System;

namespace Loader.Processes.InitModes
{
    /// <summary>
    /// One way of opening the game session ("init"); calls complete or error once it is done.
    /// </summary>
    public interface IInitMode
    {
        void Init(Action completeDelegate, Action<string> errorDelegate);
    }
}
