/*
 * Runs a support skill as a coroutine on top of the base skill command, then refreshes target
 * markers, enemy info and status-effect UI for allies and front enemies. Process steps the base
 * coroutine through m_Process, and Skip clears that property. Skipping therefore ends the base run
 * and lets Process go straight on to the UI refresh and to clearing m_bWait. Skip also resets the
 * acting unit's motion, the damage numbers, the effects, the camera and the front ally panels.
 */
using System.Collections;
using System.Collections.Generic;
using SelbeDex;

using UnityEngine;

using Galvarex.Battle.UI;
using Galvarex.Battle.Skill;
using Galvarex.Unit;

namespace Galvarex.Battle
{
    // -----------------------------------------------------------------------------------
    // サポートスキル
    // -----------------------------------------------------------------------------------
    public class CSupportSkill : CSkillCommand
    {
        public IEnumerator m_Process { get; private set; }
        private bool       m_bNg;

        /// <summary>
        /// The acting unit handed to the base is the unit carried by the skill parameter.
        /// </summary>
        public CSupportSkill(CSupportSkillParam i_SkillPrm) : base(i_SkillPrm, i_SkillPrm.m_Unit) {}
        ~CSupportSkill() {}

        //-------------------------------------------------------------------------------
        // コルーチン処理
        //-------------------------------------------------------------------------------
        public override IEnumerator Process()
        {
            // 振りスキル使用回数カウントUP
            m_ActUnit.m_Param.m_WaveActNum++;

            // 振りスキル処理コルーチン
            m_Process = base.Process();
            // Stepping the stored enumerator lets this coroutine wait for the base skill, or stop
            // when Skip clears it, before the status refresh below runs.
            while( m_Process != null && m_Process.MoveNext() ){
                yield return m_Process.Current;
            }

            // エネミー増援演出時以外
            if( !(CBattle.m_Instance.m_PvESequence.m_State is EnemySupportState) ){
                // ターゲットマーカー表示
                CBattleUI.m_Instance.ShowTargetMarker();
                // 敵ステータス表示
                CBtlUiSpine.m_Instance.ShowAllEnemyInfo();
            }
            List<AbstractUnit> units = new List<AbstractUnit>();
            units.AddRange(CUnitManager.m_Instance.m_AllyUnits);
            units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
            // ステータス効果UI適用(ターン途中でデバフなどが追加されていれば)
            foreach( var unit in units ){
                if(unit != null){
                    unit.m_Param.SetUIStatus();
                    // Icons are reapplied only when DeleteTimeout returns an empty list for the
                    // unit.
                    if( unit.m_StatusEffectMgr.DeleteTimeout().Count == 0 ){
                        if(      unit is CAllyUnit  ){ (unit as CAllyUnit  ).m_RotationPanel.ApplyStatusEffectIcon(); }
                        else if( unit is CEnemyUnit ){
                            // The enemy UI slot is the unit's position in the front enemy list.
                            var index = CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf(unit as CEnemyUnit);
                            CBtlUiSpine.m_Instance.GetEnemyUI(index).ApplyStatusEffectIcon(); // エネミーステータス更新
                        }
                    }
                }
            }
            m_bWait = false;
        }

        //-------------------------------------------------------------------------------
        // スキル処理スキップ
        //-------------------------------------------------------------------------------
        public void Skip()
        {
            // Does nothing unless Process has stored a base coroutine that an earlier Skip has not
            // cleared.
            if( m_Process != null ){
                // ボタンで閉じることを絶対不許可
                CBattle.m_Instance.m_Action.m_bContinuationClosed = false;
                DelInitEvent();
                // 処理を終了させる
                m_Process = null;
                // 待機モーション
                m_ActUnit.Play("idle_a");
                // 攻撃数字を削除
                CBattleUI.m_Instance.DestroyUIValue();
                // スキルに関係する演出削除
                DestroyEffect();
                // カメラ補正値リセット(カメラが寄っていると攻撃時の位置取りが変わるため)
                CBattleCamera camera = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
                camera.PlayAnime("default");
                // A zero-time move to the origin also increments the camera's move counter, which
                // ends any camera move still running from the skill.
                camera.Move(new Vector3(0.0f,0.0f,0.0f), 0);
                // UI反映
                foreach( var effect in m_SkillParam.m_Effects ){
                    // Each effect of the skill applies its result to the UI directly.
                    effect.m_SkillEffect.ApplyUI();
                }
                // ローテーション進捗
                foreach( CAllyUnit unit in CUnitManager.m_Instance.GetFrontUnit() ){
                    if(unit != null){
                        // Each front ally's panel is resynced: the SP bar with 0, the HP bar, the
                        // rotation skill info with -1, and the status icons.
                        unit.m_RotationPanel.ApplySpBarSync(0);
                        unit.m_Param.SetUIStatus();
                        unit.m_RotationPanel.ApplyHpBar();
                        unit.m_RotationPanel.ApplyRotationSkillInfo(-1);
                        unit.m_RotationPanel.ApplyStatusEffectIcon();
                    }
                }
                // スキル名表示(行動順序UI)
                Transform transform = CBattleUI.m_CanvasRectTransform.Find("SafeArea/ActionInfoSupportSkl_Var");
                // The action-order skill name object is destroyed only if it is found under the
                // safe area.
                if( transform != null ){
                    Object.Destroy(transform.gameObject);
                }
            }
        }
    }
}
