/*
 * Holds clan data: Clan is filled either from a JSON object by parseFromObject, which hands any
 * members array to parseMembersArray, or with random values by getRandomGeneratedClan. ClanMember
 * fixes its fields at construction and turns its role text into a ClanRole through ClanRoleHelper,
 * which also maps roles back to text. ClanBattleData pairs two members with a star count and a
 * percentage.
 */
using System.Collections.Generic;
using LitJson;


namespace Clans
{
	public class Clan
	{
		public string id;
		public string owner;

		public string name;
		public string description;
		public string icon;

		public int level;
		public int xp;
		public int membersCount;
		public int membersMax;
		public int morale;
		public bool closed;
		public int minLevel;
		public int minMorale;

		public List<ClanMember> members;
		public bool warLock;
		public int members_total_level;
		public int members_total_morale;

		public static Clan getRandomGeneratedClan ()
		{
			string[] names = new string[] {"Clan", "Killers", "Clan of clash", "Clash of Throne", "Throne of Rush", "Lands of Rush", "Clash of War"};
			Clan clan = new Clan ();
			clan.members = new List<ClanMember> ();
			// Random.value times 6 truncates to 0..5, so the last name is picked only when
			// Random.value returns exactly 1.
			clan.name = names [(int)(UnityEngine.Random.value * (names.Length - 1))];		
			clan.icon = ClanSign.GetRandomIconId ();
			// Level falls in 1..10 and membersCount in 1..20; membersCount is drawn independently
			// of the ten members built below.
			clan.level = 1 + (int)(UnityEngine.Random.value * 9);
			clan.membersCount = 1 + (int)(UnityEngine.Random.value * 19);
			clan.membersMax = 20;
			clan.morale = (int)(UnityEngine.Random.value * 2000);
			clan.closed = UnityEngine.Random.value > 0.5;
			clan.description = "The first clan. Join us and fight together!";
			for (int i = 0; i < 10; i++) {
				// Ids run from "0" to "9"; the empty role string maps to ClanRole.Member.
				ClanMember member = new ClanMember (i.ToString (), getRandomName () + " " + getRandomName (), (int)(UnityEngine.Random.value * 80), (int)(UnityEngine.Random.value * 3000), string.Empty);
				clan.members.Add (member);
			}
			return clan;
		}

		static string getRandomName ()
		{
			string[] parts = new string[] {"ra", "tu", "bo", "shu", "lo", "bom", "ren", "dom", "ken", "or", "man"};
			string result = string.Empty;

			// The bound is re-evaluated with a fresh random number on every pass, so the part
			// count is random rather than fixed, and the first pass always runs, giving at least
			// one part.
			for (int i = 0; i < (int)(UnityEngine.Random.value * 7) + 1; i++) {
				result += parts [(int)(UnityEngine.Random.value * parts.Length)];
			}
			// Capitalizes the first letter, so "bomra" becomes "Bomra".
			result = result.Substring (0, 1).ToUpper () + result.Substring (1, result.Length - 1);
			return result;
		}

		public ClanMember getClanMemberWithId (string memberId)
		{
			// Linear search with ordinal comparison that returns the first match, or null; members
			// must already be set.
			foreach (ClanMember member in members) {
				if (string.Equals (member.id, memberId)) {
					return member;
				}
			}
			return null;
		}

        public void parseFromObject(JsonData obj)
        {
            name = Utils.JSON.JSONHelper.GetStringParam(obj, "name");
            icon = Utils.JSON.JSONHelper.GetStringParam(obj, "icon");
            membersCount = Utils.JSON.JSONHelper.GetIntParam(obj, "members_count");
            membersMax = Utils.JSON.JSONHelper.GetIntParam(obj, "max_members");
            level = Utils.JSON.JSONHelper.GetIntParam(obj, "level");
            morale = Utils.JSON.JSONHelper.GetIntParam(obj, "morale");
            xp = Utils.JSON.JSONHelper.GetIntParam(obj, "xp");
            minLevel = Utils.JSON.JSONHelper.GetIntParam(obj, "min_level");
            minMorale = Utils.JSON.JSONHelper.GetIntParam(obj, "min_morale");
            description = Utils.JSON.JSONHelper.GetStringParam(obj, "description");
            owner = Utils.JSON.JSONHelper.GetStringParam(obj, "owner");

            // Only the exact text "closed" marks the clan closed; any other type counts as open.
            closed = Utils.JSON.JSONHelper.GetStringParam(obj, "type") == "closed";
            members_total_level = Utils.JSON.JSONHelper.GetIntParam(obj, "members_total_level", -1);
            members_total_morale = Utils.JSON.JSONHelper.GetIntParam(obj, "members_total_morale", -1);
            warLock = Utils.JSON.JSONHelper.GetBoolParam(obj, "locked");

            // Without a members array the existing list is left as it is; id is not read here, so
            // it keeps whatever value was set before.
            if (obj.Keys.Contains("members") && obj["members"].IsArray)
            {
                parseMembersArray(obj["members"]);
            }
        }

		public void parseMembersArray(JsonData membersArray){
			// Each call replaces the list; entries that are not objects or lack any of the five
			// keys are skipped, and order is kept.
			members = new List<ClanMember> ();
			for(int i=0;i<membersArray.Count;i++){
				JsonData memberObj = membersArray[i];
				if (memberObj.IsObject && memberObj.Keys.Contains("id") && memberObj.Keys.Contains("title") && memberObj.Keys.Contains("level") && memberObj.Keys.Contains("morale") && memberObj.Keys.Contains("clan_role")) {
					members.Add(new ClanMember(
                        Utils.JSON.JSONHelper.GetStringParam(memberObj, "id"),
                        Utils.JSON.JSONHelper.GetStringParam(memberObj, "title"),
                        Utils.JSON.JSONHelper.GetIntParam(memberObj, "level"),
                        Utils.JSON.JSONHelper.GetIntParam(memberObj, "morale"),
                        Utils.JSON.JSONHelper.GetStringParam(memberObj, "clan_role")));
				}
			}

		}

		public void addMeOnStartup(string memberId, string memberTitle, int memberLevel, int memberMorale, string memberRole){
			// Replaces any existing members with just the given one.
			members = new List<ClanMember> ();
			members.Add(new ClanMember(memberId, memberTitle, memberLevel, memberMorale, memberRole));
		}
	}

    public class ClanBattleData
    {
        public ClanMember leftMember;
        public ClanMember rightMember;
        public int stars;
        public int percents;
        public bool enableStatistics;

        public ClanBattleData()
        {
            // Statistics stay off unless a caller enables them.
            enableStatistics = false;
        }
    }

	public class ClanMember {

		/// <summary>
		/// Only the constructor sets these; role is a public field that callers can reassign.
		/// </summary>
		public string id {get; private set;}
		public string title{ get; private set;}
		public int level{ get; private set;}
		public int morale{ get; private set;}
		public ClanRole role;

		public ClanMember(string id, string title, int level, int morale, string role){
			this.id = id;
			this.title = title;
			this.level = level;
			this.morale = morale;
			this.role = ClanRoleHelper.GetClanRole (role);
		}
	}

    internal static class ClanRoleHelper
    {
        public static string GetString(ClanRole role)
        {
            // Any role other than Leader or Coleader, including Member, becomes "member".
            switch (role)
            {
                case ClanRole.Leader:
                    return "leader";
                case ClanRole.Coleader:
                    return "coleader";
                default:
                    return "member";
            }
        }

        public static ClanRole GetClanRole(string roleString)
        {
            // Matching is exact and case-sensitive, so "Leader" or null gives Member; a round trip
            // through GetString turns such input into "member".
            if (string.Equals(roleString, "leader"))
            {
                return ClanRole.Leader;
            }
            if (string.Equals(roleString, "coleader"))
            {
                return ClanRole.Coleader;
            }
            return ClanRole.Member;
        }
    }
}
