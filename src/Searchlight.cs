using UnityEngine;

/// <summary>
/// The spot of light that darkens the field around a spell while it plays. It follows its target
/// while one is set; the look itself is a blank placeholder.
/// </summary>
public class Searchlight : MonoBehaviour
{
    private Transform _target;
    private float _radius;

    public void SetRadius(float radius)
    {
        _radius = radius;
    }

    private void Update()
    {
        if (_target != null)
        {
            Vector3 position = _target.position;
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }
    }

    public Transform target
    {
        get { return _target; }
        set { _target = value; }
    }
}
