/*
 * Base class for a loading step with a small state machine. Start moves Initial to Started and
 * calls OnStart; from Started the step ends in Done, Error or Canceled, each calling its matching
 * hook. Every transition method throws unless the state it expects is current. Derived classes use
 * the protected helpers to turn the server's pipe-separated object strings and profile JSON into
 * data objects. progressCheckDelay tells a poller how long to wait between updates.
 */
using System;

using LitJson;

using Utils.JSON;
using Library;

namespace Loader.Processes
{
    public abstract class Process
    {
        public delegate void ProcessDone(Process process);

        public enum ProcessState
        {
            Initial,
            Started,
            Done,
            Canceled,
            Warning,
            Error
        }

        /// <summary>
        /// Raised by Done after OnDone; Error and Cancel do not raise it.
        /// </summary>
        public event ProcessDone OnProcessDone;

        protected const char OBJECT_SEPARATOR = '|';

        private readonly float _weight;
        /// <summary>
        /// Returned by progressCheckDelay; it is 0 by default, which makes ProcessQueue check again
        /// on the next frame.
        /// </summary>
        protected float m_ProcessListenerResposeDelay;

        protected Process(float weight = 1)
        {
            State = ProcessState.Initial;
            Progress = 0;
            _weight = weight;
            m_ProcessListenerResposeDelay = 0f;
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnCancel()
        {
        }

        public virtual void OnDone()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnError()
        {
        }

        public ProcessState State { get; set; }
        public float Progress { get; set; }

        public virtual string Name
        {
            get { return "Unnamed process"; }
        }

        public virtual float Weight
        {
            get { return _weight; }
        }

        /// <summary>
        /// Weight 1 gives 50, so a step that adds 1/ProgressSpeed of the remaining progress per
        /// update moves 2% of the gap each time; larger weights move more slowly.
        /// </summary>
        protected float ProgressSpeed
        {
            get { return Weight*50f; }
        }

        public void Start()
        {
            if (State != ProcessState.Initial)
                throw new Exception("Incorrect process state");

            // State changes before OnStart so that an OnStart finishing synchronously can call
            // Done or Error, both of which require Started.
            State = ProcessState.Started;

            OnStart();
        }

        public void Cancel()
        {
            if (State != ProcessState.Started)
                throw new Exception("Incorrect process state");

            State = ProcessState.Canceled;

            OnCancel();
        }

        public void Update()
        {
            // Update only dispatches to OnUpdate and never changes state itself.
            if (State != ProcessState.Started)
                throw new Exception("Incorrect process state");

            OnUpdate();
        }

        public void Done()
        {
            if (State != ProcessState.Started)
                throw new Exception("Incorrect process state");

            State = ProcessState.Done;

            OnDone();

            if (OnProcessDone != null)
                OnProcessDone(this);
        }

        public void Error()
        {
            if (State != ProcessState.Started)
                throw new Exception("Incorrect process state");

            State = ProcessState.Error;

            OnError();
        }

        public virtual bool isDone
        {
            get { return State == ProcessState.Done; }
        }

        public virtual bool cancelled
        {
            get { return State == ProcessState.Canceled; }
        }

        public virtual bool hasError
        {
            get { return State == ProcessState.Error; }
        }

        public virtual float progressCheckDelay {
            get { return m_ProcessListenerResposeDelay; }
        }

        /// <summary>
        /// Only string-encoded objects are supported; any other JSON kind throws.
        /// </summary>
        protected ObjectData CreateObjectData(int objectId, JsonData data, LibraryContainer library)
        {
            if (data.IsString)
            {
                return CreateObjectData(objectId, (string) data, library);
            }

            throw new Exception("Unsupported object data format");
        }

        /// <summary>
        /// Expects "catalogId|x|y|stateId|endTime" with an optional sixth upgrade level, so
        /// "c1|3|4|1|500" gives x 3, y 4, state 1, end time 500 and level 0. Fewer than five fields
        /// or an unknown catalog id throws, and non-numeric fields make int.Parse throw.
        /// </summary>
        protected ObjectData CreateObjectData(int objectId, string data, LibraryContainer library)
        {
            string[] dataValues = data.Split(OBJECT_SEPARATOR);
            string catalogId = string.Empty;
            LibraryItem catalogItem = null;
            int x = 0;
            int y = 0;
            int stateId = 0;
            BuildingState state = BuildingState.Idle;
            int endDateTime = 0;
            int upgradedLevel = 0;

            if (dataValues.Length <= 4)
                throw new Exception("Incorrecrt object parameters count");

            catalogId = dataValues[0];
            catalogItem = library.GetItemById(catalogId);

            if (null == catalogItem)
                throw new Exception("Unknown library item id");

            x = int.Parse(dataValues[1]);
            y = int.Parse(dataValues[2]);
            stateId = int.Parse(dataValues[3]);
            endDateTime = int.Parse(dataValues[4]);

            if (dataValues.Length > 5)
            {
                upgradedLevel = int.Parse(dataValues[5]);
            }

            state = (BuildingState) stateId;

            // The last argument is true only when the catalog item is an OpenTerritory.
            return new ObjectData(objectId, catalogItem, x, y, state, endDateTime, upgradedLevel,
                catalogItem.type == LibraryItem.Type.OpenTerritory);
        }

        /// <summary>
        /// A JSON array uses each element's index as the object id, and a JSON object parses its
        /// keys as ids; anything else throws. PlayerDataLoadProcess overrides this to accept only
        /// the object form.
        /// </summary>
        protected virtual ObjectData[] ParseObjects(JsonData objects)
        {
            LibraryContainer library = LibraryContainer.instance;
            ObjectData[] objectsData;

            //Массив объектов
            if (objects.IsArray)
            {
                objectsData = new ObjectData[objects.Count];
                for (int index = 0; index < objects.Count; index++)
                {
                    objectsData[index] = CreateObjectData(index, objects[index], library);
                }
            }
            //Словарь объектов
            else if (objects.IsObject)
            {
                int index = 0;
                objectsData = new ObjectData[objects.Keys.Count];
                foreach (string key in objects.Keys)
                {
                    objectsData[index++] = CreateObjectData(int.Parse(key), objects[key], library);
                }
            }
            else
            {
                throw new Exception("Uknown objects data type");
            }

            return objectsData;
        }

        /// <summary>
        /// Missing fields fall back to empty strings or 0 through the JSONHelper defaults; unit and
        /// spell upgrades share one string format.
        /// </summary>
        protected ProfileData ParseProfileData(JsonData data)
        {
            return new ProfileData(
                JSONHelper.GetStringParamAuto(data, "id", string.Empty),
                JSONHelper.GetLongParamAuto(data, "real", 0),
                JSONHelper.GetLongParamAuto(data, "coins", 0),
                JSONHelper.GetLongParamAuto(data, "food", 0),
                JSONHelper.GetLongParamAuto(data, "opals", 0),
                JSONHelper.GetLongParamAuto(data, "mana", 0),
                JSONHelper.GetLongParamAuto(data, "morale", 0),
                JSONHelper.GetIntParamAuto(data, "level", 0),
                JSONHelper.GetLongParamAuto(data, "xp", 0),
                JSONHelper.GetStringParamAuto(data, "title", string.Empty),
                JSONHelper.GetIntParamAuto(data, "army_size", 0),
                ParseShieldData(JSONHelper.GetStringParamAuto(data, "shield", string.Empty)),
                ParseUnitUpgradeData(JSONHelper.GetStringParamAuto(data, "unit_upgrade", string.Empty)),
                ParseUnitUpgradeData(JSONHelper.GetStringParamAuto(data, "spell_upgrade", string.Empty))
            );
        }

        /// <summary>
        /// Expects "timeLeft|shieldId": "120|2" gives shield 2 with 120 left. An unknown id falls
        /// back to shield 0, and an empty string or any other field count gives shield 0 with 0
        /// time left.
        /// </summary>
        protected ShieldData ParseShieldData(string shieldDataString)
        {
            if (!string.IsNullOrEmpty(shieldDataString))
            {
                string[] parametersString = shieldDataString.Split('|');
                if (parametersString != null && parametersString.Length == 2)
                {
                    int timeLeft = int.Parse(parametersString[0]);
                    int id = int.Parse(parametersString[1]);
                    Shield shield = Shield.GetShieldById(id);

                    if( shield == null )
                    {
                        shield = Shield.GetShieldById( 0 );
                    }

                    return new ShieldData(shield, timeLeft);
                }
            }
            return new ShieldData(Shield.GetShieldById(0), 0);
        }

        /// <summary>
        /// Expects "unitId|level" with an optional completion flag: "u1|2|1" gives level 2,
        /// complete, while a missing third field or any value other than 1 means incomplete. Empty
        /// input or a single field returns null.
        /// </summary>
        protected UnitUpgradeData ParseUnitUpgradeData(string unitUpgradeDataString)
        {
            LibraryContainer library = LibraryContainer.instance;

            if (!string.IsNullOrEmpty(unitUpgradeDataString))
            {
                string[] parametersString = unitUpgradeDataString.Split('|');
                if (parametersString != null && parametersString.Length >= 2)
                {
                    LibraryItem unit = library.GetItemById(parametersString[0]);
                    Boolean isComplete = parametersString.Length >= 3 && int.Parse(parametersString[2]) == 1;
                    return new UnitUpgradeData(unit, int.Parse(parametersString[1]), isComplete);
                }
            }
            return null;
        }
    }
}
