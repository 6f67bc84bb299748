/*
 * Drives the home village jobs the way a player does. Each test boots the home, then acts through
 * HUD handlers, taps on iso cells, bottom-menu clicks and window handlers, and advances the runner
 * by frames or seconds. It then checks the field, the inventory, the open window, the packets the
 * game server received and the server's record of the player. Helpers called without a prefix come
 * through the static import of Play. Build and Upgrade here wrap the store and upgrade sequences
 * that several tests reuse. Costs such as 150 coins for a farm and 800 for its upgrade are the
 * values these tests expect from the booted home.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Simulation;
using Assets.Scripts.Utils.GameEvents;
using LitJson;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Utils;
using Xunit;
using static GameTests.Play;

namespace GameTests
{
    /// <summary>
    /// The home village jobs from the start: the player works the HUD, the store and the field's
    /// bottom menu, and the village and the server stand-in follow.
    /// </summary>
    [Collection("UnityRunner")]
    public class HomeJobsTests
    {
        /// <summary>
        /// Taps 1.5 cells in from the corner of the first building with the given library id on
        /// both axes (the centre of a 3-cell-wide footprint) and returns that building.
        /// </summary>
        private static BaseBuilding Tap(HomeSimulation home, string libId)
        {
            BaseBuilding building = home.field.buildings.First(b => b.libraryItem.id == libId);
            Play.Tap(building.positionIso.x + 1.5f, building.positionIso.y + 1.5f);
            return building;
        }

        private static int Oid(JsonData packet)
        {
            // The packet's "oid" comes back as text; int.Parse throws FormatException if it is not
            // numeric.
            return int.Parse(GameServer.World.S(packet, "oid"));
        }

        [Fact]
        public void H1_BuildANewBuildingFromTheStore()
        {
            HomeSimulation home = Boot.Home();
            long coins = Amount("coins");
            int farms = home.field.CountOfBuildingsById("farm_l01");
            // The store prefab's buildings tab (a blank placeholder prefab has no tabs).
            StorePanelScript prefab = Singleton<PrefabsList>.Instance.storePanel;
            var tab = new GameObject("tab").AddComponent<StoreScreenTab>();
            tab.transform.SetParent(prefab.transform, false);
            // _tabs is private, so it is set by reflection; if the field were renamed, GetField
            // would return null and this call would throw NullReferenceException.
            typeof(StorePanelScript).GetField("_tabs", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(prefab, new[] { tab });

            Hud(home).HandlerClickButtonStore();
            var store = (StorePanelScript)WindowManager.Instance.ActiveWindow;
            // The store entries are the children of the private content rect, and the farm entry
            // is found by its library id.
            StoreScreenLibraryItem farm = Field<RectTransform>(store, "_contentRect").Cast<Transform>()
                .Select(t => t.GetComponent<StoreScreenLibraryItem>()).First(i => i.libraryItem.id == "farm_l01");
            Field<Button>(farm, "_button").onClick.Invoke();
            // OK is clicked after the same two-frame wait that Build uses.
            Runner.RunFrames(2);
            Click(FieldGUIPopupButtonData.ACTION_TYPE.OK);

            Assert.Equal(farms + 1, home.field.CountOfBuildingsById("farm_l01"));
            // A farm costs 150 coins.
            Assert.Equal(coins - 150, Amount("coins"));
            Assert.True(Received("build"));
            // The server's record for the new building's oid is in its Building state.
            Assert.Equal(GameServer.BuildingState.Building, Boot.Player.Objects[Oid(Last("build"))].State);
        }

        [Fact]
        public void H1_BuildAfterAReloadDuringPlacement()
        {
            HomeSimulation home = Boot.Home();
            // Picking a farm starts a placement, and Reload restarts the home in the middle of it;
            // home must be reassigned because Reload returns the new simulation.
            GUIEventAggregator.ClickStoreItem.Push(new GameEventArgs<LibraryItem>(Library.LibraryContainer.instance.GetItemById("farm_l01")));
            Runner.RunFrames(2);
            home = Reload();
            int farms = home.field.CountOfBuildingsById("farm_l01");
            Build(home, "farm_l01");
            Assert.Equal(farms + 1, home.field.CountOfBuildingsById("farm_l01"));
            Assert.True(Received("build"));
        }

        // Places the store's pick and confirms it with the bottom menu's OK (the path H1 shows).
        private static BaseBuilding Build(HomeSimulation home, string libId)
        {
            GUIEventAggregator.ClickStoreItem.Push(new GameEventArgs<LibraryItem>(Library.LibraryContainer.instance.GetItemById(libId)));
            Runner.RunFrames(2);
            Click(FieldGUIPopupButtonData.ACTION_TYPE.OK);
            // Takes the last building with the id, which callers treat as the one just placed.
            return home.field.buildings.Last(b => b.libraryItem.id == libId);
        }

        // Taps the building, clicks UPGRADE and the upgrade panel's button.
        private static void Upgrade(HomeSimulation home, string libId)
        {
            Tap(home, libId);
            Click(FieldGUIPopupButtonData.ACTION_TYPE.UPGRADE);
            ((UpgradeBuildingPanel)WindowManager.Instance.ActiveWindow).HandlerOnClickButtonUpgrade();
        }

        [Fact]
        public void H2_ConstructionFinishesOnItsTimer()
        {
            HomeSimulation home = Boot.Home();
            BaseBuilding farm = Build(home, "farm_l01");
            Runner.Step(20f);
            // After 20 seconds the farm is still under construction.
            Assert.Equal(BuildingState.Building, home.GetBuildingByOid(farm.oid).GetState());

            Runner.Step(15f);
            Runner.RunFrames(2);
            // At 35 seconds plus two frames it is idle, so construction ends between 20 and 35
            // seconds and frees its worker (2 free again).
            Assert.Equal(BuildingState.Idle, home.GetBuildingByOid(farm.oid).GetState());
            Assert.Equal(2, home.workers.numOfFreeWorkers);
            Assert.True(Received("build_finish"));
            Assert.Equal(GameServer.BuildingState.Idle, Boot.Player.Objects[farm.oid].State);
        }

        [Fact]
        public void H3_SpeedUpAConstructionWithRubies()
        {
            HomeSimulation home = Boot.Home();
            long real = Amount("real");
            BaseBuilding farm = Build(home, "farm_l01");
            Play.Tap(farm.positionIso.x + 1.5f, farm.positionIso.y + 1.5f);
            Click(FieldGUIPopupButtonData.ACTION_TYPE.SPEEDUP_BUILDING);
            Runner.RunFrames(2);

            Assert.Equal(BuildingState.Idle, home.GetBuildingByOid(farm.oid).GetState());
            Assert.True(Received("speedup_build"));
            // The speed-up price is read from the packet's "real" field, and both the client's and
            // the server's rubies must drop by exactly that amount.
            long price = long.Parse(GameServer.World.S(Last("speedup_build"), "real"));
            Assert.True(price > 0);
            Assert.Equal(real - price, Amount("real"));
            Assert.Equal(real - price, Boot.Player.Real);
        }

        [Fact]
        public void H4_SelectAndMoveABuilding()
        {
            HomeSimulation home = Boot.Home();
            BaseBuilding farm = Tap(home, "farm_l01");
            Assert.Same(farm, home.field.selectedObject);

            // The camera comes from a private field and is used to turn iso cells into screen
            // points.
            Camera camera = Field<CameraController>(Game.instance, "_cameraController").Camera;
            // The finger goes down on the farm's centre, and after one step it moves 3 cells along
            // x and 1 along y.
            Runner.PutFinger(0, camera.WorldToScreenPoint(IsoMath.isoToWorld2(farm.positionIso.x + 1.5f, farm.positionIso.y + 1.5f)));
            Runner.Step();
            Runner.PutFinger(0, camera.WorldToScreenPoint(IsoMath.isoToWorld2(farm.positionIso.x + 4.5f, farm.positionIso.y + 2.5f)));
            Runner.RunFrames(2);

            Assert.True(Received("move"));
            // The farm is expected at (36, 39), and the server's Y matches the client's.
            Assert.Equal(farm.positionIso.y, Boot.Player.Objects[farm.oid].Y);
            Assert.Equal(36, farm.positionIso.x);
            Assert.Equal(39, farm.positionIso.y);
        }

        [Fact]
        public void H5_UpgradeABuilding()
        {
            HomeSimulation home = Boot.Home();
            long coins = Amount("coins");
            Upgrade(home, "farm_l01");

            BaseBuilding farm = home.field.buildings.First(b => b.libraryItem.id == "farm_l01");
            Assert.Equal(BuildingState.Upgrading, farm.GetState());
            // The upgrade costs 800 coins, and the packet asks for farm_l02.
            Assert.Equal(coins - 800, Amount("coins"));
            Assert.True(Received("upgrade"));
            Assert.Equal("farm_l02", GameServer.World.S(Last("upgrade"), "libid"));
        }

        [Fact]
        public void H6_UpgradeTheWorkersHouse()
        {
            HomeSimulation home = Boot.Home();
            long real = Amount("real");
            // The workers button opens an upgrade panel for the workers' house.
            Hud(home).OnWorkersClick();
            ((UpgradeBuildingPanel)WindowManager.Instance.ActiveWindow).HandlerOnClickButtonUpgrade();
            // The house upgrade costs 250 rubies.
            Assert.Equal(real - 250, Amount("real"));
            Assert.True(Received("upgrade"));

            Runner.Step(301f);
            Runner.RunFrames(2);
            // After 301 seconds and two frames the house is worker_house_l03 and there are three
            // workers.
            Assert.Equal("worker_house_l03", WorkersManager.instance.GetWorkersHouse().libraryItem.id);
            Assert.Equal(3, home.workers.numOfWorkers);
        }

        [Fact]
        public void H7_CollectProducedResources()
        {
            HomeSimulation home = Boot.Home();
            // Ten minutes let the farm produce before collecting.
            Runner.Step(600f);
            long food = Amount("food");
            Tap(home, "farm_l01");
            Click(FieldGUIPopupButtonData.ACTION_TYPE.COLLECT);

            Assert.True(Amount("food") > food);
            Assert.True(Received("collect"));
            // The packet's "collected" equals the client's gain, and the server's food matches the
            // client's.
            Assert.Equal(Amount("food") - food, long.Parse(GameServer.World.S(Last("collect"), "collected")));
            Assert.Equal(Amount("food"), Boot.Player.Food);
        }

        [Fact]
        public void H8_BuyATerritory()
        {
            HomeSimulation home = Boot.Home();
            long coins = Amount("coins");
            // (25, 35) lies in a closed territory, and buying it opens the 10th one for 5000
            // coins.
            Play.Tap(25f, 35f);
            Click(FieldGUIPopupButtonData.ACTION_TYPE.BUY_TERRITORY);
            ((BuyTerritoryPanel)WindowManager.Instance.ActiveWindow).HandlerClickBuy();

            Assert.True(home.field.GetTerritoryAt(25, 35).isOpen);
            Assert.Equal(10, home.field.numOfOpenTerritories);
            Assert.Equal(coins - 5000, Amount("coins"));
            Assert.True(Received("buy_extension"));
            Assert.Equal(coins - 5000, Boot.Player.Coins);

            // The next one costs 50000: the buy panel closes, the need-resources popup shows, and cancelling it drops the retry.
            Play.Tap(25f, 45f);
            Click(FieldGUIPopupButtonData.ACTION_TYPE.BUY_TERRITORY);
            ((BuyTerritoryPanel)WindowManager.Instance.ActiveWindow).HandlerClickBuy();
            var popup = Assert.IsType<NeedResourcesPopup>(WindowManager.Instance.ActiveWindow);
            // Both the close handler and the hide callback run, after which no window is open and
            // the action stack is empty, so no retry is left queued.
            popup.HandlerCloseClick();
            popup.OnMessageBoxHide();
            Assert.Null(WindowManager.Instance.ActiveWindow);
            Assert.Equal(0, ActionStack.Instance.length);
        }

        [Fact]
        public void H9_FenceRowTools()
        {
            HomeSimulation home = Boot.Home();
            // Tapping a fence and choosing SELECT_FENCE_ROW selects a row of four pieces.
            Play.Tap(56.5f, 41.5f);
            Click(FieldGUIPopupButtonData.ACTION_TYPE.SELECT_FENCE_ROW);
            var row = Assert.IsType<FenceRow>(home.field.selectedObject);
            Assert.Equal(4, row.RowData.Count);

            Click(FieldGUIPopupButtonData.ACTION_TYPE.ROTATE_FENCE_ROW);
            // After rotating, the tap at (45, 38) places the row and deselects it; on the server
            // every fence_l01 then shares one Y.
            Play.Tap(45f, 38f);
            Assert.Null(home.field.selectedObject as FenceRow);
            Assert.True(Received("move"));
            var ys = Boot.Player.Objects.Values.Where(o => o.LibId == "fence_l01").Select(o => o.Y).Distinct();
            Assert.Single(ys);

            // A new piece pre-places the next one; it is charged once, when confirmed, and a cancelled one costs nothing.
            long coins = Amount("coins");
            Build(home, "fence_l01");
            Runner.RunFrames(2);
            Click(FieldGUIPopupButtonData.ACTION_TYPE.OK);
            Runner.RunFrames(2);
            Click(FieldGUIPopupButtonData.ACTION_TYPE.CANCEL);
            // Two OKs confirm two pieces and the CANCEL drops the third pre-placed one, so the
            // expected drop of 40 coins is 20 per confirmed piece.
            Assert.Equal(coins - 40, Amount("coins"));
            // The server's coins are polled, with a limit of 10, until they match before they are
            // asserted.
            Runner.RunUntil(() => Boot.Player.Coins == coins - 40, 10f);
            Assert.Equal(coins - 40, Boot.Player.Coins);
        }

        [Fact]
        public void H10_TapAnAnimalOrVillager()
        {
            HomeSimulation home = Boot.Home();
            // The private list itself is read, so removals show in its Count directly.
            var npcs = Field<List<BaseUnit>>(home, "_npcUnits");
            // Picks a non-worker unit standing on no building, so the tap reaches the unit rather
            // than a building.
            BaseUnit npc = npcs.First(u => !(u is WorkerUnit)
                && home.field.GetBuildingByWorldCoords(IsoMath.isoToWorld2(u.positionIso.x, u.positionIso.y)) == null);
            int count = npcs.Count;
            Play.Tap((float)npc.positionIso.x, npc.positionIso.y);

            // Tapping removes the unit from the list and leaves nothing selected.
            Assert.Equal(count - 1, npcs.Count);
            Assert.DoesNotContain(npc, npcs);
            Assert.Null(home.field.selectedObject);
        }

        [Fact]
        public void H11_TheHudShowsInventoryLevelAndBuilders()
        {
            HomeSimulation home = Boot.Home();
            GameplayGUIHome hud = Hud(home);
            Assert.Equal(Boot.Player.Real.ToString(), Field<Text>(Field<ResourceBar>(hud, "_resourceBar"), "_textReal").text);
            Assert.Equal("1", Field<Text>(hud, "_textVillageLevel").text);
            // The counter reads free over total workers: "2/2" at start, and "1/2" once a
            // construction occupies one worker.
            Assert.Equal("2/2", Field<TextAndIcon>(hud, "_workersCounter").Text);

            Build(home, "farm_l01");
            Assert.Equal("1/2", Field<TextAndIcon>(hud, "_workersCounter").Text);
        }

        [Fact]
        public void H12_LevelUpOnExperience()
        {
            HomeSimulation home = Boot.Home();
            // Upgrading the castle and letting 601 seconds pass brings 33 experience and level 2,
            // shown in the HUD and on the server.
            Upgrade(home, "castle_l01");
            Runner.Step(601f);
            Runner.RunFrames(2);

            Assert.Equal(33, Player.instance.experience);
            Assert.Equal(2, Player.instance.level);
            Assert.Equal("2", Field<Text>(Hud(home), "_textVillageLevel").text);
            Assert.True(Received("level_up"));
            Assert.Equal(2, Boot.Player.Level);
        }

        [Fact]
        public void AJobWhosePriceCannotBePaidSaysSoAndChangesNothing()
        {
            HomeSimulation home = Boot.Home();
            // With rubies set to 0, the speed-up must be refused.
            Game.inventory.GetItemById("real").value = 0;
            BaseBuilding farm = Build(home, "farm_l01");
            Play.Tap(farm.positionIso.x + 1.5f, farm.positionIso.y + 1.5f);
            Click(FieldGUIPopupButtonData.ACTION_TYPE.SPEEDUP_BUILDING);

            // The refusal shows the NOT_ENOUGH_RUBIES message and opens the ruby purchase panel,
            // and the farm stays under construction.
            Assert.Contains(Strings.Get("NOT_ENOUGH_RUBIES"), Field<System.Collections.IEnumerable>(GameGUI.PopupMessage, "_messages").Cast<object>().Select(m => Field<Text>(m, "_text").text));
            Assert.IsType<BuyRealPanel>(WindowManager.Instance.ActiveWindow);
            Assert.Equal(BuildingState.Building, farm.GetState());
            Assert.True(Received("build"));
            Runner.RunFrames(30);
            Assert.Equal(0, Amount("real"));
            // After 30 frames no speedup_build came from this player; the filter on player id
            // ignores packets from anyone else.
            Assert.Empty(Boot.Server.ReceivedOf("speedup_build").Where(r => r.PlayerId == Boot.Player.Id));
        }
    }
}
