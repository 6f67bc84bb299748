/*
 * A tab button of the ratings window that knows which pane it opens and shows its state by
 * toggling two background objects. RatingPanel wires it up through OnCreate and sets selected on
 * every tab when one is clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Gui.Rating
{
	public class RatingPanelTab : MonoBehaviour 
	{
		[SerializeField] private GameObject _back1;
		
		[SerializeField] private GameObject _back2;
		
		private Action<RatingPanelTab> _callback;
		
		[SerializeField] private Text titleText;
		
		[SerializeField] private RatingPanel.RatingPanelTabType type;
		
		private bool _selected = false;
		
		public void OnCreate(Action<RatingPanelTab> callBack)
		{
			_callback = callBack;
			// Each call adds one more listener; calling OnCreate twice makes a single click report
			// twice.
			gameObject.GetComponent<Button>().onClick.AddListener(delegate {
				this._callback.Invoke(this);
			});
			
			if(type == RatingPanel.RatingPanelTabType.Users) {
				titleText.text = Strings.instance.Get("RATINGS_USERS_TAB");
			} else if(type == RatingPanel.RatingPanelTabType.Clans) {
				titleText.text = Strings.instance.Get("RATINGS_CLANS_TAB");
			}
		}
		
		public RatingPanel.RatingPanelTabType Type {
			get { return type; }
		}
		
		public bool selected {
			get { 
				return _selected;
			}
            set {
				_selected = value;
				_back1.SetActive(_selected);
				_back2.SetActive(!_selected);
			}
		}
	}
}
