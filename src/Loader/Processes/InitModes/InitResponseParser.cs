/*
 * Reads fields of the server's init response and copies them into global game state and
 * PlayerPrefs. Each init mode creates a parser after its response arrives and calls the methods it
 * needs. The methods that require a field throw Exception when it is missing or malformed, and the
 * callers turn that message into their error callback. ParseSession also sets
 * GlobalParams.DEBUG_PLAYER_ID, the same field that InitModeFactory checks.
 */
using System;
using LitJson;
using Utils.JSON;
using Social;
using UnityEngine;

namespace Loader.Processes.InitModes
{
    public class InitResponseParser
    {
        public void CheckResponse(JsonData response)
        {
            if (response.Keys.Contains("error"))
            {
                throw new Exception((string) response["error"]);
            }
        }

        public void ParseSession(JsonData response)
        {
            string session = JSONHelper.GetStringParamAuto(response, "session");

            if (string.IsNullOrEmpty(session))
            {
                throw new Exception("Invalid session id");
            }

            // The split is at the first hyphen only, so session "abc-123-x" gives player id
            // "123-x". A session with no hyphen makes sessionArray[1] throw
            // IndexOutOfRangeException.
            string[] sessionArray = session.Split(new[] { '-' }, 2);
            string playerId = sessionArray[1];

            Game.network.sessionId = session;
            GlobalParams.DEBUG_PLAYER_ID = playerId;
        }

        public void ParseVersion(JsonData response)
        {
            string versionString = JSONHelper.GetStringParamAuto(response, "version");

            if (string.IsNullOrEmpty(versionString))
            {
                throw new Exception("Invalid version");
            }

            // The version needs at least five dot-separated parts. For "1.0.12.7.3", the library
            // version is 12, missions 7 and map 3. Fewer parts throw IndexOutOfRangeException, and
            // a non-numeric part throws FormatException.
            string[] versions = versionString.Split('.');

            GlobalParams.VERSION = versionString;
            GlobalParams.VERSION_LIBRARY = Int32.Parse(versions[2]);
            GlobalParams.VERSION_MISSIONS = Int32.Parse(versions[3]);
            GlobalParams.VERSION_MAP = Int32.Parse(versions[4]);
        }

        public void ParseServerTime(JsonData response)
        {
            // The int.MinValue default, like zero or any negative value, fails the check below, so
            // a missing server time is rejected.
            int serverTime = JSONHelper.GetIntParamAuto(response, "server_time", int.MinValue);

            if (serverTime <= 0)
            {
                throw new Exception("Invalid server time");
            }

            Game.time.Init(serverTime);
        }

        public void ParseConnectedSocials(JsonData response)
        {
            // A missing or non-array "connected_socials" is not an error: PlayerPrefs is left
            // untouched.
            if (!response.Keys.Contains("connected_socials") || !response["connected_socials"].IsArray)
            {
                return;
            }

            for (int i = 0; i < response["connected_socials"].Count; i++)
            {
                var data = (string)response["connected_socials"][i];
                var networkId = Singleton<SocialManager>.Instance.networkId;
                // Each entry has the form "network:uid". With networkId "fb", the entry "net:42"
                // stores "42" under the key "fb_net_uid". An entry without a colon throws
                // IndexOutOfRangeException.
                var data_arr = data.Split(':');
                var uid_network = data_arr[0];
                var uid = data_arr[1];

                PlayerPrefs.SetString(networkId + "_" + uid_network + "_uid", uid);
                PlayerPrefs.Save();
            }
        }

        public void ParseUidAndAuth(JsonData response)
        {
            string uid = JSONHelper.GetStringParamAuto(response, "uid", string.Empty);
            string auth = JSONHelper.GetStringParamAuto(response, "auth", string.Empty);

            if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(auth))
            {
                throw new Exception("Invalid response uid or auth not found");
            }

            // The pair is written under both the plain and the guest keys. The plain keys are the
            // ones InitModeFactory reads on the next start.
            string baseNetworkId = GlobalParams.BASE_NETWORK_ID;

			PlayerPrefs.SetString(baseNetworkId + "_uid", uid);
			PlayerPrefs.SetString(baseNetworkId + "_auth", auth);

			PlayerPrefs.SetString(baseNetworkId + "_guest_uid", uid);
			PlayerPrefs.SetString(baseNetworkId + "_guest_auth", auth);

			PlayerPrefs.Save();
        }
    }
}
