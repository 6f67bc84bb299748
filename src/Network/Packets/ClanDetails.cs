/*
 * Requests a clan's details and loads them into the Clan object held by ClansManager.
 */
using System;
using LitJson;
using Utils.JSON;
using Clans;

namespace Network.Packets
{
	internal class ClanDetails : GameNetworkPacket
	{
		private string _clanId;
		private Action<Clan> _callback;
		
		public ClanDetails(string clanId, Action<Clan> callback) : base("clan_details")
		{
            AddField("clan", clanId);
			_callback = callback;
			_clanId = clanId;
		}

		public string getClanId()
		{
			return _clanId;
		}
		
		/// <summary>
		/// Uses the id in the response data, not the requested id, to find the clan. The callback
		/// runs at most once. Missing data or id skips the update, but the base handler still runs.
		/// </summary>
		public override void onResponse(JsonData response)
		{
			if (response.Keys.Contains("data"))
			{
                LitJson.JsonData data  = response["data"];
				if (data.Keys.Contains("id"))
				{
                    Clans.Clan clan = ClansManager.Instance.GetClanById(JSONHelper.GetStringParam(data, "id"));
					clan.parseFromObject(data);
					
					if (_callback != null)
					{
						_callback(clan);
					}
					_callback = null;
				}
			}
			
			base.onResponse(response);
		}
	}
}
