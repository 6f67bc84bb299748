/*
 * One clan row of the ratings list: RatingPanelPane writes its seven Text fields and calls SetMe
 * to highlight the player's own clan.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gui.Rating {
public class RatingClanEntry : MonoBehaviour
{

	[SerializeField]
	public Text Index;
	
	[SerializeField]
	public Text Title;
	
	[SerializeField]
	public Text Level;
	
	[SerializeField]
	public Text Score;
	
	[SerializeField]
	public Text Members;
	
	[SerializeField]
	public Text MembersScore;
	
	[SerializeField]
	public Text MembersLevel;
	
	/// <summary>
	/// The background shows only on the player's row; this needs an Image on the same GameObject.
	/// </summary>
	public void SetMe(bool value) {
        Image bg = GetComponent<Image>();
        bg.enabled = value;
    }
}
}
