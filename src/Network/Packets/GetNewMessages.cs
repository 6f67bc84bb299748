/*
 * Asks for new messages; the command carries no fields.
 */
namespace Network.Packets
{
  public class GetNewMessages : GameNetworkPacket
  {
    public GetNewMessages() : base("get_new_messages")
    {
    }
  }
}
