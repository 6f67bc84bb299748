/*
 * Anchors all popups for one field object. Its transform sits at the object's screen position, and
 * the popups are parented under it so they move with it.
 */
using UnityEngine;


public class FieldGUIPopupHolder: MonoBehaviour {

	private Vector3                     _positionWorld;

	/// <summary>
	/// Camera-move counter seen at the last reprojection. A different value on a later call forces
	/// a recompute.
	/// </summary>
	private int                         _cameraMoveIndex;


	[System.NonSerialized] public FieldGUIPopupButtons         buttonsPopup;
	[System.NonSerialized] public FieldGUIPopupBubble          bubblePopup;
	[System.NonSerialized] public FieldGUIPopupProgress        progressPopup;
	[System.NonSerialized] public FieldGUIPopupInfo            infoPopup;
	[System.NonSerialized] public FieldGUIPopupHealth          healthPopup;
	
	
	
	private Transform     _transform;
	private Camera      _camera;
	


	public void OnCreate(Camera camera) {

		_camera                         = camera;
		_transform                      = gameObject.transform;

		_cameraMoveIndex                = 0;
	}



	/// <summary>
	/// Reprojects only when the world position or the move counter changed. Otherwise
	/// WorldToScreenPoint is skipped. cameraScale is accepted but not read here.
	/// </summary>
	public void RefreshPosition(int cameraMoveIndex, float cameraScale, Vector3 positionWorld) {

		if (_positionWorld != positionWorld || _cameraMoveIndex != cameraMoveIndex) {

			_cameraMoveIndex                = cameraMoveIndex;
			_positionWorld                  = positionWorld;

			Vector3     pointScreen         = _camera.WorldToScreenPoint(_positionWorld);
			_transform.position             = pointScreen;
		}
	}



    /// <summary>
    /// True when all five popup slots are null. The container then pools the holder.
    /// </summary>
    public bool isEmpty {     
        
        get { return buttonsPopup == null && bubblePopup == null && progressPopup == null && infoPopup == null && healthPopup == null;}
    }

	
	/// <summary>
	/// Popups are parented to this transform.
	/// </summary>
	public Transform    container       {get{return _transform;}}
	public Vector3      positionWorld   {get{return _positionWorld;}}
}
