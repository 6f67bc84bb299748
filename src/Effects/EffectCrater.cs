/*
 * Shows an explosion crater that keeps its original color for most of its lifetime and fades out
 * over its last three seconds. OnCreate records the sprite's starting color, and OnShow restores
 * it and starts the fade coroutine. Finish stops a fade that is still running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Effects
{
    /// <summary> Effect of explosion crater</summary>
    public class EffectCrater : EffectFactoryItem
    {
        [SerializeField]
        private SpriteRenderer _spriteRenderer;
        private UnityEngine.Coroutine _coroutine;
        private UnityEngine.Color _originColor;

        private const float TIME_FOR_ALPHA = 3f;

        public override void OnCreate (GameObject sourcePrefab, System.Action<EffectFactoryItem> callback)
        {
            base.OnCreate (sourcePrefab, callback);
            _originColor = _spriteRenderer.color;
            _coroutine = null;
        }

        public override void OnShow ()
        {
            base.OnShow ();
            // A lifetime shorter than the fade is raised to three seconds so the whole fade fits.
            if (_timeToLive < TIME_FOR_ALPHA) {
                _timeToLive = TIME_FOR_ALPHA;
            }
            _spriteRenderer.color = _originColor;
            if (sourcePrefab != null) {
                _coroutine = StartCoroutine (OnUpdate());
            }
        }

        private IEnumerator OnUpdate ()
        {
            // Задержка перед началом исчезновения кратера.
            if (_timeToLive > TIME_FOR_ALPHA) {
                // With a ten-second lifetime, the crater waits seven seconds before it fades.
                yield return new WaitForSeconds (_timeToLive - TIME_FOR_ALPHA);
            }

            float time = Time.time;
            Color color = _spriteRenderer.color;
            float alpha = 0f;
            while (Time.time - time < TIME_FOR_ALPHA) {
                // Alpha runs linearly from 1 to 0 whatever the original alpha was, and the RGB
                // read when the fade began is kept.
                alpha = Mathf.Lerp (1, 0, (Time.time - time) / TIME_FOR_ALPHA);
                _spriteRenderer.color = new Color (color.r, color.g, color.b, alpha);
                yield return null;
            }

            _coroutine = null;
        }

        public override void Finish ()
        {
            base.Finish ();
            if (_coroutine != null) {
                StopCoroutine (_coroutine);
                _coroutine = null;
            }
        }
    }
}
