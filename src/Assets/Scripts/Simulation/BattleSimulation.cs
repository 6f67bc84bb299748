/*
 * Runs a frame-stepped battle between dispatched units and a base of buildings built from object
 * data, and reports progress to a battle mediator. The order of calls is OnCreate, then SetData,
 * then OnSimulatorStart to build the field, then BattleStart to activate towers. OnGameUpdate
 * drives each frame, and BattleFinish and OnSimulatorStop tear the battle down. Within a frame,
 * landed shots and splash effects put damage into a per-frame cache, which is applied in one pass
 * before units and towers choose new targets. When battle log text is present, a nested checker
 * replays its records frame by frame and logs sync errors or warnings where live events differ,
 * while the touch handlers turn taps and held presses into tap callbacks on the mediator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Pathfinding.NS;
using Assets.Scripts.Simulation.Abstract;
using Effects;
using UnityEngine;


namespace Assets.Scripts.Simulation
{
   public class BattleSimulation : AbstractSimulation, IBattleController
   {
      /// <summary>
      /// Collects damage per target over one frame so that several hits on the same target are
      /// applied together. The dictionary holds the running sum, and the stack holds each target
      /// once, in the order it was first hit; Pop hands them back last-first. Example: Add(A,5),
      /// Add(B,3), Add(A,2) leaves A=7 and B=3, and Pop then returns B with 3, A with 7, and
      /// finally null with 0.
      /// </summary>
      private class DamageCache
      {
         private Dictionary<IFieldObject, int> _cache;
         private Stack<IFieldObject> _stk;
         
         public DamageCache()
         {
            _cache = new Dictionary<IFieldObject, int>();
            _stk = new Stack<IFieldObject>();
         }
         
         /// <summary>
         /// Only the first hit on a target pushes it on the stack, so count is the number of
         /// distinct targets waiting.
         /// </summary>
         public void Add(IFieldObject target, int damage)
         {
            if (_cache.ContainsKey(target))
            {
               _cache[target] += damage;
            }
            else
            {
               _cache.Add(target, damage);
               _stk.Push(target);
            }
         }
         
         /// <summary>
         /// Returns 0 for a target with no pending damage. AddDamage uses this to read the frame's
         /// total, including the hit just added.
         /// </summary>
         public int GetValueFor(IFieldObject fieldObject)
         {
            int value = 0;
            if (_cache.ContainsKey(fieldObject))
            {
               value = _cache[fieldObject];
            }
            return value;
         }

         /// <summary>
         /// Removes the entry from both collections. An empty stack gives null and damage 0.
         /// </summary>
         public IFieldObject Pop(out int damage)
         {
            damage = 0;
            if (_stk.Count > 0)
            {
               IFieldObject target = _stk.Pop();
               if (_cache.ContainsKey(target))
               {
                  damage = _cache[target];
                  _cache.Remove(target);
               }
               return target;
            }
            return null;
         }

         public void Clear()
         {
            _stk.Clear();
            _cache.Clear();
         }
         
         public int count { get { return _stk.Count; } }
      }
      
      /// <summary>
      /// Replays a recorded battle log against the live simulation. The log is split on ';' into
      /// records and each record on ',' into fields, where field 0 is the frame and field 1 the
      /// record kind. Each frame the records for that frame are loaded. Each live event then
      /// searches them for a matching record, consumes it and compares the details; a missing match
      /// or a detail mismatch is reported through Debug.
      /// </summary>
      private class LogChecker
      {
         /// <summary>
         /// Keeps the raw fields and parses them on every property read, so a malformed number
         /// throws from int.Parse only when that property is used.
         /// </summary>
         private class LogEntry
         {
            protected string[] _values;

            public LogEntry(string[] values)
            {
                _values = values;
            }

            public int frame { get { return int.Parse(_values[0]); } }
            public string name { get { return _values[1]; } }
         }

         /// <summary>
         /// Record kind "go". Fields 2 to 5 are the unit's oid, library id and iso x and y; fields
         /// 6 to 9 are the same for its target building.
         /// </summary>
         private class LogEntryUnitGo : LogEntry
         {
             public LogEntryUnitGo(string[] values) : base(values) { }
             
             public int unitOid { get { return int.Parse(_values[2]); } }
             public string unitLid { get { return _values[3]; } }
             public int unitX { get { return int.Parse(_values[4]); } }
             public int unitY { get { return int.Parse(_values[5]); } }
             
             public int targetOid { get { return int.Parse(_values[6]); } }
             public string targetLid { get { return _values[7]; } }
             public int targetX { get { return int.Parse(_values[8]); } }
             public int targetY { get { return int.Parse(_values[9]); } }
         }

         /// <summary>
         /// Record kind "towerfoundtarget". Fields 2 to 5 describe the tower and fields 6 to 9 the
         /// unit it chose.
         /// </summary>
         private class LogEntryTower : LogEntry
         {
             public LogEntryTower(string[] values) : base(values) { }
             
             public int towerOid { get { return int.Parse(_values[2]); } }
             public string towerLid { get { return _values[3]; } }
             public int towerX { get { return int.Parse(_values[4]); } }
             public int towerY { get { return int.Parse(_values[5]); } }

             public int targetOid { get { return int.Parse(_values[6]); } }
             public string targetLid { get { return _values[7]; } }
             public int targetX { get { return int.Parse(_values[8]); } }
             public int targetY { get { return int.Parse(_values[9]); } }
         }
         
         /// <summary>
         /// Record kind "shot". Field 2 is the damage and fields 3 to 6 the origin. A record of
         /// exactly 11 fields also carries target fields 7 to 10; otherwise the target properties
         /// return 0 or an empty string.
         /// </summary>
         private class LogEntryShot : LogEntry
         {
             public LogEntryShot(string[] values) : base(values) { }

             public int damage { get { return int.Parse(_values[2]); } }
             public int originOid { get { return int.Parse(_values[3]); } }
             public string originLid { get { return _values[4]; } }
             public int originX { get { return int.Parse(_values[5]); } }
             public int originY { get { return int.Parse(_values[6]); } }

             public bool hasTarget { get { return _values.Length == 11; } }
             public int targetOid { get { return hasTarget ? int.Parse(_values[7]) : 0; } } 
             public string targetLid { get { return hasTarget ? _values[8] : string.Empty; } }
             public int targetX { get { return hasTarget ? int.Parse(_values[9]) : 0; } }  
             public int targetY { get { return hasTarget ? int.Parse(_values[10]) : 0; } }
         }

         /// <summary>
         /// Record kind "damage": damage in field 2, origin in fields 3 to 6 and target in fields 7
         /// to 10, all required.
         /// </summary>
         private class LogEntryDamage : LogEntry
         {
             public LogEntryDamage(string[] values) : base(values) { }

             public int damage { get { return int.Parse(_values[2]); } }
             public int originOid { get { return int.Parse(_values[3]); } }
             public string originLid { get { return _values[4]; } }
             public int originX { get { return int.Parse(_values[5]); } }
             public int originY { get { return int.Parse(_values[6]); } }

             public int targetOid { get { return int.Parse(_values[7]); } }
             public string targetLid { get { return _values[8]; } }
             public int targetX { get { return int.Parse(_values[9]); } }
             public int targetY { get { return int.Parse(_values[10]); } }
         }
         
         /// <summary>
         /// Record kind "dead": the damage of the killing pass in field 2 and the target in fields
         /// 3 to 6.
         /// </summary>
         private class LogEntryDead : LogEntry
         {
             public LogEntryDead(string[] values) : base(values) { }

             public int damage { get { return int.Parse(_values[2]); } }

             public int targetOid { get { return int.Parse(_values[3]); } }
             public string targetLid { get { return _values[4]; } }
             public int targetX { get { return int.Parse(_values[5]); } }
             public int targetY { get { return int.Parse(_values[6]); } }
         }
         
          /// <summary>
          /// All raw records in log order.
          /// </summary>
          private string[] _allEntries;
          /// <summary>
          /// Index of the first record not yet loaded into _frameEntries.
          /// </summary>
          private int _nextIndex;
          /// <summary>
          /// The checker's own frame counter, advanced once per OnFrameUpdate in step with the
          /// simulation's counter.
          /// </summary>
          private int _frame;
          /// <summary>
          /// Loaded records of the current frame that no event has matched yet.
          /// </summary>
          private List<LogEntry> _frameEntries;
          
          /// <summary>
          /// The frame argument is the battle's start frame. OnFrameUpdate advances past it before
          /// loading, so records are loaded from frame + 1 onward.
          /// </summary>
          public LogChecker(string log, int frame)
          {
             _allEntries = log.Split(';');
             _nextIndex = 0;
             _frame = frame;
             _frameEntries = new List<LogEntry>();
          }
          
          /// <summary>
          /// Writes every record not yet loaded to the Unity console, which lets BattleFinish show
          /// how much of the log was left.
          /// </summary>
          public void TraceRemainEntries()
          {
             for (int i = _nextIndex; i < _allEntries.Length; i++)
             {
                Debug.Log(_allEntries[i]);
             }
          }

          /// <summary>
          /// Must run once per simulation frame, before that frame's events. Records the previous
          /// frame left unmatched are reported as one sync error and dropped. Loading then takes
          /// consecutive records from _nextIndex while their frame equals the new frame. The first
          /// record of another frame, or of an unknown kind, stops the scan and stays at _nextIndex
          /// for the next call. Example: at frame 7 with "7,…;7,…;8,…" pending, two records load
          /// and _nextIndex points at the frame 8 record.
          /// </summary>
          public void OnFrameUpdate()
          {
             _frame++;
             if (_frameEntries.Count > 0)
             {
                Debug.LogError("Sync error");
                _frameEntries.Clear();
             }
             LogEntry entry = null;
             for (int i = _nextIndex; i < _allEntries.Length; i++)
             {
                 entry = CreateEntry(_allEntries[i]);
                 if (entry != null && entry.frame == _frame)
                 {
                    _frameEntries.Add(entry);
                    _nextIndex = i + 1;
                }
                else
                {
                    break;
                }
             }
          }
          
          public void OnDispatchUnit(BaseUnit unit)
          {
          }

          /// <summary>
          /// Matches on unit id and target building oid, then checks the library ids and iso
          /// positions. The matched record is consumed so the same event cannot match it twice.
          /// A unit without a target matches no record.
          /// </summary>
          public void OnUnitGo(BaseUnit unit)
          {
             LogEntryUnitGo entryUnitGo = null;
             for (int i = 0; i < _frameEntries.Count; i++)
             {
                entryUnitGo = _frameEntries[i] as LogEntryUnitGo;
                if (entryUnitGo != null)
                {
                   // The null check on unit.target comes first because the match reads the target
                   // building's oid.
                   if (unit.target != null && entryUnitGo.unitOid == unit.id && entryUnitGo.targetOid == unit.target.building.oid)
                   {
                       // A matched record with a different library id or position still counts as
                       // consumed; the mismatch is only reported.
                       if (entryUnitGo.unitLid != unit.libraryItem.id ||
                           entryUnitGo.unitX != unit.positionIso.x || entryUnitGo.unitY != unit.positionIso.y ||
                           entryUnitGo.targetLid != unit.target.building.libraryItem.id ||
                           entryUnitGo.targetX != unit.target.building.positionIso.x ||
                           entryUnitGo.targetY != unit.target.building.positionIso.y)
                       {
                          Debug.LogError("Sync error");
                       }
                      _frameEntries.RemoveAt(i--);
                       return;
                   }
                }
             }
             // Reached only when no loaded "go" record matches this unit and its target.
             Debug.LogError("Sync error");
          }

          /// <summary>
          /// Follows the same search-and-consume pattern as OnUnitGo, for the record of a tower and
          /// the unit it picked. Both a mismatch and a missing record are reported as warnings
          /// rather than errors.
          /// </summary>
          public void OnTowerFoundTarget(BaseBuilding tower, BaseUnit target)
          {
             LogEntryTower entryTower = null;
             for (int i = 0; i < _frameEntries.Count; i++)
             {
                entryTower = _frameEntries[i] as LogEntryTower;
                if (entryTower != null)
                {
                   if (entryTower.towerOid == tower.oid && entryTower.targetOid == target.id)
                   {
                      if (entryTower.towerLid != tower.libraryItem.id ||
                          entryTower.towerX != tower.positionIso.x || entryTower.towerY != tower.positionIso.y ||
                          entryTower.targetLid != target.libraryItem.id ||
                          entryTower.targetX != target.positionIso.x || entryTower.targetY != target.positionIso.y)
                      {
                         Debug.LogWarning("Sync warning");
                      }
                      _frameEntries.RemoveAt(i--);
                      return;
                   }
                }
             }
             Debug.LogWarning("Sync warning");
          }
          
          /// <summary>
          /// Matches on the origin oid and, when the record has a target, on the target oid; a
          /// record without target fields matches any shot from that origin. An oid is a building's
          /// oid or a unit's id, and any other kind of object gets -1. Target details are compared
          /// only when both the record and the shot have a target.
          /// </summary>
          public void OnShot(BaseShot shot)
          {
             LogEntryShot entryShot = null;
             for (int i = 0; i < _frameEntries.Count; i++)
             {
                entryShot = _frameEntries[i] as LogEntryShot;
                if (entryShot != null)
                {
                   int originOid = shot.origin is BaseBuilding ? (shot.origin as BaseBuilding).oid : shot.origin is BaseUnit ? (shot.origin as BaseUnit).id : -1;
                   int targetOid = shot.target is BaseBuilding ? (shot.target as BaseBuilding).oid : shot.target is BaseUnit ? (shot.target as BaseUnit).id : -1;
                   if (entryShot.originOid == originOid && (!entryShot.hasTarget || entryShot.targetOid == targetOid))
                   {
                      if (entryShot.damage != shot.damage ||
                          entryShot.originLid != shot.origin.libraryItem.id ||
                          entryShot.originX != shot.origin.positionIso.x || entryShot.originY != shot.origin.positionIso.y ||
                          (entryShot.hasTarget && shot.target != null && 
                           (entryShot.targetLid != shot.target.libraryItem.id || entryShot.targetX != shot.target.positionIso.x || entryShot.targetY != shot.target.positionIso.y)))
                      {
                         Debug.LogWarning("Sync warning");
                      }
                      _frameEntries.RemoveAt(i--);
                      return;
                   }
                }
             }
             Debug.LogWarning("Sync warning");
          }
          
          public void OnCastSpell(int oid, LibraryItem libraryItem, int x, int y)
          {
          }
          
          /// <summary>
          /// Matches a "damage" record on origin and target oid, using the same oid rule as OnShot.
          /// It then compares the damage and the library ids and positions of both sides;
          /// mismatches and misses are reported as errors.
          /// </summary>
          public void OnDamage(IFieldObject origin, IFieldObject target, int damage)
          {
             LogEntryDamage entryDamage = null;
             for (int i = 0; i < _frameEntries.Count; i++)
             {
                entryDamage = _frameEntries[i] as LogEntryDamage;
                if (entryDamage != null)
                {
                   int originOid = origin is BaseBuilding ? (origin as BaseBuilding).oid : origin is BaseUnit ? (origin as BaseUnit).id : -1;
                   int targetOid = target is BaseBuilding ? (target as BaseBuilding).oid : target is BaseUnit ? (target as BaseUnit).id : -1;
                   if (entryDamage.originOid == originOid && entryDamage.targetOid == targetOid)
                   {
                      if (entryDamage.damage != damage ||
                          entryDamage.originLid != origin.libraryItem.id || entryDamage.originX != origin.positionIso.x || entryDamage.originY != origin.positionIso.y ||
                          entryDamage.targetLid != target.libraryItem.id || entryDamage.targetX != target.positionIso.x || entryDamage.targetY != target.positionIso.y)
                      {
                         Debug.LogError("Sync error");
                      }
                      _frameEntries.RemoveAt(i--);
                      return;
                   }
                }
             }
             Debug.LogError("Sync error");
          }
          
          /// <summary>
          /// Matches a "dead" record on the target's oid alone. The damage compared here is the
          /// total applied to the target in its CheckDamages pass.
          /// </summary>
          public void OnObjectDead(IFieldObject target, int damage)
          {
             LogEntryDead entryDead = null;
             for (int i = 0; i < _frameEntries.Count; i++)
             {
                entryDead = _frameEntries[i] as LogEntryDead;
                if (entryDead != null)
                {
                   int targetOid = target is BaseBuilding ? (target as BaseBuilding).oid : target is BaseUnit ? (target as BaseUnit).id : -1;
                   if (entryDead.targetOid == targetOid)
                   {
                      if (entryDead.targetLid != target.libraryItem.id || entryDead.damage != damage ||
                          entryDead.targetX != target.positionIso.x || entryDead.targetY != target.positionIso.y)
                      {
                         Debug.LogError("Sync error");
                      }
                      _frameEntries.RemoveAt(i--);
                      return;
                   }
                }
             }
             Debug.LogError("Sync error");
          }

          
          /// <summary>
          /// Field 1 selects the record type. Any other kind gives null, which OnFrameUpdate treats
          /// as the end of the frame's records.
          /// </summary>
          private LogEntry CreateEntry(string str)
          {
             string[] values = str.Split(',');
             string name = values[1];
             switch (name)
             {
                case "go":
                   return new LogEntryUnitGo(values);
                case "shot":
                   return new LogEntryShot(values);
                case "towerfoundtarget":
                   return new LogEntryTower(values);
                case "damage":
                   return new LogEntryDamage(values);
                case "dead":
                   return new LogEntryDead(values);
             }
             return null;
          }
      }
            
      /// <summary>
      /// Field object created in OnCreate. It holds the buildings and grid and does the target
      /// search for units.
      /// </summary>
      private GameField _field;

      /// <summary>
      /// Set in OnSimulatorStart and cleared in OnSimulatorStop. Several methods call it without a
      /// null check, so they expect a started simulation.
      /// </summary>
      private AbstractBattleMediator _mediator;
      /// <summary>
      /// Lets OnCreate run only once. OnGameUpdate does nothing until this is set.
      /// </summary>
      private bool _created;
      private bool _isBattleStarted;
      /// <summary>
      /// Simulation frame counter. It is reset to 0 on start, set by BattleStart and advanced once
      /// per OnGameUpdate, and it is also handed to new spells.
      /// </summary>
      private int _frame;
      /// <summary>
      /// Present only between BattleStart and BattleFinish, and only when battle log text exists.
      /// </summary>
      private LogChecker _logChecker;

      /// <summary>
      /// Every building created from object data, fences included. OnSimulatorStop removes these
      /// from the field.
      /// </summary>
      private List<BaseBuilding> _fieldObjects;
      /// <summary>
      /// Shots in flight. UpdateShots rebuilds this list each frame.
      /// </summary>
      private List<BaseShot> _shots;
      /// <summary>
      /// Spell shots whose landing must still be reported to the mediator.
      /// </summary>
      private List<BaseShot> _spellShots;
      /// <summary>
      /// Every dispatched unit, dead or alive, kept so OnSimulatorStop can return each one to the
      /// pool.
      /// </summary>
      private List<BaseUnit> _allUnits;
      /// <summary>
      /// Units still alive as of the last UpdateUnits. Target searches and area checks use this
      /// list.
      /// </summary>
      private List<BaseUnit> _unitsInAction;
      /// <summary>
      /// Standing buildings other than fences. CheckDamages removes dead ones, which also stops
      /// their ruin smoke updates.
      /// </summary>
      private List<BaseBuilding> _buildings;
      /// <summary>
      /// Towers that were created in Idle state. Only these are activated, searched for targets and
      /// deactivated.
      /// </summary>
      private List<BaseBuilding> _defendBuildings;
      /// <summary>
      /// Ruin fire effects per building oid. They are finished when the building dies or the
      /// simulation stops.
      /// </summary>
      private Dictionary<int, Stack<EffectFactoryItem>> _fireBuildings;
      /// <summary>
      /// Other effects, kept only so OnSimulatorStop can finish them.
      /// </summary>
      private Stack<EffectFactoryItem> _otherEffects;
      /// <summary>
      /// Every unit seen dead. _unitsCorpses is the subset that is kept, at most three per cell.
      /// </summary>
      private List<BaseUnit> _killedUnits;
      private List<BaseUnit> _unitsCorpses;
      /// <summary>
      /// Damage gathered during a frame and applied in CheckDamages.
      /// </summary>
      private DamageCache _damageCache;

      private CustomTouch _touchOnStart;
      private bool _touchMoved;
      private bool _touchHoldMode;
      private CustomTouch _touchLast;
      private Coroutine _coroutineHoldTap;

      /// <summary>
      /// Units dispatched since the last TouchBegan. More than one is reported to missions when the
      /// touch ends.
      /// </summary>
      private int _multipleDispatchCounter;

      /// <summary>
      /// Current and full hp summed over non-fence buildings. DamageBuilding keeps the current sum
      /// up to date.
      /// </summary>
      private int _allBuildingsHealthCurr;
      private int _allBuildingsHealthFull;
      /// <summary>
      /// Non-fence building counts: the maximum is fixed at start and the current count drops on
      /// each destruction.
      /// </summary>
      private int _numOfBuildings;
      private int _numOfBuildingsMax;
      private bool _isCastleAlive;
      /// <summary>
      /// Capacity, full hp and current hp of storages, kept per resource for "coins", "food" and
      /// "opals".
      /// </summary>
      private long _coinsBuildingsTotalCapacity;
      private long _foodBuildingsTotalCapacity;
      private long _opalsBuildingsTotalCapacity;
      private long _coinsBuildingsTotalFullHealth, _foodBuildingsTotalFullHealth, _opalsBuildingsTotalFullHealth;
      private long _coinsBuildingsTotalCurrHealth, _foodBuildingsTotalCurrHealth, _opalsBuildingsTotalCurrHealth;
      private List<BaseBuilding> _storagesForCoins, _storagesForFood, _storagesForOpals;

      /// <summary>
      /// Set by SetData and read by OnSimulatorStart.
      /// </summary>
      private ObjectData[] _objectsForCreate;
      /// <summary>
      /// Inclusive iso cell bounds of all non-territory objects, used by RefreshTerritoryTiles.
      /// </summary>
      private Rect _fieldObjectRect;

      /// <summary>
      /// Camera start position. It stays at the origin in x and y unless a castle sets it.
      /// </summary>
      private Vector3 _cameraStartPosition;

      
      public BattleSimulation()
      {
      }

      /// <summary>
      /// Unity calls this when the component wakes. It resets the state flags and touch tracking
      /// before any creation.
      /// </summary>
      private void Awake()
      {
         _created = false;
         _isBattleStarted = false;
         _mediator = null; 
         _touchOnStart = CustomTouch.EMPTY;
         _touchLast = CustomTouch.EMPTY;
         _touchMoved = false;
         _touchHoldMode = false;
         _coroutineHoldTap = null;
      }

      /// <summary>
      /// The order of steps matters. The mediator update and both frame counters come first, so the
      /// log checker has loaded this frame's records before any event. Shots are resolved before
      /// CheckDamages, so hits that land this frame are applied this frame. UpdateUnits prunes dead
      /// units before towers look for targets. Per-object updates run even before the battle
      /// starts.
      /// </summary>
      public override void OnGameUpdate()
      {
         if (_created)
         {
            if (_mediator != null)
            {
               _mediator.OnSimulationUpdate();
            }
            _frame++;
            if (_logChecker != null)
            {
               _logChecker.OnFrameUpdate();
            }
            if (_isBattleStarted)
            {
               UpdateShots();
               CheckDamages();
               UpdateUnits();
               UpdateTowers();
               UpdateRuinSmoke();
            }
            foreach (BaseBuilding building in _buildings)
            {
               building.OnUpdate();
            }
            foreach (BaseUnit unit in _unitsInAction)
            {
               unit.OnUpdate();
            }
            // The count is read first, so shots added while shots update wait until the next
            // frame.
            int len = _shots.Count;
            for (int i = 0; i < len; i++)
            {
               _shots[i].OnGameUpdate();
            }
         }
      }

      /// <summary>
      /// Rebuilds the shot list from the shots that have not reached their target; reached shots
      /// are dropped after their effects. Reached shots other than FireShot and ScumExplosion put
      /// their damage into the cache. A mortar shot instead damages every ground unit within its
      /// area radius of the target's position. Shots created here through AddShot are appended to
      /// _shots during the loop, which rereads Count, so they are visited, found not yet reached
      /// and carried into the leftover list.
      /// </summary>
      public void UpdateShots()
      {
         List<BaseShot> shotsLeftover = new List<BaseShot>();
         for (int i = 0; i < _shots.Count; i++)
         {
            BaseShot shot = _shots[i];
            if (shot.targetReached)
            {
               if (!(shot is FireShot) && !(shot is ScumExplosion))
               {
                  if (shot is MortarShot)
                  {
                     List<BaseUnit> unitsInRange = GetUnitsNearPoint(new Vector2(shot.target.positionIso.x, shot.target.positionIso.y), (shot as MortarShot).attackAreaRadus);
                     foreach (BaseUnit unit in unitsInRange)
                     {
                        if (unit.libraryItem.unit.unitType == LibraryItemComponentUnit.UnitType.Ground)
                        {
                           AddDamage(shot.origin, unit, shot.damage);
                        }
                     }
                  }
                  else
                  {
                     AddDamage(shot.origin, shot.target, shot.damage);
                     // A spell shot's landing is reported once, because the shot is removed from
                     // _spellShots at the first report.
                     if (shot.origin is BaseSpell && _spellShots.Contains(shot))
                     {
                        _spellShots.Remove(shot);
                        _mediator.OnSpellFinish();
                     }
                  }
               }
            }
            else
            {
               shotsLeftover.Add(shot);
            }
            // A fire shot acts every frame it is in the list, whether or not it has reached its
            // target. It spawns a hit with final frame 10 on each unit in its radius that
            // TryToFireUnit accepts.
            if (shot is FireShot)
            {
               FireShot fireShot = shot as FireShot;
               if (fireShot.radius > 0)
               {
                  List<BaseUnit> unitsInRadius = GetUnitsNearPoint(fireShot.startPointIso, fireShot.radius);
                  foreach (BaseUnit unit in unitsInRadius)
                  {
                     if (fireShot.TryToFireUnit(unit))
                     {
                        AddShot(Singleton<EffectFactory>.Instance.GetShotWithFinalFrame(fireShot.origin.centerWorld, fireShot.origin, unit, fireShot.damage, 10));
                     }
                  }
               }
            }
            else if (shot is ScumExplosion)
            {
               // A scum explosion hits units, buildings and live fences in its radius. The
               // distance is truncated to whole cells and used as the final frame of the spawned
               // shot, so farther objects are hit later. Example: an object 3 cells across and 4
               // down is at distance 5 and gets a shot with final frame 5. An object at distance 0
               // is damaged at once. Fences in range are passed to the path finder for attack.
               ScumExplosion scumShot = shot as ScumExplosion;
               Vector2 originPoint = new Vector2(scumShot.origin.positionIso.x, scumShot.origin.positionIso.y);
               List<IFieldObject> unitsInRadius = GetObjectsInRadius(originPoint, scumShot.radius);
               foreach (IFieldObject fieldObject in unitsInRadius)
               {
                  int distance = (int)Mathf.Sqrt(MathUtil.SqrDistBetweenPointAndPoint(scumShot.origin.positionIso.x, scumShot.origin.positionIso.y, fieldObject.positionIso.x, fieldObject.positionIso.y));
                  if (distance > 0)
                  {
                      AddShot(Singleton<EffectFactory>.Instance.GetShotWithFinalFrame(scumShot.originPoint, scumShot.origin, fieldObject, scumShot.damage, distance));
                  }
                  else
                  {
                     AddDamage(scumShot.origin, fieldObject, scumShot.damage);
                  }
                  if (fieldObject is BuildingFence)
                  {
                     PathFinder.instance.SelectFenceForAttack(fieldObject as BuildingFence);
                  }
               }
            }
            // Visual effects only: the crater size and camera shake depend on the shot type.
            if (shot.targetReached)
            {
               if (shot is MortarShot)
               {
                  EffectController.instance.ShowEffectCrater3x3(shot.transform.position);
                  EffectController.instance.ShowSmallExplosionEffect(shot.transform.position);
                  Game.instance.CameraShaker.Shake(3f, 0.5f, 0.01f, 0.04f, 40f, 70f);
               }
               else if (shot is CannonShot || shot is LightningShot)
               {
                  EffectController.instance.ShowEffectCrater2x2(shot.transform.position);
                  EffectController.instance.ShowCannonCoreExplosionEffect(shot.transform.position);
                  Game.instance.CameraShaker.Shake(2f, 0.5f, 0.01f, 0.03f, 40f, 70f);
               }
               else if (shot is ScumExplosion)
               {
                  EffectController.instance.ShowEffectCrater5x5(shot.transform.position);
               }
            }
         }
         // Replaces the list, so reached shots are no longer updated.
         _shots = shotsLeftover;
      }

      /// <summary>
      /// Drains the cache and applies each target's summed damage once. Buildings go through
      /// DamageBuilding so the health totals stay right. A building that dies gets an explosion and
      /// leaves _buildings with its fire effects finished, and a fence also leaves the field and
      /// _fieldObjects. Units take the damage directly and the mediator is told. Every target that
      /// ends up dead is reported to the log checker with the summed damage.
      /// </summary>
      public void CheckDamages()
      {
         IFieldObject target;
         while (_damageCache.count > 0)
         {
            int damage = 0;
            target = _damageCache.Pop(out damage);
            if (target != null)
            {
               if (target is BaseBuilding)
               {
                  BaseBuilding building = target as BaseBuilding;
                  DamageBuilding(building, damage);
                  if (target.isDead)
                  {
                     EffectFactoryItem effectBigExplosion;
                     if (target is BuildingFence)
                     {
                        effectBigExplosion = EffectController.instance.ShowSmallExplosionEffect(building.positionWorld);
                     }
                     else
                     {
                        effectBigExplosion = EffectController.instance.ShowBigExplosionEffect(building.positionWorld);
                     }
                     // The effect is a Unity object, so this test also fails for a destroyed one.
                     if (effectBigExplosion)
                     {
                        _otherEffects.Push(effectBigExplosion);
                     }
                     if (_buildings.Contains(building))
                     {
                        _buildings.Remove(building);

                        if (_fireBuildings.ContainsKey(building.oid))
                        {
                           Stack<EffectFactoryItem> effects = _fireBuildings[building.oid];
                           while (effects.Count > 0)
                           {
                              effects.Pop().Finish();
                           }
                        }
                     }
                     if (building is BuildingFence)
                     {
                        // Fences are not in _buildings, so they are taken off the field here
                        // instead.
                        _field.RemoveBuilding(building, false);
                        _fieldObjects.Remove(building);
                     }
                  }
               }
               else if (target is BaseUnit)
               {
                  (target as BaseUnit).AddDamage(damage);
                  if (_mediator != null)
                  {
                     _mediator.OnUnitDamage(target as BaseUnit, damage);
                  }
               }
               if (target.isDead)
               {
                  if (_logChecker != null)
                  {
                      _logChecker.OnObjectDead(target, damage);
                  }
               }
            }
         }
      }
      
      /// <summary>
      /// Builds a new list of living units. Dead units go to AddKilledUnit and no longer update or
      /// count as targets. A living unit without an action picks its next target and action here.
      /// </summary>
      public void UpdateUnits()
      {
         List<BaseUnit> unitsFiltered = new List<BaseUnit>();
         foreach (BaseUnit unit in _unitsInAction)
         {
            if (!unit.isDead)
            {
               if (!unit.HasAction)
               {
                  FindNextTargetAndAttack(unit);
               }
               unitsFiltered.Add(unit);
            }
            else
            {
               AddKilledUnit(unit);
            }
         }
         _unitsInAction = unitsFiltered;
      }
      
      /// <summary>
      /// Only towers waiting for a target search. The target is assigned even when it is null; the
      /// attack and the log check follow only when a unit is found.
      /// </summary>
      public void UpdateTowers()
      {
         foreach (BaseBuilding building in _defendBuildings)
         {
            BuildingTower tower = building as BuildingTower;
            if (tower != null && !tower.isDead && tower.defendState == BuildingTower.DefendState.WaitForTarget)
            {
               BaseUnit target = FindTargetForTower(tower);
               tower.target = target;
               if (target != null)
               {
                  tower.AttackTarget();
                  if (_logChecker != null)
                  {
                     _logChecker.OnTowerFoundTarget(tower, target);
                  }
               }
            }
         }
      }
      
      /// <summary>
      /// Adds ruin effects to damaged buildings as their health falls. The wanted number of fire
      /// effects is 3 - ceil(ratio × 3): a ratio of 0.9 gives 0, 0.5 gives 1, 0.2 gives 2 and 0
      /// gives 3. At most one smoke and fire pair is added per building per frame. The fire goes on
      /// the building's stack so it can be finished with the building, while the smoke goes only on
      /// _otherEffects.
      /// </summary>
      public void UpdateRuinSmoke()
      {
         foreach (BaseBuilding building in _buildings)
         {
            if (building.healthRatio < 1)
            {
               Stack<EffectFactoryItem> smoke = null;
               if (_fireBuildings.ContainsKey(building.oid))
               {
                  smoke = _fireBuildings[building.oid];
               }
               else
               {
                  smoke = new Stack<EffectFactoryItem>();
                  _fireBuildings.Add(building.oid, smoke);
               }
               int count = 3 - Mathf.CeilToInt(building.healthRatio * 3);
               if (count > smoke.Count)
               {
                  EffectRuinSmoke effectRuinSmoke = EffectController.instance.ShowEffectRuinSmoke(building.positionIso, building.sizeX, building.sizeY);
                  _otherEffects.Push(effectRuinSmoke);
                  EffectFactoryItem effectRuinFire = EffectController.instance.ShowEffectRuinFire(building.positionIso, building.sizeX, building.sizeY);
                  smoke.Push(effectRuinFire);
               }
            }
         }
      }

      /// <summary>
      /// Must run once, before OnSimulatorStart, which clears the lists made here; a second call
      /// logs an error and changes nothing. It creates a child object holding a SpectatorGameField
      /// as the battle field.
      /// </summary>
      public void OnCreate()
      {
         if (_created)
         {
            Debug.LogError("Simulation is already created!");
            return;
         }

         _created = true;
         _isBattleStarted = false;

         GameObject go = new GameObject("GameField");
         go.transform.SetParent(gameObject.transform);
         _field = go.AddComponent<SpectatorGameField>();
         _field.OnCreate(GlobalParams.GAME_FIELD_SIZE_IN_ISO, 100);

         _allUnits = new List<BaseUnit>();
         _unitsInAction = new List<BaseUnit>();
         _killedUnits = new List<BaseUnit>();
         _unitsCorpses = new List<BaseUnit>();
         _buildings = new List<BaseBuilding>();
         _defendBuildings = new List<BaseBuilding>();
         _fireBuildings = new Dictionary<int, Stack<EffectFactoryItem>>();
         _otherEffects = new Stack<EffectFactoryItem>();
         _shots = new List<BaseShot>();
         _spellShots = new List<BaseShot>();
         _damageCache = new DamageCache();
         _cameraStartPosition = new Vector3(0, 0, GlobalParams.CAMERA_POSITION_Z);
      }

      /// <summary>
      /// Must come before OnSimulatorStart, which builds the field from this array.
      /// </summary>
      public void SetData(ObjectData[] objects)
      {
         _objectsForCreate = objects;
      }
      
      /// <summary>
      /// A mediator that is not an AbstractBattleMediator throws. Counters and lists are reset, and
      /// each non-territory object becomes a building on the field. Idle towers become defenders
      /// tied to this controller. Otherwise, storages add capacity and hp to their resource's
      /// totals, and a castle marks the castle alive and sets the camera start, with the last
      /// castle read winning. Fences are left out of the health totals, the counts and _buildings.
      /// The log checker is dropped and the frame reset, so a new battle needs BattleStart.
      /// </summary>
      public override void OnSimulatorStart(IMediator mediator)
      {
         _mediator = mediator as AbstractBattleMediator;
         if (_mediator != null)
         {
            this._mediator.OnSimulatorStart(this);
         }
         else
         {
            throw new UnityException("wrong mediator");
         }
         
         _isBattleStarted = false;

         _allBuildingsHealthFull = 0;
         _allBuildingsHealthCurr = 0;
         _numOfBuildings = 0;
         _numOfBuildingsMax = 0;
         _isCastleAlive = false;
         _coinsBuildingsTotalCapacity = 0;
         _foodBuildingsTotalCapacity = 0;
         _opalsBuildingsTotalCapacity = 0;
         _coinsBuildingsTotalFullHealth = 0;
         _foodBuildingsTotalFullHealth = 0;
         _opalsBuildingsTotalFullHealth = 0;
         _coinsBuildingsTotalCurrHealth = 0;
         _foodBuildingsTotalCurrHealth = 0;
         _opalsBuildingsTotalCurrHealth = 0;

         _storagesForCoins = new List<BaseBuilding>();
         _storagesForFood = new List<BaseBuilding>();
         _storagesForOpals = new List<BaseBuilding>();

         _allUnits.Clear();
         _unitsInAction.Clear();
         _killedUnits.Clear();
         _unitsCorpses.Clear();
         _buildings.Clear();
         _defendBuildings.Clear();
         _shots.Clear();

         _damageCache.Clear();

         _fieldObjects = new List<BaseBuilding>();
         BaseBuilding building;
         ObjectData data;
         bool inited = false;

         for (int i = 0; i < _objectsForCreate.Length; i++)
         {
            data = _objectsForCreate[i];
            if (data.territory)
            {
               continue;
            }
            building = _field.AddBuilding(data.libraryItem, data.oid, data.x, data.y, true);
            building.SetState(data.state, 0);
            _fieldObjects.Add(building);
            
            if (building is BuildingTower && data.state == BuildingState.Idle)
            {
               _defendBuildings.Add(building);
               (building as BuildingTower).SetBattleController(this);
            }
            else if (building.libraryItem.storage != null)
            {
               if (data.libraryItem.storage.productId == "coins")
               {
                  _coinsBuildingsTotalCapacity += data.libraryItem.storage.capacity;
                  _coinsBuildingsTotalFullHealth += building.hp;
                  _storagesForCoins.Add(building);
               }
               else if (data.libraryItem.storage.productId == "food")
               {
                  _foodBuildingsTotalCapacity += data.libraryItem.storage.capacity;
                  _foodBuildingsTotalFullHealth += building.hp;
                  _storagesForFood.Add(building);
               }
               else if (data.libraryItem.storage.productId == "opals")
               {
                  _opalsBuildingsTotalCapacity += data.libraryItem.storage.capacity;
                  _opalsBuildingsTotalFullHealth += building.hp;
                  _storagesForOpals.Add(building);
               }
            }
            else if (data.libraryItem.building.isCastle)
            {
               if (!_isCastleAlive)
               {
                  _isCastleAlive = true;
               }
               _cameraStartPosition = new Vector3(building.positionWorld.x, building.positionWorld.y, GlobalParams.CAMERA_POSITION_Z);
            }
            if (!(building is BuildingFence))
            {
               _allBuildingsHealthFull += building.hp;
               // Current health equals full health at start, so it is set to the running total
               // each time.
               _allBuildingsHealthCurr = _allBuildingsHealthFull;
               _numOfBuildingsMax++;
               _numOfBuildings++;
               _buildings.Add(building);
            }
            // The first object sets the rectangle and later objects widen it. The maxima are
            // inclusive cells: a building at x 10 with sizeX 3 gives xMax 12.
            if (inited)
            {
               if (_fieldObjectRect.xMin > data.x)
               {
                  _fieldObjectRect.xMin = data.x;
               }
               if (_fieldObjectRect.xMax < data.x + data.libraryItem.building.sizeX - 1)
               {
                  _fieldObjectRect.xMax = data.x + data.libraryItem.building.sizeX - 1;
               }
               if (_fieldObjectRect.yMin > data.y)
               {
                  _fieldObjectRect.yMin = data.y;
               }
               if (_fieldObjectRect.yMax < data.y + data.libraryItem.building.sizeY - 1)
               {
                  _fieldObjectRect.yMax = data.y + data.libraryItem.building.sizeY - 1;
               }
            }
            else
            {
               _fieldObjectRect.xMin = data.x;
               _fieldObjectRect.xMax = data.x + data.libraryItem.building.sizeX - 1;
               _fieldObjectRect.yMin = data.y;
               _fieldObjectRect.yMax = data.y + data.libraryItem.building.sizeY - 1;
               inited = true;
            }
            if (_mediator.Log != null)
            {
               _mediator.Log.AddBuilding(data);
            }
         }
         // Current storage health starts at full.
         _mediator.Statistics.SetStoragesCapacity(_coinsBuildingsTotalCapacity, _foodBuildingsTotalCapacity, _opalsBuildingsTotalCapacity);
         _coinsBuildingsTotalCurrHealth = _coinsBuildingsTotalFullHealth;
         _foodBuildingsTotalCurrHealth = _foodBuildingsTotalFullHealth;
         _opalsBuildingsTotalCurrHealth = _opalsBuildingsTotalFullHealth;

         _field.OnSimulationStart();
         _field.gridEnabled = true;
         _field.gridBuildingsEnabled = false;
         PathFinder.instance.Clear();

         _frame = 0;
         _logChecker = null;
      }

      /// <summary>
      /// Undoes OnSimulatorStart. It finishes every tracked effect, removes all created buildings
      /// from the field, and returns units to the GameFactory pool with their move callback
      /// cleared. It then kills pending shots and empties the cache. The mediator is told first and
      /// then dropped.
      /// </summary>
      public override void OnSimulatorStop()
      {
         if (_mediator != null)
         {
            _mediator.OnSimulatorStop();
         }

         _field.gridEnabled = false;
         _field.gridBuildingsEnabled = false;

         while (_otherEffects.Count > 0)
         {
            _otherEffects.Pop().Finish();
         }
         foreach (KeyValuePair<int, Stack<EffectFactoryItem>> effectEntry in _fireBuildings)
         {
            while (effectEntry.Value.Count > 0)
            {
               effectEntry.Value.Pop().Finish();
            }
         }
         _fireBuildings.Clear();
         
         foreach (BaseBuilding building in _fieldObjects)
         {
            if (building != null)
            {
               _field.RemoveBuilding(building, false);
            }
         }
         _fieldObjects.Clear();
         _fieldObjects = null;
         _buildings.Clear();
         _defendBuildings.Clear();
         foreach (BaseUnit unit in _allUnits)
         {
            unit.OnMoveUnit = null;
            Singleton<GameFactory>.Instance.PushUnit(unit);
         }
         _allUnits.Clear();
         _unitsInAction.Clear();
         _killedUnits.Clear();
         _unitsCorpses.Clear();
         foreach (BaseShot shot in _shots)
         {
            shot.Kill();
         }
         _shots.Clear();
         _damageCache.Clear();

         _mediator = null;
      }

      /// <summary>
      /// Opens territories on a 10-cell grid that covers the objects' bounds plus one step on each
      /// side. Example: bounds of x 23 to 47 give xMin floor(2.3)×10−10 = 10 and xMax
      /// floor(4.7)×10+10 = 50, so x runs 10, 20, 30, 40, 50. Ids count up from 1 with y varying
      /// fastest, and each territory is opened on both this field and the game's simulator.
      /// </summary>
      public void RefreshTerritoryTiles()
      {
         int territoryId = 0;
         int xMin = Mathf.FloorToInt((float)(_fieldObjectRect.xMin / 10)) * 10 - 10;
         int yMin = Mathf.FloorToInt((float)(_fieldObjectRect.yMin / 10)) * 10 - 10;
         int xMax = Mathf.FloorToInt((float)(_fieldObjectRect.xMax / 10)) * 10 + 10;
         int yMax = Mathf.FloorToInt((float)(_fieldObjectRect.yMax / 10)) * 10 + 10;
         for (int x = xMin; x <= xMax; x += 10)
         {
            for (int y = yMin; y <= yMax; y += 10)
            {
               _field.OpenTerritory(++territoryId, x, y);
               Game.instance.Simulator.OpenTerritory(x, y);
            }
         }
      }

      /// <summary>
      /// Starts a new gesture. It stores the start and last touch, clears the move and hold flags,
      /// starts the hold timer and resets the dispatch counter.
      /// </summary>
      public override void TouchBegan(CustomTouch touch)
      {
         _touchOnStart = touch;
         _touchLast = touch;
         _touchMoved = false;
         _touchHoldMode = false;
         _coroutineHoldTap = StartCoroutine(WaitForHoldTap());
         _multipleDispatchCounter = 0;
      }
      
      /// <summary>
      /// After 0.1 s without movement, the touch enters hold mode and taps at the last touch
      /// position every 0.2 s. This goes on until TouchEnded clears the flag or stops the
      /// coroutine. The world position is shifted by half a cell in iso space before it is
      /// converted to a cell.
      /// </summary>
      private IEnumerator WaitForHoldTap()
      {
         yield return new WaitForSeconds(0.1f);
         if (!_touchMoved)
         {
            WaitForSeconds wait = new WaitForSeconds(0.2f);
            _touchHoldMode = true;
            while (_touchHoldMode)
            {
               Vector3 positionWorld = _touchLast.positionWorld - IsoMath.isoToWorld2(0.5f, 0.5f);
               IsoPoint position = IsoMath.worldToIso2(positionWorld);
               _mediator.OnSimulationTap(position.x, position.y);
               yield return wait;
            }
         }
         if (_coroutineHoldTap != null)
         {
            _coroutineHoldTap = null;
         }
      }
      
      /// <summary>
      /// Ends hold mode and stops the timer. A touch that never moved also sends one tap at its
      /// start cell, and the start touch is then reset so that tap is not repeated. Two or more
      /// dispatches during the gesture are reported to missions.
      /// </summary>
      public override void TouchEnded(CustomTouch touch)
      {
         _touchHoldMode = false;
         _touchLast = touch;
         if (_coroutineHoldTap != null)
         {
            StopCoroutine(_coroutineHoldTap);
            _coroutineHoldTap = null;
         }
         if (_touchOnStart.fingerId > -1)
         {
            if (!_touchMoved)
            {
               Vector3 positionWorld = _touchOnStart.positionWorld - IsoMath.isoToWorld2(0.5f, 0.5f);
               IsoPoint position = IsoMath.worldToIso2(positionWorld);
               _mediator.OnSimulationTap(position.x, position.y);
               _touchOnStart = CustomTouch.EMPTY;
            }
         }
         if (_multipleDispatchCounter > 1)
         {
            Game.missions.OnDispatchMultiple(_multipleDispatchCounter);
         }
      }

      /// <summary>
      /// Only the finger that began the gesture counts. Once it strays more than 10 units on either
      /// axis from its start, the touch is marked as moved and stays so, which blocks hold mode and
      /// the end tap.
      /// </summary>
      public override void TouchMoved(CustomTouch touch)
      {
         _touchLast = touch;
         if (!_touchMoved && _touchOnStart.fingerId == touch.fingerId)
         {
            _touchMoved = Mathf.Abs(_touchOnStart.position.x - touch.position.x) > 10.0f || Mathf.Abs(_touchOnStart.position.y - touch.position.y) > 10.0f;
         }
      }

      /// <summary>
      /// True while hold mode is repeating taps.
      /// </summary>
      public override bool isTouchBusy { get { return _touchHoldMode; } }


      /// <summary>
      /// Only the first call does anything. The log checker is set up only when Game.instance.battleLogText
      /// holds text.
      /// </summary>
      public void BattleStart(int frame)
      {
         if (!_isBattleStarted)
         {
            _isBattleStarted = true;
            // The simulation frame takes the given value, and the log checker starts from the same
            // value, so both counters advance together.
            _frame = frame;

            foreach (BaseBuilding building in _defendBuildings)
            {
               (building as BuildingTower).Activate();
            }
            if (!string.IsNullOrEmpty(Game.instance.battleLogText))
            {
               _logChecker = new LogChecker(Game.instance.battleLogText, _frame);
            }
         }
      }

      /// <summary>
      /// Does nothing unless a battle is running. Units cancel their actions and go idle, and
      /// towers deactivate. Any log records not yet loaded are printed before the checker is
      /// dropped.
      /// </summary>
      public void BattleFinish()
      {
         if (_isBattleStarted)
         {
            _isBattleStarted = false;
            StopAllActions();
            if (_logChecker != null)
            {
               _logChecker.TraceRemainEntries();
            }
            _logChecker = null;
         }
      }
      
      public void FillStorages(int coins, int food)
      {
      }

      /// <summary>
      /// Takes a unit from the GameFactory pool, places it on the cell and gives it the caller's
      /// id, which is the id the log checker and the mediator use. Its movement is forwarded to the
      /// mediator through OnMoveUnit. The unit joins both the all-units list, used for cleanup, and
      /// the active list.
      /// </summary>
      public void DispatchUnit(LibraryItem libraryItem, int uid, int cellX, int cellY)
      {
         BaseUnit unit = Singleton<GameFactory>.Instance.PopUnit(libraryItem);
         unit.transform.SetParent(gameObject.transform, false);
         unit.GenerateRandomOffset();
         unit.OnMoveUnit = OnMoveUnit;
         unit.positionIso = new IsoPoint(cellX, cellY);
         unit.id = uid;
         _allUnits.Add(unit);
         _unitsInAction.Add(unit);
         
         _mediator.OnUnitDispatched(libraryItem, uid, cellX, cellY);
         _multipleDispatchCounter++;
         
         if (_logChecker != null)
         {
            _logChecker.OnDispatchUnit(unit);
         }
      }
      
      /// <summary>
      /// Uses the field's rule for where army units may be placed.
      /// </summary>
      public bool CanDispatchUnit(int x, int y)
      {
         return _field.CanDispatchArmyUnit(x, y);
      }

      /// <summary>
      /// Shots are parented to the simulation and checked against the log when they are created,
      /// not when they land.
      /// </summary>
      public void AddShot(BaseShot shot)
      {
         shot.transform.SetParent(transform, false);
         _shots.Add(shot);
         if (_logChecker != null)
         {
            _logChecker.OnShot(shot);
         }
      }

      /// <summary>
      /// Ignores null and dead targets. The damage goes into the frame's cache and is applied later
      /// in CheckDamages, so any hp read here is still the value at the start of the frame. Hits on
      /// production and storage buildings are recorded as resource damage, scaled by capacity over
      /// maximum hp.
      /// </summary>
      public void AddDamage(IFieldObject origin, IFieldObject target, int damage)
      {
         if (target != null && !target.isDead)
         {
            _damageCache.Add(target, damage);
            if (origin is BaseUnit && origin.libraryItem.mostParent.id == "mage_l01")
            {
               Vector3 startPoint = origin.positionWorld + (origin as BaseUnit).offsetWorld;
               EffectMagicAttack effectMagicAttack = EffectController.instance.ShowEffectMagicAttack(startPoint, target.centerWorld);
               _otherEffects.Push(effectMagicAttack);
            }
            if (target is BuildingProduction)
            {
               _mediator.Statistics.AddResourceDamageByUnit((target as BuildingProduction).productId, origin.libraryItem.id, (target as BuildingProduction).capacity / (target as BuildingProduction).hpMax * damage);
            }
            else if (target is BuildingStorage)
            {
               _mediator.Statistics.AddResourceDamageByUnit((target as BuildingStorage).productId, origin.libraryItem.id, (target as BuildingStorage).capacity / (target as BuildingStorage).hpMax * damage);
            }
            // When the frame's total on a building, including this hit, reaches its hp, a
            // destruction is logged with this hit's origin. Example: a building with 100 hp is hit
            // for 60 and then 50; the second hit brings the total to 110 and is the one logged.
            // Origins other than units and spells log oid 0.
            if (target is BaseBuilding)
            {
               int dmg = _damageCache.GetValueFor(target);
               if (dmg >= (target as BaseBuilding).hp)
               {
                  if (_mediator.Log != null)
                  {
                     int originOid = 0;
                     if (origin is BaseUnit)
                     {
                        originOid = (origin as BaseUnit).id;
                     }
                     else if (origin is BaseSpell)
                     {
                        originOid = (origin as BaseSpell).id;
                     }
                     _mediator.Log.BuildingDestroyed(originOid, (target as BaseBuilding).oid, target.libraryItem);
                  }
               }
            }
            if (_logChecker != null)
            {
               _logChecker.OnDamage(origin, target, damage);
            }
         }
      }

      /// <summary>
      /// The spell is a new object parented here and created with the current frame. A shot
      /// returned by CastAt is tracked so UpdateShots can tell the mediator when it lands.
      /// </summary>
      public void CastSpell(LibraryItem libraryItem, int x, int y, int id)
      {
         GameObject go = new GameObject("Spell");
         go.transform.SetParent(transform);
         BaseSpell spell = go.AddComponent<BaseSpell>();
         spell.OnCreate(libraryItem, _frame, id);
         BaseShot shot = spell.CastAt(new IsoPoint(x, y), this);
         if (shot != null)
         {
            _spellShots.Add(shot);
         }
         
         if (_logChecker != null)
         {
            _logChecker.OnCastSpell(id, libraryItem, x, y);
         }
      }

      /// <summary>
      /// Returns the active units whose iso distance from the point is within distance, with the
      /// bound inclusive.
      /// </summary>
      public List<BaseUnit> GetUnitsNearPoint(Vector2 pointIso, float distance)
      {
         List<BaseUnit> units = new List<BaseUnit>();
         string msg = pointIso.x + "," + pointIso.y + ";" + distance + ":";
         float unitDistance;
         foreach (BaseUnit unit in _unitsInAction)
         {
            unitDistance = Mathf.Sqrt(MathUtil.SqrDistBetweenPointAndPoint(pointIso.x, pointIso.y, unit.positionIso.x, unit.positionIso.y));
            msg += " | " + unitDistance + "," + unit.positionIso.x + "," + unit.positionIso.y;
            if (unitDistance <= distance)
            {
               units.Add(unit);
            }
         }
         return units;
      }

      /// <summary>
      /// Selects the building on the tapped cell, if there is one, and restarts a 3 s timer; a tap
      /// before it fires cancels it and starts it again.
      /// </summary>
      public void TapOnForbiddenZone(int x, int y)
      {
         if (_field != null)
         {
            BaseBuilding building = _field.GetBuildingAt(x, y);
            if (building != null)
            {
               _field.selectedObject = building;
            }
            if (IsInvoking("OnBuildingsGridShowTimeOut"))
            {
               CancelInvoke("OnBuildingsGridShowTimeOut");
            }
            Invoke("OnBuildingsGridShowTimeOut", 3.0f);
         }
      }

      /// <summary>
      /// Runs when the timer ends. It hides the buildings grid and clears the selection.
      /// </summary>
      private void OnBuildingsGridShowTimeOut()
      {
         if (_field != null)
         {
            if (_field.gridBuildingsEnabled)
            {
               _field.gridBuildingsEnabled = false;
            }
            _field.selectedObject = null;
         }
      }

      /// <summary>
      /// Collects units, buildings and live fences within radius of a cell. A building first passes
      /// a coarse test on its centre distance, widened by its size. It then needs an exact match,
      /// measured from the centre of its closest cell to the centre of the given cell. Fences,
      /// which are not in _buildings, are measured from their own position to the uncentred point,
      /// so no fence is listed twice.
      /// </summary>
      private List<IFieldObject> GetObjectsInRadius(Vector2 pointIso, int radius)
      {
         List<IFieldObject> objInRadius = new List<IFieldObject>();

         List<BaseUnit> units = GetUnitsNearPoint(pointIso, radius);
         foreach (BaseUnit unit in units)
         {
            objInRadius.Add(unit);
         }

         Vector2 center = new Vector2(pointIso.x + 0.5f, pointIso.y + 0.5f);
         Vector2 buildingPos = Vector2.zero;
         foreach (BaseBuilding building in _buildings)
         {
            buildingPos = building.centerIso;
            float distanceToCenter = Mathf.Sqrt(MathUtil.SqrDistBetweenPointAndPoint(buildingPos.x, buildingPos.y, center.x, center.y));
            if (distanceToCenter <= radius + 0.71f * building.sizeX)
            {
               Vector2 closestCell = _field.GetClosestCell(building, pointIso);
               closestCell.x += 0.5f;
               closestCell.y += 0.5f;
               distanceToCenter = (float)Mathf.Sqrt(MathUtil.SqrDistBetweenPointAndPoint(closestCell.x, closestCell.y, center.x, center.y));
               if (distanceToCenter <= radius)
               {
                  objInRadius.Add(building);
               }
            }
         }

         foreach (BaseBuilding building in _fieldObjects)
         {
            if (building is BuildingFence && !building.isDead)
            {
               if (Mathf.Sqrt(MathUtil.SqrDistBetweenPointAndPoint(building.positionIso.x, building.positionIso.y, pointIso.x, pointIso.y)) <= radius)
               {
                  objInRadius.Add(building);
               }
            }
         }
         return objInRadius;
      }

      public IFieldObject GetObjectAt(int x, int y)
      {
         return _field.GetBuildingAt(x, y);
      }
      
      /// <summary>
      /// Callback that DispatchUnit sets on each dispatched unit.
      /// </summary>
      private void OnMoveUnit(int id, Vector3 positionWorld)
      {
         _mediator.OnUnitMove(id, positionWorld);
      }

      /// <summary>
      /// Keeps the health totals in step with one building's hp. Its current hp is taken out of the
      /// totals, the damage is applied, and the new hp is added back if it survives. Example: a
      /// food storage with 400 hp hit for 150 takes 400 out and puts 250 back, a net drop of 150. A
      /// destroyed building adds nothing back, leaves the count, and resets the path finder cache.
      /// Buildings that are already dead are ignored.
      /// </summary>
      private void DamageBuilding(BaseBuilding building, int damage)
      {
         if (!building.isDead)
         {
            LibraryItem building_lib = building.libraryItem;
            if (building_lib.storage != null)
            {
               if (building_lib.storage.productId == "coins")
               {
                  _coinsBuildingsTotalCurrHealth -= building.hp;
               }
               else if (building_lib.storage.productId == "food")
               {
                  _foodBuildingsTotalCurrHealth -= building.hp;
               }
               else if (building_lib.storage.productId == "opals")
               {
                  _opalsBuildingsTotalCurrHealth -= building.hp;
               }
            }
            if (!(building is BuildingFence))
            {
               _allBuildingsHealthCurr -= building.hp;
            }
            building.AddDamage(damage);
            if (!building.isDead)
            {
               if (building_lib.storage != null)
               {
                  if (building_lib.storage.productId == "coins")
                  {
                     _coinsBuildingsTotalCurrHealth += building.hp;
                  }
                  else if (building_lib.storage.productId == "food")
                  {
                     _foodBuildingsTotalCurrHealth += building.hp;
                  }
                  else if (building_lib.storage.productId == "opals")
                  {
                     _opalsBuildingsTotalCurrHealth += building.hp;
                  }
               }
               if (!(building is BuildingFence))
               {
                  _allBuildingsHealthCurr += building.hp;
               }
            }
            else
            {
               if (!(building is BuildingFence))
               {
                  _numOfBuildings--;
               }
               _field.OnBuildingDestroy(building);
               PathFinder.instance.ResetCache();
            }
            // The castle flag drops as soon as any castle dies.
            if (_isCastleAlive && building.isDead && building.libraryItem.building.isCastle)
            {
               _isCastleAlive = false;
            }
            _mediator.OnBuildingDamage(building, damage);
         }
      }

      public int allBuildingsHealth { get { return _allBuildingsHealthCurr; } }
      public int allBuildingHealthMax { get { return _allBuildingsHealthFull; } }
      public int numOfBuildings { get { return _numOfBuildings; } }
      public int numOfBuildingsMax { get { return _numOfBuildingsMax; } }
      
      public bool isCastleAlive { get { return _isCastleAlive; } }
      
      /// <summary>
      /// Each ratio returns 0 when its full total is 0 or less, so a base without such buildings
      /// does not divide by zero.
      /// </summary>
      public float allBuildingsTotalHealthRatio
      {
         get
         {
            return _allBuildingsHealthFull <= 0 ? 0 : (float)_allBuildingsHealthCurr / _allBuildingsHealthFull;
         }
      }

      public float coinsBuildingsTotalHealthRatio
      {
         get
         {
            return _coinsBuildingsTotalFullHealth <= 0 ? 0 : (float)_coinsBuildingsTotalCurrHealth / _coinsBuildingsTotalFullHealth;
         }
      }

      public float foodBuildingTotalHealthRatio
      {
         get
         {
            return _foodBuildingsTotalFullHealth <= 0 ? 0 : (float)_foodBuildingsTotalCurrHealth / _foodBuildingsTotalFullHealth;
         }
      }
      
      public float opalsBuildingsTotalHeathRatio
      {
         get
         {
            return _opalsBuildingsTotalFullHealth <= 0 ? 0 : (float)_opalsBuildingsTotalCurrHealth / _opalsBuildingsTotalFullHealth;
         }
      }

      public long coinsBuildingsTotalCapacity { get { return _coinsBuildingsTotalCapacity; } }
      public long foodBuildingsTotalCapacity { get { return _foodBuildingsTotalCapacity; } }
      public long opalsBuildingTotalCapacity { get { return _opalsBuildingsTotalCapacity; } }
      
      /// <summary>
      /// Keeps the current target while it is alive and within the tower's ring. The ring runs from
      /// minRadius to maxRadius, both inclusive, measured from the tower centre to the unit centre
      /// plus its offset. Otherwise it picks the closest unit in the ring, which may be null.
      /// </summary>
      private BaseUnit FindTargetForTower(BuildingTower tower)
      {
         BaseUnit target = null;
         Vector2 towerPos = tower.centerIso;
         string msg = towerPos.x + "," + towerPos.y + ";" + tower.oid;
         if (tower.target != null && tower.target is BaseUnit)
         {
            target = tower.target as BaseUnit;
            if (!target.isDead)
            {
               Vector2 posTarget = target.centerIso + target.offsetIso;
               float dist = Mathf.Sqrt(MathUtil.SqrDistBetweenPointAndPoint(towerPos.x, towerPos.y, posTarget.x, posTarget.y));
               msg += "|" + posTarget.x + "," + posTarget.y + "," + dist;
               if (dist >= tower.minRadius && dist <= tower.maxRadius)
               {
                  return target;
               }
               else
               {
                  target = null;
               }
            }
         }
         target = FindClosestUnitInRange(towerPos, tower.minRadius, tower.maxRadius, tower.targetUnitType);
         return target;
      }

      /// <summary>
      /// A unit qualifies when it is alive and all of its unit type bits are set in unitType.
      /// distanceMin starts above maxRange, so the first unit in range is taken. Later units
      /// replace it only when strictly closer, so ties keep the earlier unit.
      /// </summary>
      private BaseUnit FindClosestUnitInRange(Vector2 positionIso, int minRange, int maxRange, LibraryItemComponentUnit.UnitType unitType)
      {
         BaseUnit target = null;
         float distanceMin = maxRange + 1;
         foreach (BaseUnit unit in _unitsInAction)
         {
            if (!unit.isDead && (unitType & unit.unitType) == unit.unitType)
            {
               Vector3 posTarget = unit.centerIso + unit.offsetIso;
               float dist = Mathf.Sqrt(MathUtil.SqrDistBetweenPointAndPoint(positionIso.x, positionIso.y, posTarget.x, posTarget.y));
               if (dist >= minRange && dist <= maxRange)
               {
                  if (dist < distanceMin || target == null)
                  {
                     target = unit;
                     distanceMin = dist;
                  }
               }
            }
         }
         return target;
      }

      /// <summary>
      /// A unit retargets when it has no target, its target is out of date, or the target building
      /// is dead. With a valid target it attacks if it can; otherwise it follows a path to the
      /// target, and spiders get their own run action. An empty path logs an error and starts no
      /// action here, so UpdateUnits calls this again next frame while the unit has none. Without a
      /// target the unit gets peaceful random actions. Every call is checked against the log.
      /// </summary>
      private void FindNextTargetAndAttack(BaseUnit unit)
      {
         if (unit.target == null || unit.target.outOfDate || unit.target.building.isDead)
         {
            unit.target = _field.FindClosestTargetForUnit(unit.positionIso, unit.libraryItem.unit.targetType);
         }

         BaseUnitAction nextAction = null;
         if (unit.target != null && !unit.target.outOfDate)
         {
            if (unit.CanAttackTarget())
            {
               nextAction = new UnitAttackTargetAction(unit);
               (nextAction as UnitAttackTargetAction).SetBattleController(this);
               unit.StartAction(nextAction);
            }
            else
            {
               PathID path = PathFinder.instance.FindPathForUnit(unit, _field);
               if (!path.Equals(PathID.EMPTY))
               {
                  if (unit.libraryItem.mostParent.id == "spider_l01")
                  {
                     nextAction = new SpiderRunAlongPathAction(unit, path, _field);
                     if (!unit.HasAction)
                     {
                        unit.StartAction(nextAction);
                     }
                  }
                  else
                  {
                     unit.StartAction(new UnitRunAlongPathAction(unit, path));
                  }
               }
               else
               {
                  Debug.LogError("!");
               }
            }
         }
         else
         {
            unit.StartAction(new UnitRandomPeacefulActions(unit, _field));
         }
         
         if (_logChecker != null)
         {
            _logChecker.OnUnitGo(unit);
         }
      }

      /// <summary>
      /// Every dead unit is recorded, but at most three corpses are kept per cell.
      /// </summary>
      private void AddKilledUnit(BaseUnit unit)
      {
         _killedUnits.Add(unit);
         int count = 0;
         foreach (BaseUnit unitCorpse in _unitsCorpses)
         {
            if (unitCorpse.positionIso.x == unit.positionIso.x &&
                unitCorpse.positionIso.y == unit.positionIso.y)
            {
               count++;
            }
         }
         if (count < 3)
         {
            _unitsCorpses.Add(unit);
         }
      }

      /// <summary>
      /// Used by BattleFinish. Only towers in _defendBuildings are deactivated.
      /// </summary>
      private void StopAllActions()
      {
         foreach (BaseUnit unit in _unitsInAction)
         {
            unit.CancelCurrentAction();
            unit.state = UnitState.Idle;
         }
         foreach (BaseBuilding building in _defendBuildings)
         {
            if (building is BuildingTower)
            {
               (building as BuildingTower).Deactivate();
            }
         }
      }

      /// <summary>
      /// Plays two particle effects at the building's centre, parented to the field so they sit in
      /// field space.
      /// </summary>
      private void ShowRobberyParticles(BaseBuilding building)
      {
         Transform parent = _field.transform;
         Vector3 pos = IsoMath.isoToWorld(new Vector3(building.positionIso.x + building.isoRect.width / 2, building.positionIso.y + building.isoRect.height / 2));
         
         EffectFactoryItem effectCoinsCollected = Singleton<EffectFactory>.Instance.GetCollectCoinsEffect();
         effectCoinsCollected.transform.SetParent(parent);
         effectCoinsCollected.transform.localPosition = pos;
         ParticleSystem ps = effectCoinsCollected.gameObject.GetComponent<ParticleSystem>();
         ps.Play();
         
         EffectFactoryItem effectLinesGlow = Singleton<EffectFactory>.Instance.GetLinesGlowEffect();
         effectLinesGlow.transform.SetParent(parent);
         effectLinesGlow.transform.localPosition = pos;
         ps = effectLinesGlow.gameObject.GetComponent<ParticleSystem>();
         ps.Play();
      }

      public override Vector3 cameraStartPosition { get { return _cameraStartPosition; } }

      public override IMediator mediator{ get { return _mediator; } }
   }
}
