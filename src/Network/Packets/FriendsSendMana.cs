/*
 * Sends friends_send_mana with the uids string as a single field.
 */
namespace Network.Packets
{
  public class FriendsSendMana : GameNetworkPacket
  {
    public FriendsSendMana(string uids) : base("friends_send_mana")
    {
      AddField("uids", uids);
    }
  }
}
