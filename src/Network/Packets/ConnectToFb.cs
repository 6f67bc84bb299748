/*
 * Sends connect_to_fb with the Facebook token, the uid and a confirm flag that defaults to 0.
 */
namespace Network.Packets
{
  public class ConnectToFb : GameNetworkPacket
  {
    public ConnectToFb(string accessToken, string uid, int confirm = 0) : base("connect_to_fb")
    {
      AddField("fb_token", accessToken);
      AddField("uid", uid);
      AddField("confirm", confirm);
    }
  }
}
