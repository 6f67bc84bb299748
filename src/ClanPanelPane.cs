/*
 * Base for the clan window's panes: each has a fixed type, a visibility flag that switches its
 * GameObject, and a reference to the ClanPanel stored by initialize.
 */
using UnityEngine;

public class ClanPanelPane : MonoBehaviour {
	public enum ClanPaneType{Find, Create, MyClan, Members, ChooseSign, War, Challenge, Change, Chat};
	
	[SerializeField]
	private ClanPaneType _type;
	
	private bool _visible = false;
	
	private bool _initialized = false;
	protected ClanPanel _clanPanel;
	
	public virtual void initialize(ClanPanel cp){
		_initialized = true;
		_clanPanel = cp;
	}
	
	public virtual void OnShow(){}
	
	public ClanPaneType PaneType
	{
		get
		{
			return _type;
		}
	}
	
	public bool Visible 
	{
		get 
		{
			return _visible;
		}
		
		set 
		{
			_visible = value;
			gameObject.SetActive(_visible);
		}	
	}

	public bool Initialized {
		get{
			return _initialized;
		}
	}
}
