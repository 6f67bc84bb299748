/*
 * Asks for a random rival; the command carries no fields.
 */
namespace Network.Packets
{
  public class GetRandomRival : GameNetworkPacket
  {
    public GetRandomRival() : base("get_random_rival")
    {
      
    }
  }
}
