/*
 * Drives the clan jobs through the clan and mail windows from a freshly booted home village by
 * clicking their buttons and filling their input fields. It then checks the request the client
 * sent, read through Sent, along with the message box text, ClansManager's current clan, and the
 * server's world. OpenClans and OpenMessages first fill the prefab's empty pane and tab arrays,
 * once per prefab, before the home screen button opens the window. NewOwner and NewMember create
 * server players that act directly through Boot.Server.Act, setting up clans the player then meets
 * in the GUI. Names carry the player's id so clans made by different tests on the one server do
 * not clash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Simulation;
using Clans;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Utils;
using Xunit;
using static GameTests.Play;

namespace GameTests
{
    /// <summary>
    /// Clan jobs run from the home village as the player runs them: the clan window, finding,
    /// viewing, joining, creating, editing, leaving, managing members, visiting, the chat and clan wars.
    /// </summary>
    [Collection("UnityRunner")]
    public class ClanJobsTests
    {
        /// <summary>
        /// Flags for reading every instance field, public or not, when Colours looks for clan
        /// signs.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The clan window prefab as the scene has it: one pane per type and one tab per tab type (the stand-in's
        // blank prefab leaves those arrays empty). Then the home screen's Clans button opens it.
        internal static ClanPanel OpenClans()
        {
            ClanPanel prefab = Singleton<PrefabsList>.Instance.clanPanel;
            // Wiring happens only while the panes array is empty, so a second call does not add
            // duplicate panes or tabs under the prefab.
            if (Field<ClanPanelPane[]>(prefab, "panes").Length == 0)
            {
                // The Find and Chat panes are new children of the prefab, while the others are
                // taken from the prefab's named fields; each gets its pane type set. The Find pane
                // must stay at index 0, because its list entry prefab is coloured below.
                var panes = new List<ClanPanelPane>
                {
                    Pane(Child<ClanFindPane>(prefab), ClanPanelPane.ClanPaneType.Find),
                    Pane(Field<ClanPanelPane>(prefab, "_clanCreatePane"), ClanPanelPane.ClanPaneType.Create),
                    Pane(Field<ClanPanelPane>(prefab, "_myClanPane"), ClanPanelPane.ClanPaneType.MyClan),
                    Pane(Field<ClanPanelPane>(prefab, "_clanChoosePane"), ClanPanelPane.ClanPaneType.ChooseSign),
                    Pane(Field<ClanPanelPane>(prefab, "_clanWarPane"), ClanPanelPane.ClanPaneType.War),
                    Pane(Field<ClanPanelPane>(prefab, "_challengePane"), ClanPanelPane.ClanPaneType.Challenge),
                    Pane(Child<ClanChatPane>(prefab), ClanPanelPane.ClanPaneType.Chat)
                };
                Set(prefab, "panes", panes.ToArray());
                var tabs = new List<ClanPanelTab>();
                // One new tab child per TabTypes value, in the enum's order; TabOf later finds
                // each by its type, so there is exactly one per value.
                foreach (ClanPanelTab.TabTypes type in Enum.GetValues(typeof(ClanPanelTab.TabTypes)))
                {
                    ClanPanelTab tab = Child<ClanPanelTab>(prefab);
                    Set(tab, "_type", type);
                    tabs.Add(tab);
                }
                Set(prefab, "tabs", tabs.ToArray());
                // Every pane, plus the Find pane's list entry prefab, gets materials on each of
                // its clan signs.
                foreach (object owner in panes.Cast<object>().Concat(new[] { Field<object>(panes[0], "_clanListEntryPrefab") }))
                {
                    Colours(owner);
                }
            }
            HomeGui.HandlerClickButtonClans();
            Runner.RunFrames(2);
            return GameGUI.instance.ClansPanel;
        }

        // The clan signs' five colour materials, as the prefab has them.
        internal static void Colours(object owner)
        {
            // Reflection finds every field typed ClanSign on the object, public or not; OfType
            // drops fields still holding null.
            foreach (ClanSign sign in owner.GetType().GetFields(Any).Where(f => f.FieldType == typeof(ClanSign)).Select(f => f.GetValue(owner)).OfType<ClanSign>())
            {
                // One new material per colour, ClanSign.NumColors in all, replaces the sign's
                // material array.
                Set(sign, "_materials", Enumerable.Range(0, ClanSign.NumColors).Select(i => new Material()).ToArray());
            }
        }

        internal static T Child<T>(Component parent) where T : Component
        {
            // The new object is named after the component type and parented without keeping world
            // position, so it takes the parent's space.
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        private static ClanPanelPane Pane(ClanPanelPane pane, ClanPanelPane.ClanPaneType type)
        {
            Set(pane, "_type", type);
            return pane;
        }

        internal static T PaneOf<T>(ClanPanel panel) where T : ClanPanelPane
        {
            // Single throws unless the panel holds exactly one pane of type T, so PaneOf also
            // checks that OpenClans wired each pane once.
            return Field<ClanPanelPane[]>(panel, "panes").OfType<T>().Single();
        }

        private static ClanPanelTab TabOf(ClanPanel panel, ClanPanelTab.TabTypes type)
        {
            // As with PaneOf, Single throws unless exactly one tab has the type.
            return Field<ClanPanelTab[]>(panel, "tabs").Single(t => t.TabType == type);
        }

        internal static string Message()
        {
            // Reads the text the shared message box shows now, so a test must call this after the
            // reply that sets it.
            return Field<Text>(Field<MessageBox>(GameGUI.instance, "_messageBox"), "_text").text;
        }

        // Searches the clan by name on the Find pane and clicks its row: the My Clan pane shows its details.
        private static MyClanPane ShowClan(ClanPanel panel, string name)
        {
            ClanFindPane find = PaneOf<ClanFindPane>(panel);
            Field<InputField>(find, "_searchString").text = name;
            Field<Button>(find, "_buttonFind").onClick.Invoke();
            // The row is looked up anew on each poll, because the list cache refills only when the
            // search reply arrives. SingleOrDefault throws if two rows carry the same name.
            Func<ClanListEntry> row = () => Field<Cache<ClanListEntry>>(find, "_listCache").ActiveItems.SingleOrDefault(r => Field<Text>(r, "_clanName").text == name);
            Assert.True(Runner.RunUntil(() => row() != null, 10f), "no row of " + name);
            // Clicking the row sends clan_details, and the details fill the My Clan pane that is
            // returned.
            row().GetComponent<Button>().onClick.Invoke();
            Sent("clan_details");
            return PaneOf<MyClanPane>(panel);
        }

        // The player gets the coins and creates a clan on the Create pane.
        internal static Clan CreateClan(string name)
        {
            // The server's coins and the client's inventory are both set to 70000 so they agree.
            // The server side is written under its lock. C5 expects 10000 to remain, so creating a
            // clan costs 70000 − 60000 = 60000.
            lock (Boot.Server.Lock) Boot.Player.Coins = 70000;
            Game.inventory.GetItemById("coins").value = 70000;
            ClanCreatePane create = PaneOf<ClanCreatePane>(OpenClans());
            Field<InputField>(create, "_clanName").text = name;
            Field<Toggle>(create, "_tglClanOpen").isOn = true;
            // Creates an open clan. The current clan is read after clan_create has been handled.
            Click(create, "_btnCreate");
            Sent("clan_create");
            return Clans.CurrentClan;
        }

        // A clanless player of the server joins the clan.
        private static GameServer.PlayerState NewMember(string clanId)
        {
            GameServer.PlayerState p;
            // The new player has no clan, so clan_join on an open clan must answer "ok".
            lock (Boot.Server.Lock) p = Boot.Server.World.NewPlayer();
            Assert.Equal("ok", (string)Boot.Server.Act(p.Id, "clan_join", "clan", clanId)["result"]);
            return p;
        }

        // The player joins Old Guard from its details on the Find pane.
        private static MyClanPane JoinOldGuard(ClanPanel panel)
        {
            // ShowClan opens Old Guard's details, and its Join button joins the open clan.
            Click(ShowClan(panel, "Old Guard"), "_btnJoin");
            Sent("clan_join");
            return PaneOf<MyClanPane>(panel);
        }

        // The mail window prefab as the scene has it (a tab per pane), opened by the home screen's Messages button
        // once the clan group holds a message of the type.
        internal static MessagesPanel OpenMessages(string type)
        {
            // Waits up to 30 seconds until the "clan" message group holds a message of the type,
            // so the window opens with its row already there.
            Assert.True(Runner.RunUntil(() => Singleton<MessageManager>.Instance.GetMessageGroup("clan").messages.Any(m => m.type == type), 30f), "no " + type);
            var prefab = (MessagesPanel)Singleton<PrefabsList>.Instance.messagesPanel;
            if (Field<MessagesPanelTab[]>(prefab, "_tabs").Length == 0)
            {
                // The replay, clan and gifts panes are taken in that order. The i-th pane and its
                // new tab both get enum value i, so this order sets which pane serves which tab
                // type.
                var panes = new[] { "_replayPane", "_clanPane", "_giftsPane" }.Select(n => Field<MessagesPanelPane>(prefab, n)).ToArray();
                var tabs = new List<MessagesPanelTab>();
                for (int i = 0; i < panes.Length; i++)
                {
                    panes[i].type = (MessagesPanel.MessagePanelTabType)i;
                    tabs.Add(Child<MessagesPanelTab>(prefab));
                    Set(tabs[i], "_type", panes[i].type);
                }
                Set(prefab, "_panes", panes);
                Set(prefab, "_tabs", tabs.ToArray());
            }
            // The Messages button opens the mail window; two frames let it build its rows before
            // it is returned.
            HomeGui.HandlerClickButtonMessages();
            Runner.RunFrames(2);
            return (MessagesPanel)Singleton<WindowManager>.Instance.ActiveWindow;
        }

        internal static IEnumerable<T> Rows<T>(MessagesPanel panel) where T : Component
        {
            // Each child of the clan pane's content yields its T component, or null for a row of
            // another kind.
            return Field<MessagesPanelPane>(panel, "_clanPane")._content.Cast<Transform>().Select(t => t.GetComponent<T>());
        }

        // A player of the server who owns a clan of its own (named with his id after the name if asked).
        internal static GameServer.PlayerState NewOwner(string name, bool withId = false)
        {
            GameServer.PlayerState p;
            lock (Boot.Server.Lock)
            {
                p = Boot.Server.World.NewPlayer();
                // Made under the server's lock; 60000 coins is the amount C5 shows a clan costs.
                p.Coins = 60000;
            }
            // With withId, a space and the owner's id follow the name, so repeated runs on the one
            // server give distinct names; creation must answer "ok".
            Assert.Equal("ok", (string)Boot.Server.Act(p.Id, "clan_create", "name", withId ? name + " " + p.Id : name, "type", "open")["result"]);
            return p;
        }

        private static ClansManager Clans
        {
            get { return Singleton<ClansManager>.Instance; }
        }

        [Fact]
        public void C1_ClansButtonOpensTheWindowWithFindAndCreateForAPlayerWithoutClan()
        {
            // A freshly booted player has no clan, so Find is the selected tab, My Clan is hidden
            // and Create is offered.
            Boot.Home();

            ClanPanel panel = OpenClans();

            Assert.NotNull(panel);
            Assert.True(PaneOf<ClanFindPane>(panel).Visible);
            Assert.True(TabOf(panel, ClanPanelTab.TabTypes.Find).selected);
            Assert.False(TabOf(panel, ClanPanelTab.TabTypes.MyClan).gameObject.activeSelf);
            Assert.True(TabOf(panel, ClanPanelTab.TabTypes.Create).gameObject.activeSelf);
        }

        [Fact]
        public void C2_FindPaneListsRecommendedClansAndSearchesByName()
        {
            Boot.Home();
            ClanFindPane find = PaneOf<ClanFindPane>(OpenClans());
            // Opening the window searches at once with an empty name, which lists the recommended
            // clans.
            Assert.Equal("", (string)Sent("clan_search")["name"]);
            var rows = Field<Cache<ClanListEntry>>(find, "_listCache");
            Assert.Contains(rows.ActiveItems, r => Field<Text>(r, "_clanName").text == "Old Guard");
            // Night Wolves is not among the recommended clans but is found by name below, showing
            // the search goes beyond that list.
            Assert.DoesNotContain(rows.ActiveItems, r => Field<Text>(r, "_clanName").text == "Night Wolves");

            Field<InputField>(find, "_searchString").text = "wolves";
            Field<Button>(find, "_buttonFind").onClick.Invoke();

            Assert.Equal("wolves", (string)Sent("clan_search")["name"]);
            // The search for "wolves" leaves exactly one row, and its member count reads "2/20".
            Assert.Equal(new[] { "Night Wolves" }, rows.ActiveItems.Select(r => Field<Text>(r, "_clanName").text));
            Assert.Equal("2/20", Field<Text>(rows.ActiveItems[0], "_membersCnt").text);
        }

        [Fact]
        public void C3_ClickingAClanRowShowsItsDetailsAndMembers()
        {
            Boot.Home();
            ClanPanel panel = OpenClans();
            ClanFindPane find = PaneOf<ClanFindPane>(panel);
            Sent("clan_search");
            ClanListEntry row = Field<Cache<ClanListEntry>>(find, "_listCache").ActiveItems.First(r => Field<Text>(r, "_clanName").text == "Old Guard");

            row.GetComponent<Button>().onClick.Invoke();

            // Clicking the row asks for details of clan "7", the id Old Guard has on the server.
            Assert.Equal("7", (string)Sent("clan_details")["clan"]);
            MyClanPane pane = PaneOf<MyClanPane>(panel);
            Assert.True(pane.Visible);
            Assert.Equal("Old Guard", Field<Text>(pane, "_clanName").text);
            List<UserListEntry> members = Field<Cache<UserListEntry>>(pane, "_listCache").ActiveItems;
            // The first three members, in list order, carry the titles Stonehold, Riverside and
            // Oakshade.
            Assert.Equal(new[] { "Stonehold", "Riverside", "Oakshade" }, members.Take(3).Select(m => m.ClanMember.title));
            // A clanless player viewing another clan gets the Join button.
            Assert.True(Field<Button>(pane, "_btnJoin").gameObject.activeSelf);
        }

        [Fact]
        public void C4_JoinSendsARequestToAClosedClanAndJoinsAnOpenOne()
        {
            Boot.Home();
            ClanPanel panel = OpenClans();

            // Night Wolves is closed, so Join sends a join request instead of joining, and the
            // player stays clanless.
            Click(ShowClan(panel, "Night Wolves"), "_btnJoin");
            Assert.Equal("8", (string)Sent("clan_join_request")["clan"]);
            Assert.Equal(Strings.Get("CLAN_CLOSED_JOIN_REQUEST"), Message());
            Assert.Null(Clans.CurrentClan);

            // Old Guard is open, so Join makes it the current clan on client and server alike.
            Click(ShowClan(panel, "Old Guard"), "_btnJoin");
            Assert.Equal("7", (string)Sent("clan_join")["clan"]);
            Assert.Equal("7", Clans.CurrentClan.id);
            Assert.Equal("7", Boot.Player.ClanId);
            // Once the player is in a clan, the My Clan and Chat tabs appear and Create is hidden.
            Assert.True(TabOf(panel, ClanPanelTab.TabTypes.MyClan).gameObject.activeSelf);
            Assert.True(TabOf(panel, ClanPanelTab.TabTypes.Chat).gameObject.activeSelf);
            Assert.False(TabOf(panel, ClanPanelTab.TabTypes.Create).gameObject.activeSelf);
        }

        [Fact]
        public void C5_CreatePaneWithAChosenSignCreatesTheClanAndTakesTheCoins()
        {
            Boot.Home();
            lock (Boot.Server.Lock) Boot.Player.Coins = 70000;
            Game.inventory.GetItemById("coins").value = 70000;
            ClanPanel panel = OpenClans();
            // The Create tab's own button switches to the Create pane.
            Field<Button>(TabOf(panel, ClanPanelTab.TabTypes.Create), "_button").onClick.Invoke();
            ClanCreatePane create = PaneOf<ClanCreatePane>(panel);
            Assert.True(create.Visible);
            // The sign picker is opened, its back and front choices and colour are clicked, and
            // its Create button returns to the Create pane.
            Click(create, "_btnSelectClanSign");
            ClanChooseSignPane sign = PaneOf<ClanChooseSignPane>(panel);
            Assert.True(sign.Visible);
            Click(sign, "_btnBackPlus");
            Click(sign, "_btnFrontPlus");
            Click(sign, "_btnWhite");
            Click(sign, "_btnCreate");
            Assert.True(create.Visible);
            string name = "Clan " + Boot.Player.Id;
            Field<InputField>(create, "_clanName").text = name;
            Field<InputField>(create, "_clanDescription").text = "We build";

            Click(create, "_btnCreate");

            // The icon sent is the one built from those sign clicks.
            Assert.Equal("02020505", (string)Sent("clan_create")["icon"]);
            Assert.Equal(Boot.Player.ClanId, Clans.CurrentClan.id);
            Assert.Equal(name, Boot.Server.World.Clans[Boot.Player.ClanId].Name);
            // The price is taken from the 70000 set above, leaving 10000.
            Assert.Equal(10000, Game.inventory.GetItemById("coins").value);
            Assert.Equal(Strings.Get("CLAN_CREATE_SUCCESS"), Message());
        }

        [Fact]
        public void C5_AnEmptyClanNameIsRefusedAndNothingIsTaken()
        {
            Boot.Home();
            lock (Boot.Server.Lock) Boot.Player.Coins = 70000;
            Game.inventory.GetItemById("coins").value = 70000;
            ClanCreatePane create = PaneOf<ClanCreatePane>(OpenClans());

            Field<InputField>(create, "_clanName").text = "  ";
            Click(create, "_btnCreate");

            // The blank name is still sent. The server answers CLAN_bad_name, and no clan is set
            // and no coins are taken.
            Assert.Equal("  ", (string)Sent("clan_create")["name"]);
            Assert.Equal("CLAN_bad_name", Message());
            Assert.Null(Clans.CurrentClan);
            Assert.Equal(70000, Game.inventory.GetItemById("coins").value);
        }

        [Fact]
        public void C6_ChangeButtonEditsTheOwnClan()
        {
            Boot.Home();
            Clan clan = CreateClan("Edit " + Boot.Player.Id);
            ClanPanel panel = OpenClans();
            MyClanPane mine = PaneOf<MyClanPane>(panel);
            // The clan's creator sees the pane in owner mode, which offers Change and Disband.
            Assert.Equal(MyClanPane.ClanPaneConfigMode.MyClanOwner, mine.Mode);

            // Change opens the Create pane filled with the clan's current values.
            Click(mine, "_btnChange");
            ClanCreatePane create = PaneOf<ClanCreatePane>(panel);
            Assert.Equal(clan.name, Field<InputField>(create, "_clanName").text);
            Field<InputField>(create, "_clanDescription").text = "Closed now";
            Field<Toggle>(create, "_tglClanOpen").isOn = false;
            // The edit goes out as clan_update. Closing the clan changes its type to "closed" in
            // both the client's Clan and the server's world.
            Click(create, "_btnChange");

            Assert.Equal("closed", (string)Sent("clan_update")["type"]);
            Assert.True(clan.closed);
            Assert.Equal("Closed now", clan.description);
            Assert.Equal("closed", Boot.Server.World.Clans[clan.id].Type);
        }

        [Fact]
        public void C7_LeaveAndDisbandButtons()
        {
            Boot.Home();
            ClanPanel panel = OpenClans();
            MyClanPane mine = JoinOldGuard(panel);
            // A player who joined sees the member mode, which offers Leave.
            Assert.Equal(MyClanPane.ClanPaneConfigMode.MyClanMember, mine.Mode);

            // Leaving clears the clan on both sides, goes back to the Find pane and hides Chat.
            Click(mine, "_btnLeave");
            Sent("clan_leave");
            Assert.Null(Clans.CurrentClan);
            Assert.Null(Boot.Player.ClanId);
            Assert.True(PaneOf<ClanFindPane>(panel).Visible);
            Assert.False(TabOf(panel, ClanPanelTab.TabTypes.Chat).gameObject.activeSelf);

            string id = CreateClan("Short " + Boot.Player.Id).id;
            mine = PaneOf<MyClanPane>(OpenClans());
            // Disband asks for confirmation first; only after the message box's OK is clan_disband
            // sent and the clan removed from the server.
            Click(mine, "_btnDisband");
            Field<MessageBox>(GameGUI.instance, "_messageBox").HandlerOkClicked();
            Sent("clan_disband");
            Assert.Null(Clans.CurrentClan);
            Assert.False(Boot.Server.World.Clans.ContainsKey(id));
        }

        [Fact]
        public void C8_OwnerPromotesThenKicksAMemberFromTheMemberMenu()
        {
            Boot.Home();
            Clan clan = CreateClan("Boss " + Boot.Player.Id);
            GameServer.PlayerState member = NewMember(clan.id);
            // The owner opens his own clan by name to reach the member list.
            MyClanPane mine = ShowClan(OpenClans(), clan.name);
            // The row and the popup menu are looked up anew each time, because reopening the clan
            // refills the list.
            Func<UserListEntry> row = () => Field<Cache<UserListEntry>>(mine, "_listCache").ActiveItems.Single(r => r.ClanMember.id == member.Id);
            Func<UserPopupMenu> menu = () => Field<UserPopupMenu>(GameGUI.instance, "_userPopupMenu");

            Click(row(), "_button");
            // The role button promotes the member to coleader on the server and in the client's
            // copy of the clan.
            Click(menu(), "_btnRole");
            Assert.Equal("coleader", (string)Sent("clan_member_set_role")["role"]);
            Assert.Equal("coleader", member.ClanRole);
            Assert.Equal(ClanRole.Coleader, clan.getClanMemberWithId(member.Id).role);

            // The clan is shown again so the member list reflects the new role before the kick.
            mine = ShowClan(GameGUI.instance.ClansPanel, clan.name);
            Click(row(), "_button");
            Click(menu(), "_btnKick");
            Assert.Equal(member.Id, (string)Sent("clan_kick")["member"]);
            Assert.Null(member.ClanId);
            Assert.Null(clan.getClanMemberWithId(member.Id));
            // Exactly one kick request comes from the player.
            Assert.Single(Boot.Server.ReceivedOf("clan_kick"), r => r.PlayerId == Boot.Player.Id);
        }

        [Fact]
        public void C9_VisitAMembersVillageAndComeHome()
        {
            Boot.Home();
            MyClanPane mine = JoinOldGuard(OpenClans());
            // Member "1" of Old Guard is the one whose village the test visits.
            UserListEntry row = Field<Cache<UserListEntry>>(mine, "_listCache").ActiveItems.Single(r => r.ClanMember.id == "1");

            Click(row, "_button");
            Click(Field<UserPopupMenu>(GameGUI.instance, "_userPopupMenu"), "_btnVillage");

            // The Village button asks for that member's profile, and a visit simulation loads.
            Assert.Equal("1", (string)Sent("get_friend_profile")["member"]);
            Assert.True(Runner.RunUntil(() => Boot.Simulation is VisitSimulation, 10f), "no visit");
            var gui = Field<GameplayGUIContainer>(GameGUI.instance, "_gameplayGUIContainer");
            // The visit's title is the member's village name, Stonehold.
            Assert.Equal("Stonehold", Field<GameplayGUIVisit>(gui, "_guiVisit").villageTitle);
            // The Go Home button returns to the home simulation.
            Click(Field<GameplayGUIVisit>(gui, "_guiVisit"), "_buttonGoHome");
            Assert.True(Runner.RunUntil(() => Boot.Simulation is HomeSimulation, 10f), "not home again");
        }

        [Fact]
        public void C10_ChatTabSendsALineThatComesBackFromTheClanChat()
        {
            Boot.Home();
            // After joining, the window is opened again so the Chat tab shows for a clan member.
            JoinOldGuard(OpenClans());
            ClanPanel panel = OpenClans();
            Assert.True(TabOf(panel, ClanPanelTab.TabTypes.Chat).gameObject.activeSelf);

            Field<Button>(TabOf(panel, ClanPanelTab.TabTypes.Chat), "_button").onClick.Invoke();
            ClanChatPane chat = PaneOf<ClanChatPane>(panel);
            Assert.True(chat.Visible);
            // The clan's history comes a moment after connecting; the player types once the chat is there.
            Runner.RunUntil(() => false, 1f);
            string text = "Hello from " + Boot.Player.Id;
            Field<InputField>(chat, "inputFieldMessage").text = text;
            Click(chat, "sendMessage");

            var lines = Field<RectTransform>(chat, "messagesContainer");
            Func<ClanChatMessage> mine = () => lines.Cast<Transform>().Select(t => t.GetComponent<ClanChatMessage>()).FirstOrDefault(m => Field<Text>(m, "messageBody").text == text);
            Assert.True(Runner.RunUntil(() => mine() != null, 20f), "the line did not come back");
            // The line comes back through the clan chat with "Village:" as the sender name.
            Assert.Equal("Village:", Field<Text>(mine(), "userName").text);
            // The server's chat for clan "7" stores the line with this player's id.
            lock (Boot.Server.Lock) Assert.Contains(Boot.Server.World.Clans["7"].Chat, l => (string)l["text"] == text && (string)l["userId"] == Boot.Player.Id);
        }

        [Fact]
        public void C11_AnInvitationFromTheMessagesJoinsTheClan()
        {
            Boot.Home();
            GameServer.PlayerState owner = NewOwner("Inviters " + Boot.Player.Id);
            // The owner invites the player straight through the server; the invitation reaches the
            // client as a "clan_invite" message.
            Assert.Equal("ok", (string)Boot.Server.Act(owner.Id, "clan_invite", "member", Boot.Player.Id)["result"]);

            MessagesPanel messages = OpenMessages("clan_invite");
            MessagesPanelClanEventItem item = Rows<MessagesPanelClanEventItem>(messages).Single();
            // Opening the invitation sends clan_join for the owner's clan, and the player becomes
            // a member.
            Click(item, "_btnOpen");

            Assert.Equal(owner.ClanId, (string)Sent("clan_join")["clan"]);
            Assert.Equal(owner.ClanId, Boot.Player.ClanId);
            Assert.Equal(owner.ClanId, Clans.CurrentClan.id);
            Assert.Equal(Strings.Get("CLAN_JOIN_SUCCESS"), Message());
        }

        [Fact]
        public void C12_OwnerInvitesAPlayerWhoAskedToJoin()
        {
            Boot.Home();
            Clan clan = CreateClan("Hosts " + Boot.Player.Id);
            GameServer.PlayerState asker;
            lock (Boot.Server.Lock) asker = Boot.Server.World.NewPlayer();
            // The asker's request reaches the owner as a "clan_join_request" message in the clan
            // group.
            Assert.Equal("ok", (string)Boot.Server.Act(asker.Id, "clan_join_request", "clan", clan.id)["result"]);

            MessagesPanel messages = OpenMessages("clan_join_request");
            MessagesPanelClanMembershipItem item = Rows<MessagesPanelClanMembershipItem>(messages).Single();
            // The row's Invite button sends clan_invite for the asker, and the server lists the
            // asker among the clan's invited players.
            Click(item, "_btnInvite");

            Assert.Equal(asker.Id, (string)Sent("clan_invite")["member"]);
            Assert.Equal(Strings.Get("FRIENDS_ACTION_INVITE_SENT"), Message());
            lock (Boot.Server.Lock) Assert.Contains(asker.Id, Boot.Server.World.Clans[clan.id].Invited);
        }
    }
}
