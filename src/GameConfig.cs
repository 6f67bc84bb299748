using UnityEngine;
using GUI;
using UnityEngine.SceneManagement;
using Utils;
using Common;
using Utils.Json;
using LitJson;
using Assets.Scripts.Simulation.Home;
using Assets.Scripts.Utils.Logging;
using Data;
using Analytics;
using Effects;
using Network.Packets;
using GUI.Preloader;
using GUI.PopUps.Gems;
using Utils.NTP;
using Visitors;

/// <summary>
/// This class declares no members.
/// </summary>
public class GameConfig
{
}
