namespace Assets.Scripts.Utils.Easing
{
    /// <summary>
    /// Penner quadratic easing: t is the elapsed time, b the start value, c the change, d the duration.
    /// </summary>
    public static class Quadratic
    {
        public static float EaseOut(float t, float b, float c, float d)
        {
            t /= d;
            return -c * t * (t - 2f) + b;
        }
    }
}
