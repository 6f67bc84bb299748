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

        public static void Home()
        {
            Runner.Reset();
            Assert.True(Program.StartGame(Server, 60f), "the home village did not start");
        }
    }
}
