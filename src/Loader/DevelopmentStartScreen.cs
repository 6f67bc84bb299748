/*
 * Development launcher screen: it starts the game for a chosen network, optionally with a debug
 * player id and auth, or clears that network's stored login keys after a confirmation prompt.
 * Starting goes through OnGameStart, which raises GameStart with the network id.
 */
using UnityEngine;
using System;

namespace Loader
{
	public class DevelopmentStartScreen : MonoBehaviour
	{
		public Action<string> GameStart;

		/// <summary>
		/// The input must hold at least three '|'-separated parts, "network|uid|auth". With fewer
		/// parts the indexing throws before anything is stored.
		/// </summary>
		public void OnStartWithNetworkIdAndAuth (string idAndAuth)
		{
			string[] arr = idAndAuth.Split ('|');
			
			string baseNetworkId = arr [0];
			string uid = arr [1];
			string auth = arr [2];
			
			//save uid
			GlobalParams.DEBUG_PLAYER_ID = uid;
			GlobalParams.DEBUG_PLAYER_AUTH = auth;
			
			gameObject.SetActive (false);
			
			OnGameStart (baseNetworkId);
		}

		public void OnClear (string baseNetworkId)
		{
			// The screen is hidden while the prompt is shown and reactivated whether the user
			// confirms or cancels.
			gameObject.SetActive (false);

			GameGUI.Instance.MessagePromt("Подтверждаете полный сброс?",  
			                              () => {
				// The keys are prefixed with the network id, so clearing one network leaves the
				// others' stored logins intact.
				PlayerPrefs.DeleteKey (baseNetworkId + "_fb_uid");
				PlayerPrefs.DeleteKey (baseNetworkId + "_uid");
				PlayerPrefs.DeleteKey (baseNetworkId + "_auth");
				PlayerPrefs.Save ();

				gameObject.SetActive(true);
			}, () => {
				gameObject.SetActive(true);
			});
		}

		public void OnStartWithNetwork (string baseNetworkId)
		{
			OnGameStart (baseNetworkId);
		}

		/// <summary>
		/// With no subscriber to GameStart, starting does nothing beyond hiding the screen.
		/// </summary>
		virtual protected void OnGameStart (string baseNetworkId)
		{
			if (GameStart != null) {
				GameStart (baseNetworkId);
			}
		}
	}
}
