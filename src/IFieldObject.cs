using UnityEngine;

/// <summary>
/// Anything that stands on the iso field: buildings, units, territories and spells.
/// </summary>
public interface IFieldObject
{
    LibraryItem libraryItem { get; }
    int sizeX { get; }
    int sizeY { get; }
    bool isDead { get; }
    IsoPoint positionIso { get; set; }
    Vector2 centerIso { get; }
    Vector3 positionWorld { get; set; }
    Vector3 centerWorld { get; }
}
