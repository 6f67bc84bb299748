/*
 * Tells the clans manager that a clan war was accepted. It stores the war id and preparation time
 * read from the JSON.
 */
using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    public class ClanWarAcceptedMessage : AbstractClanMessage
    { 
        public string war;
        public int time_for_preparations;

        public ClanWarAcceptedMessage(JsonData obj) : base(obj) 
        {
            war = JSONHelper.GetStringParam(obj, "war");
            time_for_preparations = JSONHelper.GetIntParam(obj, "time_for_preparations");
        }

        public override void onMessageReceived(bool initial)
        {
            // Does nothing when initial is true or clans are disabled. Only the war id is passed
            // on; the preparation time is not.
            if (!initial && Singleton<Clans.ClansManager>.Instance.clansEnabled)
            {
                Singleton<Clans.ClansManager>.Instance.onClanWarAccepted(war);
            }
        }
    }
}
