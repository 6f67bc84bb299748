/*
 * Form for creating a new clan or editing the current one: name, description, open or closed type,
 * minimum level and minimum BR, and the sign picked in the sign pane. Awake wires the buttons and
 * picks Create or Change mode from whether ClansManager already has a current clan. UpdateData
 * fills the form from an existing Clan. The two min properties keep each int and its label in
 * step, and the stepper handlers clamp them. Create and Change share one handler that sends the
 * form to ClansManager with the panel's icon and closes the window.
 */
using UnityEngine;
using UnityEngine.UI;
using Clans;

public class ClanCreatePane : ClanPanelPane
{
    [SerializeField]
    private GameObject _clanSighCont;

    [SerializeField]
    private Image _imgClanSignBackShield;
    [SerializeField]
    private Button _btnSelectClanSign;

    [SerializeField]
    private ClanSign _clanSignPrefab;

    [SerializeField]
    private InputField _clanName;
    [SerializeField]
    private InputField _clanDescription;

    [SerializeField]
    private Button _btnIncMinLevel;
    [SerializeField]
    private Button _btnDecMinLevel;
    [SerializeField]
    private Button _btnIncMinBR;
    [SerializeField]
    private Button _btnDecMinBR;

    [SerializeField]
    private Text _txtMinLevel;
    [SerializeField]
    private Text _txtMinBR;

	[SerializeField] private Toggle _tglClanOpen;
	[SerializeField] private Toggle _tglClanClosed;

    [SerializeField]
    private Button _btnCreate;

	[SerializeField] private Button _btnChange;



	[SerializeField] private Button _btnCancel;

	[SerializeField] private GameObject _empty;
	[SerializeField] private GameObject _full;

	[SerializeField] private Text _clanCreatePrice;

	[SerializeField] private Text lbClanName;
	[SerializeField] private Text lbClanDescription;
	[SerializeField] private Text lbTapToChooseIcon;
	[SerializeField] private Text lbClanType;
	[SerializeField] private Text lbOpen;
	[SerializeField] private Text lbClosed;
	[SerializeField] private Text lbMinLevel;
	[SerializeField] private Text lbMinBr;
	[SerializeField] private Text lbCreate;
	[SerializeField] private Text lbUpdate;
	[SerializeField] private Text lbCancel;

    /// <summary>
    /// Backing values for reqMinLevel and reqMinBR. They start at 0, and OnCreate writes them to
    /// the labels.
    /// </summary>
    private int _clanMinLevel;
    private int _clanMinBR;
    /// <summary>
    /// The sign instance shown in _clanSighCont, created lazily by UpdateData or replaced by
    /// OnShow.
    /// </summary>
    private ClanSign _clanSign;

    public void Awake()
    {
        OnCreate();

        lbClanName.text = Strings.Get("UI_CLAN_CLANNAME");
        lbClanDescription.text = Strings.Get("UI_CLAN_CLAN_DETAILS");
        lbTapToChooseIcon.text = Strings.Get("UI_CLAN_TAP_TO_CHOOSE");
        lbClanType.text = Strings.Get("UI_CLAN_CLANTYPE");
        lbOpen.text = Strings.Get("UI_CLAN_CLANTYPE_OPEN");
        lbClosed.text = Strings.Get("UI_CLAN_CLANTYPE_CLOSED");
        lbMinLevel.text = Strings.Get("UI_CLAN_MINLEVEL");
        lbMinBr.text = Strings.Get("UI_CLAN_MINBR");
        lbCreate.text = Strings.Get("UI_CLAN_CREATE");
        lbUpdate.text = Strings.Get("UI_CLAN_UPDATE");
        lbCancel.text = Strings.Get("UI_CLAN_CANCEL");
    }

    public void OnCreate()
    {
        _btnCreate.onClick.AddListener(HandlerCreateClanClick);
        _btnChange.onClick.AddListener(HandlerCreateClanClick);
        _btnCancel.onClick.AddListener(HandlerCancelClick);

        _btnDecMinBR.onClick.AddListener(HandlerDecMinBr);
        _btnIncMinBR.onClick.AddListener(HandlerIncMinBr);
        _btnIncMinLevel.onClick.AddListener(handlerIncMinLevel);
        _btnDecMinLevel.onClick.AddListener(handlerDecMinLevel);

        _btnSelectClanSign.onClick.AddListener(HandlerClanSignSelectClick);

		_clanCreatePrice.text = GlobalParams.CLAN_CREATE_PRICE.ToString();

        // Assigning through the properties writes the starting values to their labels.
        reqMinLevel = _clanMinLevel;
        reqMinBR = _clanMinBR;

        // A player who already has a clan sees Change and Cancel instead of Create.
        if (ClansManager.Instance.CurrentClan != null)
        {
            Mode = ClanPaneType.Change;
        }
        else
        {
            Mode = ClanPaneType.Create;
        }
    }

    /// <summary>
    /// Expects a non-null clan. The sign is created and scaled 2x only on the first call, and later
    /// calls just redraw it. The min fields are written directly along with their labels, which
    /// leaves the same state the properties would. Only the matching toggle is switched on.
    /// </summary>
    public void UpdateData(Clan clan)
    {
        if (_clanSign == null)
        {
            _clanSign = Instantiate(_clanSignPrefab);
            _clanSign.transform.SetParent(_clanSighCont.transform,false);
            _clanSign.GetComponent<RectTransform>().localScale = new Vector3(2, 2);
        }
        _clanSign.DrawSign(clan.icon);
		_empty.SetActive(false);
		_full.SetActive(true);
        _clanName.text = clan.name;
        _clanDescription.text = clan.description;
        _txtMinBR.text = clan.minMorale.ToString();
        _txtMinLevel.text = clan.minLevel.ToString();
        _clanMinBR = clan.minMorale;
        _clanMinLevel = clan.minLevel;
        if (clan.closed)
        {
            _tglClanClosed.isOn = true;
        }
        else
        {
            _tglClanOpen.isOn = true;
        }
    }

    /// <summary>
    /// Write-only property. Values other than Create or Change leave the buttons as they are, and
    /// Cancel is visible only in Change mode.
    /// </summary>
    public ClanPaneType Mode
    {
        set
        {
            if (value == ClanPaneType.Create)
            {
                _btnCreate.gameObject.SetActive(true);
                _btnChange.gameObject.SetActive(false);
                _btnCancel.gameObject.SetActive(false);
            } else if (value == ClanPaneType.Change)
            {
                _btnCreate.gameObject.SetActive(false);
                _btnChange.gameObject.SetActive(true);
                _btnCancel.gameObject.SetActive(true);
            }
        }
    }

    public int reqMinLevel
    {
        get
        {
            return _clanMinLevel;
        }
        set
        {
            _clanMinLevel = value;
            _txtMinLevel.text = value.ToString();
        }
    }

    public int reqMinBR
    {
        get
        {
            return _clanMinBR;
        }
        set
        {
            _clanMinBR = value;
            _txtMinBR.text = value.ToString();
        }
    }

    private void HandlerClanSignSelectClick()
    {
        _clanPanel.OnCreateClanSignClicked();
    }

    /// <summary>
    /// When the panel holds a chosen icon, the existing children are unparented with DetachChildren
    /// and a fresh sign is drawn at 2x scale. Without an icon, the pane keeps whatever sign it
    /// already shows.
    /// </summary>
    public override void OnShow()
    {
        if (_clanPanel.ClanIcon != null)
        {
            _clanSighCont.transform.DetachChildren();
            _clanSign = Instantiate(_clanSignPrefab);
            _clanSign.DrawSign(_clanPanel.ClanIcon);
            _clanSign.transform.SetParent(_clanSighCont.transform, false);
            _clanSign.GetComponent<RectTransform>().localScale = new Vector3(2, 2);
			_empty.SetActive(false);
			_full.SetActive(true);

        }
    }

    /// <summary>
    /// Change mode uses this same manager call. The icon comes from _clanPanel.ClanIcon rather than
    /// from the sign drawn here. The window closes right after the call without waiting for a
    /// result.
    /// </summary>
    private void HandlerCreateClanClick()
    {
        ClansManager.Instance.handlerCreateClan(_clanName.text, _tglClanOpen.isOn ? "open" : "closed", _clanPanel.ClanIcon, _clanDescription.text, _clanMinLevel, _clanMinBR);
        WindowManager.Instance.CloseWindow();
    }

    private void HandlerCancelClick()
    {
        _clanPanel.onClanSignCancel();
    }

    /// <summary>
    /// Min BR stays within 0..99999 and min level within 0..199. For example, at level 199 an
    /// increase tests 200 &lt;= 199 and leaves the value unchanged.
    /// </summary>
    private void HandlerDecMinBr()
    {
        if (_clanMinBR - 1 >= 0)
        {
            reqMinBR -= 1;
        }
    }

    private void HandlerIncMinBr()
    {
        if (_clanMinBR + 1 <= 99999)
        {
            reqMinBR += 1;
        }
    }

    private void handlerDecMinLevel()
    {
        if (_clanMinLevel - 1 >= 0)
        {
            reqMinLevel -= 1;
        }
    }

    private void handlerIncMinLevel()
    {
        if (_clanMinLevel + 1 <= 199)
        {
            reqMinLevel += 1;
        }
    }

}
