/*
 * Loads the player's friends from the Graph API friends edge and converts each entry with the
 * injected FacebookUserInfoFactory. Load starts a fresh list, and a local callback fills it from
 * the reply and then hands it to the caller's delegate; GetAll returns that same list afterwards.
 */
using System.Collections.Generic;
using Facebook.Unity;
using Scripts.Social;
using UnityEngine;
using LitJson;

namespace Social.Friends
{
public class FacebookFriendsProvider : IFriendsProvider
{
		private readonly FacebookUserInfoFactory _userInfoFactory;
        private List<UserInfo> _friends;

        public FacebookFriendsProvider(FacebookUserInfoFactory userInfoFactory)
        {
                _userInfoFactory = userInfoFactory;
        }

        public void Load(System.Action<List<UserInfo>> loadCompleteDelegate)
        {
                // Replaced before the request is sent, so GetAll returns an empty list while a
                // load is in flight and null before the first Load.
                _friends = new List<UserInfo>();
                FB.API(
                        "/me/friends?fields=id,first_name,last_name,picture.width(100).height(100)",
                        HttpMethod.GET,
                        InfoCallback
                );
                return;

                void InfoCallback(IGraphResult result)
                {
                        // Errors and cancellations are only logged; the delegate still runs with
                        // the list as it stands, empty for this load.
                        if (!string.IsNullOrEmpty(result.Error))
                        {
                                Debug.LogWarning("Facebook friends load error " + result.Error);
                        }
                        else if (result.Cancelled)
                        {
                                Debug.LogWarning("Facebook friends loading cancelled");
                        }
                        else
                        {
                                var dic = result.ResultDictionary;
                                if (dic.ContainsKey("data") && dic["data"] is List<object>)
                                {
                                        var friendList = (List<object>)dic["data"];
                                        for (var i = 0; i < friendList.Count; ++i)
                                        {
                                                var friend = (Dictionary<string, object>)friendList[i];
                                                // Every entry is passed to the factory with true as
                                                // the second argument.
                                                _friends.Add(_userInfoFactory.CreateUserInfo(friend, true));
                                        }
                                }
                        }

                        if (loadCompleteDelegate != null) {
                                loadCompleteDelegate.Invoke(_friends);
                        }
                }
        }

        public List<UserInfo> GetAll()
        {
                return _friends;
        }
}
}
