/*
 * Signals that a clan war started. It reads the war duration and, for non-initial receipt with
 * clans enabled, notifies the clans manager.
 */
using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    public class ClanWarStartMessage : AbstractClanMessage
    {
        public int time_for_war;

        public ClanWarStartMessage(JsonData obj) : base(obj)
        {
            time_for_war = JSONHelper.GetIntParam(obj, "time_for_war");
        }

        public override void onMessageReceived(bool initial)
        {
            if (!initial && Singleton<Clans.ClansManager>.Instance.clansEnabled)
            {
                Singleton<Clans.ClansManager>.Instance.onClanWarStarted();
            }
        }
    }
}
