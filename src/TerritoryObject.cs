using UnityEngine;

/// <summary>Класс территории</summary>
public class TerritoryObject : FieldObject
{
	/// <summary> Размер территории </summary>
	public const int SIZE = 10;

	/// <summary> Число служащее для открытия территории </summary>
	private int _objectId;
	/// <summary> Флаг, показывающий открыта ли территория </summary>
	private bool _isOpen;
	/// <summary> Флаг, показывающий выбрана ли территория </summary>
	private bool _isSelected;
	/// <summary> Графика сетки </summary>
	private GridGraphic _gridGraphic;
	
	/// <summary> Конструктор класса</summary>
	public TerritoryObject() : base() {}

	#region Public
	/// <summary> Метод создания территории </summary>
	/// \param libraryItem Данные из Library используемые для создания территории
	public override void OnCreate( LibraryItem libraryItem ) {
		// A wrong item only logs. The object is then left without base initialisation.
		if ( libraryItem == null || libraryItem.id != "open_territory" ) {
			Debug.LogError( "wrong library item" );
		}
		else {
			base.OnCreate( libraryItem );
			// Territories are always SIZE x SIZE cells.
			_sizeX = _sizeY = SIZE;
			RefreshBounds();
			_objectId = 0;
			_isOpen = false;
		    // Puts territories on their own physics layer.
		    gameObject.layer = LayerMask.NameToLayer("FieldTerritories");
		}
	}

	/// <summary> Перегруженный метод создания территории, используемый для создания из кэша </summary>
	public void OnCreate() {
		// The grid below is built even if the item lookup fails.
		LibraryItem libraryItem = Library.LibraryContainer.instance.GetItemById( "open_territory" );
		if ( libraryItem != null ) {
			OnCreate( libraryItem );
		}
		GameObject goTerritoryGrid = new GameObject( "grid_graphic" );
		goTerritoryGrid.transform.localPosition = new Vector3(  );
		goTerritoryGrid.transform.SetParent( this.transform, false );
		_gridGraphic = goTerritoryGrid.AddComponent<GridGraphic>();
		// Must follow OnCreate, since it relies on _sizeX and _sizeY.
		_gridGraphic.OnCreate( _sizeX, _sizeY );
		_gridGraphic.AddDrawZone( 0, 0, _sizeX-1, _sizeY-1 );
		// Hidden until the territory is selected.
		_gridGraphic.gameObject.SetActive( false );
	}

	/// <summary> Метод возвращения территории в кэш</summary>
	public void OnPushToCache() {
		_objectId = 0;
		_isOpen = false;
		_isSelected = false;
		// The grid object is kept and reused after a pop from the cache.
		_gridGraphic.SetDefault();
		_gridGraphic.gameObject.SetActive( false );
	}


	/// <summary>Переопределенный метод для нанесения урона </summary>
	/// \par В данной реализации не имеет смысла
	/// 
	/// \param damage Нанесенный урон
	public override void AddDamage(int damage) {
		
	}

	/// <summary> Метод открытия территории </summary>
	/// \param oid ID территории, которое необходимо открыть
    public void Open(int oid) {
		// Only the first Open sets the id. Later calls are ignored until the next push to the
		// cache.
		if ( _isOpen == false ) {
			_objectId = oid;
			_isOpen = true;
		}
	}

	/// <summary> Свойства територии - открыта ли </summary>
	public bool isOpen {
		get { return _isOpen; }
	}
	
	/// <summary> Свойства територии - её ID </summary>
	public int oid {
		get { return _objectId; }
	}

	/// <summary> Свойства територии - выбрана ли </summary>
	public bool IsSelected {
		get { return _isSelected; }
		set {
			_isSelected = value;
			if ( _isSelected ) {
				_gridGraphic.SetSelected();
				_gridGraphic.gameObject.SetActive( true );
			}
			else {
				_gridGraphic.gameObject.SetActive( false );
			}
		}
	}
	
	#endregion
}
