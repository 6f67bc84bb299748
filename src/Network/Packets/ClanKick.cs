/*
 * Removes a clan member by user id. The id stays readable through getUserId after the field map is
 * cleared.
 */
using LitJson;
using Utils.JSON;


namespace Network.Packets
{
	internal class ClanKick : GameNetworkPacket
	{
		private string _uid;
		
		public ClanKick(string userId) : base("clan_kick")
		{
			AddField("member", userId);
			_uid = userId;
		}

		public string getUserId()
		{
			return _uid;
		}
		
	}
}
