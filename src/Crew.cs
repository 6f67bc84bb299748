/*
 * A clickable panel that is shown or hidden by toggling its GameObject; any pointer click on it
 * hides it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Crew : MonoBehaviour, IPointerClickHandler
{
	public void OnPointerClick(PointerEventData data)
	{
		Hide();
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public bool isShown
	{
		get
		{
			return gameObject.activeSelf;
		}
	}
}
