/*
 * Keeps the client's view of the player's clan, of other clans and of any clan war, and turns
 * server replies into updates to that state and to the clans UI. Most actions follow one pattern:
 * a public method raises the wait overlay and sends a packet, and a handler receives the reply,
 * checks "result" or "data", updates the cached clan or war, lowers the overlay and refreshes the
 * clans panel or shows a message. Clans are cached by id in one dictionary, so the current clan,
 * search results and war opponents can share the same Clan objects. War state is a war id plus the
 * war details; the id is often set first and the details fetched afterwards. ParseClansData is the
 * entry point that rebuilds this state from a login or profile response.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Network.Packets;
using Utils.JSON;
using UnityEngine;
using System.Linq;
using Social;
using Data.Messages;


namespace Clans
{
	/// <summary>
	/// Shared singleton; every handler below writes to the same _currentClan, _clansById and war
	/// fields, so a reply arriving late still changes the state that is current at that moment.
	/// </summary>
	public class ClansManager : Singleton<ClansManager>
	{
		/// <summary>
		/// The cost of creating a clan, charged in coins by handlerCreateClan and
		/// handlerCreateClanResult.
		/// </summary>
		private static readonly Price CreatePrice = new Price ("coins", GlobalParams.CLAN_CREATE_PRICE);

		/// <summary>
		/// Icon ids from the profile's comma-separated list plus any added at run time; duplicates
		/// can build up, which IsIconUnlocked tolerates because it only checks for presence.
		/// </summary>
		readonly List<string> _clanUnlockedIcons = new List<string>();
		/// <summary>
		/// Cache of Clan objects by id, filled lazily by GetClanById and by clan creation, and
		/// pruned only when the player's own clan is disbanded.
		/// </summary>
		readonly Dictionary<string, Clan> _clansById = new Dictionary<string, Clan>();

		public ClansManager ()
		{
		}

		public bool clansEnabled {
			get {
				return true;
			}
		}

		/// <summary>
		/// Id of the war being tracked; it can be set before _clanWar is loaded, as in
		/// onClanWarAccepted and handlerNewChallengeReceived.
		/// </summary>
		string _clanWarId;
		ClanWarData _clanWar = null;

		public Clan CurrentClan {
			get{ return _currentClan;}
		}

		Clan _currentClan = null;


		/// <summary>
		/// Penalty fields set by setClanWarPenalty: the total penalty length, the seconds left when
		/// it was parsed, and the Unix second at which it ends.
		/// </summary>
		long _penaltyTime;
		long _penaltyTimeLeft;
		long _penaltyEndTime;

		public long ClanJoinTime {get; private set;}
		public long ClanLeaveTime {get; private set;}

		public void AddIconToUnlockedList(string icon)
		{
			_clanUnlockedIcons.Add (icon);
		}

		public bool IsIconUnlocked(string icon)
		{
			return _clanUnlockedIcons.IndexOf (icon) >= 0;
		}

		public bool ClanWarInProgress()
		{
			return _clanWar != null && _clanWar.isViewerInWar ();
		}

		public ClanWarData GetCurrentClanWar()
		{
			return _clanWar;
		}

		public string GetCurrentClanWarId()
		{
			return _clanWarId;
		}

		public void ClanWarFinished()
		{
			_clanWar = null;
			_clanWarId = null;
		}

		public Clan GetClanById(string id)
		{
			// Looks up the cache, or creates a placeholder named "#" plus the id and caches it, so
			// this method never returns null and later lookups get the same object.
			var clan = _clansById.ContainsKey(id) ? _clansById[id] : null;
			if (clan == null) {
				clan = new Clan ();
				clan.id = id;
				clan.name = "#" + clan.id;
				_clansById [clan.id] = clan;
			}
			return clan;
		}

		void parsePlayerProfile(JsonData profile)
		{
			// A boolean clan_id marks a player with no clan; only a non-boolean value is read as a
			// clan id.
			if (profile.Keys.Contains ("clan_id") && !profile ["clan_id"].IsBoolean) {
				var clan = GetClanById(JSONHelper.GetStringParam (profile, "clan_id"));
				clan.name = JSONHelper.GetStringParam (profile, "clan_name");
				clan.icon = JSONHelper.GetStringParam (profile, "clan_icon");
				_currentClan = clan;
				// Adds the viewer to the clan with the title, level, morale and role from the
				// profile, then requests full details with no callback so the member list gets
				// filled in.
				_currentClan.addMeOnStartup (SocialManager.Instance.viewerId,
				                             JSONHelper.GetStringParam (profile, "title"),
				                             JSONHelper.GetIntParamAuto(profile, "level", 0),
				                             JSONHelper.GetIntParamAuto(profile, "morale", 0),
				                             JSONHelper.GetStringParam (profile, "clan_role")
				);
				getClanDetails (clan.id, null);
			}
			// Join and leave times are read whether or not the player is in a clan.
			ClanJoinTime = JSONHelper.GetIntParam (profile, "clan_join_time");
			ClanLeaveTime = JSONHelper.GetIntParam (profile, "clan_leave_time");

			if (profile.Keys.Contains ("clan_unlocked_icons")) {
				// Icons are appended, not replaced, so parsing a second profile adds to the list
				// already held.
				_clanUnlockedIcons.AddRange (JSONHelper.GetStringParam (profile, "clan_unlocked_icons").Split (','));
			}
		}

		public void ParseClansData (JsonData response)
		{
			if (!clansEnabled)
				return;

			if (response.Keys.Contains ("profile")) {
				parsePlayerProfile (response ["profile"]);
			}

			// A non-empty war id means the same response also carries "clan_war_details";
			// setClanWar reads it with no further check.
			var warId = JSONHelper.GetStringParam (response, "clan_war");

			if (!string.IsNullOrEmpty (warId)) {
				setClanWar (warId, response ["clan_war_details"]);
			}

			// Penalty data arrives as one '|'-separated string parsed by setClanWarPenalty.
			var warPenaltyData = JSONHelper.GetStringParam (response, "clan_war_penalty");
			if (!string.IsNullOrEmpty (warPenaltyData)) {
				setClanWarPenalty (warPenaltyData);
			}
		}

		public void onClanWarChallengeSent ()
		{
			updateClanWarTimer ();
			// Closing the message box opens the clans panel, and the wait overlay raised by
			// sendChallenge is cleared here.
			GameGUI.instance.MessageBox (Strings.instance.Get ("CLAN_CHALLENGE_CREATE_SENT"), GameGUI.instance.ShowClansPanel);
			GameGUI.instance.isPleaseWaitShown = false;
			GameGUI.instance.ClansPanel.OnWarChallengeSent ();
		}

		public void onClanWarTimeout ()
		{
			ClanWarFinished ();
			updateClanWarTimer ();
		}

		public void onClanWarFinished()
		{
			ClanWarFinished ();
			updateClanWarTimer ();
			if (GameGUI.instance.ClansPanel != null) {
				GameGUI.instance.ClansPanel.UpdatePanel ();
			}
		}

		public void onClanWarRejected()
		{
			ClanWarFinished ();
			updateClanWarTimer ();
			if (GameGUI.instance.ClansPanel != null) {
				GameGUI.instance.ClansPanel.UpdatePanel ();
			}
		}

		public void onClanWarAccepted (string war)
		{
			_clanWarId = war;
			updateClanWarData ();
		}

		public void onClanWarStarted ()
		{
			updateClanWarData ();
		}

		/// <summary>
		/// Messages for a war other than the tracked one, or arriving before the war details load,
		/// are ignored.
		/// </summary>
		public void onClanWarUpdated (ClanWarUpdatedMessage message)
		{
			if (_clanWar != null && _clanWarId == message.war) {
				_clanWar.updateBattlesFromMessage (message);
			}
		}

		public void updateClanWarAfterMatch(BattleStatistics battleStatistics)
		{
			if (_clanWar != null) {
				_clanWar.updateAfterMatch (battleStatistics);
			}
		}

		public void setClanWar (string warId, JsonData warDetails)
		{
			_clanWarId = warId;
			// Replaces the war details wholesale with the object built from the response.
			_clanWar = ClanWarData.createFromObject (warDetails);

			updateClanWarTimer ();
			checkActiveChallenge ();
		}

		public void setClanWarPenalty (string penaltyData)
		{
			// Fields 2 and 3 of the split string hold the total penalty and the seconds remaining;
			// a string with fewer than four fields makes the indexing throw.
			string[] penaltyInfoArray = penaltyData.Split('|');
			_penaltyTime = int.Parse (penaltyInfoArray[2]);
			_penaltyTimeLeft = int.Parse(penaltyInfoArray[3]);
			// Turns the relative time into an absolute end time, e.g. 120 seconds left at Unix
			// time 1000 gives an end of 1120, so penaltyTimeLeft can count down without further
			// server data.
			_penaltyEndTime = Game.time.GetUnixTimeInt32() + _penaltyTimeLeft;
		}

		public long penaltyTimeLeft
		{
			get {
				// Recomputed on each read and clamped to zero, so at time 1150 with an end of 1120
				// it returns 0 rather than -30.
				return Math.Max(0, _penaltyEndTime - Game.time.GetUnixTimeInt32());
			}
		}

		public bool isPenaltyActive()
		{
			// Needs a positive total, a positive remainder at parse time and time still left now;
			// a penalty parsed with zero left is inactive at once.
			return _penaltyTime > 0 && _penaltyTimeLeft > 0 && penaltyTimeLeft > 0;
		}

		public void showPenaltyMessage()
		{
			string penaltyMessage = Strings.instance.Get("CLAN_CHALLENGE_PENALTY");
			// {1} is filled with the full penalty length and {2} with the live remaining time.
			penaltyMessage = penaltyMessage.Replace("{1}", TimeUtil.SecondsLeftToHuman4((int)_penaltyTime));
			penaltyMessage = penaltyMessage.Replace("{2}", TimeUtil.SecondsLeftToHuman4((int)penaltyTimeLeft));
			GameGUI.instance.MessageBox (penaltyMessage, null);
		}

		void checkActiveChallenge ()
		{
		}

		#region Actions

		public bool hasActiveChallenge ()
		{
			// True for a war still in the challenge state, where the viewer may act on it and clan
			// A is not the viewer's clan, i.e. a challenge that came from another clan;
			// CurrentClan.id is only read once the viewer's role has been checked.
			return _clanWar != null && isViewerCanCreateChallenge () && _clanWar.isStateChallenge () && _clanWar.getClanAId() != CurrentClan.id;
		}

		public bool hasClanBattle() {
			return _clanWar != null && _clanWar.isStateWar () && _clanWar.isViewerInWar () && !_clanWar.isAlreadyBattle();
		}

		public bool isViewerCanCreateChallenge()
		{
			// Leaders and co-leaders qualify; the viewer is looked up by id in the current clan's
			// member list twice, once for each role compared.
			return CurrentClan != null &&
			(CurrentClan.getClanMemberWithId (SocialManager.Instance.viewerId).role == ClanRole.Coleader ||
					CurrentClan.getClanMemberWithId (SocialManager.Instance.viewerId).role == ClanRole.Leader);
		}

		public void handlerNewChallengeReceived (ClanWarChallengeMessage message)
		{
			// A new challenge is adopted only when no war is tracked; while a war id is held,
			// further challenges are ignored.
			if (_clanWarId == null) {
				_clanWarId = message.war;
				updateClanWarData ();
			}
		}

		public void updateClanWarData ()
		{
			// Does nothing while no war id is known, so callers must set _clanWarId first.
			if (_clanWarId != null) {
				// The wait overlay is shown only while a request is pending.
				GameGUI.instance.isPleaseWaitShown = true;
				Game.network.SendPacket (new ClanWarDetails (_clanWarId), handlerWarDetails);
			}
		}

		void handlerWarDetails (GameNetworkPacket packet, JsonData response)
		{
			// A reply without "data" is treated as a critical error, not a soft message.
			if (response.Keys.Contains ("data")) {
				_clanWar = ClanWarData.createFromObject (response ["data"]);
				GameGUI.instance.isPleaseWaitShown = false;
				if (GameGUI.instance.ClansPanel != null) {
					GameGUI.instance.ClansPanel.WarDataUpdated (_clanWar);
				}
				updateClanWarTimer ();
				checkActiveChallenge ();
			} else {
				GameGUI.instance.isPleaseWaitShown = false;
				GameGUI.instance.CriticalErrorMessage ("Incorrect war data response");
			}
		}

		public bool isClanWarTimerVisible {
			get {
				// Because && binds tighter than ||, this reads as: a war exists and either it is a
				// challenge sent by the viewer's clan (clan A) or the war has been accepted.
				return _clanWar != null && (CurrentClan != null &&
				_clanWar.isStateChallenge () && _clanWar.getClanAId () == CurrentClan.id ||
					_clanWar.isWarAccepted ());
			}
		}

		public bool atWarOrPreparations()
		{
			return _clanWar != null && _clanWar.isWarAccepted ();
		}

		void updateClanWarTimer ()
		{
		}

		void handlerWarDetailsAfterAcceptChallenge (GameNetworkPacket packet, JsonData response)
		{
			if (response.Keys.Contains ("data")) {
				// Last step of the accept chain; handlerAcceptChallengeResult leaves the wait
				// overlay up and this clears it once the new war details arrive.
				_clanWar = ClanWarData.createFromObject (response ["data"]);
				GameGUI.instance.isPleaseWaitShown = false;
				GameGUI.instance.MessageBox (Strings.instance.Get ("CLAN_CHALLENGE_ACCEPT_SUCCESS"), GameGUI.instance.ShowClansPanel);
				GameGUI.instance.ClansPanel.UpdatePanel ();
				updateClanWarTimer ();
			}
		}

		public void showWarResult(ClanWarFinishedMessage message)
		{
			// Refreshes the opponent's cached name, icon and level from the message before the
			// details request, so the result panel can show them.
			Clan clan = GetClanById (message.clan_id);
			clan.icon = message.clan_icon;
			clan.level = message.clan_level;
			clan.name = message.clan_name;

			GameGUI.instance.isPleaseWaitShown = true;
			// This request is built from the whole message; its reply is shown as a result and
			// never replaces _clanWar.
			Game.network.SendPacket (new ClanWarDetails (message), handlerFinishedWarDetails);
		}

		void handlerFinishedWarDetails(GameNetworkPacket packet, JsonData response)
		{
			if (response.Keys.Contains ("data")) {
				GameGUI.instance.isPleaseWaitShown = false;
				ClanWarData cw = ClanWarData.createFromObject (response ["data"]);

				// The message originally passed to showWarResult is taken back from the packet,
				// since this handler gets no other context.
				GameGUI.instance.ShowClanWarResultPanel ((packet as ClanWarDetails).msg, cw);
			}
		}
		public void showChallenge (ClanWarChallengeMessage message)
		{
			if(!hasActiveChallenge()) {
				GameGUI.instance.MessageBox ("We are at war already.", null);
			}
			else if(_currentClan.members == null) {
				GameGUI.instance.isPleaseWaitShown = true;
				getClanDetails (_currentClan.id, handlerClanDetailsResultForChallenge);
			}
			else {
				handlerClanDetailsResultForChallenge(_currentClan);
			}
		}

		void handlerClanDetailsResultForChallenge (Clan clan)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			GameGUI.instance.ShowClansPanel ();
			GameGUI.instance.ClansPanel.ShowChallenge (clan);
		}

		public void rejectClanWar (string warId, int attackerRating)
		{
			// Defaults for a clan with morale under 10: morale penalty 12 and no rating penalty.
			int moralePenalty = 12;
			int ratingPenalty = 0;

			// The reject request is only sent if the player confirms the prompt.
			Action ok = ()=>{
				WindowManager.Instance.CloseWindow();
				GameGUI.instance.isPleaseWaitShown = true;
				Game.network.SendPacket (new ClanChallengeReject (warId), handlerRejectChallengeResult);
			};

			// Morale 100 or more gives a morale penalty of 48 and an Elo-based rating penalty;
			// morale 10 to 99 gives 24 and 1, e.g. morale 50 yields "24" and "1" in the warning
			// text.
			if (CurrentClan.morale >= 100) {
				moralePenalty = 48;
				ratingPenalty = BattleStatistics.calculateEloRating (attackerRating, CurrentClan.morale);
			} else if (CurrentClan.morale >= 10) {
				moralePenalty = 24;
				ratingPenalty = 1;
			}

			// A rating penalty above zero picks the warning text that includes it; otherwise the
			// second text is used with the rating shown as 0.
			if (ratingPenalty > 0) {
				GameGUI.instance.MessagePromt (Strings.instance.Get ("CLAN_CHALLENGE_REJECT_WARNING").Replace ("{1}", moralePenalty + string.Empty).Replace ("{2}", ratingPenalty + string.Empty), ok);
			} else {
				GameGUI.instance.MessagePromt (Strings.instance.Get ("CLAN_CHALLENGE_REJECT_WARNING2").Replace ("{1}", moralePenalty + string.Empty).Replace ("{2}", ratingPenalty + string.Empty), ok);
			}
		}

		public void handlerRejectChallengeResult (GameNetworkPacket packet, JsonData response)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			if (JSONHelper.GetStringParam (response, "result") != "ok") {
				showErrorMessageUniversal (response);
			} else {
				// update clan war in clans manager for closed challenges
				if (_clanWar != null) {
					_clanWar.reject ();
				}
				// Clearing the id lets handlerNewChallengeReceived accept the next incoming
				// challenge.
				_clanWarId = null;

				GameGUI.instance.MessageBox (Strings.instance.Get ("CLAN_CHALLENGE_REJECT_SUCCESS"), null);
				GameGUI.instance.ClansPanel.UpdatePanel ();
			}
		}

		public void acceptClanWar (string warId, List<ClanMember> selectedMembers)
		{
			GameGUI.instance.isPleaseWaitShown = true;
			WindowManager.Instance.CloseWindow ();
			var selectedUserIds = new List<string> ();
			// Only member ids are sent to the server, not the member objects.
			foreach (var member in selectedMembers) {
				selectedUserIds.Add (member.id);
			}
			Game.network.SendPacket (new ClanChallengeAccept (warId, selectedUserIds), handlerAcceptChallengeResult);
		}

		public void handlerAcceptChallengeResult (GameNetworkPacket packet, JsonData response)
		{
			if (JSONHelper.GetStringParam (response, "result") != "ok") {
				GameGUI.instance.isPleaseWaitShown = false;
				showErrorMessageUniversal (response);
			} else {
				// update clan war in clans manager to pass current clan war state
				_clanWarId = ((ClanChallengeAccept)packet).getWarId ();
				Game.network.SendPacket (new ClanWarDetails (_clanWarId), handlerWarDetailsAfterAcceptChallenge);
				AudioManager.Instance.PlayClanChallenge ();
			} 
		}

		public void handlerCreateClan (string name, string clanType, string icon, string description, int minLevel, int minMorale)
		{
			// With no current clan this creates one; otherwise the same form data is sent as an
			// update to the existing clan.
			if (_currentClan == null) {
				// The price is checked and charged first with both flags true, and is withdrawn
				// again with both flags false once the server returns an id; a false result here
				// stops the creation before anything is sent.
				if (!Game.instance.WithdrawPrice (CreatePrice, true, true)) {
					return;
				}
				// The clan is built locally before the server replies, with the viewer as its only
				// member and the "leader" role; the failure branch of handlerCreateClanResult sets
				// _currentClan back to null.
				_currentClan = new Clan ();
				_currentClan.name = name;
				_currentClan.closed = clanType == ClanType.CLOSED;
				// A null icon falls back to a default locally, while the packet still carries the
				// value as given.
				_currentClan.icon = icon == null ? "01010101" : icon;
				_currentClan.minLevel = minLevel;
				_currentClan.minMorale = minMorale;
				_currentClan.description = description;
				_currentClan.owner = SocialManager.Instance.viewerId;

				_currentClan.members = new List<ClanMember>();
				ClanMember admin = new ClanMember (SocialManager.Instance.viewerId, Player.instance.villageTitle, Player.instance.level, Player.instance.morale, "leader");
				_currentClan.members.Add (admin);

				GameGUI.instance.isPleaseWaitShown = true;
				Game.network.SendPacket (new ClanCreate (name, clanType, icon, description, minLevel, minMorale), handlerCreateClanResult);
			} else {
				GameGUI.instance.isPleaseWaitShown = true;
				Game.network.SendPacket (new ClanUpdate (name, clanType, icon, description, minLevel, minMorale), handlerUpdateClanResult);
			}
		}

		void handlerCreateClanResult (GameNetworkPacket packet, JsonData response)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			// Success is judged by a clan id on the request packet rather than by a "result"
			// field.
			var newClanId = ((ClanCreate)packet).clanId;
			if (newClanId != null) {
				Game.instance.WithdrawPrice (CreatePrice, false, false);
				_currentClan.id = newClanId;
				// The clan is cached only once it has a server id.
				_clansById [_currentClan.id] = _currentClan;
				GameGUI.instance.MessageBox (Strings.Get ("CLAN_CREATE_SUCCESS"), GameGUI.instance.ShowClansPanel);

				GameGUI.instance.ClansPanel.OnJoinSuccess ();
				GameGUI.instance.ClansPanel.UpdatePanel ();
			} else {
				showErrorMessageUniversal (response);
				_currentClan = null;
			}
		}

		void handlerUpdateClanResult (GameNetworkPacket packet, JsonData response)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			if (JSONHelper.GetStringParam (response, "result") != "ok") {
				showErrorMessageUniversal (response);
			} else {
				// Local fields are copied from the request only after the server confirms, so a
				// failed update leaves the clan as it was.
				var request = (ClanUpdate)packet;
				_currentClan.name = request.newName;
				_currentClan.closed = request.newType == ClanType.CLOSED;
				_currentClan.icon = request.newIcon;
				_currentClan.minLevel = request.newMinLevel;
				_currentClan.minMorale = request.newMinMorale;
				_currentClan.description = request.newDescription;
				GameGUI.instance.ClansPanel.OnUpdateSuccess ();
				GameGUI.instance.MessageBox (Strings.instance.Get ("CLAN_UPDATE_SUCCESS"), GameGUI.instance.ShowClansPanel);
			}
		}

		public void loadRecommendedClans(Action<List<Clan>> callback)
		{
			GameGUI.instance.isPleaseWaitShown = true;
			// No response handler is given; results reach the caller through the callback carried
			// in the packet, and the wait overlay is not cleared in this class.
			Game.network.SendPacket (new ClanSearch (string.Empty, callback), null);
		}

		public void searchClansByName(string name, Action<List<Clan>> callback)
		{
			Game.network.SendPacket (new ClanSearch (name, callback), null);
		}

		public void handlerDisbandClanResult (GameNetworkPacket packet, JsonData response)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			if (JSONHelper.GetStringParam (response, "result") != "ok") {
				showErrorMessageUniversal (response);
			} else {
				GameGUI.instance.MessageBox (Strings.instance.Get ("CLAN_DISBAND_SUCCESS"));
				// The disbanded clan is removed from the cache as well as cleared as current.
				if (_currentClan != null)
				{
					_clansById.Remove(_currentClan.id);
					_currentClan = null;
				}
				GameGUI.instance.ClansPanel.UpdatePanel ();
			}
		}

		public void handlerMemberSetRole (GameNetworkPacket packet, JsonData response)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			if (JSONHelper.GetStringParam (response, "result") != "ok") {
				showErrorMessageUniversal (response);
			} else {
				var request = (packet as ClanMemberSetRole);
				if (request != null) {
					// The role is changed in the local member list to match the request, if that
					// member is still present.
					var member = _currentClan.getClanMemberWithId (request.memberUid);
					if (member != null)
						member.role = request.role;
					GameGUI.instance.ClansPanel.UpdatePanel ();
					showClanInfoWindow ();
				}
			}
		}

		public void VisitOtherPlayer(string uid)
		{
			var member = CurrentClan.getClanMemberWithId (uid);
			Game.instance.StartFriendVisit (member);
		}

		public void ChangeMemberRole(string uid)
		{
			GameGUI.instance.isPleaseWaitShown = true;
			var member = CurrentClan.getClanMemberWithId (uid);
			// Toggles between co-leader and member: a co-leader becomes a member, and any other
			// role becomes co-leader.
			Game.network.SendPacket (new ClanMemberSetRole (uid, member.role == ClanRole.Coleader ? ClanRole.Member : ClanRole.Coleader), handlerMemberSetRole);
		}

		public void KickClanMember(string uid)
		{
			GameGUI.instance.isPleaseWaitShown = true;
			Game.network.SendPacket (new ClanKick (uid), handlerKickClan);
		}

		public void handlerKickClan (GameNetworkPacket packet, JsonData response)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			if (JSONHelper.GetStringParam (response, "result") != "ok") {
				showErrorMessageUniversal (response);
			} else {
				// Builds a new list without the kicked user instead of changing the existing one
				// in place.
				var userid = (packet as ClanKick).getUserId();
				var newMembersList = new List<ClanMember> ();
				foreach (var member in _currentClan.members) {
					if (member.id != userid) {
						newMembersList.Add (member);
					}
				}
				_currentClan.members = newMembersList;
				GameGUI.instance.ClansPanel.UpdatePanel ();
				showClanInfoWindow ();
			}
		}

		public void handlerLeaveClanResult (GameNetworkPacket packet, JsonData response)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			if (JSONHelper.GetStringParam (response, "result") != "ok") {
				showErrorMessageUniversal (response);
			} else {
				// The current clan is cleared first; the clan object stays in the cache, with the
				// viewer removed from its member list.
				var clan = _currentClan;
				if (clan != null) {
					_currentClan = null;
					var uid = SocialManager.Instance.viewerId;
					var newMembersList = new List<ClanMember> ();
					foreach (var member in clan.members) {
						if (member.id != uid) {
							newMembersList.Add (member);
						}
					}
					clan.members = newMembersList;
					GameGUI.instance.MessageBox (Strings.instance.Get ("CLAN_LEAVE_SUCCESS"));
					GameGUI.instance.ClansPanel.OnLeaveSuccess();
				}
			}
		}

		public void handlerJoinClanResult (GameNetworkPacket packet, JsonData response)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			if (JSONHelper.GetStringParam (response, "result") != "ok") {
				showErrorMessageUniversal (response);
			} else {
				var clan = GetClanById((packet as ClanJoin).getClanId());
				if (clan != null) {
					_currentClan = clan;

					// With a loaded member list the viewer is added locally as a "member" and the
					// count is raised by one; otherwise the full details are fetched so the list
					// includes the viewer.
					if (_currentClan.members != null) {
						var uid = SocialManager.Instance.viewerId;
						_currentClan.members.Add (new ClanMember (uid, Player.instance.villageTitle, Player.instance.level, Player.instance.morale, "member"));
						_currentClan.membersCount++;
					} else {
						getClanDetails (clan.id, null);
					}

					GameGUI.instance.MessageBox (Strings.instance.Get ("CLAN_JOIN_SUCCESS"), null);
					if (GameGUI.instance.ClansPanel != null) {
						GameGUI.instance.ClansPanel.OnJoinSuccess ();
					}
				}
			}
		}

		public void handlerJoinClanRequest (GameNetworkPacket packet, JsonData response)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			if (JSONHelper.GetStringParam (response, "result") != "ok") {
				showErrorMessageUniversal (response);
			} else {
				GameGUI.instance.MessageBox (Strings.instance.Get ("CLAN_CLOSED_JOIN_REQUEST"));
			}
		}

		public void handlerInviteClanResult (GameNetworkPacket packet, JsonData response)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			if (JSONHelper.GetStringParam (response, "result") != "ok") {
				showErrorMessageUniversal (response);
			} else {
				GameGUI.instance.MessageBox (Strings.instance.Get ("FRIENDS_ACTION_INVITE_SENT"), null);
			}
		}

		public void getClanDetails(string clanId, Action<Clan> resultHandler)
		{
			// The result handler travels inside the packet, while the shared handler below reacts
			// for every details request.
			Game.network.SendPacket (new ClanDetails (clanId, resultHandler), handlerClanDetailsResult);
		}

		void handlerClanDetailsResult(GameNetworkPacket packet, JsonData response)
		{
			if (packet != null) {
				var clanId = (packet as ClanDetails).getClanId ();
				// When the details are for the viewer's own clan, the active-challenge check runs
				// again after the reload.
				if (CurrentClan != null && clanId == CurrentClan.id) {
					checkActiveChallenge ();
				}
				if (GameGUI.instance.ClansPanel != null)
					GameGUI.instance.ClansPanel.UpdateClanData (GetClanById(clanId));
			}
		}

		public void sendChallenge (Clan targetClan, List<ClanMember> selectedMembers, int prepareTime, int warTime)
		{
			var selectedUserIds = new List<string> ();
			foreach (var member in selectedMembers) {
				selectedUserIds.Add (member.id);
			}
			GameGUI.instance.isPleaseWaitShown = true;
			WindowManager.Instance.CloseWindow ();
			Game.network.SendPacket (new ClanChallenge (targetClan.id, prepareTime, warTime, selectedUserIds), handlerClanChallengeResult);
		}

		public void handlerClanChallengeResult (GameNetworkPacket packet, JsonData response)
		{
			if (JSONHelper.GetStringParam (response, "result") != "ok") {
				showErrorMessageUniversal (response);
			} else {
				// The war id and details come back inline in this reply, so no separate details
				// request is needed.
				_clanWarId = JSONHelper.GetStringParam (response, "clan_war");
				_clanWar = ClanWarData.createFromObject (response["clan_war_details"]);
				onClanWarChallengeSent ();

				AudioManager.Instance.PlayClanChallenge ();
			} 
		}

		void showClanInfoWindow ()
		{
			GameGUI.instance.ShowClansPanel ();
		}

		public void showErrorMessageUniversal (JsonData response)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			// "error" is preferred over "result" as the error code; a reply with neither shows
			// nothing, though the wait overlay is still cleared.
			if (response.Keys.Contains ("error")) {
				showErrorMessage (JSONHelper.GetStringParam (response, "error"));
			} else if (response.Keys.Contains ("result")) {
				showErrorMessage (JSONHelper.GetStringParam (response, "result"));
			}
		}

		public void showErrorMessage (string errorCode)
		{
			GameGUI.instance.isPleaseWaitShown = false;
			// The message box gets the key made by prefixing "CLAN_" to the server's code, e.g.
			// "FULL" gives "CLAN_FULL".
			var errorKey = "CLAN_" + errorCode;
			GameGUI.instance.MessageBox (errorKey);
		}

		public bool isViewerClanLeader()
		{
			// Leadership is judged by the clan's owner field, not by a member's role, unlike
			// isViewerCanCreateChallenge.
			return CurrentClan != null && CurrentClan.owner == SocialManager.Instance.viewerId;
		}

		#endregion
	}

	/// <summary>
	/// String values for the clan type, as sent in create and update requests and compared to set
	/// the clan's closed flag.
	/// </summary>
	public class ClanType
	{
		public const string OPEN = "open";
		public const string CLOSED = "closed";
	}
}
