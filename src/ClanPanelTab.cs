/*
 * One tab button of the clan window: OnCreate stores the callback and hooks the button click to
 * it. The selected flag swaps two backgrounds, showing _back1 when selected and _back2 when not.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ClanPanelTab : MonoBehaviour {
	public enum TabTypes{Find, Create, MyClan, Members, War, Challenge, Chat};
	
	private Action<ClanPanelTab> _callback;
	private bool _selected = false;
	
	[SerializeField]
	private Button _button;
	
	[SerializeField]
	private TabTypes _type;
	
	[SerializeField]
	private GameObject _back1;
	[SerializeField]
	private GameObject _back2;
	
	public void OnCreate(Action<ClanPanelTab> callback) {
		_callback = callback;
		
		_button.onClick.AddListener(handlerClick);
	}
	
	private void handlerClick() {
		_callback.Invoke(this);
	}
	
	public bool selected {
		get{
			return _selected;
		}
		set{
			_selected = value;
			
			_back1.SetActive(_selected);
			_back2.SetActive(!_selected);
		}
	}

    public TabTypes TabType
    {
        get
        {
            return _type;
        }
    }
}
