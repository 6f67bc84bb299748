/*
 * Base behaviour for windows with empty lifecycle hooks for subclasses; TryClose plays a click and
 * closes the current window through the window manager only while CanClose is true.
 */
using UnityEngine;

public class AbstractWindow : MonoBehaviour
{
    public virtual void OnCreate()
    {
    }

    public virtual void OnShow()
    {
    }

    public virtual void OnClose()
    {
    }

    public virtual bool CanClose
    {
        get
        {
            return true;
        }
    }

    public void TryClose()
    {
        HandlerCloseButtonClick();
    }

    protected virtual void HandlerCloseButtonClick()
    {
        if (CanClose)
        {
            Singleton<AudioManager>.Instance.PlayClick();
            Singleton<WindowManager>.Instance.CloseWindow();
        }
    }

}
