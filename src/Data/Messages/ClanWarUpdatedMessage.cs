/*
 * One update in a clan war. It carries the war id, a pair of clan ids, user ids and titles
 * labelled a and b, a battle id, and star and percent results, all read from JSON keys of the same
 * names. Non-initial receipt with clans enabled passes the whole message to the clans manager.
 * Opening it switches to the clans panel, but only while the manager's current war exists and has
 * this message's war id.
 */
using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    public class ClanWarUpdatedMessage : AbstractClanMessage
    {
        public string war;
        /// <summary>
        /// Each _a field pairs with its _b field, as two sides of the same update.
        /// </summary>
        public string clan_id_a;
        public string clan_id_b;
        public string user_id_a;
        public string user_id_b;
        public string title_a;
        public string title_b;
        public string battle_id;
        public int stars;
        public int percents;

        public ClanWarUpdatedMessage(JsonData obj) : base(obj)
        {
            war = JSONHelper.GetStringParam(obj, "war");
            clan_id_a = JSONHelper.GetStringParam(obj, "clan_id_a");
            clan_id_b = JSONHelper.GetStringParam(obj, "clan_id_b");
            user_id_a = JSONHelper.GetStringParam(obj, "user_id_a");
            user_id_b = JSONHelper.GetStringParam(obj, "user_id_b");
            title_a = JSONHelper.GetStringParam(obj, "title_a");
            title_b = JSONHelper.GetStringParam(obj, "title_b");
            battle_id = JSONHelper.GetStringParam(obj, "battle_id");
            stars = JSONHelper.GetIntParam(obj, "stars");
            percents = JSONHelper.GetIntParam(obj, "percents");
        }

        public override void onMessageReceived(bool initial)
        {
            if (!initial && Singleton<Clans.ClansManager>.Instance.clansEnabled)
            {
                Singleton<Clans.ClansManager>.Instance.onClanWarUpdated(this);
            }
        }

        public override bool canOpen()
        {
            // A message about an older war cannot be opened once another war is current, because
            // the ids differ.
            return
            Singleton<Clans.ClansManager>.Instance.clansEnabled 
            && Singleton<Clans.ClansManager>.Instance.GetCurrentClanWar() != null
            && Singleton<Clans.ClansManager>.Instance.GetCurrentClanWarId() == war;
        }

        public override void onOpen()
        {
            // The window is closed before the clans panel is shown.
            Singleton<WindowManager>.Instance.CloseWindow();
            GameGUI.instance.ShowClansPanel();
        }
    }
}
