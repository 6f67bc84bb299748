/*
 * Asks to join a clan by id through a "clan_join_request" call.
 */
using LitJson;


namespace Network.Packets
{
	public class ClanClosedJoinRequest : GameNetworkPacket
	{
		public ClanClosedJoinRequest(string clanId) : base("clan_join_request")
		{
			AddField("clan", clanId);
		}
	}
}
