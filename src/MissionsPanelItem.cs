/*
 * Renders one mission in the missions list: title, description, one task row per finish
 * requirement, an avatar, reward slots, and a help or finish button depending on mission state.
 * OnCreate must be called once with a shared cache transform before OnShow. OnShow and OnHide
 * alternate, and _shown makes repeated calls do nothing. Task rows are pooled in _cacheOfTaskItems
 * and parked under that cache while unused. Button clicks are forwarded to subscribers through
 * HandlerClickHelp and HandlerClickFinish.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

public class MissionsPanelItem : MonoBehaviour {
    [SerializeField]
    GUI.ImageMissionAvatar _avatar;

    [SerializeField]
    Text _title;

    [SerializeField]
    Text _description;

    [SerializeField]
    PriceItem[] _rewards;

    [SerializeField]
    Button _buttonHelp;
    [SerializeField]
    Button _buttonFinish;

    [SerializeField]
    MissionTaskItem _taskItemPrefab;

    [SerializeField]
    Text _lbHelp;
    [SerializeField]
    Text _lbFinish;

    public event System.Action<MissionsPanelItem> HandlerClickHelp;
    public event System.Action<MissionsPanelItem> HandlerClickFinish;

    Mission _mission;
    bool _shown;
    /// <summary>
    /// Parent for parked task rows; the missions panel passes in the same transform it uses for
    /// parked mission items.
    /// </summary>
    Transform _cache;
    Stack<MissionTaskItem> _cacheOfTaskItems;
    List<MissionTaskItem> _taskItems;

    public void OnCreate(Transform cache) {
        _cache = cache;

        _cacheOfTaskItems = new Stack<MissionTaskItem>();
        // The template row is pooled first, so the first AddTaskItem reuses it before
        // instantiating copies.
        RemoveTaskItem(_taskItemPrefab);

        _buttonFinish.gameObject.SetActive(false);
        _buttonHelp.gameObject.SetActive(false);

        _taskItems = new List<MissionTaskItem>();

        _shown = false;

        _lbHelp.text = Strings.Get("UI_MISSIONS_HELP");
        _lbFinish.text = Strings.Get("UI_MISSIONS_FINISH");
    }

    public void OnShow(Mission mission) {
        if (!_shown) {
            _mission = mission;

            _title.text = string.IsNullOrEmpty(_mission.title) ? string.Empty : _mission.title;
            _description.text = string.IsNullOrEmpty(_mission.description) ? string.Empty : _mission.description;

            LibraryItem libraryItem = null;

            List<MissionRequirement> requirements = _mission.GetRequirementsByMode(MissionRequirement.Mode.Finish);
            if (requirements.Count > 0) {
                MissionTaskItem taskItem = null;
                // Task rows are inserted in order directly after the description: with the
                // description at sibling index 2, three requirements go to indices 3, 4 and 5.
                int siblingIndex = _description.transform.GetSiblingIndex();
                foreach (MissionRequirement requirement in requirements) {
                    taskItem = AddTaskItem(++siblingIndex);
                    taskItem.missionRequirement = requirement;
                    _taskItems.Add(taskItem);

                    // For these requirement kinds, requirement.value is looked up as a library id
                    // for the avatar; each match overwrites the last, so the last matching
                    // requirement decides.
                    if (requirement is MissionRequirementHaveFinishedBuilding ||
                        requirement is MissionRequirementDispatchUnit ||
                        requirement is MissionRequirementHireUnitById ||
                        requirement is MissionRequirementUpgradeUnitById) {
                        libraryItem = Singleton<Library.LibraryContainer>.Instance.GetItemById(requirement.value);
                    }
                }
            }

            // When no lookup produced an item, the castle_l01 library item is used as the avatar.
            if (libraryItem == null) {
                libraryItem = Singleton<Library.LibraryContainer>.Instance.GetItemById("castle_l01");
            }

            _avatar.libraryItem = libraryItem;

            // Rewards
            Price[] mrPrice = _mission.rewards;

            // Reward slots past the mission's reward count are hidden; rewards beyond the slot
            // count are not shown.
            for (int i = 0; i < _rewards.Length; i++) {
                if (i < mrPrice.Length) {
                    if (!_rewards[i].gameObject.activeSelf) {
                        _rewards[i].gameObject.SetActive(true);
                    }

                    _rewards[i].price = mrPrice[i];
                }
                else if (_rewards[i].gameObject.activeSelf) {
                    _rewards[i].gameObject.SetActive(false);
                }
            }

            RefreshButtons();

            _shown = true;
        }
    }

    /// <summary>
    /// Returns task rows to the pool but keeps _mission, so RefreshButtons and the mission getter
    /// still see the last mission.
    /// </summary>
    public void OnHide() {
        if (_shown) {
            foreach (MissionTaskItem taskItem in _taskItems) {
                RemoveTaskItem(taskItem);
            }
            _taskItems.Clear();

            _shown = false;
        }
    }

    /// <summary>
    /// The arrow is placed only if the button is active, meaning RefreshButtons has matched the
    /// state; otherwise nothing happens.
    /// </summary>
    public void ShowArrowOnHelp() {
        if (_buttonHelp.gameObject.activeSelf) {
            GameGUI.instance.ShowHelpArrowOn(_buttonHelp.transform as RectTransform, true);
        }
    }

    public void ShowArrowOnFinish() {
        if (_buttonFinish.gameObject.activeSelf) {
            GameGUI.instance.ShowHelpArrowOn(_buttonFinish.transform as RectTransform, true);
        }
    }

    public void RefreshTasks() {
        foreach (MissionTaskItem taskItem in _taskItems) {
            taskItem.RefreshCurrentTask();
        }
    }

    /// <summary>
    /// ReadyToFinish shows only the finish button, Started only the help button, and other states
    /// neither; with no mission yet, the buttons are left as they are.
    /// </summary>
    public void RefreshButtons() {
        if (_mission != null) {
            if (_mission.state == Mission.State.ReadyToFinish) {
                _buttonHelp.gameObject.SetActive(false);
                _buttonFinish.gameObject.SetActive(true);
            }
            else if (_mission.state == Mission.State.Started) {
                _buttonFinish.gameObject.SetActive(false);
                _buttonHelp.gameObject.SetActive(true);
            }
            else {
                _buttonFinish.gameObject.SetActive(false);
                _buttonHelp.gameObject.SetActive(false);
            }
        }
    }

    public void HandlerButtonFinish() {
        if (HandlerClickFinish != null) {
            HandlerClickFinish(this);
        }
    }

    public void HandlerButtonHelp() {
        if (HandlerClickHelp != null) {
            HandlerClickHelp(this);
        }
    }

    public Mission mission {
        get {
            return _mission;
        }
    }

    public void RemoveTaskItem(MissionTaskItem item) {
        item.transform.SetParent(_cache, false);
        _cacheOfTaskItems.Push(item);
    }

    /// <summary>
    /// The row becomes a child of this item at the given sibling index; the caller sets its
    /// requirement.
    /// </summary>
    public MissionTaskItem AddTaskItem(int siblingIndex) {
        MissionTaskItem item = null;

        if (_cacheOfTaskItems.Count > 0) {
            item = _cacheOfTaskItems.Pop();
        }
        else {
            item = Instantiate<MissionTaskItem>(_taskItemPrefab);
        }

        item.transform.SetParent(transform, false);
        item.transform.SetSiblingIndex(siblingIndex);

        return item;
    }
}
