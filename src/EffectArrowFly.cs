/*
 * Moves an object in a straight line from where it stands at OnCreate to a target over a set
 * number of physics steps. The object is turned to face the target, and the completion callback is
 * invoked once with the object.
 */
using UnityEngine;
using System;

public class EffectArrowFly : MonoBehaviour
{
    private Transform _transform;
    private Vector3 _origin;
    private Vector3 _target;
    private float _distX;
    private float _distY;
    private Action<GameObject> _onComplete;
    private bool _isComplete;

    private int _frames;
    private float _duration;

    public void OnCreate (Action<GameObject> onComplete, Vector3 target, int duration)
    {
        // A second OnCreate keeps the first callback and logs an error, but it still reads the
        // origin and target again.
        if (_onComplete == null) {
            _onComplete = onComplete;
        } else {
            Debug.LogError ("EffectArrowFly is already created");
        }
        _transform = gameObject.transform;
        _origin = _transform.position;
        _target = target;
        _duration = duration;

        _distX = _target.x - _origin.x;
        _distY = _target.y - _origin.y;

        // Atan2 gives the heading in degrees, so the object's X axis points at the target. A
        // target straight above gives 90.
        float rot = Mathf.Atan2 (_distY, _distX) * Mathf.Rad2Deg;

        _transform.rotation = Quaternion.Euler (new Vector3 (0f, 0f, rot));

        _isComplete = false;
    }

	void Start ()
    {
	
	}

    void FixedUpdate ()
    {
        if (!_isComplete) {

            _frames ++;

            if (_frames <= _duration)
            {
                // With duration 4, the object sits at 0.25, 0.5, 0.75 and 1 of the way on steps
                // one to four, and step five completes. A duration of 0 completes on the first
                // step.
                float ratio = _frames / _duration;

                Vector3 vec = _transform.position;
                vec.x = _origin.x + _distX * ratio;
                vec.y = _origin.y + _distY * ratio;

                _transform.position = vec;
            }
            else
            {
                _isComplete = true;
                _onComplete (gameObject);
            }
        }
    }

}
