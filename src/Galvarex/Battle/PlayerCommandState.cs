/*
 * Runs the player's command-selection step. On a continue, Initialize restores the shortcut panels
 * and keeps existing reservations. Otherwise it clears every ally's reservations and auto-reserves
 * normal attacks, in random order, for front units under abnml_57, saving the battle when any are
 * made. It then either sets targets (auto) or shows the selection UI, and it checks whether no
 * front unit can choose. Update polls each frame until selection is complete, then fixes the
 * rotation, hides the command UI and moves to PlayerActRotationSkillState with this state's type
 * name.
 */
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using Galvarex.Unit;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Galvarex.Battle
{
	public class PlayerCommandState : AbstractBattleState
	{
		/// <summary>
		/// Other code can only set this flag; setting it to true confirms a skip while the
		/// turn-skip button is shown.
		/// </summary>
		public bool m_bTurnSkip
		{
			private get; set;
		}

		/// <summary>
		/// While this is false, Update does nothing, so selection never completes.
		/// </summary>
		public bool m_bUpdate
		{
			get; set;
		} = true;

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize()
		{
			CBattleTutorial.m_Instance.CancelAutoMode();

            // 前衛の味方
            var frontAllyList = CUnitManager.m_Instance.GetTmpFrontUnit();
	        // This counts the non-null entries of the whole ally list, not just the front units;
	        // with three or fewer, rotation is locked.
	        int frontUnitCount = CUnitManager.m_Instance.m_AllyUnits.Where(x => x != null).Count();

            // 回転可能上限設定
            if (3 >= frontUnitCount)
            {
                CBattle.m_Instance.GetBtlUiRotationPanelGroup().SetRotationLock();
            }

			// On a continue, existing reservations survive, and the shortcut is shown only for
			// units that have nothing reserved.
			if (CBattle.m_Instance.m_bContinueInit)
			{
				CBattle.m_Instance.DelContinueInit();

				bool bShow = false;
				
				foreach (CAllyUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit())
				{
					if(unit != null)
					{
					    bool reserved = unit.IsReserved();
						unit.m_RotationPanel.ApplySkillShortcut();
						if(!reserved)
						{
							unit.m_RotationPanel.ShowSkillShortcut();
						}
                        // 予約済みで行動阻害状態でない場合は、全体キャンセルボタンを表示
						else if (!unit.m_StatusEffectMgr.IsActInterceptState("abnml_57"))
						{
						    bShow = true;
						}
					}
				}
				CBattleUI.m_Instance.m_BtlUiAllAttackButton.Enable();
				
				if (bShow)
				{
					CBattleUI.m_Instance.m_BtlUiAllCancelButton.Show();
				}
			}
			else
			{
				// On a fresh turn, every ally's reservations and panel state are reset before any
				// auto reservations are made.
				foreach (var unit in CUnitManager.m_Instance.m_AllyUnits)
				{
					var ally = unit as CAllyUnit;
					if (ally != null)
					{
						ally.m_ReservedNo = 0;
						ally.m_ReserveCmds.Clear();
						ally.m_RotationPanel.ApplyCombinationSkillIcon();
						ally.m_RotationPanel.ApplyRotationSkillInfo(-1);
						ally.m_RotationPanel.ApplySkillShortcut();
						ally.m_RotationPanel.ShowSkillShortcut();
						ally.m_RotationPanel.CancelReservedAction();
					}
				}
				
				bool isInterceptStun = false;
				var reservedUnits = new List<CAllyUnit>();
				foreach(var unit in frontAllyList)
                {
                    // The Contains check keeps a unit that appears twice in the front list from
                    // being reserved twice.
                    if (unit != null && !unit.m_Param.IsDead() && !unit.IsActImpossible() && unit.m_StatusEffectMgr.IsActInterceptState("abnml_57") && !reservedUnits.Contains(unit))
                    {
                        reservedUnits.Add(unit);
                    }
                }

                if (reservedUnits.Count > 0)
                {
                    // 行動阻害状態のユニットはランダムな順番で通常攻撃を予約
                    foreach (var unit in reservedUnits.OrderBy(i => Guid.NewGuid()).ToArray())
                    {
                        unit.ReserveNormalAttack(false, false, true, null);
                    }

                    isInterceptStun = true;
                }

				// When stunned units were auto-reserved, the rotation lock is left as it is and
				// only the battle is saved.
				if(isInterceptStun)
				{
					// 戦闘状態を保存
					CBattleResume.SaveBattle();
				}
				// ロック阻害数が無ければローテーションのロックを解除
                else if (CBattle.m_Instance.m_RotationLockObstructCount == 0)
				{
					CBattle.m_Instance.GetBtlUiRotationPanelGroup().DelRotationLock();
				}

				CBattleUI.m_Instance.m_BtlUiAllAttackButton.Enable();
			}
            
            // オートの場合はターゲットを設定
            if (CBattleUI.m_Instance.m_BtlUiAllAttackButton.IsAutoMode())
			{
				CBattleUI.m_Instance.SetTarget();
			}
			else
			{
				CBattleUI.m_Instance.ShowTargetMarker();
                CBtlUiSpine.m_Instance.ShowAllEnemyInfo();
				
				// 敵増援情報の表示
				CBattleUI.m_Instance.m_BtlUiNextEnemyInfo.SetReinforcementEnemy(CUnitManager.m_Instance.GetBackEnemyNum());
				
				CBattleUI.m_Instance.m_BtlUiInfoPanel.EnableSpeedBtn(); // 速度ボタンの有効化
				CBattleUI.m_Instance.m_BtlUiInfoPanel.EnableOptionBtn(); // オプションボタンの有効化
				CBattleUI.m_Instance.m_BtlUiInfoPanel.ShowEnemyName(); // 敵の名前を表示
				CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.EnableHeroBtn(); // バトルスキルボタンの有効化
				CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.LightingMarker(); // マーカー発光
			}
			
			foreach(var unit in CUnitManager.m_Instance.m_AllyUnits)
			{
				var ally = unit as CAllyUnit;
				if (ally != null && !ally.m_Param.IsDead())
				{
					(ally.m_Param as CAllyParam).m_RotationSkill.m_TmpSingleTarget.Clear();
					
					if (ally.m_ReserveCmds.Count == 0)
					{
						// 予約が無い場合はローテーションパネルのグレーアウトを解除する
						ally.m_RotationPanel.GrayOff();
					}
				}
			}
            
            // Counts front slots that are empty, dead or unselectable. For example, three slots
            // with one empty and two dead give 3 == 3, so the turn must be skipped.
            if (CUnitManager.m_Instance.GetTmpFrontUnit().Where(x => x != null && (x.m_Param.IsDead() || x.IsActUnselectable()) || x == null).Count() == CUnitManager.m_Instance.GetTmpFrontUnit().Count)
			{
				// 味方キャラ全員が行動選択不能時
				if (CBattleUI.m_Instance.m_BtlUiAllAttackButton.IsAutoMode())
				{
					m_bTurnSkip = true;
				}
				else
				{
					CBattleUI.m_Instance.ShowTurnSkipButton();
				}
			}
			else
			{
				if (CBattleUI.m_Instance.m_BtlUiAllAttackButton.IsAutoMode())
				{
					// 味方に行動が出来るユニットがいる場合は、全体攻撃を予約
					CBattleUI.m_Instance.m_BtlUiAllAttackButton.ReserveAllAttack();
				}
				else
				{
					// オートでは無い場合は全体攻撃のレディ状態
					CBattleUI.m_Instance.m_BtlUiAllAttackButton.ResetButton();
				}
			}

			// チュートリアル：バトル画面のタッチ操作受付を有効にする
			CBattleTutorial.m_Instance.StartCommandPhase();
		}

		/// <summary>
		/// 更新
		/// </summary>
		public override void Update()
		{
			// Another pause comes next: dead commands still in the action list hold the step back
			// as well.
			if (m_bUpdate == false)
				return;
			
			// デッドコマンドが残っているうちはスキル選択に移行させない
			if (CBattle.m_Instance.m_Action.GetDeadCommandList().Count > 0)
			{
				return;
			}
			
			// In auto mode, selection counts as done as soon as no dead commands remain.
			if (CBattleUI.m_Instance.m_BtlUiAllAttackButton.IsAutoMode())
			{
				// オートの場合はターンスキップフラグをOFFに
				m_bTurnSkip = false;
			}
			else
			{
				// With the skip button shown, the step waits until m_bTurnSkip is set, then hides
				// the button and switches the attack button to auto-on.
				if (CBattleUI.m_Instance.IsShowTurnSkipButton())
				{
					if (m_bTurnSkip == false)
					{
						return;
					}
					// 選択終了
					CBattleUI.m_Instance.m_BtlUiTurnSkipButton.Hidden();
					m_bTurnSkip = false;
					CBattleUI.m_Instance.m_BtlUiAllAttackButton.Enable();
					CBattleUI.m_Instance.m_BtlUiAllAttackButton.SetAutoOnButton();
				}
				else
				{
					// Every selectable living front ally needs at least one reservation; a single
					// empty one returns here, and the check runs again next frame.
					foreach(CAllyUnit allyUnit in CUnitManager.m_Instance.GetTmpFrontUnit())
					{
						if (allyUnit == null) continue;
						if (allyUnit.m_Param.IsDead()) continue;
						if (allyUnit.IsActUnselectable()) continue;
						
						var reserveCmds = allyUnit.m_ReserveCmds;
						if (reserveCmds.Count == 0)
						{
							return;
						}
					}
				}
			}

            // ローテーションを確定
            CUnitManager.m_Instance.DecisionRotation();
                
			// ターゲットマーカーの停止
			CBattleUI.m_Instance.HiddenTargetMarker();

			// 敵情報の表示除去
			CBtlUiSpine.m_Instance.HiddenAllEnemyInfo();
			CBattleUI.m_Instance.m_BtlUiNextEnemyInfo.Hidden();
			CBattleUI.m_Instance.m_BtlUiInfoPanel.DisableSpeedBtn(); // 速度ボタンを無効に
			CBattleUI.m_Instance.m_BtlUiInfoPanel.DisableOptionBtn(); // オプションボタンを無効に
			CBattleUI.m_Instance.m_BtlUiInfoPanel.HiddenEnemyName(); // 敵の名前を非表示
			CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.DisableHeroBtn(); // スキルボタンを無効にする
			
			// 全体攻撃ボタンを非表示に
			if (CBattleUI.m_Instance.m_BtlUiAllAttackButton.m_BtnState == CBtlUiAllAttackButton.ButtonState.AutoOff
				|| CBattleUI.m_Instance.m_BtlUiAllAttackButton.m_BtnState == CBtlUiAllAttackButton.ButtonState.Ready)
			{
				CBattleUI.m_Instance.m_BtlUiAllAttackButton.Disable();
			}
			
			CBattleUI.m_Instance.m_BtlUiAllCancelButton.Hidden();
            
			// Shortcuts are hidden only when the skill-shortcut option is on.
			if (CGameWork.m_OptionData.m_bSkillShortcut)
            {
                foreach(var unit in CUnitManager.m_Instance.GetTmpFrontUnit())
                {
                    if (unit != null)
                    {
                        unit.m_RotationPanel.HiddenSkillShortcut();
                    }
                }
            }

			// 行動結果のスフィアプール表示停止待ちを設定
			CBattleUI.m_Instance.m_bSpherePoolWait = true;
			
			// チュートリアル：バトル画面のタッチ操作受付を無効にする
			CBattleTutorial.m_Instance.StartPlayerActionPhase();

			// 個別指定のローテスキルの発動チェック
			CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerActRotationSkillState(GetType().ToString()));
		}
	}
}
