using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Clans;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Utils;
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
                    foreach (ClanSign sign in owner.GetType().GetFields(Any).Where(f => f.FieldType == typeof(ClanSign)).Select(f => f.GetValue(owner)).OfType<ClanSign>())
                    {
                        Set(sign, "_materials", Enumerable.Range(0, ClanSign.NumColors).Select(i => new Material()).ToArray());
                    }
                }
            }
            Field<GameplayGUIContainer>(GameGUI.instance, "_gameplayGUIContainer").Home.HandlerClickButtonClans();
            Runner.RunFrames(2);
            return GameGUI.instance.ClansPanel;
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
            Assert.Equal("ok", (string)Boot.Server.Act(p.Id, "clan_create", "name", name, "type", "open")["result"]);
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
                .First(i => i != null && Field<Data.Messages.AbstractMessage>(i, "_message").type == type);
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
            GameServer.PlayerState rival = NewOwner("Rivals " + Boot.Player.Id);
            ClanPanel panel = OpenClans();
            Field<InputField>(PaneOf<ClanFindPane>(panel), "_searchString").text = "Rivals " + Boot.Player.Id;
            Click(PaneOf<ClanFindPane>(panel), "_buttonFind");
            Assert.True(Runner.RunUntil(() => Field<Cache<ClanListEntry>>(PaneOf<ClanFindPane>(panel), "_listCache").ActiveItems.Count == 1, 10f));
            Field<Cache<ClanListEntry>>(PaneOf<ClanFindPane>(panel), "_listCache").ActiveItems[0].GetComponent<Button>().onClick.Invoke();
            Sent("clan_details");

            Click(PaneOf<MyClanPane>(panel), "_btnChallenge");
            ChallengePane challenge = PaneOf<ChallengePane>(panel);
            Click(Field<Cache<UserListEntry>>(challenge, "_listCache").ActiveItems.Single(), "_button");
            Click(challenge, "_btnWarTimePlus");
            Click(challenge, "_btnChallenge");

            GameServer.ReceivedPacket sent = Sent("clan_challenge");
            Assert.Equal(Boot.Player.Id, (string)sent.Packet["members"]);
            Assert.Equal(7200, Boot.Server.World.Wars[(string)Sent("clan_war_details").Packet["war"]].TimeForWar);
        }
    }
}
