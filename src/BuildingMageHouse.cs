/*
 * Mage house building that adds nothing to BaseBuilding's behaviour.
 */
using UnityEngine;
using Library;

public class BuildingMageHouse : BaseBuilding 
{
    public BuildingMageHouse() : base() {}
}
