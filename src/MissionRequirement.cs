/*
 * Base for one mission condition. It is built from string attributes or direct values, keeps a
 * running count against a total, and knows whether it gates starting or finishing. Derived types
 * such as the spell and click requirements add event methods that raise count. The controller
 * registers and unregisters them as they become active.
 */
using System;
using UnityEngine;

public class MissionRequirement
{	
	public enum Mode {Start = 1, Finish = 2};
	
	public struct Attrs{
		public readonly string mission;
		public readonly string idx;
		public readonly string type;
		public readonly string value;
		public readonly string count;
		public readonly string task;

		public Attrs( string mission, string idx, string type, string value, string count, string task ) {
			this.mission = mission;
			this.idx = idx;
			this.type = type;
			this.value = value;
			this.count = count;
			this.task = task;
		}
	};	

	/// <summary>
	/// Public so restored progress can be written back and derived types can increment it.
	/// </summary>
	public long count;
	
	public MissionRequirement(Attrs attrs) {
		this.mission = attrs.mission;
		// An idx starting with "s" is a start requirement; anything else is a finish requirement.
		// The rest of the idx must parse as an integer, for example "f3" gives Finish and idxInt
		// 3. A non-numeric tail makes Int32.Parse throw.
		this.mode = attrs.idx.Substring(0, 1) == "s" ? Mode.Start : Mode.Finish;
		this.idxInt = Int32.Parse(attrs.idx.Substring(1));
		long tmp = 0;
		// A missing or unparseable count leaves total at 0, which changes how IsSatisfied judges
		// progress.
		Int64.TryParse(attrs.count, out tmp);
		total = tmp;
		this.idxString = attrs.idx;
		this.type = attrs.type;
		this.value = attrs.value;
		this.task = attrs.task;
		this.registered = false;
		this.count = 0;
	}	

	public MissionRequirement(string type, string value, long count, long total) {
		this.mission = string.Empty;
		this.mode = Mode.Finish;
		this.idxInt = 0;
		this.idxString = string.Empty;
		this.total = total;
		// Count is capped at total: count 7 with total 5 stores 5.
		this.count = count >= total ? total : count;

		this.type = type;
		this.value = value;
		this.task = string.Empty;
		this.registered = false;
	}
	
	public string mission {
		get;
		
		private set;
	}
	
	public string idxString {
		get;
		
		private set;
	}
	
	public int idxInt {
		get;
		
		private set;
	}
	
	public Mode mode {
		get;
		
		private set;
	}
	
	public string type {
		get;
		
		private set;
	}

	public string task {
		get;
		private set;
	}
	
	public string value {
		get;
		
		private set;
	}

	public long total {
		get;
		
		private set;
	}

	public bool registered {
		get;
		private set;
	}
	
	public virtual void OnRegister() {
		if(!registered) {
			registered = true;
		}else{
			Debug.LogError("Requirement already registerd");
		}
	}
	
	public virtual void OnUnregister() {
		if(registered) {
			registered = false;
		}else{
			Debug.LogError("Requirement not registerd");
		}
	}

    public virtual void OnMissionStartedCallback() {

    }

	public virtual void OnMissionFinishedCallback() {
		
	}

	public virtual bool Help() {
		return false;
	}

	public virtual bool IsSatisfied {
		get {
			// With a positive total, the requirement is satisfied once count reaches it: total 3
			// with count 2 is false. With total 0, any positive count is enough: count 1 is true.
			if(total > 0 && count >= total || total == 0 && count > 0) {
				return true;
			}
			return false;
		}
	}
}
