/*
 * Turns one clan entry of a ratings JSON reply into display-ready strings, so rating rows can copy
 * them straight into Text fields. Missing text fields fall back to defaults such as "untitled" or
 * "0".
 */
using UnityEngine;
using LitJson;
using Utils.JSON;

namespace Gui.Rating
{
	public class ClanListData
	{
		/// <summary>
		/// Filled only by parseFromObject; until it runs every field is null.
		/// </summary>
		string _title;
		string _score;
		string _level;
		string _uid;
		string _members;
		string _totalScore;
		string _totalLevel;
				
		public ClanListData() {
			
		}
		
		public void parseFromObject(JsonData obj) {
			_title = JSONHelper.GetStringParamAuto(obj, "name", "untitled");
			_score = JSONHelper.GetStringParamAuto(obj, "score", "0");
			_level = JSONHelper.GetStringParamAuto(obj, "level", "1");
			
			_uid = JSONHelper.GetStringParamAuto(obj, "id", "unknown");
			
			_totalScore = JSONHelper.GetStringParamAuto(obj, "members_total_morale", "0");
			_totalLevel = JSONHelper.GetStringParamAuto(obj, "members_total_level", "0");
			int members = JSONHelper.GetIntParamAuto(obj, "members_count");
			int maxMembers = JSONHelper.GetIntParamAuto(obj, "max_members");
			// Two counts joined into one label, e.g. members_count 12 and max_members 30 give
			// "12/30".
			_members = members.ToString() + "/" + maxMembers.ToString();
		}
		
		public string Title {
			get { return _title; }
		}
		
		public string Score {
			get { return _score; }
		}
		
		public string Level {
			get { return _level; }
		}
		
		public string Uid {
			get { return _uid; }
		}
		
		public string Members {
			get { return _members; }
		}
		
		public string TotalScore {
			get { return _totalScore; }
		}
		
		public string TotalLevel {
			get { return _totalLevel; }
		}
	}
}
