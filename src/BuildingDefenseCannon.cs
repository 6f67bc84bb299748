/*
 * Cannon tower whose barrel is a frame-indexed layer of its sprite: the current frame sets the
 * aim, and shots start on an ellipse around the tower chosen by that frame. While idle and
 * waiting, it sways the barrel a few frames at the start of each cycle of random length. Attacking
 * snaps the frame to _targetAngle, and after each shot the barrel layer recoils back along the
 * muzzle direction for a few frames. It targets ground units only and fires cannon shots through
 * the battle controller.
 */
using UnityEngine;
using System.Collections.Generic;
using Library;

public class BuildingDefenseCannon : BuildingTower 
{
    private const int AFTER_SHOT_FRAMES = 5;
    private const int IDLE_FRAMES_MIN = 40; // минимальная длина одного цикла колыхания на стоке
    private const int IDLE_FRAMES_MAX = 60; // максимальная длина одного цикла колыхания на стоке

    private int _afterShotFramesCounter;

    private int _idleFramesCounter;
    private int _idleFramesDir;
    private int _idleFrames;

    private SpriteRendererObject _animationRenderer;
    private Vector3 _animationRendererPosition;

    /// <summary>
    /// Shot origins per barrel frame; the dictionary is rebuilt empty on each pop and filled as
    /// frames are first used.
    /// </summary>
    private Dictionary<int, Vector3> _shotStartPositions;

    public BuildingDefenseCannon() : base() {}

    public override void OnPopFromCache(LibraryItem libraryItem)
    {
        base.OnPopFromCache(libraryItem);
        _afterShotFramesCounter = 0;

        _idleFramesCounter = 0;
        _idleFrames = Random.Range(IDLE_FRAMES_MIN, IDLE_FRAMES_MAX);
        _idleFramesDir = Random.value < 0.5f ? -1 : 1;

        _animationRenderer = null;
        _shotStartPositions = new Dictionary<int, Vector3>();
    }

    public override void SetState(BuildingState state, int time)
    {
        base.SetState(state, time);
        if (_state == BuildingState.Idle) 
        {
            if (_animationRenderer == null ) 
            {
                // Layer 1 is taken as the barrel the first time the cannon becomes Idle, and its
                // rest position is stored for the recoil. The layer is stopped so that only this
                // code sets its frame.
                _animationRenderer = _visualObject.layers[1];
                _animationRendererPosition = _animationRenderer.localPosition;
            }
            if (_animationRenderer.playing) 
            {
                _animationRenderer.Stop();
            }

            RotateCannon();
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (_state == BuildingState.Idle) 
        {
            if (defendState == DefendState.WaitForTarget) 
            {
                _idleFramesCounter++;
                if (_idleFramesCounter < _idleFrames) 
                {
                    // Sway happens only in the first 10% of a cycle: with _idleFrames at 50,
                    // counter values 1 to 4 each step the frame by _idleFramesDir. The barrel then
                    // rests until the counter reaches 50, and a new length and direction are
                    // drawn.
                    if (_idleFramesCounter < _idleFrames * 0.1f && _animationRenderer != null) 
                    {
                        _animationRenderer.currentFrame += _idleFramesDir;
                    }
                }
                else 
                {
                    _idleFramesCounter = 0;
                    _idleFrames = Random.Range(IDLE_FRAMES_MIN, IDLE_FRAMES_MAX);
                    _idleFramesDir = Random.value < 0.5f ? -1 : 1;
                }
            }

            if (_afterShotFramesCounter > 0) 
            {
                _afterShotFramesCounter--;

                if (_animationRenderer != null) 
                {
                    if (_afterShotFramesCounter > 0) 
                    {
                        // Recoil trace: AfterShot sets the counter to 5, so the following updates
                        // pull the barrel back by 0.4, 0.3, 0.2 and 0.1 of the muzzle offset, and
                        // the next one restores the rest position.
                        _animationRenderer.localPosition = _animationRendererPosition - (shotStartPosition - positionWorld) * (_afterShotFramesCounter / (float)AFTER_SHOT_FRAMES) / 2f;
                    }
                    else 
                    {
                        _animationRenderer.localPosition = _animationRendererPosition;
                    }
                }
            }
        }
    }

    public override void AttackTarget()
    {
        base.AttackTarget();
        RotateCannon();
    }

    protected override void CreateShot(Vector3 originPoint, IFieldObject target, int damage)
    {
        if (_battleController != null) 
        {
            CannonShot shot = Effects.EffectFactory.Instance.GetCannonShot(originPoint, this, target, _shotDamage);
            _battleController.AddShot(shot);
        }
    }

    protected override void AfterShot()
    {
        _afterShotFramesCounter = AFTER_SHOT_FRAMES;
    }

    public override UnityEngine.Vector3 shotStartPosition 
    {
        get { 
            Vector3 wp = positionWorld;
            if (_state == BuildingState.Idle) 
            {
                int currentFrame = _animationRenderer != null ? _animationRenderer.currentFrame : 0;
                if (_shotStartPositions.ContainsKey(currentFrame)) 
                {
                    wp = _shotStartPositions[currentFrame];
                }
                else 
                {
                    // Each frame spans 22.5 degrees. Frame 10 gives angle 0 and an offset of (0.4,
                    // 0) from the tower; the y radius is 0.28 with its sign flipped.
                    float a = (currentFrame * 22.5f - 225f) * Mathf.Deg2Rad;
                    wp = new Vector3(Mathf.Cos(a) * 0.4f, Mathf.Sin(a) * -0.28f) + positionWorld;
                    _shotStartPositions.Add(currentFrame, wp);
                }
            }
            return wp; 
        }
    }

    public override LibraryItemComponentUnit.UnitType targetUnitType
    {
        get 
        {
            return LibraryItemComponentUnit.UnitType.Ground;
        }
    }

    private int CalcFrameFromAngle(float angle) 
    {
        // Нормализуем:
        while (angle < 0) 
        {
            angle += 360f;
        }

        if (angle > 360f) 
        {
            angle %= 360f;
        }

        // Example: 90 degrees gives round(4) + 12 = 16, which RotateCannon then reduces modulo the
        // layer's frame count.
        return Mathf.RoundToInt(angle / 360f * 16) + 12;
    }

    private void RotateCannon() 
    {
        if (_animationRenderer != null) 
        {
            int frame = CalcFrameFromAngle(_targetAngle) % _animationRenderer.totalFrames;

            if (_animationRenderer.currentFrame != frame) 
            {
                _animationRenderer.currentFrame = frame;
            }
        }
    }
}
