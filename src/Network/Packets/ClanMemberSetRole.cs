/*
 * Changes a clan member's role and sends it as the string from ClanRoleHelper. The public fields
 * keep the enum value and the member id for later use in response handling.
 */
using LitJson;
using Clans;

namespace Network.Packets
{
	public class ClanMemberSetRole : GameNetworkPacket
    {
        public ClanRole role;
        public string memberUid;

		public ClanMemberSetRole(string uid, ClanRole clanRole) : base("clan_member_set_role")
		{
            role = clanRole;
            memberUid = uid;

			AddField("member", memberUid);
            AddField("role", ClanRoleHelper.GetString(role));
		}
	}
}
