/*
 * Draws a clan sign from a config string of two-digit indices and computes that string's price.
 * The sprite table is static, so it is loaded once from Resources "GUI/Clans" and shared by all
 * instances, and DrawSign loads it itself if needed. The string overload parses the background,
 * emblem and color pairs. The int overload picks the sprites by "back_NN" and "icon_NN" names and
 * tints both images with the color's material. GetPrice parses the string the same way and looks
 * up the static price tables.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ClanSign : MonoBehaviour
{
    [SerializeField]
    private GameObject _icon;
    [SerializeField]
    private GameObject _back;

    [SerializeField]
    private Material[] _materials;

    private static bool initialized = false;
    /// <summary>
    /// Maps sprite name to sprite, and a repeated name keeps the last one loaded.
    /// </summary>
    private static Dictionary<string, Sprite> _images;

    public const int NumBackgrounds = 7;
    public const int NumForegrounds = 40;
    public const int NumColors = 5;

    /// <summary>
    /// Prices are looked up at index minus one, and an index past the end of its table costs 0, so
    /// emblems 21 to 40 are free.
    /// </summary>
    private static readonly int[] BACKS_PRICE = {
                                         15,0,0,10,20,0,0
                                     };

    private static readonly int[] ICONS_PRICE = {
                                          0,0,10,0,25,20,0,0,0,0,0,0,0,0,5,15,0,0,0,0
                                      };
    private static readonly int[]  COLOR_PRICE={
                                                   20,25,30,15,0
                                               };
    public void Awake()
    {
        OnStart();
    }

    public void OnStart()
    {

        if (!initialized)
        {
            // load resources
            Sprite[] sprites = Resources.LoadAll<Sprite>("GUI/Clans");
            _images = new Dictionary<string, Sprite>();
            foreach (Sprite s in sprites)
            {
                _images[s.name] = s;
            }
            initialized = true;
        }
    }

    public void DrawSign(String s)
    {
        if (!initialized)
        {
            OnStart();
        }
        int numIcons = s.Length;
        // Missing pairs default to 1, so an empty string draws background 1, emblem 1 and color 1.
        // Only the first six characters are read.
        int idxBack = numIcons < 2 ? 1 : int.Parse(s.Substring(0, 2));
        int idxFace = numIcons < 4 ? 1 : int.Parse(s.Substring(2, 2));
        int idxColor = numIcons < 6 ? 1 : int.Parse(s.Substring(4, 2));

        DrawSign(idxFace, idxBack, idxColor);
    }

    /// <summary>
    /// Both sprite names must exist in the loaded table, and idxColor must be between 1 and the
    /// length of _materials.
    /// </summary>
    public void DrawSign(int idxFace, int idxBack, int idxColor)
    {
        String frontKey = "back_" + idxBack.ToString("00");
        String faceKey = "icon_" + idxFace.ToString("00");

        Sprite background = _images[frontKey];
        Sprite icon = _images[faceKey];

        _back.GetComponent<Image>().sprite = background;
        _icon.GetComponent<Image>().sprite = icon;

        _back.GetComponent<Image>().material = _materials[idxColor - 1];
        _icon.GetComponent<Image>().material = _materials[idxColor - 1];
    }

    public static string GetRandomIconId()
    {
        // For example, a Random.value of 0.5 gives back 1+3=4, emblem 1+19.5 truncated to 20 and
        // color 1+2=3, which makes "04200303".
        var backIndex = (int)(1 + UnityEngine.Random.value * 6);
        var iconIndex = (int)(1 + UnityEngine.Random.value * 39);
        var colorIndex = (int)(1 + UnityEngine.Random.value * 4);

        return backIndex.ToString("00") + iconIndex.ToString("00") + colorIndex.ToString("00") + colorIndex.ToString("00");
    }

    /// <summary>
    /// For example, "04050101" gives background 4 for 10, emblem 5 for 25 and color 1 for 20, a
    /// total of 55.
    /// </summary>
    public static int GetPrice(string config)
    {
        int numIcons = config.Length;
        int idxBack = numIcons < 2 ? 1 : int.Parse(config.Substring(0, 2));
        int idxIcon = numIcons < 4 ? 1 : int.Parse(config.Substring(2, 2));
        int idxColor = numIcons < 6 ? 1 : int.Parse(config.Substring(4, 2));
        int backPrice = idxBack>BACKS_PRICE.Length || idxBack<=0 ? 0 : BACKS_PRICE[idxBack - 1];
        int iconPrice = idxIcon > ICONS_PRICE.Length || idxIcon <= 0 ? 0 : ICONS_PRICE[idxIcon - 1];
        int colorPrice = idxColor > COLOR_PRICE.Length || idxColor <= 0 ? 0 : COLOR_PRICE[idxColor - 1];
        return backPrice + iconPrice + colorPrice;
    }
}
