/*
 * Drives a projectile toward a target that may be moving, with game logic and drawing kept apart.
 * OnCreateShot must run first to reset every counter. Each OnGameUpdate then advances one tick,
 * re-reads the target position and recomputes progress. When progress reaches 1, it calls
 * OnTargetReached once and schedules removal. Unity's Update calls RefreshVisual every rendered
 * frame, passing the fraction of time since the last fixed step so motion looks smooth between
 * ticks. Subclasses override these steps to change the motion, the timing or the effect on
 * arrival.
 */
using UnityEngine;

public class BaseShot : EffectFactoryItem {

    [SerializeField] protected SpriteRenderer _renderer;

    private Vector3 _originPoint;

    private IFieldObject _origin;
    private IFieldObject _target;

    protected Vector3 targetPointVisual{
        get{ return _targetPointVisual;}
    }
    private Vector3 _targetPointVisual;
    
    protected Vector2 _originPositionIso;
    protected Vector2 _targetPositionIso;

    protected int _damage;
    protected float _speed;
    protected bool _avoidRotation;
    protected bool _targetReached;

    protected float _distWorld;
    protected float _distIso;
    protected float _shotProgress;
    protected int _frame;
    protected int _finalFrame;

    protected bool _isDead;
    protected int _animationTailTimeout;

    #region Public methods
    public virtual void OnCreateShot(Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage){
        _originPoint = originPoint;

        _origin = origin;
        _target = target;
        _damage = damage;

        _speed = 1;
        _avoidRotation = false;
        _targetReached = false;
        _shotProgress = 0;
        _frame = 0;
        _finalFrame = 0;
        _isDead = false;
        _animationTailTimeout = 0;

        // Only the start point is fixed here; the target position is read fresh on every tick.
        _originPositionIso = origin.centerIso;
    }

    public void OnGameUpdate(){
        RefreshProgress();

        // Clamps overshoot to 1. After this, _targetReached stays true until the next
        // OnCreateShot.
        if (_shotProgress >= 1 && !_targetReached){
            _shotProgress = 1;
            _targetReached = true;
        }

        // The _isDead check makes OnTargetReached and Kill run only once, even though this branch
        // is true on every later tick.
        if (_targetReached && !_isDead){
            OnTargetReached();
            Kill();
        }
    }
    #endregion

    #region Protected methods
    protected virtual void RefreshProgress(){
        _frame++;

        // The target is re-read each tick so the shot follows it; a BaseUnit also adds its
        // offsetIso.
        _targetPositionIso = _target.centerIso;

        if (_target is BaseUnit){
            _targetPositionIso += (_target as BaseUnit).offsetIso;
        }

        float xDist = _targetPositionIso.x - _originPositionIso.x;
        float yDist = _targetPositionIso.y - _originPositionIso.y;
        
        _distIso = Mathf.Sqrt(xDist*xDist+yDist*yDist);
        
        // _speed is measured in iso units per tick. With distance 10 and speed 1, progress reaches
        // 1 on tick 10. A target that moves away delays the hit.
        _shotProgress = _frame*_speed/_distIso;
    }

    private void Update(){
        if (!_targetReached){
            // Time since the last fixed step, as a fraction of one step, capped at 1. Halfway
            // between steps this gives 0.5.
            float additionalProgress = (Time.time - Time.fixedTime)/Time.fixedDeltaTime;
            if (additionalProgress > 1){
                additionalProgress = 1;
            }
            
            RefreshVisual(additionalProgress);
        }
    }
    
    protected virtual void RefreshVisual(float frameProgress){
        
        float visualProgress = 0;
        
        // The guard keeps a shot whose origin equals its target from dividing by zero; it is drawn
        // at the origin.
        if (_distIso > 0){
            visualProgress = (_frame+frameProgress)*_speed/_distIso;
        }
        
        _targetPointVisual = IsoMath.isoToWorld2(_targetPositionIso.x, _targetPositionIso.y);

        if (!_targetReached){

            float xDist = _targetPointVisual.x-_originPoint.x;
            float yDist = _targetPointVisual.y-_originPoint.y;
            
            _distWorld = Mathf.Sqrt(xDist*xDist+yDist*yDist);
        
            float angle = Mathf.Atan2(yDist, xDist);
            
            if (!_avoidRotation){
                Vector3 newRotation = _transform.eulerAngles;
                newRotation.z = angle * Mathf.Rad2Deg;
                _transform.rotation = Quaternion.Euler(newRotation); 
            }
            
            Vector3 newPos = _transform.position;
            newPos.x = _originPoint.x+xDist*visualProgress;
            newPos.y = _originPoint.y+yDist*visualProgress;
            
            _transform.position = newPos;

        }else{
            // Once the shot has arrived, it stays on the target's world point instead of following
            // the formula.
            _transform.position = _targetPointVisual;
        }
    }
    
    protected virtual void OnTargetReached(){}

    public void Kill(){
        if (!_isDead){
            _isDead = true;
            // Invoke's delay is in seconds, so "Finish" runs _animationTailTimeout seconds later,
            // or on the next frame when it is 0.
            Invoke("Finish", _animationTailTimeout);
        }
    }

    public int damage{
        get{return _damage;}
    }

    public bool targetReached{
        get{return _targetReached;}
    }

    public bool isDead{
        get{return _isDead;}
    }
    #endregion

    public IFieldObject origin{
        get{return _origin;}
    }

    public IFieldObject target{
        get{return _target;}
    }

    public Vector3 originPoint{
        get{return _originPoint;}
    }
}
