/*
 * Clan panel pane with no behaviour of its own beyond its base class.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClanMembersPane : ClanPanelPane 
{
	void Start () 
    {
        
    }

    void Update()
    {

    }
}
