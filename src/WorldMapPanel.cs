using System.Collections.Generic;
using Assets.Scripts.Utils.GameEvents;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Map of the PvE locations. A click on an open location pushes ClickWorldMapItem; the home
/// mediator closes the window and starts the battle. With an obligatory target (tutorial) only
/// that location responds and the window cannot be closed.
/// </summary>
public class WorldMapPanel : AbstractWindow
{
    [SerializeField]
    private WindowTitle _titlePrefab;

    [SerializeField]
    private RectTransform _locationsContainer;

    [SerializeField]
    private Button _locationPrefab;

    private readonly Dictionary<string, Button> _locationButtons = new Dictionary<string, Button>();
    private WorldMapItem _targetLocation;
    private bool _obligatory;

    public override void OnCreate()
    {
        WindowTitle title = Instantiate(_titlePrefab, transform, false);
        title.Text = Strings.Get("WORLD_MAP_TOP_CAPTION");
        title.addCloseListener(HandlerCloseButtonClick);
    }

    /// <summary>
    /// Places one button per location at its map position. WorldMap is looked up by id, and the
    /// map's ids run "1", "2", ..., so the walk stops at the first id it does not know.
    /// </summary>
    public void Initialize(WorldMapItem targetLocation, bool obligatory)
    {
        _targetLocation = targetLocation;
        _obligatory = obligatory && targetLocation != null;

        foreach (Button button in _locationButtons.Values)
        {
            button.gameObject.SetActive(false);
        }

        WorldMap map = WorldMap.instance;
        WorldMapItem item;
        for (int i = 1; (item = map.GetWorldItemById(i.ToString())) != null; i++)
        {
            Button button;
            if (!_locationButtons.TryGetValue(item.id, out button))
            {
                button = Instantiate(_locationPrefab, _locationsContainer, false);
                string id = item.id;
                button.onClick.AddListener(() => HandlerClickLocation(id));
                _locationButtons.Add(id, button);
            }
            button.gameObject.SetActive(true);
            (button.transform as RectTransform).anchoredPosition = new Vector2(item.posX, item.posY);
            Text caption = button.GetComponentInChildren<Text>();
            if (caption != null)
            {
                caption.text = item.title;
            }
            button.interactable = IsClickable(item.id);
        }

        Button targetButton;
        if (_targetLocation != null && _locationButtons.TryGetValue(_targetLocation.id, out targetButton))
        {
            GameGUI.instance.ShowHelpArrowOn(targetButton.transform as RectTransform, false);
        }
    }

    public override bool CanClose
    {
        get { return !_obligatory; }
    }

    public override void OnClose()
    {
        if (_targetLocation != null)
        {
            _targetLocation = null;
            GameGUI.instance.HideHelpArrow();
        }
        _obligatory = false;
        base.OnClose();
    }

    /// <summary>
    /// An obligatory target is the tutorial's choice, so it responds whatever its state.
    /// </summary>
    private bool IsClickable(string id)
    {
        if (_obligatory)
        {
            return id == _targetLocation.id;
        }
        return WorldMap.instance.GetStateOfLocationById(id) != WorldMapItem.State.Locked;
    }

    private void HandlerClickLocation(string id)
    {
        WorldMapItem item = WorldMap.instance.GetWorldItemById(id);
        if (item == null || !IsClickable(id))
        {
            return;
        }
        Singleton<AudioManager>.Instance.PlayClick();
        GUIEventAggregator.ClickWorldMapItem.Push(new GameEventArgs<WorldMapItem>(item));
    }
}
