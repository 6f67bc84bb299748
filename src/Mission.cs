/*
 * Holds one mission's fixed text, its start and finish requirements, its rewards and its current
 * state. It also turns requirement progress into a compact string and back. A mission is a
 * campaign mission by default; SetTournamentMission makes it a tournament mission and stores a
 * skip cost. A tournament mission also counts as ready to start whenever the tournament manager
 * reports it as the current mission. Which progress gets saved depends on state: start
 * requirements before starting, finish requirements while started or ready to finish, and nothing
 * once finished.
 */
using Clans;
using System.Collections.Generic;
using UnityEngine;

public class Mission 
{
	/// <summary>
	/// The controller owns these flags. It sets each one together with adding the mission to the
	/// matching pending list, so the mission enters each list at most once.
	/// </summary>
	public bool modified;
	public bool requiredUpdateOnServer;

	public enum State { NotStarted, Started, ReadyToFinish, Finished }
	private enum MissionType{Campaign, Tournament}
	
	public Mission(string id, string title, string description, string npc, MissionRequirement[] requirements, Price[] rewards) 
	{
		this.id = id;
		this.title = title;
		this.description = description;
		this.npc = npc;
		this._requirements = requirements;
		this._rewards = rewards;
		this._missionType = MissionType.Campaign;


		registered = false;
		
		state = State.NotStarted;
	}
	
	public string id {
		get;
		
		private set;
	}
	
	public string title {
		get;

		private set;
	}
	
	public string description {
		get;
		
		private set;
	}
	
	public string npc {
		get;
		
		private set;
	}
	
	public State state {
		get;
		set;
	}
	
	public bool registered {
		get;
		private set;
	}
	
	public Price[] rewards {
		get { return _rewards; }
	}
	
	public Price[] switchCost
	{
		get { return _switchCost; }
	}

	private MissionRequirement[] _requirements;
	private Price[] _rewards;
	private Price[] _switchCost;
	private MissionType _missionType;

	public void SetTournamentMission(Price[] skipPrice)
	{
		_missionType = MissionType.Tournament;
		_switchCost = skipPrice;
	}

	public bool IsTournamentMission()
	{
		return _missionType == MissionType.Tournament;
	}

	/// <summary>
	/// The tournament check comes first. A current tournament mission starts even if its start
	/// requirements are missing or unmet.
	/// </summary>
	public bool IsStartRequirementsSatisfied() {
		if (IsTournamentMission() && TournamentsManager.Instance.GetCurrentMissionId().Equals(id))
		{
			return true;
		}

		return IsRequirementsSatisfied(MissionRequirement.Mode.Start);
	}
	
	public bool IsFinishRequirementsSatisfied() {
		return IsRequirementsSatisfied(MissionRequirement.Mode.Finish);
	}
	
	/// <summary>
	/// Every requirement of the given mode must be satisfied, and at least one must exist. With two
	/// finish requirements, one unmet, this returns false at the unmet one. With zero finish
	/// requirements the count stays 0 and it also returns false.
	/// </summary>
	public bool IsRequirementsSatisfied(MissionRequirement.Mode mode) {
		int count = 0;
		foreach(MissionRequirement req in _requirements) {
			if(req.mode == mode) {
				count++;
				if(!req.IsSatisfied) {
					return false;
				}
			}
		}
		return count > 0;
	}

	public List<MissionRequirement> GetRequirementsByMode(MissionRequirement.Mode mode) {
		List<MissionRequirement> result = new List<MissionRequirement>();
		foreach(MissionRequirement req in _requirements) {
			if(req.mode == mode) {
				result.Add(req);
			}
		}
		return result;
	}
	
	
	/// <summary>
	/// A second registration is only logged; the flag stays true either way.
	/// </summary>
	public void OnRegister() {
		if(registered) {
			Debug.LogError("Mission already registered");
		}
		registered = true;
	}
	
	public void OnUnregister() {
		if(!registered) {
			Debug.LogError("Mission not registerd");
		}
		registered = false;
	}

	/// <summary>
	/// Example: a started mission with finish requirements f1 at 20 and f2 at 5 gives "f1=20,f2=5".
	/// A finished mission has no list and gives an empty string.
	/// </summary>
	public string SerializeProgress() {
		List<MissionRequirement> list = null;
		
		if(state == State.NotStarted) {
			list = GetRequirementsByMode(MissionRequirement.Mode.Start);
		}else if(state == State.Started || state == State.ReadyToFinish) {
			list = GetRequirementsByMode(MissionRequirement.Mode.Finish);
		}
		
		if(list != null) {
			int count = 0;
			string[] data = new string[list.Count];
			foreach(MissionRequirement req in list) {
				data[count++] = req.idxString + '=' + req.count.ToString();
			}
			return string.Join(",", data);
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Entries without '=' or with an unknown idx are skipped. Requirements of both modes are
	/// searched.
	/// </summary>
	public void DeserializeProgress(string progress) {
		if(!string.IsNullOrEmpty(progress)) {	
			string[] data = progress.Split(','); //= "s1=20,f1=56"
			foreach(string idxCount in data) {
				string[] arr = idxCount.Split('=');
				if(arr.Length >= 2) {
					string idx = arr[0];
					foreach(MissionRequirement req in _requirements) {
						if(idx == req.idxString) {
							long count = 0;
							if(long.TryParse(arr[1], out count)) {
								req.count = count;
							}
							// The first requirement with a matching idx ends the search, even when
							// its count failed to parse and was left unchanged.
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Only finish requirements get this callback; start requirements are already inactive once the
	/// mission has started.
	/// </summary>
	public void OnMissionStartedCallback() {
		List<MissionRequirement> finishReqs = GetRequirementsByMode(MissionRequirement.Mode.Finish);

		foreach (MissionRequirement ms in finishReqs)
		{
			ms.OnMissionStartedCallback();
		}
	}

	public void OnMissionFinishedCallback() {
		List<MissionRequirement> finishReqs = GetRequirementsByMode(MissionRequirement.Mode.Finish);

		foreach (MissionRequirement ms in finishReqs) {
			ms.OnMissionFinishedCallback();
		}
	}
}
