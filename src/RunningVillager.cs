using UnityEngine;

/// <summary>
/// Has no fields, and its Start and Update bodies are empty.
/// </summary>
public class RunningVillager : MonoBehaviour {

    // Use this for initialization
    void Start () {
		


	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
