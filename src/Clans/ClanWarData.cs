/*
 * Keeps one clan war's state as read from the server and turns its fought battles into display
 * rows. createFromObject reads the scalar fields, both member lists and the battles, storing each
 * battle as a JSON string in _battlesRaw. Later updates edit only _battlesRaw, and
 * parseBattlesData rebuilds _battles from it each time. Updates from war messages and from the
 * viewer's own finished match both go through AddBattle, which adjusts points and attack counts
 * before rebuilding the rows. Reading EnemyDetailsLoaded starts a one-time request for the other
 * clan's details, answered through HandlerEnemyDetails.
 */
using System.Collections.Generic;
using Data.Messages;
using LitJson;
using Social;
using Utils.JSON;

namespace Clans
{
    /// <summary>
    /// One clan war as the server describes it (clan A challenged clan B): state, each side's
    /// points (stars won), attacks done and morale change, the times, the chosen members and the
    /// battles fought. Each war member attacks once; until then he faces the member of the other
    /// side at the same place in the list.
    /// </summary>
    public class ClanWarData
    {
        /// <summary>
        /// Compared against "challenge", "preparation" and "war"; reject() sets "rejected", after
        /// which every state check and isWarAccepted return false.
        /// </summary>
        private string _state;
        private string _clanAId;
        private string _clanBId;
        /// <summary>
        /// Stars won per side; AddScore moves them as battles arrive or are replaced.
        /// </summary>
        private int _pointsA;
        private int _pointsB;
        /// <summary>
        /// Count of attacks made per side; AddBattle adds one only for an attacker with no earlier
        /// record.
        /// </summary>
        private int _progressA;
        private int _progressB;
        private int _moraleChangeA;
        private int _moraleChangeB;
        private int _numMembers;
        private int _timeChallenge;
        private int _timeForPreparation;
        private int _timeForWar;
        private int _timeStart;
        private int _timeResponse;
        private List<ClanMember> _membersA;
        private List<ClanMember> _membersB;
        /// <summary>
        /// Array of JSON strings, one record per fought battle, found by its user_id_a; AddBattle
        /// edits it and parseBattlesData parses it again into _battles.
        /// </summary>
        private JsonData _battlesRaw;
        private List<ClanBattleData> _battles;
        private bool _enemyDetailsLoaded;
        private bool _enemyDetailsRequested;

        /// <summary>
        /// Reads the war object; "battles" may be an array or an object of records, each a JSON
        /// string or an object, and is kept as an array of JSON strings.
        /// </summary>
        public static ClanWarData createFromObject(JsonData obj)
        {
            var war = new ClanWarData();
            war._state = JSONHelper.GetStringParamAuto(obj, "state");
            war._clanAId = JSONHelper.GetStringParamAuto(obj, "clan_a");
            war._clanBId = JSONHelper.GetStringParamAuto(obj, "clan_b");
            war._pointsA = JSONHelper.GetIntParamAuto(obj, "points_a");
            war._pointsB = JSONHelper.GetIntParamAuto(obj, "points_b");
            war._progressA = JSONHelper.GetIntParamAuto(obj, "progress_a");
            war._progressB = JSONHelper.GetIntParamAuto(obj, "progress_b");
            war._moraleChangeA = JSONHelper.GetIntParamAuto(obj, "morale_change_a");
            war._moraleChangeB = JSONHelper.GetIntParamAuto(obj, "morale_change_b");
            war._numMembers = JSONHelper.GetIntParamAuto(obj, "num_members");
            war._timeChallenge = JSONHelper.GetIntParamAuto(obj, "time_challenge");
            war._timeForPreparation = JSONHelper.GetIntParamAuto(obj, "time_for_preparations");
            war._timeForWar = JSONHelper.GetIntParamAuto(obj, "time_for_war");
            war._timeStart = JSONHelper.GetIntParamAuto(obj, "time_start");
            war._timeResponse = JSONHelper.GetIntParamAuto(obj, "time_response");
            war._membersA = ParseMembers(obj, "members_a");
            war._membersB = ParseMembers(obj, "members_b");

            // Built as an empty array first, so a war without battles still has an array with
            // Count 0 for parseBattlesData and RecordIndex to walk.
            war._battlesRaw = new JsonData();
            war._battlesRaw.SetJsonType(JsonType.Array);
            JsonData battles = Field(obj, "battles");
            if (battles != null && (battles.IsArray || battles.IsObject))
            {
                for (int i = 0; i < battles.Count; i++)
                {
                    // A record that came as a string is kept as is and an object is serialized, so
                    // every entry has the same form and _battlesRaw[i].ToString() parses back to
                    // the record.
                    war._battlesRaw.Add(battles[i].IsString ? (string)battles[i] : battles[i].ToJson());
                }
            }

            war.parseBattlesData();
            return war;
        }

        public string getClanAId() { return _clanAId; }
        public string getClanBId() { return _clanBId; }
        public int getClanAPoints() { return _pointsA; }
        public int getClanBPoints() { return _pointsB; }
        public int getClanAProgress() { return _progressA; }
        public int getClanBProgress() { return _progressB; }
        public int getClanAMoraleChange() { return _moraleChangeA; }
        public int getClanBMoraleChange() { return _moraleChangeB; }
        public int getNumWarMembers() { return _numMembers; }
        public int getTimeChallenge() { return _timeChallenge; }
        public int getTimeForPreparation() { return _timeForPreparation; }
        public int getTimeForWar() { return _timeForWar; }
        public int getTimeStart() { return _timeStart; }
        public int getTimeResponse() { return _timeResponse; }

        public bool isStateChallenge() { return _state == "challenge"; }
        public bool isStatePreparation() { return _state == "preparation"; }
        public bool isStateWar() { return _state == "war"; }

        /// <summary>
        /// Accepted means the war got past the challenge, into preparation or war.
        /// </summary>
        public bool isWarAccepted()
        {
            return isStatePreparation() || isStateWar();
        }

        public void reject()
        {
            _state = "rejected";
        }

        public bool isViewerInWar()
        {
            // The viewer is in the war if his id is in either side's member list.
            string viewer = Singleton<SocialManager>.Instance.viewerId;
            return IndexOf(_membersA, viewer) >= 0 || IndexOf(_membersB, viewer) >= 0;
        }

        /// <summary>
        /// True once the viewer has made his one attack of this war.
        /// </summary>
        public bool isAlreadyBattle()
        {
            return RecordIndex(Singleton<SocialManager>.Instance.viewerId) >= 0;
        }

        /// <summary>
        /// The first read asks the server for the enemy clan's details (name, sign, members);
        /// true once they have arrived, and the clans panel is told.
        /// </summary>
        public bool EnemyDetailsLoaded
        {
            get
            {
                if (!_enemyDetailsLoaded && !_enemyDetailsRequested)
                {
                    // Set before asking and never cleared, so only one request is sent per war
                    // object.
                    _enemyDetailsRequested = true;
                    Clan own = Singleton<ClansManager>.Instance.CurrentClan;
                    // The enemy is clan B when the viewer's current clan is clan A; otherwise,
                    // including when there is no current clan, clan A is asked for.
                    string enemyId = own != null && own.id == _clanAId ? _clanBId : _clanAId;
                    Singleton<ClansManager>.Instance.getClanDetails(enemyId, HandlerEnemyDetails);
                }
                return _enemyDetailsLoaded;
            }
        }

        public JsonData getBattlesRaw()
        {
            return _battlesRaw;
        }

        public List<ClanBattleData> getBattles()
        {
            return _battles;
        }

        /// <summary>
        /// Rebuilds the battle rows: for each war member of side A, then of side B, the battle he
        /// fought (with its stars and percents) or the one still to fight; then fought battles of
        /// players outside the member lists.
        /// </summary>
        public void parseBattlesData()
        {
            // Each raw string is parsed afresh into a working list that AddSideBattles consumes,
            // so _battlesRaw itself is left unchanged.
            var records = new List<JsonData>();
            for (int i = 0; i < _battlesRaw.Count; i++)
            {
                records.Add(JsonMapper.ToObject(_battlesRaw[i].ToString()));
            }

            _battles = new List<ClanBattleData>();
            // Side A's rows come before side B's; a record is taken out of the list once matched,
            // so it is shown only once.
            AddSideBattles(_membersA, _membersB, records);
            AddSideBattles(_membersB, _membersA, records);
            // Whatever is left is added after the member rows: records whose attacker is in
            // neither list, or a second record for the same attacker.
            foreach (var record in records)
            {
                _battles.Add(BattleFromRecord(record));
            }
        }

        public void updateBattlesFromMessage(ClanWarUpdatedMessage message)
        {
            AddBattle(message.clan_id_a, message.user_id_a, message.user_id_b, message.title_a, message.title_b,
                message.battle_id, message.stars, message.percents);
        }

        /// <summary>
        /// Records the viewer's own attack, just finished, against his opponent.
        /// </summary>
        public void updateAfterMatch(BattleStatistics battleStatistics)
        {
            // A viewer not found in side A is taken as side B.
            string viewer = Singleton<SocialManager>.Instance.viewerId;
            bool sideA = IndexOf(_membersA, viewer) >= 0;
            List<ClanMember> own = sideA ? _membersA : _membersB;
            List<ClanMember> other = sideA ? _membersB : _membersA;
            int index = IndexOf(own, viewer);
            // The opponent is the member at the same place on the other side, wrapping when that
            // side is shorter: a viewer at index 4 facing 3 enemies gets other[1]. With the viewer
            // in neither list, index is -1 and there is no rival.
            ClanMember rival = index >= 0 && other.Count > 0 ? other[index % other.Count] : null;

            // No battle id is known yet, so it is left empty; the percents come from the match's
            // attack progress.
            AddBattle(sideA ? _clanAId : _clanBId, viewer, rival != null ? rival.id : string.Empty,
                index >= 0 ? own[index].title : string.Empty, rival != null ? rival.title : string.Empty,
                string.Empty, battleStatistics.stars, battleStatistics.attackProgress);
        }

        /// <summary>
        /// A member attacks once, so a second report of his attack replaces the first one's stars
        /// without counting another attack.
        /// </summary>
        private void AddBattle(string clanId, string userA, string userB, string titleA, string titleB, string battleId, int stars, int percents)
        {
            var record = new JsonData();
            record["clan_id"] = clanId;
            record["user_id_a"] = userA;
            record["user_id_b"] = userB;
            record["title_a"] = titleA;
            record["title_b"] = titleB;
            record["battle_id"] = battleId;
            record["stars"] = stars;
            record["percents"] = percents;

            // Attacks are matched by attacker id only.
            int index = RecordIndex(userA);
            if (index >= 0)
            {
                // Takes the old record's stars back from the clan they counted for before the new
                // ones are added. Old 2 stars and new 3 stars gives that clan +1 point and no
                // extra attack.
                JsonData old = JsonMapper.ToObject(_battlesRaw[index].ToString());
                AddScore(JSONHelper.GetStringParamAuto(old, "clan_id"), -JSONHelper.GetIntParamAuto(old, "stars"), 0);
                _battlesRaw[index] = record.ToJson();
            }
            else
            {
                _battlesRaw.Add(record.ToJson());
            }
            // A new record adds its stars and one attack; a replacement adds only its stars.
            AddScore(clanId, stars, index >= 0 ? 0 : 1);

            // Rows are rebuilt so that getBattles shows the change.
            parseBattlesData();
        }

        private void AddScore(string clanId, int points, int attacks)
        {
            // Any clan id other than clan A's, including an empty one, counts for side B.
            if (clanId == _clanAId)
            {
                _pointsA += points;
                _progressA += attacks;
            }
            else
            {
                _pointsB += points;
                _progressB += attacks;
            }
        }

        /// <summary>
        /// Each member of side gets one row. It is his recorded battle if a record's user_id_a
        /// equals his id; otherwise it is an unfought pairing with the member of other at the same
        /// index, modulo other's size. When other is empty, an unfought member gets no row.
        /// </summary>
        private void AddSideBattles(List<ClanMember> side, List<ClanMember> other, List<JsonData> records)
        {
            for (int i = 0; i < side.Count; i++)
            {
                JsonData record = records.Find(r => JSONHelper.GetStringParamAuto(r, "user_id_a") == side[i].id);
                if (record != null)
                {
                    records.Remove(record);
                    _battles.Add(BattleFromRecord(record));
                }
                else if (other.Count > 0)
                {
                    var battle = new ClanBattleData();
                    battle.leftMember = side[i];
                    // With side of 5 and other of 2, index 3 faces other[1].
                    battle.rightMember = other[i % other.Count];
                    _battles.Add(battle);
                }
            }
        }

        /// <summary>
        /// Fought rows carry stars and percents and turn statistics on; unfought rows from
        /// AddSideBattles leave them at their defaults.
        /// </summary>
        private ClanBattleData BattleFromRecord(JsonData record)
        {
            var battle = new ClanBattleData();
            battle.leftMember = FindMember(JSONHelper.GetStringParamAuto(record, "user_id_a"), JSONHelper.GetStringParamAuto(record, "title_a"));
            battle.rightMember = FindMember(JSONHelper.GetStringParamAuto(record, "user_id_b"), JSONHelper.GetStringParamAuto(record, "title_b"));
            battle.stars = JSONHelper.GetIntParamAuto(record, "stars");
            battle.percents = JSONHelper.GetIntParamAuto(record, "percents");
            battle.enableStatistics = true;
            return battle;
        }

        /// <summary>
        /// Prefers the full member entry from side A, then side B. A player in neither list gets a
        /// new ClanMember with level 0, morale 0, role "member", and his title, or his id when the
        /// title is empty.
        /// </summary>
        private ClanMember FindMember(string id, string title)
        {
            int index = IndexOf(_membersA, id);
            if (index >= 0)
            {
                return _membersA[index];
            }
            index = IndexOf(_membersB, id);
            if (index >= 0)
            {
                return _membersB[index];
            }
            return new ClanMember(id, string.IsNullOrEmpty(title) ? id : title, 0, 0, "member");
        }

        /// <summary>
        /// A linear scan that parses each raw record; the first record whose user_id_a equals the
        /// id wins, and -1 means none.
        /// </summary>
        private int RecordIndex(string userA)
        {
            for (int i = 0; i < _battlesRaw.Count; i++)
            {
                if (JSONHelper.GetStringParamAuto(JsonMapper.ToObject(_battlesRaw[i].ToString()), "user_id_a") == userA)
                {
                    return i;
                }
            }
            return -1;
        }

        private void HandlerEnemyDetails(Clan clan)
        {
            // The details count as loaded even when no clans panel is there to be told.
            _enemyDetailsLoaded = true;
            if (GameGUI.instance != null && GameGUI.instance.ClansPanel != null)
            {
                GameGUI.instance.ClansPanel.OnEnemyClanDetailsLoaded(clan);
            }
        }

        private static int IndexOf(List<ClanMember> members, string id)
        {
            return members.FindIndex(m => m.id == id);
        }

        private static JsonData Field(JsonData obj, string key)
        {
            // Null unless obj is a JSON object holding key, so a missing key or a non-object reads
            // as null.
            return obj != null && obj.IsObject && obj.Keys.Contains(key) ? obj[key] : null;
        }

        /// <summary>
        /// An absent or non-array field gives an empty list, never null; clan_role falls back to
        /// "member".
        /// </summary>
        private static List<ClanMember> ParseMembers(JsonData obj, string key)
        {
            var members = new List<ClanMember>();
            JsonData list = Field(obj, key);
            if (list != null && list.IsArray)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    JsonData m = list[i];
                    members.Add(new ClanMember(
                        JSONHelper.GetStringParamAuto(m, "id"),
                        JSONHelper.GetStringParamAuto(m, "title"),
                        JSONHelper.GetIntParamAuto(m, "level"),
                        JSONHelper.GetIntParamAuto(m, "morale"),
                        JSONHelper.GetStringParamAuto(m, "clan_role", "member")));
                }
            }
            return members;
        }
    }
}
