/*
 * Collects the player's friends from a social provider, adds server game data for those who also
 * play the game, and then publishes the list to SocialManager before finishing. OnStart builds a
 * new FriendsList and picks a provider. It then chains two callbacks: the provider's load fills
 * the list, and LoadFriendsGameData requests data for app friends before running the completion
 * delegate. Progress creeps toward 1 on each update until Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Scripts.Social;

namespace Loader.Processes
{
    public class FriendsListLoadProcess : Process
    {
        private Social.Friends.IFriendsProvider _friendsProvider;
        private FriendsList _friendsList;

        public FriendsListLoadProcess()
            : base(1f)
        {
        }

        public override string Name
        {
            get { return "Getting Friends"; }
        }

        #region Overriden methods
        public override void OnStart()
        {
            _friendsList = new FriendsList();
            _friendsProvider = GetFriendsProvider();
            _friendsProvider.Load(friends =>
            {
                foreach (UserInfo friend in friends)
                {
                    _friendsList.AddFriend(friend);
                }

                LoadFriendsGameData(() =>
                {
                    Singleton<Social.SocialManager>.Instance.friendsList = _friendsList;
                    Done();
                });
            });
        }

        /// <summary>
        /// A logged-in and connected Facebook session takes priority. Otherwise the network id
        /// "dev" gets the fake provider and any other id gets NullFriendsProvider.
        /// </summary>
        private static Social.Friends.IFriendsProvider GetFriendsProvider()
        {
            var socialConnector = new Social.SocialConnectorFb(GlobalParams.BASE_NETWORK_ID);
            if (Facebook.Unity.FB.IsLoggedIn && socialConnector.IsSocialConnected)
            {
                return new Social.Friends.FacebookFriendsProvider(new Social.FacebookUserInfoFactory());
            }

            switch (GlobalParams.BASE_NETWORK_ID)
            {
                case "dev":
                    return new Social.Friends.FakeFriendsProvider();
                default:
                    return new Social.Friends.NullFriendsProvider();
            }
        }

        private List<string> GetInAppFriendsUids(IEnumerable<UserInfo> allFriends)
        {
            return allFriends.Where(friend => friend.isAppFriend).Select(friend => friend.uid).ToList();
        }

        private void LoadFriendsGameData(Action loadCompleteDelegate)
        {
            // The uids come from the provider's GetAll, not from the collection passed to the load
            // callback.
            List<string> inAppFriendsUids = GetInAppFriendsUids(_friendsProvider.GetAll());

            if (inAppFriendsUids.Count == 0)
            {
                loadCompleteDelegate();
            }
            else
            {
                // All uids go into one FriendsGetInfo request as a comma-joined string, e.g.
                // ["a","b"] becomes "a,b".
                string request = string.Join(",", inAppFriendsUids.ToArray());
                Singleton<GameNetwork>.Instance.SendPacket(new Network.Packets.FriendsGetInfo(request), (packet, response) =>
                {
                    // An error response skips the game data, and completion still runs so the
                    // process reaches Done.
                    if (response.Keys.Contains("error"))
                    {
                        loadCompleteDelegate();
                        return;
                    }

                    if (response.Keys.Contains("data") && response["data"].IsObject)
                    {
                        JsonData data = response["data"];
                        // Each key under data is a uid. Uids not in the list, or whose entry isn't
                        // a GameUserInfo, are skipped.
                        foreach (string uid in data.Keys)
                        {
                            var friend = _friendsList.GetByUid(uid) as GameUserInfo;
                            if (friend != null)
                            {
                                friend.parseDataObject(data[uid]);
                            }
                        }
                    }

                    loadCompleteDelegate();
                });
            }
        }

        public override void OnUpdate()
        {
            // Each tick closes 1/ProgressSpeed of the remaining gap. With ProgressSpeed 10,
            // progress goes 0, then 0.1, then 0.19, approaching 1 without reaching it.
            Progress += (1f - Progress)/ProgressSpeed;
        }
        #endregion
    }
}
