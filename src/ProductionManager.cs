using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Production timers of the home village, keyed by building oid. A building makes
/// production_per_hour of its product from its start time, on top of what it still held (remain),
/// up to its storage capacity; collecting takes what fits and restarts the timer.
/// </summary>
public class ProductionManager : MonoBehaviour
{
    /// <summary>
    /// Raised with the oid once a working building reaches its capacity while the simulation runs.
    /// </summary>
    public event Action<int> HandlerBuildingProductionIsFull;

    /// <summary>
    /// The collect button on screen; its value follows the amount ready in its building.
    /// </summary>
    public FieldGUIPopupButtonData fieldGUIPopupButton { get; set; }

    private class Process
    {
        public int perHour;
        public long capacity;
        public long remain;
        public int startTime;
        public bool working;
        public bool reportedFull;

        public long CalcAmount(int time)
        {
            long amount = remain;
            if (working && time > startTime)
            {
                amount += (long)perHour * (time - startTime) / 3600;
            }
            return Math.Min(amount, capacity);
        }
    }

    private Dictionary<int, Process> _processes;
    private TimeManager _time;
    private bool _isSimulationStarted;

    public void OnCreate(TimeManager time)
    {
        _time = time;
        _processes = new Dictionary<int, Process>();
        _isSimulationStarted = false;
    }

    public void Reset()
    {
        _processes.Clear();
        fieldGUIPopupButton = null;
    }

    /// <summary>
    /// Full buildings are reported again after a start, so a new mediator shows their bubbles.
    /// </summary>
    public void OnSimulationStart()
    {
        foreach (var process in _processes.Values)
        {
            process.reportedFull = false;
        }
        _isSimulationStarted = true;
    }

    public void OnSimulationStop()
    {
        _isSimulationStarted = false;
        fieldGUIPopupButton = null;
    }

    /// <summary>
    /// Registers a building that is not producing yet; remain is the product it already holds.
    /// </summary>
    public void AddProcess(int oid, int remain)
    {
        Process process = GetOrAdd(oid);
        process.remain = remain;
        process.working = false;
    }

    /// <summary>
    /// Starts producing from time at the item's rate and capacity, keeping what was held. A
    /// building already producing only takes the new rate and capacity.
    /// </summary>
    public void StartProcess(int oid, LibraryItem libraryItem, int time)
    {
        Process process = GetOrAdd(oid);
        process.perHour = libraryItem.production.productionPerHour;
        process.capacity = libraryItem.storage != null ? libraryItem.storage.capacity : 0;
        if (!process.working)
        {
            process.startTime = time;
            process.working = true;
            process.reportedFull = false;
        }
    }

    /// <summary>
    /// Keeps what was made until time and stops producing (an upgrade starts).
    /// </summary>
    public void StopProcess(int oid, int time)
    {
        Process process;
        if (_processes.TryGetValue(oid, out process))
        {
            process.remain = process.CalcAmount(time);
            process.working = false;
        }
    }

    public bool HasProcess(int oid)
    {
        return _processes.ContainsKey(oid);
    }

    public long CalcAmountOfProductByOid(int oid, int time)
    {
        Process process;
        return _processes.TryGetValue(oid, out process) ? process.CalcAmount(time) : 0;
    }

    public long GetCapacityOfProcess(int oid)
    {
        Process process;
        return _processes.TryGetValue(oid, out process) ? process.capacity : 0;
    }

    /// <summary>
    /// Takes at most freeSpace of the ready product; the rest stays in the building and production
    /// restarts from time. For example 300 ready with 100 free collects 100 and keeps 200.
    /// </summary>
    public long CollectProductByOid(int oid, int time, long freeSpace)
    {
        Process process;
        if (!_processes.TryGetValue(oid, out process))
        {
            return 0;
        }
        long amount = process.CalcAmount(time);
        long collected = Math.Max(0, Math.Min(amount, freeSpace));
        process.remain = amount - collected;
        process.startTime = time;
        process.reportedFull = false;
        return collected;
    }

    /// <summary>
    /// True while the building is producing and not yet full, i.e. its animation should play.
    /// </summary>
    public bool CheckAnimation(int oid)
    {
        Process process;
        return _processes.TryGetValue(oid, out process) && process.working &&
            process.CalcAmount(_time.GetUnixTimeInt32()) < process.capacity;
    }

    private Process GetOrAdd(int oid)
    {
        Process process;
        if (!_processes.TryGetValue(oid, out process))
        {
            process = new Process();
            _processes.Add(oid, process);
        }
        return process;
    }

    private void Update()
    {
        if (!_isSimulationStarted)
        {
            return;
        }
        int time = _time.GetUnixTimeInt32();
        if (fieldGUIPopupButton != null)
        {
            fieldGUIPopupButton.value = CalcAmountOfProductByOid(fieldGUIPopupButton.oid, time);
        }
        List<int> fullOids = null;
        foreach (var pair in _processes)
        {
            Process process = pair.Value;
            if (process.working && !process.reportedFull && process.CalcAmount(time) >= process.capacity)
            {
                process.reportedFull = true;
                if (fullOids == null)
                {
                    fullOids = new List<int>();
                }
                fullOids.Add(pair.Key);
            }
        }
        if (fullOids != null && HandlerBuildingProductionIsFull != null)
        {
            foreach (var oid in fullOids)
            {
                HandlerBuildingProductionIsFull(oid);
            }
        }
    }
}
