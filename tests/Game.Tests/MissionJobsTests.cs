using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Simulation;
using Assets.Scripts.Utils.GameEvents;
using GUI.Missions;
using GUI.UnitHirePanel;
using Library;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static GameTests.Play;

namespace GameTests
{
    /// <summary>Mission jobs (M1-M5): the world map, quests and tournaments, run from the home village.</summary>
    [Collection("UnityRunner")]
    public class MissionJobsTests
    {
        // The Missions button of the home bar; gives the panel's rows by mission id.
        private static Dictionary<string, MissionsPanelItem> OpenMissions()
        {
            // The handler opens the missions panel; the cast fails if some other window is active.
            HomeGui.HandlerClickButtonMissions();
            return Field<Dictionary<string, MissionsPanelItem>>((MissionsPanel)Windows.ActiveWindow, "_items");
        }

        // The hire panel's unit button, one elf a click (the event carries the barrack's level); 20 s each on the game clock.
        private static void HireElves(HomeSimulation home, int count)
        {
            BaseBuilding barrack = home.field.GetBuildingWithMaxLevel("barrack_l01");
            for (int i = 0; i < count; i++)
            {
                // The event carries the elf item, the barrack's oid and 1.
                GUIEventAggregator.ClickUnitHireItem.Push(new GameEventArgs<LibraryItem, int, int>(LibraryContainer.instance.GetItemById("elf_l01"), barrack.oid, 1));
            }
            // One step of 21 s per elf, 1 s past the 20 s an elf trains, finishes the units one by
            // one; five elves need five steps, 105 s against 100 s.
            for (int i = 0; i < count; i++)
            {
                Runner.Step(21f);
            }
        }

        [Fact]
        public void M1_PlayAMapLocationFromTheWorldMap()
        {
            Boot.Home();
            int homes = 0;
            // The 40 elves are put on the server, and the restart makes the game load them.
            lock (Boot.Server.Lock) Boot.Player.Units["elf_l01"] = 40;
            Game.instance.Simulator.AfterSimulationStart += s => homes += s is HomeSimulation ? 1 : 0;
            Game.instance.Restart();
            Assert.True(Runner.RunUntil(() => homes == 1, 60f), "no home after the reload");
            // Attack, the map item, the open location "3" on the world map.
            HomeGui.HandlerClickButtonBattle();
            Field<Button>(Field<AttackPanelItem>(Windows.ActiveWindow, "_mapsAttackItem"), "_button").onClick.Invoke();
            Field<Dictionary<string, Button>>(Windows.ActiveWindow, "_locationButtons")["3"].onClick.Invoke();
            Assert.True(Runner.RunUntil(() => Boot.Simulation is BattleSimulation, 30f));
            Runner.RunFrames(2);
            // A map location is fought under the mission mediator, and the game asked the server
            // for location 3.
            Assert.IsType<BattleMissionMediator>(Boot.Simulation.mediator);
            Assert.Equal("3", (string)Sent("get_map_location")["locid"]);

            // The army tapped onto the field fights until the battle ends by itself.
            for (int i = 0; i < 40; i++) { Tap(45, 31); Runner.RunFrames(3); }
            Sent("battle_finish", 120f);
            // The finish panel's OK event takes the game back home.
            GUIEventAggregator.ClickAttackFinishPanelOkButton.Push(GameEventArgs.Empty);
            Assert.True(Runner.RunUntil(() => Boot.Simulation is HomeSimulation, 30f));

            // The stars are kept here and on the server, and the next location opens.
            string stars = (string)Last("battle_finish")["stars"];
            Assert.NotEqual("0", stars);
            Assert.StartsWith(stars + "|", Boot.Player.Locations["3"]);
            Assert.NotEqual(WorldMapItem.State.Locked, WorldMap.instance.GetStateOfLocationById("4"));
        }

        [Fact]
        public void M2_QuestsPanelListsStartedQuestsAndProgressGoesToTheServer()
        {
            HomeSimulation home = Boot.Home();
            // One elf hired sends progress for mission 2 with task f1 at 1.
            HireElves(home, 1);
            Assert.True(Received("mission_progress", p => (string)p["mid"] == "2" && ((string)p["mprogress"]).Contains("f1=1")));

            Dictionary<string, MissionsPanelItem> rows = OpenMissions();
            Assert.Equal(new[] { "1", "2" }, rows.Keys.OrderBy(k => k));
            // The first task row shows one of the five elves needed.
            Assert.Equal("1/5", Field<Text>(Field<List<MissionTaskItem>>(rows["2"], "_taskItems")[0], "_value").text);
            Assert.EndsWith("f1=1", Boot.Player.Missions["2"]);
        }

        [Fact]
        public void M3_ClaimingAFinishedQuestPaysItsReward()
        {
            HomeSimulation home = Boot.Home();
            // Five elves finish the task, so mission 2 becomes ready to finish.
            HireElves(home, 5);
            Assert.True(Runner.RunUntil(() => Game.missions.startedMissions.Any(m => m.id == "2" && m.state == Mission.State.ReadyToFinish), 10f));
            MissionsPanelItem row = OpenMissions()["2"];
            Assert.True(Field<Button>(row, "_buttonFinish").gameObject.activeSelf);
            long food = Game.inventory.GetItemById("food").value;

            // Claiming sends mission_complete and adds 300 food, which must also match the
            // server's food.
            row.HandlerButtonFinish();
            Assert.True(Received("mission_complete", p => (string)p["mid"] == "2"));
            Assert.Equal(food + 300, Game.inventory.GetItemById("food").value);
            Assert.Equal(Boot.Player.Food, Game.inventory.GetItemById("food").value);
            Assert.Equal("complete", Boot.Player.Missions["2"]);
        }

        [Fact]
        public void M4_QuestHelpOpensTheHirePanelOnTheUnit()
        {
            Boot.Home();
            OpenMissions()["2"].HandlerButtonHelp();
            Runner.RunFrames(2);

            var panel = Windows.ActiveWindow as UnitHirePanel;
            Assert.NotNull(panel);
            // Help opens the hire panel set to the requirement's unit.
            Assert.Equal("elf_l01", Field<MissionRequirementHireUnitById>(panel, "_missionRequirement").value);
        }

        [Fact]
        public void M5_JoiningTheTournamentStartsItsFirstMission()
        {
            Boot.Home();
            // The ParticipateTournament proposal pops up at home once its period is over (other proposals are closed).
            Assert.True(Runner.RunUntil(() =>
            {
                // Any other window that pops up is closed, so only the tournament proposal can
                // remain; each check steps 10 s.
                if (Windows.ActiveWindow != null && !(Windows.ActiveWindow is TournamentParticipatePanel)) Windows.CloseWindow();
                Runner.Step(10f);
                return Windows.ActiveWindow is TournamentParticipatePanel;
            }, 30f));

            // Joining sends tournament id "t1", starts mission 6 and leaves the tournament panel
            // active with that mission's title.
            Field<Button>(Windows.ActiveWindow, "_buttonParticipate").onClick.Invoke();
            Assert.Equal("t1", (string)Sent("tournament_participate")["id"]);
            Assert.True(Received("mission_start", p => (string)p["mid"] == "6"));
            Assert.Contains("t1", Boot.Player.Tournaments);
            Assert.Equal("Tournament: raider", Field<Text>((TournamentPanel)Windows.ActiveWindow, "_textMissionTitle").text);
        }

        // Win quests with stars take the stars from the requirement's value, not from its progress.
        [Fact]
        public void WinWithStarsCountsOnlyBattlesWithEnoughStars()
        {
            // Both requirements read the same statistics, and CalcProgress overwrites them in
            // place, so each check sees only the latest battle.
            var statistics = new BattleStatistics(0, 0, 0, 0, 0, false);
            var analyzer = new BattleAnalyzer(null, statistics, null);
            var win = new MissionRequirementWin(new MissionRequirement.Attrs("7", "f1", "winWithStars", "3", "2", ""));
            var inARow = new MissionRequirementWinInARow(new MissionRequirement.Attrs("7", "f2", "winInARowWithStars", "3", "2", ""));

            statistics.CalcProgress(0, 0, 0, 0.7f, true, 0);
            // The battle at 0.7 counts for neither requirement; the one at 1 counts for both, even
            // right after a failed one.
            Assert.False(win.onPVPBattleFinished(analyzer));
            Assert.False(inARow.OnPVPBattleFinished(analyzer));

            statistics.CalcProgress(0, 0, 0, 1f, false, 0);
            Assert.True(win.onPVPBattleFinished(analyzer));
            Assert.True(inARow.OnPVPBattleFinished(analyzer));
        }
    }
}
