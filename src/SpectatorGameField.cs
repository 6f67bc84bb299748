/// <summary>
/// Game field for watching only: at simulation start it opens the whole inner grid for drawing and
/// marks the near-wall layer forbidden, and selection only toggles the grid overlay.
/// </summary>
public class SpectatorGameField : GameField
{
    public override void OnSimulationStart()
    {
        // forbid building zone and canceled zone
        _gridGraphicTerritories.AddDrawZone(0, 0, _grid.sizeIn, _grid.sizeIn);

        _gridGraphics.layerNearWall.SetForbiddenZone();
    }

    public override IFieldObject selectedObject
    {
        get
        {
            return base.selectedObject;
        }
        set
        {
            _selectedObject = value;
            _gridGraphics.gameObject.SetActive(_selectedObject != null);
            _gridGraphics.OnSelectFieldObject(_selectedObject);
        }
    }
}
