using System;
using System.Collections.Generic;
using Scripts.Social;

namespace Social.Friends
{
    /// <summary>
    /// A source of the player's friends: Load fills the list and hands it to the delegate,
    /// GetAll returns it afterwards.
    /// </summary>
    public interface IFriendsProvider
    {
        void Load(Action<List<UserInfo>> loadCompleteDelegate);

        List<UserInfo> GetAll();
    }
}
