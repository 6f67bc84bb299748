/*
 * A loader Process that logs the client into the game server. OnStart picks an init mode through
 * InitModeFactory and points GameNetwork at the API URL for the base network id. It then runs the
 * mode. The mode's complete callback calls Done, and its error callback logs the message and calls
 * Error.
 */
using System;
using Loader.Processes.InitModes;
using Social;
using UnityEngine;

namespace Loader.Processes
{
	public class InitializeNetworkProcess : Process
	{
		public InitializeNetworkProcess() : base(1f)
		{
		}

		public override string Name
		{
			get
			{
				return "Network initializing";
			}
		}

		public override void OnStart()
		{
			string baseNetworkId = GlobalParams.BASE_NETWORK_ID;
			SocialConnectorFb socialConnectorFb = new SocialConnectorFb(baseNetworkId);
			InitModeFactory initModeFactory = new InitModeFactory(baseNetworkId, socialConnectorFb);
			IInitMode initMode = initModeFactory.GetInitMode();
			// This must run before initMode.Init so the packet goes to the configured URL. An
			// unsupported id throws ArgumentException from OnStart before any packet is sent.
			InitNetwork(baseNetworkId);

			initMode.Init(() =>
			{
				Done();
			}, (errorMessage) =>
			{
				Debug.LogError("Initialize network error: " + errorMessage);
				m_ProcessListenerResposeDelay = 3f;
				Error();
			});
		}

		private static void InitNetwork(string baseNetworkId)
		{
			switch (baseNetworkId)
			{
				// Each supported id sets both the API URL and the matching GlobalParams social
				// network.
				case "dev":
					Singleton<GameNetwork>.Instance.OnInit("https://dev.example/ef/apidev/api.php");
					GlobalParams.DEBUG_SOCIAL_NETWORK = GlobalParams.SocialNetwork.Dev;
					break;
				case "fb":
					Singleton<GameNetwork>.Instance.OnInit("https://fb.example/ef/apifb/api.php");
					GlobalParams.DEBUG_SOCIAL_NETWORK = GlobalParams.SocialNetwork.FB;
					break;
				default:
					throw new ArgumentException("Unsupported base network id: " + baseNetworkId);
			}
		}

		public override void OnUpdate()
		{
			Progress += (1f - Progress) / ProgressSpeed;
		}
	}
}
