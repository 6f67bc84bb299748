/*
 * Implements a pooled field building: its isometric footprint, layered sprites, selection grid,
 * damage tint and the swap between finished, construction-site and ruins visuals. An instance is
 * set up once by OnCreate, filled from a library item by OnPopFromCache, and stripped by
 * OnPushToCache, which hands its pooled children back to GameFactory. SetState records the state
 * and time and then calls RefreshVisualState, which releases and pops visual objects by id and
 * reapplies sorting. Position setters recompute the iso rect and a depth-based sorting order. Tint
 * changes only set a dirty flag in ColorChanger, and Update repaints when that flag is set.
 */
using Effects;
using Library;
using System.Collections;
using UnityEngine;

public class BaseBuilding : FieldObject
{
    /// <summary>
    /// The footprint grown by gridOffsetIn on every side; its size is set on each pop and its
    /// origin on every position change.
    /// </summary>
    [Tooltip("World rect (in isometric coordinates)")]
    private Rect _isoRect;

    /// <summary>
    /// Base depth shared by the main sprite and the crane; it comes from the world position in
    /// RefreshSortingOrder and is pinned to 1 while ruins are shown.
    /// </summary>
    protected int _visualObjectSortingOrder = 0;

    protected VisualObject _visualObject;
    private VisualObject _visualObjectCrane;
    private VisualObject _visualFloorObject;
    /// <summary>
    /// Popped per library item and null outside the pop/push cycle; the selectState setter
    /// dereferences it without a check, so it must only be set while the building is popped.
    /// </summary>
    protected GridGraphic _gridGraphic;

    private ColorChanger _colorChanger;
    protected BuildingSelectState _selectState = BuildingSelectState.Normal;
    protected BuildingState _state = BuildingState.Idle;

    /// <summary>
    /// Holds the time passed to the last SetState call; reset to 0 on create and on each pop.
    /// </summary>
    protected int _operationTime = 0;

    protected int _oid = 0;

    /// <summary>
    /// Remaining blink toggles; a nonzero value means a blink is running, and further hits do not
    /// start another.
    /// </summary>
    private int _blinksLeft = 0;

    private Color _colorDamage;
    /// <summary>
    /// Non-null while a hit particle's 0.2 s hold runs, so AddDamage shows at most one particle per
    /// 0.2 s.
    /// </summary>
    private Coroutine _crtDamageEffect;

    /// <summary>
    /// Optional health bar data, kept in sync with healthRatio on damage and with positionWorld on
    /// moves, and dropped on death.
    /// </summary>
    public FieldGUIPopupHealthData healthPopupData = null;

    public BaseBuilding() : base() {}

    /// <summary>
    /// Applies pending tint changes here, at most once per frame, rather than in each ColorChanger
    /// setter.
    /// </summary>
    void Update()
    {
        if (_colorChanger != null && _colorChanger.needRefill) { 
            _colorChanger.Refill();
        }
    }

    public void OnCreate() 
    {
        OnCreate(null);
    }

    /// <summary>
    /// Runs once when the object is created; the library item must be null because the real item
    /// arrives later through OnPopFromCache. The damage tint set here is the dark gray that
    /// AddDamage blends toward.
    /// </summary>
    public override void OnCreate(LibraryItem libraryItem) 
    {
        if (libraryItem != null) 
        {
            throw new UnityException("library item must be null");
        }

        base.OnCreate(libraryItem);

        gameObject.layer = LayerMask.NameToLayer("FieldObjects");

        _oid = oid;
        _isoRect = new Rect();
        _selectState = BuildingSelectState.Normal;
        _operationTime = 0;

        _colorChanger = new ColorChanger();
        _colorDamage = new Color(0.2f, 0.2f, 0.2f);
        _gridGraphic = null;

        _visualFloorObject = null;
    }

    /// <summary>
    /// Prepares a pooled instance for a new library item: full health, footprint, bounds, a hidden
    /// grid graphic and an optional floor sprite. An item without a building component throws.
    /// </summary>
    public virtual void OnPopFromCache(LibraryItem libraryItem) 
    {
        if (libraryItem.building == null) 
        {
            throw new UnityException("Wrong library item");
        }

        _libraryItem = libraryItem;
        _oid = 0;

        // Health starts full, so healthRatio is 1 after each pop.
        _hp = _hpMax = _libraryItem.building.hp;
        _sizeX = libraryItem.building.sizeX;
        _sizeY = libraryItem.building.sizeY;

        // Must run before the floor object is placed, because its local position reads
        // _boundsWorld.
        RefreshBounds();

        int gridOffsetIn = _libraryItem.gridOffsetIn;

        // Example: sizeX 3 with gridOffsetIn 1 gives a width of 3 + 1 * 2 = 5 iso cells.
        _isoRect.width = _sizeX + gridOffsetIn * 2;
        _isoRect.height = _sizeY + gridOffsetIn * 2;

        _selectState = BuildingSelectState.Normal;
        _operationTime = 0;

        _colorChanger.Reset();

        _gridGraphic = GameFactory.Instance.PopGridGraphic(_libraryItem);
        _gridGraphic.transform.SetParent(transform, false);
        // Shifting by -gridOffsetIn on both iso axes lines the grid up with the enlarged _isoRect;
        // the grid stays hidden until selectState shows it.
        _gridGraphic.transform.localPosition = IsoMath.isoToWorld2(new IsoPoint(-gridOffsetIn, -gridOffsetIn, 0));
        _gridGraphic.gameObject.SetActive(false);

        // Floor sprites are looked up by footprint, for example ground_3x3; when no item has that
        // id the building gets no floor object.
        string dirtId = "ground_" + _libraryItem.building.sizeX + "x" + _libraryItem.building.sizeY;
        LibraryItem dirtLibraryItem = LibraryContainer.instance.GetItemById(dirtId);
        if (dirtLibraryItem != null) 
        {
            _visualFloorObject = GameFactory.Instance.PopVisualObject(dirtLibraryItem);
            Vector3 isoOne = IsoMath.isoToWorld2(new IsoPoint(1, 1, 0));
            Vector3 isoTwo = IsoMath.isoToWorld2(new IsoPoint(2, 0, 0));
            _visualFloorObject.transform.SetParent(transform, false);
            _visualFloorObject.transform.localPosition = new Vector3(-_boundsWorld.size.x * 0.5f - isoTwo.x, -(_boundsWorld.size.y - isoOne.y), 9f);
        }
    }

    /// <summary>
    /// Returns each pooled child to GameFactory and nulls its field, so the next pop or state
    /// change starts from empty.
    /// </summary>
    public virtual void OnPushToCache() 
    {
        if (_gridGraphic != null) 
        {
            GameFactory.Instance.PushGridGraphic(_gridGraphic);
            _gridGraphic = null;
        }

        if (_visualFloorObject != null) 
        {
            GameFactory.Instance.PushVisualObject(_visualFloorObject);
            _visualFloorObject = null;
        }

        if (_visualObjectCrane != null) 
        {
            GameFactory.Instance.PushVisualObject(_visualObjectCrane);
            _visualObjectCrane = null;
        }

        if (_visualObject != null) 
        {
            GameFactory.Instance.PushVisualObject(_visualObject);
            _visualObject = null;
        }
    }

    /// <summary>
    /// A living building blinks red, darkens toward _colorDamage as its health falls, and shows a
    /// hit particle unless one was shown in the last 0.2 s. Example: at 30 of 100 hp the main tint
    /// is Lerp(white, _colorDamage, 0.7).
    /// </summary>
    public override void AddDamage(int damage)
    {
        base.AddDamage(damage);

        if (!isDead) 
        {
            Blink();

            _colorChanger.colorMain = Color.Lerp(Color.white, _colorDamage, 1f - healthRatio);

            if (_crtDamageEffect == null) 
            {
                _crtDamageEffect = StartCoroutine(CrtDamageEffect());
            }
        }

        if (healthPopupData != null) 
        {
            healthPopupData.value = healthRatio;
        }
    }

    /// <summary>
    /// Shows the particle at once and keeps _crtDamageEffect set for 0.2 s; AddDamage uses that as
    /// a cooldown.
    /// </summary>
    IEnumerator CrtDamageEffect() 
    {
        EffectController.instance.ShowParticleHitBuilding(centerWorld);

        yield return new WaitForSeconds(0.2f);

        _crtDamageEffect = null;
    }

    /// <summary>
    /// Clears any damage tint, swaps in ruins through SetState and drops the health popup, so later
    /// hits and moves no longer update it.
    /// </summary>
    protected override void OnDead()
    {
        base.OnDead();

        _colorChanger.colorMain = Color.white;

        SetState(BuildingState.Destroyed, 0);

        healthPopupData = null;
    }

    /// <summary>
    /// Both position setters call OnRefreshPosition, so the iso rect, the depth and the popup
    /// follow every move.
    /// </summary>
    public override IsoPoint positionIso
    {
        get { return base.positionIso; }
        set
        {
            base.positionIso = value;

            OnRefreshPosition();
        }
    }

    public override Vector3 positionWorld
    {
        get { return base.positionWorld; }
        set
        {
            base.positionWorld = value;

            OnRefreshPosition();
        }
    }

    /// <summary>
    /// Moves the iso rect origin to the position minus gridOffsetIn; for example, iso (10, 4) with
    /// offset 1 gives (9, 3). Depth is the negated world y of the bounds' lower edge scaled by
    /// GlobalParams.PIX_PER_UNT, so a building lower on screen gets a larger order.
    /// </summary>
    void OnRefreshPosition() 
    {
        int gridOffsetIn = libraryItem.gridOffsetIn;

        _isoRect.x = positionIso.x - gridOffsetIn;
        _isoRect.y = positionIso.y - gridOffsetIn;

        float boundsY = positionWorld.y - _boundsWorld.size.y * 0.5f;

        int sortOrder = (int)(-boundsY * GlobalParams.PIX_PER_UNT);
        RefreshSortingOrder(sortOrder);

        if (healthPopupData != null) 
        {
            healthPopupData.position = positionWorld;
        }
    }

    /// <summary>
    /// The floor always draws at order 0 and the crane one step above the main sprite; subclasses
    /// extend this to their own sprites.
    /// </summary>
    protected virtual void RefreshSortingOrder(int sortOrder) 
    {
        _visualObjectSortingOrder = sortOrder;

        if (_visualFloorObject != null) 
        {
            _visualFloorObject.zSortingOrder = 0;
        }

        if (_visualObject != null) 
        {
            _visualObject.zSortingOrder = _visualObjectSortingOrder;
        }

        if (_visualObjectCrane != null) 
        {
            _visualObjectCrane.zSortingOrder = _visualObjectSortingOrder + 1;
        }
    }

    /// <summary>
    /// Selected and wrongly placed buildings get an offset of 200 on the main sprite, lifting it
    /// above its neighbours; every other state resets the offset to 0.
    /// </summary>
    protected virtual void RefreshSortingOffset() 
    {
        if (_selectState == BuildingSelectState.Selected || _selectState == BuildingSelectState.WrongPosition) 
        {
            if (_visualObject != null) 
            {
                _visualObject.zSortingOffset = 200;
            }
        }
        else 
        {
            if (_visualObject != null) 
            {
                _visualObject.zSortingOffset = 0;
            }
        }
    }

    /// <summary>
    /// Starts a two-toggle blink that uses red as the extra color; hits that arrive while a blink
    /// is running are ignored.
    /// </summary>
    void Blink() 
    {
        if (_blinksLeft == 0) 
        {
            _blinksLeft = 2;
            _colorChanger.colorExtra = Color.red;

            StartCoroutine(OnBlinkInterval());
        }
    }

    /// <summary>
    /// Trace with _blinksLeft at 2: it drops to 1 and extra turns on (red), then after 0.1 s it
    /// drops to 0 and extra turns off. Each blink is therefore one red flash of 0.1 s, and each
    /// toggle only sets a flag that Update applies later.
    /// </summary>
    IEnumerator OnBlinkInterval() 
    {
        WaitForSeconds w = new WaitForSeconds(0.1f);
        while (_blinksLeft > 0) 
        {
            _blinksLeft--;
            _colorChanger.extra = _blinksLeft % 2 > 0;

            yield return w;
        }
    }

    /// <summary>
    /// Shows the grid in selected or wrong-position mode, or hides it for any other value. It also
    /// clears the extra color before updating the animator flags and the sorting offset.
    /// </summary>
    public BuildingSelectState selectState
    {
        get { return _selectState; }
        set 
        {
            switch (value) 
            {
                case BuildingSelectState.Selected:
                    _gridGraphic.gameObject.SetActive(true);
                    _gridGraphic.SetSelected();
                    break;

                case BuildingSelectState.WrongPosition:
                    _gridGraphic.gameObject.SetActive(true);
                    _gridGraphic.SetWrongPosition();
                    break;

                default:
                    _gridGraphic.gameObject.SetActive(false);
                    break;
            }

            _colorChanger.extra = false;
            _selectState = value;

            // UpdateAnimations and RefreshSortingOffset read _selectState, so the new value has to
            // be stored before they run.
            UpdateAnimations();

            RefreshSortingOffset();
        }
    }

    void UpdateAnimations()
    {
        SetAnimatorParameterBoolean("Selected", _selectState == BuildingSelectState.Selected);
        SetAnimatorParameterBoolean("Wrong Position", _selectState == BuildingSelectState.WrongPosition);
    }

    public void PlayConstructionCompleteAnimation()
    {
        SetAnimatorTrigger("Construction Complete");
    }

    /// <summary>
    /// Sets the flag on every layer's Animator; it does nothing while there is no main sprite, such
    /// as right after OnPopFromCache.
    /// </summary>
    protected virtual void SetAnimatorParameterBoolean(string parameter, bool value) 
    {
        if (_visualObject != null) 
        {
            foreach(SpriteRendererObject obj in _visualObject.layers)
            {
                obj.Animator.SetBool(parameter, value);
            }
        }
    }

    void SetAnimatorTrigger(string trigger)
    {
        if (_visualObject != null) 
        {
            foreach(SpriteRendererObject obj in _visualObject.layers)
            {
                obj.Animator.SetTrigger(trigger);
            }
        }
    }

    public BuildingState GetState() 
    {
        return _state;
    }

    /// <summary>
    /// Stores the new state before RefreshVisualState runs, because that method compares the old
    /// state with _state to decide what to rebuild.
    /// </summary>
    public virtual void SetState(BuildingState state, int time) 
    {
        BuildingState oldState = _state;
        _state = state;
        _operationTime = time;

        RefreshVisualState(oldState);
    }

    /// <summary>
    /// Tears down and rebuilds the visuals for a state change. The first block releases the old
    /// sprite and crane whenever the building switches between its finished look, its ruins and
    /// its in-progress look.
    /// </summary>
    protected virtual void RefreshVisualState(BuildingState oldState) 
    {
        // Выключить готовое здание, создание или улучшение:
        if (((oldState == BuildingState.Idle || oldState == BuildingState.Destroyed) && 
            (_state == BuildingState.Building || _state == BuildingState.Upgrading || _state == BuildingState.Destroyed)) ||
            (oldState == BuildingState.Destroyed && _state == BuildingState.Idle) ||
            ((oldState == BuildingState.Building || oldState == BuildingState.BuildingSpeedup || oldState == BuildingState.Upgrading || oldState == BuildingState.UpgradingSpeedup) && 
            (_state == BuildingState.Idle || _state == BuildingState.Destroyed)))
        {
            // Released sprites are also detached from the ColorChanger, so repaints skip objects
            // that went back to the pool.
            if (_visualObject != null) 
            {
                GameFactory.Instance.PushVisualObject(_visualObject);
                _visualObject = null;

                _colorChanger.visualObjectA = null;
            }

            if (_visualObjectCrane != null) 
            {
                GameFactory.Instance.PushVisualObject(_visualObjectCrane);
                _visualObjectCrane = null;

                _colorChanger.visualObjectB = null;
            }

            if (oldState == BuildingState.Destroyed) 
            {
                // Ruins drew at a fixed order; the position-based one comes back.
                OnRefreshPosition();
            }
        }

        // Включить готовое здание:
        if (_state == BuildingState.Idle) 
        {
            // Ruins do not pass through this block; the Destroyed branch below creates them.
            if (_visualObject == null) 
            {
                // The finished sprite comes from the building's own library item. It is offset
                // left by half the bounds width and down by the full bounds height, the same
                // anchor used for construction sites and ruins.
                _visualObject = GameFactory.Instance.PopVisualObject(_libraryItem);
                if (_visualObject != null) 
                {
                    _visualObject.gameObject.transform.SetParent(this.gameObject.transform);
                    _visualObject.gameObject.transform.localPosition = new Vector3(-_boundsWorld.size.x * 0.5f, -_boundsWorld.size.y, 0);
                    _visualObject.zSortingOffset = 0;

                    _colorChanger.visualObjectA = _visualObject;
                }
                else 
                {
                    // Returning here skips the final RefreshSortingOrder call.
                    Debug.LogError("VisualObject is null");
                    return;
                }
            }

            if (_visualObject != null) 
            {
                // Only Building and Tower items run their multi-frame layers; for other item types
                // any layer still playing is stopped.
                if (_libraryItem.type == LibraryItem.Type.Building || _libraryItem.type == LibraryItem.Type.Tower) 
                {
                    foreach(SpriteRendererObject obj in _visualObject.layers)
                    {
                        if (obj.totalFrames > 1) 
                        {
                            obj.Play();
                        }
                    }
                }
                else 
                {
                    foreach(SpriteRendererObject obj in _visualObject.layers)
                    {
                        if (obj.playing) 
                        {
                            obj.Stop();
                        }
                    }
                }
            }
        }
        // Включить строительство или улучшение:
        else if (_state == BuildingState.Building || _state == BuildingState.Upgrading) 
        {
            // Включим контстукцию:
            string consId = "construction_site_" + _libraryItem.building.sizeX + "x" + _libraryItem.building.sizeY;
            // Ids are built from the footprint, so a 4 by 4 building looks up
            // construction_site_4x4; when that item is missing, _visualObject keeps whatever it
            // held.
            LibraryItem visualLibraryItem = LibraryContainer.instance.GetItemById(consId);
            if (visualLibraryItem != null) 
            {
                _visualObject = GameFactory.Instance.PopVisualObject(visualLibraryItem);
            }

            if (_visualObject != null) 
            {
                _visualObject.gameObject.transform.SetParent(this.gameObject.transform);
                _visualObject.gameObject.transform.localPosition = new Vector3(-_boundsWorld.size.x * 0.5f, -_boundsWorld.size.y, 0);
                _visualObject.zSortingOffset = 0;

                _colorChanger.visualObjectA = _visualObject;
            }

            // Включим кран:
            string craneId = "crane_" + _libraryItem.building.sizeX + "x" + _libraryItem.building.sizeY;
            visualLibraryItem = LibraryContainer.instance.GetItemById(craneId);
            if (visualLibraryItem != null) 
            {
                _visualObjectCrane = GameFactory.Instance.PopVisualObject(visualLibraryItem);
            }

            if (_visualObjectCrane != null) 
            {
                // Parenting keeps the crane's local values; cranes of sizes 5x5, 4x4 and 3x3 then
                // get their own fixed local offset, and other sizes keep the position they already
                // had.
                _visualObjectCrane.gameObject.transform.SetParent(this.gameObject.transform, false);
                _visualObjectCrane.zSortingOffset = 0;

                _colorChanger.visualObjectB = _visualObjectCrane;

                if (craneId == "crane_5x5") 
                {
                    _visualObjectCrane.transform.localPosition = new Vector3(0.22f, -0.08f, 0);
                }
                else if (craneId == "crane_4x4") 
                {
                    _visualObjectCrane.transform.localPosition = new Vector3(0.09f, 0.05f, 0);
                }
                else if (craneId == "crane_3x3") 
                {
                    _visualObjectCrane.transform.localPosition = new Vector3(-0.01f, 0.3f, 0);
                }

                // Only layers with more than one frame are started, so single-frame crane parts
                // are left alone.
                foreach(SpriteRendererObject obj in _visualObjectCrane.layers)
                {
                    if (obj.totalFrames > 1) 
                    {
                        obj.Play();
                    }
                }
            }
        }
        // Разрушения:
        else if (_state == BuildingState.Destroyed) 
        {
            // Ruins are looked up by footprint like the other sprites, and
            // _visualObjectSortingOrder is pinned to 1 so that the final RefreshSortingOrder draws
            // them at that fixed depth.
            string ruinsId = "ruins_" + _libraryItem.building.sizeX + "x" + _libraryItem.building.sizeY;
            LibraryItem visualLibraryItem = LibraryContainer.instance.GetItemById(ruinsId);
            if (visualLibraryItem != null) 
            {
                _visualObject = GameFactory.Instance.PopVisualObject(visualLibraryItem);

                if (_visualObject != null) 
                {
                    _visualObject.gameObject.transform.SetParent(this.gameObject.transform);
                    _visualObject.gameObject.transform.localPosition = new Vector3(-_boundsWorld.size.x * 0.5f, -_boundsWorld.size.y, 0);
                    _visualObject.zSortingOffset = 0;
                    _visualObjectSortingOrder = 1;

                    _colorChanger.visualObjectA = _visualObject;
                }
            }
        }

        // Reapplies depth to whichever sprites exist now, including a newly popped crane.
        RefreshSortingOrder(_visualObjectSortingOrder);
    }

    /// <summary>
    /// Building returns this item's constructionTime and Upgrading returns the child item's. Any
    /// other state, or an upgrade without a child building, gives 0.
    /// </summary>
    public int GetConstructionOrUpgradingTime() 
    {
        if (_state == BuildingState.Building) 
        {
            return _libraryItem.building.constructionTime;
        }
        else if (_state == BuildingState.Upgrading) 
        {
            if (_libraryItem.child != null && _libraryItem.child.building != null) 
            {
                return _libraryItem.child.building.constructionTime;
            }
            return 0;
        }
        return 0;
    }

    public int operationTime 
    {
        get { return _operationTime; }
    }

    /// <summary>
    /// Example: 30 hp out of 100 gives 0.3; _hpMax is reset from the item on each pop.
    /// </summary>
    public float healthRatio 
    {
        get { return (float)_hp / (float)_hpMax; }
    }

    public bool canUpgrade
    {
        get { return _libraryItem.child != null; }
    }

    public int oid 
    {
        get { return _oid; }
        set { _oid = value; }
    }

    public Rect isoRect 
    {
        get { return _isoRect; }
    }

    /// <summary>
    /// Batches tint changes for up to two sprites: A is the main sprite or the ruins, B is the
    /// crane. Setters raise _needRefill only when the visible color changes, and Refill paints both
    /// sprites with the extra color while _extra is on, otherwise with the main color.
    /// </summary>
    private class ColorChanger 
    {
        private Color _colorMain;
        private Color _colorExtra;

        private VisualObject _visualObjectA;
        private VisualObject _visualObjectB;

        private bool _extra;
        private bool _needRefill;

        public ColorChanger() 
        {
            Reset();
        }

        /// <summary>
        /// Runs on each pop, so no tint or sprite target carries over from the previous use;
        /// RefreshVisualState attaches sprites again.
        /// </summary>
        public void Reset() 
        {
            _visualObjectA = null;
            _visualObjectB = null;

            _colorMain = _colorExtra = Color.white;
            _extra = false;

            _needRefill = false;
        }

        public void Refill() 
        {
            _needRefill = false;
            if (_visualObjectA != null) 
            {
                _visualObjectA.SetColor(!_extra ? _colorMain : _colorExtra);
            }
            if (_visualObjectB != null) 
            {
                _visualObjectB.SetColor(!_extra ? _colorMain : _colorExtra);
            }
        }

        public bool needRefill
        {
            get { return _needRefill; }
        }

        public Color colorMain 
        {
            get { return _colorMain; }
            set 
            {
                // A change to the main color needs a repaint only while that color is visible,
                // that is while _extra is off; a repaint that is already pending stays pending.
                if (_colorMain != value) 
                {
                    _colorMain = value;
                    if (!_needRefill) 
                    {
                        _needRefill = !_extra;
                    }
                }
            }
        }

        public Color colorExtra
        {
            get { return _colorExtra; }
            set 
            {
                // Mirrors colorMain: a change to the extra color triggers a repaint only while the
                // extra color is the one shown.
                if (_colorExtra != value) 
                {
                    _colorExtra = value;
                    if (!_needRefill) 
                    {
                        _needRefill = _extra;
                    }
                }
            }
        }

        public bool extra
        {
            get { return _extra; }
            set 
            {
                // Toggling always changes which color is visible, so it always marks a repaint.
                if (_extra != value) 
                {
                    _extra = value;
                    _needRefill = true;
                }
            }
        }

        /// <summary>
        /// Swapping a target marks a repaint, so the new sprite picks up the current tint on the
        /// next Update.
        /// </summary>
        public VisualObject visualObjectA
        {
            get { return _visualObjectA; }
            set 
            { 
                _visualObjectA = value; 
                _needRefill = true;
            }
        }

        public VisualObject visualObjectB
        {
            get { return _visualObjectB; }
            set 
            { 
                _visualObjectB = value; 
                _needRefill = true;
            }
        }

    }
}
