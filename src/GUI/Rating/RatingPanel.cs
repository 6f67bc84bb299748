/*
 * Runs the ratings window with a players tab and a clans tab, each backed by a RatingPanelPane and
 * a growing list of downloaded rows. OnCreate builds the title, tabs, panes and row caches, and
 * must run before OnShow, because OpenPane draws from those caches. OnShow empties both lists and
 * rewinds both panes to page 0. Tab clicks and the arrow buttons all end in OpenPane, which either
 * asks the server for the current page or redraws it from rows already held. Reply handlers splice
 * the page into the list, draw it, and keep the rank and score for later redraws.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LitJson;
using Utils;
using Utils.JSON;
using Network;
using Network.Packets;

namespace Gui.Rating
{
	public class RatingPanel : AbstractWindow 
	{
	
		public enum RatingPanelTabType
		{
			Users,
			Clans,
		}
		
		[SerializeField] RatingPanelTab[] _tabs;
		
		[SerializeField] private RatingPanelPane _usersPane;
		
		[SerializeField] private RatingPanelPane _clansPane;
		
		[SerializeField] private RatingUserEntry _userEntryPrefab;
		
		[SerializeField] private RatingClanEntry _clanEntryPrefab;
		
		[SerializeField] private WindowTitle _windowTitlePrefab;
		
		[Header("Cache")]
		
		[SerializeField] private RectTransform _cacheContainer;
		
		private WindowTitle _title;
		
		/// <summary>
		/// Rows of every page fetched so far, in order, 100 per page; the row at index i is shown
		/// with index i+1.
		/// </summary>
		List<UserListData> usersRatingData;
		
		List<ClanListData> clansRatingData;
		
		/// <summary>
		/// Set by OpenPane; the arrow handlers read it, so OpenPane must have run first.
		/// </summary>
		private RatingPanelPane currentPane;
		
		int playerRank;
		
		int playerScore;
		
		int clanRank;
		
		int clanScore;
		
		private Cache<RatingUserEntry> userListCache;
		
		private Cache<RatingClanEntry> clanListCache;
		
		public override void OnShow ()
		{
			usersRatingData = new List<UserListData>();
			clansRatingData = new List<ClanListData>();
			// Steps back until page 0, stopping early if the pane is still waiting on a request.
			while(_usersPane.OnScrollLeft()) {}
			while(_clansPane.OnScrollLeft()) {}
			
			foreach(RatingPanelTab tab in _tabs)
			{
				tab.selected = (tab.Type == RatingPanelTabType.Users);
			}
			
			OpenPane(RatingPanelTabType.Users);
			
			base.OnShow();
		}
		
		public override void OnCreate ()
		{	
			_title = Instantiate(_windowTitlePrefab) as WindowTitle;
			_title.transform.SetParent(transform, false);
			
			_title.Text = Strings.instance.Get("RATINGS_TITLE");
			_title.addCloseListener(HandlerCloseButtonClick);
			
			foreach(RatingPanelTab tab in _tabs)
			{
				tab.GetComponent<RatingPanelTab>().OnCreate(handlerTabClick);
			}
			
			_usersPane.OnCreate();
			_clansPane.OnCreate();
			
			userListCache = new Cache<RatingUserEntry>(_userEntryPrefab, _cacheContainer);
			clanListCache = new Cache<RatingClanEntry>(_clanEntryPrefab, _cacheContainer);
		}
		
		public void OnLeftClick() {
			if(currentPane.OnScrollLeft()) {
				// Reopens only when the page actually moved, which cannot happen on page 0 or
				// while a request is loading.
				OpenPane(currentPane.type);
			}
		}
		
		public void OnRightClick() {
			if(currentPane.OnScrollRight()) {
				OpenPane(currentPane.type);
			}
		}
		
		void handlerTabClick(RatingPanelTab obj)
		{
			Singleton<AudioManager>.Instance.PlayClick();
			foreach(RatingPanelTab tab in _tabs)
			{
				tab.selected = tab == obj;
			}
			
			OpenPane(obj.Type);
		}
		
		void OpenPane(RatingPanelTabType type)
		{
			if(type == RatingPanelTabType.Users) {
				_usersPane.gameObject.SetActive(true);
				_clansPane.gameObject.SetActive(false);
				
				// Fetches only when the held rows don't reach the end of this page: page 0 with
				// 100 rows gives 100 > 100, false, so it redraws; page 1 with 100 rows gives 200 >
				// 100 and asks the server. While loading, neither branch runs.
				if(!_usersPane.IsLoading && ( (_usersPane.Page+1) * 100 > usersRatingData.Count)) {
					userListCache.ReturnToCacheAll();
					_usersPane.ShowPleaseWait();
					Singleton<GameNetwork>.Instance.SendPacket(
						new GetRatings(_usersPane.Page, handlerUserRatingsReceived));
				}
				else if(!_usersPane.IsLoading) {
					_usersPane.fillWithUsers(usersRatingData, userListCache, playerRank, playerScore);
				}
				currentPane = _usersPane;
			}
			else {
				_usersPane.gameObject.SetActive(false);
				_clansPane.gameObject.SetActive(true);
				
				if(!_clansPane.IsLoading && ( (_clansPane.Page+1) * 100 > clansRatingData.Count)) {
					clanListCache.ReturnToCacheAll();
					_clansPane.ShowPleaseWait();
					Singleton<GameNetwork>.Instance.SendPacket(
						new GetClansRating(_clansPane.Page, handlerClansRatingReceived));
				}
				else if(!_clansPane.IsLoading) {
					_clansPane.fillWithClans(clansRatingData, clanListCache, clanRank, clanScore);
				}
				currentPane = _clansPane;
			}
		}
		
		void handlerClansRatingReceived(List<ClanListData> clansData, int myRank, int myScore) {
			// A page's reply replaces what is held from that page on.
			int from = Math.Min((int)_clansPane.Page * 100, clansRatingData.Count);
			// E.g. page 1 with 250 rows held: from is 100, rows 100 to 249 are dropped and the
			// reply is appended at index 100.
			clansRatingData.RemoveRange(from, clansRatingData.Count - from);
			clansRatingData.AddRange(clansData);
			_clansPane.fillWithClans(clansRatingData, clanListCache, myRank, myScore);
			// Kept so a later redraw from held rows, via OpenPane, still shows the extra own-clan
			// row.
			clanRank = myRank;
			clanScore = myScore;
		}
		
		void handlerUserRatingsReceived(List<UserListData> usersData, int myRank, int myScore) {
			int from = Math.Min((int)_usersPane.Page * 100, usersRatingData.Count);
			usersRatingData.RemoveRange(from, usersRatingData.Count - from);
			usersRatingData.AddRange(usersData);
			_usersPane.fillWithUsers(usersRatingData, userListCache, myRank, myScore);
			playerRank = myRank;
			playerScore = myScore;
		}
	}
}
