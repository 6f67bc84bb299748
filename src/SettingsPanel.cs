/*
 * Drives a settings window that localizes labels, mirrors the audio mute flags into toggles and
 * shows account identifiers. It also handles Facebook connect and disconnect, language choice, a
 * developer mode flag and a lazily created crew view. OnCreate builds the title and connector
 * once, OnShow refreshes every displayed value each time the window opens, and the public handlers
 * write changes back to AudioManager, GlobalParams and PlayerPrefs. While OnCreate and OnShow set
 * control values, _disableClicks is raised so the handlers skip their click sound.
 */
using Social;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsPanel : AbstractWindow
{
    [SerializeField]
    private WindowTitle _windowTitlePrefab;
    [SerializeField]
    private Text _lbMusicSounds;
    [SerializeField]
    private Text _lbLanguage;
    [SerializeField]
    private Text _lbFacebook;
    [SerializeField]
    private Text _lbConnect;
    [SerializeField]
    private Text _lbConnected;
    [SerializeField]
    private Text _uidText;
    [SerializeField]
    private Text _lbButtonCrew;
    [SerializeField]
    private Toggle _tglMusic;
    [SerializeField]
    private Toggle _tglSounds;
    [SerializeField]
    private Text _tglMusicText;
    [SerializeField]
    private Text _tglSoundsText;
    [SerializeField]
    private Dropdown _dpdLanguage;
    [SerializeField]
    private Toggle _developerModeToggle;
    [SerializeField]
    private Button _btnConnectFb;
    [SerializeField]
    private Button _btnFbChangeConnection;
    [SerializeField]
    private Crew _crewPrefab;

    private WindowTitle _title;
    private Crew _crew;
    private ISocialConnector _facebookConnector;
    /// <summary>
    /// Raised while code, not the player, sets control values. The toggle, language and developer
    /// mode handlers check it before playing a click.
    /// </summary>
    private bool _disableClicks;

    public override void OnCreate()
    {
        _title = Instantiate(_windowTitlePrefab, transform, false);
        _title.Text = "Settings";
        _title.addCloseListener(HandlerCloseButtonClick);

        // Both account buttons start hidden; UpdateFacebookConnectorInterface later shows exactly
        // one of them.
        _btnConnectFb.gameObject.SetActive(false);
        _btnFbChangeConnection.gameObject.SetActive(false);

        _facebookConnector = new SocialConnectorFb(Singleton<SocialManager>.Instance.networkId);

        if (!GlobalParams.DeveloperModeEnabled)
        {
            _developerModeToggle.gameObject.SetActive(false);
        }

        _disableClicks = true;
        // If the stored language is not in DropdownLanguages, the dropdown keeps its current
        // value.
        SelectCurrentLanguage();
        _disableClicks = false;
    }

    private void SelectCurrentLanguage()
    {
        for (var i = 0; i < DropdownLanguages.Length; i++)
		{
		    if (DropdownLanguages[i] != GlobalParams.LANGUAGE) continue;

            _dpdLanguage.value = i;
            break;
		}
    }

    public override void OnShow()
    {
        _disableClicks = true;

        UpdateFacebookConnectorInterface();
        // Developer mode counts as on only when the key exists and holds a positive value, which
        // matches what ToggleDeveloperMode writes.
        _developerModeToggle.isOn = PlayerPrefs.HasKey("developer_mode") && PlayerPrefs.GetInt("developer_mode") > 0;

        _lbMusicSounds.text = Strings.Get("UI_SETTINGS_MUSICSOUNDS");
        _lbLanguage.text = Strings.Get("UI_SETTINGS_LANG");
        _lbFacebook.text = Strings.Get("UI_SETTINGS_FB");
        _tglMusicText.text = Strings.Get("UI_SETTINGS_MUSIC");
        _tglSoundsText.text = Strings.Get("UI_SETTINGS_SOUNDS");
        _lbConnect.text = Strings.Get("UI_SETTINGS_CONNECT");
        _lbConnected.text = Strings.Get("UI_SETTINGS_CONNECTED");
        _lbButtonCrew.text = Strings.Get("UI_SETTINGS_CREW");

        _tglMusic.isOn = !Singleton<AudioManager>.Instance.MusicMute;
        _tglSounds.isOn = !Singleton<AudioManager>.Instance.SoundMute;

        _disableClicks = false;
    }

    public override void OnClose()
    {
        if (_crew != null && _crew.isShown) 
        {
            _crew.Hide();
        }
    }

    private void UpdateFacebookConnectorInterface()
    {
        // The text has one line per identifier: base network and viewer id first, then the social
        // id only when connected, the OneSignal id only when non-empty, and the app version last.
        _uidText.text = "UID: " + GlobalParams.BASE_NETWORK_ID + ":" + Singleton<SocialManager>.Instance.viewerId;

        if (_facebookConnector.IsSocialConnected)
        {
            _uidText.text += "\n" + _facebookConnector.SocialNetwork + ": " + _facebookConnector.SocialUserId;
        }

        if (!string.IsNullOrEmpty(GlobalParams.OneSignalUserId))
        {
            _uidText.text += "\nOS: " + GlobalParams.OneSignalUserId;
        }

        _uidText.text += "\nVersion: " + Application.version;

        // Exactly one of the two buttons is visible, chosen by connection state.
        _btnConnectFb.gameObject.SetActive(!_facebookConnector.IsSocialConnected);
        _btnFbChangeConnection.gameObject.SetActive(_facebookConnector.IsSocialConnected);
    }

    public void FacebookConnect()
    {
        if (_facebookConnector.IsSocialConnected)
        {
            Debug.LogError("Facebook social already connected");
            return;
        }

        Singleton<AudioManager>.Instance.PlayClick();

        // The wait overlay stays up until one of the two callbacks clears it.
        GameGUI.instance.isPleaseWaitShown = true;
        _facebookConnector.Connect(
            () =>
            {
                UpdateFacebookConnectorInterface();
                GameGUI.instance.isPleaseWaitShown = false;
            },
            errorMessage =>
            {
                Debug.LogError(errorMessage);
                GameGUI.instance.isPleaseWaitShown = false;
            });
    }

    public void FacebookDisconnect()
    {
        if (!_facebookConnector.IsSocialConnected)
        {
            Debug.LogError("Facebook social not connected");
            return;
        }

        Singleton<AudioManager>.Instance.PlayClick();

        GameGUI.instance.isPleaseWaitShown = true;
        _facebookConnector.Disconnect(
            () =>
            {
                UpdateFacebookConnectorInterface();
                // On success the panel is refreshed and the game restarted before the wait overlay
                // is cleared.
                Singleton<Game>.Instance.Restart();
                GameGUI.instance.isPleaseWaitShown = false;
            },
            errorMessage =>
            {
                Debug.LogError(errorMessage);
                GameGUI.instance.isPleaseWaitShown = false;
            });
    }

    public void SoundsToggle(bool value)
    {
        // A click plays only when a toggle is turned on and not during programmatic updates. The
        // stored mute flag is the inverse of the toggle, so on means not muted.
        if (value && !_disableClicks) Singleton<AudioManager>.Instance.PlayClick();
        Singleton<AudioManager>.Instance.SoundMute = !value;
    }
    public void MusicToggle(bool value)
    {
        if (value && !_disableClicks) Singleton<AudioManager>.Instance.PlayClick();
        Singleton<AudioManager>.Instance.MusicMute = !value;
    }

    public void LanguageSelected(int value)
    {
        var currentLanguage = GlobalParams.LANGUAGE;
        var languageDetector = new LanguageDetector();

        if (!_disableClicks)
        {
            Singleton<AudioManager>.Instance.PlayClick();
        }

        // value is a dropdown index mapped through DropdownLanguages; for example, 1 gives RU.
        var newLanguage = DropdownLanguages[value];
        var gameLanguage = newLanguage;
        Strings.Language = gameLanguage;
        GlobalParams.LANGUAGE = gameLanguage;
        languageDetector.SetPrefferedLanguage(newLanguage);

        // A hard restart follows only when the language actually changed, so reselecting the
        // current language causes no restart.
        if (currentLanguage != GlobalParams.LANGUAGE)
        {
            Singleton<Game>.Instance.RestartHard();
        }
    }

    public void ToggleDeveloperMode(bool value)
	{
        if (!_disableClicks)
        {
            Singleton<AudioManager>.Instance.PlayClick();
        }

        if (value)
        {
            // On is stored as 1 and off by deleting the key, and Save writes it at once.
            PlayerPrefs.SetInt("developer_mode", 1);
        }
        else
        {
            PlayerPrefs.DeleteKey("developer_mode");
        }

        PlayerPrefs.Save();
	}

    public void ShowCrew()
    {
        Singleton<AudioManager>.Instance.PlayClick();
        // The crew view is created on first use and reused afterwards; OnClose hides it if it is
        // showing.
        if (_crew == null)
        {
            _crew = Instantiate(_crewPrefab, transform, false);
        }
        _crew.Show();
    }

    /// <summary>
    /// The order must match the dropdown options, since indices map directly to codes here and in
    /// SelectCurrentLanguage.
    /// </summary>
    private static readonly string[] DropdownLanguages = { "EN", "RU" };
}
