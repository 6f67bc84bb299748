/*
 * Disbands the player's clan; the packet carries only its method name.
 */
using LitJson;


namespace Network.Packets
{
	internal class ClanDisband : GameNetworkPacket
	{
		public ClanDisband() : base("clan_disband")
		{
		}
	}
}
