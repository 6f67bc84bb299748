using System;
using UnityEngine;

/// <summary>
/// Opening cut-scene for a new player, centred on the game camera with its music. It plays for a
/// fixed time counted over frames and then raises OnFinished once; listeners are dropped after
/// that, so a later Init starts clean.
/// </summary>
public class IntroController : Singleton<IntroController>
{
    private const float Duration = 6f;

    private float _timeLeft;
    private bool _playing;

    public event Action OnFinished;

    public void Init(Camera camera)
    {
        Vector3 cameraPosition = camera.transform.position;
        transform.position = new Vector3(cameraPosition.x, cameraPosition.y, 0f);
        gameObject.SetActive(true);
        _timeLeft = Duration;
        _playing = true;
        Singleton<AudioManager>.Instance.PlayIntroMusic();
    }

    private void Update()
    {
        if (!_playing)
        {
            return;
        }
        _timeLeft -= Time.deltaTime;
        if (_timeLeft > 0f)
        {
            return;
        }

        _playing = false;
        gameObject.SetActive(false);
        Action finished = OnFinished;
        OnFinished = null;
        if (finished != null)
        {
            finished();
        }
    }
}
