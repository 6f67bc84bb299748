/*
 * Holds an immutable snapshot of one touch: screen and world positions, movement since the last
 * sample, elapsed time, finger id, tap count and an update counter. Values are set only through
 * the constructor and are read back through getters.
 */
using UnityEngine;

public struct CustomTouch
{

    private Vector3 _position;
    private Vector3 _deltaPosition;
    private Vector3 _positionWorld;

    private float _deltaTime;

    private int _fingerId;
    private int _tapCount;
    private int _updateCount;

    /// <summary>
    /// Parameter order differs from field order: the world position comes second and the finger id
    /// third, before the deltas.
    /// </summary>
    public CustomTouch(Vector3 pos, Vector3 posWorld, int fingerId, Vector3 deltaPos, float deltaTime, int tapCount, int updCount)
    {
        _position = pos;
        _deltaPosition = deltaPos;
        _positionWorld = posWorld;
        _deltaTime = deltaTime;
        _fingerId = fingerId;
        _tapCount = tapCount;
        _updateCount = updCount;
    }

    public Vector3 position
    {
        get { return _position; }
    }

    public Vector3 positionWorld
    {
        get { return _positionWorld; }
    }

    public Vector3 deltaPosition
    {
        get { return _deltaPosition; }
    }

    public float deltaTime
    {
        get { return _deltaTime; }
    }

    public int fingerId
    {
        get { return _fingerId; }
    }

    public int tapCount
    {
        get { return _tapCount; }
    }

    public int updateCount
    {
        get { return _updateCount; }
    }

    /// <summary>
    /// Sentinel for "no touch": finger id -1 and every other value zero.
    /// </summary>
    public static CustomTouch EMPTY = new CustomTouch(Vector3.zero, Vector3.zero, -1, Vector3.zero, 0,0,0);
}
