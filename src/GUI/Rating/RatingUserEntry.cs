/*
 * One player row of the ratings list; RatingPanelPane fills its four Text fields and calls SetMe
 * to highlight the viewer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gui.Rating {
public class RatingUserEntry : MonoBehaviour
{

	[SerializeField]
	public Text Index;
	
	[SerializeField]
	public Text Title;
	
	[SerializeField]
	public Text Level;
	
	[SerializeField]
	public Text Score;
	
	public void SetMe(bool value) {
        Image bg = GetComponent<Image>();
        bg.enabled = value;
    }
}
}
