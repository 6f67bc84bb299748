/*
 * Target pairing a building with a point. The outOfDate flag starts false and can be set later by
 * anyone holding it.
 */
using UnityEngine;

public class TargetForUnit
{
    public readonly BaseBuilding building;

    public readonly IsoPoint point;

    public bool outOfDate;
	
	public TargetForUnit(BaseBuilding building, IsoPoint point)
	{
        this.building = building;
        this.point = point;

        outOfDate = false;
	}
}
