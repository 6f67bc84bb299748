/*
 * Signals a clan war timeout. It notifies the clans manager only when initial is false and clans
 * are enabled.
 */
using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    public class ClanWarTimeoutMessage : AbstractClanMessage
    {
        public ClanWarTimeoutMessage(JsonData obj) : base(obj) {}

        public override void onMessageReceived(bool initial)
        {
            if (!initial && Singleton<Clans.ClansManager>.Instance.clansEnabled)
            {
                Singleton<Clans.ClansManager>.Instance.onClanWarTimeout();
            }
        }
    }
}
