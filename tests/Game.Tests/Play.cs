using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Simulation;
using GUI.BottomContextMenu;
using LitJson;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Utils;
using Xunit;

namespace GameTests
{
    // What the player's hands do and what the tests look into, shared by the job tests.
    internal static class Play
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static FieldInfo FieldOf(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any);
                if (f != null) return f;
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        // A field of the object or of a base class, public or not.
        public static T Field<T>(object owner, string name)
        {
            return (T)FieldOf(owner, name).GetValue(owner);
        }

        public static void Set(object owner, string name, object value)
        {
            FieldOf(owner, name).SetValue(owner, value);
        }

        // Taps the field at the iso point: a finger on the screen there for a frame, lifted the next.
        public static void Tap(float x, float y)
        {
            Camera camera = Field<CameraController>(Game.instance, "_cameraController").Camera;
            Runner.PutFinger(0, camera.WorldToScreenPoint(IsoMath.isoToWorld2(x, y)));
            Runner.RunFrames(2);
        }

        // A plain tap on the field cell (x, y), at its middle.
        public static void Tap(int x, int y)
        {
            Tap(x + 0.5f, y + 0.5f);
        }

        // Clicks the bottom menu button of the action.
        public static void Click(FieldGUIPopupButtonData.ACTION_TYPE action)
        {
            Field<Cache<BottomContextMenuButton>>(GameGUI.Instance.bottomContextMenu, "_cacheOfButtons").ActiveItems
                .First(b => b.Data.actionType == action).HandlerButtonClick();
        }

        public static void Click(object owner, string button)
        {
            Field<Button>(owner, button).onClick.Invoke();
        }

        // Restarts the game, as a reload does, and runs until the home village is back.
        public static HomeSimulation Reload()
        {
            int homes = 0;
            Game.instance.Simulator.AfterSimulationStart += s => homes += s is HomeSimulation ? 1 : 0;
            Game.instance.Restart();
            Assert.True(Runner.RunUntil(() => homes == 1, 60f), "no home after the reload");
            return (HomeSimulation)Boot.Simulation;
        }

        // Runs frames until the server stand-in got a packet of the method (that matches) from the signed-in player.
        public static bool Received(string method, Func<JsonData, bool> match = null)
        {
            string player = Boot.Player.Id;
            return Runner.RunUntil(() => Boot.Server.ReceivedOf(method).Any(r => r.PlayerId == player && (match == null || match(r.Packet))), 10f);
        }

        public static JsonData Last(string method)
        {
            string player = Boot.Player.Id;
            return Boot.Server.ReceivedOf(method).Last(r => r.PlayerId == player).Packet;
        }

        private static readonly Dictionary<string, int> Seen = new Dictionary<string, int>();

        // Runs frames until the server stand-in got the next packet of the method from the signed-in player and
        // the game handled every reply; returns its content.
        public static JsonData Sent(string method, float seconds = 30f)
        {
            string key = Boot.Player.Id + method;
            int seen;
            Seen.TryGetValue(key, out seen);
            Func<List<GameServer.ReceivedPacket>> all = () => Boot.Server.ReceivedOf(method).Where(r => r.PlayerId == Boot.Player.Id).ToList();
            Assert.True(Runner.RunUntil(() => all().Count > seen, seconds), "no " + method);
            Runner.RunUntil(() => Field<object>(Game.network, "_activeRequest") == null && Field<List<GameNetworkPacket>>(Game.network, "_queue").Count == 0, 10f);
            Runner.RunFrames(3);
            Seen[key] = seen + 1;
            return all()[seen].Packet;
        }

        public static long Amount(string id)
        {
            return Game.inventory.GetItemById(id).value;
        }

        public static GameplayGUIHome Hud(HomeSimulation home)
        {
            return Field<GameplayGUIHome>(home.mediator, "_guiGameplay");
        }

        public static GameplayGUIHome HomeGui
        {
            get { return Field<GameplayGUIContainer>(GameGUI.instance, "_gameplayGUIContainer").Home; }
        }

        public static WindowManager Windows
        {
            get { return Singleton<WindowManager>.Instance; }
        }

        public static AbstractWindow ActiveWindow
        {
            get { return Singleton<WindowManager>.Instance.ActiveWindow; }
        }
    }
}
