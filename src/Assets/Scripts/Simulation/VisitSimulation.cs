using Assets.Scripts.Simulation.Abstract;
using UnityEngine;

namespace Assets.Scripts.Simulation
{
    /// <summary>
    /// A friend's village, shown read-only during a visit: its territories and buildings are laid
    /// out on a field of the home's size as the server sent them. Nothing works, is collected or
    /// can be moved; touches only pan the camera.
    /// </summary>
    public class VisitSimulation : AbstractSimulation
    {
        private GameField _field;
        private VisitMediator _mediator;
        private ObjectData[] _objects;
        private Vector3 _cameraStartPosition;

        /// <summary>
        /// Call once to build the field.
        /// </summary>
        public void OnCreate()
        {
            var go = new GameObject("GameField");
            go.transform.SetParent(gameObject.transform);
            _field = go.AddComponent<GameField>();
            _field.OnCreate(GlobalParams.GAME_FIELD_SIZE_IN_ISO, 200);
            _objects = new ObjectData[0];
            _cameraStartPosition = new Vector3(0, 0, GlobalParams.CAMERA_POSITION_Z);
        }

        public void SetData(ObjectData[] objects)
        {
            _objects = objects ?? new ObjectData[0];
        }

        public override void OnSimulatorStart(IMediator mediator)
        {
            _mediator = mediator as VisitMediator;
            if (_mediator == null)
            {
                throw new UnityException("wrong mediator");
            }
            _mediator.OnSimulatorStart(this);

            // The camera starts over the castle, as at home.
            _cameraStartPosition = new Vector3(0, 0, GlobalParams.CAMERA_POSITION_Z);
            foreach (ObjectData data in _objects)
            {
                if (data.territory)
                {
                    _field.OpenTerritory(data.oid, data.x, data.y);
                    continue;
                }
                BaseBuilding building = _field.AddBuilding(data.libraryItem, data.oid, data.x, data.y);
                building.SetState(data.state, data.operationTime);
                if (data.libraryItem.building.isCastle)
                {
                    _cameraStartPosition = new Vector3(building.positionWorld.x, building.positionWorld.y, GlobalParams.CAMERA_POSITION_Z);
                }
            }

            _field.OnSimulationStart();
            _field.gridEnabled = false;
            _field.gridBuildingsEnabled = false;
        }

        /// <summary>
        /// Returns the friend's buildings and territories to the factory.
        /// </summary>
        public override void OnSimulatorStop()
        {
            if (_mediator != null)
            {
                _mediator.OnSimulatorStop();
            }
            _field.Reset();
            _objects = new ObjectData[0];
            _mediator = null;
        }

        /// <summary>
        /// Opens the friend's territories on the field and on the background.
        /// </summary>
        public void RefreshTerritoryTiles()
        {
            foreach (ObjectData data in _objects)
            {
                if (data.territory)
                {
                    _field.OpenTerritory(data.oid, data.x, data.y);
                    Game.instance.Simulator.OpenTerritory(data.x, data.y);
                }
            }
        }

        public override void OnGameUpdate()
        {
        }

        public override void TouchBegan(CustomTouch touch)
        {
        }

        public override void TouchEnded(CustomTouch touch)
        {
        }

        public override void TouchMoved(CustomTouch touch)
        {
        }

        public override bool isTouchBusy
        {
            get { return false; }
        }

        public override Vector3 cameraStartPosition
        {
            get { return _cameraStartPosition; }
        }

        public override IMediator mediator
        {
            get { return _mediator; }
        }
    }
}
