/*
 * Drives the Facebook sign-in sequence and turns Graph API replies into UserInfo records in a
 * FriendsList. Init stores the two callbacks and initializes the SDK if needed; OnInited then
 * calls FB.ActivateApp and either continues with an existing session or asks for read permissions.
 * A successful login leads to OnFBLogIn, which keeps the access token and requests the player's
 * own profile. HandlerUserInfoLoaded stores that profile as Me, registers this instance on the
 * SocialManager singleton and fires the success callback, while HandlerUserFriendsLoaded parses a
 * friends reply into the same FriendsList and publishes it there.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using Social;

namespace Scripts.Social {

public class SocialNetworkFB
{
	/// <summary>
	/// Set only by HandlerUserFriendsLoaded after a reply with no error or cancellation; read
	/// through isFriendsLoaded.
	/// </summary>
	private bool friendsListLoaded;
	private Action _initialized;
	private Action<string> _initializeError;

	public SocialNetworkFB()
	{
		accessToken = string.Empty;
		friendsList = new FriendsList();
		cancelled = false;
		error = false;
		friendsListLoaded = false;
	}

	public string accessToken { get; private set; }
	public bool cancelled { get; private set; }
	public bool error { get; private set; }
	public FriendsList friendsList { get; private set; }

	public void Init(Action initializedDelegate = null, Action<string> initializeErrorDelegate = null)
	{
		// The callbacks are overwritten on each Init call, so only the latest pair is invoked when
		// the chain finishes.
		_initialized = initializedDelegate;
		_initializeError = initializeErrorDelegate;

		if (!FB.IsInitialized)
		{
			FB.Init(OnInited, OnHideUnity);
		}
		else
		{
			OnInited();
		}
	}

	private void OnInited()
	{
		Debug.Log("OnInited");

		FB.ActivateApp();

		if (FB.IsLoggedIn) {
			OnFBLogIn ();
		} else {
			var perms = new List<string> ();
			perms.Add ("public_profile");
			perms.Add ("email");
			perms.Add ("user_friends");

			// The login result arrives in HandlerLoginComplete; the token and profile are fetched
			// only after it succeeds.
			FB.LogInWithReadPermissions(perms, HandlerLoginComplete);
		}
	}

	private void OnHideUnity(bool isGameShown)
	{

	}

	void OnFBLogIn()
	{
		if(AccessToken.CurrentAccessToken != null)
		{
			accessToken = AccessToken.CurrentAccessToken.TokenString;
		}

		FB.API(
			"/me?fields=id,first_name,last_name,picture.width(100).height(100)",
			HttpMethod.GET,
			HandlerUserInfoLoaded
		);
	}

	public void SendFreeManaRequest(List<string> uids, FacebookDelegate<IAppRequestResult> callback)
	{
		FB.AppRequest(
			message: Strings.Get("SEND_MANA_MESSAGE"),
			to: uids,
			callback: callback
		);
	}

	private void HandlerLoginComplete(IResult result)
	{
		// An error is checked before cancellation; both end the chain through the error callback,
		// but cancellation sets cancelled rather than error.
		if (!string.IsNullOrEmpty(result.Error))
		{
			error = true;
			Debug.LogError(result.Error);
			OnInitializeError(result.Error);
		}
		else if (result.Cancelled)
		{
			cancelled = true;
			Debug.LogWarning("FB login cancelled");
			OnInitializeError("FB login cancelled");
		}
		else
		{
			OnFBLogIn ();
		}
	}

	private void HandlerUserFriendsLoaded(IGraphResult result)
	{
		if (!string.IsNullOrEmpty(result.Error))
		{
			error = true;
			Debug.LogError(result.Error);
		}
		else if (result.Cancelled)
		{
			// Unlike the login step, a cancelled friends load sets error and fires no callback.
			error = true;
			Debug.LogWarning("FB friends info loading cancelled");
		}
		else
		{
			Debug.Log(result.RawResult);
			var dic = result.ResultDictionary;
			// Without a data list no friends are added, but the list is still marked loaded and
			// published.
			if (dic.ContainsKey("data") && dic["data"] is List<object>)
			{
				var friendList = (List<object>)dic["data"];
				for (var i = 0; i < friendList.Count; ++i)
				{
					var friend = (Dictionary<string, object>)friendList[i];
					// Missing fields get fixed placeholder strings, so a uid-less entry gets
					// "EmptyId" and a second such entry is rejected as a duplicate by AddFriend.
					var uid = !friend.ContainsKey("id") ? "EmptyId" : friend["id"].ToString();
					var firstName = !friend.ContainsKey("first_name") ? "EmptyFirstName" : friend["first_name"].ToString();
					var lastName = !friend.ContainsKey("last_name") ? "EmptyLastName" : friend["last_name"].ToString();
					var avatarUrl = string.Empty;
					if (friend.ContainsKey("picture") && friend["picture"] is Dictionary<string, object> && (friend["picture"] as Dictionary<string, object>)["data"] is Dictionary<string, object>)
					{
						var dataObj = (friend["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>;
						// The URL is taken when the picture is not flagged as a silhouette, or
						// when no silhouette flag is present; a silhouette leaves avatarUrl empty.
						if ((dataObj.ContainsKey("url") && !(bool)dataObj["is_silhouette"]) || !dataObj.ContainsKey("is_silhouette"))
						{
							avatarUrl = dataObj["url"] as string;
						}
					}

					friendsList.AddFriend(new GameUserInfo(uid, firstName, lastName, avatarUrl));
				}
			}

			friendsListLoaded = true;
			Singleton<SocialManager>.Instance.friendsList = friendsList;
		}
	}

	/// <summary>
	/// Errors here are flagged and reported through the error delegate.
	/// </summary>
	private void HandlerUserInfoLoaded(IGraphResult result)
	{
		if (!string.IsNullOrEmpty(result.Error))
		{
			error = true;
			Debug.LogError(result.Error);
			OnInitializeError(result.Error);
		}
		else if (result.Cancelled)
		{
			error = true;
			Debug.LogWarning("FB user info loading cancelled");
			OnInitializeError("FB user info loading cancelled");
		}
		else
		{
			Debug.Log(result.RawResult);
			var dic = result.ResultDictionary;
			var uid = !dic.ContainsKey("id") ? "EmptyId" : dic["id"].ToString();
			var firstName = !dic.ContainsKey("first_name") ? "EmptyFirstName" : dic["first_name"].ToString();
			var lastName = !dic.ContainsKey("last_name") ? "EmptyLastName" : dic["last_name"].ToString();
			var avatarUrl = string.Empty;
			if (dic.ContainsKey("picture") && dic["picture"] is Dictionary<string, object> && (dic["picture"] as Dictionary<string, object>)["data"] is Dictionary<string, object>)
			{
				var dataObj = (dic["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>;
				if ((dataObj.ContainsKey("url") && !(bool)dataObj["is_silhouette"]) || !dataObj.ContainsKey("is_silhouette"))
				{
					avatarUrl = dataObj["url"] as string;
				}
			}

			// The player's own record is added with isAppFriend false and also counts toward
			// FriendsTotal.
			friendsList.AddMe(new UserInfo(uid, firstName, lastName, avatarUrl, false));
			Singleton<SocialManager>.Instance.SocialNetworkFB = this;

            OnInitialied();
		}
	}
	
	public UserInfo user { get { return friendsList.Me; } }
	/// <summary>
	/// Ready only when the SDK is initialized, a session exists and the profile reply has produced
	/// Me.
	/// </summary>
	public bool isReady { get { return FB.IsInitialized && FB.IsLoggedIn && user != null; } }
	public bool isFriendsLoaded { get { return friendsListLoaded; } }

	private void OnInitialied()
	{
		if (_initialized != null)
		{
			_initialized.Invoke();
		}
	}

	private void OnInitializeError(string error)
	{
		if (_initializeError != null)
		{
			_initializeError.Invoke(error);
		}
	}
}

}
