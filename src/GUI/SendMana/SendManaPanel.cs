/*
 * Shows a window inviting the player to send free mana to in-app friends. TryShowSendManaWindow
 * checks its guards, opens the window and passes the chosen friends to Initialize, which lays out
 * their avatars and counts the rest. The help button sends the request either through Facebook,
 * forwarding to the game server only after a successful app request, or straight to the server.
 * Sending clears the player's free-mana flag, so TryShowSendManaWindow returns early afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LitJson;
using Network;
using Network.Packets;
using Facebook.Unity;
using Scripts.Social;
using Utils;


namespace Gui.SendMana
{
	public class SendManaPanel : AbstractWindow
	{
		[SerializeField] private WindowTitle _titlePrefab;
		[SerializeField] private Text _textMessage;
		[SerializeField] private Text _moreTenFriendsText;
		[SerializeField] private SendManaPanelItem _prefabItem;
		[SerializeField] private RectTransform _container;
		[SerializeField] private RectTransform _containerCache;
		[SerializeField] private Button _btnHelp;
		[SerializeField] private Text _btnHelpText;	

		private Cache<SendManaPanelItem> _itemsCache;
		private List<UserInfo> friendsList;
		private WindowTitle _title;

		/// <summary>
		/// Guards Initialize and OnClose, so items are laid out and returned to the cache once per
		/// opening.
		/// </summary>
		public bool isShown { get; private set; }
		
		public override void OnCreate()
		{
			this._btnHelp.onClick.AddListener(this.handlerHelpClick);
			this._title = Instantiate(this._titlePrefab, base.transform, false);
			this._title.Text = Strings.Get("SEND_MANA_WINDOW_TITLE");
			this._title.addCloseListener(new UnityEngine.Events.UnityAction(base.HandlerCloseButtonClick));
			this._itemsCache = new Cache<SendManaPanelItem>(this._prefabItem, this._containerCache, true, false);
			this._textMessage.text = Strings.Get("SEND_MANA_TEXT");
			this._btnHelpText.text = Strings.Get("SEND_MANA_BUTTON_SEND_HELP");
			this.isShown = false;
		}
		
		public void Initialize(List<UserInfo> friends)
		{
			if (!this.isShown)
			{
				SendManaPanelItem sendManaPanelItem = null;
				for (int i = 0; i < friends.Count; i++)
				{
					sendManaPanelItem = this._itemsCache.GetFromCache();
					sendManaPanelItem.transform.SetParent(this._container, false);
					sendManaPanelItem.AvatarUrl = friends[i].avatarUrl;
					// Only GameUserInfo carries a level; other entries get no Level set here.
					if (friends[i] is GameUserInfo)
					{
						sendManaPanelItem.Level = (friends[i] as GameUserInfo).level;
					}
				}
				// The request targets every in-app friend, not only the ones drawn above.
				this.friendsList = Singleton<Social.SocialManager>.Instance.friendsList.GetInAppFriends();
				// E.g. 25 in-app friends with 10 shown gives 15, which replaces "{1}" in the text.
				int num = this.friendsList.Count - friends.Count;
				this.isShown = true;
				if (num > 0)
				{
					this._moreTenFriendsText.text = Strings.Get("SEND_MANA_EXTRA_FRIENDS").Replace("{1}", num.ToString());
					this._moreTenFriendsText.gameObject.SetActive(true);
				}
				else
				{
					this._moreTenFriendsText.gameObject.SetActive(false);
				}
			}
		}
		
		public override void OnClose()
		{
			if (this.isShown)
			{
				this._itemsCache.ReturnToCacheAll();
				this.isShown = false;
			}
		}
		
		private void handlerHelpClick()
		{
			Singleton<AudioManager>.Instance.PlayClick();
			Scripts.Social.SocialNetworkFB socialNetworkFB = Singleton<Social.SocialManager>.Instance.SocialNetworkFB;
			List<string> list = new List<string>();
			foreach (UserInfo userInfo in this.friendsList)
			{
				list.Add(userInfo.uid);
			}
			if (socialNetworkFB != null)
			{
				// The server packet waits for the Facebook callback; the window closes right away,
				// and friendsList stays set for that callback.
				socialNetworkFB.SendFreeManaRequest(list, new FacebookDelegate<IAppRequestResult>(this.fbAppRequestCallback));
			}
			else
			{
				this.sendNetworkPacket(list);
			}
			HandlerCloseButtonClick();
		}
		
		private void fbAppRequestCallback(IAppRequestResult result)
		{
			// A cancelled or failed request sends nothing, so the free-mana flag stays set.
			if (result.Cancelled || result.Error != null)
			{
				return;
			}
			List<string> list = new List<string>();
			foreach (UserInfo userInfo in this.friendsList)
			{
				list.Add(userInfo.uid);
			}
			this.sendNetworkPacket(list);
		}
		
		private void sendNetworkPacket(List<string> uids)
		{
			// Uids are comma-joined, e.g. "a" and "b" become "a,b".
			Game.network.SendPacket(new FriendsSendMana(string.Join(",", uids.ToArray())));
			Game.missions.OnManaSent();
			Player.instance.canSendFreeMana = false;
		}

		public static void TryShowSendManaWindow()
		{
			if (!Game.instance)
			{
				return;
			}
			if (!Player.instance.canSendFreeMana)
			{
				return;
			}
			if (Singleton<Social.SocialManager>.Instance.friendsList == null)
			{
				return;
			}
			// Asks for 10 random in-app friends; with none, the window is not opened.
			List<UserInfo> randomInAppFriends = Singleton<Social.SocialManager>.Instance.friendsList.GetRandomInAppFriends(10);
			if (randomInAppFriends.Count > 0)
			{
				SendManaPanel sendManaPanel = Singleton<WindowManager>.Instance.OpenWindow<SendManaPanel>(Singleton<PrefabsList>.Instance.sendManaPanel);
				sendManaPanel.Initialize(randomInAppFriends);
			}
		}
	}
}
