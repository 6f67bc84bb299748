/*
 * Moves this object by two sine waves, one per axis, whose strength decays to zero while a
 * duration counts down. The Shake overloads set the strength and duration, and some also replace
 * the amplitudes and speeds. Each frame, Update subtracts the previous offset before it adds the
 * new one, so movement made by other code is kept.
 */
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
    private const float DurationMax = 10f;
    [SerializeField]
    private float duration = 0.5f;
    [SerializeField]
    private float amplitudeY = 2;
    [SerializeField]
    private float amplitudeX = 0.05f;
    [SerializeField]
    private float speedX = 40;
    [SerializeField]
    private float speedY = 50;
    [SerializeField]
    private float shake;

    private Vector3 positionDelta;
    private Transform _transform;
    private float _period;

    void Start()
    {
        _transform = transform;
        positionDelta = new Vector3 ();
    }

    void Update ()
    {
        if (duration > 0)
        {
            // Divides by the remaining duration before it is reduced, so the decay speeds up near
            // the end. With strength 1 and 0.5 s, shake reaches zero at about 0.32 s.
            shake -= Time.deltaTime / duration;
            // The decrement sits inside the Clamp call. The result is kept in 0..DurationMax, so a
            // longer duration passed to Shake is cut to 10 s after one frame.
            duration = Mathf.Clamp (duration -= Time.deltaTime, 0, DurationMax);
            // _period is never reset, so a new shake continues the sine phase where the last one
            // stopped.
            _period += Time.deltaTime;

            if (shake < 0){
                shake = 0f;
            }
            
            Vector3 originalPos = _transform.position - positionDelta;

            positionDelta.x = amplitudeX * Mathf.Sin (_period * speedX) * shake;
            positionDelta.y = amplitudeY * Mathf.Sin (_period * speedY) * shake;

            _transform.position = originalPos + positionDelta;
        }
    }

    public void Shake ()
    {
        Shake (1.0f);
    }

    /// <summary>
    /// Starts a shake of the given strength lasting 0.5 seconds.
    /// </summary>
    public void Shake (float strength)
    {
        duration = 0.5f;
        shake = strength;
    }

    public void Shake (float strength, float duration)
    {
        this.duration = duration;
        shake = strength;
    }

    public void Shake (float strength, float duration, float amplX, float amplY, float speedX, float speedY)
    {
        this.duration = duration;
        shake = strength;
        // These values replace the serialized ones and stay in use for later shakes that do not
        // pass them.
        this.speedX = speedX;
        this.speedY = speedY;
        amplitudeX = amplX;
        amplitudeY = amplY;
    }
}
