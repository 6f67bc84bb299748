/*
 * Shows one stat gauge: the current value, the gain to the next level as "+N", and two sliders
 * that show the current and next values as fractions of the maximum.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeBuildingPanelProcessItem : MonoBehaviour
{

    [SerializeField]
    private Text _textTitle;
    [SerializeField]
    private Text _textCurrValue;
    [SerializeField]
    private Text _textNextValue;
    [SerializeField]
    private Slider _sliderCurrValue;
    [SerializeField]
    private Slider _sliderNextValue;

    public void OnShow(string title, long currValue, long nextValue, long maxValue)
    {
        _textTitle.text = title + ":";
        _textCurrValue.text = currValue.ToString();
        _textNextValue.text = "+" + (nextValue - currValue).ToString();

        // The value is cast to float before dividing, so the fraction is not truncated to 0 by
        // long division.
        _sliderCurrValue.value = (float)currValue / maxValue;
        _sliderNextValue.value = (float)nextValue / maxValue;
    }

}
