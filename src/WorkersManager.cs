/*
 * Tracks a pool of workers that carry out building construction and upgrades on a simulated clock.
 * Buildings needing a worker wait in a first-in queue and go to the last idle worker. Each
 * OnUpdate frees workers whose finish time has passed or whose building entered a speedup state,
 * reports completions through HandlerConstructionComplete, and then assigns freed workers to
 * waiting buildings. Buildings needing no worker skip the pool and are reported on the next
 * OnUpdate. OnSimulationCreate must run first, since it sets the static instance and time manager
 * and creates the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using JetBrains.Annotations;
using UnityEngine;

public class WorkersManager : MonoBehaviour, IWorkers
{
    private static WorkersManager _instance;
    private List<Worker> _idleWorkers;
    private List<Worker> _busyWorkers;
    /// <summary>
    /// Buildings waiting for a free worker, served oldest first.
    /// </summary>
    private Queue<BaseBuilding> _buildingsWaitingForWorkers;
    /// <summary>
    /// Buildings completed without a worker; OnUpdate drains and reports them.
    /// </summary>
    private Queue<BaseBuilding> _buildingsFinished;
    private BaseBuilding _workersHouse;
    private TimeManager _timeManager;

    public static WorkersManager instance { get { return _instance; } }

    public event Action<BaseBuilding, int> HandlerConstructionComplete;

    public event Action<int, int> HandlerWorkersCountChanged;

    public BaseBuilding GetWorkersHouse()
    {
        return _workersHouse;
    }

    public void OnSimulationCreate(TimeManager timeManager)
    {
        _instance = this;
        _timeManager = timeManager;

        Reset();
    }

    public void Reset()
    {
        _idleWorkers = new List<Worker>();
        _busyWorkers = new List<Worker>();
        _buildingsWaitingForWorkers = new Queue<BaseBuilding>();
        _buildingsFinished = new Queue<BaseBuilding>();
        _workersHouse = null;
    }

    public void OnUpdate()
    {
        var time = _timeManager.GetUnixTimeInt32();
        var workersFinished = 0;

        for (var i = 0; i < _busyWorkers.Count; i++)
        {
            var worker = _busyWorkers[i];

            worker.Update(time);

            // A worker is done when the clock reaches its finish time or when its building has
            // switched to a speedup state.
            if (time >= worker.FinishTime || worker.SpeedupUsed)
            {
                FinishWorker(worker);

                // FinishWorker removes the worker from _busyWorkers, shifting the next one into
                // index i, so the index steps back to check it.
                i--;
                workersFinished++;
            }            
        }

        while (_buildingsFinished.Count > 0)
        {
            var building = _buildingsFinished.Dequeue();

            if (HandlerConstructionComplete != null)
            {
                HandlerConstructionComplete(building, time);
            }
        }

        // Freed workers are matched to waiting buildings only after all checks, and only if at
        // least one worker finished.
        if (workersFinished > 0)
        {
            AssignIdleWorkersOnConstructionSites();
        }

    }

    public void RefreshWorkerHouse(BaseBuilding workersHouse)
    {
        var item = workersHouse.libraryItem;
        if (item.building != null && item.building.isWorkerHouse)
        {
            _workersHouse = workersHouse;
            // Workers are added until the total equals the house level; for example, level 3 with
            // one worker adds two. Each new worker takes a waiting building right away, and the
            // count is never reduced here.
            while (item.level > numOfWorkers)
            {
                var worker = new Worker();
                _idleWorkers.Add(worker);
                AssignIdleWorkersOnConstructionSites();
            }

            // Idle workers whose action still points at a worker house are retargeted to this
            // building object.
            foreach (var worker in _idleWorkers)
            {
                if (worker.UnitAction != null && worker.UnitAction.target != null && worker.UnitAction.target.libraryItem.building.isWorkerHouse)
                {
                    worker.UnitAction.target = _workersHouse;
                }
            }

            if (HandlerWorkersCountChanged != null)
            {
                HandlerWorkersCountChanged(_idleWorkers.Count, numOfWorkers);
            }
        }
    }

    public void RefreshWorkBuildingPosition(BaseBuilding building)
    {
        foreach (var worker in _busyWorkers)
        {
            if (worker.UnitAction != null && worker.UnitAction.target == building)
            {
                RefreshUnitTargetForWorker(worker);
            }
        }
    }

    /// <summary>
    /// Worker houses and items without building data complete with no worker and are reported on
    /// the next OnUpdate.
    /// </summary>
    public void AddWork(BaseBuilding building)
    {
        if (IsWorkerRequired(building))
        {
            _buildingsWaitingForWorkers.Enqueue(building);
            AssignIdleWorkersOnConstructionSites();
        }
        else
        {
            _buildingsFinished.Enqueue(building);
        }
    }

    /// <summary>
    /// The action goes to the first busy worker without one and targets its building. Only if the
    /// action's target is still null is it offered to an idle worker, targeting the worker house.
    /// </summary>
    public void AddWorkerUnitAction(WorkerUnitAction action)
    {
        foreach (var worker in _busyWorkers)
        {
            if (worker.UnitAction == null)
            {
                worker.UnitAction = action;
                worker.UnitAction.target = worker.Building;
                break;
            }
        }
        if (action.target == null)
        {
            foreach (var worker in _idleWorkers)
            {
                if (worker.UnitAction == null)
                {
                    worker.UnitAction = action;
                    worker.UnitAction.target = _workersHouse;
                    break;
                }
            }
        }
    }

    public void SpeedupWork(BaseBuilding building)
    {
        var worker = GetWorkerByBuilding(building);

        if (worker == null)
        {
            return;
        }

        // Finishing reports completion and returns the worker to idle, so it can take the next
        // waiting building at once. Nothing happens if no busy worker is on this building.
        FinishWorker(worker);
        AssignIdleWorkersOnConstructionSites();        
    }

    /// <summary>
    /// Attaches the popup to the busy worker on the building with this oid, resetting progress and
    /// setting the duration, and Worker.Update fills in progress later. Nothing is attached if no
    /// busy worker matches.
    /// </summary>
    public void SetProgressPopupData(int oid, FieldGUIPopupProgressData data)
    {
        foreach (var worker in _busyWorkers)
        {
            if (worker.Building.oid != oid) continue;

            data.progress = 0.0f;
            data.duration = worker.Duration;
            worker.ProgressPopupData = data;
            return;
        }
    }

    private void AssignIdleWorkersOnConstructionSites()
    {
        while (_idleWorkers.Count > 0 && _buildingsWaitingForWorkers.Count > 0)
        {
            // The most recently added idle worker is taken, while buildings are taken in arrival
            // order.
            var workerIndex = _idleWorkers.Count - 1;
            var worker = _idleWorkers[workerIndex];
            _idleWorkers.RemoveAt(workerIndex);

            var construction = _buildingsWaitingForWorkers.Dequeue();
            // Start throws unless the building is being built, upgraded or sped up.
            worker.Start(construction);

            _busyWorkers.Add(worker);
            RefreshUnitTargetForWorker(worker);

            if (HandlerWorkersCountChanged != null)
            {
                HandlerWorkersCountChanged(_idleWorkers.Count, numOfWorkers);
            }
        }
    }

    private void FinishWorker(Worker worker)
    {
        // The building is read first because Finish clears it.
        var building = worker.Building;

        worker.Finish();
        // This runs after Finish so the zero duration sends the unit action back to the worker
        // house.
        RefreshUnitTargetForWorker(worker);
        _busyWorkers.Remove(worker);
        _idleWorkers.Add(worker);

        if (HandlerConstructionComplete != null)
        {
            HandlerConstructionComplete(building, _timeManager.GetUnixTimeInt32());
        }

        if (HandlerWorkersCountChanged != null)
        {
            HandlerWorkersCountChanged(_idleWorkers.Count, numOfWorkers);
        }
    }

    [CanBeNull]
    private Worker GetWorkerByBuilding(BaseBuilding building)
    {
        return _busyWorkers.FirstOrDefault(worker => worker.Building == building);
    }

    private void RefreshUnitTargetForWorker(Worker worker)
    {
        if (worker.UnitAction == null) return;

        // A worker with a building and a positive duration is sent to that building; otherwise it
        // goes to the worker house, assigned only if the target differs.
        if (worker.Building != null && worker.Duration > 0)
        {
            worker.UnitAction.target = worker.Building;
        }
        else if (worker.UnitAction.target != _workersHouse)
        {
            worker.UnitAction.target = _workersHouse;
        }
    }

    public bool IsWorkerRequired(BaseBuilding building)
    {
        return building.libraryItem.building != null && !building.libraryItem.building.isWorkerHouse;
    }

    #region Properies

    public int numOfWorkers
    {
        get { return _idleWorkers.Count + _busyWorkers.Count; }
    }

    public int numOfFreeWorkers
    {
        get { return _idleWorkers.Count; }
    }
    #endregion
    private class Worker
    {
        public int Duration { get; private set; }
        public int StartTime { get; private set; }
        public int FinishTime { get; private set; }
        public BaseBuilding Building { get; private set; }
        public FieldGUIPopupProgressData ProgressPopupData;
        public WorkerUnitAction UnitAction;

        public void Start(BaseBuilding building)
        {
            switch (building.GetState())
            {
                case BuildingState.Building:
                case BuildingState.Upgrading:
                case BuildingState.BuildingSpeedup:
                case BuildingState.UpgradingSpeedup:

                    // Finish time is the building's operation time plus its duration; for example,
                    // 1000 plus 60 gives 1060.
                    Duration = building.GetConstructionOrUpgradingTime();
                    StartTime = building.operationTime;
                    FinishTime = StartTime + Duration;
                    Building = building;
                    break;

                default:
                    throw new Exception("Incorrect building state");
            }
        }

        public void Finish()
        {
            Building = null;
            Duration = 0;
            StartTime = 0;
            FinishTime = 0;
        }

        public void Update(int time)
        {
            if (ProgressPopupData != null)
            {
                // Progress is elapsed time over duration; for example, start 100, duration 50 and
                // time 125 give 0.5.
                ProgressPopupData.progress = ((float)(time - StartTime) / Duration);
            }
        }

        #region Properties

        public bool SpeedupUsed
        {
            // True when the building is in either speedup state, and OnUpdate then finishes the
            // worker regardless of time.
            get { return Building != null && (Building.GetState() == BuildingState.BuildingSpeedup || Building.GetState() == BuildingState.UpgradingSpeedup); }
        }
        #endregion
    }
}
