/*
 * Drives each battle job from a freshly booted home village, using the game's own GUI handlers and
 * button clicks and stepping frames with Runner. It then checks three things: the requests the
 * server recorded per player through ReceivedOf, the player's server state, and the client's
 * inventory. Fields of GUI and battle objects are read by name through Field. StartRaid and
 * OkFinishPanel open and close a raid. BotRaids and ComeBack make the server hold a battle against
 * the player and reload the game so the inbox lists it. Every test begins with Boot.Home, because
 * the engine and server are shared by the whole run.
 */
using System.Linq;
using System.Reflection;
using Assets.Scripts.Simulation;
using Assets.Scripts.Simulation.Abstract;
using Assets.Scripts.Utils.GameEvents;
using Library;
using LitJson;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static GameTests.Play;

namespace GameTests
{
    /// <summary>Battle jobs (B1-B9) run from the home village as the player runs them.</summary>
    [Collection("UnityRunner")]
    public class BattleJobsTests
    {
        /// <summary>
        /// Two frames let the window manager show the panel; for this fresh player the PvP entry is
        /// shown and the clan war entry stays hidden.
        /// </summary>
        [Fact]
        public void B1_AttackButtonOpensTheAttackPanel()
        {
            Boot.Home();
            HomeGui.HandlerClickButtonBattle();
            Runner.RunFrames(2);

            var panel = Singleton<WindowManager>.Instance.ActiveWindow as AttackPanel;
            Assert.NotNull(panel);
            Assert.True(Field<AttackPanelItem>(panel, "_playersAttackItem").gameObject.activeSelf);
            Assert.False(Field<AttackPanelItem>(panel, "_clanwarAttackItem").gameObject.activeSelf);
        }

        // B1 + B2 as the player taps: Attack, the PvP item, the find-victim OK; runs until the battle runs.
        private static BattleSimulation StartRaid()
        {
            // Must be called from the home village with no other window on top: the casts of
            // ActiveWindow below throw InvalidCastException if some other window is active.
            HomeGui.HandlerClickButtonBattle();
            var panel = (AttackPanel)Singleton<WindowManager>.Instance.ActiveWindow;
            Field<Button>(Field<AttackPanelItem>(panel, "_playersAttackItem"), "_button").onClick.Invoke();
            var screen = (FindVictimScreen)Singleton<WindowManager>.Instance.ActiveWindow;
            Field<Button>(screen, "_buttonOk").onClick.Invoke();
            // The runner's logged errors become the failure message, so a battle that never loads
            // shows why.
            Assert.True(Runner.RunUntil(() => Boot.Simulation is BattleSimulation, 30f), string.Join("\n", Runner.Errors));
            return (BattleSimulation)Boot.Simulation;
        }

        [Fact]
        public void B2_AttackARandomRival()
        {
            Boot.Home();
            // Coins and the search price are read before the raid. For example, 1000 coins and a
            // price of 250 must leave 750 afterwards, and the server's coin count must match the
            // client's.
            long coins = Game.inventory.GetItemById("coins").value, price = GlobalParams.GetRandomRivalPrice(Game.inventory.GetItemById("level").value).value;
            BattleSimulation battle = StartRaid();

            // Requests are filtered by PlayerId because the one server also takes requests from
            // other players; exactly one search must come from this player.
            Assert.Single(Boot.Server.ReceivedOf("get_random_rival").Where(r => r.PlayerId == Boot.Player.Id));
            Assert.Equal(coins - price, Game.inventory.GetItemById("coins").value);
            Assert.Equal(Boot.Player.Coins, Game.inventory.GetItemById("coins").value);
            Assert.True(battle.numOfBuildingsMax > 0);
        }

        /// <summary>
        /// Valid only while a battle runs: the cast throws when the current simulation's mediator
        /// is not an AbstractBattleMediator.
        /// </summary>
        private static AbstractBattleMediator Mediator
        {
            get { return (AbstractBattleMediator)Boot.Simulation.mediator; }
        }

        private static string Defender
        {
            // Reads the defender's profile id from the mediator's battle data; the tests use it to
            // tell one rival from the next.
            get { return Field<BattleSimulationData>(Mediator, "_data").profileDefender.id; }
        }

        [Fact]
        public void B3_SkipToTheNextRival()
        {
            Boot.Home();
            StartRaid();
            // Two frames let the battle HUD come up before its skip button is read.
            Runner.RunFrames(2);
            string first = Defender;
            var hud = Field<GameplayGUIAttack>(Mediator, "_guiGameplay");
            Assert.True(Field<ButtonWithPrice>(hud, "_buttonSkipBattle").gameObject.activeSelf);

            hud.HandlerOnClickButtonSkipBattle();
            // Waits for a second search from this player, a battle simulation again, and a
            // defender other than the first. All three must hold, because the old battle is still
            // a BattleSimulation until the new one loads.
            Assert.True(Runner.RunUntil(() => Boot.Server.ReceivedOf("get_random_rival").Count(r => r.PlayerId == Boot.Player.Id) == 2 && Boot.Simulation is BattleSimulation && Defender != first, 30f), "no next rival");

            // Only the agreement of the server's and the client's coins is checked here, not the
            // amount the skip cost.
            Assert.Equal(Boot.Player.Coins, Game.inventory.GetItemById("coins").value);
            // The HUD is fetched again through Mediator, since the new battle has its own mediator
            // and GUI.
            Assert.True(Field<ButtonWithPrice>(Field<GameplayGUIAttack>(Mediator, "_guiGameplay"), "_buttonSkipBattle").gameObject.activeSelf);
        }

        // Picks the army slot holding the item, as the player taps it on the army panel.
        private static void Select(string libId)
        {
            // First throws InvalidOperationException if no slot's libraryItem.mostParent.id equals
            // libId, so the unit or spell must already be in the army panel.
            var panel = Field<GameplayGUIAttackArmyPanel>(Field<GameplayGUIAttack>(Mediator, "_guiGameplay"), "_armyPanel");
            Field<GameplayGUIAttackArmyPanelItem[]>(panel, "_items").First(i => i.libraryItem.mostParent.id == libId).HandlerButtonClick();
        }

        [Fact]
        public void B4_DeployUnitsAndCastASpell()
        {
            Boot.Home();
            // The fireball is researched through the same event the research button raises, and
            // the clock is stepped on before the raid so that Select finds it in the army panel.
            GUIEventAggregator.ClickSpellResearch.Push(new GameEventArgs<LibraryItem>(LibraryContainer.instance.GetItemById("fireball_l01")));
            Runner.Step(601f);
            BattleSimulation battle = StartRaid();
            Runner.RunFrames(2);

            Select("gnome_l01");
            // Each Select picks the slot, and the Tap after it places that unit or spell at the
            // given cell.
            Tap(25, 25);
            Select("elf_l01");
            Tap(51, 48);
            Select("fireball_l01");
            Tap(43, 43);
            string me = Boot.Player.Id;
            // The dispatch is read only once cast_spell has arrived. First then takes this
            // player's earliest dispatch, which is the gnome placed at x 25.
            Assert.True(Runner.RunUntil(() => Boot.Server.ReceivedOf("cast_spell").Any(r => r.PlayerId == me), 10f), "no cast_spell");
            var sent = Boot.Server.ReceivedOf("dispatch_unit").First(r => r.PlayerId == me).Packet;
            Assert.Equal("gnome_l01", (string)sent["libid"]);
            // The packet value is compared as text, so "25" matches whatever JSON type the client
            // wrote.
            Assert.Equal("25", sent["cellx"].ToString());
            // Three placements still give exactly one battle_start from this player.
            Assert.Single(Boot.Server.ReceivedOf("battle_start").Where(r => r.PlayerId == me));
            // Total building health is taken after the taps, so the later check shows damage done
            // during the fight.
            int health = battle.allBuildingsHealth;
            var units = Field<System.Collections.Generic.List<BaseUnit>>(battle, "_allUnits");
            // Waits until at least one building has fallen and at least one unit has lost hit
            // points, the second showing that defences fired back.
            Assert.True(Runner.RunUntil(() => battle.numOfBuildings < battle.numOfBuildingsMax && units.Any(u => u.hp < u.hpMax), 30f), "no building fell or no tower shot");
            Assert.True(battle.allBuildingsHealth < health);
            // The first destroyed building must have had its visual object swapped to the
            // ruins_3x3 library item.
            BaseBuilding fallen = Field<System.Collections.Generic.List<BaseBuilding>>(battle, "_fieldObjects").First(b => b.GetState() == BuildingState.Destroyed);
            Assert.Equal("ruins_3x3", Field<VisualObject>(fallen, "_visualObject").libraryItem.id);
        }

        // Waits for the finish panel and taps OK on the result shown; runs until home again.
        private static FinishBattlePanel OkFinishPanel()
        {
            // Waits up to 60 seconds, so battles left to end by themselves also reach the finish
            // panel.
            Assert.True(Runner.RunUntil(() => Singleton<WindowManager>.Instance.ActiveWindow is FinishBattlePanelsContainer, 60f), "no finish panel");
            var container = Singleton<WindowManager>.Instance.ActiveWindow;
            // Exactly one of the three result panels may be active; Single throws if none or
            // several are.
            FinishBattlePanel shown = new[] { "_finishVictoryPanel", "_finishDefeatPanel", "_finishReplayPanel" }
                .Select(n => Field<FinishBattlePanel>(container, n)).Single(p => p.gameObject.activeSelf);
            Field<Button>(shown, "_okButton").onClick.Invoke();
            // After OK the game must load the home village again; the panel that was shown is
            // returned so callers can check which result it was.
            Assert.True(Runner.RunUntil(() => Boot.Simulation is HomeSimulation, 30f), "not home");
            return shown;
        }

        [Fact]
        public void B5_SurrenderFinishesTheBattle()
        {
            Boot.Home();
            StartRaid();
            Runner.RunFrames(2);
            // One unit is placed before ending, so the battle has started when the end button is
            // pressed.
            Tap(25, 25);
            Field<Button>(Field<GameplayGUIAttack>(Mediator, "_guiGameplay"), "_buttonEndBattle").onClick.Invoke();

            string me = Boot.Player.Id;
            Assert.True(Runner.RunUntil(() => Boot.Server.ReceivedOf("battle_finish").Any(r => r.PlayerId == me), 10f), "no battle_finish");
            // The phase is compared by its ToString text, since it is read as a plain object.
            Assert.Equal("PhaseBattleFinished", Field<object>(Mediator, "_phase").ToString());
            OkFinishPanel();
            // Once the finish is handled and the player is home, the server keeps no current
            // battle for the player.
            Assert.Null(Boot.Player.CurrentBattle);
        }

        [Fact]
        public void B6_FinishTheBattleAndTakeTheLoot()
        {
            Boot.Home();
            int weight = ArmyManager.Instance.weight;
            StartRaid();
            Runner.RunFrames(2);
            Select("gnome_l01");
            // Five gnomes go down a column from (25,25) and five elves along a row from (25,25).
            // No end button is pressed, so OkFinishPanel waits up to 60 seconds for the battle to
            // finish by itself.
            for (int i = 0; i < 5; i++) Tap(25, 25 + i);
            Select("elf_l01");
            for (int i = 0; i < 5; i++) Tap(25 + i, 25);
            OkFinishPanel();

            string me = Boot.Player.Id;
            JsonData sent = Boot.Server.ReceivedOf("battle_finish").Single(r => r.PlayerId == me).Packet;
            // At least some loot must be reported; the whole packet is the failure message.
            Assert.True(long.Parse(sent["coins"].ToString()) + long.Parse(sent["food"].ToString()) > 0, sent.ToJson());
            Assert.Equal(Boot.Player.Coins, Game.inventory.GetItemById("coins").value);
            Assert.Equal(Boot.Player.Food, Game.inventory.GetItemById("food").value);
            // The army's weight is zero and no unit kind keeps a positive count: every deployed
            // unit was spent.
            Assert.Equal(0, ArmyManager.Instance.weight);
            Assert.Empty(Boot.Player.Units.Where(u => u.Value > 0));
        }

        // The bot raids the player through the server's own battle flow (rival search until the player, then battle_finish).
        private static void BotRaids(string bot, string victim, bool dispatchAnElf)
        {
            // Searches at most 100 times and stops as soon as the bot's current battle has the
            // victim as defender. If no search lands on the victim, the bot carries on with
            // whatever battle it holds.
            for (int i = 0; i < 100 && (Boot.Server.Player(bot).CurrentBattle == null || Boot.Server.Player(bot).CurrentBattle.DefenderId != victim); i++)
            {
                Boot.Server.Act(bot, "get_random_rival");
            }
            // The optional elf is placed at frame 5 on cell (25,25), so a replay of this battle
            // has exactly one unit to show.
            if (dispatchAnElf) Boot.Server.Act(bot, "dispatch_unit", "libid", "elf_l01", "frame", "5", "source", "1", "cellx", "25", "celly", "25");
            // The loot, stars, percent and end frame are fixed values written into the battle's
            // log.
            Boot.Server.Act(bot, "battle_finish", "coins", "100", "food", "50", "stars", "1", "percents", "40", "frame", "300");
        }

        // The player comes back after more than five minutes away: the game loads anew.
        private static void ComeBack()
        {
            // The load count before pausing lets the wait below tell a fresh load from the one
            // made at boot.
            int loads = Boot.Server.ReceivedOf("load").Count;
            Runner.ApplicationPause(true);
            Runner.Step(301f);
            Runner.ApplicationPause(false);
            // The reload has finished only when a new load request has arrived, the home
            // simulation runs, and the home GUI is active.
            Assert.True(Runner.RunUntil(() => Boot.Server.ReceivedOf("load").Count > loads && Boot.Simulation is HomeSimulation && HomeGui.gameObject.activeInHierarchy, 60f), "no reload");
            Runner.Step(21f);
            Runner.RunFrames(5);
        }

        // Opens the inbox (the prefab's replay tab added, as the scene's prefab holds it) and gives the first battle row.
        private static MessagesPanelReplayItem FirstBattleMessage()
        {
            AbstractWindow prefab = Singleton<PrefabsList>.Instance.messagesPanel;
            var tab = new GameObject("tab").AddComponent<MessagesPanelTab>();
            tab.transform.SetParent(prefab.transform, false);
            var pane = Field<MessagesPanelPane>(prefab, "_replayPane");
            // The arrays are set on the prefab through reflection, to this one tab and the replay
            // pane. Each call adds another tab child under the prefab.
            typeof(MessagesPanel).GetField("_tabs", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(prefab, new[] { tab });
            typeof(MessagesPanel).GetField("_panes", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(prefab, new[] { pane });
            HomeGui.HandlerClickButtonMessages();
            var panel = (MessagesPanel)Singleton<WindowManager>.Instance.ActiveWindow;
            // GetChild(0) throws if the replay pane has no rows, and GetComponent gives null if
            // the first row is not a replay item.
            return Field<MessagesPanelPane>(panel, "_replayPane")._content.GetChild(0).GetComponent<MessagesPanelReplayItem>();
        }

        [Fact]
        public void B7_TakeRevengeOnAnAttacker()
        {
            Boot.Home();
            string me = Boot.Player.Id;
            // Bot "2" raids without placing units; the revenge below must name that bot.
            BotRaids("2", me, false);
            ComeBack();

            MessagesPanelReplayItem row = FirstBattleMessage();
            Assert.True(Field<Button>(row, "_buttonRevenge").gameObject.activeSelf);
            row.HandlerClickRevenge();
            Assert.True(Runner.RunUntil(() => Boot.Simulation is BattleSimulation, 30f), string.Join("\n", Runner.Errors));

            // The revenge request names the raider as victim, and the battle that loads has it as
            // defender.
            Assert.Equal("2", Boot.Server.ReceivedOf("revenge").Single(r => r.PlayerId == me).Packet["victim"].ToString());
            Assert.IsType<BattleRevengeMediator>(Mediator);
            Assert.Equal("2", Defender);
        }

        [Fact]
        public void B8_WatchAReplayOfALoggedBattle()
        {
            Boot.Home();
            string me = Boot.Player.Id;
            // Bot "3" places the elf, so the replay has one unit to show.
            BotRaids("3", me, true);
            ComeBack();

            FirstBattleMessage().HandlerClickReplayButton();
            Assert.True(Runner.RunUntil(() => Boot.Simulation is BattleSimulation, 30f), string.Join("\n", Runner.Errors));
            Assert.IsType<BattleReplayMediator>(Mediator);
            BattleSimulation battle = (BattleSimulation)Boot.Simulation;
            // The replay must show exactly one unit, the elf the bot placed.
            Assert.True(Runner.RunUntil(() => Field<System.Collections.Generic.List<BaseUnit>>(battle, "_allUnits").Count == 1, 30f), "the logged elf was not replayed");

            // Ending a replay shows the replay result panel, not victory or defeat.
            Assert.Equal("_finishReplayPanel", OkFinishPanel().name);
            Assert.Single(Boot.Server.ReceivedOf("load_battle_log").Where(r => r.PlayerId == me));
            // A battle the server doesn't hold has no log to give: an error, not an invented empty log.
            Assert.Contains("unknown battle", Assert.Throws<System.ArgumentException>(() => Boot.Server.Act(me, "load_battle_log", "battleid", "b0", "victim", "3")).Message);
        }

        // A new player of the stand-in world who founds a clan of his own.
        private static string ClanFounder(string name)
        {
            // The new player is made and given 100000 coins under the server's lock, the same lock
            // other direct writes to its world take here.
            GameServer.PlayerState p;
            lock (Boot.Server.Lock)
            {
                p = Boot.Server.World.NewPlayer();
                p.Coins = 100000;
            }
            // The player's id is added to the name so each run's clans get different names; the
            // new clan's id is returned.
            return Boot.Server.Act(p.Id, "clan_create", "name", name + p.Id, "type", "open")["clan_id"].ToString();
        }

        [Fact]
        public void B9_AttackInAClanWar()
        {
            Boot.Home();
            // Two clans are founded by new players; the signed-in player joins the first one.
            string me = Boot.Player.Id, ours = ClanFounder("Allies"), theirs = ClanFounder("Foes");
            string ally = Boot.Server.World.Clans[ours].Owner, foe = Boot.Server.World.Clans[theirs].Owner;
            Boot.Server.Act(me, "clan_join", "clan", ours);
            // The ally challenges the other clan with itself and the player as members, joined by
            // "|", and with the preparation and war times given. The reply holds the war's id.
            string war = Boot.Server.Act(ally, "clan_challenge", "clan", theirs, "time_for_preparations", "0", "time_for_war", "1", "members", ally + "|" + me)["clan_war"].ToString();
            // The foe accepts with only itself listed, so the foe is the one rival the war search
            // can give.
            Boot.Server.Act(foe, "clan_challenge_accept", "war", war, "members", foe);
            // The game reloads so the client learns of the war and shows the clan war entry.
            ComeBack();

            HomeGui.HandlerClickButtonBattle();
            var item = Field<AttackPanelItem>(Singleton<WindowManager>.Instance.ActiveWindow, "_clanwarAttackItem");
            Assert.True(item.gameObject.activeSelf);
            Field<Button>(item, "_button").onClick.Invoke();
            // The attack button on the clan war status panel starts the war battle.
            Field<Button>(Field<ClanWarStatusPanel>(GameGUI.instance, "_clanWarStatusPanel"), "_buttonAttack").onClick.Invoke();
            Assert.True(Runner.RunUntil(() => Boot.Simulation is BattleSimulation, 30f), string.Join("\n", Runner.Errors));

            // The war attack is found by clan_war_get_rival, sent once, not by the random rival
            // search.
            Assert.Single(Boot.Server.ReceivedOf("clan_war_get_rival").Where(r => r.PlayerId == me));
            Assert.IsType<BattleClanWarMediator>(Mediator);
            Assert.Equal(foe, Defender);
            // The war attack is spent once the battle ends, before the next message poll tells it.
            Runner.RunFrames(2);
            // A unit is placed before ending, as in the surrender test, so the battle has started.
            Tap(25, 25);
            Field<Button>(Field<GameplayGUIAttack>(Mediator, "_guiGameplay"), "_buttonEndBattle").onClick.Invoke();
            Assert.False(Singleton<Clans.ClansManager>.Instance.hasClanBattle());
        }

        // O9: a recorded battle log turns the battle self-check on; a battle that does not follow it reports "Sync error".
        [Fact]
        public void O9_ABattleThatDiffersFromTheRecordedLogIsReported()
        {
            Boot.Home();
            // Game.battleLogText is set through reflection to a recorded log before the raid.
            // Placing a gnome that the log does not hold must then put "Sync error" in the
            // runner's errors within 20 seconds.
            typeof(Game).GetProperty("battleLogText").SetValue(Game.instance, "1,go,999,elf_l01,0,0,1,castle_l01,0,0");
            StartRaid();
            Runner.RunFrames(2);
            Select("gnome_l01");
            Tap(25, 25);
            Assert.True(Runner.RunUntil(() => Runner.Errors.Any(e => e.Contains("Sync error")), 20f), "no sync error");
        }

        // O10: the hurricane's searchlight follows it and lets go when it ends; the camera shakes.
        [Fact]
        public void O10_AHurricaneMovesTheSearchlightAndShakesTheCamera()
        {
            Boot.Home();
            // The hurricane is researched the same way as the fireball in B4, before the raid, so
            // Select finds it.
            GUIEventAggregator.ClickSpellResearch.Push(new GameEventArgs<LibraryItem>(LibraryContainer.instance.GetItemById("hurricane_l01")));
            Runner.Step(601f);
            StartRaid();
            Runner.RunFrames(2);
            Select("gnome_l01");
            Tap(25, 25);
            // Before the spell the searchlight has no target and the shake is zero, so the changes
            // checked below come from the hurricane.
            Assert.Null(Game.instance.WorldSearchlight.target);
            Assert.Equal(0f, Field<float>(Game.instance.CameraShaker, "shake"));
            Select("hurricane_l01");
            Tap(43, 43);
            Assert.True(Runner.RunUntil(() => Game.instance.WorldSearchlight.target != null, 10f), "the searchlight did not follow");
            Assert.True(Field<float>(Game.instance.CameraShaker, "shake") > 0f, "no shake");
            // Once the hurricane ends, the searchlight target must return to null within 30
            // seconds.
            Assert.True(Runner.RunUntil(() => Game.instance.WorldSearchlight.target == null, 30f), "the searchlight did not let go");
        }
    }
}
