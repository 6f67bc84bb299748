/*
 * Routes resource updates by name to the top bar widgets and raises OnRealButtonClick when its
 * button handler runs.
 */
using UnityEngine;
using System;

public class ResourceBar: MonoBehaviour
{
    public event Action OnRealButtonClick;

    [SerializeField] UnityEngine.UI.Text _textReal;
    [SerializeField] private ResourceBarItem     _coins;
	[SerializeField] private ResourceBarItem     _food;
	[SerializeField] private ResourceBarItem     _opals;

    public void Refresh(string resource, long value, long limit)
    {
        // "real" only sets a number and ignores limit; unknown names are ignored.
        if (resource == "coins")
            _coins.Refresh(value, limit);
        else if (resource == "food") 
            _food.Refresh(value, limit);
        else if (resource == "opals") 
			_opals.Refresh(value, limit);
        else if (resource == "real") 
			_textReal.text = value.ToString();
    }

    public void HandlerRealButtonClick()
    {
        // Null when nobody has subscribed.
        if (OnRealButtonClick != null)
            OnRealButtonClick();
    }
}
