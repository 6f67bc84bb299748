// The start: does Unity's part (the main scene's Game object and the frame loop) and no more.
using System;
using Assets.Scripts.Simulation;
using UnityEngine;
using UnityEngine.StandIn;

public static class Program
{
    public static int Main()
    {
        var server = GameServer.StandInServer.Start(0);
        bool home = StartGame(server, 60f);
        server.Stop();
        Console.WriteLine(home ? "The home village is running." : "The home village did not start.");
        return home ? 0 : 1;
    }

    // Points the game at the server stand-in, creates the Game object as the main scene holds it and runs frames
    // until the home simulation starts or the time limit passes.
    public static bool StartGame(GameServer.StandInServer server, float seconds)
    {
        Environment.SetEnvironmentVariable("UNITY_WWW_HOST", server.BaseUrl);
        GlobalParams.URL_CHAT = server.ChatUrl;
        NewGame();

        bool home = false;
        Runner.RunUntil(() => Game.instance.Simulator != null, seconds);
        if (Game.instance.Simulator == null) return false;
        Game.instance.Simulator.AfterSimulationStart += simulation => home |= simulation is HomeSimulation;
        return Runner.RunUntil(() => home, seconds);
    }

    // The Game object as the main scene holds it: the input manager and the effect controller beside Game.
    public static void NewGame()
    {
        var game = new GameObject("Game");
        game.AddComponent<InputManager>();
        game.AddComponent<Effects.EffectController>();
        game.AddComponent<Game>();
    }
}
