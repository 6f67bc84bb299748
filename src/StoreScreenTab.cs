/*
 * Drives one store tab button whose serialized type picks its label. OnCreate resets it to
 * unselected and sets the localized label. OnShow and OnHide attach and detach the click listener;
 * the _showed flag makes repeat calls do nothing. A click raises HandlerClick with the tab itself,
 * and the selected property swaps which of two backgrounds is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StoreScreenTab : MonoBehaviour
{
    public enum Type
    {
        BuildingsTab,
        DefenseTab,
        DecorTab,
        ShieldsTab,
        ResourcesTab
    }

    //Properties
    public bool selected
    {
        get
        {
            return _selected;
        }

        set
        {
            // Backgrounds change only on a real change of value.
            if (value != _selected)
            {
                _selected = value;

                _back1.SetActive(_selected);
                _back2.SetActive(!_selected);
            }
        }
    }

    public Type type
    {
        get
        {
            return _type;
        }
    }

    //Fields
    [SerializeField]
    GameObject _back1;
    [SerializeField]
    GameObject _back2;
    [SerializeField]
    Text _text;
    [SerializeField]
    Button _button;
    [SerializeField]
    Type _type;

    bool _selected;
    bool _showed;

    public event System.Action<StoreScreenTab> HandlerClick;

	//Public methods

	public void OnCreate()
	{
        _showed = false;
        _selected = false;

        // Only _back1 is hidden here; _back2 keeps whatever state it has in the scene until
        // selected changes.
        _back1.SetActive(_selected);

        string translity;
        if (_type == Type.BuildingsTab)
            translity = Strings.instance.Get("SHOP_TAB_BUILDINGS");
        else if (_type == Type.DefenseTab)
            translity = Strings.instance.Get("SHOP_TAB_DEFENSE");
        else if (_type == Type.DecorTab)
            translity = Strings.instance.Get("SHOP_TAB_DECOR");
        else if (_type == Type.ShieldsTab)
            translity = Strings.instance.Get("SHOP_TAB_SHIELDS");
        else if (_type == Type.ResourcesTab)
            translity = Strings.instance.Get("SHOP_TAB_RESOURCES");
        else
            translity = "Unknown";

        _text.text = translity;
	}

	public void OnShow()
	{
        if (!_showed)
        {
            _showed = true;
            _button.onClick.AddListener(OnClickButton);
        }
    }

    public void OnHide()
	{
        if (_showed)
        {
            _showed = false;
            _button.onClick.RemoveListener(OnClickButton);
        }
    }

    //Private methods
    private void OnClickButton()
	{
        // With no subscribers the click does nothing.
        if (HandlerClick != null)
        {
            HandlerClick(this);
        }
	}
}
