/*
 * Requests the details of a clan war by its war id.
 */
using LitJson;
using Utils.JSON;
using Data.Messages;

namespace Network.Packets
{
  class ClanWarDetails : GameNetworkPacket
  {
    private ClanWarFinishedMessage _msg;

    public ClanWarDetails(ClanWarFinishedMessage msg) : base("clan_war_details")
    {
      AddField("war", msg.war);
      _msg = msg;
    }

    /// <summary>
    /// This form leaves msg null; only the message form keeps it.
    /// </summary>
    public ClanWarDetails(string war) : base("clan_war_details")
    {
      AddField("war", war);
    }

    public ClanWarFinishedMessage msg
    {
      get { return _msg; }
    }
  }
}
