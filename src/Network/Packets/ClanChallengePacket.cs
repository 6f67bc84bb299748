/*
 * Builds packets for clan war challenges: issuing one, rejecting one and accepting one. Member
 * lists go out as one field joined with '|', so ["a","b"] becomes "a|b". An empty list sends an
 * empty string.
 */
using System.Collections.Generic;
using LitJson;
using Clans;
using Utils.JSON;

namespace Network.Packets
{
	internal class ClanChallenge : GameNetworkPacket
	{
		public ClanChallenge(string clanId, int time_for_preparations, int time_for_war, List<string> members) : base("clan_challenge")
		{
			AddField("clan", clanId);
            AddField("time_for_preparations", time_for_preparations);
            AddField("time_for_war", time_for_war);
            AddField("members", string.Join("|", members.ToArray()));
		}
	}


    internal class ClanChallengeReject : GameNetworkPacket
    {
        public ClanChallengeReject(string warId) : base("clan_challenge_reject")
        {
			AddField("war", warId);
        }
    }

	
	internal class ClanChallengeAccept : GameNetworkPacket
	{
		/// <summary>
		/// Keeps the war id outside the field map, which Kill clears after the response is handled.
		/// </summary>
		private string _warId;
		
        public ClanChallengeAccept(string warId, List<string> members) : base("clan_challenge_accept")
		{
			_warId = warId;
            AddField("war", warId);
            AddField("members", string.Join("|", members.ToArray()));
		}

		public string getWarId()
		{
			return _warId;
		}
	}
}
