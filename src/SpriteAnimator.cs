/*
 * Wraps a sprite renderer that shows one sprite or a looping SpriteSequence. Play and Stop set an
 * intent flag, while the frame coroutine runs only while the renderer is visible. Unity's
 * visibility callbacks start and stop that coroutine, and it advances one frame per fixed step.
 * While visible, Update pushes tint and multiplier into shader properties each frame. Frame
 * indices wrap in the currentFrame setter, and SpriteSequence returns null for out-of-range
 * indices.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpriteRendererObject : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer _renderer;
    [SerializeField]
    private Transform _transform;
    [SerializeField]
    private Color _tint = Color.white;
    [SerializeField]
    private float _multiplyer = 1;

    private MaterialPropertyBlock _pblock;

    private int _currentFrame;
    private int _totalFrames;
    /// <summary>
    /// True once playback is requested, even while the coroutine is stopped because the object is
    /// invisible.
    /// </summary>
    private bool _playing;
    private bool _isVisible;
    private SpriteSequence _spritesSeq;
    private Animator _animator;
    private IEnumerator _coroutine;

    void OnEnable ()
    {
        // Clears the flag so that Play's guard passes again. This restarts playback when the
        // object is re-enabled while marked as playing.
        if (_playing) {
            _playing = false;
            Play ();
        }
    }

    public Animator Animator {
        get {
            if (_animator == null) {
                // Added on first access with the controller from PrefabsList. When disabled, the
                // Animator is re-enabled and sent back to "Default State" each time this property
                // is read.
                _animator = gameObject.AddComponent<Animator> ();
                _animator.runtimeAnimatorController = Singleton<PrefabsList>.Instance.FieldObjectLayerController;
            }
            if (!_animator.enabled) {
                _animator.enabled = true;
                _animator.Play ("Default State");
            }
            return _animator;
        }
    }

    void OnBecameVisible ()
    {
        _isVisible = true;
        if (_playing) {
            // Becoming invisible stops the coroutine but keeps _playing, so when the object is
            // seen again the animation resumes from its current frame.
            StartAnimationImpl ();
        }
    }

    void OnBecameInvisible ()
    {
        _isVisible = false;
        StopAnimationImpl ();
    }

    void Awake ()
    {
        _pblock = new MaterialPropertyBlock();
    }

    void Update ()
    {
        if (_isVisible && _renderer.sprite != null && _pblock != null) {
            // Reading the block first keeps other properties already set on it. The block varies
            // tint per renderer without creating material copies.
            _renderer.GetPropertyBlock (_pblock);
            _pblock.SetColor ("_TintColor", _tint);
            _pblock.SetFloat ("_Mult", _multiplyer);
            _renderer.SetPropertyBlock (_pblock);
        }
    }

    /// <summary>
    /// Инициализирует рендерер одиночным спрайтом.
    /// </summary>
    /// <param name="sprite">Спрайт.</param>
    public void Init (Sprite sprite)
    {
        if (_playing) {
            Stop ();
        }
        _spritesSeq = null;
        _totalFrames = 1;
        _currentFrame = 0;
        // A null sprite only triggers a warning. It is still assigned, which empties the renderer.
        if (sprite == null) {
            Debug.LogWarning ("SpriteRendererObject: Sprite is null");
        }
        SetSprite (sprite);
    }

    /// <summary>
    /// Инициализирует рендерер последовательностью спрайтов.
    /// </summary>
    /// <param name="spriteSequence">Последовательность спрайтов.</param>
    public void Init (SpriteSequence spriteSequence)
    {
        if (_playing) {
            Stop ();
        }
        _spritesSeq = spriteSequence;
        // A null sequence gives zero frames, and the currentFrame setter then does nothing, so the
        // renderer keeps its old sprite.
        _totalFrames = _spritesSeq == null ? 0 : _spritesSeq.length;
        if (_spritesSeq == null) {
            Debug.LogWarning ("SpriteRendererObject: SpriteSequence is null");
        }
        // Goes through the setter so frame 0's sprite shows at once.
        currentFrame = 0;
    }

    /// <summary>
    /// Начать анимацию.
    /// </summary>
    public void Play ()
    {
        // Needs a non-empty sequence. While invisible, only the flag is set, and OnBecameVisible
        // starts the coroutine later.
        if (!_playing && _spritesSeq != null && _spritesSeq.length > 0) {
            _playing = true;
            if (_isVisible) {
                StartAnimationImpl ();
            }
        }
    }

    /// <summary>
    /// Остановить анимацию.
    /// </summary>
    public void Stop ()
    {
        if (_playing) {
            _playing = false;
            StopAnimationImpl ();
        }
    }

    // Update currentframe value with every fixed update while animation is playing
    private IEnumerator OnPlayingFrameChange ()
    {
        while (_playing && _spritesSeq != null) {
            currentFrame += 1;
            yield return new WaitForFixedUpdate ();
        }
    }

    private void StartAnimationImpl ()
    {
        // The stored enumerator prevents a second concurrent coroutine and is what
        // StopAnimationImpl passes to StopCoroutine.
        if (_coroutine == null) {
            _coroutine = OnPlayingFrameChange ();
            StartCoroutine (_coroutine);
        }
    }

    private void StopAnimationImpl ()
    {
        if (_coroutine != null) {
            StopCoroutine (_coroutine);
            _coroutine = null;
        }
    }

    /// <summary>
    /// Текущий кадр анимации (зацикленное значение).
    /// </summary>
    /// <value>Текущий кадр.</value>
    public int currentFrame {
        set {
            if (_spritesSeq != null) {
                // Wraps into 0..length-1. With length 4, 5 becomes 1, and -1 becomes -1 % 4 + 4 =
                // 3.
                if (value > -1 && value < _spritesSeq.length) {
                    _currentFrame = value;
                } else if (value >= _spritesSeq.length) {
                    _currentFrame = value % _spritesSeq.length;
                } else if (value <= -1) {
                    _currentFrame = ((value) % _spritesSeq.length) + _spritesSeq.length;
                }
                SetSprite (_spritesSeq.GetSpriteByIndex (_currentFrame));
            }
        }
        get {
            return _currentFrame;
        }
    }

    /// <summary>
    /// Описывает общее количество кадров анимации.
    /// </summary>
    /// <value>Общее количество кадров анимации.</value>
    public int totalFrames {
        get {
            return _totalFrames;
        }
    }
    /// <summary>
    /// Описывает состояние воспроизведения анимации.
    /// </summary>
    /// <value>Состояние воспроизведения анимации.</value>
    public bool playing {
        get {
            return _playing;
        }
    }
    /// <summary>
    /// Тинт спрайта.
    /// </summary>
    /// <value>Цвет тинта спрайта.</value>
    public Color color {
        set {
            // Sets the renderer's own color, separate from the _TintColor that Update pushes.
            _renderer.color = value;
        }
        get {
            return _renderer.color;
        }
    }

    /// <summary>
    /// Локальная позиция рендерер объекта
    /// </summary>
    public Vector3 localPosition {
        get {
            return _transform.localPosition;
        }
        set {
            _transform.localPosition = value;
        }
    }

    /// <summary>
    /// Материал спрайта
    /// </summary>
    public Material material {
        get {
            // Reading renderer.material gives this renderer its own material instance, as Unity
            // does on first access.
            return _renderer.material;
        }
        set {
            _renderer.material = value;
        }
    }

    private void SetSprite(Sprite sprite)
    {        
        _renderer.sprite = sprite;
    }

    public Color Tint
    {
        get
        {
            return _tint;
        }
        set
        {
            _tint = value;
        }
    }

    public float Multiplyer
    {
        get
        {
            return _multiplyer;
        }
        set
        {
            _multiplyer = value;
        }
    }
}

/// <summary>
/// Последовательность спрайтов для отрисовки в SpriteRenderer
/// </summary>
public class SpriteSequence
{
    /// <summary>
    /// Спрайты последовательности
    /// </summary>
    private Sprite[] _sprites;

    /// <summary>
    /// Конструктор класса
    /// </summary>
    public SpriteSequence (Sprite[] sprites, int width, int height)
    {
        _sprites = sprites;
        // length is fixed from the array. width and height are stored as given, and VisualObject
        // uses height as a pixel offset.
        length = _sprites.Length;
        this.width = width;
        this.height = height;
    }

    /// <summary>
    /// Возвращает Ширину группы спрайтов
    /// </summary>
    /// <value>Ширина группы спрайтов.</value>
    public int width { get; private set;}

    /// <summary>
    /// Возвращает высоту группы спрайтов
    /// </summary>
    /// <value>Высоту группы спрайтов.</value>
    public int height { get; private set;}

    /// <summary>
    /// Длина числовой последовательности спрайта
    /// </summary>
    /// <value>Длмна последовательности</value>
    public int length { get; private set;}

    /// <summary>
    /// Получить спрайт по индексу
    /// </summary>
    /// <returns>Спрайт</returns>
    /// <param name="index">Индекс спрайта</param>
    public Sprite GetSpriteByIndex (int index)
    {
        // Any index outside 0..length-1 returns null instead of throwing.
        if (index > -1 && index < this.length) {
            return _sprites [index];
        }    
        return null;
    }
}
