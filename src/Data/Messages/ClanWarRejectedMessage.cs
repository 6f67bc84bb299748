/*
 * War-rejection message that notifies the clans manager only for the plain rejected type,
 * non-initial receipt and enabled clans.
 */
using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    public class ClanWarRejectedMessage : AbstractClanMessage
    {
        public ClanWarRejectedMessage(JsonData obj) : base(obj) {}

        public override void onMessageReceived(bool initial)
        {
            // The _a and _b rejected variants stop here and never reach the manager.
            if (type != MessageType.CLAN_WAR_CHALLENGE_REJECTED)
                return;

            if (!initial && Singleton<Clans.ClansManager>.Instance.clansEnabled)
            {
                Singleton<Clans.ClansManager>.Instance.onClanWarRejected();
            }
        }
    }
}
