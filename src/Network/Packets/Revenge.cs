/*
 * Sends revenge with the victim id and the optime value.
 */
namespace Network.Packets
{
  public class Revenge : GameNetworkPacket
  {
    public Revenge(string victim, int optime) : base("revenge")
    {
      AddField("victim", victim);
      AddField("optime", optime);
    }
  }
}
