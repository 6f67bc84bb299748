/*
 * Drives a health bar. The owner writes a fraction into FieldGUIPopupHealthData.value, and the
 * bar's Update copies it into the slider whenever it changes. If an Animator is attached, it
 * replays the "BuildingHealthBarFx" state on each change.
 */
using UnityEngine;
using UnityEngine.UI;


public class FieldGUIPopupHealthData {

    private float   _value;
    public Vector3  position;


    public FieldGUIPopupHealthData() {

        _value      = 0.0f;
        position    = Vector3.zero;
    }


    public float value {

        get {
            return _value;
        }

        // Clamps to [0, 1]. For example, 1.3 stores 1, and -0.2 stores 0.
        set {
            if (value < 0.0f) {
                _value  = 0.0f;
            }
            else if (value > 1.0f) {
                _value  = 1.0f;
            }
            else {
                _value  = value;
            }
        }
    }
}



public class FieldGUIPopupHealth: MonoBehaviour {

    public enum Type {
        Building = 0,
        Unit
    }

    [SerializeField]    private Slider  _slider;

    private Type                        _type;
    private float                       _value;

    private FieldGUIPopupHealthData     _data;
    private Animator                    _fx;



    /// <summary>
    /// Polls the data each frame. Any change, up or down, moves the slider and triggers the effect.
    /// </summary>
    private void Update() {

        if (_value != _data.value) {
            _value          = _data.value;
            _slider.value   = _value;

            if (_fx != null) {
                _fx.Play("BuildingHealthBarFx");
            }
        }
    }

    /// <summary>
    /// Called once, when the bar is instantiated. The type is fixed from then on, which is why the
    /// container keeps a separate pool for each type.
    /// </summary>
    public void OnCreate(Type type) {

        _type       = type;
        _data       = new FieldGUIPopupHealthData();
        _value      = _data.value;

        if (_fx == null) {
            _fx         = GetComponent<Animator>();
        }
    }
    
    

    public FieldGUIPopupHealthData data         {get {return _data;}}
    public Type type             {get {return _type;}}
}
