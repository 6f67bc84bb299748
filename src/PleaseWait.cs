using UnityEngine;

/// <summary>
/// Full-screen overlay that blocks input while a server reply is awaited; GameGUI shows and hides
/// it. The spinner turns once a second while it is shown.
/// </summary>
public class PleaseWait : MonoBehaviour
{
    [SerializeField]
    private Transform _spinner;

    private void Update()
    {
        _spinner.Rotate(0f, 0f, -360f * Time.deltaTime);
    }
}
