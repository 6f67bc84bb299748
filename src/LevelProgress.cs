/*
 * Shows a flippable XP bar. The front has a slider and the current XP, and the back shows the XP
 * needed for the next level. Refresh always stores the latest values, so flipping back to the
 * front can redraw with them.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelProgress : FlipObject
{
    [SerializeField]
    private Slider _levelProgressSlider;

    [SerializeField]
    private GameObject _levelProgressFiller;

    [SerializeField]
    private Text _xp;

    [SerializeField]
    private GameObject _xpHighlighter;

    private long _curr;
    private long _min;
    private long _max;

    public void Refresh(long currXp, long minXp, long maxXp)
    {
        if (isFront)
        {
            _levelProgressSlider.minValue = minXp;
            _levelProgressSlider.maxValue = maxXp;
            _levelProgressSlider.value = currXp;

            _xp.text = currXp.ToString();

            // The highlighter is switched on when any value differs from the last stored call. It
            // is only ever switched on here.
            if (_curr != currXp || _min != minXp || _max != maxXp)
            {
                _xpHighlighter.SetActive(true);
            }
        }

        // Values are stored even while the back is shown, so OnFlip redraws with the newest ones.
        _curr = currXp;
        _min = minXp;
        _max = maxXp;
    }

    protected override void OnFlip()
    {
        if (isFront)
        {
            _levelProgressFiller.SetActive(true);
            // These are the stored values, so they match and the redraw does not trigger the
            // highlighter.
            Refresh(_curr, _min, _max);
        }
        else
        {
            _xp.text = "next level: " + _max.ToString();
            _levelProgressFiller.SetActive(false);
        }
    }
}
