/*
 * Replays a recorded battle. OnSimulatorStart reads the log entries to find the army's total
 * weight, the start and finish frames, and a count for each item. It then builds the army holder
 * and the BattleReplayLog cursor. After that, each OnSimulationUpdate moves through the phases:
 * the first started update calls StartBattle, and later updates add one to _frame and play the
 * entries logged for that frame until _frame equals _frameTarget. Damage callbacks keep one health
 * popup for each building or unit. The finish panel shows the recorded message's results.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts.Utils;
using Assets.Scripts.Simulation.Abstract;

namespace Assets.Scripts.Simulation
{
	public class BattleReplayMediator: AbstractBattleMediator, IAnotherMediator
	{
		public event Action OnRequestReturnHome;

		/// <summary>
		/// Built at the end of OnSimulatorStart; OnSimulationUpdate reads it.
		/// </summary>
		BattleReplayLog _battleLog;
		BattleLogEntryData _battleLogEntry;
		int _unitsDeployed;
		int _armyWeightDeployed;
		/// <summary>
		/// Sum of the unit weights of all Dispatch entries; RefreshProgress divides by it.
		/// </summary>
		int _armyWeightTotal;

		public BattleReplayMediator(GameController controller, GameGUI gui, global::Utils.GameEvents.CommandMonoBehaviour listener, BattleSimulationData data) : base (controller, gui, listener, data, null)
		{
			_gui = gui;
			_listener = listener;
			_simulation = null;
			_data = data;
			// Starting in PhaseNone makes the first update after _started is set call StartBattle
			// instead of playing entries.
			_phase = AbstractBattleMediator.Phase.PhaseNone;
			_started = false;
			_buildingsHealthPopups = new Dictionary<int, FieldGUIPopupHealthData> ();
			_unitsHealthPopups = new Dictionary<int, FieldGUIPopupHealthData> ();
		}

		public override void OnSimulatorStart (AbstractSimulation simulation)
		{
			base.OnSimulatorStart (simulation);
			_simulation.SetData (_data.objects);

			_unitsDeployed = 0;
			_unitsKilled = 0;
			_armyWeightDeployed = 0;
			_armyWeightTotal = 0;

			// Both are reset, then overwritten by any StartFrame or FinishFrame entries found in
			// the scan below.
			_frame = 0;
			_frameTarget = 0;

			int i = 0;
			Dictionary<LibraryItem, int> armyHolderData = new Dictionary<LibraryItem, int> ();
			// First part - getting amount of different items
			for (i=0; i<_data.battleLogEntries.Length; i++) 
			{
				// Dispatch entries are read through libraryItem.unit, so each one needs a unit.
				if (_data.battleLogEntries [i].type == BattleLogEntryData.Type.Dispatch) {
					// Calculating a total weight of needed army first
					_armyWeightTotal += _data.battleLogEntries [i].libraryItem.unit.weight;
				} else if (_data.battleLogEntries [i].type == BattleLogEntryData.Type.FinishFrame) {
					// A later FinishFrame entry overwrites an earlier one, so the last one sets
					// the target.
					_frameTarget = _data.battleLogEntries [i].frame;
				} else if( _data.battleLogEntries[i].type == BattleLogEntryData.Type.StartFrame ) {
					// Set one frame early because the update adds one before matching. For
					// example, StartFrame 10 gives _frame 9, and the first playing update plays
					// the entries for frame 10.
					_frame = _data.battleLogEntries [i].frame - 1;
				}

				// Every entry with a library item is counted, spells included, once per occurrence
				// and keyed by item.
				if (_data.battleLogEntries [i].libraryItem != null) 
				{
					if (armyHolderData.ContainsKey (_data.battleLogEntries [i].libraryItem)) 
					{
						armyHolderData [_data.battleLogEntries [i].libraryItem]++;
					} 
					else 
					{
						armyHolderData.Add (_data.battleLogEntries [i].libraryItem, 1);
					}
				}
			}

			// Second part - creating armyHolder - an array of ArmyItemData's
			i = 0;
			// Adds one unit weight per distinct item, not weight times count; items without a unit
			// add 0. For example, item A of weight 5 seen 3 times plus a spell gives 5.
			int totalWeight = 0;
			ArmyItemData[] armyHolderArray = new ArmyItemData[ armyHolderData.Count ];
			foreach (var kvp in armyHolderData) 
			{
				// Array order follows the dictionary's enumeration.
				armyHolderArray[ i++ ] = new ArmyItemData (kvp.Key, kvp.Value);
				totalWeight += kvp.Key.unit == null ? 0 : kvp.Key.unit.weight;
			}

			// Creating armyHolder - data holder for current replay simulation in GUI
			_armyHolder = new BattleArmyItemsHolder (armyHolderArray, totalWeight);

			// Final part - initializing GUI related
			RefreshMoraleValue( _statistics.attackerMoraleDelta, _statistics.defenderMoraleCanWin );
			// These fill the GUI with the opening values from _statistics, which InitStatistics
			// builds.
			RefreshCoinsValue( _statistics.attackerCoins, _statistics.defenderCoins );
			RefreshFoodValue( _statistics.attackerFood, _statistics.defenderFood );
			RefreshOpalsValue( _statistics.attackerOpals, _statistics.defenderOpals );
			_guiGameplay.attackerTitle = _data.profileAttacker.title;
			_guiGameplay.defenderTitle = _data.profileDefender.title;

			// Preparing our battle log
			_battleLog = new BattleReplayLog (_data.battleLogEntries);
		}
			
		/// <summary>
		/// Loot is each defender resource times LOOTING_MULTIPLIER, cut to long. For example, a
		/// multiplier of 0.5 turns 1001 coins into 500.
		/// </summary>
		protected override void InitStatistics()
		{
			ProfileData profileDefender = _data.profileDefender;
			ProfileData profileAttacker = _data.profileAttacker;

			// Initializing statistics for this level, calculating 25% of defender loot only for replays
			_statistics = new BattleStatistics ( (long)(profileDefender.coins * GlobalParams.LOOTING_MULTIPLIER), (long)(profileDefender.food * GlobalParams.LOOTING_MULTIPLIER), (long)(profileDefender.opals * GlobalParams.LOOTING_MULTIPLIER), profileAttacker.morale, profileDefender.morale, false );
			// All progress inputs start at zero.
			_statistics.CalcProgress ( 0f, 0f, 0f, 0f, true, 0f );
		}

		#region AbstractMediator overrides
		public override void OnCameraMoved ()
		{
			// Camera moves are passed only to the second field GUI container.
			_gui.fieldGUIContainer2.OnMoveCamera ();
		}

		public override void OnSimulationUpdate ()
		{
			if( !_started )
				return;

			if (_phase == Phase.PhaseBattleStarted) {
				_frame++;

				// Plays every entry for the current frame. The cursor only advances past an entry
				// whose frame equals _frame, so entries must be sorted by frame. A null nextEntry
				// at the end of the log stops the loop.
				while ( _battleLog.nextEntry != null && _battleLog.nextEntry.frame == _frame ) {
					_battleLogEntry = _battleLog.nextEntry;
					// StartFrame and FinishFrame entries are skipped here apart from advancing the
					// cursor.
					if (_battleLogEntry.type == BattleLogEntryData.Type.Dispatch) {
						// A dispatch that the simulation rejects at that position is dropped
						// without notice.
						bool canDispatch = _simulation.CanDispatchUnit ( _battleLogEntry.x, _battleLogEntry.y );
						if (canDispatch) {
							_simulation.DispatchUnit ( _battleLogEntry.libraryItem, _battleLogEntry.source, _battleLogEntry.x, _battleLogEntry.y );
						}
					} else if (_battleLogEntry.type == BattleLogEntryData.Type.CastSpell) {
						_simulation.CastSpell ( _battleLogEntry.libraryItem, _battleLogEntry.x, _battleLogEntry.y, _battleLogEntry.source );
					}

					_battleLog.SwitchNextEntry ();
				}

				RefreshGuiTimer ();

				// Finishes on the exact frame of the FinishFrame entry.
				if (_frame == _frameTarget) {
					FinishBattle ();
				}
			} else if( _phase == Phase.PhaseNone ) {
				// This update only starts the battle; entries play from the next update.
				StartBattle();
			} else if (_phase == Phase.PhaseBattleFinished) {

				// While _preparingToShowFinish is set, frames keep counting, and the panel is
				// requested once _frame reaches _frameTarget.
				if (_preparingToShowFinish) {
					_frame++;
					if (_frame >= _frameTarget) {
						ShowFinishPanel ();
					}
				}

			}
		}

		/// <summary>
		/// Taps are ignored during a replay.
		/// </summary>
		public override void OnSimulationTap(int x, int y)
		{
		}


		public override void OnUnitDispatched(LibraryItem libraryItem, int uid, int x, int y)
		{
			_unitsDeployed++;
			// Adds to the deployed weight that RefreshProgress compares with the total.
			_armyWeightDeployed += libraryItem.unit.weight;

			RefreshGuiUnitsOnFieldCounters ();
			RefreshProgress ();
		}

		public override void OnBuildingDamage(BaseBuilding building, int damage)
		{
			// Fence damage still updates the popup but does not change progress.
			if( !(building is BuildingFence) )
			{
				RefreshProgress ();
			}

			int id = building.oid;
			FieldGUIPopupHealthData popup = null;
			// Popups are keyed by building oid. A popup is created and placed on the first damage,
			// then reused for later damage.
			if ( _buildingsHealthPopups.ContainsKey ( id ) ) {
				popup = _buildingsHealthPopups [id];
			} else {

				popup = _gui.fieldGUIContainer2.ShowHealthPopup (id, FieldGUIPopupHealth.Type.Building );
				_gui.fieldGUIContainer2.OnMoveFieldObject ( id, building.positionWorld);

				_buildingsHealthPopups.Add (id, popup);
			}

			popup.value = building.healthRatio;

			// A hidden popup stays in the dictionary, so later damage updates it rather than
			// creating a new one.
			if ( popup.value <= 0f ) {
				_gui.fieldGUIContainer2.HideHealthPopup (id);
			}
		}

		public override void OnUnitDamage(BaseUnit unit, int damage)
		{
			// Each damage callback for a dead unit counts as a kill.
			if (unit.isDead) {
				_unitsKilled++;
				RefreshGuiUnitsOnFieldCounters ();
			}

			FieldGUIPopupHealthData popup = null;
			// Negated id, and OnUnitMove negates the same way to find the popup.
			int id = -unit.id;
			if ( _unitsHealthPopups.ContainsKey ( id ) ) {
				popup = _unitsHealthPopups [id];
			} else {
				popup = _gui.fieldGUIContainer2.ShowHealthPopup (id, FieldGUIPopupHealth.Type.Unit );
				_gui.fieldGUIContainer2.OnMoveFieldObject ( id, unit.positionWorld );

				_unitsHealthPopups.Add (id, popup);
			}

			// For example, 30 hp of 120 gives 0.25.
			popup.value = (float)unit.hp / (float)unit.hpMax;

			if ( popup.value <= 0f ) {
				_gui.fieldGUIContainer2.HideHealthPopup (id);
			}
		}

		public override void OnUnitMove(int id, Vector3 positionWorld)
		{
			id = -id;

			// Only units that already have a popup, because they have taken damage, get moved.
			if ( _unitsHealthPopups.ContainsKey ( id ) ) {
				_gui.fieldGUIContainer2.OnMoveFieldObject ( id, positionWorld );
			}
		}
		#endregion

		protected override void StartBattle()
		{
			_phase = Phase.PhaseBattleStarted;
			// Passes the frame just before StartFrame.
			_simulation.BattleStart ( _frame );
		}

		protected override void FinishBattle ()
		{
			_phase = Phase.PhaseBattleFinished;

			_simulation.BattleFinish ();

			_gui.HideGameplayGUI ();
			// Cleared here, so RefreshGuiUnitsOnFieldCounters, which writes to _guiGameplay, must
			// not run after the finish.
			_guiGameplay = null;

			// Calculate level up condition
			long currentLevel = _data.profileDefender.level;
			// The battle level comes from the inventory item with id "level".
			long battleLevel = Game.inventory.GetItemById ("level").value;

			int attackProgress = _statistics.attackProgress;
			int stars = _statistics.stars;
			long attackerMoraleDelta = _statistics.attackerMoraleDelta;
			long attackerCoins = _statistics.attackerCoins;
			long attackerFood = _statistics.attackerFood;
			long attackerOpals = _statistics.attackerOpals;

			// The panel shows the recorded message's percents, stars, morale and loot.
			attackProgress = _data.message.percents;
			stars = _data.message.stars;
			attackerMoraleDelta = _data.message.morale;
			attackerCoins = _data.message.coins;
			attackerFood = _data.message.food;
			attackerOpals = _data.message.opals;

			// A replay always opens the replay panel, whatever the replayed statistics say.
			FinishBattlePanel.TypeOfPanel finishBattlePanelType = FinishBattlePanel.TypeOfPanel.Replay;
			_gui.ShowFinishBattlePanel ( finishBattlePanelType, _data.profileDefender.title, _data.profileAttacker.title, currentLevel, battleLevel, (int)attackProgress, (int)stars, _armyHolder, attackerMoraleDelta, attackerCoins, attackerFood, attackerOpals, true );
		}


		#region Battle progress
		protected override void RefreshProgress ()
		{
			// Progress is 1 minus the remaining health ratio; for example, 0.4 remaining gives
			// 0.6.
			float coinsProgress = 1f - _simulation.coinsBuildingsTotalHealthRatio;
			float foodProgress = 1f - _simulation.foodBuildingTotalHealthRatio;
			float opalsProgress = 1f - _simulation.opalsBuildingsTotalHeathRatio;

			float allBuildingsProgress = 1f - _simulation.allBuildingsTotalHealthRatio;
			// For example, 12 of 40 weight deployed gives 0.3. With no Dispatch entries the total
			// is 0, and float division gives NaN or infinity, not an exception.
			float unitsDeployedProgress = (float)_armyWeightDeployed / (float)_armyWeightTotal;

			RefreshProgress (coinsProgress, foodProgress, opalsProgress, allBuildingsProgress, unitsDeployedProgress, _simulation.isCastleAlive);
		}
		#endregion

		#region Battle replay log
		protected override void RefreshGuiUnitsOnFieldCounters ()
		{
			_guiGameplay.armyKilled = _unitsKilled;
			// Units in action are those deployed minus those killed.
			_guiGameplay.armyInAction = _unitsDeployed - _unitsKilled;
		}
		#endregion

		/// <summary>
		/// A forward-only cursor over the entry array.
		/// </summary>
		class BattleReplayLog
		{
			BattleLogEntryData[] _entries;
			int _nextEntryIndex;
			BattleLogEntryData _nextEntry;

			public BattleReplayLog( BattleLogEntryData[] entries )
			{
				_entries = entries;
				// Starting at -1 lets the SwitchNextEntry call below land on index 0; an empty
				// array gives a null entry at once.
				_nextEntryIndex = -1;

				SwitchNextEntry ();
			}

			void UpdateNextEntry ()
			{
				// Past the end, nextEntry becomes null, which ends the replay loop in
				// OnSimulationUpdate.
				if (_entries.Length <= _nextEntryIndex) {
					_nextEntry = null;
				} else {
					_nextEntry = _entries [_nextEntryIndex];
				}
			}

			public void SwitchNextEntry ()
			{
				_nextEntryIndex++;
				UpdateNextEntry ();
			}

			public BattleLogEntryData nextEntry
			{
				get { return _nextEntry; }
			}
		}
	}
}
