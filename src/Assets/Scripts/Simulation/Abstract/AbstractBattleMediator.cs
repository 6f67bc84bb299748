/*
 * Runs one attack battle on top of a BattleSimulation. A per-frame state machine goes from an idle
 * phase to a 900-frame preview, then to a 3600-frame battle, then to a finished phase, and waits
 * 30 more frames before it shows the results panel. OnSimulatorStart must run first: it binds the
 * simulation, builds the gameplay GUI and statistics, and sets _started, and only then does
 * OnSimulationUpdate advance frames. Taps deploy units or cast spells from the army holder and tag
 * each with a shared uid that also goes to the log and the controller. Damage callbacks drive
 * health popups, floating damage numbers and progress updates, and several paths can end the
 * battle early.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils.GameEvents;
using Assets.Scripts.Utils.GameEvents;
using Effects;

namespace Assets.Scripts.Simulation.Abstract
{
	public abstract class AbstractBattleMediator : IMediator
	{
		/// <summary>
		/// Phases advance only forward during a battle: None, then Preview, then BattleStarted,
		/// then BattleFinished. OnSimulatorStop resets the phase to None.
		/// </summary>
		protected enum Phase
		{
			PhaseNone,
			PhasePreview,
			PhaseBattleStarted,
			PhaseBattleFinished
		}

		protected Phase _phase;

		/// <summary>
		/// _frame counts simulation updates within the current phase, and _frameTarget is the frame
		/// at which that phase ends. Both are rebased by StartPreview, StartBattle and
		/// FinishBattle.
		/// </summary>
		protected int _frame;
		protected int _frameTarget;

		protected BattleSimulation _simulation;
		protected GameController _controller;
		protected GameGUI _gui;
		protected GameplayGUIAttack _guiGameplay;
		protected CommandMonoBehaviour _listener;
		/// <summary>
		/// Set only by OnSimulatorStart and cleared by OnSimulatorStop. Until it is set,
		/// OnSimulationUpdate does nothing.
		/// </summary>
		protected bool _started;

		protected BattleStatistics _statistics;

		protected int _unitsKilled;
		protected int _spellsFinished;
		protected BattleSimulationData _data;
		protected IArmyManager _armyManager;
		protected BattleArmyItemsHolder _armyHolder;
		protected Price[] _rewards;

		/// <summary>
		/// Units and buildings keep separate maps, but both send their keys to the same field GUI
		/// container. Unit keys are negated ids so that, for positive ids, they cannot clash with
		/// building oids.
		/// </summary>
		protected Dictionary<int, FieldGUIPopupHealthData> _unitsHealthPopups;
		protected Dictionary<int, FieldGUIPopupHealthData> _buildingsHealthPopups;

		/// <summary>
		/// True from FinishBattle until ShowFinishPanel. While it is set, the finished phase keeps
		/// counting frames toward the delayed panel.
		/// </summary>
		protected bool _preparingToShowFinish = false;

		//Guid mechanics for spells, plan to use in sereializing and multiplayer actions;
		protected int _nextUid;

		public Price[] rewards
		{
			get { return _rewards; }
		}

		public BattleStatistics Statistics
		{
			get { return _statistics; }
		}

		//Battle log for replays
		protected BattleLog _log;
		public BattleLog Log
		{
			get { return _log; }
		}

		/// <summary>
		/// Only stores dependencies and resets state. The simulation, GUI and subscriptions are
		/// bound later in OnSimulatorStart. With a null army manager there is no army holder, and
		/// most battle paths dereference the holder.
		/// </summary>
		public AbstractBattleMediator(GameController controller, GameGUI gui, CommandMonoBehaviour listener, BattleSimulationData data, IArmyManager army)
		{
			_started = false;
			_phase = Phase.PhaseNone;
			_frame = -1;
			_frameTarget = 0;
			_controller = controller;
			_gui = gui;
			_listener = listener;
			_unitsHealthPopups = new Dictionary<int, FieldGUIPopupHealthData>();
			_buildingsHealthPopups = new Dictionary<int, FieldGUIPopupHealthData>();
			_preparingToShowFinish = false;
			_rewards = null;
			_data = data;
			_armyManager = army;
			if (_armyManager != null)
			{
				_armyHolder = _armyManager.GetBattleArmyItemsHolder();
			}
		}

		/// <summary>
		/// Called once per simulation step. On the first step after start it enters preview. During
		/// preview or battle, reaching the target frame moves to the next phase. After finishing,
		/// it counts down to the results panel.
		/// </summary>
		public virtual void OnSimulationUpdate()
		{
			if (_started)
			{
				if (_phase == Phase.PhaseBattleStarted || _phase == Phase.PhasePreview)
				{
					// Preview starts at frame -1 with target 899, so the first update makes the
					// frame 0, and StartBattle fires on the 900th update unless a tap starts the
					// battle sooner.
					_frame++;
					if (_frame >= _frameTarget)
					{
						if (_phase == Phase.PhasePreview)
						{
							StartBattle();
						}
						else if (_phase == Phase.PhaseBattleStarted)
						{
							FinishBattle();
						}
					}
					// Runs even on the update that switched phase, so the timer shows the new
					// phase's remaining time at once.
					RefreshGuiTimer();
				}
				else if (_phase == Phase.PhaseNone)
				{
					StartPreview();
				}
				else if (_phase == Phase.PhaseBattleFinished && _preparingToShowFinish)
				{
					// FinishBattle sets the target to its frame plus 30, so the panel appears 30
					// updates after the battle ends.
					_frame++;
					if (_frame >= _frameTarget)
					{
						ShowFinishPanel();
					}
				}
			}
		}

		/// <summary>
		/// Throws if the simulation is not a BattleSimulation. It resets every GUI counter and
		/// limit to zero and sets titles from the player and the defender profile.
		/// </summary>
		public virtual void OnSimulatorStart(AbstractSimulation simulation)
		{
			_simulation = simulation as BattleSimulation;
			if (_simulation == null)
			{
				throw new UnityException("Wrong simulation");
			}

			_simulation.SetData(_data.objects);

			_guiGameplay = _gui.ShowAttackGameplayGui();
			_guiGameplay.SetTime(0);

			_guiGameplay.armyInAction = 0;
			_guiGameplay.armyKilled = 0;

			if (_armyHolder != null)
			{
				_guiGameplay.ShowArmyItemsPanel(_armyHolder);
			}

			_guiGameplay.playerMorale = 0;
			_guiGameplay.playerMoraleLimit = 0;
			_guiGameplay.playerCoinsLimit = 0;
			_guiGameplay.playerFoodLimit = 0;
			_guiGameplay.playerOpalsLimit = 0;

			_guiGameplay.attackerTitle = Player.instance.villageTitle;

			_guiGameplay.rivalMoraleLimit = 0;
			_guiGameplay.rivalCoinsLimit = 0;
			_guiGameplay.rivalFoodLimit = 0;
			_guiGameplay.rivalOpalsLimit = 0;

			_guiGameplay.defenderTitle = _data.profileDefender.title;

			InitStatistics();

			// This call dereferences _statistics, so an InitStatistics override must have created
			// it by this point.
			RefreshProgress(0,0,0,0,0,true);

			_unitsKilled = 0;
			_spellsFinished = 0;

			// Uids start at 1 for each battle and are shared by units and spells.
			_nextUid = 1;

			// These three subscriptions must match the unsubscribes in OnSimulatorStop.
			_listener.Subscribe<GameEventArgs>(GUIEventAggregator.ClickSkipBattleButton, HandlerOnClickButtonSkipBattle);
			_listener.Subscribe<GameEventArgs>(GUIEventAggregator.ClickSurrenderButton, HandlerOnClickButtonHome);
			_listener.Subscribe<GameEventArgs>(GUIEventAggregator.ClickAttackFinishPanelOkButton, HandlerOnAttackFinishPanelOkButton);

			_started = true;
			// Leaving the phase at None makes the next update call StartPreview.
			_phase = Phase.PhaseNone;
		}

		/// <summary>
		/// Undoes OnSimulatorStart: stops updates, drops the three GUI subscriptions and clears
		/// every health popup, so the popup maps start empty next time.
		/// </summary>
		public virtual void OnSimulatorStop()
		{
			_started = false;

			_listener.UnSubscribe<GameEventArgs>(GUIEventAggregator.ClickSkipBattleButton);
			_listener.UnSubscribe<GameEventArgs>(GUIEventAggregator.ClickSurrenderButton);
			_listener.UnSubscribe<GameEventArgs>(GUIEventAggregator.ClickAttackFinishPanelOkButton);

			_gui.fieldGUIContainer2.Clear();

			_unitsHealthPopups.Clear();
			_buildingsHealthPopups.Clear();

			_phase = Phase.PhaseNone;
		}

		public virtual void OnCameraMoved()
		{
			_gui.fieldGUIContainer2.OnMoveCamera();
		}

		/// <summary>
		/// Taps count only in preview or battle, and only when the selected army item can still be
		/// used. Units need a tile that allows dispatch, while spells are cast at any tapped point.
		/// A tap during preview starts the battle first, so the dispatch happens in the battle
		/// phase.
		/// </summary>
		public virtual void OnSimulationTap(int x, int y)
		{
			if (_phase == Phase.PhaseBattleStarted || _phase == Phase.PhasePreview)
			{
				if (_guiGameplay != null)
				{
					var idx = _guiGameplay.selectedArmyItemIdx;
					if (_armyHolder.CheckCanUseByIndex(idx))
					{
						LibraryItem libraryItem = _armyHolder.GetLibraryItemOfUnitByIdx(idx);
						if (libraryItem != null)
						{
							if (libraryItem.unit != null)
							{
								if (_simulation.CanDispatchUnit(x, y))
								{
									// StartBattle must run before dispatch so the simulation has
									// begun and the controller gets this frame as the deploy time.
									if (_phase == Phase.PhasePreview)
									{
										StartBattle();
									}
									_armyHolder.UseUnitByIndex(idx);
									_simulation.DispatchUnit(libraryItem, _nextUid, x, y);

									if (_log != null)
									{
										_log.DispatchUnit(libraryItem, _nextUid);
									}

									_guiGameplay.RefreshArmyItemByIndex(idx);
									RefreshGuiUnitsOnFieldCounters();
									RefreshProgress();

									var utime = Game.time.GetUnixTimeInt32();
									_controller.OnDispatchUnit(libraryItem.id, _frame, _nextUid, x, y, utime);
									Game.missions.OnDispatchUnitComplete(libraryItem.id);

									// The same uid goes to the simulation, the log and the
									// controller, and it advances only after a successful dispatch
									// or cast.
									_nextUid++;
								}
								else
								{
									_simulation.TapOnForbiddenZone(x, y);
								}
							}
							else if (libraryItem.magic != null)
							{
								// Unlike units, spells do not update the field unit counters.
								if (_phase == Phase.PhasePreview)
								{
									StartBattle();
								}
								_armyHolder.UseUnitByIndex(idx);
								_simulation.CastSpell(libraryItem, x, y, _nextUid);

								if (_log != null)
								{
									_log.CastSpell(libraryItem, _nextUid);
								}

								_guiGameplay.RefreshArmyItemByIndex(idx);

								RefreshProgress();

								_controller.OnCastSpell(libraryItem.id, _frame, _nextUid, x, y, libraryItem.magic.radius, libraryItem.magic.damage);
								_nextUid++;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Spawns the deploy particle effect under the simulation's transform at the iso tile
		/// converted to local world space, and plays the dispatch sound.
		/// </summary>
		public virtual void OnUnitDispatched(LibraryItem libraryItem, int uid, int x, int y)
		{
			EffectFactoryItem effect = EffectFactory.Instance.GetEffectUnitDeploy();
			AudioManager.Instance.PlayUnitDispatch();

			effect.transform.SetParent(_simulation.transform);
			effect.transform.localPosition = IsoMath.isoToWorld2(new IsoPoint(x, y));

			ParticleSystem particle = effect.gameObject.GetComponent<ParticleSystem>();
			particle.Play();

		}

		/// <summary>
		/// Ignored outside the battle phase. On the first hit it creates the building's health
		/// popup and reuses it afterward, then updates its ratio, the progress and the floating
		/// damage number.
		/// </summary>
		public virtual void OnBuildingDamage(BaseBuilding building, int damage)
		{
			if (_phase == Phase.PhaseBattleStarted)
			{
				int uid = building.oid;
				FieldGUIPopupHealthData health = null;
				if (_buildingsHealthPopups.ContainsKey(uid))
				{
					health = _buildingsHealthPopups[uid];
				}
				else
				{
					health = _gui.fieldGUIContainer2.ShowHealthPopup(uid, FieldGUIPopupHealth.Type.Building);
					// The popup sits 80 pixels, converted to world units, above the building's
					// position.
					var pos = new Vector3(building.positionWorld.x, building.positionWorld.y+80 / GlobalParams.PIX_PER_UNT);
					_gui.fieldGUIContainer2.OnMoveFieldObject(uid, pos);
					_buildingsHealthPopups.Add(uid, health);
				}

				health.value = building.healthRatio;

				// At zero health the popup is hidden but stays in the map, so later hits reuse it.
				if (health.value <= 0)
				{
					_gui.fieldGUIContainer2.HideHealthPopup(uid);
				}

                // Fence damage changes no progress, so fences skip the recalculation.
                if (!(building is BuildingFence))
                {
                    RefreshProgress();
                }

				//Ensure battle finish on castle brake
				if (_statistics.attackProgress == 100)
				{
					FinishBattle();
				}

				// Each iso axis gets a random offset between 0 and 0.5 before conversion. With
				// another half unit up, damage numbers from repeated hits do not stack on one
				// spot.
				var rnd = IsoMath.isoToWorld2(Random.value / 2.0f, Random.value / 2.0f);

				ShowGUIFlyingText((-damage).ToString(), building.centerWorld + rnd + Vector3.up * 0.5f);
			}
		}

		/// <summary>
		/// Ignored outside the battle phase. A dead unit adds to the kill count. The battle ends
		/// once kills plus finished spells reach the total units plus the spell limit, for example
		/// 10 units and 2 spells end it on the 12th such event.
		/// </summary>
		public virtual void OnUnitDamage(BaseUnit unit, int damage)
		{
			if (_phase == Phase.PhaseBattleStarted)
			{
				if (unit.isDead)
				{
					_unitsKilled++;
					RefreshGuiUnitsOnFieldCounters();

					//Ensure battle finish on all units used and killed
					if (_unitsKilled + _spellsFinished >= (_armyHolder.unitsNumTotal) + (_armyHolder.spellsUseLimit))
					{
						RefreshProgress();
						FinishBattle();
					}
				}

				FieldGUIPopupHealthData health = null;
				// Negated to match the unit keys used in OnUnitMove and in the shared popup
				// container.
				int uid = -unit.id;
				if (_unitsHealthPopups.ContainsKey(uid))
				{
					health = _unitsHealthPopups[uid];
				}
				else
				{
					health = _gui.fieldGUIContainer2.ShowHealthPopup(uid, FieldGUIPopupHealth.Type.Unit);
					_gui.fieldGUIContainer2.OnMoveFieldObject(uid, unit.positionWorld);
					_unitsHealthPopups.Add(uid, health);
				}

				// Hp over max hp, for example 30 of 120 gives 0.25.
				health.value = ((float)unit.hp) / ((float)unit.hpMax);

				if (health.value <= 0)
				{
					_gui.fieldGUIContainer2.HideHealthPopup(uid);
				}

				ShowGUIFlyingText((-damage).ToString(), unit.positionWorld);
			}
		}

		/// <summary>
		/// Counts toward the same end condition as unit kills in OnUnitDamage.
		/// </summary>
		public void OnSpellFinish()
		{
			_spellsFinished++;

			if (_unitsKilled + _spellsFinished >= (_armyHolder.unitsNumTotal) + (_armyHolder.spellsUseLimit))
			{
				RefreshProgress();
				FinishBattle();
			}
		}

		/// <summary>
		/// Only units that already have a popup, which means they have taken damage, move one. The
		/// id is negated as in OnUnitDamage.
		/// </summary>
		public virtual void OnUnitMove(int id, Vector3 positionWorld)
		{
			id = -id;
			if (_unitsHealthPopups.ContainsKey(id))
			{
				_gui.fieldGUIContainer2.OnMoveFieldObject(id, positionWorld);
			}
		}

		/// <summary>
		/// Hook for subclasses. It must assign _statistics, which OnSimulatorStart uses right after
		/// this call.
		/// </summary>
		protected virtual void InitStatistics()
		{
			//do nothing
		}

		protected void StartPreview()
		{
			_phase = Phase.PhasePreview;
			_frame = -1;
			// The target is 899 from frame -1, a 900-update preview. If there are army items, the
			// first is preselected.
			_frameTarget = _frame + 900;

			if (_guiGameplay != null && _armyHolder.numOfArmyItems > 0)
			{
				_guiGameplay.selectedArmyItemIdx = 0;
			}
		}

		protected virtual void StartBattle()
		{
			AudioManager.Instance.PlayBattleStart();
			_phase = Phase.PhaseBattleStarted;
			// The battle lasts 3600 updates from the frame where it started, whether by timeout or
			// by an early tap.
			_frameTarget = _frame + 3600;

			_simulation.BattleStart(_frame);

			_controller.OnBattleStart(Game.time.GetUnixTimeInt32());

			if (_guiGameplay != null)
			{
				_guiGameplay.HideSkipButton();
			}
		}

		/// <summary>
		/// Ends the battle. It stops the simulation, hides the GUI, reports the attacker's totals
		/// to the controller, runs the OnBattleFinished hook, builds the rewards and returns the
		/// army holder to the manager.
		/// </summary>
		protected virtual void FinishBattle()
		{
			_phase = Phase.PhaseBattleFinished;
			_frameTarget = 0;

			_simulation.BattleFinish();
			_gui.HideGameplayGUI();
			// With this null, the Refresh* GUI setters do nothing from now on.
			_guiGameplay = null;

			var coins = _statistics.attackerCoins;
			var food = _statistics.attackerFood;
			var opals = _statistics.attackerOpals;
			var morale = _statistics.attackerMoraleDelta;
			var rival_coins = _statistics.defenderCoins;
			var rival_food = _statistics.defenderFood;
			var rival_opals = _statistics.defenderOpals;
			var rival_morale = _statistics.defenderMoraleDelta;

			var attackProgress = _statistics.attackProgress;
			var stars = _statistics.stars;

			long trophy = 0;

			var rival_lvl = _data.profileDefender.level;

			var utime = Game.time.GetUnixTimeInt32();
			_controller.OnBattleFinish(food, coins, opals, morale, attackProgress, stars, rival_morale, _frame, utime);

			OnBattleFinished();

			// Rewards are built after OnBattleFinished, so they use the statistics as they stand
			// after the hook.
			_rewards = new Price[]
			{
				new Price("coins", coins),
				new Price("food", food),
				new Price("opals", opals),
				new Price("morale", morale)
			};

			if (_armyManager != null)
			{
				_armyManager.ApplyBattleArmyItemsHolder(_armyHolder);
			}

			// если атака случайная, раньше здесь был автоматический переход в хоум,
			// поэтому чтобы успело проигралась анимация и плонкали всякие эффекты с новыми значениями,
			// показывать панель результатов будем через некоторое время _framed
			_preparingToShowFinish = true;
			_frameTarget = _frame + 30;
		}

		/// <summary>
		/// Picks Victory or Defeat from the statistics' win flag and shows the attacker's final
		/// gains along with both titles and levels.
		/// </summary>
		protected void ShowFinishPanel()
		{
			_preparingToShowFinish = false;

			var typeOfPanel = _statistics.battleWin ?
								FinishBattlePanel.TypeOfPanel.Victory : FinishBattlePanel.TypeOfPanel.Defeat;

			_gui.ShowFinishBattlePanel(
				typeOfPanel,
				_data.profileDefender.title,
				Player.instance.villageTitle,
				_data.profileDefender.level,
				Player.instance.level,
				_statistics.attackProgress,
				_statistics.stars,
				_armyHolder,
				_statistics.attackerMoraleDelta, _statistics.attackerCoins, _statistics.attackerFood, _statistics.attackerOpals,
				false
			);
		}

		protected virtual void OnBattleFinished()
		{
		}

		/// <summary>
		/// Turns simulation state into progress inputs. Each resource ratio is the destroyed share,
		/// so coin buildings at 0.25 total health give 0.75. The army ratio is landed weight over
		/// total weight.
		/// </summary>
		protected virtual void RefreshProgress()
		{
			float coinsRatio = 1f - _simulation.coinsBuildingsTotalHealthRatio;
			float foodRatio = 1f - _simulation.foodBuildingTotalHealthRatio;
			float opalsRatio = 1f - _simulation.opalsBuildingsTotalHeathRatio;
			float healthRatio = 1f - _simulation.allBuildingsTotalHealthRatio;
			float armyRatio = (float)_armyHolder.weightLanded / (float)_armyHolder.weightTotal;
			RefreshProgress(coinsRatio, foodRatio, opalsRatio, healthRatio, armyRatio, _simulation.isCastleAlive);
		}

		/// <summary>
		/// Statistics are recalculated first, so every GUI value below reflects this call. Stars
		/// are written only when they change.
		/// </summary>
		protected virtual void RefreshProgress(float coinsRatio, float foodRatio, float opalsRatio, float healthRatio, float armyRatio, bool isCastleAlive)
		{
			_statistics.CalcProgress(coinsRatio, foodRatio, opalsRatio, healthRatio, isCastleAlive, armyRatio);

			RefreshCoinsValue(_statistics.attackerCoins, _statistics.defenderCoins);
			RefreshFoodValue(_statistics.attackerFood, _statistics.defenderFood);
			RefreshOpalsValue(_statistics.attackerOpals, _statistics.defenderOpals);
			RefreshMoraleValue(_statistics.attackerMoraleDelta, _statistics.defenderMoraleCanWin);

			if (_guiGameplay != null)
			{
				// Statistics keep progress as a percentage, and the GUI takes a fraction: 75
				// becomes 0.75.
				_guiGameplay.attackProgress = (float)_statistics.attackProgress / 100f;

				if (_guiGameplay.stars != _statistics.stars)
				{
					_guiGameplay.stars = _statistics.stars;
				}
			}
		}

		//  handlers

		protected void HandlerOnClickButtonSkipBattle(GameEventArgs args)
		{
			// Only in preview: it charges a random-rival price based on the player's level item
			// and starts a new random battle only if the charge succeeds.
			if (_phase == Phase.PhasePreview)
			{
				InventoryItem item = Game.inventory.GetItemById("level");
				Price price = GlobalParams.GetRandomRivalPrice(item.value);
				if (Game.instance.WithdrawPrice(price, true, true))
				{
					Game.instance.StartBattleRandomRival();
				}
			}
		}

		/// <summary>
		/// Bound to the surrender button. During battle it ends the battle normally. In any other
		/// phase it goes straight home.
		/// </summary>
		protected void HandlerOnClickButtonHome(GameEventArgs args)
		{
			if (_phase == Phase.PhaseBattleStarted)
			{
				FinishBattle();
			}
			else
			{
				Game.instance.ReturnToHome();
			}
		}

		/// <summary>
		/// Bound to the results panel's OK button. It closes the top window, then returns home.
		/// </summary>
		protected virtual void HandlerOnAttackFinishPanelOkButton(GameEventArgs args)
		{
			WindowManager.Instance.CloseWindow();
			Game.instance.ReturnToHome();
		}

		/// <summary>
		/// This setter and the three below write to the GUI only while the gameplay GUI exists.
		/// </summary>
		protected void RefreshMoraleValue(long attackerMorale, long defenderMorale)
		{
			if (_guiGameplay != null)
			{
				_guiGameplay.playerMorale = attackerMorale;
				_guiGameplay.rivalMorale = defenderMorale;
			}
		}

		protected void RefreshCoinsValue(long attackerCoins, long defenderCoins)
		{
			if (_guiGameplay != null)
			{
				_guiGameplay.playerCoins = attackerCoins;
				_guiGameplay.rivalCoins = defenderCoins;
			}
		}

		protected void RefreshFoodValue(long attackerFood, long defenderFood)
		{
			if (_guiGameplay != null)
			{
				_guiGameplay.playerFood = attackerFood;
				_guiGameplay.rivalFood = defenderFood;
			}
		}

		protected void RefreshOpalsValue(long attackerOpals, long defenderOpals)
		{
			if (_guiGameplay != null)
			{
				_guiGameplay.playerOpals = attackerOpals;
				_guiGameplay.rivalOpals = defenderOpals;
			}
		}

		protected void RefreshGuiTimer()
		{
			if (_guiGameplay != null)
			{
				// Frames remaining divided by 30 with integer division, so 3600 frames show 120.
				var timeLeft = (_frameTarget - _frame) / 30;
				_guiGameplay.SetTime(timeLeft);
			}
		}

		protected virtual void RefreshGuiUnitsOnFieldCounters()
		{
			if (_guiGameplay != null)
			{
				_guiGameplay.armyKilled = _unitsKilled;
				// Units in action are the units used minus the units killed, for example 7
				// deployed with 2 dead shows 5.
				_guiGameplay.armyInAction = _armyHolder.unitsNumUsed - _unitsKilled;
			}
		}

		/// <summary>
		/// Gets a floating text effect and parents it to the field FX container without keeping its
		/// world transform. It then places it at the FX-space point for the world position and
		/// resets the scale to one.
		/// </summary>
		private void ShowGUIFlyingText(string text, Vector3 positionWorld)
		{
			EffectGUIFlyingText guiText = EffectFactory.Instance.GetEffectGUIFlyingText();
			guiText.text = text;
			guiText.transform.SetParent(_gui.fieldGUIContainer2.fxcontainer.transform, false);
			guiText.transform.position = _gui.fieldGUIContainer2.GetFXCoords(positionWorld);
			guiText.transform.localScale = Vector3.one;
		}

	}
}
