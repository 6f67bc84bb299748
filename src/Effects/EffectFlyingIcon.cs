using UnityEngine;

namespace Effects
{
    /// <summary>
    /// A resource icon shown over a robbed building for its lifetime, then back to the pool.
    /// </summary>
    public class EffectFlyingIcon : EffectFactoryItem
    {
        [SerializeField]
        private SpriteRenderer _spriteRenderer;

        public Sprite sprite
        {
            set { _spriteRenderer.sprite = value; }
        }
    }
}
