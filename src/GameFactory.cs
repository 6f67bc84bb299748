/*
 * Keeps pools of reusable scene objects, so they can be taken and returned instead of created and
 * destroyed. Buildings, units and visual objects are pooled in stacks per library id, grid
 * graphics by a key built from their size, and territories in one stack; the fence row is a single
 * shared instance. A Pop method takes the top of the matching stack and reparents it under
 * _activeCache, or builds a new object when the stack is empty or missing. A Push method runs the
 * object's cache hook where it has one, moves the object under _cache, and pushes it, creating the
 * stack on first use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[PrefabAttribute("Prefabs/Managers/GameFactory")]
public class GameFactory : Singleton<GameFactory>
{
    /// <summary>
    /// Parent for idle pooled objects; _activeCache below is the parent for objects in use.
    /// </summary>
    [SerializeField]
    private Transform _cache;
    [SerializeField]
    private Transform _activeCache;

    private Dictionary<string, Stack<BaseBuilding>> _buildingsCache = new Dictionary<string, Stack<BaseBuilding>>();
    private Dictionary<string, Stack<VisualObject>> _visualObjectsCache = new Dictionary<string, Stack<VisualObject>>();
    private Dictionary<int, Stack<GridGraphic>> _gridGraphicsCache = new Dictionary<int, Stack<GridGraphic>>();
    
    private Dictionary<string, Stack<BaseUnit>> _unitsCache = new Dictionary<string, Stack<BaseUnit>>();

    private Stack<TerritoryObject> _territoriesCache = new Stack<TerritoryObject>();
	
	/// <summary>
	/// One shared fence row, created on the first pop and never kept in a stack, so every
	/// PopFenceRow returns this same object.
	/// </summary>
	private FenceRow fenceRow;
	
	public FenceRow PopFenceRow(LibraryItem baseFenceLibraryItem)
    {
		
		if(fenceRow == null) {
			GameObject go = new GameObject("Fence Row");
			fenceRow = go.AddComponent<FenceRow>();
		}
		fenceRow.transform.SetParent(_activeCache, false);
		fenceRow.OnPopFromCache(baseFenceLibraryItem);
		
        return fenceRow;
    }
    
    /// <summary>
    /// Needs a prior PopFenceRow, because fenceRow is null until then.
    /// </summary>
    public void PushFenceRow()
    {
		fenceRow.OnPushToCache();
        fenceRow.transform.SetParent(_cache, false);
    }
	
    public TerritoryObject PopTerritory()
    {
        TerritoryObject territory = null;
        
        if (_territoriesCache.Count > 0)
        {
            territory = _territoriesCache.Pop();
        }
        else
        {
            GameObject go = new GameObject("Territory");
            go.transform.SetParent(_activeCache, false);
            
            territory = go.AddComponent<TerritoryObject>();
            // OnCreate runs once, when a territory is first built.
            territory.OnCreate();
        }
        
        return territory;
    }

    public void PushTerritory(TerritoryObject territory)
    {
        territory.OnPushToCache();
        territory.transform.SetParent(_cache, false);
        _territoriesCache.Push(territory);

    }
    
    public BaseUnit PopUnit(LibraryItem libraryItem)
    {
        BaseUnit unit = null;
        
        if(_unitsCache.ContainsKey(libraryItem.id) && _unitsCache[libraryItem.id].Count > 0)
        {
            unit = _unitsCache[libraryItem.id].Pop();
            // A reused unit keeps its world position when reparented, while a new one is parented
            // with worldPositionStays set to false.
            unit.transform.SetParent(_activeCache);            
        }
        else
        {
            GameObject go = new GameObject("Unit_" + libraryItem.id);
            go.transform.SetParent(_activeCache, false);
            
			// The component type is fixed at creation, so a pooled unit is only reused for the
			// same library id.
			if(libraryItem.unit.isWorkerUnit)
			{
            	unit = go.AddComponent<WorkerUnit>();
			}
			else
			{
				unit = go.AddComponent<BaseUnit>();
			}

            unit.OnCreate(libraryItem);
        }
        
        // Runs for both reused and new units, after OnCreate in the new case.
        unit.OnPopFromCache();
        
        return unit;
    }
	
    public void PushUnit(BaseUnit unit)
    {
        // The pool key is the unit's own library id, which matches the key PopUnit looks up.
        Stack<BaseUnit> stack = null;
        if(_unitsCache.ContainsKey(unit.libraryItem.id))
        {
             stack = _unitsCache[unit.libraryItem.id];
        }
        else
        {
             stack  = new Stack<BaseUnit>();
            _unitsCache.Add(unit.libraryItem.id, stack);
        }

        unit.OnPushToCache();
        unit.transform.SetParent(_cache);
        
        stack.Push(unit);
    }
	
	public BaseBuilding PopBuilding( LibraryItem libraryItem ) 
	{
		BaseBuilding building = null;
		
		if ( _buildingsCache.ContainsKey( libraryItem.id ) && _buildingsCache[ libraryItem.id ].Count > 0 )
		{
			building = _buildingsCache[ libraryItem.id ].Pop();
			building.transform.SetParent( _activeCache );			
		}
		else
		{
			building = CreateBuildingFromLibraryItem( libraryItem );
		}
		
		building.OnPopFromCache( libraryItem );
        // Every popped building starts in BuildingState.None with 0, after OnPopFromCache has run.
        building.SetState(BuildingState.None, 0);
		
		return building;
	}
	
	public void PushBuilding( BaseBuilding building )
	{
		Stack<BaseBuilding> stack = null;
		if ( _buildingsCache.ContainsKey( building.libraryItem.id ) )
		{
			stack = _buildingsCache[ building.libraryItem.id ];
		}
		else
		{
			 stack  = new Stack<BaseBuilding>();
			_buildingsCache.Add( building.libraryItem.id, stack );
		}
		
		building.OnPushToCache();
		building.transform.SetParent( _cache );
		
		stack.Push( building );
	}
	
	public VisualObject PopVisualObject( LibraryItem libraryItem )
	{
		VisualObject vo = null;
		
		if ( _visualObjectsCache.ContainsKey( libraryItem.id ) && _visualObjectsCache[ libraryItem.id ].Count > 0 )
		{
			vo = _visualObjectsCache[ libraryItem.id ].Pop();
			vo.transform.SetParent( _activeCache );			
		}
		else
		{
			GameObject go =  new GameObject( "VO_" + libraryItem.id );
			// Visual objects get OnCreate when new but have no pop or push hooks; reuse only
			// changes their parent.
			vo = go.AddComponent< VisualObject >();
			vo.OnCreate( libraryItem );
		}
		
		return vo;
	}
	
	public void PushVisualObject( VisualObject vo )
	{
		Stack<VisualObject> stack = null;
		if ( _visualObjectsCache.ContainsKey( vo.libraryItem.id ) )
		{
			stack = _visualObjectsCache[ vo.libraryItem.id ];
		}
		else
		{
			 stack  = new Stack<VisualObject>();
			_visualObjectsCache.Add( vo.libraryItem.id, stack );
		}
		
		vo.transform.SetParent( _cache );
		
		stack.Push( vo );
	}
	
	/// <summary>
	/// The pool key combines width and height. For example, sizes 2x3 and 3x2 with offset 0 get
	/// separate pools. Offset 1 on 2x2 gives a 4x4 grid.
	/// </summary>
	public GridGraphic PopGridGraphic( LibraryItem libraryItem )
	{
		int offset = libraryItem.gridOffsetIn;
		int gridWidth = libraryItem.building.sizeX + offset * 2;
		int gridHeight = libraryItem.building.sizeY + offset * 2;
		int id = gridKey( gridWidth, gridHeight );
		
		return popGridGraphicWithId( id, gridWidth, gridHeight );
	}
	
	private static int gridKey( int width, int height )
	{
		// Width goes in the upper 16 bits and height in the lower 16, so a 4x4 grid has the key
		// 262148. Keys stay distinct while the height is below 65536.
		return ( width << 16 ) | height;
	}
	
	private GridGraphic popGridGraphicWithId( int id, int width, int height )
	{
		GridGraphic grid = null;
		if ( _gridGraphicsCache.ContainsKey( id ) && _gridGraphicsCache[ id ].Count > 0 )
		{
			grid = _gridGraphicsCache[ id ].Pop();
			grid.transform.SetParent( _activeCache );			
		}
		else
		{
			GameObject go = new GameObject( "grid_graphic" );
			grid = go.AddComponent< GridGraphic >();
			grid.OnCreate( width, height );
			// A new grid gets one draw zone covering its whole area, from (0,0) to (width - 1,
			// height - 1).
			grid.AddDrawZone( 0, 0, width - 1, height - 1 );
		}
		
		return grid;
	}
	
	public void PushGridGraphic( GridGraphic grid )
	{
		// The key is rebuilt from the grid's own width and height, so the grid returns to the pool
		// PopGridGraphic would pick for that size. A plain 1x1 grid has the key 65537, separate
		// from the fence-row pool.
		int id = gridKey( grid.width, grid.height );
		pushGridGraphicWithId( grid, id );
	}
	
	private void pushGridGraphicWithId( GridGraphic grid, int id )
	{
		Stack<GridGraphic> stack = null;
		if ( _gridGraphicsCache.ContainsKey( id ) )
		{
			stack = _gridGraphicsCache[ id ];
		}
		else
		{
			 stack  = new Stack<GridGraphic>();
			_gridGraphicsCache.Add( id, stack );
		}
		
		grid.transform.SetParent( _cache );
		
		stack.Push( grid );
	}
	
	/// <summary>
	/// The fence-row grid is 1x1 but is pooled under key 99, which keeps it apart from ordinary 1x1
	/// grids.
	/// </summary>
	public GridGraphic GetGridGraphicFenceRow() {
		return popGridGraphicWithId( 99, 1, 1 );
	}
	
	/// <summary>
	/// Fence-row grids must come back through this method to rejoin pool 99; PushGridGraphic would
	/// file them under the 1x1 key.
	/// </summary>
	public void PushGridGraphicFenceRow( GridGraphic grid ) {
		pushGridGraphicWithId( grid, 99 );
	}
	
	private BaseBuilding CreateBuildingFromLibraryItem( LibraryItem libraryItem )
	{
		GameObject go = new GameObject( "Building_" + libraryItem.id );
        
		BaseBuilding building = null;
		// The component class follows the item type. Within Building, the first matching flag
		// wins, checked in the order barrack, headquarters, mage house, forge.
		if(libraryItem.type == LibraryItem.Type.Production)
		{
            building = go.AddComponent<BuildingProduction>();
		}
		else if(libraryItem.type == LibraryItem.Type.Storage)
		{
            building = go.AddComponent<BuildingStorage>();
		}
		else if(libraryItem.type == LibraryItem.Type.Building)
		{
			if(libraryItem.building.isBarrack)
			{
            	building = go.AddComponent<BuildingBarrack>();
			}
			else if(libraryItem.building.isHeadquarters)
			{
				building = go.AddComponent<BuildingHeadquarters>();
			}
			else if(libraryItem.building.isMageHouse)
			{
				building = go.AddComponent<BuildingMageHouse>();
			}
			else if(libraryItem.building.isForge)
			{
				building = go.AddComponent<BuildingForge>();
			}
			else
			{
				building = go.AddComponent<BaseBuilding>();
			}
		}
		else if(libraryItem.type == LibraryItem.Type.Tower)
		{
			// Towers are matched on the id of mostParent, and an id not listed here falls back to
			// BuildingTower.
			if(libraryItem.mostParent.id == "cannon_l01") {
				building = go.AddComponent<BuildingDefenseCannon>();
			} else if(libraryItem.mostParent.id == "archer_tower_l01") {
				building = go.AddComponent<BuildingArcherTower>();
			} else if(libraryItem.mostParent.id == "mortar_l01") {
				building = go.AddComponent<BuildingMortar>();
			} else if(libraryItem.mostParent.id == "thunder_tower_l01") {
				building = go.AddComponent<BuildingThunderTower>();
			} else if(libraryItem.mostParent.id == "tower_of_fire_l01") {
				building = go.AddComponent<BuildingTowerOfFire>();
			} else if(libraryItem.mostParent.id == "tower_of_ice_l01") {
				building = go.AddComponent<BuildingTowerOfIce>();
			} else if(libraryItem.mostParent.id == "tower_of_death_l01") {
				building = go.AddComponent<BuildingTowerOfDeath>();
			} else {
				building = go.AddComponent<BuildingTower>();
			}
			
		}
		else if(libraryItem.type == LibraryItem.Type.Fence)
		{
			building = go.AddComponent<BuildingFence>();
		}

        // A type not listed above adds no component, so building stays null and null is returned.
        if (building != null)
        {
            building.OnCreate();
        }
		
		return building;
	}
}
