/*
 * Signs the player in through the Facebook SDK, then sends the game server an "init" packet
 * carrying the Facebook uid and access token. Control runs as a chain of callbacks. Init stores
 * the delegates and initializes the SDK if needed, FbInitialized logs in if needed, FbLoggedIn
 * fetches the user's profile, and InitGameApi sends the packet and parses the response. The
 * logged-in Facebook id must equal the connector's stored SocialUserId. A mismatch, SDK error,
 * cancellation or parse exception goes to Error, which logs and calls the error delegate, while
 * success calls the complete delegate.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using LitJson;
using Scripts.Social;
using Social;
using UnityEngine;

namespace Loader.Processes.InitModes
{
    public class InitWithFacebook : IInitMode
    {
        private readonly ISocialConnector _socialConnectorFb;

        /// <summary>
        /// Set in FbLoggedIn before InitGameApi runs. InitGameApi reads its uid, so the two must
        /// stay in that order.
        /// </summary>
        private UserInfo _me;
        private Action _completeDelegate;
        private Action<string> _errorDelegate;

        public InitWithFacebook(ISocialConnector socialConnectorFb)
        {
            _socialConnectorFb = socialConnectorFb;
        }

        /// <summary>
        /// Returns at once; the outcome arrives later through the stored delegates.
        /// </summary>
        public void Init(Action completeDelegate, Action<string> errorDelegate)
        {
            _completeDelegate = completeDelegate;
            _errorDelegate = errorDelegate;

            // FbInitialized is also the completion callback of FB.Init, so both paths continue
            // identically. FB.Init is skipped when the SDK is already up.
            if (FB.IsInitialized)
            {
                FbInitialized();
            }
            else
            {
                FB.Init(FbInitialized);
            }
        }

        private void FbInitialized()
        {
            if (FB.IsLoggedIn)
            {
                FbLoggedIn();
            }
            else
            {
                var permissions = new List<string>
                {
                    "public_profile",
                    "email",
                    "user_friends",
                };

                // The checks run in order: SDK error, then cancellation, then that the login
                // result has a user_id equal to the id the connector stored. Logging in with a
                // different Facebook account than the stored one is rejected.
                FB.LogInWithReadPermissions(permissions, (result) =>
                {
					Debug.Log(result.RawResult);

                    if (!string.IsNullOrEmpty(result.Error))
                    {
                        Error("Facebook login error: " + result.Error);
                    }
                    else if (result.Cancelled)
                    {
                        Error("Facebook login cancelled");
                    }
                    else if (!result.ResultDictionary.ContainsKey("user_id") || (string)result.ResultDictionary["user_id"] != _socialConnectorFb.SocialUserId)
                    {
                        Error("Stored and logged fb user id are different");
                    }
                    else
                    {
                        FbLoggedIn();
                    }
                });
            }
        }

        private void FbLoggedIn()
        {
            // Asks the Graph API for id, names and a 100x100 picture. FacebookUserInfoFactory
            // turns the result dictionary into _me.
            var url = "/me?fields=id,first_name,last_name,picture.width(100).height(100)";
            
            FB.API(url, HttpMethod.GET, (result) =>
            {
				Debug.Log(result.RawResult);

                if (!string.IsNullOrEmpty(result.Error))
                {
                    Error("Facebook get self info error: " + result.Error);
                }
                else if (result.Cancelled)
                {
                    Error("Facebook get self info cancelled");
                }
                else
                {
                    var userInfoFactory = new FacebookUserInfoFactory();

                    _me = userInfoFactory.CreateUserInfo(result.ResultDictionary, true);

                    // The id is checked again here because the already-logged-in path in
                    // FbInitialized skips the login-result check.
                    if (_me.uid != _socialConnectorFb.SocialUserId)
                    {
                        Error("Stored and logged fb user id are different");
                    }
                    else
                    {
                        InitGameApi();
                    }
                }
            });
        }

        private void InitGameApi()
        {
            // Only exceptions while building or sending the packet are caught here; exceptions
            // thrown inside the response callback are caught within the callback.
            try
            {
                string uid = _me.uid;
                // Unlike InitWithUidAndAuth, the packet carries the SDK's current access token as
                // fb_token instead of a stored auth value.
                string fbToken = AccessToken.CurrentAccessToken.TokenString;
                string platform = Enum.GetName(typeof(RuntimePlatform), Application.platform);
                string version = Application.version;

                Debug.Log("Init with facebook uid: " + uid);

                GameNetworkPacket packet = new GameNetworkPacket("init");
                packet.AddField("uid", uid);
                packet.AddField("fb_token", fbToken);
                packet.AddField("platform", platform);
                packet.AddField("version", version);

                Singleton<GameNetwork>.Instance.SendPacket(packet, (sendedPacked, response) =>
                {
                    try
                    {
                        if (response.Keys.Contains("error"))
                        {
                            // This throw happens inside the response callback and is caught by the
                            // try around it, which reports it to Error.
                            throw new Exception((string) response["error"]);
                        }

                        // There is no ParseUidAndAuth call in this mode, so no uid/auth pair is
                        // written to PlayerPrefs.
                        InitResponseParser moduleParser = new InitResponseParser();

                        moduleParser.ParseSession(response);
                        moduleParser.ParseVersion(response);
                        moduleParser.ParseServerTime(response);
                        moduleParser.ParseConnectedSocials(response);
                    }
                    catch (Exception exception)
                    {
                        Error(exception.Message);
                        return;
                    }
                    
                    // Called outside the try, so an exception thrown by the complete delegate is
                    // not reported as an init error.
                    Complete();
                });
            }
            catch (Exception exception)
            {
                Error(exception.Message);
            }
        }

        private void Complete()
        {
            if (_completeDelegate != null)
            {
                _completeDelegate();
            }
        }

        /// <summary>
        /// Logs the message, then forwards it to the error delegate if one was given.
        /// </summary>
        private void Error(string errorMessage)
        {
            Debug.LogError(errorMessage);

            if (_errorDelegate != null)
            {
                _errorDelegate(errorMessage);
            }
        }
    }
}
