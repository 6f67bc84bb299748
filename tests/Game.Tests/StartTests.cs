using System.Linq;
using Assets.Scripts.Simulation;
using UnityEngine.StandIn;
using Xunit;

namespace GameTests
{
    public class StartTests
    {
        // The start: the server's village on the field, its values in the inventory, nothing thrown on the way.
        [Fact]
        public void GameLoadsTheHomeVillageFromTheServer()
        {
            HomeSimulation home = Boot.Home();
            var player = Boot.Player;

            var expected = player.Objects.Values.Where(o => o.LibId != "open_territory").Select(o => o.LibId).OrderBy(s => s);
            Assert.Equal(expected, home.field.buildings.Select(b => b.libraryItem.id).OrderBy(s => s));
            foreach (string resource in new[] { "real", "coins", "food", "mana" })
                Assert.Equal(player.Get(resource), Game.inventory.GetItemById(resource).value);
            Assert.Equal(player.Level, Game.inventory.GetItemById("level").value);
            Assert.Empty(Runner.Errors);
        }
    }
}
