/*
 * Drives the store and settings features of a booted game through GUI event pushes, panel handlers
 * and button clicks. It then checks the client's inventory and windows against the packets and
 * player records on the test server. Sent waits for the next packet of a method and for the game
 * to handle its reply, so the asserts that follow see settled state. Tests that change shared
 * server data, the server clock, the Facebook login or the developer flag restore them in finally.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils.GameEvents;
using UnityEngine;
using UnityEngine.StandIn;
using GameServer;
using LitJson;
using Xunit;
using static GameTests.Play;

namespace GameTests
{
    /// <summary>
    /// Store and settings jobs played from the game's start: shields, refills, rubies, offers,
    /// discounts and proposals; sound, language, Facebook, account, developer mode, credits, rename.
    /// </summary>
    [Collection("UnityRunner")]
    public class StoreSettingsJobsTests
    {
        // Lets game time pass in 5 s frames until the condition holds.
        private static bool Wait(float seconds, System.Func<bool> done)
        {
            // The condition is checked before each step and once more after: Wait(20, f) takes at
            // most four steps, at 0, 5, 10 and 15 s, and a condition met on the last step still
            // counts.
            for (float t = 0; t < seconds && !done(); t += 5f)
            {
                Runner.Step(5f);
            }
            return done();
        }

        // The HUD's settings button pushes ClickGameplayGUIHomeButton(Settings).
        private static SettingsPanel OpenSettings()
        {
            // The panel opens within the push, so ActiveWindow is checked at once.
            GUIEventAggregator.ClickGameplayGUIHomeButton.Push(new GameEventArgs<GameplayGUIHome.ButtonType>(GameplayGUIHome.ButtonType.Settings));
            return Assert.IsType<SettingsPanel>(ActiveWindow);
        }

        [Fact]
        public void S1_BuyAShield()
        {
            Boot.Home();
            // Rubies held before the buy, so the price can be checked as a difference.
            long real = Amount("real");

            // The shield panel's button opens the store on the shields tab; a shield tile pushes ClickStoreShieldItem.
            GUIEventAggregator.ClickShieldTopPanelButton.Push(new GameEventArgs());
            Assert.IsType<StorePanelScript>(Singleton<WindowManager>.Instance.ActiveWindow);
            // The buy completes within this push: the shield state and the rubies are checked
            // straight after, and only the server check waits, through Sent.
            GUIEventAggregator.ClickStoreShieldItem.Push(new GameEventArgs<Shield>(Shield.GetShieldById(1)));

            Assert.True(Shields.ShieldController.Instance.IsShieldActive);
            Assert.Equal(real - Shield.GetShieldById(1).price, Amount("real"));
            Assert.Equal("1", GameServer.World.S(Sent("buy_shield"), "shield"));
            Assert.Equal(1, Boot.Player.ShieldId);
        }

        [Fact]
        public void S2_BuyResourcesWithRubies()
        {
            Boot.Home();
            long real = Amount("real"), mana = Amount("mana");
            long price = GlobalParams.getManaPriceInReal(1);

            // A refill tile on the store's resources tab pushes ClickStoreResourceItem(refill, amount, price).
            GUIEventAggregator.ClickStoreResourceItem.Push(new GameEventArgs<ResourcesRefill, long, long>(ResourcesRefill.MANA_1, 1, price));

            // The client takes the rubies and adds the mana before the server is reached; the last
            // line checks that the server ends on the same numbers.
            Assert.Equal(new[] { real - price, mana + 1 }, new[] { Amount("real"), Amount("mana") });
            Assert.Equal("mana", GameServer.World.S(Sent("buy_resources"), "libid"));
            Assert.Equal(new[] { real - price, mana + 1 }, new[] { Boot.Player.Real, Boot.Player.Mana });
        }

        [Fact]
        public void S3_BuyRubiesOnlyWhenTheStorePays()
        {
            Boot.Home();
            long real = Amount("real"), mana = Amount("mana");
            // The action stack's length before the refill, to show that closing the rubies panel
            // leaves no retry queued.
            int waiting = ActionStack.Instance.length;
            // A refill dearer than the rubies held opens the rubies panel with the retry waiting; closing it (Escape) drops the retry.
            var refill = new GameEventArgs<ResourcesRefill, long, long>(ResourcesRefill.MANA_1, 1, real + 1);
            GUIEventAggregator.ClickStoreResourceItem.Push(refill);
            Assert.IsType<BuyRealPanel>(ActiveWindow).TryClose();
            Assert.Null(ActiveWindow);
            Assert.Equal(waiting, ActionStack.Instance.length);
            // The same refill again, this time kept waiting while rubies are bought.
            GUIEventAggregator.ClickStoreResourceItem.Push(refill);
            var panel = (BuyRealPanel)Singleton<WindowManager>.Instance.ActiveWindow;
            List<BuyRealPanelItem> items = null;
            // The product list loads after the panel opens, so the field is polled until it is
            // filled.
            Assert.True(Runner.RunUntil(() => (items = Field<List<BuyRealPanelItem>>(panel, "_items")) != null, 10f), "no products");
            BuyRealPanelItem item = items.First(i => i.ProductId == "real_50");

            // The store stand-in answers unpaid: nothing goes to the server, nothing is granted.
            item.OnBuyClick();
            // Ten frames give an unpaid purchase time to show any effect before the checks.
            Runner.RunFrames(10);
            Assert.DoesNotContain(Boot.Server.ReceivedOf("process_purchase"), r => r.PlayerId == Boot.Player.Id);
            Assert.Equal(real, Amount("real"));

            // Paid: the receipt goes to the server, which grants what the product holds; then the retry buys the refill.
            UnityEngine.Purchasing.StandInStore.PayNextPurchase = true;
            item.OnBuyClick();
            Assert.Contains("real_50", GameServer.World.S(Sent("process_purchase"), "receipt"));
            // The waiting retry runs by itself once the rubies arrive; no further click is made.
            Assert.True(Runner.RunUntil(() => Amount("mana") == mana + 1, 10f), "no refill after the rubies");
            // The refill is charged at the price passed in, start + 1.
            Assert.Equal((real + 1).ToString(), World.S(Sent("buy_resources"), "price"));
            // The start cancels out: start + grant − (start + 1) is the real_50 grant less one,
            // which must be 54 on the client and the server alike.
            Assert.Equal(new[] { 54L, 54L }, new[] { Amount("real"), Boot.Player.Real });
        }

        [Fact]
        public void S4_PersonalOfferIsShownAndSold()
        {
            Boot.Home();
            long real = Amount("real");
            // The offer window's prefab holds one item per offer product.
            GUI.Billing.OfferPanel prefab = Singleton<PrefabsList>.Instance.OfferPanel;
            // Each key of GlobalParams.Offers gets one item, parented under the prefab, whose
            // '_offerId' names that key.
            Set(prefab, "_offers", GlobalParams.Offers.Keys.Select(id =>
            {
                var item = new GameObject(id).AddComponent<GUI.Billing.OfferPanelItem>();
                item.transform.SetParent(prefab.transform, false);
                Set(item, "_offerId", id);
                return item;
            }).ToArray());

            // Half an hour at home (the player closing other proposals): PersonalOfferProposal shows the
            // offer the server made available (offer0 at level 1).
            Assert.True(Wait(2000f, () =>
            {
                // Any other proposal window is closed as it appears, so the offer can come up in
                // its place.
                if (ActiveWindow != null && !(ActiveWindow is GUI.Billing.OfferPanel)) Singleton<WindowManager>.Instance.CloseWindow();
                return ActiveWindow is GUI.Billing.OfferPanel;
            }), "no offer shown");
            GUI.Billing.OfferPanelItem offer = Field<GUI.Billing.OfferPanelItem[]>(ActiveWindow, "_offers").Single(i => i.gameObject.activeSelf);
            Assert.Equal("offer0", offer.OfferId);

            Runner.RunFrames(2);
            UnityEngine.Purchasing.StandInStore.PayNextPurchase = true;
            offer.OnBuyClick();
            Assert.Contains("offer0", GameServer.World.S(Sent("process_purchase"), "receipt"));
            // The offer grants 100 rubies here, which shows once the server's answer is handled.
            Assert.True(Runner.RunUntil(() => Amount("real") == real + 100, 10f), "offer not granted");
        }

        [Fact]
        public void S5_QuickBuyMissingResourcesThenTheUpgradeGoesOn()
        {
            var home = Boot.Home();
            BaseBuilding mageHouse = home.field.buildings.First(b => b.libraryItem.id == "mage_house_l01");
            // price is the rubies cost of 2000 resources from GlobalParams, the missing share that
            // the packet checks below.
            long real = Amount("real"), price = GlobalParams.getResourcePriceInReal(2000);

            // Upgrading the mage house needs 10000 food of the 8000 held: the need-resources popup offers the rest.
            GUIEventAggregator.ClickUpgradeBuildingPanelOk.Push(new GameEventArgs<BaseBuilding>(mageHouse));
            var popup = Assert.IsType<NeedResourcesPopup>(ActiveWindow);
            popup.HandlerBuyClick();
            popup.OnMessageBoxHide(); // the end event of the popup's hide clip

            // The upgrade starts without reopening the building panel once the missing food is
            // bought.
            Assert.Equal(BuildingState.Upgrading, mageHouse.GetState());
            Assert.Equal(real - price, Amount("real"));
            JsonData bought = Sent("buy_resources");
            // The packet names the resource, the missing amount and its rubies price, all read as
            // strings.
            Assert.Equal(new[] { "food", "2000", price.ToString() }, new[] { World.S(bought, "libid"), World.S(bought, "cnt"), World.S(bought, "price") });
            // The upgrade packet names the next level's id, l02 after l01.
            Assert.Equal("mage_house_l02", World.S(Sent("upgrade"), "libid"));
        }

        [Fact]
        public void S6_DiscountStartsShowsAndEndsOnTime()
        {
            int now = Boot.Server.World.Now;
            System.Func<int> clock = Boot.Server.World.Clock;
            lock (Boot.Server.Lock)
            {
                // Two discount records, separated by ';' with fields separated by '|': d1 starts a
                // minute from now and ends at +180 s, while w30 began a minute ago and runs until
                // two hours past now.
                Boot.Server.World.Discounts = "d1|" + (now + 60) + "|" + (now + 180) + "|real_20|120|x;w30|" + (now - 60) + "|" + (now + 7200) + "|worker3_30|7200|x";
                Boot.Server.World.Clock = () => now + (int)Time.time; // the server's clock keeps up with the frames' game time
            }
            try
            {
                var home = Boot.Home();
                long real = Amount("real");
                // The workers' sale takes 30 off the workers' house upgrade (250), on both sides.
                Hud(home).OnWorkersClick();
                ((UpgradeBuildingPanel)ActiveWindow).HandlerOnClickButtonUpgrade();
                Assert.Equal("w30", World.S(Sent("upgrade"), "discount"));
                // 250 less 30 is 220, taken from both the client and the server's record.
                Assert.Equal(new[] { real - 220, real - 220 }, new[] { Amount("real"), Boot.Player.Real });

                GameplayGUIHome hud = Field<GameplayGUIContainer>(GameGUI.Instance, "_gameplayGUIContainer").Home;
                // Time.time has already run during the start, so each wait is cut by it: the
                // ribbon must stay hidden until 55 s, just short of the start at 60 s, and then
                // appear within 20 s more.
                Assert.False(Wait(55f - Time.time, () => hud.DiscountRibbonRealVisible), "the sale started early");
                Assert.True(Wait(20f, () => hud.DiscountRibbonRealVisible), "the sale did not start");
                // The active 'real' discount reports a size of 20.
                Assert.Equal(20, Game.instance.Discounts.GetActiveDiscountByClass("real").DiscountSize);
                // During the rubies sale real_100 grants 120 + 20% of 100, as its row shows.
                real = Amount("real");
                GUIEventAggregator.ClickBuyReal.Push(new GameEventArgs());
                List<BuyRealPanelItem> items = null;
                Assert.True(Runner.RunUntil(() => (items = Field<List<BuyRealPanelItem>>(ActiveWindow, "_items")) != null, 10f), "no products");
                UnityEngine.Purchasing.StandInStore.PayNextPurchase = true;
                items.First(i => i.ProductId == "real_100").OnBuyClick();
                // The purchase packet carries the discount size, and the server's record also ends
                // up 140 higher, as checked below.
                Assert.Equal("20", World.S(Sent("process_purchase"), "discount"));
                Assert.True(Runner.RunUntil(() => Amount("real") == real + 140, 10f), "no sale rubies");
                Assert.Equal(real + 140, Boot.Player.Real);

                // The same offset by Time.time: the ribbon is still shown at 175 s, just before
                // the end at 180 s, and gone within 30 s more.
                Assert.False(Wait(175f - Time.time, () => !hud.DiscountRibbonRealVisible), "the sale ended early");
                Assert.True(Wait(30f, () => !hud.DiscountRibbonRealVisible), "the sale did not end");
                Assert.Null(Game.instance.Discounts.GetActiveDiscountByClass("real"));
            }
            finally
            {
                lock (Boot.Server.Lock)
                {
                    // Restored even if a check fails, so later tests see no discounts and the
                    // server's own clock.
                    Boot.Server.World.Discounts = string.Empty;
                    Boot.Server.World.Clock = clock;
                }
            }
        }

        [Fact]
        public void S7_ProposalsEngineShowsTheRubiesSale()
        {
            int now = Boot.Server.World.Now;
            // A rubies sale that began a minute ago and runs two more hours, so it is active from
            // the start.
            lock (Boot.Server.Lock) Boot.Server.World.Discounts = "d2|" + (now - 60) + "|" + (now + 7200) + "|real_10|7200|x";
            try
            {
                Boot.Home();
                // After a quarter of an hour at home, DiscountRubiesProposal opens the discount panel.
                Assert.False(Wait(800f, () => ActiveWindow != null), "a proposal came too early");
                // Within 200 s more, 1000 s in all, the discount panel must be the active window.
                Assert.True(Wait(200f, () => ActiveWindow is GUI.Billing.DiscountPanel), "no discount panel");
            }
            finally
            {
                lock (Boot.Server.Lock) Boot.Server.World.Discounts = string.Empty;
            }
        }

        // The settings panel's controls call these handlers (bound in its prefab).
        [Fact]
        public void ST1_MusicAndSoundToggles()
        {
            Boot.Home();
            SettingsPanel settings = OpenSettings();
            // Each toggle mutes AudioManager and stores 0 under its PlayerPrefs key.
            settings.MusicToggle(false);
            settings.SoundsToggle(false);

            Assert.True(AudioManager.Instance.MusicMute && AudioManager.Instance.SoundMute);
            Assert.Equal(new[] { 0, 0 }, new[] { PlayerPrefs.GetInt(AudioManager.PP_MUSIC), PlayerPrefs.GetInt(AudioManager.PP_SOUND) });
            Singleton<WindowManager>.Instance.CloseWindow();
            // The reopened panel shows both toggles off, matching the stored state.
            settings = OpenSettings();
            Assert.False(Field<UnityEngine.UI.Toggle>(settings, "_tglMusic").isOn || Field<UnityEngine.UI.Toggle>(settings, "_tglSounds").isOn);
        }

        [Fact]
        public void ST2_ChangeLanguageRestartsTheGame()
        {
            Boot.Home();
            OpenSettings().LanguageSelected(1);

            Assert.Equal("RU", GlobalParams.LANGUAGE);
            // Strings already answers in the new language before the restart.
            Assert.Equal("Язык:", Strings.Get("UI_SETTINGS_LANG"));
            // A fresh LanguageDetector sees the choice as well.
            Assert.Equal("RU", new LanguageDetector().Detect());
            Assert.True(Runner.QuitRequested);
        }

        [Fact]
        public void ST3_ConnectFacebook()
        {
            Boot.Home();
            SettingsPanel settings = OpenSettings();
            settings.FacebookConnect();
            // Ten frames let the failed sign-in run its error path.
            Runner.RunFrames(10);

            // By default the sign-in stand-in logs nobody in: the error path clears the wait and nothing reaches the server.
            Assert.False(GameGUI.Instance.isPleaseWaitShown);
            Assert.DoesNotContain(Boot.Server.ReceivedOf("connect_to_fb"), r => r.PlayerId == Boot.Player.Id);
            Assert.True(Field<UnityEngine.UI.Button>(settings, "_btnConnectFb").gameObject.activeSelf);

            // Logged in as an id another account holds: ERR101, and "current" in the confirm box moves the link here.
            PlayerState other;
            // A second account on the server already holds the Facebook id this player will sign
            // in with, so the first connect_to_fb is refused.
            lock (Boot.Server.Lock) (other = Boot.Server.World.NewPlayer()).FbUid = "fb-" + Boot.Player.Id;
            Facebook.Unity.FB.LogInNextAs = other.FbUid;
            try
            {
                settings.FacebookConnect();
                Assert.True(Received("connect_to_fb"), "no connect_to_fb");
                Assert.True(Runner.RunUntil(() => Field<GUI.ConfirmAccountConnection>(GameGUI.Instance, "_confirmAccountConnection") != null, 10f), "no confirm box");
                Field<GUI.ConfirmAccountConnection>(GameGUI.Instance, "_confirmAccountConnection").HandlerCurrentClicked();
                // Received matches the confirmed request, confirm = '1', among all of this
                // player's connect_to_fb packets.
                Assert.True(Received("connect_to_fb", k => World.S(k, "confirm") == "1"), "no confirmed connect_to_fb");
                Assert.True(Runner.RunUntil(() => !GameGUI.Instance.isPleaseWaitShown, 10f), "still waiting");
                // The link has moved: this player holds the id, and the other account's id is
                // cleared to null.
                Assert.Equal(new[] { "fb-" + Boot.Player.Id, null }, new[] { Boot.Player.FbUid, other.FbUid });
                Assert.Equal(Boot.Player.FbUid, Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
                Assert.False(Field<UnityEngine.UI.Button>(settings, "_btnConnectFb").gameObject.activeSelf);
            }
            finally
            {
                // Logs out in finally, so the next test starts signed out.
                Facebook.Unity.FB.LogOut();
            }
        }

        // "Cancel" in the confirm box after ERR101 ends the wait and moves no link.
        [Fact]
        public void ST3_CancelTheAccountSwitch()
        {
            Boot.Home();
            SettingsPanel settings = OpenSettings();
            PlayerState other;
            lock (Boot.Server.Lock) (other = Boot.Server.World.NewPlayer()).FbUid = "fb-" + Boot.Player.Id;
            Facebook.Unity.FB.LogInNextAs = other.FbUid;
            try
            {
                settings.FacebookConnect();
                // Sent waits until the refused reply is handled, so the confirm box is there to
                // cancel.
                Sent("connect_to_fb");
                Field<GUI.ConfirmAccountConnection>(GameGUI.Instance, "_confirmAccountConnection").HandlerCancelClicked();
                Assert.False(GameGUI.Instance.isPleaseWaitShown);
                Assert.Equal("fb-" + Boot.Player.Id, other.FbUid);
            }
            finally
            {
                Facebook.Unity.FB.LogOut();
            }
        }

        [Fact]
        public void ST4_DisconnectFacebookLinkedOnTheServer()
        {
            Boot.Home();
            PlayerState player = Boot.Player;
            // The account was linked to Facebook elsewhere; the next start learns it from init.
            lock (Boot.Server.Lock) player.FbUid = "fb" + player.Id;
            // Set by any simulation start, and reset before the disconnect so the second restart
            // is told apart from the first.
            bool restarted = false;
            Game.instance.Simulator.AfterSimulationStart += simulation => restarted = true;
            Game.instance.Restart();
            Assert.True(Runner.RunUntil(() => restarted, 30f), "no restart");

            SettingsPanel settings = OpenSettings();
            // The settings text shows the linked id after the restart.
            Assert.Contains("fb: fb" + player.Id, Field<UnityEngine.UI.Text>(settings, "_uidText").text);
            restarted = false;
            settings.FacebookDisconnect();
            Assert.Equal("fb" + player.Id, GameServer.World.S(Sent("disconnect_from_fb"), "uid"));
            Assert.True(Runner.RunUntil(() => restarted, 30f), "no restart after the disconnect");
            // The server's record has no Facebook id after the restart, and Boot.Player is still
            // the same record, so no new account was made.
            Assert.Null(player.FbUid);
            Assert.Same(player, Boot.Player);
        }

        [Fact]
        public void ST5_AccountInfo()
        {
            Boot.Home();
            string text = Field<UnityEngine.UI.Text>(OpenSettings(), "_uidText").text;

            // The text starts with the viewer id, holds the OneSignal id on its own line and ends
            // with the app version.
            Assert.StartsWith("UID: fb:" + Social.SocialManager.Instance.viewerId, text);
            Assert.Contains("\nOS: " + GlobalParams.OneSignalUserId, text);
            Assert.EndsWith("Version: " + Application.version, text);
        }

        [Fact]
        public void ST6_DeveloperModeToggle()
        {
            Boot.Home();
            OpenSettings().ToggleDeveloperMode(true);
            // Turning the mode on writes 1 to developer_mode; turning it off deletes the key
            // instead of writing 0.
            Assert.Equal(1, PlayerPrefs.GetInt("developer_mode"));
            Singleton<WindowManager>.Instance.CloseWindow();

            SettingsPanel settings = OpenSettings();
            // The reopened panel shows the toggle on, matching the stored state.
            Assert.True(Field<UnityEngine.UI.Toggle>(settings, "_developerModeToggle").isOn);
            settings.ToggleDeveloperMode(false);
            Assert.False(PlayerPrefs.HasKey("developer_mode"));
        }

        [Fact]
        public void ST7_Credits()
        {
            Boot.Home();
            SettingsPanel settings = OpenSettings();
            settings.ShowCrew();
            Crew crew = Field<Crew>(settings, "_crew");
            Assert.True(crew.isShown);

            Singleton<WindowManager>.Instance.CloseWindow();
            Assert.False(crew.isShown);
        }

        [Fact]
        public void ST8_RenameTheVillage()
        {
            Boot.Home();
            GameplayGUIHome hud = Field<GameplayGUIContainer>(GameGUI.Instance, "_gameplayGUIContainer").Home;
            string title = "Haven " + Boot.Player.Id;

            // A name the server refuses (too short): its message shows, and OK reopens the box.
            hud.OnTitleClick();
            var box = Assert.IsType<VillageRenameBox>(ActiveWindow);
            // Surrounding spaces are trimmed before sending, so only 'Ab' goes to set_title and
            // the server refuses it.
            Field<UnityEngine.UI.InputField>(box, "_inputName").text = "  Ab ";
            Field<UnityEngine.UI.Button>(box, "_buttonOk").onClick.Invoke();
            Assert.Equal("Ab", GameServer.World.S(Sent("set_title"), "title"));
            MessageBox message = Field<MessageBox>(GameGUI.Instance, "_messageBox");
            Assert.True(Runner.RunUntil(() => message.gameObject.activeSelf, 10f), "no refusal shown");
            Assert.Equal(Strings.Get("VILLAGE_TITLE_ERROR_2"), Field<UnityEngine.UI.Text>(message, "_text").text);
            message.HandlerOkClicked();
            box = Assert.IsType<VillageRenameBox>(ActiveWindow);

            // Leading and trailing spaces are trimmed, and the run of spaces inside becomes one,
            // giving 'Haven ' plus the id.
            Field<UnityEngine.UI.InputField>(box, "_inputName").text = " Haven   " + Boot.Player.Id;
            Field<UnityEngine.UI.Button>(box, "_buttonOk").onClick.Invoke();
            // Polled, because the new title is applied when the server's answer is handled.
            Assert.True(Runner.RunUntil(() => Player.instance.villageTitle == title, 10f), "not renamed");
            Assert.Equal(title, hud.villageTitle);
            Assert.Equal(title, Boot.Player.Title);
        }

        [Fact]
        public void ST9_DeveloperStartScreen()
        {
            // The same start as BootDev in SocialJobsTests, but it checks that no simulation
            // starts before a network is picked.
            Runner.Reset();
            OneSignal.SendTag("developer", "true");
            PlayerPrefs.SetInt("developer_mode", 1);
            try
            {
                System.Environment.SetEnvironmentVariable("UNITY_WWW_HOST", Boot.Server.BaseUrl);
                GlobalParams.URL_CHAT = Boot.Server.ChatUrl;
                Program.NewGame();
                Loader.DevelopmentStartScreen screen = null;
                Assert.True(Runner.RunUntil(() => GameGUI.Instance != null && (screen = Field<Loader.DevelopmentStartScreen>(GameGUI.Instance, "_startGameScreen")) != null, 20f), "no start screen");
                // Ten frames with the start screen up: the game must keep waiting for the pick.
                Runner.RunFrames(10);
                Assert.Null(Boot.Simulation);

                // The developer picks the "dev" network: the game loads with it.
                screen.OnStartWithNetwork("dev");
                Assert.True(Runner.RunUntil(() => Boot.Simulation is Assets.Scripts.Simulation.HomeSimulation, 30f), "no home");
                Assert.Equal("dev", GlobalParams.BASE_NETWORK_ID);
                // The dev network's user id is stored in PlayerPrefs under dev_uid.
                Assert.Equal(Boot.Player.Id, PlayerPrefs.GetString("dev_uid"));
            }
            finally
            {
                // Cleared even if a check fails, so later tests boot normally.
                OneSignal.Tags.Remove("developer");
                GlobalParams.DeveloperModeEnabled = false;
            }
        }
    }
}
