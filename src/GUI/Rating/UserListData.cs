/*
 * Turns one player entry of a ratings JSON reply into display strings, with defaults such as
 * "untitled" and "0" for missing fields.
 */
using UnityEngine;
using LitJson;
using Utils.JSON;

namespace Gui.Rating
{
	public class UserListData
	{
		string _title;
		string _score;
		string _level;
		string _uid;
				
		public UserListData() {
			
		}
		
		public void parseFromObject(JsonData obj) {
			_title = JSONHelper.GetStringParamAuto(obj, "title", "untitled");
			_score = JSONHelper.GetStringParamAuto(obj, "score", "0");
			_level = JSONHelper.GetStringParamAuto(obj, "level", "1");
			// Compared with the social viewer id to pick out the player's own row.
			_uid = JSONHelper.GetStringParamAuto(obj, "uid", "unknown");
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
	}
}
