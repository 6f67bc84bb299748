/*
 * Manages the screen-space popups that float over field objects: buttons, a bubble, a progress
 * bar, an info card and a health bar. All popups for one object id share a holder, which is placed
 * at the object's screen position. Holders and popups are pooled in stacks and moved under
 * _cacheContainer when hidden, so showing one again reuses an instance instead of instantiating a
 * prefab. OnCreate must run first, because it builds every collection. After that, the caller
 * shows and hides popups by id, and calls OnMoveCamera and OnMoveFieldObject to keep holders
 * aligned with the camera and their objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts.Utils.GameEvents;

public class FieldGUIContainer2: MonoBehaviour {

	/// <summary>
	/// Parent of every live holder and of the FX container.
	/// </summary>
	[SerializeField] private RectTransform  _container;
	/// <summary>
	/// Parent that hidden holders and pooled popups are moved under while they wait in their
	/// stacks.
	/// </summary>
	[SerializeField] private RectTransform  _cacheContainer;
	
	/// <summary>
	/// Active holders by object id. GetPopupHolder and HidePopupHolder keep this in step with
	/// _holdersList.
	/// </summary>
	private Dictionary<int, FieldGUIPopupHolder>		_holders;
	/// <summary>
	/// The same holders as _holders, kept as a list so OnMoveCamera can iterate them without going
	/// through the dictionary.
	/// </summary>
	private List<FieldGUIPopupHolder>					_holdersList;
	private GameObject									_fxcontainer;
	
	/// <summary>
	/// Pools of unused holders and popups. Each Get method pops from its pool before instantiating,
	/// and each Remove method pushes back.
	/// </summary>
	private Stack<FieldGUIPopupHolder>					_holdersCache;
	private Stack<FieldGUIPopupButtons>					_popupButtonsCache;
	private Stack<FieldGUIPopupBubble>					_popupBubbleCache;
	private Stack<FieldGUIPopupProgress>				_popupProgressCache;
	private Stack<FieldGUIPopupInfo>					_popupInfoCache;
	/// <summary>
	/// Building and unit health bars come from different prefabs and keep the type they were
	/// created with, so each type has its own pool.
	/// </summary>
	private Stack<FieldGUIPopupHealth>					_popupHealthBuildingCache;
	private Stack<FieldGUIPopupHealth>					_popupHealthUnitCache;

	private CameraController    						_cameraController;
	/// <summary>
	/// Id of the single object currently showing a buttons popup, or -1 when none is shown.
	/// </summary>
	private int											_buttonsPopupId;
	/// <summary>
	/// Id of the single object currently showing an info popup, or -1 when none is shown.
	/// </summary>
	private int											_infoPopupId;
	
	/// <summary>
	/// Bumped on every camera move so holders recompute their screen position even when their world
	/// position is unchanged.
	/// </summary>
	private int											_cameraMoveIndex;



	/// <summary>
	/// Must be called before any other member, since every collection and the FX container are
	/// created here.
	/// </summary>
	public void OnCreate( CameraController cameraController ) {

		_cameraController							= cameraController;
		
		_holders									= new Dictionary<int, FieldGUIPopupHolder>();
		_holdersList								= new List<FieldGUIPopupHolder>();

		_holdersCache		= new Stack<FieldGUIPopupHolder>();
		_popupButtonsCache  = new Stack<FieldGUIPopupButtons>();
		_popupBubbleCache   = new Stack<FieldGUIPopupBubble>();
		_popupProgressCache = new Stack<FieldGUIPopupProgress>();
		_popupInfoCache     = new Stack<FieldGUIPopupInfo>();
		_popupHealthBuildingCache     	= new Stack<FieldGUIPopupHealth>();
		_popupHealthUnitCache     		= new Stack<FieldGUIPopupHealth>();

		_buttonsPopupId         = -1;
		_infoPopupId            = -1;
		// New holders start with an index of 0. Starting here at int.MinValue makes their first
		// RefreshPosition see a different index and compute a position.
		_cameraMoveIndex		= int.MinValue;

		_fxcontainer             = new GameObject("fxcontainer");
		_fxcontainer.transform.SetParent(_container, false);
		RefreshFXPosition();
	}

	
	/// <summary>
	/// Keys are copied first because HidePopupHolder removes entries from _holders, and removing
	/// while enumerating Keys would throw.
	/// </summary>
	public void Clear() {
		
		int[] keys                  = new int[_holders.Count];
		_holders.Keys.CopyTo(keys, 0);
		for (int i = 0; i < keys.Length; i++) {
			HidePopupHolder(keys[i]);
		}
	}



	/// <summary>
	/// The new index forces every holder to reproject its stored world position through the moved
	/// camera. Then the FX container is realigned.
	/// </summary>
	public void OnMoveCamera() {
		
		_cameraMoveIndex++;
		foreach (FieldGUIPopupHolder holder in _holdersList) {
			holder.RefreshPosition(_cameraMoveIndex, _cameraController.Scale, holder.positionWorld);
		}
		RefreshFXPosition();
	}
	
	/// <summary>
	/// If no holder exists for id, one is created here and positioned, though it holds no popup.
	/// </summary>
	public void OnMoveFieldObject(int id, Vector3 worldPosition) {
		
		FieldGUIPopupHolder holder  = GetPopupHolder(id);
		holder.RefreshPosition(_cameraMoveIndex, _cameraController.Scale, worldPosition);
	}
	
	
	

	/// <summary>
	/// Only one buttons popup exists at a time. Any popup for the previous id is hidden first,
	/// which can also return that holder to the pool when it becomes empty.
	/// </summary>
	public void ShowButtonsPopup(int id, FieldGUIPopupButtonData[] buttons) {
		
		HideButtonsPopup();
		
		FieldGUIPopupHolder holder      = GetPopupHolder(id);
		if (holder.buttonsPopup == null) {
			holder.buttonsPopup             = GetButtonsPopup();
			holder.buttonsPopup.transform.SetParent(holder.container, false);
			// Offset downward within the holder, so the buttons sit below the object's screen
			// point.
			holder.buttonsPopup.transform.localPosition = new Vector3(0.0f, -250.0f, 0.0f);
		}
		_buttonsPopupId             = id;
		
		FieldGUIPopupButtons popup  = holder.buttonsPopup;
		// A reused popup may still hold buttons from an earlier call, so they are cleared before
		// the new set is added.
		popup.ClearButtons();
		for (int i = 0; i < buttons.Length; i++) {
			popup.AddButton(buttons[i]);     
		}
	}
	
	public void HideButtonsPopup() {
		if (_buttonsPopupId > -1) {
			HideButtonsPopup(_buttonsPopupId);
		}
	}
	
	/// <summary>
	/// Returns the buttons popup to its pool and recycles the holder if nothing else is left on it.
	/// For an id with no holder, GetPopupHolder creates an empty one, which is then immediately
	/// sent back to the pool.
	/// </summary>
	public void HideButtonsPopup(int id) {
		
		FieldGUIPopupHolder holder      = GetPopupHolder(id);
		
		if (holder.buttonsPopup != null) {
			
			RemoveButtonPopup(holder.buttonsPopup);
			holder.buttonsPopup             = null;
			_buttonsPopupId                 = -1;
		}
		
		if (holder.isEmpty == true) {
			HidePopupHolder(id);
		}
	}

	
	
	public void ShowBubblePopup(int id, string value) {		
		
		FieldGUIPopupHolder holder      = GetPopupHolder(id);
		if (holder.bubblePopup == null) {
			holder.bubblePopup             = GetBubblePopup();
			holder.bubblePopup.transform.SetParent(holder.container, false);
			holder.bubblePopup.transform.localPosition = new Vector3(0.0f, 40.0f, 0.0f);
		}

		// A fresh data object is built on each call, and assigning it makes the bubble choose
		// between an icon and text.
		FieldGUIPopupData   data    = new FieldGUIPopupData();
		data.objectId               = id;
		data.value                  = value;
		holder.bubblePopup.data     = data;
	}
	
	public void HideBubblePopup(int id) {
		
		FieldGUIPopupHolder holder      = GetPopupHolder(id);

		if (holder.bubblePopup != null) {
			
			RemoveBubblePopup(holder.bubblePopup);
			holder.bubblePopup              = null;
		}
		
		if (holder.isEmpty == true) {
			HidePopupHolder(id);
		}
	}

	
	
	/// <summary>
	/// Returns the popup's live data object. The caller writes progress and duration into it, and
	/// the popup's Update reflects them. A popup taken from the pool still carries the values last
	/// written to its data.
	/// </summary>
	public FieldGUIPopupProgressData ShowProgressPopup(int id) {
		
		FieldGUIPopupHolder holder      = GetPopupHolder(id);
		if (holder.progressPopup == null) {

			holder.progressPopup            = GetProgressPopup();
			holder.progressPopup.transform.SetParent(holder.container, false);
		}

		FieldGUIPopupProgress   popup   = holder.progressPopup;
		return popup.data;
	}
	
	public void HideProgressPopup(int id) {
		
		FieldGUIPopupHolder holder      = GetPopupHolder(id);
		
		if (holder.progressPopup != null) {
			
			RemoveProgressPopup(holder.progressPopup);
			holder.progressPopup            = null;
		}
		
		if (holder.isEmpty == true) {
			HidePopupHolder(id);
		}
	}
	
	
	
	/// <summary>
	/// Works like the buttons popup: a single info popup is shown at a time, tracked by
	/// _infoPopupId.
	/// </summary>
	public void ShowInfoPopup(int id, LibraryItem libraryItem) {
		
		HideInfoPopup();
		
		FieldGUIPopupHolder holder      = GetPopupHolder(id);
		
		if (holder.infoPopup == null) {
			
			holder.infoPopup                = GetInfoPopup();
			holder.infoPopup.transform.SetParent(holder.container, false);
			holder.infoPopup.transform.localPosition = new Vector3(0.0f, 40.0f, 0.0f);
		}
		_infoPopupId                    = id;

		FieldGUIPopupInfo   popup       = holder.infoPopup;
		popup.libraryItem               = libraryItem;
	}
	
	public void HideInfoPopup() {
		if (_infoPopupId > -1) {
			HideInfoPopup(_infoPopupId);
		}
	}
	
	public void HideInfoPopup(int id) {
		
		FieldGUIPopupHolder holder      = GetPopupHolder(id);
		
		if (holder.infoPopup != null) {
			
			RemoveInfoPopup(holder.infoPopup);
			holder.infoPopup                = null;
			_infoPopupId                    = -1;			
		}
		
		if (holder.isEmpty == true) {
			HidePopupHolder(id);
		}
	}



	/// <summary>
	/// Returns the health bar's live data object for the caller to write into.
	/// </summary>
	public FieldGUIPopupHealthData ShowHealthPopup(int id, FieldGUIPopupHealth.Type type) {
		
		FieldGUIPopupHolder holder      = GetPopupHolder(id);

		FieldGUIPopupHealth popup   = holder.healthPopup;

		// A bar of the other type cannot be reused, so it goes back to its own type's pool, and a
		// bar of the requested type is fetched below.
		if (popup != null && popup.type != type) {		
			
			if (popup.type == FieldGUIPopupHealth.Type.Building) {
				RemoveHealthBuildingPopup(popup);
			}
			else if (popup.type == FieldGUIPopupHealth.Type.Unit) {
				RemoveHealthUnitPopup(popup);
			}

			holder.healthPopup = null;
			popup = null;
		}

		if (holder.healthPopup == null) {

			if (type == FieldGUIPopupHealth.Type.Building) {
				popup = GetHealthBuildingPopup();
			}
			else if (type == FieldGUIPopupHealth.Type.Unit) {
				popup = GetHealthUnitPopup();
			}

			popup.transform.SetParent(holder.container, false);
			holder.healthPopup = popup;
		}
		
		return holder.healthPopup.data;
	}
	
	public void HideHealthPopup(int id) {
		
		FieldGUIPopupHolder holder      = GetPopupHolder(id);
		
		FieldGUIPopupHealth popup   = holder.healthPopup;
		if (popup != null) {

			if (popup.type == FieldGUIPopupHealth.Type.Building) {
				RemoveHealthBuildingPopup(popup);
			}
			else if (popup.type == FieldGUIPopupHealth.Type.Unit) {
				RemoveHealthUnitPopup(popup);
			}

			holder.healthPopup = null;
			popup = null;
		}
		
		if (holder.isEmpty == true) {
			HidePopupHolder(id);
		}
	}



	/// <summary>
	/// Returns the existing holder for id. Otherwise it takes one from the pool or creates one, and
	/// registers it in both _holders and _holdersList. Only newly created holders get OnCreate with
	/// the camera.
	/// </summary>
	private FieldGUIPopupHolder GetPopupHolder(int id) {

		if (_holders.ContainsKey(id) == true) {
			return _holders[id];
		}

		FieldGUIPopupHolder holder = null;

		if (_holdersCache.Count > 0) {
			holder = _holdersCache.Pop();
			holder.gameObject.transform.SetParent(_container, false);
		}
		else {
			GameObject holderGO = new GameObject("Holder");
			holderGO.transform.SetParent(_container, false);

			holder = holderGO.AddComponent<FieldGUIPopupHolder>();
			holder.OnCreate(_cameraController.Camera);
		}

		_holders.Add(id, holder);

		_holdersList.Add(holder);

		return holder;
	}
	
	/// <summary>
	/// Sends every popup on the holder back to its type's pool, then pools the holder itself. Ids
	/// without a holder are ignored.
	/// </summary>
	private void HidePopupHolder(int id) {

		if (_holders.ContainsKey(id) == true) {

			FieldGUIPopupHolder holder  = _holders[id];

			if (holder.buttonsPopup != null) {
				RemoveButtonPopup(holder.buttonsPopup);
				holder.buttonsPopup = null;
			}

			if (holder.bubblePopup != null) {
				RemoveBubblePopup(holder.bubblePopup);
				holder.bubblePopup = null;
			}

			if (holder.infoPopup != null) {
				RemoveInfoPopup(holder.infoPopup);
				holder.infoPopup = null;
			}

			if (holder.progressPopup != null) {
				RemoveProgressPopup(holder.progressPopup);
				holder.progressPopup = null;
			}

			if (holder.healthPopup != null) {
				if (holder.healthPopup.type == FieldGUIPopupHealth.Type.Building) {
					RemoveHealthBuildingPopup(holder.healthPopup);
				}
				else if (holder.healthPopup.type == FieldGUIPopupHealth.Type.Unit) {
					RemoveHealthUnitPopup(holder.healthPopup);
				}
				holder.healthPopup = null;
			}

			// This SetParent call keeps the default worldPositionStays of true, unlike the popups,
			// which are reparented with false.
			holder.gameObject.transform.SetParent(_cacheContainer);
			_holders.Remove(id);
			_holdersList.Remove(holder);
			_holdersCache.Push(holder);
		}
	}
	


	/// <summary>
	/// Pops a pooled buttons popup or instantiates the prefab. OnCreate runs only on new instances,
	/// and the caller parents the result.
	/// </summary>
	private FieldGUIPopupButtons GetButtonsPopup() {

		if (_popupButtonsCache.Count > 0) {
			return _popupButtonsCache.Pop();
		}

		GameObject              go      = (GameObject )Instantiate(Singleton<PrefabsList>.Instance.fieldObjectActionBar);
		FieldGUIPopupButtons    popup   = go.GetComponent<FieldGUIPopupButtons>();
		popup.OnCreate();

		return popup;
	}
	
	/// <summary>
	/// The popup keeps its buttons while pooled. ShowButtonsPopup clears them on reuse.
	/// </summary>
	private void RemoveButtonPopup(FieldGUIPopupButtons popup) {
		
		_popupButtonsCache.Push(popup);
		popup.transform.SetParent(_cacheContainer, false);
	}



	private FieldGUIPopupBubble GetBubblePopup() {
		
		if (_popupBubbleCache.Count > 0) {
			return _popupBubbleCache.Pop();
		}
		
		GameObject              go      = (GameObject )Instantiate(Singleton<PrefabsList>.Instance.fieldObjectBubble);
		FieldGUIPopupBubble     popup   = go.GetComponent<FieldGUIPopupBubble>();
		popup.OnCreate();
		
		return popup;
	}
	
	private void RemoveBubblePopup(FieldGUIPopupBubble popup) {
		
		_popupBubbleCache.Push(popup);
		popup.transform.SetParent(_cacheContainer, false);
	}


	
	private FieldGUIPopupProgress GetProgressPopup() {
		
		if (_popupProgressCache.Count > 0) {
			return _popupProgressCache.Pop();
		}
		
		GameObject              go      = (GameObject )Instantiate(Singleton<PrefabsList>.Instance.buildingProgressBar);
		FieldGUIPopupProgress   popup   = go.GetComponent<FieldGUIPopupProgress>();
		popup.OnCreate();
		
		return popup;
	}
	
	private void RemoveProgressPopup(FieldGUIPopupProgress popup) {
		
		_popupProgressCache.Push(popup);
		popup.transform.SetParent(_cacheContainer, false);
	}



	private FieldGUIPopupInfo GetInfoPopup() {
		
		if (_popupInfoCache.Count > 0) {
			return _popupInfoCache.Pop();
		}
		
		GameObject          go      = (GameObject )Instantiate(Singleton<PrefabsList>.Instance.fieldObjectInfo);
		FieldGUIPopupInfo   popup   = go.GetComponent<FieldGUIPopupInfo>();
		popup.OnCreate();
		
		return popup;
	}
	
	private void RemoveInfoPopup(FieldGUIPopupInfo popup) {
		
		_popupInfoCache.Push(popup);
		popup.transform.SetParent(_cacheContainer, false);
	}



	/// <summary>
	/// Building health bars are created with Type.Building, so a popup from this pool always has
	/// that type.
	/// </summary>
	private FieldGUIPopupHealth GetHealthBuildingPopup() {
		
		if (_popupHealthBuildingCache.Count > 0) {
			return _popupHealthBuildingCache.Pop();
		}
		
		GameObject              go      = (GameObject )Instantiate(Singleton<PrefabsList>.Instance.buildingHealthBar);
		FieldGUIPopupHealth     popup   = go.GetComponent<FieldGUIPopupHealth>();
		popup.OnCreate(FieldGUIPopupHealth.Type.Building);
		
		return popup;
	}
	
	private void RemoveHealthBuildingPopup(FieldGUIPopupHealth popup) {
		
		_popupHealthBuildingCache.Push(popup);
		popup.transform.SetParent(_cacheContainer, false);
	}


	
	/// <summary>
	/// Unit health bars are created with Type.Unit, matching the pool they are returned to.
	/// </summary>
	private FieldGUIPopupHealth GetHealthUnitPopup() {
		
		if (_popupHealthUnitCache.Count > 0) {
			return _popupHealthUnitCache.Pop();
		}
		
		GameObject              go      = (GameObject )Instantiate(Singleton<PrefabsList>.Instance.unitHealthBar);
		FieldGUIPopupHealth     popup   = go.GetComponent<FieldGUIPopupHealth>();
		popup.OnCreate(FieldGUIPopupHealth.Type.Unit);
		
		return popup;
	}
	
	private void RemoveHealthUnitPopup(FieldGUIPopupHealth popup) {
		
		_popupHealthUnitCache.Push(popup);
		popup.transform.SetParent(_cacheContainer, false);
	}



	/// <summary>
	/// Container for effects, kept aligned with the world origin by RefreshFXPosition.
	/// </summary>
	public GameObject fxcontainer {get {return _fxcontainer;}}

	/// <summary>
	/// Moves the container to the screen point of world origin (0,0,0) and scales it by the camera
	/// scale, so children follow camera pans and zoom.
	/// </summary>
	private void RefreshFXPosition() {

		Vector3 sp = _cameraController.Camera.WorldToScreenPoint(new Vector3(0.0f, 0.0f, 0.0f));
		_fxcontainer.transform.position     = sp;
		_fxcontainer.transform.localScale   = new Vector3(_cameraController.Scale, _cameraController.Scale, 1.0f);
	}
	
	/// <summary>
	/// Converts a world position to screen coordinates with the same camera the holders use.
	/// </summary>
	public Vector3 GetFXCoords(Vector3 position) {
		
		return _cameraController.Camera.WorldToScreenPoint(position);
	}
}
