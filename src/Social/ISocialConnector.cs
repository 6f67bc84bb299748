using System;

namespace Social
{
    /// <summary>
    /// A social network account linked to the game account.
    /// </summary>
    public interface ISocialConnector
    {
        string SocialUserId { get; }

        bool IsSocialConnected { get; }

        string SocialNetwork { get; }

        void Connect(Action complete, Action<string> error);

        void Disconnect(Action complete, Action<string> error);
    }
}
