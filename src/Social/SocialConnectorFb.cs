/*
 * Links the current game account to a Facebook account through the game server. Connect runs the
 * SocialNetworkFB sign-in, then sends the Facebook uid and token in a ConnectToFb packet; the
 * reply decides whether the link is stored, a confirmation dialog is shown or the error callback
 * runs. Disconnect either clears the stored id locally or asks the server to unlink, using the
 * base account credentials saved in PlayerPrefs.
 */
using System;
using UnityEngine;
using Utils.JSON;
using Network.Packets;
using Scripts.Social;

namespace Social
{
	public class SocialConnectorFb : SocialConnector
	{
		public SocialConnectorFb(string baseNetwork) :
			base(baseNetwork, "fb", "Facebook")
		{
		}

		public override void Connect(Action complete, Action<string> error)
		{
			SocialNetworkFB snfb = new Scripts.Social.SocialNetworkFB();
			snfb.Init(
				() =>
				{
					string snUid = snfb.user.uid;
					string snAccessToken = snfb.accessToken;
					// The first attempt is sent with confirm 0; the dialog paths resend with 1 or
					// 2.
					ConnectImpl(snUid, snAccessToken, 0, complete, error);
				},
				errorMessage =>
				{
					if (error != null)
					{
						error.Invoke(errorMessage);
					}
				});
		}

		private void ConnectImpl(string socialUserId, string accessToken, int confirm, Action complete, Action<string> error)
		{
			var connectToFb = new ConnectToFb(accessToken, socialUserId, confirm);
			Singleton<GameNetwork>.Instance
				.SendPacket(
					connectToFb,
					(packet, response) =>
					{
						Debug.LogWarning("Connect to FB response received " + response.ToJson());
						var result = JSONHelper.GetStringParamAuto(response, "result", null);
						if (result == "ok")
						{
							Singleton<Game>.Instance.Analytics.TrackFacebookConnect();

							// The uid is persisted only on "ok"; with confirm 2 the game is
							// restarted before complete is invoked.
							SocialUserId = socialUserId;
							if (confirm == 2)
							{
								Singleton<Game>.Instance.Restart();
							}
							if (complete != null)
							{
								complete.Invoke();
							}
						}
						else if (result == "ERR101")
						{
							// ERR101 opens a choice whose first two answers resend the same uid
							// and token with confirm 1 or 2.
							GameGUI.Instance.ConfirmAccountConnection(
								Strings.Get("CONFIRM_ACCOUNT_CONNECTION_TEXT"),
								() => ConnectImpl(socialUserId, accessToken, 1, complete, error),
								() => ConnectImpl(socialUserId, accessToken, 2, complete, error),
								() => {
									// Cancelling reports the outcome through error.
									if (error != null)
									{
										error.Invoke("Social account connection cancelled");
									}
								});
						}
						else if (error != null)
						{
							var errorResult = JSONHelper.GetStringParamAuto(response, "error", null);
							// Missing fields become empty strings, so a reply carrying neither
							// still produces a message starting with "Connect error".
							error.Invoke("Connect error " + (result ?? string.Empty) + " " + (errorResult ?? string.Empty));
						}
					});
		}

		public override void Disconnect(Action complete, Action<string> error)
		{
			try
			{
				// When the stored id equals SocialManager.viewerId, only the local id is cleared
				// and no packet is sent.
				if (SocialUserId == Singleton<SocialManager>.Instance.viewerId)
				{
					SocialUserId = null;
					if (complete != null)
					{
						complete.Invoke();
					}
					return;
				}

				var baseRootUid = PlayerPrefs.GetString(GlobalParams.BASE_NETWORK_ID + "_uid");
				var baseRootAuth = PlayerPrefs.GetString(GlobalParams.BASE_NETWORK_ID + "_auth");

				var disconnectFromFb = new DisconnectFromFb(SocialUserId, baseRootUid, baseRootAuth);
				Singleton<GameNetwork>.Instance
					.SendPacket(
						disconnectFromFb,
						(packet, response) =>
						{
							var result = JSONHelper.GetStringParamAuto(response, "result", null);
							if (result == "ok")
							{
								SocialUserId = null;
								if (complete != null)
								{
									complete.Invoke();
								}
							}
							else if (error != null)
							{
								var errorResult = JSONHelper.GetStringParamAuto(response, "error", null);
								error.Invoke("Disconnect error " + (result ?? string.Empty) + " " + (errorResult ?? string.Empty));
							}
						});
			}
			catch (Exception e)
			{
				// Exceptions thrown during this call are reported as their message; with a null
				// error delegate, failures here go unreported.
				if (error != null)
				{
					error.Invoke(e.Message);
				}
			}
		}
	}
}
