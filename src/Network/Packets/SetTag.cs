/*
 * Sends set_tag with the tag name and its string value.
 */
namespace Network.Packets
{
  public class SetTag : GameNetworkPacket
  {
    public SetTag(string tag, string value) : base("set_tag")
    {
      AddField("tag", tag);
      AddField("value", value);
    }
  }
}
