/*
 * Requests one page of the player rating and passes the parsed rows, the player's rank and the
 * player's score to a callback once. Rows that throw while parsing are logged and skipped.
 */
using System;
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using Gui.Rating;
using Utils.JSON;

namespace Network.Packets
{
  public class GetRatings : GameNetworkPacket
  {
    private Action<List<UserListData>, int, int> _callback;

    public GetRatings(uint page, Action<List<UserListData>, int, int> callback) : base("get_ratings")
    {
      AddField("page", page);
      // The page size is fixed at 100 rows.
      AddField("items_per_page", 100u);

      _callback = callback;
    }

    override public void onResponse(JsonData response)
    {
      if (_callback != null)
      {
        var resultList = new List<UserListData>();
        if (response.Keys.Contains("data") && response["data"].IsArray)
        {
          var preParsedList = response["data"];
          for (var index = 0; index < preParsedList.Count; index++)
          {
            var user = preParsedList[index];
            try
            {
              var item = new UserListData();
              item.parseFromObject(user);
              resultList.Add(item);
            }
            catch (Exception e)
            {
              Debug.LogError(e.ToString());
            }
          }

          // Rank defaults to 101 and score to 0 when the response omits them.
          var currentUserRank = 101;
          if (response.Keys.Contains("rank"))
          {
            currentUserRank = JSONHelper.GetIntParamAuto(response, "rank");
          }
          var currentUserRankedValue = 0;
          if (response.Keys.Contains("score"))
          {
            currentUserRankedValue = JSONHelper.GetIntParamAuto(response, "score");
          }
          _callback(resultList, currentUserRank, currentUserRankedValue);
        }

        // Cleared even when no data array came, so a later response never calls it.
        _callback = null;
      }
      
      base.onResponse(response);
    }
  }
}
