/*
 * Keeps the signed-in player and their social friends in one collection, indexed both in insertion
 * order and by uid. AddMe and AddFriend feed the same list and dictionary, so the player is also
 * counted in FriendsTotal; the in-app and not-in-app queries leave it out by reference. The random
 * pickers draw from those filtered lists without replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Scripts.Social
{
	public class FriendsList
	{
		private List<UserInfo> _friends;
		private Dictionary<string, UserInfo> _friendsById;
		private UserInfo _me;
		private int _friendsTotal;

		public UserInfo Me { get { return _me; } }
		public List<UserInfo> Friends { get { return _friends; } }
		public int FriendsTotal { get { return _friendsTotal; } }

		public FriendsList() {
			_me = null;
			_friends = new List<UserInfo>();
			_friendsById = new Dictionary<string, UserInfo>();
			_friendsTotal = 0;
		}

		public void AddFriend(UserInfo userInfo)
		{
			// Duplicate uids are rejected with a logged error, leaving the list, index and count
			// untouched.
			if (_friendsById.ContainsKey(userInfo.uid))
			{
				Debug.LogError("User with same UID already exists");
				return;
			}

			_friends.Add(userInfo);
			_friendsById[userInfo.uid] = userInfo;
			_friendsTotal++;
		}

		public void AddMe(UserInfo userInfo)
		{
			// This only logs: the new user is still passed to AddFriend and becomes Me even if one
			// was already set.
			if (_me != null) {
				Debug.LogError("'Me' user already specified");
			}

			AddFriend(userInfo);
			_me = userInfo;
		}

		public UserInfo GetByUid(string uid) {
			// Uses the dictionary indexer, so an unknown uid throws KeyNotFoundException rather
			// than returning null.
			return _friendsById[uid];
		}

		public List<UserInfo> GetInAppFriends()
		{
			List<UserInfo> result = new List<UserInfo>();
			for (int i = 0; i<_friendsTotal; i++) {
				if (_friends[i].isAppFriend && _friends[i] != _me) {
					result.Add(_friends[i]);
				}
			}

			return result;
		}

		public List<UserInfo> GetRandomInAppFriends(int length)
		{
			List<UserInfo> result = new List<UserInfo>();
			List<UserInfo> friends = GetInAppFriends();

			// Each pick removes the chosen entry from the working copy, so results are distinct;
			// with 5 candidates and length 8 the loop stops after 5, and a length of 0 or less
			// returns an empty list.
			while (result.Count < length && friends.Count > 0) {
				int randomIndex = Mathf.FloorToInt(friends.Count * UnityEngine.Random.value);
				result.Add(friends[randomIndex]);
				friends.RemoveAt(randomIndex);
			}

			return result;
		}

		public List<UserInfo> GetNotInAppFriends()
		{
			List<UserInfo> result = new List<UserInfo>();
			for (int i = 0; i<_friendsTotal; i++) {
				if (!_friends[i].isAppFriend && _friends[i] != _me) {
					result.Add(_friends[i]);
				}
			}

			return result;
		}

		public List<UserInfo> getRandomNotInAppFriends(int length)
		{
			List<UserInfo> result = new List<UserInfo>();
			List<UserInfo> friends = GetNotInAppFriends();

			while (result.Count < length && friends.Count > 0) {
				int randomIndex = Mathf.FloorToInt(friends.Count * UnityEngine.Random.value);
				result.Add(friends[randomIndex]);
				friends.RemoveAt(randomIndex);
			}

			return result;
		}
	}

}
