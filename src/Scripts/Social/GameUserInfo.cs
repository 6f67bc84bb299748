/*
 * A user record that is always flagged as an app friend and can be filled from a JSON object with
 * title, level and optional clan details; title and level start empty until parseDataObject runs.
 */
using System;
using Utils.JSON;
using LitJson;

namespace Scripts.Social {

public class GameUserInfo : UserInfo
{
	public GameUserInfo(string uid, string firstName, string lastName, string avatarUrl) : base(uid, firstName, lastName, avatarUrl, true)
	{
		title = String.Empty;
		level = String.Empty;
	}

	public string title {get; private set;}
	public string level {get; private set;}
	public bool clanMember { get; private set;}
	public string clanTitle { get; private set;}
	public string clanIcon { get; private set;}
	public string clanId {get; private set;}

	public void parseDataObject(JsonData data)
	{
		title = JSONHelper.GetStringParamAuto(data, "title", String.Empty);
		level = JSONHelper.GetStringParamAuto(data, "level", String.Empty);

		// Clan fields are set only when clan_name is present; otherwise clanMember stays false,
		// and a later call without it leaves earlier clan values in place.
		if (data.Keys.Contains("clan_name"))
		{
			clanMember = true;
			clanTitle = JSONHelper.GetStringParamAuto(data, "clan_name", String.Empty);
			clanIcon = JSONHelper.GetStringParamAuto(data, "clan_icon", String.Empty);
			clanId = JSONHelper.GetStringParamAuto(data, "clan_id", String.Empty);
		}
	}
}
}
