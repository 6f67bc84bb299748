/*
 * Supplies a fixed set of 20 made-up users synchronously, so friend screens can run without a
 * network. Load rebuilds the list on each call and invokes the delegate before returning; GetAll
 * returns null until Load has run.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Scripts.Social;
using UnityEngine;

namespace Social.Friends
{
	public class FakeFriendsProvider : IFriendsProvider
	{
		[CanBeNull] private List<UserInfo> _friends;

        public void Load(System.Action<List<UserInfo>> loadCompleteDelegate)
        {
            _friends = new List<UserInfo>();
			// The first six entries are GameUserInfo, so they count as app friends; the remaining
			// fourteen are plain UserInfo with isAppFriend false. Every avatar URL is null.
			_friends.Add(new GameUserInfo("1", "User", "One", null));
            _friends.Add(new GameUserInfo("2", "User", "Two", null));
            _friends.Add(new GameUserInfo("3", "User", "Three", null));
            _friends.Add(new GameUserInfo("4", "User", "Four", null));
            _friends.Add(new GameUserInfo("5", "User", "Five", null));
            _friends.Add(new GameUserInfo("9", "User", "Nine", null));
            _friends.Add(new UserInfo("user8", "Kilpfr", "DDadre", null));
            _friends.Add(new UserInfo("user9", "Daadbzc", "Refda", null));
            _friends.Add(new UserInfo("user10", "Koodd", "Fradvc", null));
            _friends.Add(new UserInfo("user11", "Roopfll", "Ljodadf", null));
            _friends.Add(new UserInfo("user12", "Jjjoohh", "DSwwscbad", null));
            _friends.Add(new UserInfo("user13", "Pondvk", "KGkhgkad", null));
            _friends.Add(new UserInfo("user14", "Dddaad", "Vface", null));
            _friends.Add(new UserInfo("user15", "Hgfrryv", "Feacz", null));
            _friends.Add(new UserInfo("user16", "Fryiop", "Pooldjae", null));
            _friends.Add(new UserInfo("user17", "Yopdds", "Vddaeec", null));
            _friends.Add(new UserInfo("user18", "Gloppd", "Cdaeba", null));
            _friends.Add(new UserInfo("user19", "Grttien", "Reaedgt", null));
            _friends.Add(new UserInfo("user20", "Zarttee", "Minffd", null));
            _friends.Add(new UserInfo("user21", "Allopha", "Xaddqrr", null));

            if (loadCompleteDelegate != null) {
                loadCompleteDelegate.Invoke(_friends);
            }
        }

        public List<UserInfo> GetAll()
        {
            return _friends;
        }
    }
}
