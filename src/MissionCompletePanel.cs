/*
 * Animates a mission-complete banner with the mission title and the mission's rewards in the
 * configured slots, then starts hiding it after two seconds.
 */
using GUI;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

public class MissionCompletePanel : MonoBehaviour {
    [SerializeField]
    Text _textMissionName;

    [SerializeField]
    Text _textMissionComplete;

    [SerializeField]
    PriceItem[] _rewards;

    Vector3 _groupPosition;
    Coroutine _coroutine;

    public void OnShow(Mission mission) {
        GetComponent<Animator>().SetBool("Visible", true);

        _textMissionName.text = mission.title;
        _textMissionComplete.text = Strings.instance.Get("MISSION_COMPLETE_TITLE");

        // Slots past the mission's reward count are hidden, or all slots when rewards is null;
        // rewards beyond the slot count are not shown.
        for (int i = 0; i < _rewards.Length; i++) {
            if (mission.rewards != null && i < mission.rewards.Length) {
                if (!_rewards[i].gameObject.activeSelf) {
                    _rewards[i].gameObject.SetActive(true);
                }

                _rewards[i].price = mission.rewards[i];
            }
            else if (_rewards[i].gameObject.activeSelf) {
                _rewards[i].gameObject.SetActive(false);
            }
        }

        _coroutine = StartCoroutine(WaitAndClose());
    }

    /// <summary>
    /// Only clears the Animator's Visible flag; the object stays active until OnMessageBoxHide or
    /// HideForce deactivates it, which is what MissionCompleteContainer waits for.
    /// </summary>
    System.Collections.IEnumerator WaitAndClose() {
        yield return new WaitForSeconds (2);
        GetComponent<Animator>().SetBool("Visible", false);
        _coroutine = null;
    }

    public void HideForce() {
        if (_coroutine != null) {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        GetComponent<Animator>().SetBool("Visible", false);
        gameObject.SetActive(false);
    }

    public void OnMessageBoxShow() {

    }

    public void OnMessageBoxHide() {
        gameObject.SetActive(false);
    }
}
