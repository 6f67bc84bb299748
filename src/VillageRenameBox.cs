using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Village name box. An empty name is refused in the box; any other goes to the server, whose error
/// reply (codes 1 to 6) shows its message and reopens this box. It cannot be closed until the
/// tutorial is over, since the tutorial's rename step waits for a name.
/// </summary>
public class VillageRenameBox : AbstractWindow
{
    [SerializeField]
    private InputField _inputName;

    [SerializeField]
    private Text _textError;

    [SerializeField]
    private Button _buttonOk;

    [SerializeField]
    private Button _buttonClose;

    public override void OnCreate()
    {
        _buttonOk.onClick.AddListener(HandlerOkClick);
        _buttonClose.onClick.AddListener(HandlerCloseButtonClick);
    }

    public override void OnShow()
    {
        _inputName.text = Player.instance.villageTitle;
        _textError.text = string.Empty;
    }

    public override bool CanClose
    {
        get { return Game.instance.Simulator.IsTutorialFinihed; }
    }

    private void HandlerOkClick()
    {
        Singleton<AudioManager>.Instance.PlayClick();
        if (_inputName.text.Trim().Length == 0)
        {
            _textError.text = Strings.Get("VILLAGE_TITLE_ERROR_2");
            return;
        }
        // The box closes first, so a server error can open it again.
        Singleton<WindowManager>.Instance.CloseWindow();
        Game.instance.RenameVillage(_inputName.text);
    }
}
