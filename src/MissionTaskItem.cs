/*
 * Displays one mission requirement as its task text plus a progress counter.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

public class MissionTaskItem : MonoBehaviour {
    public const char S = '/';

    [SerializeField]
    Text _text;
    [SerializeField]
    Text _value;

    MissionRequirement _missionRequirement;

    /// <summary>
    /// Setting a requirement with a null or empty task keeps the old texts. The counter reads
    /// count/total, so count 3 and total 5 give "3/5"; a total of zero or less blanks it.
    /// </summary>
    public MissionRequirement missionRequirement {
        get {
            return _missionRequirement;
        }
        set {
            _missionRequirement = value;

            if (_missionRequirement != null && !string.IsNullOrEmpty(_missionRequirement.task)) {
                _text.text = _missionRequirement.task;

                if (_missionRequirement.total > 0) {
                    _value.text = _missionRequirement.count.ToString() + S + _missionRequirement.total.ToString();
                }
                else {
                    _value.text = string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Rewrites only the counter, for use after the requirement's count changes; the task text
    /// stays as it was set.
    /// </summary>
    public void RefreshCurrentTask() {
        if (_missionRequirement != null && !string.IsNullOrEmpty(_missionRequirement.task)) {
            if (_missionRequirement.total > 0) {
                _value.text = _missionRequirement.count.ToString() + S + _missionRequirement.total.ToString();
            }
            else {
                _value.text = string.Empty;
            }
        }
    }
}
