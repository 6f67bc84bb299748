/*
 * Drives a progress bar with a time label. The owner writes a progress fraction and a duration in
 * seconds into FieldGUIPopupProgressData, and Update copies them to the slider and label when
 * either changes.
 */
using UnityEngine;
using UnityEngine.UI;


public class FieldGUIPopupProgressData {

    private float   _progress;
    private int _duration;


    public FieldGUIPopupProgressData() {

        _progress   = 0.0f;
        _duration   = 0;
    }


    public float progress {

        get {
            return _progress;
        }

        // Clamps to [0, 1]. Values below 0 store 0, and values above 1 store 1.
        set {
            if (value < 0.0f) {
                _progress   = 0.0f;
            }
            else if (value > 1.0f) {
                _progress   = 1.0f;
            }
            else {
                _progress   = value;
            }
        }
    }


    public int duration {
        
        get {
            return _duration;
        }
        
        // Negative durations are stored as 0.
        set {
            if (value < 0) {
                _duration   = 0;
            }
            else {
                _duration  = value;
            }
        }
    }
}



public class FieldGUIPopupProgress: MonoBehaviour {

    [SerializeField]    private Text    _text;
    [SerializeField]    private Slider  _slider;


    private int                         _duration;
    private float                       _progress;
    
    private FieldGUIPopupProgressData   _data;

    
    
    public void OnCreate() {

        _progress   = 0.0f;
        _duration   = 0;
        _data       = new FieldGUIPopupProgressData();
    }
    
    /// <summary>
    /// The label shows remaining seconds, formatted by TimeUtil. For example, a duration of 120 at
    /// progress 0.25 gives 120 - round(30) = 90.
    /// </summary>
    private void Update() {
        
        if (_data != null) {
            if (_progress != _data.progress || _duration != _data.duration) {
                _progress       = _data.progress;
                _duration       = _data.duration;

                _slider.value   = _progress;
                _text.text      = TimeUtil.SecondsLeftToHuman4(_duration - Mathf.RoundToInt(_progress * _duration));
            }
        }
    }

    public FieldGUIPopupProgressData data   {get{return _data;}}
}
