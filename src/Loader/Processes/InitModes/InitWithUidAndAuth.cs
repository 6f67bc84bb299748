/*
 * Resumes an existing player by sending "init" with a known uid and auth plus platform and
 * version. InitModeFactory supplies either the debug pair or the pair stored in PlayerPrefs. An
 * "error" key in the response goes to errorDelegate. Otherwise it parses session, version, server
 * time and connected socials, then calls completeDelegate. Exceptions while building or sending
 * the packet are also reported through errorDelegate.
 */
using System;
using UnityEngine;

namespace Loader.Processes.InitModes
{
    public class InitWithUidAndAuth : IInitMode
    {
        private readonly string _userId;
        private readonly string _auth;

        public InitWithUidAndAuth(string userId, string auth)
        {
            _userId = userId;
            _auth = auth;
        }

        public void Init(Action completeDelegate, Action<string> errorDelegate)
        {
            try
            {
                // Only the uid is logged, not the auth value.
                Debug.Log("Initializing api with uid: " + _userId);

                string platform = Enum.GetName(typeof (RuntimePlatform), Application.platform);
                string version = Application.version;

                GameNetworkPacket packet = new GameNetworkPacket("init");
                packet.AddField("uid", _userId);
                packet.AddField("auth", _auth);
                packet.AddField("platform", platform);
                packet.AddField("version", version);

                Singleton<GameNetwork>.Instance.SendPacket(packet, (packetSended, response) =>
                {
                    // The callback runs outside the try, so the error is reported here
                    // through errorDelegate.
                    if (response.Keys.Contains("error"))
                    {
                        if (errorDelegate != null)
                        {
                            errorDelegate((string) response["error"]);
                        }
                        return;
                    }

                    // There is no ParseUidAndAuth here, so the stored pair in PlayerPrefs is left
                    // unchanged.
                    InitResponseParser moduleParser = new InitResponseParser();

                    // These steps are outside any try. A missing or bad field throws out of the
                    // callback instead of reaching errorDelegate.
                    moduleParser.ParseSession(response);
                    moduleParser.ParseVersion(response);
                    moduleParser.ParseServerTime(response);
                    moduleParser.ParseConnectedSocials(response);
                    
                    if (completeDelegate != null)
                    {
                        completeDelegate();
                    }
                });
            }
            catch (Exception exception)
            {
                if (errorDelegate != null)
                {
                    errorDelegate(exception.Message);
                }
            }
        }
    }
}
