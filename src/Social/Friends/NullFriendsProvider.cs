/*
 * Provides an empty friends list: Load sets a new empty list and passes it straight to the
 * delegate, and GetAll returns null before the first Load.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Scripts.Social;
using UnityEngine;

namespace Social.Friends
{
	public class NullFriendsProvider : IFriendsProvider
	{
		[CanBeNull]
		private List<UserInfo> _friends;

		public void Load(System.Action<List<UserInfo>> loadCompleteDelegate)
		{
			_friends = new List<UserInfo>();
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
