using UnityEngine;

/// <summary>
/// Four arrows around the selected object, one at the middle of each side of its footprint, half
/// a cell outside it. The object is placed at the object's anchor (its iso origin).
/// </summary>
public class MoveArrows : MonoBehaviour
{
    [SerializeField]
    private Transform _arrowNE;
    [SerializeField]
    private Transform _arrowNW;
    [SerializeField]
    private Transform _arrowSE;
    [SerializeField]
    private Transform _arrowSW;

    public void SetSize(IFieldObject fieldObject)
    {
        float sx = fieldObject.sizeX;
        float sy = fieldObject.sizeY;
        SetArrow(_arrowNE, sx * 0.5f, -0.5f);
        SetArrow(_arrowNW, -0.5f, sy * 0.5f);
        SetArrow(_arrowSE, sx + 0.5f, sy * 0.5f);
        SetArrow(_arrowSW, sx * 0.5f, sy + 0.5f);
    }

    private static void SetArrow(Transform arrow, float isoX, float isoY)
    {
        if (arrow != null)
        {
            arrow.localPosition = IsoMath.isoToWorld2(isoX, isoY);
        }
    }
}
