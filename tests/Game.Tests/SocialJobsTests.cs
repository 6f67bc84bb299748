/*
 * Plays the social features from a booted game and checks both what the client shows and what the
 * test server received. Actions that other players take on the server (Boot.Server.Act) become
 * messages that reach the client only through its periodic poll, which Poll drives by stepping
 * game time. Window prefabs get tab buttons and panes built by reflection before the window opens,
 * and the tab index clicked later follows the order of the types passed in. Developer starts go
 * through BootDev, which takes back its developer tag and flag afterwards.
 */
using System;
using System.Linq;
using Assets.Scripts.Simulation;
using Data.Messages;
using Gui.Rating;
using Gui.SendMana;
using Loader;
using Scripts.Social;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static GameTests.Play;

namespace GameTests
{
    /// <summary>
    /// Friends, mana gifts, leaderboards and the inbox, run from the game's start as the player runs them.
    /// </summary>
    [Collection("UnityRunner")]
    public class SocialJobsTests
    {
        // The window prefab's tab buttons, which the scene's prefab holds (a blank placeholder has none).
        private static void AddTabs<T>(AbstractWindow prefab, string typeField, params object[] types) where T : Component
        {
            // Builds one tab per type, each with its own Button, parents it under the prefab
            // without keeping world position, and writes its type into the field that typeField
            // names.
            var tabs = new T[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                tabs[i] = new GameObject("tab" + i).AddComponent<T>();
                tabs[i].gameObject.AddComponent<Button>();
                tabs[i].transform.SetParent(prefab.transform, false);
                Set(tabs[i], typeField, types[i]);
            }
            // The array goes into '_tabs' in the order of types, so clicking index i picks the tab
            // for types[i].
            Set(prefab, "_tabs", tabs);
        }

        private static void AddMessagesTabs()
        {
            AbstractWindow prefab = Singleton<PrefabsList>.Instance.messagesPanel;
            var types = new[] { MessagesPanel.MessagePanelTabType.Replay, MessagesPanel.MessagePanelTabType.Clan, MessagesPanel.MessagePanelTabType.Gifts };
            var panes = new[] { Field<MessagesPanelPane>(prefab, "_replayPane"), Field<MessagesPanelPane>(prefab, "_clanPane"), Field<MessagesPanelPane>(prefab, "_giftsPane") };
            // Each pane gets the type of the tab at the same index, so the pane list and the tab
            // list line up.
            for (int i = 0; i < 3; i++) panes[i].type = types[i];
            Set(prefab, "_panes", panes);
            AddTabs<MessagesPanelTab>(prefab, "_type", types.Cast<object>().ToArray());
        }

        // New messages reach the client by its periodic poll (20 s): waits for the reply to bring n messages.
        private static void Poll(int n)
        {
            // Polls already received are counted first, so the last assert proves that a fresh
            // poll went out.
            int polls = Boot.Server.ReceivedOf("get_new_messages").Count;
            // 21 s of game time passes the 20 s poll period once.
            Runner.Step(21f);
            // n is the total held across the common and clan groups, not the number of new
            // messages.
            Assert.True(Runner.RunUntil(() => MessageManager.Instance.GetMessageGroup("common").messages.Count
                + MessageManager.Instance.GetMessageGroup("clan").messages.Count == n, 10f), "no new messages");
            Assert.True(Boot.Server.ReceivedOf("get_new_messages").Count > polls);
        }

        // Starts as a developer does: the developer tag and pref show the network picker, where "dev" is picked.
        private static HomeSimulation BootDev()
        {
            Runner.Reset();
            OneSignal.SendTag("developer", "true");
            PlayerPrefs.SetInt("developer_mode", 1);
            try
            {
                // Set before NewGame, so the new game starts against the test server and its chat
                // URL.
                Environment.SetEnvironmentVariable("UNITY_WWW_HOST", Boot.Server.BaseUrl);
                GlobalParams.URL_CHAT = Boot.Server.ChatUrl;
                Program.NewGame();
                DevelopmentStartScreen screen = null;
                Assert.True(Runner.RunUntil(() => (screen = Field<DevelopmentStartScreen>(GameGUI.instance, "_startGameScreen")) != null, 20f));
                bool home = false;
                // Subscribed before the network is picked, so the first HomeSimulation start is
                // not missed.
                Game.instance.Simulator.AfterSimulationStart += simulation => home |= simulation is HomeSimulation;
                screen.OnStartWithNetwork("dev");
                Assert.True(Runner.RunUntil(() => home, 60f), "the home village did not start");
                return (HomeSimulation)Boot.Simulation;
            }
            finally
            {
                // Runs even when an assert throws, so later tests do not start with the developer
                // tag or flag.
                OneSignal.Tags.Remove("developer");
                GlobalParams.DeveloperModeEnabled = false;
            }
        }

        [Fact]
        public void F4_FriendsLoadAtStartWithTheirGameData()
        {
            // The usual start ("fb", nobody logged in to Facebook) gets no friends; a developer's "dev" start gets the test friends.
            Boot.Home();
            Assert.Empty(Singleton<Social.SocialManager>.Instance.friendsList.Friends);
            BootDev();
            string me = Boot.Player.Id;

            // The friend info request carries every test friend's id in one comma-separated
            // string.
            Assert.Equal("1,2,3,4,5,9", (string)Boot.Server.ReceivedOf("friends_get_info").Single(r => r.PlayerId == me).Packet["uids"]);
            FriendsList friends = Singleton<Social.SocialManager>.Instance.friendsList;
            Assert.Equal(6, friends.GetInAppFriends().Count);
            var one = (GameUserInfo)friends.GetByUid("1");
            // Friend 1's title comes from the server's player record, and its clan title comes
            // from its clan.
            Assert.Equal(new object[] { Boot.Server.Player("1").Title, "Old Guard" }, new object[] { one.title, one.clanTitle });
        }

        // F4: an error answer to friends_get_info (a friend's clan is gone) still ends the load, with the friends listed.
        [Fact]
        public void F4_FriendsInfoErrorStillLoadsTheGame()
        {
            // Friend 1's clan id is pointed at a clan that does not exist, under the server's
            // lock, so friends_get_info answers with an error.
            lock (Boot.Server.Lock) Boot.Server.Player("1").ClanId = "gone";
            try
            {
                BootDev();
            }
            finally { lock (Boot.Server.Lock) Boot.Server.Player("1").ClanId = "7"; }
            Assert.Equal(6, Singleton<Social.SocialManager>.Instance.friendsList.GetInAppFriends().Count);
        }

        [Fact]
        public void F1_SendManaProposalSendsFreeManaToInAppFriends()
        {
            Boot.Home();
            Assert.False(new Proposals.SendManaProposal().CanShow(), "no in-app friend: the proposal would show nothing");
            BootDev();
            string me = Boot.Player.Id;
            // Player 9's message count before the send, so the gift can be counted as exactly one
            // more.
            int gifts = Boot.Server.Player("9").Messages.Count;

            // The send-mana proposal pops up after its period at home.
            for (int i = 0; i < 15 && !(ActiveWindow is SendManaPanel); i++) Runner.Step(60f);
            // The loop above allowed up to 15 steps of 60 s; the panel must be active by now.
            var panel = Assert.IsType<SendManaPanel>(ActiveWindow);
            // The help button sends to all in-app friends at once and closes the panel.
            Field<Button>(panel, "_btnHelp").onClick.Invoke();

            Assert.Null(ActiveWindow);
            Assert.True(Runner.RunUntil(() => Boot.Server.ReceivedOf("friends_send_mana").Any(r => r.PlayerId == me), 10f), "no friends_send_mana");
            Assert.Equal("1,2,3,4,5,9", (string)Boot.Server.ReceivedOf("friends_send_mana").Last(r => r.PlayerId == me).Packet["uids"]);
            Assert.Equal(gifts + 1, Boot.Server.Player("9").Messages.Count);
            Assert.False(new Proposals.SendManaProposal().CanShow(), "offered again after the send");
        }

        [Fact]
        public void F2_TakingAManaGiftAddsOneMana()
        {
            HomeSimulation home = Boot.Home();
            string me = Boot.Player.Id;
            long mana = Game.inventory.GetItemById("mana").value;
            // Player 2 sends mana to this player on the server side; the client learns of it only
            // by polling.
            Boot.Server.Act("2", "friends_send_mana", "uids", me);
            Poll(1);
            AddMessagesTabs();

            Hud(home).HandlerClickButtonMessages();
            var panel = Assert.IsType<MessagesPanel>(ActiveWindow);
            // Tab index 2 is Gifts, from the order AddMessagesTabs passes.
            Field<Button>(Field<MessagesPanelTab[]>(panel, "_tabs")[2], "_button").onClick.Invoke();
            var gift = Field<MessagesPanelPane>(panel, "_giftsPane")._content.GetChild(0).GetComponent<MessagesPanelGiftItem>();
            Assert.Equal("2", gift.Message.uid);
            Field<Button>(gift, "_btnTake").onClick.Invoke();

            // The client adds the mana at once, before take_mana_gift reaches the server; the last
            // assert then checks that the server's count agrees.
            Assert.Equal(mana + 1, Game.inventory.GetItemById("mana").value);
            Assert.True(Runner.RunUntil(() => Boot.Server.ReceivedOf("take_mana_gift").Any(r => r.PlayerId == me), 10f), "no take_mana_gift");
            Assert.Equal(mana + 1, Boot.Player.Mana);
        }

        [Fact]
        public void F3_LeaderboardsShowPlayersAndClans()
        {
            HomeSimulation home = Boot.Home();
            // Tab 0 lists users and tab 1 lists clans.
            AddTabs<RatingPanelTab>(Singleton<PrefabsList>.Instance.ratingPanel, "type", RatingPanel.RatingPanelTabType.Users, RatingPanel.RatingPanelTabType.Clans);
            // The user pane holds at most one page of 100 rows, the page size that get_ratings
            // asks for; clans are compared with their full count.
            int players = Math.Min(100, Boot.Server.World.Players.Count), clans = Boot.Server.World.Clans.Count;

            Hud(home).HandlerClickButtonRating();
            var panel = Assert.IsType<RatingPanel>(ActiveWindow);
            Transform users = Field<RatingPanelPane>(panel, "_usersPane")._content;
            Assert.True(Runner.RunUntil(() => users.childCount == players, 10f), "no player rows");
            Field<RatingPanelTab[]>(panel, "_tabs")[1].GetComponent<Button>().onClick.Invoke();
            Transform clanRows = Field<RatingPanelPane>(panel, "_clansPane")._content;
            Assert.True(Runner.RunUntil(() => clanRows.childCount == clans, 10f), "no clan rows");
            // Switching tabs asks again for a page that is not full; its reply replaces the rows held.
            for (int t = 0; t < 2; t++)
            {
                Field<RatingPanelTab[]>(panel, "_tabs")[t].GetComponent<Button>().onClick.Invoke();
                Assert.True(Runner.RunUntil(() => !GameGUI.instance.isPleaseWaitShown, 10f));
            }
            Assert.Equal(new[] { players, clans }, new[] { users.childCount, clanRows.childCount });

            Assert.Equal("100", Boot.Server.ReceivedOf("get_ratings").Last().Packet["items_per_page"].ToString());
            // The first row carries the highest morale among the server's players.
            Assert.Equal(Boot.Server.World.Players.Values.Max(p => p.Morale).ToString(), users.GetChild(0).GetComponent<RatingUserEntry>().Score.text);
        }

        [Fact]
        public void MS1_OpeningTabsShowsMessagesAndMarksTheirGroupRead()
        {
            HomeSimulation home = Boot.Home();
            string me = Boot.Player.Id;
            // One gift lands in the common group and one clan invite in the clan group, so Poll
            // waits for two.
            Boot.Server.Act("3", "friends_send_mana", "uids", me);
            Boot.Server.Act("1", "clan_invite", "member", me);
            Poll(2);
            AddMessagesTabs();

            Hud(home).HandlerClickButtonMessages();
            var panel = Assert.IsType<MessagesPanel>(ActiveWindow);
            // Tab index 1 is the clan tab.
            Field<Button>(Field<MessagesPanelTab[]>(panel, "_tabs")[1], "_button").onClick.Invoke();

            Assert.Equal(1, Field<MessagesPanelPane>(panel, "_clanPane")._content.childCount);
            // Two mark requests are expected, and the unread counts of both groups on the server
            // must end at zero.
            Assert.True(Runner.RunUntil(() => Boot.Server.ReceivedOf("mark_message_group_readed").Count(r => r.PlayerId == me) == 2, 10f), "groups not marked");
            Assert.Equal(new[] { 0, 0 }, new[] { Boot.Player.Unread["common"], Boot.Player.Unread["clan"] });
            Assert.Equal(0, MessageManager.Instance.totalActualUnreadedMessages);
            // Shown again, the window holds each message once; the common group holds no clan message.
            panel.TryClose();
            Hud(home).HandlerClickButtonMessages();
            Assert.Equal(new[] { 1, 1 }, new[] { Field<MessagesPanelPane>(ActiveWindow, "_clanPane")._content.childCount, MessageManager.Instance.GetMessageGroup("common").messages.Count });
        }

        [Fact]
        public void MS2_NewMessageOnTheServerReachesTheHudCounterByPolling()
        {
            HomeSimulation home = Boot.Home();
            string me = Boot.Player.Id;
            // The counter's value is taken before the gift, so the check is relative to whatever
            // was unread at the start.
            var counter = Field<GUI.ButtonCounter>(Hud(home), "_messagesCounter");
            int before = counter.Value;
            AddMessagesTabs();
            // Opening and closing the window first makes it exist before the gift arrives, which
            // the last check relies on.
            Hud(home).HandlerClickButtonMessages();
            ActiveWindow.TryClose();

            Boot.Server.Act("4", "friends_send_mana", "uids", me);
            Poll(1);
            Assert.Equal(before + 1, counter.Value);
            Assert.True(counter.gameObject.activeSelf);
            Assert.IsType<ManaGiftMessage>(MessageManager.Instance.GetMessageGroup("common").messages.Last());
            // The mail window, opened before the gift came, shows it when opened again.
            Hud(home).HandlerClickButtonMessages();
            Assert.Equal(1, Field<MessagesPanelPane>(ActiveWindow, "_giftsPane")._content.childCount);
        }
    }
}
