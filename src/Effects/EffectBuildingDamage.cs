/*
 * Animates a debris chip that rises and falls in an arc while it drifts sideways and spins, then
 * finishes itself. OnShow picks a random particle sprite and random flight values and starts a
 * per-frame coroutine. The coroutine ends by calling Finish, and Finish also stops it early when
 * called from elsewhere.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Effects
{
    public class EffectBuildingDamage : EffectFactoryItem
    {
        [SerializeField]
        private SpriteRenderer _spriteRenderer;
        [SerializeField]
        private Sprite[] _particles;

        private int _frames;
        private float _duration;
        private float _distance;
        private float _horizontalMax;
        private int _rotationCur;
        private int _rotationMax;
        private Vector3 _origin;
        private Vector3 _offset;
        private SpritesStorage _spritesStorage;
        private Coroutine _coroutine;

        public override void OnShow ()
        {
            base.OnShow ();

            if (_spritesStorage == null) {
                _spritesStorage = SpritesStorage.instance;
            }

            // The integer Range excludes its upper bound, so the index is 0 to 14. If the sequence
            // is missing or the index is past its length, the sprite is null.
            int randomIndex = Random.Range (0, 15);

            SpriteSequence ss = _spritesStorage.GetSpriteSeq ("particles");
            _spriteRenderer.sprite = ss == null ? null : ss.GetSpriteByIndex (randomIndex);
            _frames = 0;
            _duration = Random.Range (30f, 50f);
            _distance = Random.Range (0.4f, 0.8f);
            _horizontalMax = Random.Range (-1f, 1f);
            _rotationCur = 0;
            _rotationMax = Random.Range (-720,720);
            _origin = _transform.position;
            // Half the sprite's bounds becomes the spin pivot. With no sprite, the chip spins
            // around its origin.
            _offset = _spriteRenderer.sprite == null ? Vector3.zero : _spriteRenderer.sprite.bounds.size;
            _offset *= 0.5f;
            _spriteRenderer.color = Color.yellow;
            _coroutine = StartCoroutine (OnUpdate ());
        }

        private IEnumerator OnUpdate ()
        {
            float ratio = 0;
            // OnShow runs before the controller places the chip, so the origin is read once placed.
            yield return null;
            _origin = _transform.position;
            Vector3 vec = _origin;
            while (++_frames <= _duration) {
                ratio = _frames / _duration;

                // Sin(π·ratio) rises to _distance at the midpoint and returns to the start height
                // at the end, while x drifts linearly by up to ±1.
                vec.y = _origin.y + _distance * Mathf.Sin (Mathf.PI * ratio);
                vec.x = _origin.x + _horizontalMax * ratio;

                _transform.position = vec;
                // Applies only the angle gained since the truncated total stored on the next line.
                // RotateAround also moves the chip, and the next step's position assignment
                // overwrites that move.
                _transform.RotateAround (_origin + _offset, Vector3.forward, _rotationMax * ratio - _rotationCur);
                _rotationCur = (int)(_rotationMax * ratio);
                yield return null;
            }
            // Cleared before Finish so that Finish does not stop the coroutine that is calling it.
            _coroutine = null;
            Finish ();
        }

        public override void Finish ()
        {
            if (_coroutine != null) {
                StopCoroutine (_coroutine);
                _coroutine = null;
            }
            base.Finish ();
        }
    }
}
