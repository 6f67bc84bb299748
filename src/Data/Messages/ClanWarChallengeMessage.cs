/*
 * Clan war challenge that reads its preparation time, war duration, war id and member count from
 * the JSON. On receipt it refreshes the clans manager's record of the challenging clan and, for
 * non-initial messages, hands itself to the manager. Opening it closes the window and shows the
 * challenge.
 */
using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    public class ClanWarChallengeMessage : AbstractClanMessage
    {
        public int time_for_preparations { get; protected set; }

        public int time_for_war { get; protected set; }

        public string war { get; protected set; }

        public int num_members { get; protected set; }

        public ClanWarChallengeMessage(JsonData obj) : base(obj)
        {
            time_for_preparations = JSONHelper.GetIntParam(obj, "time_for_preparations");
            time_for_war = JSONHelper.GetIntParam(obj, "time_for_war");
            war = JSONHelper.GetStringParam(obj, "war");
            num_members = JSONHelper.GetIntParam(obj, "num_members");
        }

        public override bool canOpen()
        {
            // Only the plain challenge type opens; the _a and _b challenge variants return false.
            return type == MessageType.CLAN_WAR_CHALLENGE;
        }

        public override void onOpen()
        {
            // The current window is closed before the challenge view is shown.
            Singleton<WindowManager>.Instance.CloseWindow();
            
            Singleton<Clans.ClansManager>.Instance.showChallenge(this);
        }

        public override void onMessageReceived(bool initial)
        {
            base.onMessageReceived(initial);

            // This runs even when initial is true. It copies this message's clan name, icon and
            // level onto the clan object that GetClanById returns for clan_id.
            if (Singleton<Clans.ClansManager>.Instance.clansEnabled)
            {
                var clan = Singleton<Clans.ClansManager>.Instance.GetClanById(this.clan_id);
                clan.name = this.clan_name;
                clan.icon = this.clan_icon;
                clan.level = this.clan_level;
            }

            if (!initial && Singleton<Clans.ClansManager>.Instance.clansEnabled)
            {
                Singleton<Clans.ClansManager>.Instance.handlerNewChallengeReceived(this);
            }
        }
    }
}
