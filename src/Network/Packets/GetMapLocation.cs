/*
 * Requests a map location by id and optime, with loctype fixed at 2.
 */
using LitJson;

namespace Network.Packets
{
  public class GetMapLocation : GameNetworkPacket
  {
    public GetMapLocation(string locid, int optime) : base("get_map_location")
    {
      // The response handler adds nothing beyond the base handling.
      AddField("loctype", 2);
      AddField("locid", locid);
      AddField("optime", optime);
    }
    override public void onResponse(JsonData response)
    {
      base.onResponse(response);
    }
  }
}
