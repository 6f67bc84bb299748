/*
 * Fires a cannonball that keeps a fixed orientation and plays its sound at launch. It moves
 * straight, as in the base class, but faster. A sprite sequence is stepped one image per tick
 * until the array runs out.
 */
using UnityEngine;

public class CannonShot : BaseShot {

    [SerializeField] protected Sprite[] _sprites;

    #region implemented abstract members of BaseShot
    public override void OnCreateShot (Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
    {
        base.OnCreateShot (originPoint, origin, target, damage);
        Singleton<AudioManager>.Instance.PlayCannonShot();
        _avoidRotation = true;
        _speed = 0.6f;
    }

    protected override void RefreshProgress ()
    {
        base.RefreshProgress ();
        
        RefreshSprite();
    }

    protected void RefreshSprite(){
        // After the sequence ends, the last image set stays shown.
        if (_frame < _sprites.Length){
            _renderer.sprite = _sprites[_frame];
        }
    }
    #endregion
}
