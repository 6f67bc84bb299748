using UnityEngine;

public struct ZSortingLayer
{
    /// <summary>
    /// z is negative, so a higher order plus offset gives a smaller z. With order 3 and offset 1, z
    /// is -0.04.
    /// </summary>
    public const float Z_SPACE = 0.01f; // z-distance between IsoPoints
    public int order;
    public int offset;

    /// <summary>
    /// Конечное значение Z
    /// </summary>
    public float z {
        get { 
            return -(order + offset) * Z_SPACE;
        }
    }
}
