/*
 * Keeps per-group message lists and unread counters in step with the server and tells listeners
 * when the total unread count changes. Init sends its response through the same OnResponse path
 * that later replies use. That first pass marks its messages as initial and, instead of raising
 * the event, starts a repeating timer. On each tick, if polling is enabled, the timer requests new
 * messages and routes the reply back into OnResponse. Incoming JSON becomes typed messages through
 * CreateMessageFromObj, which are filed into groups created on demand.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Data;
using Data.Messages;
using Network;
using Network.Packets;
using LitJson;
using Utils.JSON;


[PrefabAttribute("Prefabs/Managers/MessageManager")]
public class MessageManager : Singleton<MessageManager>
{
	/// <summary>
	/// The arguments are the new total unread count and whether that total grew since the previous
	/// response.
	/// </summary>
	public event Action<int, bool> OnUnreadedMessagesRefresh;
	
	/// <summary>
	/// Seconds between polls; a value of 0 or less means the timer is never started.
	/// </summary>
	float _periodicUpdate = 20;
	
	Dictionary<string, MessageGroup> _messageGroups;
	bool _initialResponseReceived;
	float _lastUpdateTime;
	bool _periodicUpdateEnabled;

	/// <summary>
	/// Must run before any other member that touches groups, because it creates the dictionary.
	/// </summary>
	public void Init(JsonData response)
	{
		_messageGroups = new Dictionary<string, MessageGroup>();
		OnResponse(null, response);
	}
	
	public MessageGroup GetMessageGroup(string group)
	{
		// An unknown name creates and registers an empty group, so this lookup never returns null.
		if (_messageGroups.ContainsKey(group))
		{
			return _messageGroups[group];
		}
		
		MessageGroup result = new MessageGroup(group);
		_messageGroups.Add(group, result);
		return result;
	}
	
	public void MarkMessageGroupReaded(string group)
	{
		MessageGroup messageGroup = GetMessageGroup(group);
		if (messageGroup.unreadedMessages > 0)
		{
			// The server is told how many messages were read before the local count is cleared.
			Game.controller.MarkMessageGroupReaded(group, messageGroup.unreadedMessages, 0);
			messageGroup.unreadedMessages = 0;

			if (OnUnreadedMessagesRefresh != null)
			{
				OnUnreadedMessagesRefresh(totalActualUnreadedMessages, false);	
			}
		}
	}

	void PeriodicUpdate()
	{
		// The timer keeps firing while polling is disabled, but ticks do nothing. Polling stays
		// off until PeriodicUpdateEnabled is set to true.
		if (!PeriodicUpdateEnabled)
		{
			return;
		}

		Debug.Log("Messages periodic update " + (Time.time - _lastUpdateTime));
		_lastUpdateTime = Time.time;
		Game.network.SendPacket(new GetNewMessages(), OnResponseHandler);
	}
	
	void OnResponseHandler(GameNetworkPacket packet, JsonData response)
	{
		Game.network.CriticalPacketHandlerImpl(packet, response, OnResponse);
	}

	public void OnResponse(GameNetworkPacket packet, JsonData response)
	{
		// The total before parsing is compared afterwards to tell listeners whether new unread
		// messages arrived.
		int _oldUnreadedMessages = totalActualUnreadedMessages;
		
		if (response.Keys.Contains("messages") && response["messages"].IsArray)
		{
			ParseMessages(response["messages"]);
		}
		
		if (response.Keys.Contains("message_counters") && response["message_counters"].IsObject)
		{
			ParseMessageCounters(response["message_counters"]);
		}
		
		// The first response, the one from Init, raises no event; it only starts polling.
		if (_initialResponseReceived)
		{
			if (OnUnreadedMessagesRefresh != null)
			{
				OnUnreadedMessagesRefresh(totalActualUnreadedMessages, totalActualUnreadedMessages > _oldUnreadedMessages);	
			}
		}
		else
		{
			_initialResponseReceived = true;
			
			if (_periodicUpdate > 0)
			{
				InvokeRepeating("PeriodicUpdate", _periodicUpdate, _periodicUpdate);
			}
		}
	}
	
	void ParseMessages(JsonData messagesJson)
	{
		int messagesCount = messagesJson.Count;
		
		for (int i=0; i<messagesCount; i++)
		{
			JsonData obj = null;

			// Entries may be JSON text, which is parsed, or JSON objects; any other entry is
			// skipped.
			if (messagesJson[i].IsString)
			{					
				obj = JsonMapper.ToObject((string)messagesJson[i]);							
			}
			else if (messagesJson[i].IsObject)
			{ 
				obj = messagesJson[i];
			}

			if (obj != null)
			{
				AbstractMessage message = CreateMessageFromObj(obj);
				if (message != null)
				{
					MessageGroup messageGroup = GetMessageGroup(message.group);
					messageGroup.addNewMessage(message);

					// Passes true for messages that arrive with the initial response and false for
					// later ones.
					message.onMessageReceived(!_initialResponseReceived);
				}
			}
		}
	}
	
	void ParseMessageCounters(JsonData obj)
	{
		foreach (string group in obj.Keys)
		{
			int unreadedMessages = JSONHelper.GetIntParam(obj, group);
			MessageGroup messageGroup = GetMessageGroup(group);
			// Counters replace a group's unread count instead of adding to it. For example, with
			// groups a and b at 2 each, counters {a: 3} give a total of 5, and the event reports
			// (5, true).
			messageGroup.unreadedMessages = unreadedMessages;
		}
	}

	
	
	public int totalActualUnreadedMessages
	{
		get
		{
			int result = 0;
			if (_messageGroups != null)
			{
				foreach (KeyValuePair<string, MessageGroup> pair in _messageGroups)
				{
					result += pair.Value.unreadedMessages;
				}
			}

			return result;
		}
	}
	
	
	public bool PeriodicUpdateEnabled
	{
		get
		{
			return _periodicUpdateEnabled;		
		}
		set
		{
			_periodicUpdateEnabled = value;
		}
	}

	public static AbstractMessage CreateMessageFromObj(JsonData obj)
	{
		// Dispatches on the "t" field. A missing or unlisted type returns null, and ParseMessages
		// drops it.
		string messageType = JSONHelper.GetStringParam(obj, "t");

		if (messageType != null)
		{
			switch (messageType)
			{
				case "attack":
					bool revenge = JSONHelper.GetBoolParam(obj, "revenge");
					string war = JSONHelper.GetStringParam(obj, "war");
					// A revenge flag takes precedence over a war id; only non-revenge attacks with
					// a non-empty war value become clan-war attacks.
					if (revenge)
					{
						return new RevengeMessage(obj);
					}
					else if (war != string.Empty && war != "")
					{
						return new ClanWarAttackMessage(obj);
					}
					else
					{
						return new AttackMessage(obj);
					}

				case "mana_gift":
					return new ManaGiftMessage(obj);

				case "clan_new_member":
				case "clan_join_request":
					return new ClanNewMemberMessage(obj);

				case "clan_member_leave":
					return new ClanMemberLeaveMessage(obj);

				case "clan_member_set_role":
					return new ClanSetRoleMessage(obj);

				case "clan_war_start":
					return new ClanWarStartMessage(obj);

				case "clan_war_timeout":
					return new ClanWarTimeoutMessage(obj);

				case "clan_war_challenge":
				case "clan_war_challenge_a":
				case "clan_war_challenge_b":
					return new ClanWarChallengeMessage(obj);

				case "clan_war_finish":
					return new ClanWarFinishedMessage(obj);

				case "clan_war_challenge_accepted":
				case "clan_war_challenge_accepted_ab":
					return new ClanWarAcceptedMessage(obj);

				case "clan_war_challenge_rejected":
				case "clan_war_challenge_rejected_a":
				case "clan_war_challenge_rejected_b":
					return new ClanWarRejectedMessage(obj);

				case "clan_war_update":
					return new ClanWarUpdatedMessage(obj);

				case "clan_member_kick":
					return new ClanMemberKickMessage(obj);

				case "clan_invite":
					return new ClanInviteMessage(obj);
			}
		}

		return null;
	}
}
