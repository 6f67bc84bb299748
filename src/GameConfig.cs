/*
 * Declares GameConfig as a class with no fields or methods.
 */
using UnityEngine;
using GUI;
using UnityEngine.SceneManagement;
using Utils;
using LitJson;
using Data;
using Analytics;
using Effects;
using Network.Packets;

public class GameConfig
{
}
