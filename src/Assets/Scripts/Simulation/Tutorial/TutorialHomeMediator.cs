/*
 * Reads the tutorial controller's phase at every event instead of caching it, so a phase switch
 * takes effect at once. Start adds the rename listener on top of the home ones and points the
 * player at the phase's goal. The overridden handlers let only the goal's action through and
 * answer everything else with FOLLOW_TUTORIAL. Each goal handler calls SwitchPhase first and
 * raises OnRequestNextTutorialSimulation after, so its listeners see the new phase.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Simulation.Abstract;
using Assets.Scripts.Utils.GameEvents;
using UnityEngine;
using Utils.GameEvents;
using TutorialPhase = global::Tutorial.TutorialController.Phase;

namespace Assets.Scripts.Simulation.Tutorial
{
    /// <summary>
    /// Home during the tutorial's home phases. It leads the player to the phase's goal and turns
    /// away everything else: the rename box in RenameVillage, the phase's mission in Mission1 and
    /// Mission2, the attack on location "2" in PreBattle2. When the goal is met it switches the
    /// tutorial phase and asks for the next tutorial scene.
    /// </summary>
    public class TutorialHomeMediator : HomeMediator, ITutorialMediator
    {
        private readonly global::Tutorial.TutorialController _tutorial;

        public event Action OnRequestNextTutorialSimulation;

        public TutorialHomeMediator(GameController controller, GameGUI gui, CommandMonoBehaviour listener, global::Tutorial.TutorialController tutorial) : base(controller, gui, listener)
        {
            _tutorial = tutorial;
        }

        public override void OnSimulatorStart(AbstractSimulation simulation)
        {
            // The base start comes first: it creates _guiGameplay, which the phase hints below
            // use, and joins the home handlers that this class overrides.
            base.OnSimulatorStart(simulation);

            Listen(GameEventAggregator.OnVillageRenamed, HandlerVillageRenamed);

            TutorialPhase phase = _tutorial.phase;
            if (phase == TutorialPhase.RenameVillage)
            {
                _gui.VillageRenameBox();
            }
            else if (phase == TutorialPhase.Mission1 || phase == TutorialPhase.Mission2)
            {
                _guiGameplay.ShowArrowOnButtsonMissions();
            }
            else if (phase == TutorialPhase.PreBattle2)
            {
                ShowAttackOrArmyHelp();
            }
        }

        public override void OnSimulatorStop()
        {
            // Both arrows are hidden before the base stop so no tutorial pointer is left over the
            // next scene.
            _guiGameplay.HideArrow();
            Game.instance.HideWorldHelpArrow();
            base.OnSimulatorStop();
            // The simulator drops only home requests from a home mediator, so the tutorial
            // request is released here.
            OnRequestNextTutorialSimulation = null;
        }

        /// <summary>
        /// The rename phase blocks every button and opens the rename box again. Otherwise Store
        /// always works. Missions works only in Mission1 or Mission2, with the panel limited to
        /// that phase's mission. Attack works only in PreBattle2, with a panel for the Battle2
        /// location.
        /// </summary>
        protected override void HandlerGUIClickButtonBarButton(GameEventArgs<GameplayGUIHome.ButtonType> args)
        {
            TutorialPhase phase = _tutorial.phase;
            if (phase == TutorialPhase.RenameVillage)
            {
                _gui.VillageRenameBox();
            }
            else if (args.Value == GameplayGUIHome.ButtonType.Store)
            {
                base.HandlerGUIClickButtonBarButton(args);
            }
            else if (args.Value == GameplayGUIHome.ButtonType.Missions && (phase == TutorialPhase.Mission1 || phase == TutorialPhase.Mission2))
            {
                HideButtonsPopup();
                _guiGameplay.HideArrow();
                _gui.ShowMissionsPanel(new List<string> { CurrentMissionId });
            }
            else if (args.Value == GameplayGUIHome.ButtonType.Attack && phase == TutorialPhase.PreBattle2)
            {
                HideButtonsPopup();
                _guiGameplay.HideArrow();
                _gui.ShowAttackPanel(new MissionRequirementPVE(global::Tutorial.TutorialController.Battle2LocationId));
            }
            else
            {
                GameGUI.PopupMessage.AddMessage(Strings.Get("FOLLOW_TUTORIAL"));
            }
        }

        /// <summary>
        /// Skips the phase checks and opens the world map on the Battle2 location; the choice made
        /// there is checked in HandlerGUIClickWorldMapItem.
        /// </summary>
        protected override void HandlerClickAttackMapsButton(GameEventArgs args)
        {
            Singleton<WindowManager>.Instance.CloseWindow();
            _gui.ShowWorldMapPanel(WorldMap.instance.GetWorldItemById(global::Tutorial.TutorialController.Battle2LocationId), true);
        }

        protected override void HandlerGUIClickWorldMapItem(GameEventArgs<WorldMapItem> args)
        {
            if (_tutorial.phase != TutorialPhase.PreBattle2 || args.Value == null || args.Value.id != global::Tutorial.TutorialController.Battle2LocationId)
            {
                GameGUI.PopupMessage.AddMessage(Strings.Get("FOLLOW_TUTORIAL"));
                return;
            }

            Singleton<WindowManager>.Instance.CloseWindow();
            // The phase is read again after SwitchPhase. If it is not Battle2, the player is
            // pointed at the attack button or at the barrack instead of leaving home.
            _tutorial.SwitchPhase();
            if (_tutorial.phase == TutorialPhase.Battle2)
            {
                RequestNextTutorialSimulation();
            }
            else
            {
                ShowAttackOrArmyHelp();
            }
        }

        protected override void HandlerMissionStateChanged(Mission mission)
        {
            base.HandlerMissionStateChanged(mission);

            // Only the current phase's mission advances the tutorial; in Mission1, for example,
            // finishing Mission2Id does nothing. An open missions panel is closed first so it does
            // not stay over the next scene.
            if (mission != null && mission.state == Mission.State.Finished && mission.id == CurrentMissionId)
            {
                if (Singleton<WindowManager>.Instance.ActiveWindow is global::GUI.Missions.MissionsPanel)
                {
                    Singleton<WindowManager>.Instance.CloseWindow();
                }
                _tutorial.SwitchPhase();
                RequestNextTutorialSimulation();
            }
        }

        private void HandlerVillageRenamed(GameEventArgs<string> args)
        {
            // The rename event is pushed in any phase, so only a rename during RenameVillage
            // advances the tutorial.
            if (_tutorial.phase == TutorialPhase.RenameVillage)
            {
                _tutorial.SwitchPhase();
                RequestNextTutorialSimulation();
            }
        }

        /// <summary>
        /// Points at the attack button when the army has units, otherwise at the barrack.
        /// </summary>
        private void ShowAttackOrArmyHelp()
        {
            // An army weight above 0 counts as having units; at 0 the message and the barrack hint
            // replace the attack arrow.
            if (_simulation.army.weight > 0)
            {
                _guiGameplay.ShowArrowOnButtonAttack();
            }
            else
            {
                GameGUI.PopupMessage.AddMessage(Strings.Get("NO_ARMY"));
                ShowBarrackBuildingOnField();
            }
        }

        private string CurrentMissionId
        {
            get
            {
                // Null in every phase except Mission1 and Mission2; callers use it only in those
                // phases or compare it with a mission id.
                if (_tutorial.phase == TutorialPhase.Mission1)
                {
                    return global::Tutorial.TutorialController.Mission1Id;
                }
                return _tutorial.phase == TutorialPhase.Mission2 ? global::Tutorial.TutorialController.Mission2Id : null;
            }
        }

        private void RequestNextTutorialSimulation()
        {
            // Raises nothing when there is no subscriber, for example after OnSimulatorStop has
            // set the event to null.
            if (OnRequestNextTutorialSimulation != null)
            {
                OnRequestNextTutorialSimulation();
            }
        }
    }
}
