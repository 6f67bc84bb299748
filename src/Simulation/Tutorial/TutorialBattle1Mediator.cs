/*
 * Scripts the first tutorial battle as a fixed sequence: OnSimulatorStart builds the army and
 * every unit placement as a queue of deployments, each with an army slot, a map cell and a delay.
 * The player taps once, near the first queued cell, which dispatches that unit and starts the
 * battle. OnSimulationUpdate then counts frames and dispatches the remaining queued units at their
 * delays, while a help arrow and the camera lead the player to the first cell. When the battle
 * ends the tutorial controller advances, the world map and missions get the result, and the finish
 * panel's OK button closes the window and raises OnRequestNextTutorialSimulation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Simulation;
using Assets.Scripts.Simulation.Abstract;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.GameEvents;
using Library;
using Simulation.Tutorial;
using UnityEngine;

namespace Simulation.Tutorial
{
public class TutorialBattle1Mediator : Assets.Scripts.Simulation.Abstract.AbstractBattleMediator, ITutorialMediator
{
    /// <summary>
    /// No army manager is passed to the base; the army holder is built from the deploy queue in
    /// OnSimulatorStart instead.
    /// </summary>
    public TutorialBattle1Mediator(GameController controller, GameGUI gui, global::Utils.GameEvents.CommandMonoBehaviour listener, BattleSimulationData data, global::Tutorial.TutorialController tutorial) : base(controller, gui, listener, data, null)
    {
        _helpArrow = null;
        _tutorial = tutorial;
    }

    public event Action OnRequestNextTutorialSimulation;

    /// <summary>
    /// One scripted dispatch: Index picks the slot in the armyItems array filled in
    /// OnSimulatorStart, Position is the iso cell, and FrameOffset is the delay after the tap,
    /// measured in pairs of frames.
    /// </summary>
    private struct UnitDeploy
    {
        public readonly int Index;

        public readonly IsoPoint Position;

        public readonly int FrameOffset;

        public UnitDeploy(int index, IsoPoint position, int frameOffset)
        {
            Index = index;
            Position = position;
            FrameOffset = frameOffset;
        }
    }

    /// <summary>
    /// Read and consumed from the head only, so entries must stay in ascending FrameOffset order; a
    /// smaller offset queued behind a larger one would never match and would stall every later
    /// dispatch.
    /// </summary>
    private Queue<UnitDeploy> _deployQueue;

    /// <summary>
    /// Last uid handed out; it is pre-incremented on each dispatch, so uids run 1, 2, 3 and so on.
    /// </summary>
    private int _unitIdxCounter;

    private int _frameDeployCurr;

    /// <summary>
    /// Frame number at the player's tap; all later delays are measured from it.
    /// </summary>
    private int _frameDeployStart;

    private HelpArrow _helpArrow;
    private global::Tutorial.TutorialController _tutorial;

    public override void OnSimulatorStart(AbstractSimulation simulation)
    {
        this._simulation = (simulation as BattleSimulation);

	    if (this._simulation == null)
	    {
		    throw new UnityException("Wrong simulation");
	    }

        this._simulation.SetData(this._data.objects);

        var profileItem = this._data.profileDefender;

        long coinLimit = profileItem.coins;
        long foodLimit = profileItem.food;
        long opalsLimit = profileItem.opals;
        long moraleOption = profileItem.morale;
        long moraleLimit = Game.inventory.GetItemById("morale").value;

        this._statistics = new BattleStatisticsMission(this._data.mapItem, coinLimit, foodLimit, opalsLimit, moraleLimit, moraleOption, false);
        this.RefreshProgress(0f, 0f, 0f, 0f, 0f, true);
	   
	    // Three slots, one per unit type; their counts of 1, 20 and 10 match the number of
	    // deployments queued for each slot below.
	    var armyItems = new ArmyItemData[3];
	   
	    this._deployQueue = new Queue<UnitDeploy>();
		
        {
	        var item = Library.LibraryContainer.instance.GetItemById("mage_l01");

            armyItems[0] = new ArmyItemData(item, 1);
            
            var pt = new IsoPoint(30, 45);
            
            // Offset 0 is never waited on, because this first entry is dispatched by the tap in
            // OnSimulationTap.
            this._deployQueue.Enqueue(new UnitDeploy(0, pt, 0));	
        }
        
        {
	        var item = Library.LibraryContainer.instance.GetItemById("gnome_l03");

            armyItems[1] = new ArmyItemData(item, 20);
            
            var pt = new IsoPoint(32, 43);
            
            { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 6)); }
            { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 7)); }
            { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 10)); }
            { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 11)); }
            { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 14)); }
            { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 15)); }
            {
	            pt = new IsoPoint(46, 34);

                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 26)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 27)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 28)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 31)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 32)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 35)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 36)); }
            }
            {
	            pt = new IsoPoint(47, 52);

                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 47)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 48)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 49)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 52)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 53)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 56)); }
                { this._deployQueue.Enqueue(new UnitDeploy(1, pt, 57)); }
            }
        }
        
        {
	        var item = Library.LibraryContainer.instance.GetItemById("elf_l03");

            armyItems[2] = new ArmyItemData(item, 10);
            
            var pt = new IsoPoint(64, 43);
            
            this._deployQueue.Enqueue(new UnitDeploy(2, pt, 68));
            this._deployQueue.Enqueue(new UnitDeploy(2, pt, 69));
            this._deployQueue.Enqueue(new UnitDeploy(2, pt, 70));
            this._deployQueue.Enqueue(new UnitDeploy(2, pt, 73));
            this._deployQueue.Enqueue(new UnitDeploy(2, pt, 74));
            this._deployQueue.Enqueue(new UnitDeploy(2, pt, 77));
            this._deployQueue.Enqueue(new UnitDeploy(2, pt, 78));
            this._deployQueue.Enqueue(new UnitDeploy(2, pt, 81));
            this._deployQueue.Enqueue(new UnitDeploy(2, pt, 82));
            this._deployQueue.Enqueue(new UnitDeploy(2, pt, 83));
        }

        // The queue holds 31 entries at this point, the total number of units the holder will hand
        // out.
        this._armyHolder = new BattleArmyItemsHolder(armyItems, this._deployQueue.Count);
	    
        
        this._unitIdxCounter = 0;
	    // Resetting the counter makes OnSimulationUpdate move the camera to the first deploy cell
	    // on its first call, when the counter reaches 1.
	    this._frame = 0;
        this._frameDeployStart = 0;

        this._phase = Phase.PhasePreview;

        this._listener.Subscribe<GameEventArgs>(GUIEventAggregator.ClickAttackFinishPanelOkButton, this.HandlerOnAttackFinishPanelOkButton);

        // The queue was just filled, so Peek returns the first entry at (30, 45) for the help
        // arrow.
        var nextDeploy = this._deployQueue.Peek();
        
        Singleton<Game>.Instance.ShowWorldHelpArrow(this._simulation.transform, IsoMath.isoToWorld2(nextDeploy.Position), 0f);
    }
    
    public override void OnSimulatorStop()
    {
	    this._listener.UnSubscribe<GameEventArgs>(GUIEventAggregator.ClickAttackFinishPanelOkButton);
        
        this._gui.fieldGUIContainer2.Clear();

        this._unitsHealthPopups.Clear();
        this._buildingsHealthPopups.Clear();

        this._phase = Phase.PhaseNone;
    }

    public override void OnSimulationTap(int x, int y)
    {
        switch (this._phase)
        {
            case Phase.PhasePreview:
                
                var nextDeploy = this._deployQueue.Peek().Position;
                
                // Accepts a tap anywhere in the 3x3 block of cells centred on the queued point;
                // with (30, 45), x from 29 to 31 and y from 44 to 46 qualify, and any other tap is
                // ignored.
                if (x >= nextDeploy.x - 1 && x <= nextDeploy.x + 1 && y >= nextDeploy.y - 1 && y <= nextDeploy.y + 1)
                {
                    var point = new IsoPoint(x, y);
        
                    var nextUnit = this._deployQueue.Dequeue();

                    var item = this._armyHolder.UseUnitByIndex(nextUnit.Index);
		            
                    // The unit lands on the tapped cell, which can be one cell away from the
                    // queued position.
                    this._simulation.DispatchUnit(item, ++this._unitIdxCounter, point.x, point.y);
                    
                    this._phase = Phase.PhaseBattleStarted;
                    this._frameDeployStart = this._frame;
                    
                    // BattleStart gets the same frame number stored as the deploy base, so both
                    // count from the tap.
                    this._simulation.BattleStart(this._frame);
        
                    this._controller.OnBattleStart(Game.time.GetUnixTimeInt32());
                
                    Game.instance.HideWorldHelpArrow();

                    Game.instance.MoveCameraTo(this._simulation.cameraStartPosition + Vector3.down * 0.5f, 1.3f);
                }
                
                break;
        }
    }

    public override void OnSimulationUpdate()
    {
        this._frame++;
        
        switch (this._phase)
        {
            case Phase.PhaseBattleStarted:
                
                if (this._deployQueue.Count > 0)
                {
                    var offset = this._frame - this._frameDeployStart;
        
                    // Delays are doubled: the entry with FrameOffset 6 goes out 12 frames after
                    // the tap, and the last one at 83 goes out after 166. The test is an exact
                    // match, which works because the counter rises by one per update in this phase
                    // and the queue is sorted.
                    if (offset == this._deployQueue.Peek().FrameOffset * 2)
                    {
                        var nextUnit = this._deployQueue.Dequeue();

                        var item = this._armyHolder.UseUnitByIndex(nextUnit.Index);

                        this._simulation.DispatchUnit(item, ++this._unitIdxCounter, nextUnit.Position.x, nextUnit.Position.y);
                    }
                }
                
                break;
            
            case Phase.PhaseBattleFinished:
                
                if (this._preparingToShowFinish)
                {
                    // This is a second increment, so while waiting for the finish panel the
                    // counter advances two frames per update.
                    this._frame++;

                    if (this._frame >= this._frameTarget)
                    {
                        this.ShowFinishPanel();
                    }
                }
                
                break;
        }
	    
	    // True only on the first update after OnSimulatorStart, while the phase is still preview
	    // and the queue is full.
	    if (this._frame == 1)       // show camera on target point on a new simulation
	    {
            Game.instance.MoveCameraTo(IsoMath.isoToWorld2(this._deployQueue.Peek().Position), 1.8f);
	    }
    }

    protected override void FinishBattle()
    {
	    base.FinishBattle();
	    
	    // The tutorial is advanced only after base finishing has run.
	    this._tutorial.SwitchPhase();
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

                // Any win that is not 3 stars is recorded as Completed, including a 1-star
                // win.
                var state = stars == 3 ? WorldMapItem.State.CompletedFinal : WorldMapItem.State.Completed;

                WorldMap.instance.ChangeLocationState(this._data.mapItem.id, state, stars, this._statistics.attackerCoins, this._statistics.attackerFood);
            }
        }
        
        // Called on a loss as well as a win.
        Game.missions.OnPVEBattleFinished(this._data.mapItem, this._statistics.battleWin);
    }
    
    protected override void HandlerOnAttackFinishPanelOkButton(GameEventArgs args)
    {
        WindowManager.Instance.CloseWindow();
        
        // With no subscriber, the window still closes and nothing else happens.
        this.OnRequestNextTutorialSimulation?.Invoke();
    }
}
}
