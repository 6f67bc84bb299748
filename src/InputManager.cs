using System;
using UnityEngine;

/// <summary>
/// Touch events of the Game object. There is no touch device here: whatever feeds input (a test,
/// a host) calls TouchBegan/TouchMoved/TouchEnded, which raise the events, and sets
/// IsPointerOverGameObject while the pointer is over a UI element.
/// </summary>
public class InputManager : MonoBehaviour
{
    public event Action<CustomTouch> EventTouchBegan;
    public event Action<CustomTouch> EventTouchMoved;
    public event Action<CustomTouch> EventTouchEnded;

    public bool IsPointerOverGameObject { get; set; }

    public void TouchBegan(CustomTouch touch)
    {
        if (EventTouchBegan != null)
        {
            EventTouchBegan(touch);
        }
    }

    public void TouchMoved(CustomTouch touch)
    {
        if (EventTouchMoved != null)
        {
            EventTouchMoved(touch);
        }
    }

    public void TouchEnded(CustomTouch touch)
    {
        if (EventTouchEnded != null)
        {
            EventTouchEnded(touch);
        }
    }
}
