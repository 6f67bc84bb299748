/*
 * Tracks all registered missions and moves them through NotStarted, Started, ReadyToFinish and
 * Finished. Requirements that can currently change are kept in a table keyed by their runtime
 * type, so each game event handler walks only requirements of its own type. A requirement that
 * reports progress marks its mission as modified. Update then checks at most one modified mission
 * per call and advances its state, while UpdateOnServer sends the serialized progress of flagged
 * missions. Reset must run before anything else, and LoadProgress sets the flag that Update waits
 * for.
 */
using System;
using System.Collections.Generic;
using Library;
using LitJson;
using Missions;
using UnityEngine;

public class MissionController
{
	public event Action<Mission> HandlerMissionStateChanged;

	private List<Mission> _missions;
	private Dictionary<string, Mission> _missionsById;
	private List<Mission> _missionStarted;
	private List<Mission> _missionsTournament;
	private List<Mission> _missionsFinished;
	/// <summary>
	/// Holds the start requirements of missions not yet started and the finish requirements of
	/// started missions, grouped by exact runtime type.
	/// </summary>
	private Dictionary<Type, List<MissionRequirement>> _activeRequirementsByType;
	/// <summary>
	/// Queue read by Update in marking order; the mission's modified flag keeps it from being
	/// queued twice.
	/// </summary>
	private List<Mission> _modifiedMissions;
	/// <summary>
	/// Missions whose progress the next UpdateOnServer call sends; guarded by each mission's
	/// requiredUpdateOnServer flag.
	/// </summary>
	private List<Mission> _modifiedMissionsServer;
	private bool _inited;
	
	/// <summary>
	/// All fields start as null, so this has to run before RegisterMission or LoadProgress. It also
	/// clears the inited flag, which pauses Update until the next load.
	/// </summary>
	public void Reset() {
		_missions = new List<Mission>();
		_missionsById = new Dictionary<string, Mission>();
		_missionStarted = new List<Mission>();
		_missionsTournament = new List<Mission>();
		_missionsFinished = new List<Mission>();
		_activeRequirementsByType = new Dictionary<Type, List<MissionRequirement>>();
		_modifiedMissions = new List<Mission>();
		_modifiedMissionsServer = new List<Mission>();
		_inited = false;
	}
	
	/// <summary>
	/// A duplicate id is logged and the new object ignored. Only start requirements become active
	/// here; finish requirements join when the mission starts.
	/// </summary>
	public void RegisterMission(Mission mission) {
		if(!_missionsById.ContainsKey(mission.id)) {
			mission.OnRegister();
			_missions.Add(mission);
			_missionsById.Add(mission.id, mission);
			
			RegisterActiveRequirements(mission.GetRequirementsByMode(MissionRequirement.Mode.Start));
		}else{
			Debug.LogError("Mission with id " + mission.id + " already registered");
		}
	}

	/// <summary>
	/// Each entry maps a mission id to a '|'-separated string whose first field is the status. For
	/// "active", the fourth field is the progress string. Unknown ids are skipped but still
	/// counted, so they stop StartMissionHistory from running.
	/// </summary>
	public void LoadProgress(JsonData data) {
		int count = 0;
		
		if(data != null) {
			var dataDict = data.Keys;
			foreach(string id in dataDict) {
				if(_missionsById.ContainsKey(id)) {
					Mission mission = _missionsById[id];

					string[] arr = data[id].ToString().Split('|');
					if (arr[0] == "active")
					{
						mission.DeserializeProgress(arr[3]);
						SetMissionStarted(mission, true);
					}
					else if (arr[0] == "complete")
					{
						SetMissionFinished(mission, true);
					}
				}
				
				count++;
			}
		}

		// Finishing at load skips this call, so every finished mission is replayed here after all
		// entries are read. That lets mission-complete requirements of other missions see it.
		foreach (Mission mission in _missionsFinished) {
			OnMissionFinished(mission);
		}
		
		// This runs only when there were no entries (null or empty data). Start requirements that
		// are already satisfied then get their missions queued and sent.
		if(count == 0) {
			StartMissionHistory();
		}

		_inited = true;
	}
	
	public void MarkMissionModified(string missionId, bool onServer) {
		if(_missionsById.ContainsKey(missionId)) {
			MarkMissionModified(_missionsById[missionId], onServer);
		}
	}
	
	/// <summary>
	/// Marking twice queues once. With onServer false the mission is only queued for the local
	/// check in Update.
	/// </summary>
	public void MarkMissionModified(Mission mission, bool onServer) {
		if(!mission.modified) {
			mission.modified = true;
			_modifiedMissions.Add(mission);
		}
		
		if(onServer && !mission.requiredUpdateOnServer) {
			mission.requiredUpdateOnServer = true;
			_modifiedMissionsServer.Add(mission);
		}
	}
	
	
	/// <summary>
	/// A live finish requires ReadyToFinish; any other state is logged and nothing changes. It then
	/// drops the mission from the started lists, retires its finish requirements, reports
	/// completion to the tournament manager or game controller, and lets dependent requirements
	/// react. At load, only a never-started mission has active start requirements to remove.
	/// </summary>
	public void SetMissionFinished(Mission mission, bool atLoad) {
		if(!atLoad) {
			if(mission.state != Mission.State.ReadyToFinish) {
				Debug.LogError("Incorrect mission state");
				return;
			}

			if (_missionStarted.Contains(mission))
			{
				_missionStarted.Remove(mission);
			}
			
			if (_missionsTournament.Contains(mission))
			{
				_missionsTournament.Remove(mission);
			}

			UnregisterActiveRequirements(mission.GetRequirementsByMode(MissionRequirement.Mode.Finish));

			if (mission.IsTournamentMission())
			{
				TournamentsManager.Instance.OnCurrentMissionComplete();
			}
			else
			{
				Game.controller.OnMissionComplete(mission.id, Game.time.GetUnixTimeInt32(), null);
			}
			
			OnMissionFinished(mission);
		}else{
			if(mission.state == Mission.State.NotStarted) {
				UnregisterActiveRequirements(mission.GetRequirementsByMode(MissionRequirement.Mode.Start));
			}
		}
		
		// Both paths reach this point. On a live finish, OnMissionFinished has already run, so
		// during it this mission still reads ReadyToFinish.
		_missionsFinished.Add(mission);
		mission.state = Mission.State.Finished;
		
		if(HandlerMissionStateChanged != null) {
			HandlerMissionStateChanged(mission);
		}
	}

	public bool IsMissionFinished(string missionId)
	{
		if (!_missionsById.ContainsKey(missionId))
			return false;
		else
			return _missionsById[missionId].state == Mission.State.Finished;
	}

	/// <summary>
	/// The server flag is cleared before sending, so the mission can be flagged again later. The
	/// list is emptied after the loop. The progress sent depends on each mission's current state.
	/// </summary>
	public void UpdateOnServer() {
		foreach(Mission mission in _modifiedMissionsServer) {
			mission.requiredUpdateOnServer = false;
			Game.controller.OnMissionProgress(mission.id, mission.SerializeProgress(), Game.time.GetUnixTimeInt32());
		}
		_modifiedMissionsServer.Clear();
	}
	
	/// <summary>
	/// Does nothing until LoadProgress has completed. It takes up to maxMissionsPerFrame missions
	/// from the queue and checks them in reverse order through the stack; with a limit of 1 that is
	/// one mission per call. Missions marked during a check wait for a later call.
	/// </summary>
	public void Update() {
		if(_inited) { 
			Mission mission = null;
			var stack = new Stack<Mission>();
			{
				int count = 0;
				int maxMissionsPerFrame = 1;
				while(count++ < maxMissionsPerFrame) {
					mission = GetNextModifiedMission();
					if(mission != null) {
						stack.Push(mission);
					}else{
						break;
					}
				}
			}
			while(stack.Count > 0) {
				CheckMission(stack.Pop());
			}
		}
	}

	/// <summary>
	/// Only satisfied MissionRequirementStart entries whose mission id is registered are queued,
	/// for both the local check and the server. Nothing is sent when no requirement of that type is
	/// active.
	/// </summary>
	public void StartMissionHistory() {
		Type type = typeof(MissionRequirementStart);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementStart req in reqs) {
				if (req.IsSatisfied && _missionsById.ContainsKey(req.mission))
				{
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}

			UpdateOnServer();
		}
	}
	
	/// <summary>
	/// A requirement that returns true marks its own mission (req.mission), not the finished one
	/// passed in.
	/// </summary>
	public void OnMissionFinished(Mission mission) {
		Type type = typeof(MissionRequirementMissionComplete);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementMissionComplete req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnMissionFinished(mission)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	/// <summary>
	/// Unlike the other handlers, this one marks with onServer false and never calls
	/// UpdateOnServer. Building progress is checked locally but not sent from here.
	/// </summary>
	public void OnFinishedBuildingsChanged() {
		Type type = typeof(MissionRequirementHaveFinishedBuilding);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementHaveFinishedBuilding req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnFinishedBuildingsChanged()) {
					MarkMissionModified(_missionsById[req.mission], false);
				}
			}
		}
	}
	
	/// <summary>
	/// Same pattern as the other event handlers below. A requirement whose mission id isn't
	/// registered is never asked. One that returns true has advanced, so its mission is queued for
	/// Update and for the server, and UpdateOnServer sends at once.
	/// </summary>
	public void OnTrainingUnitComplete(string unitId) {
		Type type = typeof(MissionRequirementHireUnitById);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementHireUnitById req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnTrainingComplete(unitId)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	public void OnUnitUpgradeComplete(string unitId) {
		Type type = typeof(MissionRequirementUpgradeUnitById);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementUpgradeUnitById req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnUnitUpgradeComplete(unitId)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	public void OnDispatchUnitComplete(string unitId) {
		Type type = typeof(MissionRequirementDispatchUnit);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementDispatchUnit req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnDispatchUnit(unitId)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	public void OnDispatchMultiple(int value) {
		Type type = typeof(MissionRequirementDispatchMulitple);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementDispatchMulitple req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnDispatchMultiple(value)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	public void OnObjectClicked(string libraryItemId) {
		Type type = typeof(MissionRequirementClickObject);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementClickObject req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnObjectClicked(libraryItemId)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	public void OnStorageCollect(string productId, long collected) {
		Type type = typeof(MissionRequirementStorageCollect);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementStorageCollect req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.onStorageCollect(productId, collected)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	/// <summary>
	/// Passes one analysed battle to every battle-related handler in a fixed order. Each handler
	/// that finds active requirements of its type calls UpdateOnServer itself, so one battle can
	/// trigger several sends. Style-five and revenge requirements are fed only on a win. Spell,
	/// destruction and loot handlers run once per entry in their analyzer lists.
	/// </summary>
	public void OnPVPBattleAnalyzerReady(IBattleAnalyzer analyzer) {

		OnPVPBattleFinished(analyzer.battleWin);
		onPVPBattleFinishedAnalyzer(analyzer);
        onPVPBattleFinishedAnalyzer2(analyzer);
		foreach(var item in analyzer.castedSpells) {
			onCastSpell(item);
		}
		
		foreach(var b in analyzer.destroyedBuildings) {
			onDestroyBuilding(b);
		}
		
		foreach(var b in analyzer.destroyedBuildingsByUnit) {
			onBuildingDestroyedBy(b.buildingLibraryItemId, b.unitLibraryItemId);
		}
		
		if(analyzer.battleWin) {
			if(analyzer.isItStyleFiveBattle) {
				onWinStyleFiveBattle();		
			}
			
			if(analyzer.isRevenge) {
				onRevengeBattleWin();
			}
		}
		
		foreach(var l in analyzer.loot) {
			onLoot(l.productId, l.value);
            
		}		
		
		foreach(var l in analyzer.lootByUnits) {
			onLootByUnit(l.unitLibraryItemId, l.resourceId, l.value);
		}
		
	}
	
	void onLootByUnit(string unitLibraryItemId, string resourceId, long value) {
		Type type = typeof(MissionRequirementLootUsing);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementLootUsing req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnUnitLoot(unitLibraryItemId, resourceId, value)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	void onLoot(string productId, long value) {
		Type type = typeof(MissionRequirementLoot);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementLoot req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnLoot(productId, value)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	void onRevengeBattleWin() {
		Type type = typeof(MissionRequirementRevengeAndWin);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementRevengeAndWin req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnRevengeBattleWin()) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	void onWinStyleFiveBattle() {
		Type type = typeof(MissionRequirementWinStyleFive);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementWinStyleFive req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.onWinStyleFiveBattle()) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	void onBuildingDestroyedBy(string buildingLibraryItemId, string unitLibraryItemId) {
		Type type = typeof(MissionRequirementDestroyUsing);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementDestroyUsing req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnBuildingDestroyedBy(buildingLibraryItemId, unitLibraryItemId)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	/// <summary>
	/// Requirements compare only the building's id, not the whole library item.
	/// </summary>
	void onDestroyBuilding(LibraryItem building) {
		Type type = typeof(MissionRequirementDestroyBuilding);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementDestroyBuilding req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnDestroyBuilding(building.id)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	/// <summary>
	/// Only the spell's id is passed on; the requirement looks the item up again itself.
	/// </summary>
	void onCastSpell(LibraryItem spell) {
		Type type = typeof(MissionRequirementCastSpell);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementCastSpell req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnSpellUsed(spell.id)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}

	void onPVPBattleFinishedAnalyzer(IBattleAnalyzer analyzer) {
		Type type = typeof(MissionRequirementWinInARow);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementWinInARow req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnPVPBattleFinished(analyzer)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}                
	}

    void onPVPBattleFinishedAnalyzer2(IBattleAnalyzer analyzer) {
        Type type = typeof(MissionRequirementWin);
        if(_activeRequirementsByType.ContainsKey(type)) {
            var reqs = _activeRequirementsByType[type];
            foreach(MissionRequirementWin req in reqs) {
                if(_missionsById.ContainsKey(req.mission) && req.onPVPBattleFinished(analyzer)) {
                    MarkMissionModified(_missionsById[req.mission], true);
                }
            }
            UpdateOnServer();
        }                
    }
	
	/// <summary>
	/// Also reached from OnPVPBattleAnalyzerReady, so an analysed battle feeds these requirements
	/// its win flag.
	/// </summary>
	public void OnPVPBattleFinished(bool win) {
		Type type = typeof(MissionRequirementPVP);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementPVP req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnPVPBattleFinished(win)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}
	
	public void OnPVEBattleFinished(WorldMapItem mapItem, bool win) {
		Type type = typeof(MissionRequirementPVE);
		if(_activeRequirementsByType.ContainsKey(type)) {
			var reqs = _activeRequirementsByType[type];
			foreach(MissionRequirementPVE req in reqs) {
				if(_missionsById.ContainsKey(req.mission) && req.OnPVEBattleFinished(mapItem, win)) {
					MarkMissionModified(_missionsById[req.mission], true);
				}
			}
			UpdateOnServer();
		}
	}



    public void OnManaReceived() {
        Type type = typeof(MissionRequirementReceiveManaFromFriends);
        if(_activeRequirementsByType.ContainsKey(type)) {
            var reqs = _activeRequirementsByType[type];
            foreach(MissionRequirementReceiveManaFromFriends req in reqs) {
                if(_missionsById.ContainsKey(req.mission) && req.onManaReceived()) {
                    MarkMissionModified(_missionsById[req.mission], true);
                }
            }
            UpdateOnServer();
        }
    }
    
    public void OnManaSent() {
        Type type = typeof(MissionRequirementSendMana);
        if(_activeRequirementsByType.ContainsKey(type)) {
            var reqs = _activeRequirementsByType[type];
            foreach(MissionRequirementSendMana req in reqs) {
                if(_missionsById.ContainsKey(req.mission) && req.onManaSent()) {
                    MarkMissionModified(_missionsById[req.mission], true);
                }
            }
            UpdateOnServer();
        }        
    }
    
    public void OnFullStorageCollect(string productId) {
        Type type = typeof(MissionRequirementFullStorageCollect);
        if(_activeRequirementsByType.ContainsKey(type)) {
            var reqs = _activeRequirementsByType[type];
            foreach(MissionRequirementFullStorageCollect req in reqs) {
                if(_missionsById.ContainsKey(req.mission) && req.OnFullStorageCollect(productId)) {
                    MarkMissionModified(_missionsById[req.mission], true);
                }
            }
            UpdateOnServer();
        }        
    }
	
	/// <summary>
	/// Keys use the exact runtime type from GetType, so a derived requirement sits only under its
	/// own type, which is the type each handler looks up. Adding the same requirement twice puts it
	/// in the list twice, and its OnRegister logs.
	/// </summary>
	private void RegisterActiveRequirements(List<MissionRequirement> requirements) {
		Type type = null;
		List<MissionRequirement> list = null;
		foreach(MissionRequirement req in requirements) {
			type = req.GetType();
			if(_activeRequirementsByType.ContainsKey(type)) {
				list = (List<MissionRequirement>)_activeRequirementsByType[type];
			}else{
				list = new List<MissionRequirement>();
				_activeRequirementsByType.Add(type, list);
			}
			list.Add(req);
			req.OnRegister();
		}
	}
	
	/// <summary>
	/// A requirement missing from its type's list is logged and keeps its registered flag.
	/// </summary>
	private void UnregisterActiveRequirements(List<MissionRequirement> requirements) {
		Type type = null;
		List<MissionRequirement> list = null;
		foreach(MissionRequirement req in requirements) {
			list = null;
			type = req.GetType();
			if(_activeRequirementsByType.ContainsKey(type)) {
				list = (List<MissionRequirement>)_activeRequirementsByType[type];
			}					
			if(list != null && list.Contains(req)) {	
				list.Remove(req);
				req.OnUnregister();
			}else{
				Debug.LogError("Requirement not found in active requirements");
			}
		}
	}
	
	/// <summary>
	/// Swaps the mission's start requirements for its finish requirements in the active table.
	/// Tournament missions go to the tournament list; all others go to the started list. A live
	/// start reports to the game controller, runs the finish requirements' callbacks and flushes
	/// server progress. At load the mission is only queued, so Update can check whether its finish
	/// requirements are already met.
	/// </summary>
	private void SetMissionStarted(Mission mission, bool atLoad) {
		if(mission.state != Mission.State.NotStarted) {
			Debug.LogError("Incorrect mission state");
			return;
		}
		
		mission.state = Mission.State.Started;
		
		if (mission.IsTournamentMission())
		{
			_missionsTournament.Add(mission);
		}
		else
			_missionStarted.Add(mission);

		UnregisterActiveRequirements(mission.GetRequirementsByMode(MissionRequirement.Mode.Start));
		RegisterActiveRequirements(mission.GetRequirementsByMode(MissionRequirement.Mode.Finish));
		
		if(!atLoad) {
			Game.controller.OnStartMission(mission.id, Game.time.GetUnixTimeInt32());
			mission.OnMissionStartedCallback();
			UpdateOnServer();
		}else{
			MarkMissionModified(mission, false);
		}

		if(HandlerMissionStateChanged != null) {
			HandlerMissionStateChanged(mission);
		}			
	}
	
	/// <summary>
	/// Only changes state and notifies listeners. Moving on to Finished needs a separate
	/// SetMissionFinished call with atLoad false.
	/// </summary>
	private void SetMissionReadyToFinish(Mission mission, bool atLoad) {
		if(mission.state != Mission.State.Started) {
			Debug.LogError("Incorrect mission state");
			return;
		}
		
		mission.state = Mission.State.ReadyToFinish;
		
		if(HandlerMissionStateChanged != null) {
			HandlerMissionStateChanged(mission);
		}			
	}
	
	/// <summary>
	/// Removing from the front keeps marking order. Clearing the flag lets the mission be queued
	/// again later.
	/// </summary>
	private Mission GetNextModifiedMission() {
		if(_modifiedMissions.Count > 0) {
			Mission mission = _modifiedMissions[0];
			_modifiedMissions.RemoveAt(0);
			mission.modified = false;
			return mission;
		}
		return null;
	}
	
	/// <summary>
	/// Returns the state the mission may move to. ReadyToFinish and Finished map to themselves, as
	/// does any state whose requirements are unmet.
	/// </summary>
	private Mission.State GetMissionNextState(Mission mission) {
		Mission.State state = mission.state;
		if(mission.state == Mission.State.NotStarted) {
			if(mission.IsStartRequirementsSatisfied()) {
				state = Mission.State.Started;
			}
		}else if(mission.state == Mission.State.Started) {
			if(mission.IsFinishRequirementsSatisfied()) {
				state = Mission.State.ReadyToFinish;
			}
		}
		return state;
	}
	
	private void CheckMission(Mission mission) {
		Mission.State nextState = GetMissionNextState(mission);
		switch(mission.state) {
			case Mission.State.NotStarted:
				if(nextState == Mission.State.Started) {
					SetMissionStarted(mission, false);
				}
				break;
			case Mission.State.Started:
				if(nextState == Mission.State.ReadyToFinish) {
					SetMissionReadyToFinish(mission, false);
				}
				break;
			case Mission.State.Finished:
				// A finished tournament mission that the tournament manager reports as current
				// again is restarted, so one mission object serves repeated tournament rounds.
				if (mission.IsTournamentMission() && TournamentsManager.Instance.GetCurrentMissionId().Equals(mission.id))
				{
					// SetMissionStarted rejects any state other than NotStarted, so the state is
					// reset first.
					mission.state = Mission.State.NotStarted;
					SetMissionStarted(mission, false);
				}
				break;
		}
	}

	/// <summary>
	/// Returns the live list rather than a copy, so callers see later changes.
	/// </summary>
	public List<Mission> startedMissions
	{
		get
		{
			return _missionStarted;
		}
	}

	public List<Mission> tournamentMissions
	{
		get { return _missionsTournament; }
	}
}
