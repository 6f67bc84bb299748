/*
 * Pans and zooms an orthographic camera over a bounded world from touch input: one finger drags, a
 * second pinches, Update adds inertia after release, and LookAt glides to a target in a coroutine.
 * All movement passes through the Scale and Position setters, which clamp the zoom and keep the
 * view inside BorderWorld. Init must run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraController : MonoBehaviour {

	public const int IPHONE6_HEIGHT = 750;
	
	[SerializeField]
	private float _sizeScaleMin = .8f;
	[SerializeField]
	private float _sizeScaleMax = 4f;

	[SerializeField]
	private float _sizeScale = 1.5f;
	[SerializeField]
	private float _size = .9f;

	private Camera _camera;
	private Transform _cameraTransform;
	private Rect _worldRect;

	private Rect _borderWorld;

	private bool _dragStarted;
	private bool _scaleStarted;

	Vector3 _fricion = new Vector3(.9f, .9f);

	private CustomTouch _currTouchA, _currTouchB;

	private float _sizeOriginal;
	private float _sizeMultiplier;

	private float _scaleWhenScaleBegan;
	private float _prevTouchDist;
	private float _touchDistWhenScaleBegan;

	private Vector3 _lastMove;
	private float _defaultScale;

	public void Init () {
		_camera = gameObject.GetComponent<Camera>();
		// One world unit spans GlobalParams.PIX_PER_UNT screen pixels.
		_camera.orthographicSize = _camera.pixelHeight/GlobalParams.PIX_PER_UNT / 2;
		_cameraTransform = _camera.transform;

		// Scales by screen height against the 750-pixel reference: at 1500 pixels and _size 0.9
		// the multiplier is 0.45.
		_sizeMultiplier = _size / (_camera.pixelHeight / (float)IPHONE6_HEIGHT);
		_sizeOriginal = _camera.orthographicSize * _sizeMultiplier;
		_scaleWhenScaleBegan = 0;
		_touchDistWhenScaleBegan = 0;

		_dragStarted = false;
		_scaleStarted = false;

		// Pushes the serialized values through the clamping setters; the Scale setter needs
		// _sizeOriginal to be set already.
		Position = Position;
		Scale = Scale;

		_defaultScale = Scale;
	}

	public void TouchBegan (CustomTouch touch) {
		// Touches are ignored during a LookAt glide.
		if (_crt != null) {
			return;
		}
		if (_dragStarted) {
			// A different second finger starts a pinch, recording the scale and distance that
			// later ratios use; otherwise this touch restarts the drag.
			if (!_scaleStarted && _currTouchA.fingerId != touch.fingerId) {
				_scaleStarted = true;
				_currTouchB = touch;
				_scaleWhenScaleBegan = Scale;
				_touchDistWhenScaleBegan = Vector3.Distance(_currTouchA.position, _currTouchB.position);
			}
			else {
				_dragStarted = false;
			}
		}
		if (!_dragStarted) {
			_dragStarted = true;
			_currTouchA = touch;
		}
	}

	public void TouchEnded (CustomTouch touch) {
		if (_scaleStarted) {
			_scaleStarted = false;
			// The drag continues; if the first finger lifted, the second becomes the drag finger.
			if (touch.fingerId == _currTouchA.fingerId) {
				_currTouchA = _currTouchB;
			}
		}
		else if (_dragStarted) {
			_dragStarted = false;
		}
	}

	public void Update(){
		if (_dragStarted) {
			return;
		}

		// Inertia: the last drag step repeats each frame, shrinking by 0.9 each time, so a step of
		// 0.1 drops below 0.01 after 22 frames.
		if (_lastMove.magnitude > .01f) {
			Position -= _lastMove;
			GameGUI.instance.fieldGUIContainer2.OnMoveCamera();
			_lastMove.Scale (_fricion);
		}
	}

	public void TouchMoved (CustomTouch touch) {
		if (_scaleStarted) {
			if (_currTouchA.updateCount != touch.updateCount) {
				_currTouchA = touch;
			}
			else if (_currTouchB.updateCount != touch.updateCount) {
				_currTouchB = touch;
				
				var touhDist = Vector3.Distance(_currTouchA.position, _currTouchB.position);
				// A pinch begun at 1.5 with fingers 100 apart requests 3.0 when they spread to
				// 200, before the setter clamps it.
				Scale = _scaleWhenScaleBegan * (touhDist / _touchDistWhenScaleBegan);
			}
		}
		else if (_dragStarted) {
			// Converts the pixel delta to world units at the current zoom; subtracting it makes
			// the content follow the finger.
			Vector3 move = touch.deltaPosition / GlobalParams.PIX_PER_UNT / Scale * _sizeMultiplier;
			
			Position -= move;
			_lastMove = move;
		}
	}

	public void ResetTouch () {
		_dragStarted = false;
		_scaleStarted = false;
	}

	public void ResetScale () {
		Scale = _defaultScale;
	}

	public float Scale {
		get {
			return _sizeScale;
		}
		set {
			// A larger Scale zooms in by shrinking orthographicSize; the position is reclamped
			// because the visible area changed.
			_sizeScale = Mathf.Clamp(value, _sizeScaleMin, _sizeScaleMax);
			_camera.orthographicSize = _sizeOriginal / _sizeScale;

			Position = Position;
		}
	}

	public Vector3 Position {
		get {
			return _cameraTransform.position;
		}
		set {
			// Each axis is clamped to _borderWorld separately; a view larger than the border is
			// centered, so a border of 0..10 with a view width of 12 gives left -1.
			if (_cameraTransform != null) {
				float height = _camera.orthographicSize * 2;
				float width = _camera.aspect * height;

				//horizontal
				float left = value.x - width/2;
				float right = left + width;
				if (left <= _borderWorld.xMin && right >= _borderWorld.xMax) {
					left = _borderWorld.xMin + (_borderWorld.width - width) / 2;
				}
				else if (left <= _borderWorld.xMin) {
					left = _borderWorld.xMin;
				}
				else if (right >= _borderWorld.xMax) {
					left = _borderWorld.xMax - width;
				}

				//vertical
				float down = value.y - height/2;
				float up = down + height;
				if (down <= _borderWorld.yMin && up >= _borderWorld.yMax) {
					down = _borderWorld.yMin + (_borderWorld.height - height) / 2;
				}
				else if (down <= _borderWorld.yMin) {
					down = _borderWorld.y;
				}
				else if (up >= _borderWorld.yMax) {
					down = _borderWorld.yMax - height;
				}

				float x = left + width/2;
				float y = down + height/2;

				_cameraTransform.position = new Vector3(x, y, value.z);
			}
		}
	}

	public Rect BorderWorld {
		get {
			return _borderWorld;
		}
		set {
			// Takes effect only at the next Position or Scale assignment.
			_borderWorld = value;
		}
	}

	public Camera Camera {
		get {
			return _camera;
		}
	}

	private float _startTime;
	Vector3 _startPosition;
	Vector3 _targetPosition;
	float _moveLength;
	float _startScale;
	float _scaleLength;

	/// <summary>
	/// A running glide reads these fields each frame, so it retargets rather than starting a second
	/// coroutine.
	/// </summary>
	public void LookAt(Vector3 targetPosition, float targetScale){
		_startPosition = Position;
		_targetPosition = targetPosition;
		float xMove = _targetPosition.x - _startPosition.x;
		float yMove = _targetPosition.y - _startPosition.y;
		_moveLength = Mathf.Sqrt(xMove*xMove+yMove*yMove);

		_startScale = Scale;
		_scaleLength = targetScale - _startScale;

		_startTime = Time.time;

		if (_crt == null) {
			_crt = StartCoroutine(CrtMoveCamera());
		}
	}

	private Coroutine _crt;
	IEnumerator CrtMoveCamera() {
		while (_moveLength > 0 || _scaleLength > 0) {
			// Advances 4 world units per second, with the scale eased by the same fraction, so a
			// 2-unit move takes half a second.
			float distCovered = (Time.time - _startTime) * 4;
			float fracMove = Mathf.Clamp01(distCovered / _moveLength);
			Vector3 vec = Vector3.Lerp (_startPosition, _targetPosition, fracMove);
			Position = new Vector3(vec.x, vec.y, Position.z);

			Scale = _startScale + _scaleLength * fracMove;
			GameGUI.instance.fieldGUIContainer2.OnMoveCamera();

			if (distCovered < _moveLength) {
				yield return null;
			}
			else {
				_moveLength = 0;
				_scaleLength = 0;
			}
		}
		// Lets touches and a new LookAt glide start again.
		_crt = null;
	}
}
