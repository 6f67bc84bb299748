/*
 * Leaves the current clan; the packet has only its method name.
 */
using LitJson;


namespace Network.Packets
{
	internal class ClanLeave : GameNetworkPacket
	{
		public ClanLeave() : base("clan_leave")
		{
		}
	}
}
