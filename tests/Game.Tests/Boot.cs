using System.Reflection;
using Assets.Scripts.Simulation;
using Assets.Scripts.Simulation.Abstract;
using GameServer;
using UnityEngine.StandIn;
using Xunit;

// The stand-in engine is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameTests
{
    // Boots the game exactly as the example does, against one server stand-in for the whole test run.
    public static class Boot
    {
        public static readonly StandInServer Server = StandInServer.Start(0);

        public static HomeSimulation Home()
        {
            Runner.Reset();
            Assert.True(Program.StartGame(Server, 60f), "the home village did not start");
            return (HomeSimulation)Simulation;
        }

        // The simulation the Simulator runs now.
        public static AbstractSimulation Simulation
        {
            get { return (AbstractSimulation)typeof(Simulator).GetField("_simulation", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game.instance.Simulator); }
        }

        // The server stand-in's state of the player who is signed in.
        public static PlayerState Player
        {
            get { return Server.Player(Game.network.sessionId.Substring(Game.network.sessionId.IndexOf('-') + 1)); }
        }
    }
}
