/*
 * Looks up sprites and sprite sequences by key in dictionaries supplied at construction.
 */
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// хранилище спрайтов
/// </summary>
public class SpritesStorage
{
    private Dictionary<string, Sprite> _allSprites;
    private Dictionary<string, SpriteSequence> _spriteSeqs;

    /// <summary>
    /// Only the first instance constructed becomes the static instance; later ones still work but
    /// do not replace it.
    /// </summary>
    public SpritesStorage(Dictionary<string, Sprite> allSprites, Dictionary<string, SpriteSequence> spriteSeqs)
    {
        // инициализируем объект статически для поддержки синглетона
        if (instance == null)
            instance = this;

        _allSprites = allSprites;
        _spriteSeqs = spriteSeqs;
    }

    #region SINGLETON
    static public SpritesStorage instance { get; private set; }
    #endregion

    /// <summary>
    /// A missing key returns null, and a null key throws ArgumentNullException from the dictionary.
    /// </summary>
    public Sprite GetSprite(string key)
    {
        if (_allSprites.ContainsKey(key))
        {
            return _allSprites[key];
        }
        return null;
    }

    public SpriteSequence GetSpriteSeq(string key)
    {
        if (_spriteSeqs.ContainsKey(key))
        {
            return _spriteSeqs[key];
        }
        return null;
    }
}
