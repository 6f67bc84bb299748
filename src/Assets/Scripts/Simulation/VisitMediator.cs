using System;
using Assets.Scripts.Simulation.Abstract;
using Assets.Scripts.Utils.GameEvents;
using UnityEngine;
using Utils.GameEvents;

namespace Assets.Scripts.Simulation
{
    /// <summary>
    /// Mediator of a visit to a friend's village: hands the loaded objects to the VisitSimulation,
    /// shows the visit HUD with the friend's title and level, and asks to go home when the HUD's
    /// home button is pressed.
    /// </summary>
    public class VisitMediator : IAnotherMediator
    {
        private readonly GameGUI _gui;
        private readonly CommandMonoBehaviour _listener;
        private readonly FriendResponseData _data;

        public event Action OnRequestReturnHome;

        public VisitMediator(GameController controller, GameGUI gui, CommandMonoBehaviour listener, FriendResponseData data)
        {
            _gui = gui;
            _listener = listener;
            _data = data;
        }

        public void OnSimulatorStart(AbstractSimulation simulation)
        {
            VisitSimulation visit = simulation as VisitSimulation;
            if (visit == null)
            {
                throw new UnityException("Wrong simulation");
            }
            visit.SetData(_data.objects);

            GameplayGUIVisit guiVisit = _gui.ShowVisitGameplayGui();
            guiVisit.villageTitle = _data.profile.title;
            guiVisit.villageLevel = _data.profile.level.ToString();

            _listener.Subscribe<GameEventArgs>(GUIEventAggregator.ClickGoHomeButton, HandlerClickGoHomeButton);
        }

        public void OnSimulatorStop()
        {
            _listener.UnSubscribe<GameEventArgs>(GUIEventAggregator.ClickGoHomeButton);
        }

        public void OnCameraMoved()
        {
            _gui.fieldGUIContainer2.OnMoveCamera();
        }

        private void HandlerClickGoHomeButton(GameEventArgs args)
        {
            if (OnRequestReturnHome != null)
            {
                OnRequestReturnHome();
            }
        }
    }
}
