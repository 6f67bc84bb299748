using System;
using UnityEngine;

/// <summary>
/// Base of every pooled effect and shot. Effects.EffectFactory creates it once from a prefab
/// (OnCreate), shows it each time it is handed out (OnShow) and takes it back when it finishes
/// (Finish): the object goes inactive and waits in the pool for the next request.
/// With a _timeToLive above zero the effect finishes by itself that many seconds after OnShow;
/// otherwise it lives until Finish is called.
/// </summary>
public class EffectFactoryItem : MonoBehaviour
{
    [SerializeField]
    protected float _timeToLive;

    protected Transform _transform;

    private Action<EffectFactoryItem> _callback;
    private float _timeLived;
    private bool _shown;

    public virtual void OnCreate(GameObject sourcePrefab, Action<EffectFactoryItem> callback)
    {
        this.sourcePrefab = sourcePrefab;
        _callback = callback;
        _transform = transform;
    }

    public virtual void OnShow()
    {
        _timeLived = 0f;
        _shown = true;
    }

    /// <summary>
    /// Only the first call after OnShow counts, so an effect already back in the pool is never
    /// returned twice.
    /// </summary>
    public virtual void Finish()
    {
        if (!_shown)
            return;

        _shown = false;
        CancelInvoke();
        gameObject.SetActive(false);
        if (_callback != null)
            _callback(this);
    }

    private void Update()
    {
        if (_shown && _timeToLive > 0f)
        {
            _timeLived += Time.deltaTime;
            if (_timeLived >= _timeToLive)
                Finish();
        }
    }

    /// <summary>
    /// Lifetime for an effect whose prefab is a blank placeholder; the factory sets it.
    /// </summary>
    internal float timeToLive
    {
        get { return _timeToLive; }
        set { _timeToLive = value; }
    }

    public GameObject sourcePrefab { get; private set; }
}
