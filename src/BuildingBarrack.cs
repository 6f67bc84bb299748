/*
 * Barrack building that adds nothing to BaseBuilding's behaviour.
 */
using UnityEngine;
using Library;

public class BuildingBarrack : BaseBuilding
{
    public BuildingBarrack() : base() {}
}
