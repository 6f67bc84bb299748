/*
 * Searches clans by name and passes the matches to a callback once. Each returned entry is looked
 * up by id in ClansManager and refreshed from its JSON, so the list holds the manager's clan
 * objects; entries that throw are logged and skipped.
 */
using System;
using LitJson;
using System.Collections.Generic;
using Clans;
using UnityEngine;
using Utils.JSON;

namespace Network.Packets
{
  class ClanSearch : GameNetworkPacket
  {
    private Action<List<Clan>> _callback;

    public ClanSearch(string name, Action<List<Clan>> callback) : base("clan_search")
    {
      AddField("name", name);

      _callback = callback;
    }

    public override void onResponse(JsonData response)
    {
      if (_callback != null)
      {
        var list = new List<Clan>();
        // Without a data array the callback is neither called nor cleared.
        if (response.Keys.Contains("data") && response["data"].IsArray)
        {
          var preParsed = response["data"];
          for (var i = 0; i < preParsed.Count; i++)
          {
            var clanObj = preParsed[i];
            try
              {
              
              var clan = Singleton<ClansManager>.Instance.GetClanById( JSONHelper.GetStringParam( clanObj, "id" ));
              clan.parseFromObject(clanObj);
              
              list.Add(clan);
            }
            catch (Exception e)
            {
              Debug.LogError(e.ToString());
            }
          }

          _callback(list);
          _callback = null;
        }
      }
      
      base.onResponse(response);
    }
  }
}
