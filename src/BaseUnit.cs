/*
 * Runs a cached field unit. It builds a visual model, a shadow and a corpse sprite as children of
 * its transform, turns each move into a depth order and a position report, and steps its model
 * frame and active action once per update. Setting state or direction pushes both to the model and
 * repositions the sprites, while setting a position or an offset recomputes sorting and notifies
 * listeners. OnPopFromCache resets a reused unit, and OnDead swaps the model for a random corpse
 * sprite. Per-id branches supply idle, jump, walk and tilt lengths and the NPC type.
 */
using UnityEngine;
using Effects;
using System;
using UnityEngine.SceneManagement;

public class BaseUnit : FieldObject
{
    public enum NPCType
    {
        NotNPC,
        ArmyNPC,
        VillageNPC,
        WildNPC
    }

    protected BaseUnitAction _activeAction;
    protected LibraryItem _libraryItemMostParent;
    protected UnitPrefab _unitPrefab;
    private Direction _direction;
    private UnitState _state;
    /// <summary>
    /// Instance of _unitPrefab parented under this unit; it is null when no prefab exists for the
    /// most-parent id, and every visual step checks for that.
    /// </summary>
    private UnitPrefab _unitModel;
    private SpriteRendererObject _corpseRenderer;
    private SpriteRendererObject _shadowRenderer;
    private Vector3 _unitSpriteOffset;
    private Vector3 _shadowSpriteOffset;
    private Vector2 _extraOffsetIso;
    private Vector3 _extraOffset;
    /// <summary>
    /// Per-unit world jitter set by GenerateRandomOffset and cleared when the unit is popped from
    /// the cache.
    /// </summary>
    private Vector3 _randomOffset;
    private int _attackDamage;
    private ZSortingLayer _zSortingLayer;
    public int id;
    public TargetForUnit target;
    public FieldGUIPopupHealthData healthPopupData;
    /// <summary>
    /// Receives the unit id and its world position raised by 0.2 after every position or offset
    /// change.
    /// </summary>
    public Action<int, Vector3> OnMoveUnit;
    private NPCType _npcType;

    public UnitState state
    {
        get
        {
            return _state;
        }

        // Both this and the direction setter push state and direction to the model and reposition
        // the sprites.
        set
        {
            _state = value;
            RefreshVisualState();
            DesyncWalkAnimations();
        }
    }

    public Direction direction
    {
        get
        {
            return this._direction;
        }

        set
        {
            this._direction = value;
            RefreshVisualState();
            DesyncWalkAnimations();
        }
    }

    public bool frameAttack
    {
        get
        {
            // True only on the tick the model frame equals attackFrame while attacking, so a check
            // made each tick fires once per pass through that frame.
            return (state == UnitState.Attack && _unitModel != null && _unitModel.frame == _unitModel.attackFrame);
        }
    }

    public bool frameStart
    {
        get
        {
            // True on the model's first frame; false whenever no model exists.
            return _unitModel != null && _unitModel.frame == 0;
        }
    }

    public bool HasAction
    {
        get
        {
            // An action that has been stored but is no longer in the Active state does not count.
            return _activeAction != null && _activeAction.state == UnitActionState.Active;
        }
    }

    public LibraryItemComponentUnit.UnitType unitType
    {
        get
        {
            return libraryItem.unit.unitType;
        }
    }

    public virtual float speed
    {
        get
        {
            return libraryItem.unit.speed;
        }
    }

    public int attackDamage
    {
        get
        {
            return _attackDamage;
        }
    }

    public int zSortingOrder
    {
        get
        {
            return _zSortingLayer.order;
        }
        set
        {
            // orderOffset has meaning only for eagle
            var orderOffset = (_libraryItemMostParent.id == "eagle_l01") ? 50 : 0;
            // Example: a move to order -150 stores -100 for the eagle and -150 for other units.
            _zSortingLayer.order = value + orderOffset;
            RefreshZSorting();
        }
    }

    public int zSortingOffset
    {
        get
        {
            return _zSortingLayer.offset;
        }
        set
        {
            _zSortingLayer.offset = value;
            RefreshZSorting();
        }
    }

    /// <summary>
    /// Writes the layer's z into the children's local z only; the shadow takes z itself, while the
    /// model and corpse sit 0.01 lower so they never share the shadow's depth.
    /// </summary>
    private void RefreshZSorting()
    {
        // shadow
        if (_shadowRenderer != null)
        {
            var position = _shadowRenderer.localPosition;
            position.z = _zSortingLayer.z;
            _shadowRenderer.localPosition = position;
        }
        // unit 
        if (_unitModel != null)
        {
            var position = _unitModel.transform.localPosition;
            position.z = _zSortingLayer.z - 0.01f;
            _unitModel.transform.localPosition = position;
        }
        // corpse
        if (_corpseRenderer != null)
        {
            var position = _corpseRenderer.localPosition;
            position.z = _zSortingLayer.z - 0.01f;
            _corpseRenderer.localPosition = position;
        }
    }

    public Vector3 offsetWorld
    {
        get
        {
            return _extraOffset;
        }
        set
        {
            _extraOffset = value;
            // Setting either offset keeps the world and iso forms in step; the world-to-iso
            // direction passes through an IsoPoint, so the iso copy holds whole cells only.
            IsoPoint isoPoint = IsoMath.worldToIso2(_extraOffset);
            _extraOffsetIso = new Vector2(isoPoint.x, isoPoint.y);
            UpdatePosition();
            OnChangePosition();
        }
    }

    public Vector2 offsetIso
    {
        get
        {
            return _extraOffsetIso;
        }
        set
        {
            _extraOffsetIso = value;
            _extraOffset = IsoMath.isoToWorld2(_extraOffsetIso.x, _extraOffsetIso.y);
            UpdatePosition();
            OnChangePosition();
        }
    }

    public override IsoPoint positionIso
    {
        get
        {
            return base.positionIso;
        }
        set
        {
            base.positionIso = value;
            OnChangePosition();
        }
    }

    public override Vector3 positionWorld
    {
        get
        {
            return base.positionWorld;
        }
        set
        {
            base.positionWorld = value;
            OnChangePosition();
        }
    }

    /// <summary>
    /// Sorting uses the visible spot, meaning the cell plus both offsets: a world y of 1.5 gives
    /// order -150, so units lower on screen get a higher order. The 0.2 lift is applied after
    /// sorting and affects only the popup and the OnMoveUnit report.
    /// </summary>
    private void OnChangePosition()
    {
        var realWorldPosition = positionWorld + offsetWorld + _randomOffset;

        zSortingOrder = ((int)(-realWorldPosition.y * GlobalParams.PIX_PER_UNT));

        realWorldPosition.y += 0.2f;
        if (healthPopupData != null)
        {
            healthPopupData.position = realWorldPosition;
        }

        if (OnMoveUnit != null)
        {
            OnMoveUnit(id, realWorldPosition);
        }
    }

    /// <summary>
    /// Resets a reused unit to the library hp, cell zero, facing NN and idle. Offsets are zeroed
    /// before positionIso is set, so the OnChangePosition it triggers sorts without stale offsets.
    /// </summary>
    public virtual void OnPopFromCache()
    {
        // Through the isNpc setter this clears army units only; village and wild ids keep their
        // NPC type.
        isNpc = false;

        if (_unitModel != null)
        {
            _unitModel.gameObject.SetActive(true);
        }

        if (_corpseRenderer != null)
        {
            _corpseRenderer.gameObject.SetActive(false);
        }

        AddShadow();

        _extraOffsetIso = Vector2.zero;
        _extraOffset = Vector3.zero;
        _randomOffset = Vector3.zero;

        _hp = _hpMax = _libraryItem.unit.hp;
        _activeAction = null;
        positionIso = IsoPoint.zero;
        direction = Direction.NN;
        state = UnitState.Idle;
        target = null;
    }

    public virtual void OnPushToCache()
    { }

    /// <summary>
    /// Sizes the unit to one cell and resolves visuals from the most-parent item, falling back to
    /// the item itself when it has no parent.
    /// </summary>
    public override void OnCreate(LibraryItem libraryItem)
    {
        base.OnCreate(libraryItem);

        _libraryItemMostParent = _libraryItem.mostParent == null ? _libraryItem : _libraryItem.mostParent;

        _sizeX = 1;
        _sizeY = 1;

        _unitSpriteOffset = Vector3.zero;
        // Origin is given in pixels: an originX of 50 at 100 pixels per unit gives x = -0.5.
        _unitSpriteOffset.x = -_libraryItemMostParent.originX / GlobalParams.PIX_PER_UNT;
        _unitSpriteOffset.y = (_libraryItemMostParent.originY / GlobalParams.PIX_PER_UNT);

        _unitPrefab = Singleton<PrefabsList>.Instance.GetUnitPrefabById(_libraryItemMostParent.id);
        if (_unitPrefab != null)
        {
            // create _unitModel
            _unitModel = Instantiate(_unitPrefab);
        }

        if (_unitModel != null)
        {
            _unitModel.OnCreate();
            _unitModel.transform.SetParent(_transform, false);
            // Damage per hit is the attack animation length at 30 frames per second times dps: 15
            // frames with dps 20 gives 10.
            _attackDamage = (int)((float)_unitModel.totalAttackFrames / 30F * libraryItem.unit.dps);
        }

        if (_libraryItemMostParent.id == "scum_l01") 
        {
            // This id uses dps directly as the per-hit value, overriding the frame-based result.
            _attackDamage = libraryItem.unit.dps;
        }

        // Must be set before AddShadow, which reads it only when it first creates the shadow.
        _shadowSpriteOffset = new Vector3(0f, -0.16f, 0f);

        // add shadow
        AddShadow();
    }

    public override void OnUpdate()
    {
        // Dead units stop advancing both the model frame and their action.
        if (!isDead)
        {
            if (_unitModel)
            {
                _unitModel.frame++;
            }

            if (_activeAction != null)
            {
                _activeAction.Update();
            }
        }
    }

    public override void AddDamage(int damage)
    {
        base.AddDamage(damage);
        if (healthPopupData != null)
        {
            // Fraction of hp left, e.g. 30 of 120 gives 0.25; after death the reference is
            // dropped, so later changes leave the popup alone.
            healthPopupData.value = (float)this.hp / (float)hpMax;
            if (this.isDead)
            {
                healthPopupData = null;
            }
        }
    }

    /// <summary>
    /// The new action is stored before Start runs, so it is already current during its own start.
    /// </summary>
    public virtual void StartAction(BaseUnitAction action)
    {
        _activeAction = action;
        _activeAction.Start();
    }

    public virtual void CancelCurrentAction()
    {
        // Does nothing when no action is stored.
        if (_activeAction != null)
        {
            _activeAction.Kill();
            _activeAction = null;
        }
    }

    public bool CanAttackTarget()
    {
        return CanAttackTargetFrom(_positionIso.x, _positionIso.y);
    }

    public bool CanAttackTargetFrom(int fromX, int fromY)
    {
        if (target == null)
        {
            return false;
        }

        // Compares the squared distance with attackDistance squared: with an attackDistance of 2,
        // a target at (x+1, y+1) gives 2, which passes against 4.
        return MathUtil.SqrDistBetweenPointAndPoint(fromX, fromY, target.point.x, target.point.y) <= _libraryItem.unit.attackDistance * _libraryItem.unit.attackDistance;
    }

    public virtual void PlayAttackSoundFX() // hack
    {
        // Picks a sound set by most-parent id; ids not listed here play nothing.
        if (libraryItem.mostParentId == "gnome_l01" ||

              libraryItem.mostParentId == "hobbit_l01" ||

              libraryItem.mostParentId == "orc_l01" ||

              libraryItem.mostParentId == "spider_l01")
        {

            Singleton<AudioManager>.Instance.PlayRandomSwordHit();

        }

        else if (libraryItem.mostParentId == "eagle_l01")
        {

            Singleton<AudioManager>.Instance.PlayRandomEagleAttack();

        }

        else if (libraryItem.mostParentId == "elf_l01")
        {

            Singleton<AudioManager>.Instance.PlayRandomElfAttack();

        }

        else if (libraryItem.mostParentId == "mage_l01")
        {

            Singleton<AudioManager>.Instance.PlayRandomMageAttack();

        }

        else if (libraryItem.mostParentId == "troll_l01")
        {

            Singleton<AudioManager>.Instance.PlayRandomTrollAttack();

        }

    }

    public void GenerateRandomOffset()
    {
        // Each iso axis gets 0.2 to 0.8 before conversion; the offset is only stored, and the
        // sprites pick it up at their next UpdatePosition or at shadow creation.
        _randomOffset = IsoMath.isoToWorld2(0.2f + UnityEngine.Random.value * 0.6f, 
            0.2f + UnityEngine.Random.value * 0.6f);
    }

    protected override void OnDead()
    {
        // Kills the active action, swaps the model for a corpse and hides the shadow.
        Singleton<AudioManager>.Instance.PlayRandomHumanoidDeathSound();
        CancelCurrentAction();
        ShowCorpse();
        RemoveShadow();
    }

    /// <summary>
    /// Creates the shadow once and later only reactivates it, so its position is set here only at
    /// creation and otherwise by UpdatePosition.
    /// </summary>
    protected void AddShadow()
    {
        if (_shadowRenderer == null)
        {
            _shadowRenderer = Instantiate(Singleton<PrefabsList>.Instance.spriteRendererObject);
            _shadowRenderer.transform.SetParent(_transform, false);
            _shadowRenderer.Init(Singleton<PrefabsList>.Instance.spriteShadowUnit);

            var shadowPosition = _shadowSpriteOffset + _randomOffset + _extraOffset;
            shadowPosition.z = _zSortingLayer.z;

            _shadowRenderer.localPosition = shadowPosition;
        }
        else if (!_shadowRenderer.gameObject.activeSelf)
        {
            _shadowRenderer.gameObject.SetActive(true);
        }
    }

    protected void RemoveShadow()
    {
        if (_shadowRenderer != null)
        {
            _shadowRenderer.gameObject.SetActive(false);
        }
    }

    private void UpdatePosition()
    {
        // have to relocate in case extra offset changed
        Vector3 totalOffset = _randomOffset + _extraOffset;
        if (_unitModel != null)
        {
            // The model keeps the z written by RefreshZSorting and sits 0.14 below the offset
            // point.
            totalOffset = new Vector3(totalOffset.x, totalOffset.y - 0.14f, _unitModel.transform.localPosition.z);
            _unitModel.transform.localPosition = totalOffset;
        }

        if (_corpseRenderer != null)
        {
            _corpseRenderer.localPosition = _unitSpriteOffset + _randomOffset + _extraOffset;
        }

        if (_shadowRenderer != null)
        {
            Vector3 shadowPosition = _shadowSpriteOffset + _randomOffset + _extraOffset;
            shadowPosition.z = _shadowRenderer.localPosition.z;
            _shadowRenderer.localPosition = shadowPosition;
        }
    }

    private void UpdateRotation()
    {
        if (_unitModel != null)
        {
            _unitModel.direction = _direction;
        }
    }

    private void DesyncWalkAnimations()
    {
    }

    private void RefreshVisualState()
    {
        if (_direction != null && _state != null)
        {
            if (_unitModel != null)
            {
                _unitModel.state = _state;
            }
            UpdateRotation();
            UpdatePosition();
        }
    }

    private void ShowCorpse()
    {
        // Rounding value times 6 gives 0 to 6, so the corpse uses one of particle sprites 34 to
        // 40, with 34 and 40 half as likely as the rest.
        int id = Mathf.RoundToInt(UnityEngine.Random.value * 6f) + 34;
        SpriteSequence particleSpriteSeq = SpritesStorage.instance.GetSpriteSeq("particles");
        Sprite corpseSprite = particleSpriteSeq.GetSpriteByIndex((id));

        if (_corpseRenderer == null)
        {
            _corpseRenderer = Instantiate(Singleton<PrefabsList>.Instance.spriteRendererObject);
            _corpseRenderer.transform.SetParent(_transform, false);
        }
        else
        {
            _corpseRenderer.gameObject.SetActive(true);
        }
        _corpseRenderer.Init(corpseSprite);
        // Shifts the sprite left by half its width and up by half its height, then adds the same
        // offsets the other sprites use.
        _corpseRenderer.localPosition = new Vector3(corpseSprite.bounds.size.x * -0.5f, corpseSprite.bounds.size.y * 0.5f) + _randomOffset + _extraOffset;
        if (_unitModel != null)
        {
            _unitModel.gameObject.SetActive(false);
        }
    }

    public int GetIdleDuration()
    {
        if (libraryItem.id == "chicken")
        {
            // Random.Range with ints excludes its upper bound, so chickens get 101 to 130, cows 61
            // to 65 and rabbits 81 to 130; unlisted ids get 0 here and in the other duration
            // helpers.
            return 101 + UnityEngine.Random.Range(0, 30);
        }
        else if (libraryItem.id == "cow")
        {
            return 61 + UnityEngine.Random.Range(0, 5);
        }
        else if (libraryItem.id == "deer")
        {
            return 61;
        }
        else if (libraryItem.id == "peasant_woman")
        {
            return 46;
        }
        else if (libraryItem.id == "rabbit")
        {
            return 81 + UnityEngine.Random.Range(0, 50);
        }
        return 0;
    }

    public int GetJumpDuration()
    {
        if (libraryItem.id == "deer")
        {
            return 31;
        }
        else if (libraryItem.id == "rabbit")
        {
            return 21;
        }
        return 0;
    }

    public int GetWalkDuration()
    {
        if (libraryItem.id == "deer")
        {
            return 31;
        }
        else if (libraryItem.id == "peasant_woman")
        {
            return 31;
        }
        return 0;
    }

    public int GetTiltDuration()
    {
        if (libraryItem.id == "cow")
        {
            return 61;
        }
        return 0;
    }

    public bool FixedDirection()
    {
        return false;
    }

    public UnitState[] AvailableActions
    {
        get
        {
            // A new array is built on each read; unlisted ids get an empty one.
            if (libraryItem.id == "cow")
            {
                return new UnitState[] { UnitState.Tilt };
            }
            else if (libraryItem.id == "deer")
            {
                return new UnitState[] { UnitState.Jump, UnitState.Walk };
            }
            else if (libraryItem.id == "peasant_woman")
            {
                return new UnitState[] { UnitState.Walk };
            }
            else if (libraryItem.id == "rabbit")
            {
                return new UnitState[] { UnitState.Jump };
            }
            return new UnitState[] { };
        }
    }

    public bool IsWild
    {
        get
        {
            return _npcType == NPCType.WildNPC;
        }
    }

    public bool isNpc
    {
        get
        {
            return _npcType != NPCType.NotNPC;
        }
        set
        {
            // The assigned value matters only for army units; village and wild ids get their fixed
            // type whatever is assigned, and any other id becomes NotNPC.
            if (_libraryItemMostParent.unit.isArmyUnit)
            {
                _npcType = value ? NPCType.ArmyNPC : NPCType.NotNPC;
            }
            else if (_libraryItemMostParent.id == "peasant_woman" || _libraryItemMostParent.id == "cow" || _libraryItemMostParent.id == "chicken")
            {
                _npcType = NPCType.VillageNPC;
            }
            else if (_libraryItemMostParent.id == "rabbit" || _libraryItemMostParent.id == "deer")
            {
                _npcType = NPCType.WildNPC;
            }
            else
            {
                _npcType = NPCType.NotNPC;
            }
        }
    }

    public NPCType npcType
    {
        get
        {
            return _npcType;
        }
    }
}
