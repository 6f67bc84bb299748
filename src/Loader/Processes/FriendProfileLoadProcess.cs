/*
 * Asks the server for a clan member's objects with "get_friend_profile" and stores the outcome as
 * a FriendResponseData. A result other than "ok" is kept with a null profile and null objects, and
 * the process still ends Done. Only a malformed reply makes it fail. The profile is built locally
 * from the ClanMember's id, morale, level and title, and every other field is zero or null.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Clans;

namespace Loader.Processes
{
	public class FriendProfileLoadProcess: Process
	{
		private readonly GameNetwork _network;
		private readonly ClanMember _friendInfo;
		private FriendResponseData _data;

		public FriendProfileLoadProcess(GameNetwork network, ClanMember friendInfo)
			:base(1f)
		{
			_network = network;
			_friendInfo = friendInfo;
		}

		public override void OnStart()
		{
			GameNetworkPacket request = new GameNetworkPacket("get_friend_profile");
			request.AddField("member", _friendInfo.id);
			_network.SendPacket(request, HandlerLoadFriendData);
		}

		private void HandlerLoadFriendData(GameNetworkPacket packet, JsonData response)
		{
			try
			{
				ParseResponse(response);
				Done();
			}catch (Exception)
			{
				Error();
			}
		}

		private void ParseResponse(JsonData response)
		{
			ICollection<string> keys = response.Keys;

			if (!keys.Contains("result") && !keys.Contains("error"))
			{
				throw new Exception("Incorrect friend profile response");
			}
			// When both keys are present, "result" wins, and "error" is read only when "result" is
			// absent.
			string result = !keys.Contains("result") ? (string) response["error"] : (string) response["result"];
			if (result != "ok")
			{
				_data = new FriendResponseData(result, null, null);
				return;
			}
			
			if (!keys.Contains("objects"))
			{
				throw new Exception("Objects not found");
			}

			ObjectData[] objects = ParseObjects(response["objects"]);
			ProfileData profile = new ProfileData(_friendInfo.id, 0, 0, 0, 0, 0, 
				_friendInfo.morale, _friendInfo.level, 0, _friendInfo.title, 0, null, null, null);
			_data = new FriendResponseData(result, profile, objects);
		}

		public FriendResponseData Data
		{
			get { return _data; }
		}
	}
}
