/*
 * Holds buildings, unit counts and unit queues parsed from LitJson data, with each setter filling
 * one part and the properties returning what was stored. Objects are pipe-separated strings keyed
 * by oid, and units are counts keyed by library id. Queues arrive as flat oid:field keys that are
 * grouped back into one queue per oid. Malformed numbers make int.Parse or uint.Parse throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

public class SimContainerData
{
    public class SimContainerObject
    {
        public int oid { get; private set; }
        public string id { get; private set; }
        public int x { get; private set; }
        public int y { get; private set; }
        public BuildingState state { get; private set; }
        public uint operationTime { get; private set; }
        /// <summary>
        /// Time left to finish building or upgrading, or 0 when the sixth field is absent.
        /// </summary>
        public int remain { get; private set; }

        public SimContainerObject(int oid, string id, int x, int y, BuildingState state, uint operationTime, int remain)
        {
            this.oid = oid;
            this.id = id;
            this.x = x;
            this.y = y;
            this.state = state;
            this.operationTime = operationTime;
            this.remain = remain;
        }
    }

    public class SimContainerUnit
    {
        public string libId { get; private set; }
        public int count { get; private set; }

        public SimContainerUnit(string libId, int count)
        {
            this.libId = libId;
            this.count = count;
        }
    }

    /// <summary>
    /// Read-only view of one oid's unit queue as assembled by SetUnitsQueueData.
    /// </summary>
    public interface IUnitsQueue
    {
        int oid { get; }
        uint operationTime { get; }
        string[] order { get; }

        int GetCountByUnitId(string id);
    }

    private class UnitsQueueObject : IUnitsQueue
    {
        public int oid { get; private set; }
        public uint operationTime { get; private set; }
        public string[] order { get; private set; }
        private Dictionary<string, int> _countsOfUnits;

        public UnitsQueueObject(int oid)
        {
            this.oid = oid;

            _countsOfUnits = new Dictionary<string, int>();
        }

        public void SetOperationTime(uint time)
        {
            operationTime = time;
        }

        /// <summary>
        /// Keeps the previous order when data is empty or its first comma-separated entry is empty,
        /// as in ",a". If no order was set before, it stays null, and SetUnitsQueueData relies on
        /// that null to drop the queue.
        /// </summary>
        public void SetUnitsOrder(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                string[] orderData = data.Split(',');
                if (!string.IsNullOrEmpty(orderData[0]))
                {
                    order = orderData;
                }
            }
        }

        /// <summary>
        /// Repeated ids add up, so a unit id seen twice sums its counts.
        /// </summary>
        public void AddCountOfUnit(string id, int count)
        {
            if (_countsOfUnits.ContainsKey(id))
            {
                _countsOfUnits[id] += count;
            }
            else
            {
                _countsOfUnits[id] = count;
            }
        }

        /// <summary>
        /// Absent ids count as 0.
        /// </summary>
        public int GetCountByUnitId(string id)
        {
            if (_countsOfUnits.ContainsKey(id))
            {
                return _countsOfUnits[id];
            }
            return 0;
        }
    }

    SimContainerObject[] _objectsReady;
    SimContainerObject[] _objectsUnderConstruction;

    SimContainerUnit[] _units;

    Dictionary<int, IUnitsQueue> _queuesByOids;

    public SimContainerData()
    {

    }

    /// <summary>
    /// Each key is an oid and each value a string id|x|y|state|operationTime, with an optional
    /// sixth field remain. Example: key 17 with value x1|5|8|3|120|40 gives an Upgrading object
    /// with operationTime 120 and remain 40, which goes to the under-construction list.
    /// </summary>
    public void SetObjectsData(JsonData data)
    {
        if (data != null && data.IsObject && data.Count > 0)
        {
            _objectsReady = new SimContainerObject[data.Count];
            var objectsReady = new List<SimContainerObject>();
            var objectsUnderConstruction = new List<SimContainerObject>();

            int oid, x, y;
            string id;
            BuildingState state;
            uint operationTime;
            ICollection<string> keys = data.Keys;
            foreach (string key in keys)
            {
                // Entries that are not strings, or that carry a state outside 1 to 4, are logged
                // and skipped rather than stopping the loop.
                if (!data[key].IsString)
                {
                    UnityEngine.Debug.LogError("Object is not string");
                    continue;
                }

                oid = int.Parse(key);
                string objectStrData = data[key].ToString();
                string[] objectData = objectStrData.Split('|');
                id = objectData[0];
                x = int.Parse(objectData[1]);
                y = int.Parse(objectData[2]);

                int stateId = int.Parse(objectData[3]);
                if (stateId == 1) // Not interactive
                {
                    state = BuildingState.Building;
                }
                else if (stateId == 2) // Interactive
                {
                    state = BuildingState.Idle;
                }
                else if (stateId == 3) // Upgrading
                {
                    state = BuildingState.Upgrading;
                }
                else if (stateId == 4) // Destroyed
                {
                    state = BuildingState.Destroyed;
                }
                else
                {
                    UnityEngine.Debug.LogError("Unknow state of object");
                    continue;
                }

                operationTime = uint.Parse(objectData[4]);

                // State не может быть оставленым 1 (Not interactive) в двух случаях:
                //      1. Постройка нового объекта (на клиенте этот объект уже должен быть создан)
                //      2. Апгрейд - уже созданного объекта
                // В обоих случаях операция невыполнена в полном объеме
                // И количество оствашегося времени на "завершение" операции лежит в следующем параметре
                //      - objData[5]

                int remain = 0;
                if (objectData.Length > 5)
                {
                    remain = int.Parse(objectData[5]);
                }

                var simObject = new SimContainerObject(oid, id, x, y, state, operationTime, remain);
                // Building and Upgrading go to the under-construction list; Idle and Destroyed go
                // to the ready list.
                if (state == BuildingState.Building || state == BuildingState.Upgrading)
                {
                    objectsUnderConstruction.Add(simObject);
                }
                else
                {
                    objectsReady.Add(simObject);
                }
            }

            _objectsReady = objectsReady.ToArray();
            _objectsUnderConstruction = objectsUnderConstruction.ToArray();
        }
        else
        {
            // With null or empty data the ready list becomes empty, while the under-construction
            // array keeps its previous value.
            _objectsReady = new SimContainerObject[0];
        }
    }

    /// <summary>
    /// Each key is a unit library id and each value its count, parsed from the value's text.
    /// </summary>
    public void SetUnitsData(JsonData data)
    {
        if (data != null && data != null && data.Count > 0)
        {
            var units = new List<SimContainerUnit>();

            ICollection<string> keys = data.Keys;
            foreach (string key in keys)
            {
                string objectData = data[key].ToString();
                units.Add(new SimContainerUnit(key, int.Parse(objectData)));
            }

            _units = units.ToArray();
        }
        else
        {
            _units = new SimContainerUnit[0];
        }
    }

    /// <summary>
    /// Keys look like oid:field. A field of time sets the operation time, order sets the
    /// comma-separated order, and any other field is a unit id whose count is added when positive.
    /// Example: 12:time = 300, 12:order = a,b, 12:a = 2 and 12:b = 0 give queue 12 with time 300,
    /// order a,b and a count of 2 for a, while b reads as 0.
    /// </summary>
    public void SetUnitsQueueData(JsonData data)
    {
        if (data != null && data.IsObject && data.Count > 0)
        {
            int oid;
            string objectStrData;
            UnitsQueueObject queue;

            List<int> deleteList = new List<int>();

            // The dictionary is rebuilt only for non-empty input; null or empty data keeps the
            // previous one.
            _queuesByOids = new Dictionary<int, IUnitsQueue>();
            foreach (string key in data.Keys)
            {
                objectStrData = data[key].ToString();

                string[] fieldData = key.Split(':');
                // Keys without a colon are ignored.
                if (fieldData.Length > 1)
                {
                    oid = int.Parse(fieldData[0]);

                    if (!_queuesByOids.ContainsKey(oid))
                    {
                        queue = new UnitsQueueObject(oid);
                        _queuesByOids.Add(oid, queue);
                    }
                    else
                    {
                        queue = _queuesByOids[oid] as UnitsQueueObject;
                    }

                    if (fieldData[1] == "time")
                    {
                        queue.SetOperationTime(uint.Parse(objectStrData));
                    }
                    else if (fieldData[1] == "order")
                    {
                        queue.SetUnitsOrder(objectStrData);
                        if (queue.order == null) 
                        {
                            // Queues whose order key yielded no order are removed only after every
                            // key is read. Removing them inside the loop would let a later key for
                            // the same oid create the queue again.
                            deleteList.Add(queue.oid);
                        }
                    }
                    else
                    {
                        if (int.Parse(objectStrData) > 0)
                        {
                            queue.AddCountOfUnit(fieldData[1], int.Parse(objectStrData));
                        }
                    }   
                }
            }

            foreach (int delOid in deleteList) 
            {
                if (_queuesByOids.ContainsKey(delOid))
                    _queuesByOids.Remove(delOid);
            }

            // An empty result is stored as null rather than as an empty dictionary.
            if (_queuesByOids.Count == 0)
            {
                _queuesByOids = null;
            }
        }
    }

    public SimContainerObject[] objectsReady { get { return _objectsReady; } }
    public SimContainerObject[] objectsUnderConstruction { get { return _objectsUnderConstruction; } }

    public SimContainerUnit[] units { get { return _units; } }

    public Dictionary<int, IUnitsQueue> queuesByOids { get { return _queuesByOids; } }
}
