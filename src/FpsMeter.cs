using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Debug counter of frames per second, averaged over each second.
/// </summary>
public class FpsMeter : MonoBehaviour
{
    [SerializeField]
    private Text _text;

    private int _frames;
    private float _elapsed;

    private void Update()
    {
        _frames++;
        _elapsed += Time.deltaTime;
        if (_elapsed >= 1f)
        {
            _text.text = Mathf.RoundToInt(_frames / _elapsed).ToString();
            _frames = 0;
            _elapsed = 0f;
        }
    }
}
