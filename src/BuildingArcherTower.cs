/*
 * Archer tower that carries an elf unit on top. The unit is popped once per instance, shown only
 * while the building is Idle, and drawn just above the tower sprite with the same selection
 * offset. While idle and waiting for a target, the elf turns to a neighbouring direction every 60
 * to 119 frames. Attacking faces it toward _targetAngle and switches it to Attack, and losing the
 * target or deactivating the tower returns it to Idle. Shots are arrows handed to the battle
 * controller together with an elf attack sound.
 */
using UnityEngine;
using Library;

public class BuildingArcherTower : BuildingTower 
{
    private BaseUnit _unit;
    private int _idleFramesCounter;

    public BuildingArcherTower() : base() {}

    public override void OnPopFromCache(LibraryItem libraryItem)
    {
        base.OnPopFromCache(libraryItem);
        // _unit is not released by OnPushToCache, so a reused tower keeps its elf and that elf's
        // facing instead of popping a new one.
        if (_unit == null) 
        {
            LibraryItem elfLibraryItem = LibraryContainer.instance.GetItemById("elf_l01");
            _unit = GameFactory.Instance.PopUnit(elfLibraryItem);
            _unit.transform.SetParent(this.gameObject.transform, false);
            _unit.offsetWorld = new Vector3(-0.02f, 0.3f, 0);
            _unit.state = UnitState.Idle;
            int k = Random.Range(0, Direction.All.Length);
            _unit.direction = Direction.All[k];

            _idleFramesCounter = 0;
        }
    }

    private void CheckUnitVisibleByState() 
    {
        if (_state != BuildingState.Idle) 
        {
            if (_unit != null && _unit.gameObject.activeSelf) 
            {
                _unit.gameObject.SetActive(false);
            }
        }
        else 
        {
            if (_unit != null && !_unit.gameObject.activeSelf) 
            {
                _unit.gameObject.SetActive(true);
            }
        }
    }

    protected override void RefreshSortingOrder(int sortOrder) 
    {
        base.RefreshSortingOrder(sortOrder);

        if (_unit != null && _visualObject != null) 
        {
            // Uses the same rule as the crane: one order above the main sprite.
            _unit.zSortingOrder = _visualObject.zSortingOrder + 1;
        }
    }

    protected override void RefreshSortingOffset() 
    {
        base.RefreshSortingOffset();

        if (_unit != null && _visualObject != null) 
        {
            _unit.zSortingOffset = _visualObject.zSortingOffset;
        }
    }

    public override void SetState(BuildingState state, int time)
    {
        base.SetState(state, time);
        // Runs after base.SetState, so the elf's visibility follows the new _state.
        CheckUnitVisibleByState();
    }

    public override void OnUpdate()
    {
        if (_unit != null && _unit.gameObject.activeSelf) 
        {
            if (_state == BuildingState.Idle && defendState == DefendState.WaitForTarget) 
            {
                // Random.Range on integers excludes its maximum, so each pause lasts 60 to 119
                // frames before the next small turn.
                if (_idleFramesCounter <= 0) 
                {
                    Direction[] npd = Direction.GetCloseDirections(_unit.direction);
                    int id = Random.Range(0, npd.Length);
                    _unit.direction = npd[id];

                    _idleFramesCounter = Random.Range(60, 120);
                }
                _idleFramesCounter--;
            }
            _unit.OnUpdate();
        }

        base.OnUpdate();
    }

    public override void AttackTarget()
    {
        base.AttackTarget();
        if (_unit != null) 
        {
            _unit.direction = Direction.GetDirectionByAngle(_targetAngle);
            _unit.state = UnitState.Attack;
        }
    }

    protected override void CreateShot(Vector3 originPoint, IFieldObject target, int damage)
    {
        if (_battleController != null) 
        {
            ArrowShot shot = Effects.EffectFactory.Instance.GetArrowShot(originPoint, this, target, damage);
            _battleController.AddShot(shot);

            AudioManager.Instance.PlayRandomElfAttack();
        }
    }

    public override IFieldObject target 
    {
        get { return base.target; } 
        set 
        {
            // Only clearing an existing target resets the elf; switching from one target to
            // another leaves its current state.
            if (_target != null && value == null && _unit != null && _unit.state != UnitState.Idle)
            {
                _unit.state = UnitState.Idle;
            }
            base.target = value;
        }
    }

    public override UnityEngine.Vector3 shotStartPosition 
    {
        get { 
            // Arrows start 0.35 units above the tower position, at z 0.
            Vector3 wp = positionWorld;
            return new Vector3(wp.x, positionWorld.y + 0.35f); 
        }
    }

    public override void Deactivate()
    {
        base.Deactivate();

        if (_unit != null && _unit.state != UnitState.Idle)
        {
            _unit.state = UnitState.Idle;
        }
    }
}
