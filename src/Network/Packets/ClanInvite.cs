/*
 * Invites a user to the clan, sending the user id as "member".
 */
using LitJson;


namespace Network.Packets
{
	public class ClanInvite : GameNetworkPacket
	{
		public ClanInvite(string userId) : base("clan_invite")
		{
			AddField("member", userId);
		}
	}
}
