/*
 * Chooses how the client identifies itself to the game server at startup and returns the matching
 * init strategy. GetInitMode checks three sources in a fixed priority. First come debug
 * credentials from GlobalParams, then a Facebook connector that reports itself connected, then a
 * uid/auth pair stored in PlayerPrefs under keys prefixed with the base network id. If none of
 * these applies, it falls back to asking the server for a new id. A credential source counts only
 * when both of its values are non-empty.
 */
using Social;
using UnityEngine;

namespace Loader.Processes.InitModes
{
    public class InitModeFactory
    {
        private readonly string _baseNetworkId;
        private readonly ISocialConnector _socialConnectorFb;

        public InitModeFactory(string baseNetworkId, ISocialConnector socialConnectorFb)
        {
            _baseNetworkId = baseNetworkId;
            _socialConnectorFb = socialConnectorFb;
        }

        /// <summary>
        /// The order matters. Debug credentials win even when Facebook is connected, and stored
        /// PlayerPrefs credentials are used only when Facebook is not connected.
        /// </summary>
        public IInitMode GetInitMode()
        {
             if (IsDebugUserIdAndAuthExists)
            {
                return new InitWithUidAndAuth(DebugUserId, DebugAuth);
            }

            if (IsFacebookConnected)
            {
                return new InitWithFacebook(_socialConnectorFb);
            }

            if (IsUserIdAndAuthExists)
            {
                return new InitWithUidAndAuth(UserId, Auth);
            }

            return new InitWithNewId();
        }

        private bool IsDebugUserIdAndAuthExists
        {
            get { return !string.IsNullOrEmpty(DebugUserId) && !string.IsNullOrEmpty(DebugAuth); }
        }

        private string DebugUserId
        {
            get { return GlobalParams.DEBUG_PLAYER_ID; }
        }

        private string DebugAuth
        {
            get { return GlobalParams.DEBUG_PLAYER_AUTH; }
        }

        private bool IsFacebookConnected
        {
            get { return _socialConnectorFb != null && _socialConnectorFb.IsSocialConnected; }
        }

        private bool IsUserIdAndAuthExists
        {
            get { return !string.IsNullOrEmpty(UserId) && !string.IsNullOrEmpty(Auth); }
        }

        private string UserId
        {
            // With base network id "fb", this reads the key "fb_uid".
            // InitResponseParser.ParseUidAndAuth writes the same key.
            get { return PlayerPrefs.GetString(_baseNetworkId + "_uid"); }
        }

        private string Auth
        {
            get { return PlayerPrefs.GetString(_baseNetworkId + "_auth"); }
        }
    }
}
