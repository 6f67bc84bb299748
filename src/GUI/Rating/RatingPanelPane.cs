/*
 * One page-based view of the ratings list, used by both the players and clans tabs. It tracks the
 * page index and a loading flag: ShowPleaseWait sets the flag before a request, fillWithUsers or
 * fillWithClans clears it when rows arrive, and the scroll methods refuse to move while it is set.
 * Each fill empties the content, draws rows page*100 to page*100+99 of the held list, and may
 * append one more row for the player or clan when they rank beyond this page.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Utils;

namespace Gui.Rating
{
	public class RatingPanelPane : MonoBehaviour
	{
		public RatingPanel.RatingPanelTabType type;
		
		[SerializeField] public Transform _content;
		
		[SerializeField] private Text[] header;
		
		private uint _rank = 0;
		
		private uint _page = 0;
		
		private bool _loading = false;
		
		public void OnCreate()
		{
			// Headers are filled only when the array has the length expected for the tab type, 4
			// for players and 6 for clans; otherwise they stay as authored.
			if(type == RatingPanel.RatingPanelTabType.Users && header.Length == 4) {
				header[0].text = Strings.instance.Get("RATINGS_INDEX");
				header[1].text = Strings.instance.Get("RATINGS_VILLAGE_TITLE");
				header[2].text = Strings.instance.Get("RATING_LEVEL");
				header[3].text = Strings.instance.Get("RATING_SCORE");
			}
			
			if(type == RatingPanel.RatingPanelTabType.Clans && header.Length == 6) {
				header[0].text = Strings.instance.Get("RATINGS_INDEX");
				header[1].text = Strings.instance.Get("CLAN_WINDOW_SEARCH_HEADER_CLAN");
				header[2].text = Strings.instance.Get("CLAN_WINDOW_SEARCH_HEADER_MEMBERS_COUNT");
				header[3].text = Strings.instance.Get("CLAN_WINDOW_SEARCH_HEADER_RATING");
				header[4].text = Strings.instance.Get("CLAN_WINDOW_SEARCH_HEADER_MEMBERS_RATING");
				header[5].text = Strings.instance.Get("CLAN_WINDOW_SEARCH_HEADER_MEMBERS_LEVEL");
			}
		}
		
		public bool OnScrollRight() {
			if(IsLoading) {
				return false;
			}
			_page++;
			return true;
		}
		
		public bool OnScrollLeft() {
			if(IsLoading) {
				return false;
			}
			// _page is unsigned, so this check keeps it from wrapping below 0.
			if(_page <= 0) {
				return false;
			}
			_page--;
			return true;
		}
		
		public uint Page {
			get { return _page; }
		}
		
		public bool IsLoading {
			get { return _loading; }
		}
		
		public void ShowPleaseWait() {
			// Cleared again only by fillWithUsers or fillWithClans.
			_loading = true;
			GameGUI.instance.isPleaseWaitShown = true;
		}
		
		public const uint ITEMS_PER_PAGE = 100;
		
		public void fillWithUsers(List<UserListData> users, Cache<RatingUserEntry> prefabCache, int myRank, int myScore) {
			// Rows from the previous draw are handed back first, so they are reused rather than
			// added to.
			prefabCache.ReturnToCacheAll();
			_loading = false;
			GameGUI.instance.isPleaseWaitShown = false;
			
			// E.g. page 1 with 150 rows held draws indices 100 to 149, shown as 101 to 150.
			for(int i = (int)_page*100; i < (_page + 1) * ITEMS_PER_PAGE && i < users.Count; i++) {
				RatingUserEntry row = prefabCache.GetFromCache();
				row.transform.SetParent(_content.transform, false);
				row.gameObject.SetActive(true);
				UserListData user = users[i];
				
				row.Title.text = user.Title;
				row.Level.text = user.Level;
				row.Score.text = user.Score;
				row.Index.text = (i+1).ToString();
				
				// Highlights the row whose uid matches the logged-in viewer.
				row.SetMe(user.Uid == Singleton<Social.SocialManager>.Instance.viewerId);
			}
			
			// Adds the player's own row when they rank past this page: page 0 with rank 250 gives
			// 250 > 100, so a row with index 250 is appended; rank 50 on page 1 adds nothing.
			if(myRank > (_page+1)*ITEMS_PER_PAGE) {
				RatingUserEntry row = prefabCache.GetFromCache();
				row.transform.SetParent(_content.transform, false);
				row.gameObject.SetActive(true);
				
				row.Title.text = Player.instance.villageTitle;
				row.Level.text = Player.instance.level.ToString();
				row.Score.text = myScore.ToString();
				row.Index.text = myRank.ToString();
				row.SetMe(true);
			}	
		}
		
		public void fillWithClans(List<ClanListData> clans, Cache<RatingClanEntry> prefabCache, int myRank, int myScore) {
			prefabCache.ReturnToCacheAll();
			_loading = false;
			GameGUI.instance.isPleaseWaitShown = false;
			
			for(int i = (int)_page*100; i < (_page + 1) * ITEMS_PER_PAGE && i < clans.Count; i++) {
				RatingClanEntry row = prefabCache.GetFromCache();
				row.transform.SetParent(_content.transform, false);
				row.gameObject.SetActive(true);
				ClanListData clan = clans[i];
				
				row.Title.text = clan.Title;
				row.Level.text = clan.Level;
				row.Score.text = clan.Score;
				row.Index.text = (i+1).ToString();
				row.Members.text = clan.Members;
				row.MembersLevel.text = clan.TotalLevel;
				row.MembersScore.text = clan.TotalScore;
				
				// The null check comes first because the player may have no clan.
				row.SetMe(Singleton<global::Clans.ClansManager>.Instance.CurrentClan != null &&
					clan.Uid == Singleton<global::Clans.ClansManager>.Instance.CurrentClan.id);
			}
			
			// The same extra row as for players, built from the current clan's data, and only when
			// the player has a clan.
			if(Singleton<global::Clans.ClansManager>.Instance.CurrentClan != null && myRank > (_page+1)*ITEMS_PER_PAGE) {
				RatingClanEntry row = prefabCache.GetFromCache();
				row.transform.SetParent(_content.transform, false);
				row.gameObject.SetActive(true);
				
				row.Title.text = Singleton<global::Clans.ClansManager>.Instance.CurrentClan.name;
				row.Level.text = Singleton<global::Clans.ClansManager>.Instance.CurrentClan.level.ToString();
				row.Score.text = myScore.ToString();
				row.Index.text = myRank.ToString();
				row.Members.text = 
						Singleton<global::Clans.ClansManager>.Instance.CurrentClan.membersCount.ToString() + "/" +
						Singleton<global::Clans.ClansManager>.Instance.CurrentClan.membersMax.ToString();
				row.MembersLevel.text = Singleton<global::Clans.ClansManager>.Instance.CurrentClan.members_total_level.ToString();
				row.MembersScore.text = Singleton<global::Clans.ClansManager>.Instance.CurrentClan.members_total_morale.ToString();
				
				row.SetMe(true);
			}
		}
	}
}
