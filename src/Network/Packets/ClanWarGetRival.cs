/*
 * Requests a clan war rival; the command carries no fields.
 */
namespace Network.Packets
{
  public class ClanWarGetRival : GameNetworkPacket
  {
    public ClanWarGetRival() : base("clan_war_get_rival")
    {

    }
  }
}
