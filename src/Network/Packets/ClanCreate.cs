/*
 * Creates a clan from name, type, icon, description and minimum level and morale, and records the
 * new clan id from the response.
 */
using System;
using LitJson;
using Utils.JSON;


namespace Network.Packets
{
	internal class ClanCreate : GameNetworkPacket
	{
		public string clanId;
		
		public ClanCreate(string name, string clanType, string icon, string description, int minLevel, int minMorale) : base("clan_create")
		{
			AddField("name", name);
			AddField("type", clanType);
            AddField("icon", icon);
			AddField("description", description);
            AddField("min_level", minLevel);
            AddField("min_morale", minMorale);
		}
		
		/// <summary>
		/// clanId is set only when result is "OK" in any letter case and clan_id is present. The
		/// handler runs either way, so it must allow clanId to be null.
		/// </summary>
		public override void onResponse(JsonData response)
		{
			if (JSONHelper.GetStringParam(response, "result").ToUpper() == "OK")
			{
				if (response.Keys.Contains("clan_id"))
				{
					clanId = JSONHelper.GetStringParam(response, "clan_id");
                }
			}
			
			base.onResponse(response);
		}
	}
}
