/*
 * Requests a stored battle replay from the game server and turns the JSON reply into a
 * ReplayResponseData exposed through Data. OnStart sends a "load_battle_log" packet with the
 * battle and victim uid taken from the AttackMessage. The network callback parses the reply and
 * then marks the process Done, or logs the exception message and marks it as an error. Parsing
 * checks in order the result, the battle info with its objects, the defender and attacker
 * profiles, and the battle log array. It throws on the first missing or malformed part, so Data
 * stays null unless every step succeeds.
 */
using System;
using Data.Messages;
using LitJson;
using Library;
using UnityEngine;
using Utils.JSON;
using System.Collections.Generic;

namespace Loader.Processes
{
	public class BattleLogDataProcess: Process
	{
		private readonly AttackMessage _message;
		private readonly GameNetwork _network;
		private ReplayResponseData _data;

		public BattleLogDataProcess(GameNetwork network, AttackMessage message)
			: base(1f)
		{
			_network = network;
			_message = message;
		}

		public override void OnStart()
		{
			GameNetworkPacket packet = new GameNetworkPacket("load_battle_log");
			packet.AddField("battleid", _message.battle);
			packet.AddField("victim", _message.uid);
			_network.SendPacket(packet, HandlerLoadBattleLog);
		}

		/// <summary>
		/// Any exception thrown while parsing is caught here and turned into Error(), including a
		/// failed LitJson cast, and only its message is logged. Done() runs only after _data has
		/// been assigned.
		/// </summary>
		private void HandlerLoadBattleLog(GameNetworkPacket packet, JsonData response)
		{
			try
			{
				ParseResponse(response);
				Done();
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
				Error();
			}
		}


		private void ParseResponse(JsonData response)
		{
				ICollection<string> keys = response.Keys;
				// The result must be present and exactly "ok". A non-string result makes the cast
				// throw, which the handler also catches.
				if (!keys.Contains("result") || (string) response["result"] != "ok")
				{
					throw new Exception("Incorrect replay response");
				}
				if (!keys.Contains("battle_info") || !response["battle_info"].IsObject)
				{
					throw new Exception("Battle info not found");
				}

				JsonData battleInfo = response["battle_info"];
				keys = battleInfo.Keys;
				if (!keys.Contains("objects"))
				{
					throw new Exception("Objects not found");
				}

				ObjectData[] objects = ParseObjects(battleInfo["objects"]);

				if (!keys.Contains("defender"))
				{
					throw new Exception("Defender profile not found");
				}
				ProfileData defender = ParseProfileData(battleInfo["defender"]);

				if (!keys.Contains("attacker"))
				{
					throw new Exception("Attacker profile not found");
				}
				ProfileData attacker = ParseProfileData(battleInfo["attacker"]);

				// The battle log is read from the top-level response, while objects and both
				// profiles come from inside battle_info.
				if (!response.Keys.Contains("battle_log"))
				{
					throw new Exception("Battle log not found");
				}
				BattleLogEntryData[] battleLog = ParseBattleLog(response["battle_log"]);
				_data = new ReplayResponseData(defender, attacker, objects, battleLog);
		}

		/// <summary>
		/// Each entry must have an integer type and a "data" array whose first element is an
		/// integer frame. Frames must not decrease: 0, 5, 5, 9 passes, but 5 followed by 3 throws.
		/// The result has one slot per input entry, and every slot gets filled because any entry
		/// that can't be built throws.
		/// </summary>
		protected BattleLogEntryData[] ParseBattleLog(JsonData battleLogData)
		{
			if (!battleLogData.IsArray)
			{
				throw new Exception("Incorrect battle log type");
			}

			BattleLogEntryData[] battleLog = new BattleLogEntryData[battleLogData.Count];
			LibraryContainer library = LibraryContainer.instance;
			int lastFrame = 0;
			int battleLogIndex = 0;
			for (int i = 0; i < battleLogData.Count; i++)
			{
				JsonData battleLogEntry = battleLogData[i];
				// The type is read with 0 as the fallback value, and any value that IntToType maps
				// to Unknown rejects the whole log.
				BattleLogEntryData.Type type = BattleLogEntryData.IntToType(JSONHelper.GetIntParamAuto(battleLogEntry, "type", 0));
				if (type == BattleLogEntryData.Type.Unknown)
				{
					throw new Exception("Unknown battle log entry type");
				}
				if (!battleLogEntry.Keys.Contains("data") || !battleLogEntry["data"].IsArray)
				{
					throw new Exception("Battle log entry data not found");
				}

				battleLogEntry = battleLogEntry["data"];
				if (battleLogEntry.Count == 0 || !battleLogEntry[0].IsInt)
				{
					throw new Exception("Battle log entry without frame");
				}

				int frame = (int) battleLogEntry[0];
				if (frame < lastFrame)
				{
					throw new Exception("Wrong battle log frames sequence");
				}
				lastFrame = frame;

				BattleLogEntryData entry = null;
				// The data layouts after the frame are: Dispatch and CastSpell use unit id string,
				// x, y, spellMode; SelectTarget and BuildingDestroyed use two ints; StartFrame and
				// FinishFrame take nothing more; the attack, defend and damage types use x, y,
				// changes. Only minimum counts are checked, and each int param is read with 0 as
				// the fallback. A unit id must resolve in the library.
				switch (type)
				{
					case BattleLogEntryData.Type.Dispatch:
					case BattleLogEntryData.Type.CastSpell:
						if (battleLogEntry.Count < 5)
						{
							throw new Exception("Incorrect dispatch frame parameters count");
						}
						if (!battleLogEntry[1].IsString)
						{
							throw new Exception("Incorrect unit id type");
						}
						LibraryItem unit = library.GetItemById((string) battleLogEntry[1]);
						if (unit == null)
						{
							throw new Exception("Unknown unit in battle log");
						}
						int x = JSONHelper.GetIntParamAuto(battleLogEntry, 2, 0);
						int  y = JSONHelper.GetIntParamAuto(battleLogEntry,3,0);
						int spellMode = JSONHelper.GetIntParamAuto(battleLogEntry, 4, 0);
						entry = new BattleLogEntryData(type, frame, unit, x, y, spellMode);
						break;
					case BattleLogEntryData.Type.SelectTarget:
					case BattleLogEntryData.Type.BuildingDestroyed:
						if (battleLogEntry.Count < 3)
						{
							throw new Exception("Incorrect battle log entry parameters count");
						}
					// x and y are declared in the Dispatch case, but the whole switch block shares
					// one scope, so the later cases reuse them. Here data element 1 goes into x.
					x = JSONHelper.GetIntParamAuto(battleLogEntry, 1, 0);
					int objectId = JSONHelper.GetIntParamAuto(battleLogEntry, 2, 0);
						entry = new BattleLogEntryData(type, frame, x, objectId);
						break;
					case BattleLogEntryData.Type.StartFrame:
					case BattleLogEntryData.Type.FinishFrame:
						entry = new BattleLogEntryData(type, frame);
						break;
					case BattleLogEntryData.Type.StartAttack:
					case BattleLogEntryData.Type.StartDefend:
					case BattleLogEntryData.Type.DamageBuilding:
					case BattleLogEntryData.Type.DamageUnit:
						if (battleLogEntry.Count < 4)
						{
							throw new Exception("Incorrect battle log entry parameters count");
						}

						 x = JSONHelper.GetIntParamAuto(battleLogEntry, 1, 0);
						 y = JSONHelper.GetIntParamAuto(battleLogEntry, 2, 0);
						int changes = JSONHelper.GetIntParamAuto(battleLogEntry, 3, 0);
						entry = new BattleLogEntryData(type, frame,x, y, changes);
						break;
				}
				// A type that passed the Unknown check but has no case here leaves entry null and
				// aborts the whole parse.
				if (entry == null)
				{
					throw new Exception("Unsupported battle log entry");
				}
				battleLog[battleLogIndex++] = entry;
			}
			return battleLog;
		}


		public ReplayResponseData Data
		{
			get { return _data; }
		}
	}
}
