/*
 * Runs the second tutorial battle on top of the shared battle mediator. When the simulation
 * starts, it loads the battle objects and opens the attack GUI with zeroed counters and limits. It
 * then builds mission statistics from the defender profile, subscribes the skip, surrender and
 * finish-panel buttons, and points a help arrow at a fixed map cell. The arrow is hidden once the
 * whole army has landed or the battle finishes, and finishing also advances the tutorial
 * controller. On a win the world-map location is updated from the star count, missions are told
 * the result either way, and OnSimulatorStop removes the button subscriptions and clears the
 * popups.
 */
using System;
using Assets.Scripts.Simulation.Abstract;
using Assets.Scripts.Utils.GameEvents;
using Library;
using Simulation.Tutorial;
using Tutorial;
using UnityEngine;

namespace Assets.Scripts.Simulation.Tutorial
{
	public class TutorialBattle2Mediator : AbstractBattleMediator, ITutorialMediator
	{
		/// <summary>
		/// The tutorial controller is kept so FinishBattle can advance the tutorial; the other
		/// arguments go unchanged to the base mediator.
		/// </summary>
		public TutorialBattle2Mediator(GameController controller, GameGUI gui, global::Utils.GameEvents.CommandMonoBehaviour listener, BattleSimulationData data, IArmyManager army, TutorialController tutorial) : base(controller, gui, listener, data, army)
		{
			_tutorial = tutorial;
		}

		private global::Tutorial.TutorialController _tutorial;

		public event Action OnRequestNextTutorialSimulation;
		
		public override void OnSimulatorStart(AbstractSimulation simulation)
		{
			// The cast yields null for any other simulation type, and the check below turns that
			// into an exception before any state is touched.
			this._simulation = (simulation as BattleSimulation);

			if (this._simulation == null)
			{
				throw new UnityException("Wrong simulation");
			}

			this._simulation.SetData(this._data.objects);

			var profileItem = this._data.profileDefender;
	        this._guiGameplay = this._gui.ShowAttackGameplayGui();
	        this._guiGameplay.SetTime(0);
	        this._guiGameplay.armyInAction = 0;
	        this._guiGameplay.armyKilled = 0;

	        this._guiGameplay.ShowArmyItemsPanel(this._armyHolder);

	        this._guiGameplay.playerMorale = 0;
	        this._guiGameplay.playerMoraleLimit = 0;

	        this._guiGameplay.playerCoinsLimit = 0;
	        this._guiGameplay.playerFoodLimit = 0;
	        this._guiGameplay.playerOpalsLimit = 0;

	        this._guiGameplay.attackerTitle = Player.instance.villageTitle;

	        this._guiGameplay.rivalMoraleLimit = 0;

	        this._guiGameplay.rivalCoinsLimit = 0;
	        this._guiGameplay.rivalFoodLimit = 0;
	        this._guiGameplay.rivalOpalsLimit = 0;

	        this._guiGameplay.defenderTitle = profileItem.title;

	        long coinLimit = profileItem.coins;
	        long foodLimit = profileItem.food;
	        long opalsLimit = profileItem.opals;
	        long moraleOption = profileItem.morale;
	        long moraleLimit = Game.inventory.GetItemById("morale").value;
	        
	        // Built the same way as in InitStatistics: the defender profile supplies the coin,
	        // food, opal and morale values, and the current morale inventory item supplies the
	        // morale limit.
	        this._statistics = new BattleStatisticsMission(this._data.mapItem, coinLimit, foodLimit, opalsLimit, moraleLimit, moraleOption, true);
	        
	         this.RefreshProgress(0f, 0f, 0f, 0f, 0f, true);

	        this._unitsKilled = 0;
	        this._spellsFinished = 0;
	        this._nextUid = 1;

	        // These three subscriptions are paired with the UnSubscribe calls in OnSimulatorStop,
	        // so adding a button here needs a matching removal there.
	        this._listener.Subscribe<GameEventArgs>(GUIEventAggregator.ClickSkipBattleButton, this.HandlerOnClickButtonSkipBattle);
	        this._listener.Subscribe<GameEventArgs>(GUIEventAggregator.ClickSurrenderButton, this.HandlerOnClickButtonHome);
	        this._listener.Subscribe<GameEventArgs>(GUIEventAggregator.ClickAttackFinishPanelOkButton, this.HandlerOnAttackFinishPanelOkButton);

	        this._started = true;

	        this._phase = Phase.PhaseNone;

			Singleton<AudioManager>.Instance.PlayFightMusicRepeatedly();
			
			// The arrow stays up until OnUnitDispatched sees the full army weight landed or
			// FinishBattle runs.
			Game.instance.ShowWorldHelpArrow(this._simulation.transform, IsoMath.isoToWorld2(new IsoPoint(45, 31)), 0f);
		}
 
		public override void OnSimulatorStop()
		{
			this._started = false;
			
			this._listener.UnSubscribe<GameEventArgs>(GUIEventAggregator.ClickSkipBattleButton);
			this._listener.UnSubscribe<GameEventArgs>(GUIEventAggregator.ClickSurrenderButton);
			this._listener.UnSubscribe<GameEventArgs>(GUIEventAggregator.ClickAttackFinishPanelOkButton);
			
	        this._gui.fieldGUIContainer2.Clear();

	        this._unitsHealthPopups.Clear();
	        this._buildingsHealthPopups.Clear();

	        this._phase = Phase.PhaseNone;
		}

        public override void OnUnitDispatched(LibraryItem libraryItem, int uid, int x, int y)
        {
	        base.OnUnitDispatched(libraryItem, uid, x, y);

	        // Equal landed and total weight means the last unit is down; with a total of 10, the
	        // arrow stays until the dispatch that brings the landed weight to 10.
	        if (this._armyHolder.weightLanded == this._armyHolder.weightTotal)
	        {
		        Game.instance.HideWorldHelpArrow();
	        }
        }
        
        protected override void FinishBattle()
        {
	        base.FinishBattle();
	        
	        // The tutorial is advanced only after the base finish logic has run.
	        this._tutorial.SwitchPhase();
	        
	        Game.instance.HideWorldHelpArrow();
        }
        
        protected override void InitStatistics()
        {
	        var profileItem = this._data.profileDefender;
	        long coinLimit = profileItem.coins;
	        long foodLimit = profileItem.food;
	        long opalsLimit = profileItem.opals;
	        long moraleOption = profileItem.morale;
	        long moraleLimit = Game.inventory.GetItemById("morale").value;
	        
            this._statistics = new BattleStatisticsMission(this._data.mapItem, coinLimit, foodLimit, opalsLimit, moraleLimit, moraleOption, true);
        }

        protected override void OnBattleFinished()
        {
            if (this._statistics.battleWin)
            {
                if (this._data.mapItem != null)
                {
                    var stars = this._statistics.stars;

                    // As in the first battle, any win below 3 stars is recorded as Completed
                    // state.
                    var state = stars == 3 ? WorldMapItem.State.CompletedFinal : WorldMapItem.State.Completed;

                    WorldMap.instance.ChangeLocationState(this._data.mapItem.id, state, stars, this._statistics.attackerCoins, this._statistics.attackerFood);
                }
            }
            
            // Runs on a loss too, and also when mapItem is null, so missions get the outcome in
            // every case.
            Game.missions.OnPVEBattleFinished(this._data.mapItem, this._statistics.battleWin);
        }
	}
}
