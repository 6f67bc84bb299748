/*
 * Sends friends_get_info with the uids string as a single field.
 */
namespace Network.Packets
{
  public class FriendsGetInfo : GameNetworkPacket
  {
    public FriendsGetInfo(string uids) : base("friends_get_info")
    {
      AddField("uids", uids);
    }
  }
}
