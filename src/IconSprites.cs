/*
 * Scene-wide registry of inspector-assigned sprites and materials, reached through the static
 * instance set in Awake. Getters return the assigned assets as they are, and two lookup methods
 * map string ids to unit avatars and resource icons, returning null for unknown keys. Because the
 * instance is assigned only in Awake, reading it before then, or in a scene without this
 * component, yields null.
 */
using UnityEngine;

public class IconSprites : MonoBehaviour {

    #region Icons

    /// <summary>
    /// Resource and time icons; only coins and food are also served by GetResourceIcon.
    /// </summary>
    [Header("Icons")]
    [SerializeField]
    private Sprite _coinsIcon;
    [SerializeField]
    private Sprite _foodIcon;
    [SerializeField]
    private Sprite _realIcon;
    [SerializeField]
    private Sprite _timeIcon;

    /// <summary>
    /// Field cell sprites for opened and unopened cells and for green, yellow and red states.
    /// </summary>
    [Header("Field Grid Cells")]
    [SerializeField]
    private Sprite _cellOpened;
    [SerializeField]
    private Sprite _cellNotOpened;
    [SerializeField]
    private Sprite _cellGreen;
    [SerializeField]
    private Sprite _cellYellow;
    [SerializeField]
    private Sprite _cellRed;

    /// <summary>
    /// Shield images, refill pack images for food and coins in sizes 10, 50 and 100, and mail
    /// backgrounds for a win and a loss.
    /// </summary>
    [Header("Any Sprites")]
    [SerializeField]
    private Sprite _shield512_1;

    [SerializeField]
    private Sprite _shield512_2;
    [SerializeField]
    private Sprite _shield512_3;
    [SerializeField]
    private Sprite _food_refill_10;
    [SerializeField]
    private Sprite _food_refill_50;
    [SerializeField]
    private Sprite _food_refill_100;
    [SerializeField]
    private Sprite _coins_refill_10;
    [SerializeField]
    private Sprite _coins_refill_50;
    [SerializeField]
    private Sprite _coins_refill_100;
    [SerializeField]
    private Sprite _mail_bg_win;
    [SerializeField]
    private Sprite _mail_bg_lose;

    /// <summary>
    /// On and off states of a glory star.
    /// </summary>
    [Header("Glory Stars")]
    [SerializeField]
    private Sprite _starOn;
    [SerializeField]
    private Sprite _starOff;

    /// <summary>
    /// One avatar per unit class, picked by UnitAvatarClassName from the prefix of a library id.
    /// </summary>
    [Header("Unit avatars")]
    [SerializeField]
    private Sprite _unitGnomekAvatar;
    [SerializeField]
    private Sprite _unitElfAvatar;
    [SerializeField]
    private Sprite _unitHobbitAvatar;
    [SerializeField]
    private Sprite _unitTrollAvatar;
    [SerializeField]
    private Sprite _unitOrkAvatar;
    [SerializeField]
    private Sprite _unitEagleAvatar;
    [SerializeField]
    private Sprite _unitMageAvatar;
    
    /// <summary>
    /// The getters hand out these same material references rather than copies.
    /// </summary>
    [Header("Shaders")]
    [SerializeField]
    private Material _materialGreyScale;
    [SerializeField]
    private Material _materialColorTint;
    [SerializeField]
    private Material _materialBlendLayer;
    [SerializeField]
    private Material _materialAddBlender;

    #endregion
    #region Awake

    /// <summary>
    /// Assigned by the first IconSprites whose Awake runs; later instances never replace it.
    /// </summary>
    private static IconSprites _instance;
    //инициализация переменных (выполняется 1 раз)
    void Awake()
    {
        // A second instance only logs an error and leaves the first as the singleton; it is not
        // destroyed.
        if (_instance != null)
        {
            Debug.LogError("IconSprites is singleton");
            return;
        }
        _instance = this;

    }

    #endregion

    #region manage properties


    public Sprite coinsIcon
    {
        get { return _coinsIcon; }
    }
    public Sprite foodIcon
    {
        get { return _foodIcon; }
    }
    public Sprite realIcon
    {
        get { return _realIcon; }
    }
    public Sprite timeIcon
    {
        get { return _timeIcon; }
    }

    public Sprite cellOpened
    {
        get { return _cellOpened; }
    }
    public Sprite cellNotOpened
    {
        get { return _cellNotOpened; }
    }
    public Sprite cellGreen
    {
        get { return _cellGreen; }
    }
    public Sprite cellYellow
    {
        get { return _cellYellow; }
    }
    public Sprite cellRed
    {
        get { return _cellRed; }
    }

    public Sprite shield512_1
    {
        get { return _shield512_1; }
    }
    public Sprite shield512_2
    {
        get { return _shield512_2; }
    }
    public Sprite shield512_3
    {
        get { return _shield512_3; }
    }

    public Sprite food_refill_10
    {
        get { return _food_refill_10; }
    }
    public Sprite food_refill_50
    {
        get { return _food_refill_50; }
    }
    public Sprite food_refill_100
    {
        get { return _food_refill_100; }
    }

    public Sprite coins_refill_10
    {
        get { return _coins_refill_10; }
    }
    public Sprite coins_refill_50
    {
        get { return _coins_refill_50; }
    }
    public Sprite coins_refill_100
    {
        get { return _coins_refill_100; }
    }

    public Sprite mail_bg_win
    {
        get { return _mail_bg_win; }
    }
    public Sprite mail_bg_lose
    {
        get { return _mail_bg_lose; }
    }
    /// <summary>
    /// Backed by _unitGnomekAvatar; the field name differs from the property name.
    /// </summary>
    public Sprite GnomeAvatar
    {
        get { return _unitGnomekAvatar; }
    }
    public Sprite ElfAvatar
    {
        get { return _unitElfAvatar; }
    }
    public Sprite HobbitAvatar
    {
        get { return _unitHobbitAvatar; }
    }
    public Sprite TrollAvatar
    {
        get { return _unitTrollAvatar; }
    }
    public Sprite OrkAvatar
    {
        get { return _unitOrkAvatar; }
    }
    public Sprite EagleAvatar
    {
        get { return _unitEagleAvatar; }
    }
    public Sprite MageAvatar
    {
        get { return _unitMageAvatar; }
    }

    public Material MaterialGrayscale
    {
        get { return _materialGreyScale; }
    }

    public Material MaterialColorTint
    {
        get { return _materialColorTint; }
    }

    public Material BlendLayerMaterial
    {
        get { return _materialBlendLayer; }
    }

    public Material MaterialAddBlender
    {
        get { return _materialAddBlender; }
    }

    public Sprite StarOnSprite
    {
        get { return _starOn; }
    }

    public Sprite StarOffSprite
    {
        get { return _starOff; }
    }

    /// <summary>
    /// Returns the avatar for the class prefix of a library id, or null when the prefix matches no
    /// case.
    /// </summary>
    public Sprite UnitAvatarClassName(string libItemId)
    {
        // The id must contain an underscore: with none, IndexOf returns -1 and Substring throws.
        // Only the text before the first underscore is used, so "elf_3" gives "elf".
        string keyWord = libItemId.Substring(0, libItemId.IndexOf("_"));
        Sprite ret = null;
        switch (keyWord)
        {
            case "gnome":
                ret = GnomeAvatar;
                break;
            case "hobbit":
                ret = HobbitAvatar;
                break;
            case "troll":
                ret = TrollAvatar;
                break;
            case "elf":
                ret = ElfAvatar;
                break;
            // The prefix "orc" maps to the property named OrkAvatar.
            case "orc":
                ret = OrkAvatar;
                break;
            case "eagle":
                ret = EagleAvatar;
                break;
            case "mage":
                ret = MageAvatar;
                break;
        }

        return ret;
    }

    /// <summary>
    /// Only "coins" and "food" are mapped; any other string, including "time", returns null, so
    /// callers must cope with a missing icon.
    /// </summary>
    public Sprite GetResourceIcon(string resource)
    {
        switch (resource)
        {
            case "coins":
                return this.coinsIcon;
            case "food":
                return this.foodIcon;
            default:
                return null;
        }
    }

    public static IconSprites instance
    {
        get { return _instance; }
    }

    #endregion

}
