/*
 * Joins a clan by id. The id is kept outside the field map so getClanId still works after Kill
 * clears that map.
 */
using LitJson;
using Utils.JSON;
using Clans;

namespace Network.Packets
{
	internal class ClanJoin : GameNetworkPacket
	{
		private string _clanId;
		
		public ClanJoin(string clanId) : base("clan_join")
		{
			AddField("clan", clanId);
			_clanId = clanId;
		}
		
		public string getClanId()
		{
			return _clanId;
		}
	}
}
