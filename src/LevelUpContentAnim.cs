/*
 * Each frame, including in edit mode, copies _hilightValue into the alpha of the image material's
 * _ColorD, scaled so 100 gives 1 and 50 gives 0.5.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LevelUpContentAnim : MonoBehaviour
{
    [SerializeField]
    public float _hilightValue;
    [SerializeField]
    Image _hlImage;

    private void Update()
    {
        _hlImage.material.SetColor("_ColorD", new Color(1, 1, 1, _hilightValue / 100f));
    }
}
