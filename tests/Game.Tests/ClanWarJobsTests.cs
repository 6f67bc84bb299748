using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Clans;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Utils;
using Assets.Scripts.Utils.GameEvents;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Clan war jobs (jobs.md §7, C13-C15) run from the home village: challenging a clan, answering a challenge,
    /// following the war and seeing its result.
    /// </summary>
    [Collection("UnityRunner")]
    public class ClanWarJobsTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static T Field<T>(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        private static void Set(object owner, string name, object value)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(owner, value);
                    return;
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        // The clan window prefab as the scene has it (one pane per type, one tab per tab type), opened by the
        // home screen's Clans button.
        private static ClanPanel OpenClans()
        {
            ClanPanel prefab = Singleton<PrefabsList>.Instance.clanPanel;
            if (Field<ClanPanelPane[]>(prefab, "panes").Length == 0)
            {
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
                foreach (ClanPanelTab.TabTypes type in Enum.GetValues(typeof(ClanPanelTab.TabTypes)))
                {
                    ClanPanelTab tab = Child<ClanPanelTab>(prefab);
                    Set(tab, "_type", type);
                    tabs.Add(tab);
                }
                Set(prefab, "tabs", tabs.ToArray());
                foreach (object owner in panes.Cast<object>().Concat(new[] { Field<object>(panes[0], "_clanListEntryPrefab") }))
                {
                    Colours(owner);
                }
            }
            Field<GameplayGUIContainer>(GameGUI.instance, "_gameplayGUIContainer").Home.HandlerClickButtonClans();
            Runner.RunFrames(2);
            return GameGUI.instance.ClansPanel;
        }

        // The clan signs' five colour materials, as the prefab has them.
        private static void Colours(object owner)
        {
            foreach (ClanSign sign in owner.GetType().GetFields(Any).Where(f => f.FieldType == typeof(ClanSign)).Select(f => f.GetValue(owner)).OfType<ClanSign>())
            {
                Set(sign, "_materials", Enumerable.Range(0, ClanSign.NumColors).Select(i => new Material()).ToArray());
            }
        }

        private static T Child<T>(Component parent) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        private static ClanPanelPane Pane(ClanPanelPane pane, ClanPanelPane.ClanPaneType type)
        {
            Set(pane, "_type", type);
            return pane;
        }

        private static T PaneOf<T>(ClanPanel panel) where T : ClanPanelPane
        {
            return Field<ClanPanelPane[]>(panel, "panes").OfType<T>().Single();
        }

        private static void Click(object owner, string button)
        {
            Field<Button>(owner, button).onClick.Invoke();
        }

        private static string Message()
        {
            return Field<Text>(Field<MessageBox>(GameGUI.instance, "_messageBox"), "_text").text;
        }

        private static readonly Dictionary<string, int> Seen = new Dictionary<string, int>();

        // Runs frames until the server stand-in got the next packet of the method from the signed-in player and
        // the game handled every reply.
        private static GameServer.ReceivedPacket Sent(string method)
        {
            string key = Boot.Player.Id + method;
            int seen;
            Seen.TryGetValue(key, out seen);
            Func<List<GameServer.ReceivedPacket>> all = () => Boot.Server.ReceivedOf(method).Where(r => r.PlayerId == Boot.Player.Id).ToList();
            Assert.True(Runner.RunUntil(() => all().Count > seen, 30f), "no " + method);
            Runner.RunUntil(() => Field<object>(Game.network, "_activeRequest") == null && Field<List<GameNetworkPacket>>(Game.network, "_queue").Count == 0, 10f);
            Runner.RunFrames(3);
            Seen[key] = seen + 1;
            return all()[seen];
        }

        // Runs the game a minute at a time (the messages poll) until the server sent the packet.
        private static GameServer.ReceivedPacket Polled(string method)
        {
            int before = Boot.Server.ReceivedOf(method).Count(r => r.PlayerId == Boot.Player.Id);
            Assert.True(Runner.RunUntil(() =>
            {
                Runner.Step(25f);
                return Boot.Server.ReceivedOf(method).Count(r => r.PlayerId == Boot.Player.Id) > before;
            }, 30f), "no " + method);
            return Sent(method);
        }

        // The player gets the coins and creates a clan on the Create pane; a clan of a server player is its rival.
        private static Clan CreateClan(string name)
        {
            lock (Boot.Server.Lock) Boot.Player.Coins = 70000;
            Game.inventory.GetItemById("coins").value = 70000;
            ClanCreatePane create = PaneOf<ClanCreatePane>(OpenClans());
            Field<InputField>(create, "_clanName").text = name;
            Field<Toggle>(create, "_tglClanOpen").isOn = true;
            Click(create, "_btnCreate");
            Sent("clan_create");
            return Singleton<ClansManager>.Instance.CurrentClan;
        }

        private static GameServer.PlayerState NewOwner(string name)
        {
            GameServer.PlayerState p;
            lock (Boot.Server.Lock)
            {
                p = Boot.Server.World.NewPlayer();
                p.Coins = 60000;
            }
            Assert.Equal("ok", (string)Boot.Server.Act(p.Id, "clan_create", "name", name + " " + p.Id, "type", "open")["result"]);
            return p;
        }

        // The rival clan's owner challenges the player's clan (1 h preparation, 2 h war, one member each).
        private static GameServer.WarState Challenged(GameServer.PlayerState rival, Clan clan)
        {
            string war = (string)Boot.Server.Act(rival.Id, "clan_challenge", "clan", clan.id, "time_for_preparations", "1", "time_for_war", "2", "members", rival.Id)["clan_war"];
            Polled("clan_war_details");
            lock (Boot.Server.Lock) return Boot.Server.World.Wars[war];
        }

        // The mail window prefab as the scene has it, opened by the Messages button once the clan group holds a
        // message of the type; the row of that message.
        private static MessagesPanelClanEventItem MessageRow(string type)
        {
            var prefab = (MessagesPanel)Singleton<PrefabsList>.Instance.messagesPanel;
            if (Field<MessagesPanelTab[]>(prefab, "_tabs").Length == 0)
            {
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
            Field<GameplayGUIContainer>(GameGUI.instance, "_gameplayGUIContainer").Home.HandlerClickButtonMessages();
            Runner.RunFrames(2);
            var panel = (MessagesPanel)Singleton<WindowManager>.Instance.ActiveWindow;
            return Field<MessagesPanelPane>(panel, "_clanPane")._content.Cast<Transform>().Select(t => t.GetComponent<MessagesPanelClanEventItem>())
                .First(i => i != null && i.Message.type == type);
        }

        // The player's clan accepts a challenge of a rival clan (through the server; C13 shows the window way).
        private static GameServer.WarState Accepted(out GameServer.PlayerState rival)
        {
            Boot.Home();
            Clan clan = CreateClan("Keepers " + Boot.Player.Id);
            rival = NewOwner("Raiders");
            GameServer.WarState war = Challenged(rival, clan);
            Assert.Equal("ok", (string)Boot.Server.Act(Boot.Player.Id, "clan_challenge_accept", "war", war.Id, "members", Boot.Player.Id)["result"]);
            Polled("clan_war_details");
            return war;
        }

        // The rival owner makes his war attack (2 stars, 70%) and the news reaches the game.
        private static void RivalAttacks(GameServer.PlayerState rival)
        {
            Boot.Server.Act(rival.Id, "clan_war_get_rival");
            Boot.Server.Act(rival.Id, "battle_finish", "stars", "2", "percents", "70");
            Assert.True(Runner.RunUntil(() => { Runner.Step(5f); return Clans.GetCurrentClanWar().getClanAPoints() == 2; }, 30f), "no battle news");
        }

        private static ClansManager Clans
        {
            get { return Singleton<ClansManager>.Instance; }
        }

        [Fact]
        public void C13_ChallengeAClanThatDeclinesThenAcceptAChallenge()
        {
            Boot.Home();
            Clan clan = CreateClan("Warband " + Boot.Player.Id);
            GameServer.PlayerState rival = NewOwner("Rivals");
            ClanPanel panel = OpenClans();
            ClanFindPane find = PaneOf<ClanFindPane>(panel);
            Field<InputField>(find, "_searchString").text = rival.Id;
            Click(find, "_buttonFind");
            Func<ClanListEntry> row = () => Field<Cache<ClanListEntry>>(find, "_listCache").ActiveItems.SingleOrDefault(r => Field<Text>(r, "_clanName").text == "Rivals " + rival.Id);
            Assert.True(Runner.RunUntil(() => row() != null, 10f), "no rival row");
            row().GetComponent<Button>().onClick.Invoke();
            Sent("clan_details");

            Click(PaneOf<MyClanPane>(panel), "_btnChallenge");
            ChallengePane challenge = PaneOf<ChallengePane>(panel);
            Click(Field<Cache<UserListEntry>>(challenge, "_listCache").ActiveItems.Single(), "_button");
            Click(challenge, "_btnWarTimePlus");
            Click(challenge, "_btnChallenge");

            Assert.Equal(Boot.Player.Id, (string)Sent("clan_challenge").Packet["members"]);
            string war = Clans.GetCurrentClanWarId();
            Assert.True(Clans.GetCurrentClanWar().isStateChallenge());
            lock (Boot.Server.Lock) Assert.Equal(7200, Boot.Server.World.Wars[war].TimeForWar);
            Assert.Equal("ok", (string)Boot.Server.Act(rival.Id, "clan_challenge_reject", "war", war)["result"]);
            Assert.True(Runner.RunUntil(() => { Runner.Step(5f); return Clans.GetCurrentClanWar() == null; }, 30f), "the refusal did not arrive");

            GameServer.WarState incoming = Challenged(rival, clan);
            Click(MessageRow("clan_war_challenge"), "_btnOpen");
            Runner.RunFrames(3);
            Assert.True(challenge.Visible);
            Click(Field<Cache<UserListEntry>>(challenge, "_listCache").ActiveItems.Single(), "_button");
            Click(challenge, "_btnAccept");

            Assert.Equal(incoming.Id, (string)Sent("clan_challenge_accept").Packet["war"]);
            Assert.Equal(new[] { Boot.Player.Id }, incoming.MembersB);
            Assert.True(Clans.GetCurrentClanWar().isStatePreparation());
            Assert.Equal(Strings.Get("CLAN_CHALLENGE_ACCEPT_SUCCESS"), Message());
        }

        [Fact]
        public void C14_WarPaneAndStatusPanelFollowPreparationWarAndBattles()
        {
            GameServer.PlayerState rival;
            GameServer.WarState war = Accepted(out rival);
            ClanPanel panel = OpenClans();
            Sent("clan_details");
            ClanWarPane pane = PaneOf<ClanWarPane>(panel);
            Assert.True(pane.Visible);
            Assert.Equal("Raiders " + rival.Id, Field<Text>(pane, "_clan1name").text);
            Assert.True(Field<Text>(pane, "_prepare").gameObject.activeSelf);
            Assert.StartsWith("00:5", Field<Text>(pane, "_timeleft").text);

            lock (Boot.Server.Lock) war.TimeStart -= 3600;
            Polled("clan_war_details");
            RivalAttacks(rival);
            Singleton<WindowManager>.Instance.CloseWindow();
            OpenClans();
            Assert.Equal("2:0", Field<Text>(pane, "_count").text);
            Assert.Contains(Field<Cache<BattlesListEntry>>(pane, "_listCache").ActiveItems, b => Field<Text>(b, "_percents").text == "70%");

            Singleton<WindowManager>.Instance.CloseWindow();
            GUIEventAggregator.ClickAttackClanButton.Push(GameEventArgs.Empty);
            ClanWarStatusPanel status = Field<ClanWarStatusPanel>(GameGUI.instance, "_clanWarStatusPanel");
            Assert.True(status.gameObject.activeSelf);
            Assert.EndsWith(" 0/1", Field<Text>(status, "_textAttacks").text);
            Assert.True(Field<Button>(status, "_buttonAttack").interactable);
        }

        [Fact]
        public void C15_TheWarResultOpensFromTheFinishMessage()
        {
            GameServer.PlayerState rival;
            GameServer.WarState war = Accepted(out rival);
            lock (Boot.Server.Lock) war.TimeStart -= 3600;
            Polled("clan_war_details");
            RivalAttacks(rival);
            lock (Boot.Server.Lock) war.TimeStart -= 7200;
            Assert.True(Runner.RunUntil(() => { Runner.Step(5f); return Clans.GetCurrentClanWar() == null; }, 30f), "the war did not end");

            Colours(Singleton<PrefabsList>.Instance.ClanWarResult);
            Click(MessageRow("clan_war_finish"), "_btnOpen");

            Assert.Equal(war.Id, (string)Sent("clan_war_details").Packet["war"]);
            var result = (ClanWarResultPanel)Singleton<WindowManager>.Instance.ActiveWindow;
            Assert.Equal("2:0", Field<Text>(result, "_count").text);
            Assert.True(Field<GameObject>(result, "_ribbonLose").activeSelf);
            Assert.Equal("70%", Field<Text>(result, "_averageDamage1").text);
        }
    }
}
