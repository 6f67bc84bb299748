/*
 * Payload for a bubble popup: the resource key or text, and the object id reported on click.
 */
using UnityEngine;

public class FieldGUIPopupData {

	public string   value;
	public int      objectId;
	
	public FieldGUIPopupData() {}
}
