/*
 * Downloads a missions XML file for one language and missions version and registers each mission
 * with the global mission controller. It runs as a Process spread over frames. OnStart fills in
 * defaults from GlobalParams and starts the download. OnUpdate polls it until done and parses the
 * text into _xml on that frame. On a later frame it builds every mission and registers it, then
 * calls Done. The constructor resets Game.missions, so registration starts from an empty
 * controller.
 */
using System;
using System.Xml;
using UnityEngine;

namespace Loader.Processes
{
	public class InitializeMissionsProcess : Process
	{
		/// <summary>
		/// A value of -1 here, or null for _language, means "take the value from GlobalParams in
		/// OnStart".
		/// </summary>
		private int _missionsVersion;
		private string _language;
		private WWW _www;
		private XmlDocument _xml;
		private MissionController _missions;

		/// <summary>
		/// Defaults are resolved in OnStart, not here, so GlobalParams values set after
		/// construction but before the start are still picked up.
		/// </summary>
		public InitializeMissionsProcess(int missionsVersion = -1, string language = null)
			: base(1f)
		{
			_missionsVersion = missionsVersion;
			_language = language;
			_missions = Game.missions;
			_missions.Reset();
		}

		public override string Name
		{
			get
			{
				return "Missions initializing";
			}
		}

		public override void OnStart()
		{
			if (_language == null)
			{
				_language = GlobalParams.LANGUAGE;
			}

			if (_missionsVersion == -1)
			{
				_missionsVersion = GlobalParams.VERSION_MISSIONS;
			}

			// With language "EN" and version 7, the path is "xml/en/missions_7.xml".
			string path = "xml/" + _language.ToLower() + "/missions_" + _missionsVersion + ".xml";
			_www = new WWW("https://content.example/ef/content/" + path);
		}

		public override void OnUpdate()
		{
			// Progress moves 1/ProgressSpeed of the remaining gap each frame. With a speed of 10
			// it goes 0, 0.1, 0.19, and so on, approaching 1 without reaching it.
			Progress += (1f - Progress) / ProgressSpeed;

			// The else-if below makes mission building happen on a frame after the download
			// finishes, never on the same frame.
			if (_www != null && _www.isDone)
			{
				if (!string.IsNullOrEmpty(_www.error))
				{
					Debug.LogError(this + ": " + _www.error);
					_www.Dispose();
					_www = null;
					Error();
					return;
				}

				_xml = new XmlDocument();
				// A malformed document makes LoadXml throw XmlException, which is not caught here.
				_xml.LoadXml(_www.text);
				_www.Dispose();
				_www = null;
			}
			else if (_xml != null)
			{
				// These arrays are declared outside the mission loop and cleared for each mission, so
				// a mission without its own requirements or bonus block gets an empty one, and without
				// a switch_cost block gets null.
				MissionRequirement[] requirements = null;
				Price[] bonus = null;
				Price[] switch_cost = null;

				XmlNode missionsInfo = _xml.SelectSingleNode("missions");
				if(missionsInfo == null)
				{
					throw new System.Exception("Missions block not found");
				}

				// The arrays are reset for each mission, so data never carries over from the
				// previous mission.
				foreach(XmlNode mission in missionsInfo)
				{
					requirements = new MissionRequirement[0];
					bonus = new Price[0];
					switch_cost = null;
					string id = GetValueFromXmlAttributesCollectionByName("id", mission.Attributes);
					string npc = GetValueFromXmlAttributesCollectionByName("npc", mission.Attributes);
					string title = GetValueFromXmlAttributesCollectionByName("title", mission.Attributes);
					string description = GetValueFromXmlAttributesCollectionByName("description", mission.Attributes);
					string mission_type = GetValueFromXmlAttributesCollectionByName("mission_type", mission.Attributes);

					foreach(XmlNode node in mission.ChildNodes)
					{
						if(node.Name == "requirements")
						{
							uint requirementNum = 0;
							// Requirements are stored in document order; their idx attribute is
							// passed to the requirement but not used for placement. The array size
							// is the child count.
							requirements = new MissionRequirement[node.ChildNodes.Count];
							foreach(XmlNode rq in node.ChildNodes)
							{
								string idx = GetValueFromXmlAttributesCollectionByName("idx", rq.Attributes);
								string type = GetValueFromXmlAttributesCollectionByName("type", rq.Attributes);
								string value = GetValueFromXmlAttributesCollectionByName("value", rq.Attributes);
								string cnt = GetValueFromXmlAttributesCollectionByName("cnt", rq.Attributes);
								string task = GetValueFromXmlAttributesCollectionByName("task", rq.Attributes);
								var attrs = new MissionRequirement.Attrs(id, idx, type, value, cnt, task);

								MissionRequirement requirement = CreateRequirementObject(attrs);
								requirements[requirementNum++] = requirement;
							}
						}
						else if (node.Name == "bonus")
						{
							// Bonus entries are placed by their 1-based idx attribute, so idx "2"
							// goes to bonus[1]. A missing or unparsable idx becomes 0, and any idx
							// outside 1..count throws IndexOutOfRangeException.
							bonus = new Price[node.ChildNodes.Count];
							foreach (XmlNode bn in node.ChildNodes)
							{
								string idxStr = GetValueFromXmlAttributesCollectionByName("idx", bn.Attributes);
								string valueStr = GetValueFromXmlAttributesCollectionByName("value", bn.Attributes);
								string cntStr = GetValueFromXmlAttributesCollectionByName("cnt", bn.Attributes);
								int idx;
								long cnt;
								int.TryParse(idxStr, out idx);
							    if (long.TryParse(cntStr, out cnt))
							    {
								    bonus[idx - 1] = new Price(valueStr, cnt);
							    }
							    else
							    {
								    Debug.LogError(this + ": bonus cnt is not LONG");
									Error();
							    }
							}
						}
						else if (node.Name == "message")
						{
							
						}
						else if (node.Name == "switch_cost")
						{
							// This uses the same idx placement as bonus. A mission with no
							// switch_cost block keeps null here.
							switch_cost = new Price[node.ChildNodes.Count];
							foreach (XmlNode bn in node.ChildNodes)
							{
								string idxStr = GetValueFromXmlAttributesCollectionByName("idx", bn.Attributes);
								string valueStr = GetValueFromXmlAttributesCollectionByName("value", bn.Attributes);
								string cntStr = GetValueFromXmlAttributesCollectionByName("cnt", bn.Attributes);
								int idx;
								long cnt;
								int.TryParse(idxStr, out idx);
								if (long.TryParse(cntStr, out cnt))
							    {
								    switch_cost[idx - 1] = new Price(valueStr, cnt);
							    }
							    else
							    {
							        Debug.LogError(this + ": skip Price cnt is not LONG");
							        Error();
							    }
							}

						}
					}

					Mission m = new Mission(id, title, description, npc, requirements, bonus);
					// Mission type "2" marks a tournament mission. A missing attribute yields an
					// empty string, so Equals never runs on null.
					if (mission_type.Equals("2"))
						m.SetTournamentMission(switch_cost);
					_missions.RegisterMission(m);
				}

				// Clearing _xml makes this branch run exactly once, so Done is called once.
				_xml = null;
				Done();
			}
		}

		/// <summary>
		/// Returns an empty string for a missing attribute, so callers never receive null.
		/// </summary>
		private string GetValueFromXmlAttributesCollectionByName(string name, XmlAttributeCollection attributes)
		{
			XmlAttribute attribute = attributes[name];
			return attribute == null ? string.Empty : attribute.Value;
		}

		/// <summary>
		/// Several type strings share one class, such as pvp and pvpWin, and the class is told
		/// which through attrs.type. An unknown type returns null, which is stored in the
		/// requirements array as is.
		/// </summary>
		public MissionRequirement CreateRequirementObject(MissionRequirement.Attrs attrs)
		{
			switch(attrs.type)
			{
				case "missionComplete": return new MissionRequirementMissionComplete(attrs);
				case "haveFinishedObjectById": return new MissionRequirementHaveFinishedBuilding(attrs);
				case "start": return new MissionRequirementStart(attrs);
				case "hireUnitById": return new MissionRequirementHireUnitById(attrs);
				case "upgradeUnitById": return new MissionRequirementUpgradeUnitById(attrs);
				case "dispatchUnit": return new MissionRequirementDispatchUnit(attrs);
				case "pvp": return new MissionRequirementPVP(attrs);
				case "pvpWin": return new MissionRequirementPVP(attrs);
				case "pve": return new MissionRequirementPVE(attrs);
				case "pveWin": return new MissionRequirementPVE(attrs);
				case "sendMana": return new Missions.MissionRequirementSendMana(attrs);
				case "receiveManaFromFriends": return new Missions.MissionRequirementReceiveManaFromFriends(attrs);
				case "castSpell": return new MissionRequirementCastSpell(attrs);
				case "clickObject": return new MissionRequirementClickObject(attrs);
				case "destroyBuilding": return new MissionRequirementDestroyBuilding(attrs);
				case "destroyAnyUsing": return new MissionRequirementDestroyUsing(attrs);
				case "destroyBuildingUsing": return new MissionRequirementDestroyUsing(attrs);
				case "dispatchMultiple": return new MissionRequirementDispatchMulitple(attrs);
				case "fullStorageCollect": return new MissionRequirementFullStorageCollect(attrs);
				case "loot": return new MissionRequirementLoot(attrs);
				case "lootUsing": return new MissionRequirementLootUsing(attrs);
				case "revengeAndWin": return new MissionRequirementRevengeAndWin(attrs);
				case "storageCollect": return new MissionRequirementStorageCollect(attrs);
				case "winWithStars": return new MissionRequirementWin(attrs);
				case "winUsingOnly": return new MissionRequirementWin(attrs);
				case "winWithSameOrGreaterCastle": return new MissionRequirementWin(attrs);
				case "winInARow": return new MissionRequirementWinInARow(attrs);
				case "winInARowWithStars": return new MissionRequirementWinInARow(attrs);
				case "winInARowUsingOnly": return new MissionRequirementWinInARow(attrs);
				case "winStyleFive": return new MissionRequirementWinStyleFive(attrs);
			}

			return null;
		}
	}
}
