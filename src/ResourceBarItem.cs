/*
 * One flippable resource counter: the front shows the amount, the back shows the limit, and a
 * slider shows their ratio.
 */
using UnityEngine;

public class ResourceBarItem : FlipObject
{
    [SerializeField] UnityEngine.UI.Text     _text;
    [SerializeField] UnityEngine.UI.Slider   _progress;
    [SerializeField] GameObject _filler;
    [SerializeField] GameObject _highlighter;
    
    public long value 
    { 
        get; 
		private set; 
	}
	
    public long limit 
    { 
        get; 
		private set; 
	}

    public void Refresh(long value, long limit)
    {
        this.value = value;
		this.limit = limit;
        if (isFront)
        {
			if (_text != null)
            	_text.text = value.ToString();
            if (_highlighter != null)
                _highlighter.SetActive(true);
        }
		// Updated on either side; e.g. 50 of 200 gives 0.25, while a limit of 0 makes the float
		// division give Infinity, or NaN when value is 0 too.
		if (_progress != null)
        	_progress.value = (float)value / (float)limit;
    }

    protected override void OnFlip()
    {
        if (isFront)
        {
            _text.text = value.ToString();
            _filler.SetActive(true);
        }
        else
        {
            // E.g. a limit of 5000 shows "max: 5000".
            _text.text = "max: " + limit;
            _filler.SetActive(false);
        }
    }
}
