/*
 * Wraps a dictionary from key to LibraryItem, with a key array that allows lookup by position as
 * well as by key.
 */
using System.Collections.Generic;

public class UnitsActualLevelsData
{
    string[] _keys;
    Dictionary<string, LibraryItem> _dict;
    
    public UnitsActualLevelsData(Dictionary<string, LibraryItem> dict)
    {
        _dict = dict;
        // Keys are copied once, in the dictionary's enumeration order at construction. Keys added
        // to the shared dictionary later never appear by index.
        _keys = new string[_dict.Count];
        _dict.Keys.CopyTo(_keys, 0);
    }

    public string GetKeyByIndex(int idx)
    {
        if (idx > -1 && idx < _keys.Length)
        {
            return _keys[idx];
        }
        // An out-of-range index returns an empty string, which GetActualUnitLibraryItemByKey turns
        // into null.
        return string.Empty;
    }

    public LibraryItem GetActualUnitLibraryItemByKey(string key)
    {
        // Null, empty or unknown keys return null instead of throwing.
        if (!string.IsNullOrEmpty(key) && _dict.ContainsKey(key))
        {
            return ((LibraryItem)_dict[key]);
        }
        return null;
    }
    
    public int numOfKeys
    {
        get { return _keys.Length; }
    }
}
