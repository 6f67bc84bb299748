/*
 * Lists the player's started missions as pooled item views and keeps them in step with mission
 * state changes. OnCreate must run first to build the pool and the window title. Initialize then
 * fills the list from Game.missions and subscribes to state changes, and OnClose undoes both.
 * While shown, items sit in _items keyed by mission id; removed items are parked under _cache in
 * _cacheStack so later missions reuse them. When a list of tutorial mission ids is passed, only
 * those missions appear, a help arrow points at one of them, and the window cannot close until all
 * of them are gone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Assets.Scripts.Utils.GameEvents;

#pragma warning disable 0649

namespace GUI.Missions {
    public class MissionsPanel : AbstractWindow {
        [SerializeField]
        RectTransform _contaner;
        [SerializeField]
        RectTransform _cache;
        [SerializeField]
        MissionsPanelItem _itemPrefab;
        [SerializeField]
        WindowTitle _windowTitlePrefab;

        /// <summary>
        /// Holds the items currently shown, keyed by mission id; an id is present only while its
        /// item sits under _contaner.
        /// </summary>
        Dictionary<string, MissionsPanelItem> _items;
        Stack<MissionsPanelItem> _cacheStack;
        WindowTitle _windowTitle;
        /// <summary>
        /// Null outside tutorial mode; when set, it filters which missions get items and turns on
        /// help-arrow handling.
        /// </summary>
        List<string> _tutorialMissionIds;

        /// <summary>
        /// The item the shared help arrow currently points at, or null when this panel has placed
        /// no arrow.
        /// </summary>
        MissionsPanelItem _helpArrowTarget;

        public override void OnCreate() {
            _items = new Dictionary<string, MissionsPanelItem>();

            _cacheStack = new Stack<MissionsPanelItem>();

            _tutorialMissionIds = null;
            _helpArrowTarget = null;

            // The scene's template item is itself prepared and pushed into the pool, so the first
            // AddMissionItem reuses it before any copy is instantiated.
            _itemPrefab.OnCreate(_cache);
            RemoveMissionItem(_itemPrefab);

            _windowTitle = Instantiate<WindowTitle>(_windowTitlePrefab, transform, false);
            _windowTitle.Text = Strings.Get("MISSIONS_PANEL_TITLE");
            _windowTitle.addCloseListener(HandlerCloseButtonClick);
        }

        /// <summary>
        /// Dictionary.Add throws if an id is already in _items, so OnClose must clear the list
        /// before the next Initialize.
        /// </summary>
        public void Initialize(List<string> tutorialMissionIds = null) {
            _tutorialMissionIds = tutorialMissionIds;

            MissionController missions = Game.missions;

            List<Mission> currentMissions = missions.startedMissions;

            MissionsPanelItem missionItem;
            if (_tutorialMissionIds == null) {
                foreach (Mission mission in currentMissions) {
                    missionItem = AddMissionItem(mission);
                    _items.Add(mission.id, missionItem);
                }
            }
            else {
                foreach (Mission mission in currentMissions) {
                    if (_tutorialMissionIds.Contains(mission.id)) {
                        missionItem = AddMissionItem(mission);
                        _items.Add(mission.id, missionItem);

                        // Only the first matching tutorial mission gets the arrow; later ones are
                        // listed without it.
                        if (_helpArrowTarget == null) {
                            RefreshHelpArrow(missionItem);
                        }
                    }
                }
            }

            missions.HandlerMissionStateChanged += HandlerMissionStateChanged;
        }

        /// <summary>
        /// Hides any help arrow that is up, then points it at the target's help button while the
        /// mission is Started, or at its finish button when it is ReadyToFinish; passing null only
        /// hides the arrow.
        /// </summary>
        void RefreshHelpArrow(MissionsPanelItem target) {
            GameGUI.instance.HideHelpArrow();

            _helpArrowTarget = target;

            if (_helpArrowTarget != null) {
                if (_helpArrowTarget.mission.state == Mission.State.Started) {
                    _helpArrowTarget.ShowArrowOnHelp();
                }
                else if (_helpArrowTarget.mission.state == Mission.State.ReadyToFinish) {
                    _helpArrowTarget.ShowArrowOnFinish();
                }
            }
        }

        /// <summary>
        /// A Started mission gains an item if it passes the tutorial filter, a ReadyToFinish one
        /// gets its buttons and task counts refreshed, and a Finished one has its item pooled;
        /// other states are ignored.
        /// </summary>
        void HandlerMissionStateChanged(Mission mission) {
            if (mission.state == Mission.State.Started) {
                // Guards against a second Started notification for a mission already listed, which
                // would otherwise make Dictionary.Add throw.
                if (!_items.ContainsKey(mission.id)) {
                    if (_tutorialMissionIds == null) {
                        MissionsPanelItem missionItem = AddMissionItem(mission);
                        _items.Add(mission.id, missionItem);
                    }
                    else if (_tutorialMissionIds.Contains(mission.id)) {
                        MissionsPanelItem missionItem = AddMissionItem(mission);
                        _items.Add(mission.id, missionItem);

                        if (_helpArrowTarget == null) {
                            RefreshHelpArrow(missionItem);
                        }
                    }
                }
            }
            else if (mission.state == Mission.State.ReadyToFinish) {
                if (_items.ContainsKey(mission.id)) {
                    _items[mission.id].RefreshButtons();
                    _items[mission.id].RefreshTasks();

                    // In tutorial mode the arrow moves to this item's finish button, even if it
                    // was pointing at another mission.
                    if (_tutorialMissionIds != null) {
                        RefreshHelpArrow(_items[mission.id]);
                    }
                }
            }
            else if (mission.state == Mission.State.Finished) {
                if (_items.ContainsKey(mission.id)) {
                    MissionsPanelItem missionItem = _items[mission.id];
                    _items.Remove(mission.id);

                    RemoveMissionItem(missionItem);

                    // The arrow is cleared only when it pointed at the finished mission's item.
                    if (_helpArrowTarget != null && _helpArrowTarget.mission.id == mission.id) {
                        RefreshHelpArrow(null);
                    }
                }
            }
        }

        void HandlerMissionPanelItemClickFinish(MissionsPanelItem item) {
            // Acts only while the mission is ReadyToFinish; clicks in any other state do nothing.
            if (item.mission != null && item.mission.state == Mission.State.ReadyToFinish) {
                Game.missions.SetMissionFinished(item.mission, false);
            }
        }

        void HandlerMissionPanelItemClickHelp(MissionsPanelItem item) {
            if (item.mission != null && item.mission.state == Mission.State.Started) {
                GUIEventAggregator.ClickMissionHelp.Push(new GameEventArgs<Mission>(item.mission));
            }
        }

        public override bool CanClose {
            get {
                // The check reduces to "no tutorial filter, or no items left". In tutorial mode
                // the window therefore stays open until every listed tutorial mission has finished
                // and its item has been removed.
                return _tutorialMissionIds == null || (_tutorialMissionIds != null && _items.Count == 0);
            }
        }

        public override void OnClose() {
            _tutorialMissionIds = null;

            if (_helpArrowTarget != null) {
                GameGUI.instance.HideHelpArrow();
                _helpArrowTarget = null;
            }

            // Pairs with the subscription in Initialize, so a closed panel no longer reacts to
            // mission changes.
            Game.missions.HandlerMissionStateChanged -= HandlerMissionStateChanged;

            MissionsPanelItem[] missionItems = new MissionsPanelItem[_items.Count];
            _items.Values.CopyTo(missionItems, 0);

            foreach (MissionsPanelItem item in missionItems) {
                RemoveMissionItem(item);
            }

            _items.Clear();
        }

        /// <summary>
        /// Detaches this panel's click handlers before pooling, so reusing the item in
        /// AddMissionItem does not subscribe them twice; OnHide returns the item's task rows to its
        /// own pool.
        /// </summary>
        void RemoveMissionItem(MissionsPanelItem item) {
            item.HandlerClickFinish -= HandlerMissionPanelItemClickFinish;
            item.HandlerClickHelp -= HandlerMissionPanelItemClickHelp;

            item.OnHide();

            item.transform.SetParent(_cache, false);
            _cacheStack.Push(item);
        }

        /// <summary>
        /// Takes an item from the pool or instantiates a fresh copy of the template, then moves it
        /// to the end of _contaner so newer missions appear last. It fills the item via OnShow and
        /// hooks its click events; the caller records it in _items.
        /// </summary>
        MissionsPanelItem AddMissionItem(Mission mission) {
            MissionsPanelItem item;

            if (_cacheStack.Count > 0) {
                item = _cacheStack.Pop();
            }
            else {
                item = Instantiate<MissionsPanelItem>(_itemPrefab);
                item.OnCreate(_cache);
            }

            item.transform.SetParent(_contaner, false);
            item.transform.SetAsLastSibling();
            item.OnShow(mission);

            item.HandlerClickFinish += HandlerMissionPanelItemClickFinish;
            item.HandlerClickHelp += HandlerMissionPanelItemClickHelp;

            return item;
        }
    }
}
