namespace Assets.Scripts.Utils.Easing
{
    /// <summary>
    /// Penner quintic easing: t is the elapsed time, b the start value, c the change, d the duration.
    /// </summary>
    public static class Quintic
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            t /= d;
            return c * t * t * t * t * t + b;
        }
    }
}
