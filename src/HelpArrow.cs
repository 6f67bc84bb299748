using UnityEngine;

/// <summary>
/// Tutorial arrow placed in the game world. SetTime(t) with t > 0 hides it after t seconds; 0 keeps
/// it until it is hidden by hand.
/// </summary>
public class HelpArrow : MonoBehaviour
{
    private float _timeLeft;

    public void SetTime(float time)
    {
        _timeLeft = time;
    }

    private void Update()
    {
        if (_timeLeft > 0f)
        {
            _timeLeft -= Time.deltaTime;
            if (_timeLeft <= 0f)
            {
                _timeLeft = 0f;
                gameObject.SetActive(false);
            }
        }
    }
}
