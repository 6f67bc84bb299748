using System.Linq;
using Assets.Scripts.Simulation;
using Assets.Scripts.Utils.GameEvents;
using Inventory;
using Library;
using UnityEngine.StandIn;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// The home mediator joins the home screens' events to the village: a store pick becomes a
    /// building to confirm, and the confirm button places it and tells the server.
    /// </summary>
    [Collection("UnityRunner")]
    public class MediatorTests
    {
        [Fact]
        public void StorePickAndConfirmPlaceABuildingThroughTheHomeMediator()
        {
            HomeSimulation home = Boot.Home();
            string player = Boot.Player.Id;
            InventoryContainer inventory = Game.inventory;
            Assert.IsType<HomeMediator>(home.mediator);
            long coins = inventory.GetItemById("coins").value;
            int farms = home.field.CountOfBuildingsById("farm_l01");

            // The store's buy button pushes ClickStoreItem: the farm waits on the field for confirmation.
            GUIEventAggregator.ClickStoreItem.Push(new GameEventArgs<LibraryItem>(LibraryContainer.instance.GetItemById("farm_l01")));
            Runner.RunFrames(2);
            Assert.NotNull(home.preBuilding);
            Assert.Equal("farm_l01", home.preBuilding.libraryItem.id);
            Assert.Equal(farms, home.field.CountOfBuildingsById("farm_l01"));

            // The bottom menu's OK button pushes ClickFieldGUIPopupButton: the farm is built and paid for.
            var ok = new FieldGUIPopupButtonData(home.preBuilding.oid, FieldGUIPopupButtonData.ACTION_TYPE.OK, "OK");
            GUIEventAggregator.ClickFieldGUIPopupButton.Push(new GameEventArgs<FieldGUIPopupButtonData>(ok));
            Assert.Null(home.preBuilding);
            Assert.Equal(farms + 1, home.field.CountOfBuildingsById("farm_l01"));
            Assert.Equal(coins - 150, inventory.GetItemById("coins").value);

            Assert.True(Runner.RunUntil(() => Boot.Server.ReceivedOf("build").Any(r => r.PlayerId == player), 10f), "no build packet");
            Assert.Equal("farm_l01", (string)Boot.Server.ReceivedOf("build").Last(r => r.PlayerId == player).Packet["libid"]);
        }
    }
}
