/*
 * Invitation to join a clan. It can be opened only while the player has no current clan. Opening
 * it plays a click, sends a join request for this message's clan with the clans manager's join
 * handler, shows the wait indicator and closes the window.
 */
using LitJson;
using Network.Packets;
using Utils.JSON;

namespace Data.Messages
{
    public class ClanInviteMessage : AbstractClanMessage
    { 
        public ClanInviteMessage(JsonData obj) : base(obj) {}

        public override bool canOpen()
        {
            return Singleton<Clans.ClansManager>.Instance.CurrentClan == null;
        }

        public override void onOpen()
        {
            base.onOpen();

            Singleton<AudioManager>.Instance.PlayClick();
            Game.network.SendPacket(new ClanJoin(clan_id), Singleton<Clans.ClansManager>.Instance.handlerJoinClanResult);

            GameGUI.instance.isPleaseWaitShown = true;

            Singleton<WindowManager>.Instance.CloseWindow();
        }
    }
}
