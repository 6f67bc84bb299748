/*
 * Lets the player build a clan sign from a background, an emblem and a color, and hands the result
 * to the owning clan panel. Each of the three index properties rebuilds the eight-character config
 * string and then calls Refresh. Refresh draws the sign on _clanSign and shows the price block
 * only for a sign that costs something and is still locked. The plus and minus buttons cycle the
 * indices with wraparound, the color buttons set fixed indices, and Create or Cancel report back
 * through _clanPanel. Setting Config from outside reloads all indices at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Clans;

public class ClanChooseSignPane : ClanPanelPane
{
    [SerializeField]
    private ClanSign _clanSign;

    [SerializeField]
    private Button _btnBackPlus;
    [SerializeField]
    private Button _btnBackMinus;
    [SerializeField]
    private Button _btnFrontPlus;
    [SerializeField]
    private Button _btnFrontMinus;

    [SerializeField]
    private Button _btnRed;
    [SerializeField]
    private Button _btnGreen;
    [SerializeField]
    private Button _btnBlue;
    [SerializeField]
    private Button _btnYellow;
    [SerializeField]
    private Button _btnWhite;

    [SerializeField]
    private Button _btnCreate;
    [SerializeField]
    private Button _btnCancel;

    [SerializeField]
    private Transform _priceBlock;
    [SerializeField]
    private Text _priceTxt;

    [SerializeField]
    private Text lbSelectShield;
    [SerializeField]
    private Text lbSelectEmblem;
    [SerializeField]
    private Text lbSelectColor;
    [SerializeField]
    private Text lbCreate;
    [SerializeField]
    private Text lbCancel;

    /// <summary>
    /// The string is four two-digit pairs, and the color index fills both of the last two. The
    /// default 01010101 prices at 35 through ClanSign.GetPrice: background 1 costs 15, emblem 1
    /// costs 0 and color 1 costs 20.
    /// </summary>
    private string _config = "01010101"; // backIdx - frontIdx - colorIdx - colorIdx
    private int _colorIndex = 1;

    /// <summary>
    /// The setter redraws at once through RefreshConfig, and backIndex and frontIndex follow the
    /// same pattern. Changing a value through the property is what keeps _config and the preview in
    /// step.
    /// </summary>
    private int colorIndex
    {
        get
        {
            return _colorIndex;
        }
        set
        {
            _colorIndex = value;
            RefreshConfig();
        }

    }

    private int _backIndex = 01;

    private int backIndex
    {
        get
        {
            return _backIndex;
        }
        set
        {
            _backIndex = value;
            RefreshConfig();
        }

    }

    private int _frontIndex = 01;

    private int frontIndex
    {
        get
        {
            return _frontIndex;
        }
        set
        {
            _frontIndex = value;
            RefreshConfig();
        }

    }

    /// <summary>
    /// Each index is formatted with "00", so background 3, emblem 12 and color 2 give "03120202".
    /// Refresh then redraws and reprices from that string.
    /// </summary>
    void RefreshConfig()
    {
        _config = _backIndex.ToString("00") + _frontIndex.ToString("00") + _colorIndex.ToString("00") + _colorIndex.ToString("00");
        Refresh();
    }

    /// <summary>
    /// The localised labels are set first, then OnStart draws the default config and wires every
    /// button.
    /// </summary>
    public void Awake()
    {
        lbSelectShield.text = Strings.Get("UI_CLANICON_SHIELD");
        lbSelectEmblem.text = Strings.Get("UI_CLANICON_EMBLEM");
        lbSelectColor.text = Strings.Get("UI_CLANICON_COLOR");
        lbCreate.text = Strings.Get("UI_CLANICON_CREATE");
        lbCancel.text = Strings.Get("UI_CLANICON_CANCEL");
        OnStart();
    }

    public void OnStart()
    {
        Refresh();
        _btnRed.onClick.AddListener(handlerRed);
        _btnGreen.onClick.AddListener(handlerGreen);
        _btnBlue.onClick.AddListener(handlerBlue);
        _btnYellow.onClick.AddListener(handlerYellow);
        _btnWhite.onClick.AddListener(handlerWhite);

        _btnBackPlus.onClick.AddListener(handlerBackInc);
        _btnBackMinus.onClick.AddListener(handlerBackDec);

        _btnFrontPlus.onClick.AddListener(handlerFrontInc);
        _btnFrontMinus.onClick.AddListener(handlerFrontDec);

        _btnCreate.onClick.AddListener(handlerCreate);
        _btnCancel.onClick.AddListener(handlerCancel);

    }

    /// <summary>
    /// The price is hidden when it is zero or when ClansManager reports this exact config string as
    /// unlocked.
    /// </summary>
    private void Refresh()
    {
        _clanSign.DrawSign(_config);
        int price = ClanSign.GetPrice(_config);
        if ((price > 0) && !ClansManager.Instance.IsIconUnlocked(_config))
        {
            _priceTxt.text = price.ToString();
            _priceBlock.gameObject.SetActive(true);
        }
        else
        {
            _priceBlock.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The color buttons map red to 1, blue to 2, green to 3, yellow to 4 and white to 5. ClanSign
    /// uses index minus one to pick a material.
    /// </summary>
    private void handlerRed()
    {
        colorIndex = 1;
    }

    private void handlerGreen()
    {
        colorIndex = 3;
    }

    private void handlerBlue()
    {
        colorIndex = 2;
    }

    private void handlerYellow()
    {
        colorIndex = 4;
    }

    private void handlerWhite()
    {
        colorIndex = 5;
    }

    /// <summary>
    /// Cycles the background through 1..NumBackgrounds, so pressing plus at 7 gives 1.
    /// </summary>
    private void handlerBackInc()
    {
        if (backIndex < ClanSign.NumBackgrounds)
        {
            backIndex++;
        }
        else
        {
            backIndex = 1;
        }
    }

    /// <summary>
    /// Pressing minus at 1 wraps to NumBackgrounds, which is 7.
    /// </summary>
    private void handlerBackDec()
    {
        if (backIndex > 1)
        {
            backIndex--;
        }
        else
        {
            backIndex = ClanSign.NumBackgrounds;
        }
    }

    /// <summary>
    /// Emblems cycle through 1..NumForegrounds, so plus at 40 gives 1 and minus at 1 gives 40.
    /// </summary>
    private void handlerFrontInc()
    {
        if (frontIndex < ClanSign.NumForegrounds)
        {
            frontIndex++;
        }
        else
        {
            frontIndex = 1;
        }
    }

    private void handlerFrontDec()
    {
        if (frontIndex > 1)
        {
            frontIndex--;
        }
        else
        {
            frontIndex = ClanSign.NumForegrounds;
        }
    }

    /// <summary>
    /// Passes the current config string to the panel, which decides what to do with it.
    /// </summary>
    private void handlerCreate()
    {
        _clanPanel.OnClanSignChoosed(_config);
    }

    private void handlerCancel()
    {
        _clanPanel.onClanSignCancel();
    }

    /// <summary>
    /// The setter needs at least six characters or Substring throws. It writes the backing fields
    /// directly, so only one Refresh runs. It keeps the given string as _config without
    /// reformatting it until the next index change rebuilds it.
    /// </summary>
    public string Config
    {
        get
        {
            return _config;
        }
        set
        {
            _config = value;
            _backIndex = int.Parse(value.Substring(0, 2));
            _frontIndex = int.Parse(value.Substring(2, 2));
            _colorIndex = int.Parse(value.Substring(4, 2));
            Refresh();
        }
    }
}
