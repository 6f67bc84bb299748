// Stand-in for the Unity engine's maths types: Rect and Bounds (real geometry as Unity defines it).
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        private float _xMin;
        private float _yMin;
        private float _width;
        private float _height;

        public Rect(float x, float y, float width, float height)
        {
            _xMin = x; _yMin = y; _width = width; _height = height;
        }

        // x/y move the rect; width/height keep x/y.
        public float x { get => _xMin; set => _xMin = value; }
        public float y { get => _yMin; set => _yMin = value; }
        public float width { get => _width; set => _width = value; }
        public float height { get => _height; set => _height = value; }

        // Setting a min edge keeps the max edge where it was, and the other way round.
        public float xMin { get => _xMin; set { float oldMax = xMax; _xMin = value; _width = oldMax - _xMin; } }
        public float yMin { get => _yMin; set { float oldMax = yMax; _yMin = value; _height = oldMax - _yMin; } }
        public float xMax { get => _xMin + _width; set => _width = value - _xMin; }
        public float yMax { get => _yMin + _height; set => _height = value - _yMin; }

        public Vector2 center => new Vector2(_xMin + _width / 2f, _yMin + _height / 2f);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }

    public struct Bounds
    {
        private Vector3 _center;
        private Vector3 _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center { get => _center; set => _center = value; }
        public Vector3 extents { get => _extents; set => _extents = value; }
        public Vector3 size { get => _extents * 2f; set => _extents = value * 0.5f; }
        public Vector3 min => _center - _extents;
        public Vector3 max => _center + _extents;

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            _extents = (max - min) * 0.5f;
            _center = min + _extents;
        }

        public override string ToString() => "Center: " + _center + ", Extents: " + _extents;
    }
}
