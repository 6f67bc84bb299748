/*
 * Owns the home, attack and visit screens and switches between them. Each Show or Add call first
 * hides any screen that is showing, then shows the requested one and returns it. OnCreate
 * initializes all three screens and must run before the other calls.
 */
using UnityEngine;

public class GameplayGUIContainer : MonoBehaviour
{
    [SerializeField]
    private GameplayGUIHome _guiHome;
    [SerializeField]
    private GameplayGUIAttack _guiAttack;
    [SerializeField]
    private GameplayGUIVisit _guiVisit;

    public void OnCreate()
    {
        _guiHome.OnCreate();
        _guiAttack.OnCreate();
        _guiVisit.OnCreate();
    }

    public void SetVillageName(string s)
    {
        _guiHome.villageTitle = s;
    }

    public GameplayGUIHome AddGUIHome()
    {
        Hide();

        _guiHome.Active();

        return _guiHome;
    }

    public GameplayGUIAttack ShowGUIAttack()
    {
        Hide();
        _guiAttack.Show();
        return _guiAttack;
    }

    public GameplayGUIVisit ShowGUIVisit()
    {
        Hide();
        _guiVisit.Show();
        return _guiVisit;
    }

    public GameplayGUIHome Home
    {
        get { return _guiHome; }
    }

    /// <summary>
    /// Each screen is hidden only if its own flag says it is showing.
    /// </summary>
    public void Hide()
    {
        if (_guiHome.isActive)
        {
            _guiHome.Deactive();
        }
        if (_guiAttack.isShowed)
        {
            _guiAttack.Hide();
        }
        if (_guiVisit.isShowed)
        {
            _guiVisit.Hide();
        }
    }

}
