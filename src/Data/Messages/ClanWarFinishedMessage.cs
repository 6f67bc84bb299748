/*
 * Signals the end of a clan war. When received with initial false and clans enabled, it notifies
 * the clans manager. Opening it shows the war result, and only while clans are enabled and the
 * player has a current clan.
 */
using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    public class ClanWarFinishedMessage : AbstractClanMessage
    { 
        public string war;

        public ClanWarFinishedMessage(JsonData obj) : base(obj) 
        {
            war = JSONHelper.GetStringParam(obj, "war");
        }

        public override void onMessageReceived(bool initial)
        {
            if (!initial && Singleton<Clans.ClansManager>.Instance.clansEnabled)
            {
                Singleton<Clans.ClansManager>.Instance.onClanWarFinished();
            }
        }

        public override bool canOpen()
        {
            return Singleton<Clans.ClansManager>.Instance.clansEnabled && Singleton<Clans.ClansManager>.Instance.CurrentClan != null;
        }

        public override void onOpen()
        {
            // The check is repeated here so that a direct call without a clan does nothing.
            if (canOpen())
            {
                Singleton<Clans.ClansManager>.Instance.showWarResult(this);
            }
        }
    }
}
