using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Horizontal Content Fitter that adapts the size of rect transforms to the corresponding available size.
/// </summary>
[AddComponentMenu("Layout/Horizontal Content Fitter", 250), ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class HorizontalContentFitter : ContentSizeFitter
{
    public override void SetLayoutHorizontal()
    {
        var currentTransform = gameObject.transform as RectTransform; 
        // Uses min size only while the preferred width is larger than the rect; otherwise the
        // width is left free. Axis 0 is horizontal.
        horizontalFit = LayoutUtility.GetPreferredSize(currentTransform, 0) > currentTransform.rect.width ? FitMode.MinSize : FitMode.Unconstrained;               
        base.SetLayoutHorizontal();
    }
}
