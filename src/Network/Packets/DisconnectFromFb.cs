/*
 * Sends disconnect_from_fb in one of two forms.
 */
namespace Network.Packets
{
  public class DisconnectFromFb : GameNetworkPacket
  {
    public DisconnectFromFb(string uid) : base("disconnect_from_fb")
    {
      AddField("uid", uid);
    }

    /// <summary>
    /// Adds the local uid and local auth to the social uid.
    /// </summary>
    public DisconnectFromFb(string socialUid, string localUid, string auth) : base("disconnect_from_fb")
    {
      AddField("uid", socialUid);
      AddField("local_uid", localUid);
      AddField("local_auth", auth);
    }
  }
}
