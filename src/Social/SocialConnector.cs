/*
 * Base for social account connectors, holding the network names and the linked social user id,
 * which is read from PlayerPrefs on construction and written back on every change. Subclasses
 * supply Connect and Disconnect.
 */
using System;
using UnityEngine;
using Utils.JSON;

namespace Social
{
	public abstract class SocialConnector : ISocialConnector
	{
		private readonly string _baseNetwork;
		private readonly string _socialNetwork;
		private readonly string _name;
		private readonly string _socialUserIdPersistenceKey;
		private string _socialUserId;

		protected SocialConnector(string baseNetwork, string socialNetwork, string name)
		{
			_baseNetwork = baseNetwork;
			_socialNetwork = socialNetwork;
			_name = name;

			// For example, baseNetwork "dev" with social network "fb" gives the key "dev_fb_uid".
			_socialUserIdPersistenceKey = $"{_baseNetwork}_{_socialNetwork}_uid";
			_socialUserId = PlayerPrefs.GetString(_socialUserIdPersistenceKey);
		}

		public string SocialUserId
		{
			get { return _socialUserId; }
            set
            {
                // Each assignment saves PlayerPrefs at once; IsSocialConnected becomes true once a
                // non-empty id is stored.
                _socialUserId = value;
                PlayerPrefs.SetString(_socialUserIdPersistenceKey, _socialUserId);
                PlayerPrefs.Save();
            }
        }

		public bool IsSocialConnected
		{
			get { return !string.IsNullOrEmpty(SocialUserId); }
		}

		public string BaseNetwork
		{
			get { return _baseNetwork; }
		}

		public string SocialNetwork
		{
			get { return _socialNetwork; }
		}
		
		public string Name
		{
			get { return _name; }
		}

		public abstract void Connect(Action complete, Action<string> error);
		public abstract void Disconnect(Action complete, Action<string> error);
	}
}
