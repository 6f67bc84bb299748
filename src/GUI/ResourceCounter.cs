using UnityEngine;
using UnityEngine.UI;
using System;

namespace GUI
{
/// <summary>
/// Provides a Value/Limit text display, as well as a slider to populate the current value with respect to the limit.
/// </summary>
public class ResourceCounter : MonoBehaviour
{
    #region GameObject components...
	[SerializeField] private Text _text;
	[SerializeField] private Slider _filler;
    #endregion

    private const string Separator = "/";

    #region Pseudo-properties...
    private long _value;

    private long _limit;

    /// <summary>
    /// The current value. It represents how much the host resource has.
    /// </summary>
    public long Value
    {
        get { return _value; }
        set
        {
            _value = value;
            RefreshText();
            RefreshFiller();
        }
    }

    /// <summary>
    /// The limit value. It represents how much the host resource can have at max.
    /// </summary>
    public long Limit
    {
        get { return _limit; }
        set
        {
            _limit = value;
            RefreshText();
            RefreshFiller();
        }
    }
    #endregion

    #region Unity's standard methods...
    void Awake()
    {
        _value = 0;
        _limit = 0;
    }
    #endregion

    public void RefreshText()
    {
        if (_text == null)
        {
            return;
        }

        // A limit of 0 or less shows the value alone, e.g. "250"; otherwise "250/1000".
        _text.text = _limit <= 0 ? _value.ToString() : _value + Separator + _limit;
    }

    public void RefreshFiller()
    {
        if (_filler == null)
            return; 

        // Fill is clamped to [0,1], e.g. 1500/1000 gives 1; with no positive limit the slider
        // keeps its last value.
        if (_limit > 0)
            _filler.value = Math.Min(1.0f, Math.Max(0.0f, _value / (float)_limit));
    }
}
}
