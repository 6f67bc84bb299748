using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loading screen shown while the game loads: one caption and one progress bar (0..1).
/// </summary>
public class PreloaderGUI : MonoBehaviour
{
    [SerializeField]
    private Text _progress1Text;

    [SerializeField]
    private Slider _progress1;

    /// <summary>
    /// Each show starts from an empty caption and an empty bar.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        _progress1Text.text = string.Empty;
        _progress1.value = 0f;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void SetProgress1Text(string text)
    {
        _progress1Text.text = text;
    }

    public void SetProgress1Value(float value)
    {
        _progress1.value = value;
    }
}
