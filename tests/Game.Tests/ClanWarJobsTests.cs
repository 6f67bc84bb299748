using System;
using System.Collections.Generic;
using System.Linq;
using Clans;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Utils;
using Assets.Scripts.Simulation;
using Assets.Scripts.Utils.GameEvents;
using Xunit;
using static GameTests.Play;
using static GameTests.ClanJobsTests;

namespace GameTests
{
    /// <summary>
    /// Clan war jobs (C13-C15) run from the home village: challenging a clan, answering a challenge,
    /// following the war and seeing its result.
    /// </summary>
    [Collection("UnityRunner")]
    public class ClanWarJobsTests
    {
        // Runs the game a minute at a time (the messages poll) until the server sent the packet.
        private static LitJson.JsonData Polled(string method)
        {
            int before = Boot.Server.ReceivedOf(method).Count(r => r.PlayerId == Boot.Player.Id);
            // Each check first steps 25 s of game time, giving the poll a chance to fire, within
            // the RunUntil limit of 30.
            Assert.True(Runner.RunUntil(() =>
            {
                Runner.Step(25f);
                return Boot.Server.ReceivedOf(method).Count(r => r.PlayerId == Boot.Player.Id) > before;
            }, 30f), "no " + method);
            // Sent returns the next packet of the method it has not yet returned, after the game's
            // network queue has drained, so callers see the reply already handled.
            return Sent(method);
        }

        // The rival clan's owner challenges the player's clan (1 h preparation, 2 h war, one member each).
        private static GameServer.WarState Challenged(GameServer.PlayerState rival, Clan clan)
        {
            // Act takes name and value pairs and returns the server's JSON reply; its "clan_war"
            // entry is the new war's id.
            string war = (string)Boot.Server.Act(rival.Id, "clan_challenge", "clan", clan.id, "time_for_preparations", "1", "time_for_war", "2", "members", rival.Id)["clan_war"];
            // The challenged player's game only learns of the war when its poll fetches
            // clan_war_details.
            Polled("clan_war_details");
            lock (Boot.Server.Lock) return Boot.Server.World.Wars[war];
        }

        // The mail window opened once the clan group holds a message of the type; the row of that message.
        private static MessagesPanelClanEventItem MessageRow(string type)
        {
            // First throws when no non-null row carries a message of the type, which fails the
            // test.
            return Rows<MessagesPanelClanEventItem>(OpenMessages(type)).First(i => i != null && i.Message.type == type);
        }

        // The player's clan accepts a challenge of a rival clan (through the server; C13 shows the window way).
        private static GameServer.WarState Accepted(out GameServer.PlayerState rival)
        {
            Boot.Home();
            // The player founded the clan on another device; a reload brings it, and the clan window stays unopened (C15).
            lock (Boot.Server.Lock) Boot.Player.Coins = 60000;
            // The clan is created on the server as the player, so the running game does not know
            // of it until the restart.
            Boot.Server.Act(Boot.Player.Id, "clan_create", "name", "Keepers " + Boot.Player.Id, "type", "open");
            bool home = false;
            // The handler is added before Restart so the first home start is not missed; |= keeps
            // the flag true once it is set.
            Game.instance.Simulator.AfterSimulationStart += s => home |= s is HomeSimulation;
            Game.instance.Restart();
            Assert.True(Runner.RunUntil(() => home, 60f), "no home after the reload");
            // After the reload the current clan is the one created on the server.
            Clan clan = Clans.CurrentClan;
            rival = NewOwner("Raiders", true);
            GameServer.WarState war = Challenged(rival, clan);
            // The player accepts on the server as the war's only member; the reply's result must
            // be "ok".
            Assert.Equal("ok", (string)Boot.Server.Act(Boot.Player.Id, "clan_challenge_accept", "war", war.Id, "members", Boot.Player.Id)["result"]);
            // Waiting for this poll puts the game's war into preparation before the caller looks
            // at it.
            Polled("clan_war_details");
            return war;
        }

        // The rival owner makes his war attack (2 stars, 70%) and the news reaches the game.
        private static void RivalAttacks(GameServer.PlayerState rival)
        {
            // The rival first asks for his opponent, then finishes the battle with 2 stars and
            // 70%.
            Boot.Server.Act(rival.Id, "clan_war_get_rival");
            Boot.Server.Act(rival.Id, "battle_finish", "stars", "2", "percents", "70");
            // The rival's clan challenged, so it is side A; its points reaching 2 means the game
            // has taken in the battle.
            Assert.True(Runner.RunUntil(() => { Runner.Step(5f); return Clans.GetCurrentClanWar().getClanAPoints() == 2; }, 30f), "no battle news");
        }

        // (A property of its own: the namespace Clans would hide the one of ClanJobsTests.)
        private static ClansManager Clans
        {
            get { return Singleton<ClansManager>.Instance; }
        }

        [Fact]
        public void C13_ChallengeAClanThatDeclinesThenAcceptAChallenge()
        {
            Boot.Home();
            // The player's clan is made through the game, unlike in Accepted.
            Clan clan = CreateClan("Warband " + Boot.Player.Id);
            GameServer.PlayerState rival = NewOwner("Rivals", true);
            ClanPanel panel = OpenClans();
            ClanFindPane find = PaneOf<ClanFindPane>(panel);
            // The search is by the rival's id; the lambda re-reads the list cache on each call
            // because the row only appears once the search reply arrives.
            Field<InputField>(find, "_searchString").text = rival.Id;
            Click(find, "_buttonFind");
            Func<ClanListEntry> row = () => Field<Cache<ClanListEntry>>(find, "_listCache").ActiveItems.SingleOrDefault(r => Field<Text>(r, "_clanName").text == "Rivals " + rival.Id);
            Assert.True(Runner.RunUntil(() => row() != null, 10f), "no rival row");
            // Clicking the row opens the rival clan's details, which the game fetches with
            // clan_details.
            row().GetComponent<Button>().onClick.Invoke();
            Sent("clan_details");

            Click(PaneOf<MyClanPane>(panel), "_btnChallenge");
            ChallengePane challenge = PaneOf<ChallengePane>(panel);
            // The single member row picks the player as the war member; one press of the plus
            // button raises the war time to 7200 s on the server.
            Click(Field<Cache<UserListEntry>>(challenge, "_listCache").ActiveItems.Single(), "_button");
            Click(challenge, "_btnWarTimePlus");
            Click(challenge, "_btnChallenge");

            Assert.Equal(Boot.Player.Id, (string)Sent("clan_challenge")["members"]);
            // Until the rival answers, the game holds the challenge as its current war, in
            // challenge state.
            string war = Clans.GetCurrentClanWarId();
            Assert.True(Clans.GetCurrentClanWar().isStateChallenge());
            lock (Boot.Server.Lock) Assert.Equal(7200, Boot.Server.World.Wars[war].TimeForWar);
            // The rejection is made on the server; the game drops its current war only when a
            // later poll, stepped 5 s at a time, brings the news.
            Assert.Equal("ok", (string)Boot.Server.Act(rival.Id, "clan_challenge_reject", "war", war)["result"]);
            Assert.True(Runner.RunUntil(() => { Runner.Step(5f); return Clans.GetCurrentClanWar() == null; }, 30f), "the refusal did not arrive");

            // A clan of morale under 10 declines the first challenge (12 morale, no rating); the next one comes in.
            GameServer.WarState declined = Challenged(rival, clan);
            // The challenge message's open button shows the challenge pane; three frames let it
            // become visible.
            Click(MessageRow("clan_war_challenge"), "_btnOpen");
            Runner.RunFrames(3);
            // Declining first raises a warning with the morale 12 put in place of {1}; pressing OK
            // on the message box sends the rejection.
            Click(challenge, "_btnDecline");
            Assert.Equal(Strings.Get("CLAN_CHALLENGE_REJECT_WARNING2").Replace("{1}", "12"), Message());
            Field<MessageBox>(GameGUI.instance, "_messageBox").HandlerOkClicked();
            Assert.Equal(declined.Id, (string)Sent("clan_challenge_reject")["war"]);
            // The second challenge goes through the same mail path but is accepted.
            GameServer.WarState incoming = Challenged(rival, clan);
            Click(MessageRow("clan_war_challenge"), "_btnOpen");
            Runner.RunFrames(3);
            Assert.True(challenge.Visible);
            Click(Field<Cache<UserListEntry>>(challenge, "_listCache").ActiveItems.Single(), "_button");
            Click(challenge, "_btnAccept");

            Assert.Equal(incoming.Id, (string)Sent("clan_challenge_accept")["war"]);
            // The challenged clan is side B, and its members are only the player picked in the
            // list.
            Assert.Equal(new[] { Boot.Player.Id }, incoming.MembersB);
            Assert.True(Clans.GetCurrentClanWar().isStatePreparation());
            // Message comes from ClanJobsTests.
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
            // The first name slot shows the rival clan, "Raiders " plus the rival's id as Accepted
            // named it.
            Assert.Equal("Raiders " + rival.Id, Field<Text>(pane, "_clan1name").text);
            Assert.True(Field<Text>(pane, "_prepare").gameObject.activeSelf);
            // With one hour of preparation and a few seconds already run, the time left reads as
            // 00:5x.
            Assert.StartsWith("00:5", Field<Text>(pane, "_timeleft").text);

            // Moving the start back 3600 s ends the one-hour preparation; the next poll moves the
            // game's war into its fighting phase.
            lock (Boot.Server.Lock) war.TimeStart -= 3600;
            Polled("clan_war_details");
            RivalAttacks(rival);
            // Closing and reopening the clan window makes the pane show the new state: 2 stars for
            // the rival, 0 for the player.
            Singleton<WindowManager>.Instance.CloseWindow();
            OpenClans();
            Assert.Equal("2:0", Field<Text>(pane, "_count").text);
            Assert.Contains(Field<Cache<BattlesListEntry>>(pane, "_listCache").ActiveItems, b => Field<Text>(b, "_percents").text == "70%");

            Singleton<WindowManager>.Instance.CloseWindow();
            // The attack-clan event shows the war status panel; " 0/1" means none of the player's
            // one attack is used, so the attack button stays enabled.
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
            // The clan window was never opened after the reload.
            Assert.Null(GameGUI.instance.ClansPanel);
            // The war details came with the clan window closed: the wait they raised is over.
            Assert.True(Runner.RunUntil(() => !GameGUI.instance.isPleaseWaitShown, 10f), "still waiting");
            // The first shift ends the preparation; after the rival's battle, the second shift
            // puts the start 3 h back, past the 1 h preparation and 2 h war, so the next poll ends
            // the war.
            lock (Boot.Server.Lock) war.TimeStart -= 3600;
            Polled("clan_war_details");
            RivalAttacks(rival);
            lock (Boot.Server.Lock) war.TimeStart -= 7200;
            Assert.True(Runner.RunUntil(() => { Runner.Step(5f); return Clans.GetCurrentClanWar() == null; }, 30f), "the war did not end");

            Colours(Singleton<PrefabsList>.Instance.ClanWarResult);
            // Opening the finish message asks the server for that war's details and shows the
            // result window.
            Click(MessageRow("clan_war_finish"), "_btnOpen");

            Assert.Equal(war.Id, (string)Sent("clan_war_details")["war"]);
            var result = (ClanWarResultPanel)Singleton<WindowManager>.Instance.ActiveWindow;
            Assert.Equal("2:0", Field<Text>(result, "_count").text);
            // The player's clan scored 0 against 2 stars, so the lose ribbon shows; the average
            // damage is the rival's only battle, 70%.
            Assert.True(Field<GameObject>(result, "_ribbonLose").activeSelf);
            Assert.Equal("70%", Field<Text>(result, "_averageDamage1").text);
        }
    }
}
