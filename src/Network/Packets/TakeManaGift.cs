/*
 * Sends take_mana_gift with the giver's uid and a time value.
 */
namespace Network.Packets
{
  public class TakeManaGift : GameNetworkPacket
  {
    public TakeManaGift(string uid, int time) : base("take_mana_gift")
    {
      AddField("uid", uid);
      AddField("time", time);
    }
  }
}
