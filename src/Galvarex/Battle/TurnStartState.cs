/*
 * Battle state run at the start of each turn. On a fresh turn it clears the action list, records
 * the turn, advances each front enemy's action pattern and updates status effects for living
 * units; a resumed battle (m_bContinueInit) skips all of that. Next, when no unit from
 * GetTmpFrontUnit is alive, it rotates the ally formation; otherwise it runs passive skills. It
 * then clears the battle-start and wave-start flags and starts _Update. _Update waits for delayed
 * skills and for any rotation or scrolling before entering the enemy or player phase.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using Galvarex.Unit;

// ターンの開始
namespace Galvarex.Battle
{
    public class TurnStartState : AbstractBattleState
    {
        
        public override void Initialize()
        {
            // 途中開始の場合行動リストはゲーム情報から継続する為初期設定を省く
            if (!CBattle.m_Instance.m_bContinueInit){
                // 行動リストを削除
                CBattle.m_Instance.m_Action.DeleteAll();

                // ターン情報の追加
                CBattle.m_Instance.AddTurn();

                // ターン開始時に行動パターンを一つ進める
                foreach (var enemyUnit in Unit.CUnitManager.m_Instance.m_FrontEnemyUnits){
                    // The cast assumes each front enemy's m_Param is a CEnemyParam.
                    if ((enemyUnit.m_Param as Unit.CEnemyParam).m_ActionPattern != null){
                        (enemyUnit.m_Param as Unit.CEnemyParam).m_ActionPattern.TryNextActionPattern();
                    }
                }

                // ターン開始時にステータス効果を更新
                List<Unit.AbstractUnit> allUnits = new List<Unit.AbstractUnit>();
                // Allies and front enemies are merged so one loop updates status effects; null
                // entries and dead units are skipped.
                allUnits.AddRange(Unit.CUnitManager.m_Instance.m_AllyUnits);
                allUnits.AddRange(Unit.CUnitManager.m_Instance.m_FrontEnemyUnits);

                foreach (var unit in allUnits){
                    if (unit != null && unit.m_Param.IsDead() == false){
                        unit.m_StatusEffectMgr.UpdateTurnStart();
                    }
                }
            }
            // 生存している下段キャラが1体もいないかどうか
            bool is_empty = false;
            // is_empty ends true as soon as one living unit is found, so the rotation branch below
            // runs only when none of those units is alive.
            foreach (var ally_unit in Unit.CUnitManager.m_Instance.GetTmpFrontUnit()){
                if (ally_unit != null && ally_unit.m_Param.IsDead() == false){
                    is_empty = true;
                    break;
                }
            }

            if(is_empty == false){
                // 最上段から下段に移行したときのインデックスをOFFさせて一個前の下段をONにする
                int front_alive_num = 0;
                // The %7 keeps every index in 0..6 and needs m_AllyUnits to hold at least seven
                // entries. With m_TmpFrontTopIdx 2, front_index is {5,6,0} and back_index is
                // {6,0,1}.
                int[] front_index = {
                    ((Unit.CUnitManager.m_Instance.m_TmpFrontTopIdx + 3) + 0) % 7,
                    ((Unit.CUnitManager.m_Instance.m_TmpFrontTopIdx + 3) + 1) % 7,
                    ((Unit.CUnitManager.m_Instance.m_TmpFrontTopIdx + 3) + 2) % 7,
                };
                int back_alive_num = 0;
                int[] back_index = {
                    ((Unit.CUnitManager.m_Instance.m_TmpFrontTopIdx + 7 - 3) + 0) % 7,
                    ((Unit.CUnitManager.m_Instance.m_TmpFrontTopIdx + 7 - 2) + 0) % 7,
                    ((Unit.CUnitManager.m_Instance.m_TmpFrontTopIdx + 7 - 1) + 0) % 7,
                };
                int front_alive_index = -1; // 上段で生存しているキャラの先頭添え字
                foreach (int idx in front_index){
                    Unit.CAllyUnit unit = Unit.CUnitManager.m_Instance.m_AllyUnits[idx] as Unit.CAllyUnit;
                    if (unit != null && unit.m_Param.IsDead() == false){
                        if (front_alive_index == -1){
                            front_alive_index = idx;
                        }
                        front_alive_num++;
                    }
                }
                int back_alive_index = -1;  // 下段で生存しているキャラの先頭添え字
                foreach (int idx in back_index){
                    Unit.CAllyUnit unit = Unit.CUnitManager.m_Instance.m_AllyUnits[idx] as Unit.CAllyUnit;
                    if (unit != null && unit.m_Param.IsDead() == false){
                        if (back_alive_index == -1){
                            back_alive_index = idx;
                        }
                        back_alive_num++;
                    }
                }
                // 上段と下段の生存しているキャラの数が等しい場合は前衛にいたキャラを中央に寄せる
                int select_index = -1;
                // Ties go to the front group. When both counts are zero the chosen index is -1 and
                // no rotation starts. If only the back group has survivors, its first living index
                // is used.
                select_index = (front_alive_num >= back_alive_num) ? front_alive_index : back_alive_index;
                if (select_index >= 0){

                    // The unit rotation and the panel scroll start with the same index; _Update
                    // waits for both to finish before moving on.
                    Unit.CUnitManager.m_Instance.StartRotationUnit(select_index, false);
                    CBattle.m_Instance.GetBtlUiRotationPanelGroup().PanelScrollOrder(select_index, true, false, true);

                }
            }else{
                // 生存している下段キャラがいたら先行スキルを発動する
                CPassiveSkill.Update();
            }

            // バトル開始したてのフラグ解除
            CBattleHistory.m_Instance.m_bBtlStartJustNow = false;
            // ウェーブ開始したてのフラグ解除
            CBattleHistory.m_Instance.m_bWaveStartJustNow = false;

            // 論理更新を行う
            CBattle.m_Instance.StartCoroutine(_Update());
        }

        public override void Update()
        {
            // 何もしない

        }

        private IEnumerator _Update()
        {

            if (!CBattle.m_Instance.m_bContinueInit){
            	// 遅延スキルが終了するまで待機する
            	yield return CDelaySkillManager.m_Instance.Update();
            }

            // On a fresh turn the saved phase is never read, so this stays equal to the class
            // name. A resumed battle whose saved phase names another state goes straight to
            // PlayerPhaseStartState.
            string start_state = GetType().ToString();
            if(CBattle.m_Instance.m_bContinueInit){
            	var data = CBattleResume.GetBattleData(CBattleResume.BattleKey.Phase);
            	start_state = data.GetString();
    		}
    		else{
	            // 次のターンを進行できる状態になったので再開用のデータを保存
	            CBattleResume.SaveBattle();
    		}
            CBtlUiRotationPanelGroup scroll_group = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            // Polls every frame until the unit rotation and all three scrolling flags of the
            // rotation panel group are false.
            yield return new WaitWhile(()=>{return Unit.CUnitManager.m_Instance.IsRotationUnit() || scroll_group.m_bAutoScrolling==true || scroll_group.m_bScrolling==true || scroll_group.m_bForceScrolling==true;});
            if(start_state == GetType().ToString()){

            	// 先制行動があるかチェック
	            bool is_preemptive = false;
	            // Any front enemy whose action pattern is preemptive, or whose pop skill fires at
	            // ACT_STEP_FIRST, sends the turn to the enemy phase first; the first match stops
	            // the scan.
	            foreach (var enemy_unit in CUnitManager.m_Instance.m_FrontEnemyUnits){
					CEnemyUnit unit = enemy_unit;
	                CEnemyParam param = unit.m_Param  as CEnemyParam;
					if(param.m_ActionPattern!=null && param.m_ActionPattern.IsPreemptive()==true){
	                    is_preemptive = true;
	                    break;
	                }
					if(param.m_PopSkill != null && param.m_PopSkill.m_Timing==MD.DQuestDefine.ACT_STEP_FIRST){
	                    is_preemptive = true;
	                    break;
	                }
	            }
	            if(is_preemptive==true){
				    // 敵のみ
					CBattleUI.m_Instance.HiddenTargetMarker();
					CBtlUiSpine.m_Instance.HiddenAllEnemyInfo();
			        EnemyPhaseStartState.StartState(true);
	            }else{
		            CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerPhaseStartState());
	        	}
            }else{
	            CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerPhaseStartState());
            }
        }
    }
}
