using System.Collections.Generic;
using Library;
using UnityEngine;

/// <summary>
/// The iso field the simulations put buildings on. The inner field (0..sizeIn-1 on both axes) is
/// split into 10x10 territories and holds the buildings; the outer field adds a ring of
/// (sizeOut - sizeIn) / 2 cells around it. Each cell knows the building whose footprint covers it.
/// A building can be placed where its whole footprint lies on opened territory and on cells no
/// other building covers.
/// </summary>
public class GameField : MonoBehaviour
{
    /// <summary>
    /// Cell occupancy of the outer field.
    /// </summary>
    public class Grid
    {
        public readonly int sizeIn;
        public readonly int sizeOut;
        private readonly int _ring;
        private readonly BaseBuilding[] _cells;

        public Grid(int sizeIn, int sizeOut)
        {
            this.sizeIn = sizeIn;
            this.sizeOut = Mathf.Max(sizeIn, sizeOut);
            _ring = (this.sizeOut - sizeIn) / 2;
            _cells = new BaseBuilding[this.sizeOut * this.sizeOut];
        }

        public bool IsInner(int x, int y)
        {
            return x >= 0 && y >= 0 && x < sizeIn && y < sizeIn;
        }

        public bool IsOuter(int x, int y)
        {
            return x >= -_ring && y >= -_ring && x < sizeIn + _ring && y < sizeIn + _ring;
        }

        public BaseBuilding this[int x, int y]
        {
            get { return IsOuter(x, y) ? _cells[x + _ring + (y + _ring) * sizeOut] : null; }
            set
            {
                if (IsOuter(x, y))
                {
                    _cells[x + _ring + (y + _ring) * sizeOut] = value;
                }
            }
        }

        public void Clear()
        {
            System.Array.Clear(_cells, 0, _cells.Length);
        }
    }

    /// <summary>
    /// Overlay of the zones around buildings (footprint plus its outer margin), where units cannot
    /// be dispatched.
    /// </summary>
    public class FieldGridGraphics : MonoBehaviour
    {
        public GridGraphic layerNearWall;
        private GameField _field;

        public void OnCreate(GameField field)
        {
            _field = field;
            var go = new GameObject("layer_near_wall");
            go.transform.SetParent(transform, false);
            layerNearWall = go.AddComponent<GridGraphic>();
            Refresh();
        }

        public void OnSelectFieldObject(IFieldObject fieldObject)
        {
            Refresh();
        }

        public void Refresh()
        {
            int size = _field._grid.sizeIn;
            layerNearWall.OnCreate(size, size);
            foreach (var building in _field._buildings)
            {
                if (!building.isDead)
                {
                    int m = building.libraryItem.gridOffsetOut;
                    layerNearWall.AddDrawZone(building.positionIso.x - m, building.positionIso.y - m,
                        building.positionIso.x + building.sizeX - 1 + m, building.positionIso.y + building.sizeY - 1 + m);
                }
            }
        }
    }

    protected Grid _grid;
    protected GridGraphic _gridGraphicTerritories;
    protected FieldGridGraphics _gridGraphics;
    protected IFieldObject _selectedObject;

    private List<BaseBuilding> _buildings = new List<BaseBuilding>();
    /// <summary>
    /// The rect (x, y, width, height) each building was stamped into the cells with, so it is
    /// cleared from the same cells wherever it has been dragged since.
    /// </summary>
    private Dictionary<BaseBuilding, int[]> _stamps = new Dictionary<BaseBuilding, int[]>();
    /// <summary>
    /// Made on first use, because territory objects need the library.
    /// </summary>
    private TerritoryObject[] _territories;
    private bool _gridEnabled;
    private bool _gridBuildingsEnabled;

    public void OnCreate(int sizeIn, int sizeOut)
    {
        _grid = new Grid(sizeIn, sizeOut);

        var go = new GameObject("grid_territories");
        go.transform.SetParent(transform, false);
        _gridGraphicTerritories = go.AddComponent<GridGraphic>();
        _gridGraphicTerritories.OnCreate(sizeIn, sizeIn);

        go = new GameObject("grid_buildings");
        go.transform.SetParent(transform, false);
        _gridGraphics = go.AddComponent<FieldGridGraphics>();
        _gridGraphics.OnCreate(this);

        gridEnabled = false;
        gridBuildingsEnabled = false;
    }

    /// <summary>
    /// Returns every building and fence row to the factory and closes all territories.
    /// </summary>
    public void Reset()
    {
        _selectedObject = null;
        foreach (var building in _buildings)
        {
            if (building is FenceRow)
            {
                GameFactory.Instance.PushFenceRow();
            }
            else
            {
                GameFactory.Instance.PushBuilding(building);
            }
        }
        _buildings.Clear();
        _stamps.Clear();
        _grid.Clear();

        if (_territories != null)
        {
            foreach (var territory in _territories)
            {
                GameFactory.Instance.PushTerritory(territory);
            }
            _territories = null;
        }
        _gridGraphicTerritories.OnCreate(_grid.sizeIn, _grid.sizeIn);
        _gridGraphics.Refresh();
    }

    /// <summary>
    /// Draws the opened territories and the zones around the buildings.
    /// </summary>
    public virtual void OnSimulationStart()
    {
        _gridGraphicTerritories.OnCreate(_grid.sizeIn, _grid.sizeIn);
        foreach (var territory in territories)
        {
            if (territory.isOpen)
            {
                AddTerritoryDrawZone(territory);
            }
        }
        _gridGraphics.Refresh();
    }

    #region Buildings

    /// <summary>
    /// Takes a building from the factory and puts it at (x, y). With addToField false it is only
    /// shown (a preview): it takes no cells and is not listed.
    /// </summary>
    public BaseBuilding AddBuilding(LibraryItem libraryItem, int oid, int x, int y, bool addToField = true)
    {
        BaseBuilding building = GameFactory.Instance.PopBuilding(libraryItem);
        building.transform.SetParent(transform, false);
        building.oid = oid;
        building.positionIso = new IsoPoint(x, y);
        if (addToField)
        {
            _buildings.Add(building);
            RefreshFieldMask(building, true);
            if (building is BuildingFence)
            {
                RefreshFence(building, true);
            }
        }
        return building;
    }

    /// <summary>
    /// Frees the building's cells and returns it to the factory. refreshFences unlinks a fence from
    /// its neighbours, so they redraw as ends or corners.
    /// </summary>
    public void RemoveBuilding(BaseBuilding building, bool refreshFences = true)
    {
        if (_selectedObject == building)
        {
            _selectedObject = null;
        }
        if (refreshFences && building is BuildingFence && _buildings.Contains(building))
        {
            RefreshFence(building, false);
        }
        RefreshFieldMask(building, false);
        _buildings.Remove(building);
        GameFactory.Instance.PushBuilding(building);
    }

    public void AddFenceRow(FenceRow fenceRow)
    {
        fenceRow.transform.SetParent(transform, false);
        _buildings.Add(fenceRow);
        RefreshFieldMask(fenceRow, true);
    }

    /// <summary>
    /// Takes the row off the field; the caller returns it to the factory.
    /// </summary>
    public void RemoveFenceRow(FenceRow fenceRow)
    {
        if (_selectedObject == fenceRow)
        {
            _selectedObject = null;
        }
        RefreshFieldMask(fenceRow, false);
        _buildings.Remove(fenceRow);
    }

    /// <summary>
    /// add stamps the building's footprint at its current position into the cells; otherwise the
    /// cells it was stamped into are freed.
    /// </summary>
    public void RefreshFieldMask(BaseBuilding building, bool add)
    {
        int[] stamp;
        if (_stamps.TryGetValue(building, out stamp))
        {
            ForEachCell(stamp[0], stamp[1], stamp[2], stamp[3], (x, y) =>
            {
                if (_grid[x, y] == building)
                {
                    _grid[x, y] = null;
                }
            });
            _stamps.Remove(building);
        }
        if (add)
        {
            stamp = new int[] { building.positionIso.x, building.positionIso.y, building.sizeX, building.sizeY };
            ForEachCell(stamp[0], stamp[1], stamp[2], stamp[3], (x, y) => _grid[x, y] = building);
            _stamps[building] = stamp;
        }
    }

    /// <summary>
    /// Links a fence with the fences in the four straight neighbouring cells (add) or unlinks them.
    /// </summary>
    public void RefreshFence(BaseBuilding building, bool add)
    {
        var fence = building as BuildingFence;
        if (fence == null)
        {
            return;
        }
        foreach (var direction in new Direction[] { Direction.NE, Direction.SE, Direction.SW, Direction.NW })
        {
            int x = fence.positionIso.x + direction.offsetX;
            int y = fence.positionIso.y + direction.offsetY;
            var neighbor = _grid[x, y] as BuildingFence;
            if (neighbor == null || neighbor == fence || neighbor.positionIso.x != x || neighbor.positionIso.y != y)
            {
                continue;
            }
            var back = Direction.GetDirectionByCoord(-direction.offsetX, -direction.offsetY);
            if (add)
            {
                fence.AddNeighbor(direction);
                neighbor.AddNeighbor(back);
            }
            else
            {
                fence.RemoveNeighbor(direction);
                neighbor.RemoveNeighbor(back);
            }
        }
    }

    /// <summary>
    /// The building covering the cell, or else one whose outer margin (gridOffsetOut) covers it, so
    /// callers that need the footprint check the bounds themselves. Null off the field.
    /// </summary>
    public BaseBuilding GetBuildingAt(int x, int y)
    {
        BaseBuilding building = _grid[x, y];
        if (building != null)
        {
            return building;
        }
        for (int dy = -1; dy <= 1; dy++)
        {
            for (int dx = -1; dx <= 1; dx++)
            {
                building = _grid[x + dx, y + dy];
                if (building != null && IsInRect(building, x, y, building.libraryItem.gridOffsetOut))
                {
                    return building;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The building drawn under a world point: the selected one first, since it is drawn on top
    /// and may be dragged away from its cells.
    /// </summary>
    public BaseBuilding GetBuildingByWorldCoords(Vector3 positionWorld)
    {
        IsoPoint cell = CellAtWorld(positionWorld);
        var selected = _selectedObject as BaseBuilding;
        if (selected != null && IsInRect(selected, cell.x, cell.y, 0))
        {
            return selected;
        }
        return _grid[cell.x, cell.y];
    }

    public BaseBuilding GetBuildingByOid(int oid)
    {
        foreach (var building in _buildings)
        {
            if (building.oid == oid)
            {
                return building;
            }
        }
        return null;
    }

    /// <summary>
    /// Buildings of this item or of a higher level of it. Without includeUnderConstr, buildings
    /// still being built are left out. A fence row counts each of its fences.
    /// </summary>
    public int CountOfBuildingsById(string id, bool includeUnderConstr = true)
    {
        int count = 0;
        foreach (var building in _buildings)
        {
            var state = building.GetState();
            if (!includeUnderConstr && (state == BuildingState.Building || state == BuildingState.BuildingSpeedup))
            {
                continue;
            }
            for (var item = building.libraryItem; item != null; item = item.parent)
            {
                if (item.id == id)
                {
                    count += building is FenceRow ? (building as FenceRow).RowData.Count : 1;
                    break;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// The highest-level building of the chain whose first item is mostParentId.
    /// </summary>
    public BaseBuilding GetBuildingWithMaxLevel(string mostParentId)
    {
        BaseBuilding result = null;
        foreach (var building in _buildings)
        {
            var item = building.libraryItem;
            if (item.id == mostParentId || (item.mostParent != null && item.mostParent.id == mostParentId))
            {
                if (result == null || item.level > result.libraryItem.level)
                {
                    result = building;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Finds the free position nearest to origin (searched in growing squares) with the building
    /// centred on it, and moves the building there. It stays put when there is none.
    /// </summary>
    public void findFreeAreaForBuilding(BaseBuilding building, IsoPoint origin)
    {
        int startX = origin.x - building.sizeX / 2;
        int startY = origin.y - building.sizeY / 2;
        for (int r = 0; r <= _grid.sizeIn; r++)
        {
            for (int dy = -r; dy <= r; dy++)
            {
                for (int dx = -r; dx <= r; dx++)
                {
                    if ((Mathf.Abs(dx) == r || Mathf.Abs(dy) == r) && CanPlaceAt(building, startX + dx, startY + dy))
                    {
                        building.positionIso = new IsoPoint(startX + dx, startY + dy);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when a building's footprint at its current position lies on opened territory and on
    /// cells free of other buildings. Objects other than buildings can always stay where they are.
    /// </summary>
    public bool CanPlaceFieldObject(IFieldObject fieldObject)
    {
        var building = fieldObject as BaseBuilding;
        if (building == null)
        {
            return true;
        }
        return CanPlaceAt(building, building.positionIso.x, building.positionIso.y);
    }

    public void OnBuildingDestroy(BaseBuilding building)
    {
        _gridGraphics.Refresh();
    }

    public List<BaseBuilding> buildings
    {
        get { return _buildings; }
    }

    #endregion

    #region Territories

    public void OpenTerritory(int oid, int x, int y)
    {
        var territory = GetTerritoryAt(x, y);
        if (territory != null && !territory.isOpen)
        {
            territory.Open(oid);
            AddTerritoryDrawZone(territory);
        }
    }

    /// <summary>
    /// The territory holding the cell; null outside the inner field.
    /// </summary>
    public TerritoryObject GetTerritoryAt(int x, int y)
    {
        if (!_grid.IsInner(x, y))
        {
            return null;
        }
        int size = GlobalParams.GAME_FIELD_TERRITORY_SIZE_ISO;
        return territories[x / size + (y / size) * (_grid.sizeIn / size)];
    }

    public TerritoryObject GetTerritoryByWorldCoords(Vector3 positionWorld)
    {
        IsoPoint cell = CellAtWorld(positionWorld);
        return GetTerritoryAt(cell.x, cell.y);
    }

    public int numOfOpenTerritories
    {
        get
        {
            int count = 0;
            foreach (var territory in territories)
            {
                count += territory.isOpen ? 1 : 0;
            }
            return count;
        }
    }

    private TerritoryObject[] territories
    {
        get
        {
            if (_territories == null)
            {
                int size = GlobalParams.GAME_FIELD_TERRITORY_SIZE_ISO;
                int n = _grid.sizeIn / size;
                _territories = new TerritoryObject[n * n];
                for (int i = 0; i < _territories.Length; i++)
                {
                    var territory = GameFactory.Instance.PopTerritory();
                    territory.transform.SetParent(transform, false);
                    territory.positionIso = new IsoPoint(i % n * size, i / n * size);
                    _territories[i] = territory;
                }
            }
            return _territories;
        }
    }

    private bool IsOpenAt(int x, int y)
    {
        var territory = GetTerritoryAt(x, y);
        return territory != null && territory.isOpen;
    }

    private void AddTerritoryDrawZone(TerritoryObject territory)
    {
        int x = territory.positionIso.x;
        int y = territory.positionIso.y;
        _gridGraphicTerritories.AddDrawZone(x, y, x + territory.sizeX - 1, y + territory.sizeY - 1);
    }

    #endregion

    #region Units

    /// <summary>
    /// Village animals and people walk on opened territory, off building footprints.
    /// </summary>
    public bool CanWalkVillageNPC(int x, int y)
    {
        return IsOpenAt(x, y) && _grid[x, y] == null;
    }

    /// <summary>
    /// Wild animals keep to the field outside the opened territory.
    /// </summary>
    public bool CanWalkWildNPC(int x, int y)
    {
        return _grid.IsOuter(x, y) && !IsOpenAt(x, y) && _grid[x, y] == null;
    }

    public bool CanWalkArmyNPC(int x, int y)
    {
        return CanWalkVillageNPC(x, y);
    }

    /// <summary>
    /// A random cell an idle army unit may stand on; the first opened cell when random tries fail.
    /// </summary>
    public IsoPoint GetArmyNPCRandomDeployPoint()
    {
        for (int i = 0; i < 100; i++)
        {
            int x = Random.Range(0, _grid.sizeIn);
            int y = Random.Range(0, _grid.sizeIn);
            if (CanWalkArmyNPC(x, y))
            {
                return new IsoPoint(x, y);
            }
        }
        foreach (var territory in territories)
        {
            if (territory.isOpen)
            {
                return territory.positionIso;
            }
        }
        return IsoPoint.zero;
    }

    /// <summary>
    /// Units are dropped on the field, but not on a living building or the margin around it.
    /// </summary>
    public bool CanDispatchArmyUnit(int x, int y)
    {
        if (!_grid.IsOuter(x, y))
        {
            return false;
        }
        for (int dy = -1; dy <= 1; dy++)
        {
            for (int dx = -1; dx <= 1; dx++)
            {
                var building = _grid[x + dx, y + dy];
                if (building != null && !building.isDead && IsInRect(building, x, y, building.libraryItem.gridOffsetOut))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// The building's footprint cell nearest to the point.
    /// </summary>
    public Vector2 GetClosestCell(BaseBuilding building, Vector2 pointIso)
    {
        return new Vector2(
            Mathf.Clamp(pointIso.x, building.positionIso.x, building.positionIso.x + building.sizeX - 1),
            Mathf.Clamp(pointIso.y, building.positionIso.y, building.positionIso.y + building.sizeY - 1));
    }

    /// <summary>
    /// The nearest living building of the preferred kind (any kind when none is left), with its
    /// footprint cell nearest to the position. Fences are only chosen by units that prefer them.
    /// Null when no building is left.
    /// </summary>
    public TargetForUnit FindClosestTargetForUnit(IsoPoint position, TargetType targetType)
    {
        TargetForUnit target = FindClosestTarget(position, targetType);
        if (target == null && targetType != TargetType.Any)
        {
            target = FindClosestTarget(position, TargetType.Any);
        }
        return target;
    }

    private TargetForUnit FindClosestTarget(IsoPoint position, TargetType targetType)
    {
        BaseBuilding best = null;
        IsoPoint bestPoint = IsoPoint.zero;
        int bestDist = int.MaxValue;
        foreach (var building in _buildings)
        {
            if (building.isDead || !IsTargetOfType(building, targetType))
            {
                continue;
            }
            Vector2 cell = GetClosestCell(building, new Vector2(position.x, position.y));
            int dx = (int)cell.x - position.x;
            int dy = (int)cell.y - position.y;
            if (dx * dx + dy * dy < bestDist)
            {
                bestDist = dx * dx + dy * dy;
                best = building;
                bestPoint = new IsoPoint((int)cell.x, (int)cell.y);
            }
        }
        return best != null ? new TargetForUnit(best, bestPoint) : null;
    }

    private static bool IsTargetOfType(BaseBuilding building, TargetType targetType)
    {
        bool fence = building is BuildingFence || building is FenceRow;
        switch (targetType)
        {
            case TargetType.Defense:
                return building is BuildingTower;
            case TargetType.Resources:
                return building.libraryItem.storage != null || building.libraryItem.production != null;
            case TargetType.Fence:
                return fence;
            default:
                return !fence;
        }
    }

    #endregion

    #region Selection and grid

    public virtual IFieldObject selectedObject
    {
        get { return _selectedObject; }
        set
        {
            _selectedObject = value;
            _gridGraphics.OnSelectFieldObject(_selectedObject);
        }
    }

    /// <summary>
    /// Shows the grid of opened territories.
    /// </summary>
    public bool gridEnabled
    {
        get { return _gridEnabled; }
        set
        {
            _gridEnabled = value;
            _gridGraphicTerritories.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Shows the zones around buildings.
    /// </summary>
    public bool gridBuildingsEnabled
    {
        get { return _gridBuildingsEnabled; }
        set
        {
            _gridBuildingsEnabled = value;
            _gridGraphics.gameObject.SetActive(value);
        }
    }

    #endregion

    private bool CanPlaceAt(BaseBuilding building, int x0, int y0)
    {
        for (int y = y0; y < y0 + building.sizeY; y++)
        {
            for (int x = x0; x < x0 + building.sizeX; x++)
            {
                if (!IsOpenAt(x, y) || (_grid[x, y] != null && _grid[x, y] != building))
                {
                    return false;
                }
            }
        }
        return true;
    }

    private static bool IsInRect(BaseBuilding building, int x, int y, int margin)
    {
        return x >= building.positionIso.x - margin && x < building.positionIso.x + building.sizeX + margin &&
               y >= building.positionIso.y - margin && y < building.positionIso.y + building.sizeY + margin;
    }

    /// <summary>
    /// The cell under a world point.
    /// </summary>
    private static IsoPoint CellAtWorld(Vector3 positionWorld)
    {
        return IsoMath.worldToIso2(positionWorld - IsoMath.isoToWorld2(0.5f, 0.5f));
    }

    private static void ForEachCell(int x0, int y0, int width, int height, System.Action<int, int> action)
    {
        for (int y = y0; y < y0 + height; y++)
        {
            for (int x = x0; x < x0 + width; x++)
            {
                action(x, y);
            }
        }
    }
}
