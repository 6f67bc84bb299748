using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Touch events of the Game object. Each frame it reads the touches of the screen and raises an
/// event per touch by its phase; a finger held still is raised as moved. Every touch of one frame
/// carries the same update count, so a listener can tell a touch of a new frame from one it keeps.
/// </summary>
public class InputManager : MonoBehaviour
{
    public event Action<CustomTouch> EventTouchBegan;
    public event Action<CustomTouch> EventTouchMoved;
    public event Action<CustomTouch> EventTouchEnded;

    private Camera _camera;
    private int _updateCount;

    public bool IsPointerOverGameObject { get; private set; }

    public void Init(Camera camera)
    {
        _camera = camera;
    }

    private void Update()
    {
        _updateCount++;

        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            var customTouch = new CustomTouch(touch.position, _camera.ScreenToWorldPoint(touch.position), touch.fingerId, touch.deltaPosition, touch.deltaTime, touch.tapCount, _updateCount);
            IsPointerOverGameObject = EventSystem.current.IsPointerOverGameObject(touch.fingerId);

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    if (EventTouchBegan != null)
                    {
                        EventTouchBegan(customTouch);
                    }
                    break;
                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    if (EventTouchMoved != null)
                    {
                        EventTouchMoved(customTouch);
                    }
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    if (EventTouchEnded != null)
                    {
                        EventTouchEnded(customTouch);
                    }
                    break;
            }
        }
    }
}
