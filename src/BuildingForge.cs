/*
 * Forge building that adds nothing to BaseBuilding's behaviour.
 */
using UnityEngine;
using Library;

public class BuildingForge : BaseBuilding 
{
    public BuildingForge() : base() {}
}
