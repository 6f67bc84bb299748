/*
 * These tests cover the home village's camera touches, back key, network retries and errors,
 * shield, push tag and long pause, and the tutorial path of a new player. All of them run through
 * the game loop by Runner with simulated time, touches and keys. BootTutorial restarts the runner
 * while the server puts new players into the tutorial, then waits for a given TutorialController
 * phase. ResumeTutorialWith builds on BootTutorial: it writes tutorial progress into the server's
 * player and restarts, so a later phase starts from what the server holds. The network tests point
 * UNITY_WWW_HOST elsewhere and restore it in a finally block.
 */
using System;
using System.Linq;
using Assets.Scripts.Simulation;
using Assets.Scripts.Simulation.Abstract;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static GameTests.Play;
using Phase = global::Tutorial.TutorialController.Phase;

namespace GameTests
{
    public class TutorialSystemJobsTests
    {
        // Boots a new player who starts at the tutorial and runs frames until the tutorial reaches the phase.
        private static void BootTutorial(Phase phase)
        {
            // Reset clears the running game, so StartGame boots a fresh game against the server.
            Runner.Reset();
            // The flag is set only for this boot and cleared in finally, so players created by
            // later tests do not start in the tutorial.
            lock (Boot.Server.Lock) Boot.Server.World.NewPlayersInTutorial = true;
            try
            {
                Program.StartGame(Boot.Server, 0.5f);
                // Simulator and the tutorial controller are checked for null first, since neither
                // exists early in the load, and reading phase on null would throw.
                Assert.True(Runner.RunUntil(() => Game.instance.Simulator != null && Tutorial() != null && Tutorial().phase == phase, 60f), "tutorial phase " + phase + " not reached");
            }
            finally
            {
                lock (Boot.Server.Lock) Boot.Server.World.NewPlayersInTutorial = false;
            }
        }

        private static global::Tutorial.TutorialController Tutorial()
        {
            // The controller lives in the simulator's private _tutorial field; the value can be
            // null while the simulator has none.
            return Field<global::Tutorial.TutorialController>(Game.instance.Simulator, "_tutorial");
        }

        private static void OkFinishPanel()
        {
            var c = (FinishBattlePanelsContainer)WindowManager.Instance.ActiveWindow;
            // The container holds a victory panel and a defeat panel. OK is pressed on whichever
            // one has _isShowed set, and First throws if neither is showing.
            var panel = new[] { "_finishVictoryPanel", "_finishDefeatPanel" }.Select(n => Field<FinishBattlePanel>(c, n)).First(p => Field<bool>(p, "_isShowed"));
            Field<UnityEngine.UI.Button>(panel, "_okButton").onClick.Invoke();
        }

        private static CameraController Camera
        {
            get { return Field<CameraController>(Game.instance, "_cameraController"); }
        }

        // O1: fingers on the screen: one drags the ground along under it, then two spreading apart zoom in by their spread;
        // a camera move stops at its target scale.
        [Fact]
        public void O1_TouchesPanAndZoomTheCamera()
        {
            Boot.Home();
            // Ten seconds of game time run before sampling, so the camera is read after the boot
            // has been stepped on.
            Runner.Step(10f);
            Vector2 a = new Vector2(400f, 300f), b = new Vector2(300f, 300f);
            // This is the world point under the first finger. After the drag to b, the same world
            // x must lie under b to three decimals.
            Vector3 ground = Camera.Camera.ScreenToWorldPoint(a);
            float scale = Camera.Scale;

            Runner.PutFinger(0, a);
            Runner.Step();
            Runner.PutFinger(0, b);
            Runner.Step();
            Assert.Equal(ground.x, Camera.Camera.ScreenToWorldPoint(b).x, 3);
            Runner.Step();
            Runner.PutFinger(0, b);
            // The fingers start 200 px apart and end 300 px apart, a spread ratio of 300 / 200 =
            // 1.5.
            Runner.PutFinger(1, b + new Vector2(200f, 0f));
            Runner.Step();
            Runner.PutFinger(0, b);
            Runner.PutFinger(1, b + new Vector2(300f, 0f));
            Runner.RunFrames(2);
            // The scale grows by the spread ratio and is capped at 4. For example, a start of 2
            // gives 3, while a start of 3 would give 4.5 and stop at 4.
            Assert.Equal(Mathf.Min(scale * 1.5f, 4f), Camera.Scale, 3);
            // The camera is moved with a target scale of 2.2; half a second later the scale must
            // equal 2.2, not overshoot it.
            Game.instance.MoveCameraTo(Camera.Position + Vector3.up, 2.2f);
            Runner.Step(0.5f);
            Assert.Equal(2.2f, Camera.Scale, 3);
            Assert.Empty(Runner.Errors);
        }

        // O2: the back key closes the open window first, then cancels the selection on the field.
        [Fact]
        public void O2_BackKeyClosesTheWindowThenTheSelection()
        {
            HomeSimulation home = Boot.Home();
            // The battle button opens a window, which the first Escape must close.
            Field<GameplayGUIContainer>(GameGUI.instance, "_gameplayGUIContainer").Home.HandlerClickButtonBattle();
            Assert.NotNull(WindowManager.Instance.ActiveWindow);
            Runner.PressKey(KeyCode.Escape);
            Runner.RunFrames(2);
            Assert.Null(WindowManager.Instance.ActiveWindow);

            BaseBuilding farm = home.field.buildings.First(b => b.libraryItem.id == "farm_l01");
            // The tap lands one cell inside the farm's iso position to select it. The second
            // Escape then finds no window open and clears the selection instead.
            Tap(farm.positionIso.x + 1, farm.positionIso.y + 1);
            Assert.Same(farm, home.selectedObject);
            Runner.PressKey(KeyCode.Escape);
            Runner.RunFrames(2);
            Assert.Null(home.selectedObject);
        }

        // O4: while the server does not answer, please-wait shows and the request is sent again;
        // an error answer ends in the critical error box and the queue stops.
        [Fact]
        public void O4_NetworkRetryThenCriticalError()
        {
            Boot.Home();
            string host = Environment.GetEnvironmentVariable("UNITY_WWW_HOST");
            // Requests go to loopback port 1, where the connection is expected to fail. The rename
            // then cannot be delivered, which sets _connectionLost and shows please-wait.
            Environment.SetEnvironmentVariable("UNITY_WWW_HOST", "http://127.0.0.1:1");
            try
            {
                Game.controller.OnVillageRename("Offline");
                Assert.True(Runner.RunUntil(() => Field<bool>(Game.network, "_connectionLost"), 10f));
                Assert.True(GameGUI.instance.isPleaseWaitShown);
            }
            finally { Environment.SetEnvironmentVariable("UNITY_WWW_HOST", host); }
            // Once the host is restored, the queued set_title is sent again. The server and the
            // local player both end up holding the new title, and please-wait goes away.
            Assert.True(Received("set_title"));
            Assert.True(Runner.RunUntil(() => !GameGUI.instance.isPleaseWaitShown, 10f));
            Assert.Equal("Offline", Boot.Player.Title);
            Assert.Equal("Offline", Player.instance.villageTitle);

            // The server answers a packet with an unknown method with an error, which sets
            // _criticalErrorFlag and shows the message box.
            Game.network.SendPacket(new GameNetworkPacket("no_such_method"));
            Assert.True(Runner.RunUntil(() => Field<MessageBox>(GameGUI.instance, "_messageBox").gameObject.activeSelf, 10f));
            Assert.True(Field<bool>(Game.network, "_criticalErrorFlag"));
            // After the critical error the send queue stops, so this second rename must never
            // reach the server as a set_title with Later.
            Game.controller.OnVillageRename("Later");
            Runner.RunFrames(30);
            Assert.DoesNotContain(Boot.Server.ReceivedOf("set_title"), r => r.PlayerId == Boot.Player.Id && (string)r.Packet["title"] == "Later");
        }

        // O4: an answer without the "response" field also ends in the critical error box.
        [Fact]
        public void O4_AnswerWithoutResponseEndsInCriticalError()
        {
            Boot.Home();
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once
            // so that HttpListener can take the same port.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // This serves a single request with a JSON body that has an error field but no
            // response field.
            System.Threading.Tasks.Task.Run(() =>
            {
                var ctx = listener.GetContext();
                byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"error\":\"maintenance\"}");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
            string host = Environment.GetEnvironmentVariable("UNITY_WWW_HOST");
            Environment.SetEnvironmentVariable("UNITY_WWW_HOST", "http://127.0.0.1:" + port);
            try
            {
                Game.controller.OnVillageRename("Offline");
                Assert.True(Runner.RunUntil(() => Field<bool>(Game.network, "_criticalErrorFlag"), 10f));
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_WWW_HOST", host);
                // The listener is closed in finally whether or not the request came in.
                listener.Close();
            }
        }

        // O6: a shield the server holds shows on the top panel after a reload and goes when its time is over.
        [Fact]
        public void O6_ShieldRunsOutOnTime()
        {
            Boot.Home();
            var player = Boot.Player;
            // The shield ends 60 s after the server's current time. It is written under the lock
            // so the reload below receives it.
            lock (Boot.Server.Lock) { player.ShieldId = 1; player.ShieldEnd = Boot.Server.World.Now + 60; }
            Game.instance.Restart();
            // This waits for this player's second load, because the first came from Boot.Home, and
            // for a home simulation that has its mediator.
            Assert.True(Runner.RunUntil(() => Boot.Server.ReceivedOf("load").Count(r => r.PlayerId == player.Id) == 2 && Boot.Simulation is HomeSimulation && Boot.Simulation.mediator != null, 20f));
            var home = (HomeSimulation)Boot.Simulation;
            var panel = Field<GameplayGUIContainer>(GameGUI.instance, "_gameplayGUIContainer").Home.shield;
            Assert.True(home.isShieldActive);
            Assert.Equal(1, panel.ShieldData.shield.id);
            // Stepping 70 s passes the shield's 60 s end, and two more frames let the home and the
            // panel react: the shield turns inactive and the panel drops its data.
            Runner.Step(70f);
            Runner.RunFrames(2);
            Assert.False(home.isShieldActive);
            Assert.Null(panel.ShieldData);
        }

        // O7: after load the game tags the push user and sends the push id to the server.
        [Fact]
        public void O7_PushTagSentAfterLoad()
        {
            Boot.Home();
            // The game sends set_tag with the tag name onesignal_user_id, and the server keeps
            // GlobalParams.OneSignalUserId as the player's tag.
            Assert.True(Received("set_tag", p => (string)p["tag"] == "onesignal_user_id"));
            Assert.Equal(GlobalParams.OneSignalUserId, Boot.Player.Tag);
            // The push user_id tag is the player id with an fb: prefix.
            Assert.Equal("fb:" + Boot.Player.Id, OneSignal.Tags["user_id"]);
        }

        // O3: back from a short pause the session goes on; after more than 300 s away the game reloads.
        [Fact]
        public void O3_ReloadAfterALongPause()
        {
            Boot.Home();
            string id = Boot.Player.Id;
            // A 60 s pause stays under the 300 s limit, so resuming must not send a second load.
            Runner.ApplicationPause(true);
            Runner.Step(60f);
            Runner.ApplicationPause(false);
            Runner.RunFrames(30);
            Assert.Equal(1, Boot.Server.ReceivedOf("load").Count(r => r.PlayerId == id));
            Runner.ApplicationPause(true);
            // A 301 s pause is one second past the limit, so resuming sends a second load and a
            // new home starts.
            Runner.Step(301f);
            Runner.ApplicationPause(false);
            Assert.True(Runner.RunUntil(() => Boot.Server.ReceivedOf("load").Count(r => r.PlayerId == id) == 2 && Boot.Simulation is HomeSimulation && Boot.Simulation.mediator != null, 20f));
        }

        private static IMediator Mediator
        {
            // This is null while no simulation runs, as during the intro.
            get { return Boot.Simulation == null ? null : Boot.Simulation.mediator; }
        }

        // T1: a new player sees the intro, then the first tutorial battle on location "1" loads.
        [Fact]
        public void T1_IntroLeadsToTheFirstBattle()
        {
            BootTutorial(Phase.Intro);
            Assert.True(IntroController.Instance.gameObject.activeSelf);
            // During the intro no mediator exists yet. The first battle mediator appears once the
            // intro ends, with no input from the test.
            Assert.Null(Mediator);
            Assert.True(Runner.RunUntil(() => Mediator is global::Simulation.Tutorial.TutorialBattle1Mediator, 30f));
            Assert.False(IntroController.Instance.gameObject.activeSelf);
            Assert.Equal(Phase.Battle1, Tutorial().phase);
            Assert.True(Received("get_map_location", p => (string)p["locid"] == "1"));
        }

        // T2: one tap on the marked spot starts the scripted battle; it is won, location "1" is
        // completed on the server and OK leads home to the village rename.
        [Fact]
        public void T2_FirstTutorialBattle()
        {
            BootTutorial(Phase.Battle1);
            Assert.True(Runner.RunUntil(() => Mediator is global::Simulation.Tutorial.TutorialBattle1Mediator, 30f));
            Runner.RunFrames(10);
            // Cell 30,45 is the marked spot in the first tutorial battle, and a single tap there
            // must send battle_start.
            Tap(30, 45);
            Assert.True(Received("battle_start"));
            Assert.True(Runner.RunUntil(() => WindowManager.Instance.ActiveWindow is FinishBattlePanelsContainer, 60f));
            // The server already stores location 1 as 3|0|0|0|0 when the finish panel shows,
            // before OK is pressed.
            Assert.Equal("3|0|0|0|0", Boot.Player.Locations["1"]);
            OkFinishPanel();
            Assert.True(Runner.RunUntil(() => Mediator is Assets.Scripts.Simulation.Tutorial.TutorialHomeMediator, 20f));
            Assert.Equal(Phase.RenameVillage, Tutorial().phase);
            Assert.IsType<VillageRenameBox>(WindowManager.Instance.ActiveWindow);
        }


        // A returning tutorial player: the tutorial resumes from the progress the server holds.
        private static void ResumeTutorialWith(Action<GameServer.PlayerState> progress, Phase phase)
        {
            // Booting into Battle1 first creates a tutorial player on the server. Its progress is
            // then rewritten under the lock, and the restart loads it.
            BootTutorial(Phase.Battle1);
            Assert.True(Runner.RunUntil(() => Mediator is global::Simulation.Tutorial.TutorialBattle1Mediator, 30f));
            lock (Boot.Server.Lock) progress(Boot.Player);
            Game.instance.Restart();
            Assert.True(Runner.RunUntil(() => Tutorial().phase == phase && Mediator is Assets.Scripts.Simulation.Tutorial.TutorialHomeMediator, 30f));
            // A few extra frames pass before the caller reads the active window.
            Runner.RunFrames(5);
        }

        // T3: the village gets its name in the rename box, then the tutorial home leads to mission 1;
        // other buttons are turned away.
        [Fact]
        public void T3_TutorialHomePhases()
        {
            // With location 1 won but no title set, the tutorial resumes in the rename phase with
            // VillageRenameBox open.
            ResumeTutorialWith(p => p.Locations["1"] = "3|0|0|0|0", Phase.RenameVillage);
            var box = Assert.IsType<VillageRenameBox>(WindowManager.Instance.ActiveWindow);
            Field<UnityEngine.UI.InputField>(box, "_inputName").text = "Oakvale";
            // Pressing OK sends set_title with the typed name, and the tutorial then moves on to
            // Mission1.
            Field<UnityEngine.UI.Button>(box, "_buttonOk").onClick.Invoke();
            Assert.True(Received("set_title", p => (string)p["title"] == "Oakvale"));
            Assert.True(Runner.RunUntil(() => Tutorial().phase == Phase.Mission1 && Mediator is Assets.Scripts.Simulation.Tutorial.TutorialHomeMediator, 20f));
            Assert.Equal("Oakvale", Boot.Player.Title);

            var gui = Field<GameplayGUIContainer>(GameGUI.instance, "_gameplayGUIContainer").Home;
            // In Mission1 the battle button opens no window, while the missions button opens
            // MissionsPanel.
            gui.HandlerClickButtonBattle();
            Assert.Null(WindowManager.Instance.ActiveWindow);
            gui.HandlerClickButtonMissions();
            Assert.IsType<GUI.Missions.MissionsPanel>(WindowManager.Instance.ActiveWindow);
        }

        // T4: with both missions done and an army, the attack leads to location "2"; the won battle
        // finishes the tutorial and home starts with billing, discounts and proposals.
        [Fact]
        public void T4_SecondTutorialBattleFinishesTheTutorial()
        {
            // Location 1 won, a title, both missions complete and 20 elf_l01 units together make
            // the tutorial resume at PreBattle2.
            ResumeTutorialWith(p =>
            {
                p.Locations["1"] = "3|0|0|0|0";
                p.Title = "Oakvale";
                p.Missions["1"] = p.Missions["2"] = "complete";
                p.Units["elf_l01"] = 20;
            }, Phase.PreBattle2);
            Field<GameplayGUIContainer>(GameGUI.instance, "_gameplayGUIContainer").Home.HandlerClickButtonBattle();
            Assert.NotNull(WindowManager.Instance.ActiveWindow);
            // Opening the attack maps and picking world map item 2 through GUI events loads the
            // second tutorial battle and requests location 2.
            GUIEventAggregator.ClickAttackMapsButton.Push(Assets.Scripts.Utils.GameEvents.GameEventArgs.Empty);
            GUIEventAggregator.ClickWorldMapItem.Push(new Assets.Scripts.Utils.GameEvents.GameEventArgs<WorldMapItem>(WorldMap.instance.GetWorldItemById("2")));
            Assert.True(Runner.RunUntil(() => Mediator is Assets.Scripts.Simulation.Tutorial.TutorialBattle2Mediator, 30f));
            Assert.True(Received("get_map_location", p => (string)p["locid"] == "2"));
            Runner.RunFrames(10);
            // Cell 45,31 is tapped twenty times, three frames apart, so the scripted battle can
            // play out to its finish panel.
            for (int i = 0; i < 20; i++) { Tap(45, 31); Runner.RunFrames(3); }
            Assert.True(Runner.RunUntil(() => WindowManager.Instance.ActiveWindow is FinishBattlePanelsContainer, 60f));
            // The tutorial_complete count and the uninitialized billing are read before OK. The
            // checks after it then show that leaving this battle sends one more tutorial_complete
            // and initializes billing.
            int completes = AppsFlyer.Events.Count(e => e.Key == "tutorial_complete");
            Assert.False(Field<bool>(Singleton<Billing.BillingManager>.Instance, "_initialized"));
            OkFinishPanel();
            Assert.True(Runner.RunUntil(() => Mediator is HomeMediator && !(Mediator is Assets.Scripts.Simulation.Tutorial.TutorialHomeMediator), 20f));
            Assert.True(Game.instance.Simulator.IsTutorialFinihed);
            // Location 2 must hold a result other than the all-zero string once the tutorial is
            // finished.
            Assert.NotEqual("0|0|0|0|0", Boot.Player.Locations["2"]);
            Assert.Equal(completes + 1, AppsFlyer.Events.Count(e => e.Key == "tutorial_complete"));
            Assert.True(Field<bool>(Singleton<Billing.BillingManager>.Instance, "_initialized"));
        }
    }
}
