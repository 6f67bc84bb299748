/*
 * Asks the server to create a new player by sending an "init" packet with only platform and
 * version. From the response it stores the session, version, new uid/auth pair, server time and
 * connected socials, then calls completeDelegate. An "error" key in the response, or an exception
 * while building or sending the packet, is reported through errorDelegate.
 */
using System;
using UnityEngine;

namespace Loader.Processes.InitModes
{
    public class InitWithNewId : IInitMode
    {
        public InitWithNewId()
        {
        }

        public void Init(Action completeDelegate, Action<string> errorDelegate)
        {
            try
            {
                string platform = Enum.GetName(typeof (RuntimePlatform), Application.platform);
                string version = Application.version;

                GameNetworkPacket packet = new GameNetworkPacket("init");
                packet.AddField("platform", platform);
                packet.AddField("version", version);

                Singleton<GameNetwork>.Instance.SendPacket(packet, (packet1, response) =>
                {
                    InitResponseParser moduleParser = new InitResponseParser();

                    // The callback runs outside the try, so an error response is reported here
                    // through errorDelegate.
                    try
                    {
                        moduleParser.CheckResponse(response);
                    }
                    catch (Exception exception)
                    {
                        if (errorDelegate != null)
                        {
                            errorDelegate(exception.Message);
                        }
                        return;
                    }

                    // Only CheckResponse is guarded. The parse steps below report a missing or bad
                    // field by throwing out of this callback, not through errorDelegate.
                    moduleParser.ParseSession(response);
                    moduleParser.ParseVersion(response);
                    // Writes the new pair to PlayerPrefs. On the next start, InitModeFactory then
                    // chooses InitWithUidAndAuth unless debug credentials or a Facebook connection
                    // take priority.
                    moduleParser.ParseUidAndAuth(response);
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
