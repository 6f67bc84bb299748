/*
 * Sends tournament_participate with the tournament id under the field "id".
 */
namespace Network.Packets
{
  public class TournamentParticipate : GameNetworkPacket
  {
    public TournamentParticipate(string tournamentId) : base("tournament_participate")
    {
      AddField("id", tournamentId);
    }
  }
}
