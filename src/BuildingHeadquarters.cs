/*
 * Headquarters building that adds nothing to BaseBuilding's behaviour.
 */
using UnityEngine;
using Library;

public class BuildingHeadquarters : BaseBuilding
{
    public BuildingHeadquarters() : base() {}
}
