/*
 * Tracks the player's army: how many of each unit and spell are owned, the army capacity granted
 * by headquarters buildings, and timed jobs for upgrading units and spells, researching spells and
 * hiring units in per-barrack queues. Counts are always stored against an item's base
 * (most-parent) library item, while _actualUnitLibraryItems maps each base id to its current
 * upgraded level, which weight and battle data are read through. OnUpdate drives every job once
 * per tick, and finished jobs feed back into the counts through ChangeNumOfUnit and raise the
 * public events. Initialize must run first because it creates the collections that ReInitialize
 * and everything else use. Barracks (AddProductionProcess) and the mage house (OnMageHouseRefresh)
 * must be registered before OnSimulationSetData for their saved queues to be restored.
 */
using Interfaces;
using StorePermits;
using System;
using System.Collections.Generic;

public class ArmyManager : Singleton<ArmyManager>, IArmyManager, IArmyController
{
    /// <summary>
    /// One timed job at a time. Start stamps the current Unix time, Update sets the ready flag once
    /// elapsed time reaches the subclass's duration, and Finish clears the working state and raises
    /// OnComplete. Subclasses supply duration and speedupCost and may widen readyToFinish.
    /// </summary>
    private abstract class ProductionSingleProcess : IArmyProductionSingleProcess
    {
        /// <summary>
        /// Both events start with an empty delegate, so they can be raised with no null check when
        /// nothing is subscribed.
        /// </summary>
        public event Action OnProgress = delegate { };
        public event Action OnComplete = delegate { };

        protected LibraryItem _libraryItem;

        private int _timeStart;
        private TimeManager _timer;
        private bool _isWorking;
        private bool _readyToFinish;

        /// <summary>
        /// Snapshot written only by StoreSpeedupCostAndTime; nothing else in this class refreshes
        /// it.
        /// </summary>
        private long _storedSpeedupCost;
        private int _storedSpeedupTime;

        public ProductionSingleProcess()
        {
            _libraryItem = null;
            _timeStart = 0;
            _timer = Game.time;
            _isWorking = false;
            _readyToFinish = false;
        }

        /// <summary>
        /// Called after Start has stamped "now", so it replaces the start time with the saved one
        /// and a restored job resumes where it left off.
        /// </summary>
        protected virtual void OnLoaded(int time)
        {
            _timeStart = time;
        }

        /// <summary>
        /// Never finishes the job itself. It only raises OnProgress while under duration, or sets
        /// the ready flag so the caller can call Finish.
        /// </summary>
        public void Update()
        {
            if(_isWorking && _libraryItem != null)
            {
                if(this.timeSinceStart < this.duration)
                {
                    OnProgress();
                }
                else
                {
                    _readyToFinish = true;
                }
            }
        }

        /// <summary>
        /// Throws rather than replacing a running job. Resets the ready flag so a job started after
        /// a previous one does not finish at once.
        /// </summary>
        public virtual void Start(LibraryItem libraryItem)
        {
            if (_isWorking)
                throw new Exception("process is working");

            _libraryItem = libraryItem;

            _timeStart = _timer.GetUnixTimeInt32();
            _isWorking = true;
            _readyToFinish = false;
        }

        /// <summary>
        /// Does nothing unless the job is working, ready and has an item. The virtual readyToFinish
        /// lets a subclass's speedup flag count. _libraryItem is left set, so callers can still
        /// read the finished item afterwards.
        /// </summary>
        public void Finish()
        {
            if(_isWorking && (this.readyToFinish && _libraryItem != null))
            {
                _isWorking = false;
                _readyToFinish = false;
                OnComplete();
            }
        }

        /// <summary>
        /// Elapsed seconds since start, clamped to 0 if the start time is in the future, and 0 when
        /// idle.
        /// </summary>
        public int timeSinceStart
        {
            get
            {
                if (_isWorking)
                {
                    int delta = _timer.GetUnixTimeInt32() - _timeStart;
                    return (delta <= 0) ? 0 : delta;
                }
                return 0;
            }
        }

        /// <summary>
        /// Remaining seconds, clamped at 0. For example, duration 600 and 250 seconds elapsed give
        /// 350; any elapsed time of 600 or more gives 0.
        /// </summary>
        public int timeLeft
        {
            get
            {
                int delta = this.duration - this.timeSinceStart;
                return (delta <= 0) ? 0 : delta;
            }
        }

        public LibraryItem libraryItem { get { return _libraryItem; } }

        public bool isWorking { get { return _isWorking; } }

        public virtual bool readyToFinish { get { return _readyToFinish; } }

        public Price speedupPrice
        {
            get { return new Price("real", this.speedupCost); }
        }

        public void StoreSpeedupCostAndTime()
        {
            _storedSpeedupCost = speedupCost;
            _storedSpeedupTime = _timer.GetUnixTimeInt32();
        }
        public int TimeStart
        {
            get
            {
                return _timeStart;
            }
        }
        public long StoredSpeedupCost
        {
            get
            {
                return _storedSpeedupCost;
            }
        }
        public int StoredSpeedupTime
        {
            get
            {
                return _storedSpeedupTime;
            }
        }
        /// <summary>
        /// Time left as of the snapshot, with no clamping. Start 1000, duration 600 and snapshot
        /// 1200 give 400; a snapshot taken after the end gives a negative value.
        /// </summary>
        public int StoredSpeedupTimeLeft
        {
            get
            {
                return _timeStart + duration - _storedSpeedupTime;
            }
        }
        public Price StoredSpeedupPrice
        {
            get
            {
                return new Price("real", StoredSpeedupCost);
            }
        }

        public abstract long speedupCost { get; }

        public abstract int duration { get; }
    }

    /// <summary>
    /// Upgrades a unit to the library item passed to Start, which needs unit data. The public
    /// speedup flag makes the job ready without waiting out the duration.
    /// </summary>
    private class UpgradingUnitProcess : ProductionSingleProcess
    {
        public bool speedup;

        /// <summary>
        /// The order matters. Start resets speedup to false and stamps now, then the saved flag is
        /// restored, and then the saved start time overwrites the stamp.
        /// </summary>
        public void OnLoaded(UnitUpgradeData data)
        {
            Start(data.libraryItem);
            speedup = data.speedup;
            base.OnLoaded(data.timeStart);
        }

        public override void Start(LibraryItem libraryItem)
        {
            if (libraryItem.unit == null)
                throw new Exception("LibraryItem without unit data");

            speedup = false;
            base.Start(libraryItem);
        }

        public override bool readyToFinish
        {
            get
            {
                // True as soon as speedup is set, even if Update has not yet seen the duration
                // pass.
                return base.readyToFinish || speedup;
            }
        }

        public override int duration
        {
            get
            {
                // The upgrade time of the target level, because TryToStartUpgrading passes the
                // next level (child) into Start.
                return (_libraryItem == null) ? 0 : _libraryItem.unit.upgradeTime;
            }
        }

        public override long speedupCost
        {
            get
            {
                if (isWorking)
                {
                    // Hard-currency cost grows with remaining time and has a minimum of 1 while
                    // working. For example, timeLeft 1000 gives 0.0013*1000+1 = 2.3, which rounds
                    // up to 3; timeLeft 0 gives 1.
                    return UnityEngine.Mathf.CeilToInt(0.0013f * timeLeft + 1f);
                }
                return 0;
            }
        }
    }

    /// <summary>
    /// Same as the unit upgrade, but it needs magic data and times the job with
    /// magic.upgradingTime.
    /// </summary>
    private class UpgradingSpellProcess : ProductionSingleProcess
    {
        public bool speedup;

        public void OnLoaded(UnitUpgradeData data)
        {
            Start(data.libraryItem);
            speedup = data.speedup;
            base.OnLoaded(data.timeStart);
        }

        public override void Start(LibraryItem libraryItem)
        {
            if (libraryItem.magic == null)
                throw new Exception("LibraryItem without magic data");

            speedup = false;
            base.Start(libraryItem);
        }

        public override bool readyToFinish
        {
            get
            {
                return base.readyToFinish || speedup;
            }
        }

        public override int duration
        {
            get
            {
                return (_libraryItem == null) ? 0 : _libraryItem.magic.upgradingTime;
            }
        }

        public override long speedupCost
        {
            get
            {
                if (isWorking)
                {
                    return UnityEngine.Mathf.CeilToInt(0.0013f * timeLeft + 1f);
                }
                return 0;
            }
        }
    }

    /// <summary>
    /// Researches one spell at a time. After a load it can also replay a saved mage-house queue
    /// entry by entry. _idxInQueue is the current entry and _countInQueue is how many of that entry
    /// have been started.
    /// </summary>
    private class ResearchingSpellProcess : ProductionSingleProcess
    {
        HiringQueueProcessData _queueOnStart;
        int _idxInQueue;
        int _countInQueue;

        /// <summary>
        /// Resets both cursors so replay starts at the first entry of the saved queue.
        /// </summary>
        public void OnGameLoad(HiringQueueProcessData queue)
        {
            _queueOnStart = queue;
            _idxInQueue = 0;
            _countInQueue = 0;
        }

        /// <summary>
        /// Next item to replay, or null if there is no saved queue or every entry has been used up.
        /// With order [A,B] and amounts [2,1], successive calls through TryToStartNextInQueue yield
        /// A, A, B, then null.
        /// </summary>
        private LibraryItem nextInQueue
        {
            get
            {
                if (_queueOnStart != null && _queueOnStart.order.Length > _idxInQueue &&
                    _queueOnStart.amounts[_idxInQueue] > _countInQueue)
                {
                    return _queueOnStart.order[_idxInQueue];
                }
                return null;
            }
        }

        /// <summary>
        /// Only the first replayed job uses the saved queue time as its start; later ones keep the
        /// "now" stamped by Start. The cursor advances when a job starts, not when it completes.
        /// </summary>
        public void TryToStartNextInQueue()
        {
            LibraryItem libraryItem = nextInQueue;
            if(libraryItem != null)
            {
                // Both cursors are zero only before anything has been replayed since OnGameLoad.
                bool firstAfterLoad = _idxInQueue == 0 && _countInQueue == 0;
                Start(libraryItem);
                if (firstAfterLoad)
                    OnLoaded(_queueOnStart.time);

                ++_countInQueue;
                if (_queueOnStart.amounts[_idxInQueue] <= _countInQueue)
                {
                    ++_idxInQueue;
                    _countInQueue = 0;
                }
            }
        }

        /// <summary>
        /// Rejects items without magic data. ResearchSpell also starts jobs here directly, without
        /// touching the replay cursors.
        /// </summary>
        public override void Start(LibraryItem libraryItem)
        {
            if (libraryItem.magic == null)
                throw new Exception("!");

            base.Start(libraryItem);
        }

        public override int duration
        {
            get
            {
                return (_libraryItem == null) ? 0 : _libraryItem.magic.productionTime;
            }
        }

        /// <summary>
        /// Research has no speedup price; this job never charges.
        /// </summary>
        public override long speedupCost
        {
            get
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Pairs a base library item with an owned amount. ChangeNumOfUnit never removes a holder, so
    /// it stays in the list at amount 0.
    /// </summary>
    private class ArmyItemDataHolder
    {
        public ArmyItemDataHolder(LibraryItem libraryItem)
        {
            LibraryItem = libraryItem;
            Amount = 0;
        }

        public int Amount { get; set; }
        public LibraryItem LibraryItem { get; private set; }
    }

    /// <summary>
    /// A hiring queue for one barrack, identified by oid. _timeStart is when the unit at the head
    /// began training. Check advances it by each finished unit's duration, so leftover seconds
    /// carry into the next unit. _timeHistory adds up the durations completed since the queue was
    /// last empty.
    /// </summary>
    private class ProductionQueueProcess : IArmyProductionProcess
    {
        public int oid { get; private set; }

        public event Action<int, LibraryItem, int, bool> OnQueueItemComplete = delegate { };
        public event Action OnQueueChange = delegate { };
        public event Action<int> OnQueueProgress = delegate { };

        private int _timeStart;
        private int _timeHistory;
        private List<QueueItem> _queue;
        private TimeManager _timer;
        private bool _isLoaded;

        public ProductionQueueProcess(int oid, TimeManager timer)
        {
            this.oid = oid;
            _timer = timer;
            _timeStart = 0;
            _timeHistory = 0;
            _queue = new List<QueueItem>();
            _isLoaded = false;
        }

        /// <summary>
        /// Applies the saved queue only on the first call and ignores later ones. Entries are
        /// appended in saved order without merging, and the clock resumes from the saved time.
        /// </summary>
        public void OnGameLoaded(HiringQueueProcessData data)
        {
            if(!_isLoaded)
            {
                _timeStart = data.time;
                QueueItem item = null;
                for(int i = 0; i < data.order.Length; ++i)
                {
                    item = new QueueItem(data.order[i]);
                    item.count = data.amounts[i];
                    _queue.Add(item);
                }
                _isLoaded = true;
            }
        }

        /// <summary>
        /// Only a non-empty queue is checked, so an empty queue raises no events.
        /// </summary>
        public void OnUpdate()
        {
            if (_queue.Count > 0)
                Check();
        }

        /// <summary>
        /// If the queue was empty, the clock restarts at now and history resets; otherwise the head
        /// keeps its running time. Items match an existing entry by reference and add to its count.
        /// This method does not check capacity; HireUnit does that before calling it.
        /// </summary>
        public void Add(LibraryItem libraryItem, int count)
        {
            if (_queue.Count == 0)
            {
                _timeStart = _timer.GetUnixTimeInt32();
                _timeHistory = 0;
            }

            QueueItem item = null;
            for(int i = 0; i < _queue.Count; ++i)
            {
                if (_queue[i].libraryItem == libraryItem)
                {
                    item = _queue[i];
                    break;
                }
            }

            if (item == null)
            {
                item = new QueueItem(libraryItem);
                _queue.Add(item);
            }
            item.count += count;

            OnQueueChange();

            if (_queue.Count > 0)
                OnQueueProgress(GetTimeSinceStart());
        }

        /// <summary>
        /// Completes the whole queue at once. The entries are copied and the queue is cleared
        /// before any handler runs, so handlers see an empty queue. Each entry is reported with its
        /// full count and speedup true. _timeStart is left as is; the next Add resets it because
        /// the queue is empty.
        /// </summary>
        public void SpeedUp()
        {
            // process all items as it is completed
            QueueItem[] completedItems = _queue.ToArray();
            _queue.Clear(); // remove all items from queue

            foreach (QueueItem item in completedItems)
                OnQueueItemComplete(oid, item.libraryItem, item.count, true);

            OnQueueChange();

            Singleton<AudioManager>.Instance.PlayWarriorsReady();
        }

        public Price GetSpeedupPrice()
        {
            var value = GetSpeedupCost();
            return new Price("real", value);
        }

        /// <summary>
        /// Based on the total queued duration minus the head's elapsed time. For example, total 300
        /// with 100 elapsed gives 0.0016*200+1.4884 = 1.8084, which rounds up to 2. An empty queue
        /// has timeLeft 0, so ceil(1.4884) also gives 2.
        /// </summary>
        public long GetSpeedupCost()
        {
            int timeLeft = this.duration - GetTimeSinceStart();
            if (timeLeft < 0)
                timeLeft = 0;

            return UnityEngine.Mathf.CeilToInt(0.0016f * timeLeft + 1.4884f);
        }

        /// <summary>
        /// Called after an upgrade to next. The first entry holding next.parent is replaced by a
        /// new entry for next with the same count, so its weight and duration come from the new
        /// level. Other matching entries are left as they are.
        /// </summary>
        public void RefreshUpgradedItems(LibraryItem next)
        {
            LibraryItem curr = next.parent;
            for (int i = 0; i < _queue.Count; ++i)
            {
                if (_queue[i].libraryItem.Equals(curr))
                {
                    QueueItem item = new QueueItem(next);
                    item.count = _queue[i].count;
                    _queue[i] = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Seconds since the head unit started, clamped at 0.
        /// </summary>
        public int GetTimeSinceStart()
        {
            int delta = _timer.GetUnixTimeInt32() - _timeStart;
            return (delta < 0) ? 0 : delta;
        }

        /// <summary>
        /// Returns null for an out-of-range index instead of throwing.
        /// </summary>
        public IArmyProductionQueueItem GetQueueItemByIndex(int index)
        {
            if(index > -1 && index < _queue.Count)
            {
                return _queue[index];
            }
            return null;
        }

        public IArmyProductionQueueItem GetQueueItemForLibraryItem(LibraryItem libraryItem)
        {
            foreach (var item in _queue)
            {
                if (item.libraryItem == libraryItem)
                {
                    return item;
                }
            }
            return null;
        }

        public int length { get { return _queue.Count; } }

        /// <summary>
        /// Weight of everything still queued. ArmyManager.totalWeight adds it, so queued units
        /// already take up capacity.
        /// </summary>
        public int weight
        {
            get
            {
                int ret = 0;
                foreach (QueueItem item in _queue)
                    ret += item.weightTotal;
                return ret;
            }
        }

        /// <summary>
        /// Adds each entry's full duration times its count, including the head's, without
        /// subtracting elapsed time.
        /// </summary>
        public int duration
        {
            get
            {
                int result = 0;
                foreach (QueueItem item in _queue)
                    result += item.durationTotal;
                return result;
            }
        }

        public int durationOfHistory { get { return _timeHistory; } }

        /// <summary>
        /// Reads unit.trainingTime truncated to int, or 0 if it is not positive. Unlike QueueItem
        /// it does not fall back to magic data.
        /// </summary>
        protected int GetDurationFor(LibraryItem libraryItem)
        {
            if (libraryItem.unit.trainingTime > 0)
                return (int)libraryItem.unit.trainingTime;
            return 0;
        }

        /// <summary>
        /// Completes as many head units as the elapsed time covers, one at a time. For example,
        /// head count 3, training 60 and elapsed 130 go as follows: 60&lt;=130 so one unit is done
        /// and 70 remain; 60&lt;=70 so a second is done and 10 remain; 60&gt;10 so the loop stops
        /// with 10 seconds already into the third unit.
        /// </summary>
        private void Check()
        {
            QueueItem item = null;
            int operCount = 0;
            int totalDuration = 0;
            while (_queue.Count > 0)
            {
                item = _queue[0];
                totalDuration = GetDurationFor(item.libraryItem);
                // Moving _timeStart forward by the duration, instead of resetting it to now, keeps
                // the leftover seconds for the next unit.
                if (totalDuration <= GetTimeSinceStart())
                    _timeStart += totalDuration;
                else
                    break;

                --item.count;
                if (item.count <= 0)
                    _queue.Remove(item);

                _timeHistory += item.durationOfOne;
                // Each unit is reported separately, with count 1 and speedup false.
                OnQueueItemComplete(oid, item.libraryItem, 1, false);
                ++operCount;

                // The ready sound plays once, when the last queued unit finishes.
                if (_queue.Count == 0)
                    Singleton<AudioManager>.Instance.PlayWarriorsReady();
            }

            // OnQueueChange fires at most once per tick, however many units finished.
            if (operCount > 0) OnQueueChange();

            // Progress is reported only while units remain and time has actually passed on the
            // head.
            int timePassed = GetTimeSinceStart();
            if (timePassed > 0 && _queue.Count > 0)
                OnQueueProgress(timePassed);
        }

        /// <summary>
        /// Caches the weight and duration of one item when it is created. Items without unit data
        /// weigh 0; their duration comes from magic.productionTime if present, otherwise 0.
        /// </summary>
        private class QueueItem : IArmyProductionQueueItem
        {
            int _weightOfOne;
            int _durationOfOne;

            public QueueItem(LibraryItem libraryItem)
            {
                this.libraryItem = libraryItem;
                this.count = 0;
                if (libraryItem.unit != null)
                    _weightOfOne = libraryItem.unit.weight;
                else
                    _weightOfOne = 0;
                if (libraryItem.unit != null)
                    _durationOfOne = (int)libraryItem.unit.trainingTime;
                else if (libraryItem.magic != null)
                    _durationOfOne = (int)libraryItem.magic.productionTime;
                else
                    _durationOfOne = 0;
            }

            public LibraryItem libraryItem { get; private set; }
            public int count { get; set; }

            public int weightTotal { get { return _weightOfOne * count; } }
            public int weightOfOne { get { return _weightOfOne; } }

            public int durationTotal { get { return _durationOfOne * count; } }
            public int durationOfOne { get { return _durationOfOne; } }
        }
    }

    public event Action<LibraryItem, int> OnUnitsAdded = delegate { };
    public event Action<LibraryItem, int> OnSpellsAdded = delegate { };
    public event Action<int, LibraryItem, int, bool> OnProductionComplete = delegate { };
    public event Action<LibraryItem, bool> OnUpgradingComplete = delegate { };

    private Library.ILibrary _library;

    /// <summary>
    /// One holder per base item. Units and spells are told apart by whether the base item has unit
    /// or magic data.
    /// </summary>
    private List<ArmyItemDataHolder> _units;
    private List<ArmyItemDataHolder> _spells;
    /// <summary>
    /// Headquarters building item by oid; the sum of their armySize values is _capacity.
    /// </summary>
    private Dictionary<int, LibraryItem> _headquarters;
    /// <summary>
    /// Current upgraded library item, keyed by base item id. Items never upgraded have no entry and
    /// resolve to their base.
    /// </summary>
    private Dictionary<string, LibraryItem> _actualUnitLibraryItems;

    private ResearchingSpellProcess _researchingSpellProcess;
    private UpgradingSpellProcess _upgradingSpellProcess;
    private UpgradingUnitProcess _upgradingUnitProcess;
    private List<ProductionQueueProcess> _productionQueues;
    /// <summary>
    /// Holds the same queue objects as _productionQueues: the list gives update order and the
    /// dictionary gives lookup by oid. Add/RemoveProductionProcess keep the two in step.
    /// </summary>
    private Dictionary<int, ProductionQueueProcess> _productionQueuesDict;

    private int _capacity;
    private int _blacksmithLevel;
    private int _mageHouseLevel;
    private int _mageHouseOid;

    /// <summary>
    /// ResearchSpell compares this against numSpells, the total number of spells owned.
    /// </summary>
    public const int SpellsLimit = 20;
    public const int SpellsInBattleLimit = 3; 

    public ArmyManager()
    {
    }

    /// <summary>
    /// Creates every collection. This must happen before ReInitialize or any other member runs,
    /// since they call methods on these fields.
    /// </summary>
    public void Initialize(Library.ILibrary library)
    {
        _library = library;
        _units = new List<ArmyItemDataHolder>();
        _spells = new List<ArmyItemDataHolder>();
        _headquarters = new Dictionary<int, LibraryItem>();
        _actualUnitLibraryItems = new Dictionary<string, LibraryItem>();
        _productionQueues = new List<ProductionQueueProcess>();
        _productionQueuesDict = new Dictionary<int, ProductionQueueProcess>();

        ReInitialize();
    }

    /// <summary>
    /// Clears counts, levels, capacity and queues, and replaces the three single jobs with fresh
    /// ones that have no OnProgress/OnComplete subscribers.
    /// </summary>
    public void ReInitialize()
    {
        _capacity = 0;
        _blacksmithLevel = 0;
        _mageHouseLevel = 0;
        _mageHouseOid = 0;

        _units.Clear();
        _spells.Clear();
        _headquarters.Clear();
        _actualUnitLibraryItems.Clear();

        _productionQueues.Clear();
        _productionQueuesDict.Clear();

        _upgradingUnitProcess = new UpgradingUnitProcess();
        _upgradingSpellProcess = new UpgradingSpellProcess();
        _researchingSpellProcess = new ResearchingSpellProcess();
    }

    /// <summary>
    /// Resolves the id to its base item before asking the library whether it is an army unit.
    /// </summary>
    public bool IsValidArmyUnit(string unitId)
    {
        return _library.IsArmyUnit(_library.GetBaseItem(_library.GetItemById(unitId)));
    }

    /// <summary>
    /// Validates the id and count, then adds to the base item's count. OnUnitsAdded reports the
    /// base item, not the level that was passed in.
    /// </summary>
    public void AddUnits(string unitId, int count)
    {
        if (!IsValidArmyUnit(unitId)) throw new Exception("Invalid unitId " + unitId);
        if (count <= 0) throw new Exception("Can't add zero or less units");

        LibraryItem unit = _library.GetItemById(unitId);
        if (unit == null) throw new Exception("Invalid unitId " + unitId);

        LibraryItem baseUnit = _library.GetBaseItem(unit);
        ChangeNumOfUnit(baseUnit, count);

        OnUnitsAdded(baseUnit, count);
    }

    /// <summary>
    /// Checks stock through GetAmountOfUnit, which matches any level of the same unit, and throws
    /// if there are too few. No event is raised.
    /// </summary>
    public void WithdrawUnits(string unitId, int count)
    {
        if (!IsValidArmyUnit(unitId)) throw new Exception("Invalid unitId " + unitId);
        if (count <= 0) throw new Exception("Can't withdraw zero or less units");

        LibraryItem unit = _library.GetItemById(unitId);
        if (unit == null) throw new Exception("Invalid unitId " + unitId);

        LibraryItem baseUnit = _library.GetBaseItem(unit);
        if (this.GetAmountOfUnit(baseUnit) < count) throw new Exception("Not enough units " + unitId);

        ChangeNumOfUnit(baseUnit, -count);
    }

    /// <summary>
    /// Resolves the id to its base item before asking the library whether it is a spell.
    /// </summary>
    public bool IsValidSpell(string spellId)
    {
        return _library.IsSpell(_library.GetBaseItem(_library.GetItemById(spellId)));
    }

    /// <summary>
    /// Same flow as AddUnits, but for spells, raising OnSpellsAdded with the base spell.
    /// </summary>
    public void AddSpells(string spellId, int count)
    {
        if (!IsValidSpell(spellId)) throw new Exception("Invalid spellId " + spellId);
        if (count <= 0) throw new Exception("Can't add zero or less spells");

        var spell = _library.GetItemById(spellId);
        if (spell == null) throw new Exception("Invalid spellId " + spellId);

        var baseSpell = _library.GetBaseItem(spell);
        ChangeNumOfUnit(baseSpell, count);

        OnSpellsAdded(baseSpell, count);
    }

    /// <summary>
    /// Same stock check and subtraction as WithdrawUnits, against the spell counts.
    /// </summary>
    public void WithdrawSpells(string spellId, int count)
    {
        if (!IsValidSpell(spellId)) throw new Exception("Invalid spellId " + spellId);
        if (count <= 0) throw new Exception("Can't withdraw zero or less spells");

        LibraryItem spell = _library.GetItemById(spellId);
        if (spell == null) throw new Exception("Invalid spellId " + spellId);

        LibraryItem baseSpell = _library.GetBaseItem(spell);
        if (this.GetAmountOfSpell(baseSpell) < count) throw new Exception("Not enough spells " + spellId);

        ChangeNumOfUnit(baseSpell, -count);
    }

    /// <summary>
    /// Restores saved state on top of the current counts, adding rather than replacing them. Queues
    /// go to the barrack registered under their oid. An unmatched queue is used only if its oid is
    /// the mage house's, and the rest are dropped.
    /// </summary>
    public void OnSimulationSetData(ArmyItemData[] units, HiringQueueProcessData[] queues, UnitsActualLevelsData unitsActualLevels, UnitUpgradeData unitUpgData, UnitUpgradeData spellUpgData)
    {
        //units and spells
        foreach (ArmyItemData item in units)
            if (item.amount > 0)
                ChangeNumOfUnit(item.libraryItem, item.amount);

        //queues
        var remaners = new List<HiringQueueProcessData>();
        foreach (HiringQueueProcessData data in queues)
        {
            if (_productionQueuesDict.ContainsKey(data.oid))
                _productionQueuesDict[data.oid].OnGameLoaded(data);
            else
                remaners.Add(data);
        }
        // The mage-house queue is replayed through the research job, and its first entry starts
        // right away with the saved start time.
        foreach (HiringQueueProcessData data in remaners)
        {
            if (data.oid == _mageHouseOid)
            {
                _researchingSpellProcess.OnGameLoad(data);
                _researchingSpellProcess.TryToStartNextInQueue();
            }
        }

        // actual levels
        if (unitsActualLevels != null)
        {
            string key = string.Empty;
            // Dictionary.Add throws on a key that is already present, so this expects the map to
            // be empty, as ReInitialize leaves it.
            for (int i = 0, imax = unitsActualLevels.numOfKeys; i < imax; ++i)
            {
                key = unitsActualLevels.GetKeyByIndex(i);
                _actualUnitLibraryItems.Add(key, unitsActualLevels.GetActualUnitLibraryItemByKey(key));
            }
        }

        // unit upgrading
        if (unitUpgData != null)
            _upgradingUnitProcess.OnLoaded(unitUpgData);

        // spell upgrading
        if (spellUpgData != null)
            _upgradingSpellProcess.OnLoaded(spellUpgData);
    }

    // IArmyController
    public System.Collections.Generic.List<LibraryItem> GetUnlockedUnits()
    {
        // Walks every unit in the library and keeps those passing the permit check, in library
        // order.
        var result = new System.Collections.Generic.List<LibraryItem>();

        System.Collections.Generic.List<LibraryItem> units = _library.GetUnits();
        LibraryItem baseUnit;
        IUnitForHire container;
        for (int i = 0; i < units.Count; ++i) 
        {
            baseUnit = units[i];
            // A unit counts as unlocked only when its hire permit is exactly Permits.UnitHire.Allow.
            container = PermitsChecker.Instance.GetUnitForHireActiveSimContainer(baseUnit.id);
            if (container.Permit == Permits.UnitHire.Allow)
            {
                result.Add(baseUnit);
            }
        }
        return result;
    }

    public void OnSimulationStart()
    {
    }

    public void OnSimulationStop()
    {
    }

    /// <summary>
    /// Runs unit upgrades, then spell upgrades, then research, then each queue in registration
    /// order. Because a finished unit upgrade swaps queue entries before the queues run, units
    /// completing in the same tick use the new level.
    /// </summary>
    public void OnUpdate()
    {
        if(_upgradingUnitProcess.isWorking)
        {
            _upgradingUnitProcess.Update();

            // After a speedup this is already true, so the upgrade finishes on the next tick
            // whatever the elapsed time.
            if (_upgradingUnitProcess.readyToFinish)
                OnFinishUpgrading(_upgradingUnitProcess);
        }

        if (_upgradingSpellProcess.isWorking)
        {
            _upgradingSpellProcess.Update();
            if (_upgradingSpellProcess.readyToFinish)
                OnFinishUpgrading(_upgradingSpellProcess);
        }

        if (_researchingSpellProcess.isWorking)
        {
            _researchingSpellProcess.Update();
            
            if (_researchingSpellProcess.readyToFinish)
                OnFinishSpellResearching();
        }

        foreach(ProductionQueueProcess queue in _productionQueues)
        {
            queue.OnUpdate();
        }
    }

    /// <summary>
    /// A new building's armySize is added; a refreshed one swaps its old bonus for the new. For
    /// example, oid 5 at 20 then refreshed to 30 takes capacity from 20 to 20-20+30 = 30.
    /// </summary>
    public void RefreshArmyCapacityByOid(int oid, LibraryItem libraryItem)
    {
        if (!_headquarters.ContainsKey(oid))
        {
            _headquarters.Add(oid, libraryItem);
        }
        else
        {
            // remove old bonus
            _capacity -= _headquarters[oid].building.armySize;

            _headquarters[oid] = libraryItem;
        }
        _capacity += libraryItem.building.armySize;
    }

    /// <summary>
    /// Registering the same oid twice does nothing. The subscription is what moves completed units
    /// from this queue into the counts.
    /// </summary>
    public void AddProductionProcess(int oid)
    {
        if (!_productionQueuesDict.ContainsKey(oid))
        {
            ProductionQueueProcess item = new ProductionQueueProcess(oid, Game.time);
            _productionQueuesDict.Add(oid, item);
            _productionQueues.Add(item);

            item.OnQueueItemComplete += HandlerArmyProductionComplete;
        }
    }

    /// <summary>
    /// Drops the queue along with anything still in it; those units are never added to the counts.
    /// </summary>
    public void RemoveProductionProcess(int oid)
    {
        if (_productionQueuesDict.ContainsKey(oid))
        {
            ProductionQueueProcess item = _productionQueuesDict[oid];
            _productionQueuesDict.Remove(oid);
            _productionQueues.Remove(item);

            item.OnQueueItemComplete -= HandlerArmyProductionComplete;
        }
    }

    public void OnForgeBuldingRefresh(LibraryItem curr)
    {
        _blacksmithLevel = curr.level;

    }

    /// <summary>
    /// The oid is matched against saved queues in OnSimulationSetData and is the oid reported when
    /// research completes.
    /// </summary>
    public void OnMageHouseRefresh(int oid, LibraryItem libraryItem)
    {
        _mageHouseOid = oid;
        _mageHouseLevel = libraryItem.level;
    }

    //unit upgrading
    public bool TryToStartUnitUpgrading(LibraryItem libraryItem)
    {
        return TryToStartUpgrading(_upgradingUnitProcess, libraryItem);
    }

    /// <summary>
    /// Only sets the flag, and only while working; the upgrade completes on the next OnUpdate. No
    /// price is charged here.
    /// </summary>
    public void SpeedupUnitUpgrading()
    {
        if (_upgradingUnitProcess.isWorking)
            _upgradingUnitProcess.speedup = true;
    }

    public bool TryToStartSpellUpgrading(LibraryItem libraryItem)
    {
        return TryToStartUpgrading(_upgradingSpellProcess, libraryItem);
    }

    public void SpeedupSpellUpgrading()
    {
        if (_upgradingSpellProcess.isWorking)
            _upgradingSpellProcess.speedup = true;
    }

    /// <summary>
    /// Returns false if the job is busy. Otherwise it upgrades from the current actual level to
    /// that level's child, so repeated upgrades move one level at a time.
    /// </summary>
    private bool TryToStartUpgrading(ProductionSingleProcess process, LibraryItem libraryItem)
    {
        if (process.isWorking)
            return false;
        
        LibraryItem currItem = GetActualLibraryItem(libraryItem);
        if (currItem == null) throw new Exception("Actual unit libraryItem not found");
        LibraryItem nextItem = currItem.child;

        process.Start(nextItem);
        return true;
    }

    /// <summary>
    /// Records the new level against the base id before finishing. OnUpgradingComplete fires only
    /// if Finish actually stopped the job.
    /// </summary>
    private void OnFinishUpgrading(ProductionSingleProcess process)
    {
        if (process.libraryItem != null && process.isWorking)
        {
            LibraryItem libraryItem = process.libraryItem;
            LibraryItem baseItem = (libraryItem.mostParent == null) ? libraryItem : libraryItem.mostParent;
            if(_actualUnitLibraryItems.ContainsKey(baseItem.id))
            {
                _actualUnitLibraryItems[baseItem.id] = libraryItem;
            }
            else
            {
                _actualUnitLibraryItems.Add(baseItem.id, libraryItem);
            }

            // speedup is read after Finish, which does not reset it, so it reports whether this
            // upgrade was sped up.
            bool speedup = false;
            if (process is UpgradingUnitProcess)
            {
                (process as UpgradingUnitProcess).Finish();
                speedup = (process as UpgradingUnitProcess).speedup;

                // Queued units of the old level are switched to the new one in every barrack.
                foreach (ProductionQueueProcess _process in _productionQueues)
                {
                    _process.RefreshUpgradedItems(libraryItem);
                }
            }
            else if (process is UpgradingSpellProcess)
            {
                (process as UpgradingSpellProcess).Finish();
                speedup = (process as UpgradingSpellProcess).speedup;
            }

            if (!process.isWorking)
                OnUpgradingComplete(libraryItem, speedup);
        }
    }

    //spell reasearching
    public bool ResearchSpell(LibraryItem libraryItem)
    {
        if (libraryItem.magic != null && this.numSpells < SpellsLimit && !_researchingSpellProcess.isWorking)
        {
            _researchingSpellProcess.Start(libraryItem);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds one spell, finishes the job and reports it under the mage house oid. Finish leaves the
    /// item readable, so it can still be reported. Then the next saved queue entry starts, if there
    /// is one.
    /// </summary>
    private void OnFinishSpellResearching()
    {
        if (_researchingSpellProcess.libraryItem != null)
        {
            int quantity = 1;

            ChangeNumOfUnit(_researchingSpellProcess.libraryItem, quantity);
            _researchingSpellProcess.Finish();

            OnProductionComplete(_mageHouseOid, _researchingSpellProcess.libraryItem, quantity, false);

            _researchingSpellProcess.TryToStartNextInQueue();
        }
    }

    //Production units
    public bool HireUnit(int barrackOid, LibraryItem unitLibraryItem, int count)
    {
        if (_productionQueuesDict.ContainsKey(barrackOid) && unitLibraryItem.unit != null && unitLibraryItem.unit.weight * count <= this.freeSpace)
        {
            ProductionQueueProcess item = _productionQueuesDict[barrackOid];
            item.Add(unitLibraryItem, count);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Succeeds only for a registered barrack with something queued. No price is checked or charged
    /// here.
    /// </summary>
    public bool SpeedUpHiringProcess(int barrackOid)
    {
        if (_productionQueuesDict.ContainsKey(barrackOid))
        {
            ProductionQueueProcess item = _productionQueuesDict[barrackOid];
            if(item.length > 0)
            {
                item.SpeedUp();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clears owned counts only; queues, capacity, levels and running jobs are kept.
    /// </summary>
    public void RemoveAll()
    {
        _units.Clear();
        _spells.Clear();
    }

    /// <summary>
    /// Moves an item to its base, then picks the unit or spell list by its data; items with neither
    /// are ignored. A base item is matched by reference, and a holder is created on first use. A
    /// zero change returns early.
    /// </summary>
    private void ChangeNumOfUnit(LibraryItem libraryItem, int modCount)
    {
        if (modCount == 0)
            return;

        libraryItem = (libraryItem.mostParent == null) ? libraryItem : libraryItem.mostParent;
        List<ArmyItemDataHolder> items = null;
        if (libraryItem.unit != null)
        {
            items = _units;
        }
        else if (libraryItem.magic != null)
        {
            items = _spells;
        }

        if (items != null)
        {
            ArmyItemDataHolder item = null;
            foreach (ArmyItemDataHolder _item in items)
            {
                // The assignment keeps item pointing at the match when the loop breaks; otherwise
                // it is reset to null so a miss leaves it null.
                if ((item = _item).LibraryItem == libraryItem)
                {
                    break;
                }
                item = null;
            }

            if (item == null)
            {
                item = new ArmyItemDataHolder(libraryItem);
                items.Add(item);
            }
            item.Amount += modCount;
        }
    }

    /// <summary>
    /// Receives both per-unit completions from Check and bulk ones from SpeedUp, credits the
    /// counts, then forwards the event.
    /// </summary>
    private void HandlerArmyProductionComplete(int oid, LibraryItem libraryItem, int count, bool speedup)
    {
        ChangeNumOfUnit(libraryItem, count);
        OnProductionComplete(oid, libraryItem, count, speedup);
    }

    public IArmyProductionProcess GetHiringProcessByOid(int oid)
    {
        if(_productionQueuesDict.ContainsKey(oid))
        {
            return _productionQueuesDict[oid];
        }
        return null;
    }

    /// <summary>
    /// A fresh array in registration order, so callers cannot change the internal list.
    /// </summary>
    public IArmyProductionProcess[] GetHiringProcesses()
    {
        IArmyProductionProcess[] result = new IArmyProductionProcess[_productionQueues.Count];
        for(int i = 0; i < result.Length; ++i)
        {
            result[i] = _productionQueues[i];
        }
        return result;
    }

    /// <summary>
    /// Matches by mostParentId, so any level of a unit returns the count stored for its base.
    /// </summary>
    public int GetAmountOfUnit(LibraryItem libraryItem)
    {
        foreach (ArmyItemDataHolder item in _units)
        {
            if (item.LibraryItem.mostParentId == libraryItem.mostParentId)
            {
                return item.Amount;
            }
        }
        return 0;
    }

    public int GetAmountOfSpell(LibraryItem libraryItem)
    {
        foreach (ArmyItemDataHolder item in _spells)
        {
            if (item.LibraryItem.mostParentId == libraryItem.mostParentId)
            {
                return item.Amount;
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns the recorded level for the item's base, or the base itself if no upgrade has been
    /// recorded.
    /// </summary>
    public LibraryItem GetActualLibraryItem(LibraryItem libraryItem)
    {
        LibraryItem baseItem = (libraryItem.mostParent == null) ? libraryItem : libraryItem.mostParent;
        if (_actualUnitLibraryItems.ContainsKey(baseItem.id))
            return _actualUnitLibraryItems[baseItem.id];
        return baseItem;
    }

    /// <summary>
    /// Units first, then spells, in one array, each at its current level and including zero-amount
    /// holders, together with the current capacity.
    /// </summary>
    public BattleArmyItemsHolder GetBattleArmyItemsHolder()
    {
        ArmyItemData[] arr = new ArmyItemData[_units.Count + _spells.Count];
        ArmyItemDataHolder itemDataHolder = null;
        LibraryItem libraryItemActual = null;

        int idx = 0;
        for (; idx < _units.Count; ++idx)
        {
            itemDataHolder = _units[idx];
            libraryItemActual = GetActualLibraryItem(itemDataHolder.LibraryItem);
            arr[idx] = new ArmyItemData(libraryItemActual, itemDataHolder.Amount);
        }
        for (int i = 0; i < _spells.Count; ++i)
        {
            itemDataHolder = _spells[i];
            libraryItemActual = GetActualLibraryItem(itemDataHolder.LibraryItem);
            arr[idx + i] = new ArmyItemData(libraryItemActual, itemDataHolder.Amount);
        }

        return new BattleArmyItemsHolder(arr, _capacity);
    }

    /// <summary>
    /// Replaces rather than merges. Entries with an amount of zero or less are skipped, and
    /// ChangeNumOfUnit files the rest under their base items.
    /// </summary>
    public void ApplyBattleArmyItemsHolder(IBattleArmyItemsHolder battleArmyHolder)
    {
        _units.Clear();
        _spells.Clear();

        LibraryItem unit = null;
        int amount = 0;
        for (int i = 0, imax = battleArmyHolder.numOfArmyItems; i < imax; ++i)
        {
            amount = battleArmyHolder.GetNumOfUnitByIdx(i);
            if (amount > 0)
            {
                unit = GetActualLibraryItem(battleArmyHolder.GetLibraryItemOfUnitByIdx(i));
                if (unit != null)
                {
                    ChangeNumOfUnit(unit, amount); 
                }
            }
        }
    }

    public int blacksmithLevel { get { return _blacksmithLevel; } }
    public int mageHouseLevel { get { return _mageHouseLevel; } }

    public int capacity { get { return _capacity; } }

    /// <summary>
    /// Weight of owned units at their current levels. Spells are not counted.
    /// </summary>
    public int weight
    {
        get
        {
            int ret = 0;
            LibraryItem library = null;
            foreach (ArmyItemDataHolder item in _units)
            {
                library = GetActualLibraryItem(item.LibraryItem);
                if (library != null)
                {
                    ret += library.unit.weight * item.Amount;
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Owned weight plus the weight still queued in every barrack.
    /// </summary>
    public int totalWeight
    {
        get
        {
            int ret = this.weight;
            foreach (ProductionQueueProcess item in _productionQueues)
                ret += item.weight;
            return ret;
        }
    }

    /// <summary>
    /// Never negative. For example, capacity 40 and totalWeight 45 give 0, not -5.
    /// </summary>
    public int freeSpace { get { return UnityEngine.Mathf.Max(0, this.capacity - this.totalWeight); } }

    /// <summary>
    /// One entry per unit holder, at current level, including holders whose amount is 0.
    /// </summary>
    public LibraryItem[] libraryItemsOfUnits
    {
        get
        {
            LibraryItem[] result = new LibraryItem[_units.Count];
            for(int i = 0; i < result.Length; ++i)
            {
                result[i] = GetActualLibraryItem(_units[i].LibraryItem);
            }
            return result;
        }
    }
    /// <summary>
    /// Total spell count across all spell kinds, not the number of kinds.
    /// </summary>
    public int numSpells
    {
        get
        {
            int ret = 0;
            foreach (var spell in _spells)
            {
                ret += spell.Amount;
            }
            return ret;
        }
    }

    /// <summary>
    /// Ids of the current levels, in the same order as libraryItemsOfUnits.
    /// </summary>
    public string[] libraryItemIdsOfUnits
    {
        get
        {
            string[] result = new string[_units.Count];
            for(int i = 0; i < result.Length; ++i)
            {
                result[i] = GetActualLibraryItem(_units[i].LibraryItem).id;
            }
            return result;
        }
    }

    /// <summary>
    /// Counts unit holders, including those at amount 0.
    /// </summary>
    public int numOfLibraryItemsOfUnits { get { return _units.Count; } }

    public IArmyProductionSingleProcess upgradingUnitProcess { get { return _upgradingUnitProcess; } }
    public IArmyProductionSingleProcess upgradingSpellProcess { get { return _upgradingSpellProcess; } }
    public IArmyProductionSingleProcess researchingSpellProcess { get { return _researchingSpellProcess; } }
}
