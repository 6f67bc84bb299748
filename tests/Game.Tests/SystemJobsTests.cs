/*
 * Each test boots the home village with Boot.Home, then drives the running game through restarts,
 * GUI events and window calls. It reads private state with Field and server records with
 * ReceivedOf. The two load-error tests change what the server holds or serves, then count
 * HomeSimulation starts through AfterSimulationStart to see whether a load reached home. The
 * analytics test clears every event log before booting, so the launch events can be compared in
 * their exact order. The window test covers two things: how WindowManager moves a covered popup
 * out of its main container and back, and how cancelling that popup empties ActionStack.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Simulation;
using Assets.Scripts.Utils.GameEvents;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static GameTests.Play;

namespace GameTests
{
    // O5 load error restart, O8 analytics, the window stack / retry stack API.
    public class SystemJobsTests
    {
        // O5: a stored Facebook link that can no longer sign in fails the load; the game unlinks it and restarts.
        [Fact]
        public void O5_LoadErrorUnlinksFacebookAndRestarts()
        {
            Boot.Home();
            GameServer.PlayerState me = Boot.Player;
            // The link is written under the server lock, so the load after the next restart hands
            // the uid to the game.
            lock (Boot.Server.Lock) me.FbUid = "fb-1";
            int homes = 0;
            // The handler stays attached for the whole test, so the count grows across restarts: 1
            // after this restart, 2 after the next one.
            Game.instance.Simulator.AfterSimulationStart += s => homes += s is HomeSimulation ? 1 : 0;
            Game.instance.Restart();
            Assert.True(Runner.RunUntil(() => homes == 1, 60f), "no home after the restart");
            // The first restart stores the server's link in PlayerPrefs, which makes the next
            // start sign in through Facebook.
            Assert.Equal("fb-1", PlayerPrefs.GetString("fb_fb_uid"));

            // Next start signs in through Facebook, where nobody can log in: the load fails, then restarts unlinked.
            FB.Calls.Clear();
            Game.instance.Restart();
            Assert.True(Runner.RunUntil(() => homes == 2, 60f), "no home after the load error");
            Assert.Contains(FB.Calls, c => c.StartsWith("LogInWithReadPermissions"));
            // The game must ask the server to unlink this player, and it must come back to the
            // same player id rather than a new account.
            Assert.Contains(Boot.Server.ReceivedOf("disconnect_from_fb"), r => r.PlayerId == me.Id);
            Assert.Null(me.FbUid);
            Assert.Equal(me.Id, Boot.Player.Id);
        }

        // O5: a failed library download ends the load with the load error (the preloader hides, the error box shows) instead of hanging.
        [Fact]
        public void O5_FailedContentDownloadEndsTheLoad()
        {
            Boot.Home();
            var preloader = Field<PreloaderGUI>(Game.instance, "_preloaderGUI");
            int homes = 0;
            Game.instance.Simulator.AfterSimulationStart += s => homes += s is HomeSimulation ? 1 : 0;
            string library = System.IO.Path.Combine(Boot.Server.World.Content.Dir, "library.xml");
            // Renaming library.xml makes the content download fail. The finally block moves the
            // file back so that later tests find it.
            System.IO.File.Move(library, library + ".off");
            try
            {
                Game.instance.Restart();
                // The first wait sees the preloader show for the new load, so the second wait sees
                // this load end and not the state left by Boot.Home.
                Assert.True(Runner.RunUntil(() => preloader.gameObject.activeSelf, 20f), "no new load");
                Assert.True(Runner.RunUntil(() => !preloader.gameObject.activeSelf, 20f), "the load hangs");
            }
            finally { System.IO.File.Move(library + ".off", library); }
            // No home may start: the failed load ends in the error box instead of a village.
            Assert.Equal(0, homes);
            Assert.True(Field<MessageBox>(GameGUI.instance, "_messageBox").gameObject.activeSelf, "no error box");
        }

        // O8: the start and a paid purchase reach AppsFlyer, AppMetrica and Unity Analytics.
        [Fact]
        public void O8_StartAndPurchaseAreTracked()
        {
            AppsFlyer.Events.Clear();
            AppMetrica.Events.Clear();
            // Clearing all three logs before the boot makes the events compared next come from
            // this start only.
            lock (UnityEngine.Analytics.Analytics.Sent) UnityEngine.Analytics.Analytics.Sent.Clear();
            Boot.Home();
            Assert.Equal(new[] { "LAUNCH", "FIRST_LAUNCH", "TUTORIAL_COMPLETE" }, AppMetrica.Events.Select(e => e.Key));
            Assert.Equal(new[] { "setAppID", "init", "loadConversionData", "trackAppLaunch", "tutorial_complete" }, AppsFlyer.Events.Select(e => e.Key));

            // The click opens BuyRealPanel at once, but its product list arrives later, so _items
            // is polled until it is set.
            GUIEventAggregator.ClickBuyReal.Push(new GameEventArgs());
            var panel = (BuyRealPanel)Windows.ActiveWindow;
            List<BuyRealPanelItem> items = null;
            Assert.True(Runner.RunUntil(() => (items = Field<List<BuyRealPanelItem>>(panel, "_items")) != null, 10f), "no products");
            // The store pays the next purchase, so the click on real_50 ends in a paid transaction
            // that each analytics service records.
            UnityEngine.Purchasing.StandInStore.PayNextPurchase = true;
            items.First(i => i.ProductId == "real_50").OnBuyClick();
            Assert.True(Runner.RunUntil(() => AppMetrica.Events.Any(e => e.Key == "PURCHASE"), 10f), "no purchase event");
            Assert.Equal("real_50", AppMetrica.Events.Last().Value["product"]);
            Assert.Equal("1", AppsFlyer.Events.Single(e => e.Key == "af_purchase").Value["af_quantity"]);
            Assert.Contains(UnityEngine.Analytics.Analytics.Sent, s => s.StartsWith("transaction productId=real_50"));
        }

        // WindowManager stacks a window over the need-resources popup; cancelling the popup drops the waiting retry.
        [Fact]
        public void Api_WindowStackAndCancelledRetry()
        {
            var home = Boot.Home();
            int opened = 0, closed = 0;
            Windows.OnWindowOpen += () => opened++;
            Windows.OnWindowClose += () => closed++;
            BaseBuilding mageHouse = home.field.buildings.First(b => b.libraryItem.id == "mage_house_l01");
            // The stack length is taken before the click because the failed upgrade leaves exactly
            // one waiting retry behind the popup.
            int waiting = ActionStack.Instance.length;
            GUIEventAggregator.ClickUpgradeBuildingPanelOk.Push(new GameEventArgs<BaseBuilding>(mageHouse));
            var popup = Assert.IsType<NeedResourcesPopup>(Windows.ActiveWindow);
            Assert.Equal(waiting + 1, ActionStack.Instance.length);

            // Opening the level-up panel over the popup moves the popup's transform out of
            // _mainContainer; closing the panel puts the popup back there.
            AbstractWindow over = Windows.OpenWindow(Singleton<PrefabsList>.Instance.LevelUpPanel);
            Transform shown = Field<Transform>(Windows, "_mainContainer");
            Assert.Same(over, Windows.ActiveWindow);
            Assert.NotSame(shown, popup.transform.parent);
            Windows.CloseWindow();
            Assert.Same(popup, Windows.ActiveWindow);
            Assert.Same(shown, popup.transform.parent);

            // The close click followed by the message-box hide cancels the popup. The waiting
            // retry is dropped with it, so the mage house never starts its upgrade and stays Idle.
            popup.HandlerCloseClick();
            popup.OnMessageBoxHide();
            Assert.Null(Windows.ActiveWindow);
            Assert.Equal(0, ActionStack.Instance.length);
            Assert.Equal(new[] { 1, 1 }, new[] { opened, closed });
            Assert.Equal(BuildingState.Idle, mageHouse.GetState());
        }
    }
}
