using System.Linq;
using System.Reflection;
using Assets.Scripts.Simulation;
using Assets.Scripts.Utils.GameEvents;
using Inventory;
using Library;
using UnityEngine;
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
        // Inside namespace Game.Tests the name Game means the namespace, so the Game class is reached by reflection.
        private static readonly System.Type GameType = typeof(Simulator).Assembly.GetType("Game");

        private static object GameStatic(string name)
        {
            return GameType.GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
        }

        [Fact]
        public void StorePickAndConfirmPlaceABuildingThroughTheHomeMediator()
        {
            // A returning player whose tutorial is done (locations "1" and "2" won) opens home.
            Runner.Reset();
            GameServer.PlayerState player;
            lock (Boot.Server.Lock)
            {
                player = Boot.Server.World.NewPlayer();
                player.Locations["1"] = "3|0|0|0|0";
                player.Locations["2"] = "3|0|0|0|0";
            }
            PlayerPrefs.SetString("fb_uid", player.Id);
            PlayerPrefs.SetString("fb_auth", player.Auth);
            Assert.True(Program.StartGame(Boot.Server, 60f), "the home village did not start");

            var simulator = (Simulator)GameType.GetProperty("Simulator").GetValue(GameStatic("instance"));
            var home = (HomeSimulation)typeof(Simulator).GetField("_simulation", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(simulator);
            var inventory = (InventoryContainer)GameStatic("inventory");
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

            Assert.True(Runner.RunUntil(() => Boot.Server.ReceivedOf("build").Any(r => r.PlayerId == player.Id), 10f), "no build packet");
            Assert.Equal("farm_l01", (string)Boot.Server.ReceivedOf("build").Last(r => r.PlayerId == player.Id).Packet["libid"]);
        }
    }
}
