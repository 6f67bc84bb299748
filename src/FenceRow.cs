using UnityEngine;
using System.Collections.Generic;
using Library;

/// <summary>Класс - модель частоколов </summary>
public class FenceRow : BaseBuilding
{
	/// <summary> Флаг указывающий что текущее направление выбрано по умолчанию </summary>
	private bool _defaultDirection;
	/// <summary> Направление ряда частых частоколов </summary>
	private BuildingFence.FenceType _direction;
	/// <summary> Начальная позиция ряда частоколов </summary>
	private IsoPoint _startPositionIso;
	/// <summary> Данные ряда частоколов (oid, IsoPoint) </summary>
	private Dictionary<int, IsoPoint> _row;
	/// <summary> Список составляющих ряда частоколов объектов VisualObject </summary>
	private List<VisualObject> _parts;
	
	/// <summary> Флаг подверждения выбора направления ряда частоколов </summary>
	private bool _directionConfirmed;
	/// <summary> Флаг подверждения ряда частоколов </summary>
	private bool _rotationConfirmed;

	/// <summary> Конструктор </summary>
	public FenceRow() : base() {}
	
	#region Public
	
	#region Override methods

	/// <summary>Метод возвращения в кэш</summary>
	public override void OnPushToCache() {
		// The grid graphic goes back to the fence-row pool.
		if ( _gridGraphic != null ) {
			Singleton<GameFactory>.Instance.PushGridGraphicFenceRow( _gridGraphic );
			_gridGraphic = null; // принудительно, т.к. метод вызывается до его вызова компонентом
		}
		if ( _parts != null ) {
			// Every part is returned to the visual pool. _parts is null afterwards until it is
			// recreated.
			for ( int i=0; i<_parts.Count; i++ )
				Singleton<GameFactory>.Instance.PushVisualObject( _parts[i] );
			_parts = null; // принудительно
		}
	}

	/// <summary>Метод выброшенный из кэша</summary>
	public override void OnPopFromCache( LibraryItem libraryItem ) {
		if ( libraryItem.building == null )
			throw new UnityException( "Wrong library item" );
		// The row is not a stored building and keeps no object id.
		_oid = 0;
		_parts = new List<VisualObject>();
	}

	/// <summary>Метод смещения частей ряда</summary>
	/// \par В частности выбранная часть ряда становится доминантной и за ней выстраиваются остальные части
	public bool MoveParts() {
		// No move happens while a rotation is unconfirmed, or when the row is in its default
		// direction and still at its start cell.
		if ( ( _defaultDirection && (_startPositionIso.x == positionIso.x && _startPositionIso.y == positionIso.y) ) || _rotationConfirmed == false ) return false;
		int ii = _direction == BuildingFence.FenceType.HORIZONTAL ? 1 : 0;
		int jj = _direction == BuildingFence.FenceType.VERTICAL ? 1 : 0;
		
			// Parts are re-laid one cell apart from positionIso along the direction, in dictionary
			// order. Keys stay the same.
			Dictionary<int, IsoPoint> newRow = new Dictionary<int, IsoPoint>();
			int i = 0;
			foreach ( var fence in _row ) {
				newRow.Add(fence.Key, new IsoPoint(positionIso.x + ii*i, positionIso.y + jj*i));
				i++;
			}
			_row = newRow;
		return true;
	}
	#endregion

	#region Create and Update

	/// <summary>Метод создания элемента</summary>
	/// \param sourceFence Равс частоколов на карте
	/// \param rowDirection Направление ряда
	public void OnCreate( BuildingFence sourceFence, BuildingFence.FenceType rowDirection ) {
		// Base creation runs with a null item. The real library item is taken from the source
		// fence just after.
		base.OnCreate((LibraryItem)null);
		_defaultDirection = true;
		_direction = rowDirection;
		_row = new Dictionary<int, IsoPoint>();
		_libraryItem = sourceFence.libraryItem;
		positionIso = new IsoPoint( sourceFence.positionIso.x, sourceFence.positionIso.y );
		_state = BuildingState.Idle;
		// Must follow the _row allocation. AddPart also moves positionIso to the lowest x+y cell.
		AddPart( sourceFence );
	}
	
	/// <summary>Метод обновления элемента</summary>
	private void updateGridGraphic() {
		// The row spans _row.Count cells along its direction and one fence footprint across it.
		_sizeX = _direction == BuildingFence.FenceType.HORIZONTAL ? _row.Count : _libraryItem.building.sizeX;
		_sizeY = _direction == BuildingFence.FenceType.VERTICAL ? _row.Count : _libraryItem.building.sizeY;
		RefreshBounds();
		InitGridGraphic();
		_gridGraphic.transform.SetParent( transform, false );
		// Offset back by gridOffsetIn so the enlarged grid is centred on the row.
		_gridGraphic.transform.localPosition = IsoMath.isoToWorld2( new IsoPoint(-_libraryItem.gridOffsetIn, -_libraryItem.gridOffsetIn) );
	}
	
	/// <summary>Метод обновления размера элемента</summary>
	public void UpdateRowSize() {
		updateGridGraphic();
		// UpdateRowSize always shows the selection grid.
		_gridGraphic.gameObject.SetActive( true ); // всегда подсвечиваем выбранные
		_gridGraphic.SetSelected();
		_directionConfirmed = false;
		// A freshly built row counts as rotation-confirmed, so MoveParts may run.
		_rotationConfirmed = true;
		int ii = _direction == BuildingFence.FenceType.HORIZONTAL ? 1 : 0;
		int jj = _direction == BuildingFence.FenceType.VERTICAL ? 1 : 0;
		// The direction's enum value doubles as the sprite frame for middle segments. Ends use
		// frame 0.
		int n = (int)_direction;
		for ( int i=0; i<_row.Count; i++ ) {
			VisualObject part = Singleton<GameFactory>.Instance.PopVisualObject( libraryItem );
			// задаем вид тайлу
			foreach ( SpriteRendererObject layer in part.layers ) {
				// Layers with too few frames keep their current frame.
				if ( layer.totalFrames > n ) {
					// первый и последний в ряду имеют вид, отличный от остальных наборных
					layer.currentFrame = i > 0 && i < _row.Count-1 ? n : 0;
				}
			}
			_parts.Add( part );
			part.transform.SetParent( transform, false );
			part.transform.localPosition = IsoMath.isoToWorld2( ii*i + 0.5f, jj*i + 1.5f );
			// Later parts sort above earlier ones.
			part.zSortingOrder = 2000 + i;
		}
		
		// This is the reference point MoveParts compares against.
		_startPositionIso = new IsoPoint( positionIso.x, positionIso.y );
	}
	
	/// <summary>Метод повышения уровня здания</summary>
	public void OnUpgradeFinish(int time) {
		// Leaf items have no child, so nothing happens.
		LibraryItem upgradedLibraryItem = libraryItem.child;
		if ( upgradedLibraryItem != null ) {
			_state = BuildingState.Idle;
			_operationTime = time;
			// OnPushToCache does not touch _row, but the row is held across it and restored.
			var row = _row;
			OnPushToCache();
			// OnPushToCache nulls _parts, so a new list is needed before UpdateRowSize adds to it.
			_parts = new List<VisualObject>();
			_libraryItem = upgradedLibraryItem;
			_row = row;
			UpdateRowSize();
		}
	}

	/// <summary>Метод поворота ряда</summary>
	public void RotateRow() {
		// A single fence has no direction to turn.
		if ( _row.Count > 1 ) {
			// _row.Count/2 is integer division before Ceil. Count 5 gives off 1, and the anchor
			// shifts by one cell diagonally so the row turns about its middle.
			int off = (int)Mathf.Ceil( _row.Count/2 ) - 1; 
			// Rotation must be confirmed again before MoveParts will act.
			_rotationConfirmed = false;
			_defaultDirection = !_defaultDirection;
			if ( _direction == BuildingFence.FenceType.HORIZONTAL ) {
				_direction = BuildingFence.FenceType.VERTICAL;
			}
			else {
				_direction = BuildingFence.FenceType.HORIZONTAL;
			}
	
			updateGridGraphic();
			
			int ii = _direction == BuildingFence.FenceType.HORIZONTAL ? 1 : 0;
			int jj = _direction == BuildingFence.FenceType.VERTICAL ? 1 : 0;
			// Visual parts are re-laid along the new axis. _row coordinates are left unchanged
			// here.
			for ( int i=0; i<_parts.Count; i++ ) {
				VisualObject part = _parts[i];
				part.transform.localPosition = IsoMath.isoToWorld2( ii*i + 0.5f, jj*i + 1.5f );
			}
			ii = _direction == BuildingFence.FenceType.HORIZONTAL ? -1 : 1;
			jj = _direction == BuildingFence.FenceType.HORIZONTAL ? 1 : -1;
			positionIso = new IsoPoint( positionIso.x + ii*off, positionIso.y + jj*off );
		}
	}

	/// <summary>Метод обновления иконки сетки</summary>
	private void InitGridGraphic() {
		// Затенение, учитывающее границы земли
		int _gridW = sizeX + _libraryItem.gridOffsetIn * 2;
		// The grid extends gridOffsetIn cells past the row on every side. A 4 x 1 row with offset
		// 1 gives a 6 x 3 grid.
		int _gridH = sizeY + _libraryItem.gridOffsetIn * 2;
		if ( _gridGraphic == null ) {
			_gridGraphic = Singleton<GameFactory>.Instance.GetGridGraphicFenceRow();
		}
		_gridGraphic.OnCreate( _gridW, _gridH );
		_gridGraphic.AddDrawZone( 0, 0, _gridW - 1, _gridH - 1 );
	}


	/// <summary>Метод добавления частокола в ряд</summary>
	public void AddPart( BuildingFence newPart ) {
		// Duplicate oids throw from Dictionary.Add.
		_row.Add( newPart.oid, newPart.positionIso );
		if ( newPart.positionIso.x + newPart.positionIso.y < positionIso.x + positionIso.y )
			positionIso = new IsoPoint( newPart.positionIso.x, newPart.positionIso.y );
	}

	#endregion

	#region Properties
	
	/// <summary>Получение направления ряда</summary>
	public BuildingFence.FenceType Direction {
		get { return _direction; }
	}
	
	/// <summary>Получение данных частокола</summary>
	/// \return _row
	public Dictionary<int, IsoPoint> RowData {
		get { return _row; }
	}

	#endregion
	
	#region Base Steps

	/// <summary> Метод, добавляющий состояние «в сборке» элементам ряда </summary>
	/// \param parameter Параметр определяющий состояние
	/// \param value Значение, включающее или выключающее состояние «в сборке»
	protected override void SetAnimatorParameterBoolean( string parameter, bool value ) {
		for ( int i=0; i<_parts.Count; i++ ) {
			var part = _parts[i];
			foreach ( SpriteRendererObject layer in part.layers ) {
				layer.Animator.SetBool( parameter, value );
			}
		}
	}

	#endregion

	#region Public

	/// <summary> Свойство, возвращающее выбрано ли направление ряда </summary>
	/// \return _directionConfirmed
	public bool IsDirectionConfirmed {
		get { return _directionConfirmed; }
	}

	/// <summary> Свойство, возвращающее подтверждено ли создание ряда </summary>
	/// \return _rotationConfirmed
	public bool IsRotationConfirmed {
		get { return _rotationConfirmed; }
	}
	
	/// <summary> Метод устанавливающий подтверждение поворота ряда </summary>
	public void ConfirmRotation() {
		_rotationConfirmed = true;
	}

	/// <summary> Метод устанавливающий подтверждение выбора направления ряда </summary>
	public void ConfirmDirection() {
		_directionConfirmed = true;
	}

	/// <summary> Свойство, возвращающее цены сборки ряда </summary>
	/// \return buildingFence.constructionPrices
	/// \return null в случае ошибки
	public Price[] UpgradePrices {
		get {
			// Null when there is no next level.
			if ( libraryItem.child != null ) {
				Price[] buildingFence = libraryItem.child.building.constructionPrices;
				Price[] price = new Price[buildingFence.Length];
				int length = _row.Count;
				for ( int i=0; i<buildingFence.Length; i++ ) {
					// Per-fence cost times the number of fences. 5 fences at 20 each cost 100.
					price[i] = new Price( buildingFence[i].productId, buildingFence[i].value * length );
				}
				return price;
			}
			else {
				return null;
			}
		}
	}

	#endregion

	#region Static methods

	/// <summary> Метод получения направления ряда </summary>
	/// \par На основе выбранного частокола и поля
	public static BuildingFence.FenceType GetRowDirection( BuildingFence sourceFence, GameField field ) {
		// Counts matching fences running contiguously both ways along each axis and returns the
		// longer axis.
		int horizontal = 0;
		int vertical = 0;
		IsoPoint p = sourceFence.positionIso;
		BuildingFence.FenceType currentDirection = BuildingFence.FenceType.HORIZONTAL;
		// CORNER is used only as the loop's end marker here.
		do {
			int ii = currentDirection == BuildingFence.FenceType.HORIZONTAL ? 1 : 0;
			int jj = currentDirection == BuildingFence.FenceType.VERTICAL ? 1 : 0;
			int i = 1;
			int count = 0;
			BuildingFence bf = null;
			do {
				bf = field.GetBuildingAt( p.x + ii*i, p.y + jj*i ) as BuildingFence;
				// The fence must be anchored exactly on this cell and use the same library item,
				// so a larger building covering the cell breaks the run.
				if ( bf && bf.positionIso.x == p.x + ii*i && bf.positionIso.y == p.y + jj*i && bf.libraryItem == sourceFence.libraryItem ) {
					count++;
				}
				else {
					break;
				}
				i++;
			}
			while ( bf != null );
			i = 1;
			do {
				bf = field.GetBuildingAt( p.x - ii*i, p.y - jj*i ) as BuildingFence;
				if ( bf && bf.positionIso.x == p.x - ii*i && bf.positionIso.y == p.y - jj*i && bf.libraryItem == sourceFence.libraryItem ) {
					count++;
				}
				else {
					break;
				}
				i++;
			}
			while ( bf != null );
			if ( currentDirection == BuildingFence.FenceType.HORIZONTAL ) {
				currentDirection = BuildingFence.FenceType.VERTICAL;
				horizontal = count;
			}
			else {
				currentDirection = BuildingFence.FenceType.CORNER;
				vertical = count;
			}
		}
		while ( currentDirection != BuildingFence.FenceType.CORNER );
		
		// An isolated fence returns CORNER.
		if ( horizontal == 0 && vertical == 0 )
			return BuildingFence.FenceType.CORNER;
		// Ties go to VERTICAL.
		if ( horizontal > vertical )
			return BuildingFence.FenceType.HORIZONTAL;
		else
			return BuildingFence.FenceType.VERTICAL;
	}

	#endregion
	
	#endregion
}
