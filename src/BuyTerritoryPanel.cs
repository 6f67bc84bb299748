using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window offering to buy the territory at the given coordinates for a coin price.
/// </summary>
public class BuyTerritoryPanel : AbstractWindow
{
    [SerializeField]
    private WindowTitle _titlePrefab;

    [SerializeField]
    private Text _textDescription;

    [SerializeField]
    private ButtonWithPrice _buttonBuy;

    private WindowTitle _title;

    private int _x;

    private int _y;

    private void Awake()
    {
        _title = Instantiate(_titlePrefab, transform, false) as WindowTitle;
        _title.Text = Strings.Get("BUY_EXTENSION_TITLE");
        _title.addCloseListener(HandlerCloseButtonClick);

        _textDescription.text = Strings.Get("BUY_EXTENSION_TEXT");
    }

    /// <summary>
    /// Coordinates are stored so the buy click reports the cell this window was opened for.
    /// </summary>
    public void Initialize(long price, int x, int y)
    {
        _x = x;
        _y = y;

        _buttonBuy.SetPrice("coins", price);
    }

    public void HandlerClickBuy()
    {
        Singleton<AudioManager>.Instance.PlayClick();
        // Closes the window then pushes the purchase request, so a need-resources popup the
        // listeners open stays on top; the purchase itself is done by listeners.
        Singleton<WindowManager>.Instance.CloseWindow();
        GUIEventAggregator.ClickBuyTerritory.Push(new Assets.Scripts.Utils.GameEvents.GameEventArgs<int, int>(_x, _y));
    }
}
