using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window shown when the player reaches a new level; it shows the level reached.
/// </summary>
public class LevelUpPanel : AbstractWindow
{
    [SerializeField]
    private Text _lbLevel;

    [SerializeField]
    private Text _textLevel;

    [SerializeField]
    private Button _buttonOk;

    public override void OnCreate()
    {
        _lbLevel.text = Strings.Get("RATING_LEVEL");
        _buttonOk.onClick.AddListener(HandlerCloseButtonClick);
    }

    public override void OnShow()
    {
        _textLevel.text = Player.instance.level.ToString();
    }
}
