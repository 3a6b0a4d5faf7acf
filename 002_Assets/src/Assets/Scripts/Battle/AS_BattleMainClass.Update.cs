/*
 * Runs the battle scene frame by frame. Update advances the shared stateTime and the quest clock,
 * forces a timeover when the limit is reached, fades the overlay, and steps the presentation half
 * of the battleState machine: intros, section moves, drops, win, lose and timeover. It then
 * animates the HP, barrier and overkill bars, moves the target mark and cycles the flash phases.
 * FixedUpdate handles section setup, the first meeting and turn checking. Every transition writes
 * battleState and resets stateTime to 0, so each state's thresholds count seconds since it was
 * entered. UpdateCharButton and the item callbacks turn touches into character actions and item
 * use, and the Handle methods tear the battle down and call the quest-end requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	// Update is called once per frame
	void Update ()
	{
		// Nothing runs until isInit is set, and isDebugNotStart can hold the whole battle back;
		// FixedUpdate has the same two guards.
		if (!isInit) {
			return;
		}
		
		if (isDebugNotStart) {
			return;
		}
		
		// While isTimeStop is set, stateTime freezes, so every state's wait pauses. timePass, the
		// clock compared with the quest limit, does not advance during idle, first-fight init or
		// the two win-display states, so the intro and the victory do not use up quest time.
		if (!isTimeStop) {
			stateTime += Time.deltaTime;

			if (battleState != AS_BattleState.BATTLE_PLAYER_WIN_WAIT_SHOW
				&& battleState != AS_BattleState.BATTLE_PLAYER_WIN
				&& battleState != AS_BattleState.BATTLE_FIRST_FIGHTING_INIT
				&& battleState != AS_BattleState.BATTLE_IDLE)
			{
				AS_GlobalData.Instance.timePass += Time.deltaTime;
			}
			
		}
		
		// TIMEOVER process
		if (AS_QuestPrediction.Instance.battleTimeLimit > 0
			&& AS_GlobalData.Instance.timePass >= AS_QuestPrediction.Instance.battleTimeLimit) {
			// Clamping timePass to the limit makes the countdown below read 0:00 rather than a
			// negative span.
			AS_GlobalData.Instance.timePass = AS_QuestPrediction.Instance.battleTimeLimit;
			// timePass stays at the limit after this, so the state check keeps the timeover
			// transition from starting again while the timeover states are running.
			if (battleState != AS_BattleState.BATTLE_PLAYER_SHOW_TIMEOVER
				&& battleState != AS_BattleState.BATTLE_PLAYER_TIMEOVER) {
				CheckCloseItemPanel();
				EnablePlayerInput(false);
				
				battleState = AS_BattleState.BATTLE_PLAYER_SHOW_TIMEOVER;
				stateTime = 0.0f;
				
				FindRaidBossDamage();
				
				// Closes the current checksum period: the running player and enemy accumulators
				// are appended to checkNumber3 and checkNumber4, then zeroed. The same four steps
				// follow a cleared section and a win.
				AS_GlobalData.Instance.checkNumber3.Add(AS_GlobalData.Instance.playerChecksum1);
				AS_GlobalData.Instance.checkNumber4.Add(AS_GlobalData.Instance.enemyChecksum1);
				AS_GlobalData.Instance.playerChecksum1 = 0;
				AS_GlobalData.Instance.enemyChecksum1 = 0;
				
				isTimeout = true;
			}
		}
		
		if (AS_QuestPrediction.Instance.battleTimeLimit > 0) {
			// Worked example: limit 300 and timePass 75.4 leave 224.6 s, shown as "3:44". Hours
			// are folded into minutes, so 3700 s left shows "61:40" rather than "1:40".
			TimeSpan t = TimeSpan.FromSeconds(AS_QuestPrediction.Instance.battleTimeLimit - AS_GlobalData.Instance.timePass);
			
			textRemainShort.text = string.Format("{0:D1}:{1:D2}", t.Minutes + t.Hours * 60, t.Seconds);
			
			textRemainShort.color = new Color(1.0f, 1.0f, 1.0f);
			textRemainShort.Commit();
		}

		// Shared static clock for the modifier icons. It resets to 0 at STATE_TIME and drops the
		// overshoot, unlike the phase timers at the end of Update, which subtract the period.
		AS_ModifierIconClass.curTime += Time.deltaTime;
		if (AS_ModifierIconClass.curTime >= AS_ModifierIconClass.STATE_TIME) {
			AS_ModifierIconClass.curTime = 0.0f;
		}

		// The fade runs only while overlayTime is under 0.3 s. Alpha changes by 0.5 per 0.3 s, so
		// a full fade between 0 and 0.5 fills the window; at 60 fps each frame moves it about
		// 0.028. On fade-out the overlay object is deactivated only once alpha reaches 0.
		if (overlayTime < 0.3f) {
			overlayTime += Time.deltaTime;
			if (overlayTime > 0.3f) {
				overlayTime = 0.3f;
			}
			if (isOverlay) {
				fullOverlay.SetActive(true);
				overlayAlpha += (Time.deltaTime / 0.3f) * 0.5f;
				if (overlayAlpha > 0.5f) {
					overlayAlpha = 0.5f;
				}
			} else {
				overlayAlpha -= (Time.deltaTime / 0.3f) * 0.5f;
				if (overlayAlpha < 0.0f) {
					overlayAlpha = 0.0f;
					fullOverlay.SetActive(false);
				}
			}
			fullOverlay.GetComponent<Renderer>().material.color = new Color(0.0f, 0.0f, 0.0f, overlayAlpha);
		}

		// state machine
		switch (battleState) {
		// Opening meeting: both groups slide toward each other at 36 units/s. Over the 0.5 s wait
		// that is about 18 units each, and both are then snapped to the origin so uneven frame
		// times leave no drift.
		case AS_BattleState.BATTLE_FIRST_MEET:
			//	先入ればまず出会う
			const float MEET_SPEED = 36.0f;
			float delta = Time.deltaTime * MEET_SPEED;
			
			charGroup.transform.Translate(delta, 0, 0, Space.World);
			enemyGroup.transform.Translate(-delta, 0, 0, Space.World);

			if (stateTime >= 0.5f) {
				//	出会い時のVoice再生
				if (leaderBattleChar != null) {
					PlayVoice(leaderBattleChar.charID, AS_VoiceType.BATTLE_START);
				} else if (assistBattleChar != null) {
					PlayVoice(assistBattleChar.charID, AS_VoiceType.BATTLE_START);
				}

				charGroup.transform.position = new Vector3(0, 0, 0);
				enemyGroup.transform.position = new Vector3(0, 0, 0);

				SetAllCharRun((int)AS_Side.SIDE_ENEMY, false);
				SetAllCharRun((int)AS_Side.SIDE_PLAYER, false);
				
				// When the quest has isSpFull, every living character in an occupied player slot
				// gets full SP before the first section, and its button's HP/SP display is
				// refreshed.
				if (AS_QuestPrediction.Instance.isSpFull) {
					AS_Side s = AS_Side.SIDE_PLAYER;
					for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++) {
						if (charObject[(int)s, i] != null) {
							AS_BattleCharacterClass chara = charObject[(int)s, i].GetComponent<AS_BattleCharacterClass>();
							if (chara.NotDead()) {
								chara.FillSP();
								if (charButton[i] != null) {
									charButton[i].GetComponent<AS_BattleButtonClass>().UpdateHPSP();
								}
							}
						}
					}
				}

				// BATTLE_NEW_SECTION is handled in FixedUpdate, which performs section setup and
				// then enters BATTLE_FIGHTING.
				battleState = AS_BattleState.BATTLE_NEW_SECTION;
				stateTime = 0.0f;
			}
			break;

		// While fighting, this method handles only enemy picking and button touches; turn
		// resolution runs in FixedUpdate through BattleTurnChecking.
		case AS_BattleState.BATTLE_FIGHTING:
			CheckPickEnemy();
			UpdateCharButton();
			break;
			
		case AS_BattleState.BATTLE_NEXT_SECTION_WAIT_GET:

			// A cleared section waits 0.75 s, collects the drops, then runs the player-side
			// end-of-turn steps in order: recompute attributes, age super-skill instances, remove
			// expired ones, then sync the target HP bar.
			if (stateTime >= 0.75f) {
				BuildGetDropList();
				GetAllDrop();
				
				battleState = AS_BattleState.BATTLE_NEXT_SECTION_WAIT_MOVE;
				stateTime = 0.0f;
				
				TurnRecalculateAttribute(AS_Side.SIDE_PLAYER);
				SuperSkillInstanceAddTurn(AS_Side.SIDE_PLAYER);
				TurnRemoveExpiredSkillInstance(AS_Side.SIDE_PLAYER);
				
				SyncTargetHP();

				AS_GlobalData.Instance.checkNumber3.Add(AS_GlobalData.Instance.playerChecksum1);
				AS_GlobalData.Instance.checkNumber4.Add(AS_GlobalData.Instance.enemyChecksum1);
				AS_GlobalData.Instance.playerChecksum1 = 0;
				AS_GlobalData.Instance.enemyChecksum1 = 0;
			}
			break;
			
		case AS_BattleState.BATTLE_NEXT_SECTION_WAIT_MOVE:
			if (!isInit) {
				break;
			}
			// After 1 s the enemy group is parked at x = 18 and the enemy and terrain coroutines
			// start by name; the next state waits on enemyInitOk.
			if (stateTime >= 1.0f) {
				battleState = AS_BattleState.BATTLE_NEXT_SECTION_WAIT_INIT_EMENY;
				stateTime = 0.0f;
				
				ClearAllTarrainState();
				
				enemyGroup.transform.position = new Vector3(18.0f, 0, 0);
				StartCoroutine("InitEnemyCharacter");
				StartCoroutine("InitTerrainState");
			}
			break;
			
		case AS_BattleState.BATTLE_NEXT_SECTION_WAIT_INIT_EMENY:
			// Once enemies are ready, this case does all of its work in a single frame and moves
			// straight to BATTLE_NEXT_SECTION_MOVE.
			if (!enemyInitOk) {
				break;
			}
			
			battleState = AS_BattleState.BATTLE_NEXT_SECTION_MOVE;
			stateTime = 0.0f;
			
			StartScrollBG();
			
			// curBattleSectionIndex is zero-based, so +1 gives the section number shown. With
			// maxSection 3, index 2 gives 3, and the boss path runs. Boss music is the quest's
			// bossBGM when it is named; otherwise the extra track when exBossBGM is nonzero, and
			// the default boss track otherwise.
			int curBattleSectionName = curBattleSectionIndex + 1;
			if (curBattleSectionName >= AS_QuestPrediction.Instance.maxSection) {
				bossPanel.GetComponent<AS_BossPanel>().Show();
				warningUI.SetActive(true);
				string bossBGM = "BGM/BigBoss";
				if (AS_QuestPrediction.Instance.bossBGM == string.Empty) {
					if (AS_QuestPrediction.Instance.exBossBGM != 0) {
						bossBGM = "BGM/ExtraBGM";
					}
				} else {
					bossBGM = "BGM/" + AS_QuestPrediction.Instance.bossBGM;
				}
				PlayBGM(bossBGM);
				
				// The boss section waits 2.17 s before the meeting, against 0.5 s for a normal
				// section; BATTLE_NEXT_SECTION_MOVE also requires enemyInitOk.
				nextSectionMoveTime = 2.17f;
			} else {
				sectionPanel.GetComponent<AS_SectionPanel>().ShowSection(curBattleSectionName, AS_QuestPrediction.Instance.maxSection);
				
				nextSectionMoveTime = 0.5f;
			}
			
			InitNextSection();
			
			SetAllCharRun((int)AS_Side.SIDE_PLAYER, true);
			break;
			
		case AS_BattleState.BATTLE_NEXT_SECTION_MOVE:
			if (stateTime >= nextSectionMoveTime && enemyInitOk) {
				battleState = AS_BattleState.BATTLE_MEET;
				stateTime = 0.0f;
			}
			break;
			
		// Only the enemy group moves here. From x = 18 at 36 units/s it arrives at about 0 after
		// 0.5 s, is snapped there, the background stops scrolling and the player side takes the
		// turn.
		case AS_BattleState.BATTLE_MEET:
			const float MEET_SPEED2 = 36.0f;
			float delta2 = Time.deltaTime * MEET_SPEED2;
			
			enemyGroup.transform.Translate(-delta2, 0, 0, Space.World);

			if (stateTime >= 0.5f) {
				enemyGroup.transform.position = new Vector3(0, 0, 0);
				StopScrollBG();

				SetAllCharRun((int)AS_Side.SIDE_PLAYER, false);

				SwitchBattleSide(AS_Side.SIDE_PLAYER);
				
				battleState = AS_BattleState.BATTLE_NEW_SECTION;
				stateTime = 0.0f;
				
				warningUI.SetActive(false);
			}
			break;

		case AS_BattleState.BATTLE_PLAYER_WIN_WAIT_GET:
			// Win sequence: drops after 0.75 s, then voice, clear panel and victory music after a
			// further 1 s, then the wait in BATTLE_PLAYER_WIN.
			if (stateTime >= 0.75f) {
				BuildGetDropList();
				GetAllDrop();
				
				battleState = AS_BattleState.BATTLE_PLAYER_WIN_WAIT_SHOW;
				stateTime = 0.0f;
			}
			break;
		case AS_BattleState.BATTLE_PLAYER_WIN_WAIT_SHOW:
			if (stateTime >= 1.0f) {
				if (AS_GlobalData.Instance.CharVoiceEnabled) {
					//	Buddyの喋り, Leader, AssistかBuddy
					int r = UnityEngine.Random.Range(0, 3);
					if (r == 0) {
						int curParty = AS_GlobalData.Instance.curParty;
						List<int> bl = new List<int>();
						for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++) {
							int charUid = AS_GlobalData.Instance.partyData[curParty].charUID[i];
							if (charUid != 0) {
								AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(charUid);
								if (charData != null) {
									bl.Add(charData.ID);
								}
							}
						}
						if (bl.Count > 0) {
							PlayVoice(bl[UnityEngine.Random.Range(0, bl.Count)], AS_VoiceType.BATTLE_WIN);
						}
					} else if (r == 1) {	//	Leader
						if (leaderBattleChar != null) {
							PlayVoice(leaderBattleChar.charID, AS_VoiceType.BATTLE_WIN);
						}
					} else if (r == 2) {	//	Assist
						if (assistBattleChar != null) {
							PlayVoice(assistBattleChar.charID, AS_VoiceType.BATTLE_WIN);
						}
					}
				}
			
				battleState = AS_BattleState.BATTLE_PLAYER_WIN;
				stateTime = 0.0f;
				
				FindRaidBossDamage();
				
				AS_GlobalData.Instance.checkNumber3.Add(AS_GlobalData.Instance.playerChecksum1);
				AS_GlobalData.Instance.checkNumber4.Add(AS_GlobalData.Instance.enemyChecksum1);
				AS_GlobalData.Instance.playerChecksum1 = 0;
				AS_GlobalData.Instance.enemyChecksum1 = 0;
				
				//	戦闘終了演出へ遷移
				clearPanel.GetComponent<AS_ClearPanel>().Show();

				PlayBGM("BGM/Victory");
				
				SetAllCharAnimation((int)AS_Side.SIDE_PLAYER, "Win");
			}
			break;
		case AS_BattleState.BATTLE_PLAYER_WIN:
			// After CLEAR_PANEL_TIME a tap jumps stateTime to WIN_CLEAR_PANEL_TIME, so the check
			// below leaves the state in the same frame.
			if (stateTime >= CLEAR_PANEL_TIME && Input.GetMouseButtonDown(0)) {
				stateTime = WIN_CLEAR_PANEL_TIME;
			}
			if(stateTime >= WIN_CLEAR_PANEL_TIME) {
				battleState = AS_BattleState.BATTLE_IDLE;
				stateTime = 0.0f;
				
				AS_ConnectingMsgClass.Show(new Vector3(0, 0, -590.0f));
				Time.timeScale = 1.0f;
				
				//	Admin通信
				ClientCompleteQuest();
			}
			break;
			
		case AS_BattleState.BATTLE_PLAYER_SHOW_LOSE:
			// The loss waits 3 s before showing the fail panel and stopping the scene's audio.
			if (stateTime >= 3.0f) {
				failPanel.GetComponent<AS_FailPanel>().Show();
				GetComponent<AudioSource>().Stop();
				
				battleState = AS_BattleState.BATTLE_PLAYER_LOSE;
				stateTime = 0.0f;
				
				FindRaidBossDamage();
			}
			break;
		case AS_BattleState.BATTLE_PLAYER_LOSE:
			if (stateTime >= CLEAR_PANEL_TIME) {
				battleState = AS_BattleState.BATTLE_WAIT_REVIVE;
				stateTime = 0.0f;
				
				// No revive is offered when the quest sets noCont, or when both ownerUID and
				// raidUID are nonzero. In that case HandleBattleFail replaces the
				// BATTLE_WAIT_REVIVE set above with BATTLE_IDLE.
				bool bShowRevive = true;
				if (AS_QuestPrediction.Instance.noCont) {
					bShowRevive = false;
				}
				if (AS_QuestPrediction.Instance.ownerUID != 0 && AS_QuestPrediction.Instance.raidUID != 0) {
					bShowRevive = false;
				}
				
				if (bShowRevive) {
					ShowRevive();
				} else {
					HandleBattleFail();
				}
			}
			break;

		case AS_BattleState.BATTLE_PLAYER_SHOW_TIMEOVER:
			// One-frame state: it shows the timeout panel, stops the audio and moves on at once.
			timeoutPanel.GetComponent<AS_FailPanel>().Show();
			GetComponent<AudioSource>().Stop();
			
			battleState = AS_BattleState.BATTLE_PLAYER_TIMEOVER;
			stateTime = 0.0f;
			break;
		case AS_BattleState.BATTLE_PLAYER_TIMEOVER:
			if (stateTime >= CLEAR_PANEL_TIME) {
				battleState = AS_BattleState.BATTLE_IDLE;
				stateTime = 0.0f;
				
				// HandleBattleTimeout sets BATTLE_IDLE again and reports the quest through
				// ClientCompleteQuest.
				HandleBattleTimeout();
			}
			break;

		case AS_BattleState.BATTLE_IDLE:
			break;

		case AS_BattleState.BATTLE_WAIT_TURN_GET:
			
			// Start of the enemy turn: drops are collected after 0.5 s, then after another 0.5 s
			// the enemy side is set up.
			if (stateTime >= 0.5f) {
				BuildGetDropList();
				GetAllDrop();
				
				battleState = AS_BattleState.BATTLE_WAIT_SWITCH_ENEMY_SIDE;
				stateTime = 0.0f;
			}
			break;
		case AS_BattleState.BATTLE_WAIT_SWITCH_ENEMY_SIDE:
			
			if (stateTime >= 0.5f) {
				battleState = AS_BattleState.BATTLE_FIGHTING;
				stateTime = 0.0f;

				// Attribute recompute and skill-instance aging and expiry run before
				// SwitchBattleSide; terrain aging and launch run after it.
				TurnRecalculateAttribute(AS_Side.SIDE_ENEMY);
				SuperSkillInstanceAddTurn(AS_Side.SIDE_ENEMY);
				TurnRemoveExpiredSkillInstance(AS_Side.SIDE_ENEMY);
				
				SwitchBattleSide(AS_Side.SIDE_ENEMY);
				
				TerrainStateInstanceAddTurn(AS_Side.SIDE_ENEMY);
				TurnLaunchTerrainState(AS_Side.SIDE_ENEMY);

				SyncTargetHP();

				ShakeParalysisCharacter(AS_Side.SIDE_ENEMY);
			}
			
			break;

		case AS_BattleState.BATTLE_WAIT_SWITCH_PLAYER_SIDE:
			
			// The player turn starts after 0.8 s with the same order as the enemy turn, plus the
			// turn-count update. In a boss section it also runs UpdateDC3 and FindRaidBossDamage,
			// and a snapshot is saved at the start of each player turn.
			if (stateTime >= 0.8f) {
				battleState = AS_BattleState.BATTLE_FIGHTING;
				stateTime = 0.0f;

				TurnRecalculateAttribute(AS_Side.SIDE_PLAYER);
				SuperSkillInstanceAddTurn(AS_Side.SIDE_PLAYER);
				TurnRemoveExpiredSkillInstance(AS_Side.SIDE_PLAYER);

				UpdateTurnCount();

				SwitchBattleSide(AS_Side.SIDE_PLAYER);

				TerrainStateInstanceAddTurn(AS_Side.SIDE_PLAYER);
				TurnLaunchTerrainState(AS_Side.SIDE_PLAYER);
				
				SyncTargetHP();
				
				ShakeParalysisCharacter(AS_Side.SIDE_PLAYER);

				if (IsBossSection()) {
					AS_GlobalData.Instance.UpdateDC3();
					
					FindRaidBossDamage();
				}

				SaveSnapshot(AS_GlobalData.Instance.snapshotDecoded);
			}
			break;
		case AS_BattleState.BATTLE_WAIT_REVIVE:
			//	Action待ちなので何もしない
			break;
		}

		// With a barrier up, both HP bars snap to their targets and the barrier bar is placed 1
		// unit past the end of the main bar. With a main scale of 0.6, it starts 0.6 × HP_BAR_SIZE
		// + 1 to the right of the bar's position.
		if (targetBarrierRatio > 0.0f) {
			hpBarColor.transform.localScale = new Vector3(targetHPNextRatio, 1, 1);
			hpBarColor2.transform.localScale = new Vector3(targetHPNextRatio_2, 1, 1);
			hpBarBarrier.transform.position = new Vector3(hpBarColor.transform.position.x + HP_BAR_SIZE * hpBarColor.transform.localScale.x + 1, hpBarBarrier.transform.position.y, hpBarBarrier.transform.position.z);
		} else {
			//	Main
			float waitTotalTime = 0.5f;
			if (showOverkill) {
				waitTotalTime = 0.3f;
			}
			// The main bar lerps from last to next over 0.5 s, or 0.3 s during overkill. Going
			// from 0.8 to 0.5, after 0.25 of 0.5 s it shows 0.65. At the end, last becomes next,
			// so the next change starts from there.
			if (targetHPUpdateTime < waitTotalTime) {
				targetHPUpdateTime += Time.deltaTime;
				if (targetHPUpdateTime > waitTotalTime) {
					targetHPUpdateTime = waitTotalTime;
					targetHPLastRatio = targetHPNextRatio;
				}
				float targetRatio = Mathf.Lerp(targetHPLastRatio, targetHPNextRatio, (targetHPUpdateTime / waitTotalTime));
				hpBarColor.transform.localScale = new Vector3(targetRatio, 1, 1);
			}
			
			//	Sub
			float SecondaryTime = 0.3f;
			// The trailing bar holds for HP_WAIT_TOTAL_TIME_2, then shrinks at a full bar width
			// per 0.3 s until it meets the target. If the target is above the current width, the
			// clamp makes it jump straight to the target instead of growing.
			float ratio2 = targetHPLastRatio_2;
			if (hpBarColor2.transform.localScale.x != targetHPNextRatio_2) {
				waitHPUpdateTime_2 += Time.deltaTime;
				if (waitHPUpdateTime_2 >= HP_WAIT_TOTAL_TIME_2) {
					ratio2 = hpBarColor2.transform.localScale.x - (Time.deltaTime / SecondaryTime);
					if (ratio2 < targetHPNextRatio_2) {
						ratio2 = targetHPNextRatio_2;
					}
					targetHPLastRatio_2 = ratio2;
				}
			}
			hpBarColor2.transform.localScale = new Vector3(ratio2, 1, 1);
		}
		// The barrier width is written every frame, in both branches.
		hpBarBarrier.transform.localScale = new Vector3(targetBarrierRatio, 1, 1);

		// During the first 0.5 s the overkill bar grows only while the main bar is empty. Once the
		// timer reaches HP_WAIT_TOTAL_TIME_2, all bars and the HP target are cleared; until then
		// both HP bars are held at zero.
		if (showOverkill) {
			if (targetOverkillUpdateTime < 0.5f) {
				targetOverkillUpdateTime += Time.deltaTime;
				if (targetOverkillUpdateTime > 0.5f) {
					targetOverkillUpdateTime = 0.5f;
					targetOverkillLastRatio = targetOverkillNextRatio;
				}
				
				if (hpBarColor.transform.localScale.x <= 0.0f) {
					float targetRatio = Mathf.Lerp(targetOverkillLastRatio, targetOverkillNextRatio, (targetOverkillUpdateTime / 0.5f));
					overkillBar.transform.localScale = new Vector3(targetRatio, 1, 1);
				} else {
					overkillBar.transform.localScale = new Vector3(0, 1, 1);
				}
			} else {
				targetOverkillUpdateTime += Time.deltaTime;
				if (targetOverkillUpdateTime >= HP_WAIT_TOTAL_TIME_2) {
					SetOverkillBarDirectly(0);
					showOverkill = false;
					
					UpdateHPBarTarget(null);
					SetHPBarDirectly(0, 0);
				} else {
					hpBarColor.transform.localScale = new Vector3(0, 1, 1);
					hpBarColor2.transform.localScale = new Vector3(0, 1, 1);
				}
			}
		}
		
		// targetSelected is -1 when no enemy is targeted; otherwise the mark follows that enemy
		// each frame unless it has disappeared.
		if (targetSelected != -1) {
			GameObject targetChar = charObject[(int)AS_Side.SIDE_ENEMY, targetSelected];
			if (targetChar != null) {
				AS_BattleCharacterClass targetCharChraClass = targetChar.GetComponent<AS_BattleCharacterClass>();
				if (!targetCharChraClass.IsDisappear()) {
					targetMark.GetComponent<AS_TargetMark>().Move(targetChar.transform.position + targetMarkOffset);
				}
			}
		}
		
		// Each phase timer wraps by subtracting its period, which keeps the overshoot. The factor
		// sin(π·t/T) rises from 0 to 1 at t = T/2 and falls back to 0, never going negative since
		// t stays in [0, T]. buttonElementEffectTime wraps the same way, but no factor is derived
		// from it here.
		dyingColorTime += Time.deltaTime;
		if (dyingColorTime > DYING_COLOR_TIME) {
			dyingColorTime -= DYING_COLOR_TIME;
		}
		dyingColorFactor = Mathf.Sin(Mathf.PI * dyingColorTime / DYING_COLOR_TIME);

		spColorTime += Time.deltaTime;
		if (spColorTime > FLASH_COLOR_TIME) {
			spColorTime -= FLASH_COLOR_TIME;
		}
		spColorFactor = Mathf.Sin(Mathf.PI * spColorTime / FLASH_COLOR_TIME);
		
		barrierColorTime += Time.deltaTime;
		if (barrierColorTime > BARRIER_COLOR_TIME) {
			barrierColorTime -= BARRIER_COLOR_TIME;
		}
		barrierColorFactor = Mathf.Sin(Mathf.PI * barrierColorTime / BARRIER_COLOR_TIME);
		
		buttonElementEffectTime += Time.deltaTime;
		if (buttonElementEffectTime > ELEMENT_EFFECT_TIME) {
			buttonElementEffectTime -= ELEMENT_EFFECT_TIME;
		}
		
		UpdateMoneyAddEffect();
		UpdateEggAddEffect();
	}
	
	/// <summary>
	/// Ends the battle without a quest request: input is disabled, the snapshot is deleted, and the
	/// title scene loads. ClearScene is wrapped so an exception there is logged and the scene
	/// change still happens.
	/// </summary>
	private void HandleASProjectLiveBattleFail() {
		EnablePlayerInput(false);
		
		DeleteSnapshot();
		
		try {
			ClearScene();
		} catch (Exception e) {
			Debug.LogError("Exception:" + e);
		}
		
		Application.LoadLevel("AS_TitleScene");
	}
	
	/// <summary>
	/// Timeout teardown: the same cleanup as the other handlers, then the connecting message and
	/// time scale reset. The result goes out through ClientCompleteQuest, not ClientQuestFail.
	/// </summary>
	private void HandleBattleTimeout() {
		EnablePlayerInput(false);
		
		DeleteSnapshot();
		
		try {
			ClearScene();
		} catch (Exception e) {
			Debug.LogError("Exception:" + e);
		}
		
		battleState = AS_BattleState.BATTLE_IDLE;
		stateTime = 0.0f;
		
		//	Connection view
		AS_ConnectingMsgClass.Show(new Vector3(0, 0, -590.0f));
		Time.timeScale = 1.0f;
		
		//	Admin通信
		ClientCompleteQuest();
	}
	
	/// <summary>
	/// Defeat without revive: the same cleanup and idle state as the timeout handler, but the quest
	/// is reported through ClientQuestFail.
	/// </summary>
	private void HandleBattleFail() {
		EnablePlayerInput(false);
		
		DeleteSnapshot();
		
		try {
			ClearScene();
		} catch (Exception e) {
			Debug.LogError("Exception:" + e);
		}
		
		battleState = AS_BattleState.BATTLE_IDLE;
		stateTime = 0.0f;
		
		//	Connection view
		AS_ConnectingMsgClass.Show(new Vector3(0, 0, -590.0f));
		Time.timeScale = 1.0f;
		
		//	Admin通信
		ClientQuestFail();
	}
	
	private void FixedUpdate() {
		if (!isInit) {
			return;
		}
		
		if (isDebugNotStart) {
			return;
		}
		
		// state machine
		switch (battleState) {
		// Waits for enemyInitOk. A fresh battle starts the run animations, shows the start panel
		// and plays the FIRST_MEET intro. A battle restored from a snapshot skips the intro, snaps
		// both groups to the origin and goes straight to section setup.
		case AS_BattleState.BATTLE_FIRST_FIGHTING_INIT:
			if (enemyInitOk) {
				if (!snapshotLoaded) {
					SetAllCharRun((int)AS_Side.SIDE_PLAYER, true);
					SetAllCharRun((int)AS_Side.SIDE_ENEMY, true);
					
					battleState = AS_BattleState.BATTLE_FIRST_MEET;
					stateTime = 0.0f;
					
					startPanel.GetComponent<AS_BossPanel>().Show();
				} else {
					charGroup.transform.position = new Vector3(0, 0, 0);
					enemyGroup.transform.position = new Vector3(0, 0, 0);
					
					SetAllCharRun((int)AS_Side.SIDE_ENEMY, false);
					SetAllCharRun((int)AS_Side.SIDE_PLAYER, false);
					
					battleState = AS_BattleState.BATTLE_NEW_SECTION;
					stateTime = 0.0f;
				}
			}
			break;
		
		case AS_BattleState.BATTLE_FIGHTING:
			BattleTurnChecking ();
			break;
			
		case AS_BattleState.BATTLE_NEW_SECTION:
			// snapshotSkipSectionInit is a one-shot flag: when set, section setup is skipped once
			// so the restored values are kept, and the flag is cleared. Otherwise the section turn
			// count restarts at 1 and player attributes and terrain are applied.
			if (!snapshotSkipSectionInit) {
				AS_GlobalData.Instance.sectionTurnCount = 1;
				SectionRecalculateAttribute(AS_Side.SIDE_PLAYER);
				TurnRecalculateAttribute(AS_Side.SIDE_PLAYER);
				TurnLaunchTerrainState(AS_Side.SIDE_PLAYER);
				if (IsBossSection()) {
					AS_GlobalData.Instance.UpdateDC3();
				}
			} else {
				snapshotSkipSectionInit = false;
				
			}
			
			battleState = AS_BattleState.BATTLE_FIGHTING;
			stateTime = 0.0f;
			
			//	方向提示表示
			if (AS_GlobalData.Instance.tutorialState == 1) {
				// Tutorial state 1 shows the tutorial matching sections 0 to 2 and sends a
				// statistics event for sections 1 and 2. States 2 and 3 show tutorials 3 and 4, in
				// the first section only.
				if (curBattleSectionIndex == 0) {		//	方向制限コントロールの説明用の演出
				} else if (curBattleSectionIndex == 1) {
					AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase16");
				} else if (curBattleSectionIndex == 2) {
					AS_Statistics.SendEvent(AS_StatisticsType.FACEBOOK, "tutorialphase17");
				}
				
				ShowTutorial(curBattleSectionIndex);
				
			} else if (AS_GlobalData.Instance.tutorialState == 2) {
				if (curBattleSectionIndex == 0) {		//	状態異常の説明用の演出
					ShowTutorial(3);
				}
			} else if (AS_GlobalData.Instance.tutorialState == 3) {
				if (curBattleSectionIndex == 0) {		//	特殊エリアの説明用の演出
					ShowTutorial(4);
				}
			}

			// A snapshot is saved on entering every section, after the section setup above.
			SaveSnapshot(AS_GlobalData.Instance.snapshotDecoded);
			break;
		}
	}
	
	private void UpdateCharButton() {
		// Touches are ignored in auto mode, during the button swap animation, or while the battle
		// UI is disabled. The else-if chain means the press frame is never also treated as a drag
		// or a release.
		if (isAuto) {
			return;
		}
		if (charButtonMoving) {			//	ボタン入れ替え演出中
			return;
		}
		if (!enableBattleUI) {
			return;
		}
		
		if (Input.GetMouseButtonDown (0)) {
			if (curSide != AS_Side.SIDE_PLAYER) {
				return;
			}
			
			Ray ray = uiCamera.ScreenPointToRay (Input.mousePosition);
			// Selection is cleared before the raycast, so a press that hits nothing leaves no
			// button for the drag and release branches to act on.
			charButtonSelected = null;
			
			RaycastHit hit;
			if (Physics.Raycast (ray, out hit, uiCamera.farClipPlane)) {
				// キャラボタンのタッチチェック
				for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++) {
					// A character button counts only when its slot is filled, it has actionEnabled
					// and the hit collider is its own. The return after a match keeps item buttons
					// from being tested on the same press.
					if (charButton[i] != null && charObject[(int)AS_Side.SIDE_PLAYER, i] != null
						&& charButton[i].GetComponent<AS_BattleButtonClass>().actionEnabled
						&& hit.collider == charButton[i].GetComponent<Collider>()) {
						// With an item selected, an ENEMY_AREA item goes through
						// UseTeamItemCallback; any other item is consumed by UseItem and applied
						// to the touched character. Non-AREA apply types are also recorded as a
						// player-side super-skill instance, and the selection is dropped once its
						// count reaches 0.
						if (itemButtonSelected != null) {	//	アイテム使用モード
							if (itemButtonSelected.itemDefine.targetType == AS_SkillTargetType.ENEMY_AREA) {
								UseTeamItemCallback();
							} else {
								int itemID = itemButtonSelected.itemID;
								if (UseItem(itemID)) {
									AS_ItemInstance itemInst = new AS_ItemInstance(itemID);
									
									AS_BattleCharacterClass chara = charObject[(int)AS_Side.SIDE_PLAYER, i].GetComponent<AS_BattleCharacterClass>();
									
									if (itemInst.GetApplyType() != AS_SkillApplyType.AREA) {
										AddSuperSkillInstance(AS_Side.SIDE_PLAYER, itemInst);
									}
									if (chara.AddAndApplySupportInstance(itemInst)) {
										chara.SpawnParticleEffect(HEALING_EFFECT, new Vector3(0, SCROLL_SPEED, 0));
										
										UpdateBuffIcon(chara);
									}
									if (itemButtonSelected.itemCount <= 0) {
										itemButtonSelected.Reset();
										itemButtonSelected = null;
										
										HideItemInfo();
									}
									EnableItemTargetButton();
									
									UpdateItemInfo(itemID);
								}
							}
						} else {
							// Info mode opens the character's details and makes the detail panel
							// unclickable until the release at the mouse-up branch.
							if (isInfoMode) {
								detailCharInfo.SetClickable(false);
								ShowDetailCharInfo(i);
							} else {
								charButtonSelected = charButton[i].GetComponent<AS_BattleButtonClass>();
								charButtonSelected.TouchDown(ray.origin);
								
								// The action hint appears only for a character that can act; its
								// flag marks a skill as available when SP is full and the skill is
								// enabled.
								if (charButtonSelected.CanAction()) {
									actionHint.GetComponent<AS_ActionHint>().Show(charButtonSelected.transform.position, charButtonSelected.IsSPFull() && charButtonSelected.skillEnabled);
								}
							}
						}

						return;
					}
				}
				if (isItemPanelOpened) {
					// 右のアイテムボタンのタッチチェック
					for (int i = 0; i < AS_Define.MAX_BATTLE_ITEM_LIST; i++) {
						if (itemButton[i] != null && itemButton[i].GetComponent<AS_BattleItemClass>().itemCount > 0
							&& hit.collider == itemButton[i].GetComponent<Collider>()) {
							// Tapping the already selected item does nothing; choosing another
							// item first resets the previous one.
							if (itemButtonSelected != itemButton[i].GetComponent<AS_BattleItemClass>()) {
								// アイテム選択
								if (itemButtonSelected) {
									itemButtonSelected.Reset();
									itemButtonSelected = null;
								}
								itemButtonSelected = itemButton[i].GetComponent<AS_BattleItemClass>();
								itemButtonSelected.Select();
								
								ShowItemInfo(itemButtonSelected.itemID);
								EnableItemTargetButton();
							}
							
							return;
						}
					}
				}
			}

		} else if (Input.GetMouseButton (0)) {
			if (charButtonSelected != null) {
				// While the button is being dragged, the quick info for the character in that
				// button's slot stays visible; the drag position is passed as the ray origin.
				if (charButtonSelected.isMoving) {
					AS_BattleCharacterClass chara = charObject[(int)AS_Side.SIDE_PLAYER, charButtonSelected.slotID].GetComponent<AS_BattleCharacterClass>();
					quickCharInfo.Show(chara);
				}
				
				Ray ray = uiCamera.ScreenPointToRay (Input.mousePosition);
				charButtonSelected.TouchMove(ray.origin);
			}
		} else if (Input.GetMouseButtonUp (0)) {
			
			if (isInfoMode) {
				detailCharInfo.SetClickable(true);
			} else if (charButtonSelected != null) {
				Ray ray = uiCamera.ScreenPointToRay (Input.mousePosition);
				
				if (charButtonSelected.isMoving) {
					quickCharInfo.Hide();
				}
				// TouchUp receives the release point, then every button's selection and the hint
				// are cleared.
				charButtonSelected.TouchUp(ray.origin);

				ClearSelectedButton();
			}
		}
	}

	/// <summary>
	/// Drops the current character selection, clears the selected state of each existing button and
	/// hides the action hint.
	/// </summary>
	public void ClearSelectedButton() {
		charButtonSelected = null;
		for (int k = 0; k < AS_BattleDefine.MAX_BATTLE_SLOT; ++k) {
			if (charButton[k] != null) {
				charButton[k].GetComponent<AS_BattleButtonClass>().ClearSelected();
			}
		}
		actionHint.GetComponent<AS_ActionHint>().Hide();
	}

	private void ClearSelectedItemButton() {
		// Only when an item was selected: drops it, hides its info and disables player input.
		// Every existing item button is reset in either case.
		if(itemButtonSelected) {
			itemButtonSelected = null;
			HideItemInfo();

			EnablePlayerInput(false);
		}
		
		for (int k = 0; k < AS_Define.MAX_BATTLE_ITEM_LIST; ++k) {
			if (itemButton[k] != null) {
				itemButton[k].GetComponent<AS_BattleItemClass>().Reset();
			}
		}
	}
	
	public void UseTeamItemCallback() {
		if (itemButtonSelected != null) {
			// The item is consumed first. If that fails, the method logs and returns before the
			// target buttons are refreshed. An ENEMY_AREA item is then applied to every occupied
			// player slot, and each character that accepts it gets the healing effect and a buff
			// icon update.
			if (!UseItem(itemButtonSelected.itemID)) {
				AS_Log.Error("Fail to use item: " + itemButtonSelected.itemID);
				
				return;
			}
			
			int itemID = itemButtonSelected.itemID;
			UpdateItemInfo(itemID);
			
			AS_ItemInstance itemInst = new AS_ItemInstance(itemID);
			
			if (itemInst.GetApplyType() != AS_SkillApplyType.AREA) {
				AddSuperSkillInstance(AS_Side.SIDE_PLAYER, itemInst);
			}
			
			if (itemButtonSelected.itemDefine.targetType == AS_SkillTargetType.ENEMY_AREA) {
				for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++) {
					GameObject charObj = charObject[(int)AS_Side.SIDE_PLAYER, i];
					if (charObj != null) {
						AS_BattleCharacterClass chara = charObj.GetComponent<AS_BattleCharacterClass>();
						if (chara.AddAndApplySupportInstance(itemInst)) {
							chara.SpawnParticleEffect(HEALING_EFFECT, new Vector3(0, SCROLL_SPEED, 0));
							
							UpdateBuffIcon(chara);
						}
					}
				}
			} else if (itemButtonSelected.itemDefine.targetType == AS_SkillTargetType.PLAYER_LEADER) {
			}
		}
		EnableItemTargetButton();
	}
	
	public void CancelTeamItemCallback() {
		// Drops any selected item and its info panel, then refreshes which targets accept an item.
		if (itemButtonSelected != null) {
			itemButtonSelected.Reset();
			itemButtonSelected = null;
			
			HideItemInfo();
		}
		EnableItemTargetButton();
	}
	
}
