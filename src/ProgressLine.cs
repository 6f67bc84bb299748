/*
 * Shows a titled stat with its current value and the gain to a next value, and fills two sliders
 * as fractions of a maximum.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressLine : MonoBehaviour {

	#region SerializeField

	[SerializeField] Text _textTitle;
	[SerializeField] Text _textCurrValue;
	[SerializeField] Text _textNextValue;
	[SerializeField] Slider _sliderCurrValue;
	[SerializeField] Slider _sliderNextValue;

	#endregion
	public void OnShow (string title, int currValue, int nextValue, int maxValue)
	{
		_textTitle.text = title + ":";
		_textCurrValue.text = currValue.ToString ();
		_textNextValue.text = "+" + (nextValue - currValue).ToString ();
		// The float casts avoid integer division; with current 3, next 5 and max 10, the text
		// reads "+2" and the sliders take 0.3 and 0.5.
		_sliderCurrValue.value = (float) currValue / (float) maxValue;
		_sliderNextValue.value = (float) nextValue / (float) maxValue;
		
	}
}
