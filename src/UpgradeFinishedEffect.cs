/*
 * Starts both assigned particle systems together when StartAll is called.
 */
using UnityEngine;

public class UpgradeFinishedEffect : MonoBehaviour {

    [SerializeField] private ParticleSystem _ps1;
    [SerializeField] private ParticleSystem _ps2;
	
    public void StartAll()
    {
        _ps1.Play();
        _ps2.Play();
    }
}
