/*
 * Runs a hero skill as a battle command. Initialize loads a cut-in prefab labelled with the skill
 * name and precomputes the skill. Process plays the cut-in chosen by player sex and destroys it
 * when the animation ends. It then starts the acting, target and self effects and runs the base
 * skill processing. It waits until status popups, UI values and effects finish, then calls Skip.
 * Skip does nothing until hits have ended; after that it tears down any coroutine held in
 * m_Process and refreshes status effect timers and unit UI.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using Galvarex.Game;
using Galvarex.Unit;
using Spine.Unity;
using SelbeDex;
using UnityEngine;
using BattleDefine = Galvarex.Battle.BattleDefine;

namespace Galvarex.Battle
{
	using Unit;
	public class CHeroSkill : CSkillCommand
	{
		public CHeroSkill(CHeroSkillParam i_SkillPrm) : base(i_SkillPrm, i_SkillPrm.m_Unit)
		{
		}

		// 開始
		public override void Initialize()
		{
			CBattle.Log("【ギフトスキル】[" + m_SkillParam.m_Name + "] 開始", true);

			// 構えター反映
			SetCenterPos();

			// スキルカットインのアニメーション反映
			Transform l_Root = CBattle.m_Instance.GetHeroSkillCutInRoot().Find("CutInCanvas/SafeArea");
			// The animator is disabled right after loading, so the cut-in cannot play until
			// Process enables it and starts the chosen state from time 0.
			m_CutInObj = CResource.LoadPrefab("CutIn/Hrskl_CutIn.prefab", "hero_cutin", l_Root, UtDefine.EAssetBundleType.UI_Battle);
			m_CutInObj.transform.Find("ActionInfoHeroSkl").GetComponent<CBtlUiActionInfoBar>().SetName(m_SkillParam.m_Name, m_SkillParam.m_NameRuby);
			m_Animator = m_CutInObj.GetComponent<Animator>();
			m_Animator.enabled = false;

			// ヒット数
			m_AllEffHitMax = 1;
			// The hit counter starts at zero for the single hit. PreCalc runs after SetCenterPos
			// and the cut-in setup.
			m_HitNum = 0;

			// 事前計算
			PreCalc();
		}

		/// <summary>
		/// Not assigned in this class. When it is set, Skip stops it as a coroutine on the battle
		/// instance and clears it.
		/// </summary>
		public IEnumerator m_Process
		{
			get;
			set;
		}

		// 実行
		public override IEnumerator Process()
		{
			m_SkillParam.AddUsedCount();
			CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.LightingMarker();
			
			// スキルカットインのアニメーション再生
			m_Animator.enabled = true;
			// Sex 0 picks the "_m" cut-in state; any other value picks the "_f" state.
			if(CGameWork.m_PlayerData.m_Sex == 0)	m_Animator.Play("btl_cutin_hrskl_m", 0, 0.0f);
			else	m_Animator.Play("btl_cutin_hrskl_f", 0, 0.0f);
			
			CSound.PlaySE(20002, false);
			WaitWhile l_WaitAnim = new WaitWhile(() =>
			{
				// Waits until layer 0's normalized time reaches 1, which is one full play of the
				// current state.
				if (m_Animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) return true;
				else return false;
			});
			yield return l_WaitAnim;
			
			// カットイン削除
			Object.Destroy(m_CutInObj);

			// エフェクトを再生
			m_ActEffectTimelineObj = CEffect.Play(m_SkillParam.m_ActEffectName, CBattle.m_Instance.GetVFXPool(), 0, CBattle.m_BtlSpeed, "BattleUnit");
			// The acting and target effects are placed at the group centers computed by
			// SetCenterPos, while the self effect keeps its spawn position. A null result from
			// Play is allowed for each effect.
			if (null != m_ActEffectTimelineObj) m_ActEffectTimelineObj.transform.position = m_ActGroupCenterPos;

			m_TgtEffectTimelineObj = CEffect.Play(m_SkillParam.m_TgtEffectName, CBattle.m_Instance.GetVFXPool(), 0, CBattle.m_BtlSpeed, "BattleUnit");
			if (null != m_TgtEffectTimelineObj) m_TgtEffectTimelineObj.transform.position = m_TgtGroupCenterPos;

			m_SelfEffectTimelineObj = CEffect.Play(m_SkillParam.m_SelfEffectName, CBattle.m_Instance.GetVFXPool(), 0, CBattle.m_BtlSpeed, "BattleUnit");

			// 攻撃開始時の処理は終了
			m_bAttackStartEnd = true;

			// スキル処理
			yield return base.Process();

			// タッチで停止できるように
			m_bHitEnd = true;

			// Each frame the wait holds while any front unit still shows a status effect popup,
			// any UI value is pending, or any of the three effects is playing.
			WaitWhile l_WaitEnd = new WaitWhile(() =>
			{
				// 「ダメージが発生するまでの時間」が完了するまで待つ
				// 効果発動演出中、ダメージ枠の ON/OFF 演出中
				List<AbstractUnit> l_Units = new List<AbstractUnit>();
				l_Units.AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
				l_Units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
				foreach (AbstractUnit l_Unit in l_Units)
				{
					if (null == l_Unit || !l_Unit.IsStatusEffectPopup()) continue;
					return true;
				}

				// バフ・デバフ枠のアニメーション完了
				if (0 < CBattleUI.m_Instance.GetUIValueCount() ||
				    CEffect.IsPlay(m_ActEffectTimelineObj) ||
				    CEffect.IsPlay(m_TgtEffectTimelineObj) ||
				    CEffect.IsPlay(m_SelfEffectTimelineObj))
				{
					return true;
				}

				return false;
			});

			// バフ・デバフ枠の再生が終わるまで待つ
			yield return l_WaitEnd;

			// m_bHitEnd is already true at this point, so Skip goes ahead.
			Skip();
		}

		// スキルカットインのアニメーション
		GameObject m_CutInObj
		{
			get;
			set;
		}

		// スキルカットインのAnimator
		Animator m_Animator
		{
			get;
			set;
		}

		// ヒットが終わったか？
		bool m_bHitEnd;

		// スキップ可能か？
		public bool Skip()
		{
			// Before hits end, Skip does nothing and returns false.
			if (!m_bHitEnd) return false;

			// 処理中なら破棄する
			if (null != m_Process)
			{
				CBattle l_CBattle = CBattle.m_Instance;
				DestroyEffect();
				l_CBattle.StopCoroutine(m_Process);
				
				m_Process = null;
				CBattleUI.m_Instance.DestroyUIValue();

				// カメラを初期位置に
				CBattleCamera l_Cam = l_CBattle.m_BtlMap.GetBtlCamera();
				l_Cam.PlayAnime("default");
				// The camera returns to its default animation and moves to the origin with a
				// zero-length move.
				l_Cam.Move(new Vector3(0,0,0), 0, new Vector3(), CCounter.EType.Linear);

				// スキルカットインのアニメーション削除
				if(m_CutInObj) Object.Destroy(m_CutInObj);

				// 味方ユニットのＵＩ更新
				foreach (CAllyUnit l_Ally in CUnitManager.m_Instance.GetFrontUnit())
				{
					if (null == l_Ally) continue;

					l_Ally.m_RotationPanel.ApplySpBarSync(0, true);
					l_Ally.m_Param.SetUIStatus();
					l_Ally.m_RotationPanel.ApplyHpBar();

					// ローテーション状態更新
					l_Ally.m_RotationPanel.ApplyRotationSkillInfo();
					l_Ally.m_RotationPanel.ApplyStatusEffectIcon();
				}
			}

			// ユニットのステータスエフェクト経過ターンを減らす
			List<AbstractUnit> l_DrainUnits = new List<AbstractUnit>();
			l_DrainUnits.AddRange(CUnitManager.m_Instance.m_AllyUnits);
			l_DrainUnits.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
			// Status effect timers are pruned for every ally and front enemy. Icons are refreshed
			// here only when nothing timed out.
			foreach (AbstractUnit l_Unit in l_DrainUnits)
			{
				if (null == l_Unit) continue;

				// 状態異常更新
				l_Unit.m_Param.SetUIStatus();
				
				List<CStatusEffect> m_TimeoutType = new List<CStatusEffect>();
				m_TimeoutType = l_Unit.m_StatusEffectMgr.DeleteTimeout();
				CAllyUnit l_Ally = l_Unit as CAllyUnit;
				if(m_TimeoutType.Count == 0)
				{
					// 状態異常指定ターン情報を取らなくなったためステータスエフェクト情報のみが更新される処理に修正。
					if (l_Unit is CAllyUnit)
					{
						l_Ally.m_RotationPanel.ApplyStatusEffectIcon();
					}
					else if (l_Unit is CEnemyUnit)
					{
						// The enemy UI is looked up by the unit's position in the front enemy
						// list, and the null-conditional call skips a missing UI.
						int l_Index = CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf(l_Unit as CEnemyUnit);
						CBtlUiSpine.m_Instance.GetEnemyUI(l_Index)?.ApplyStatusEffectIcon();
					}
				}

				if (null != l_Ally)
				{
					// コンビ状態、ローテーション、補助スキルショートカットを更新
					l_Ally.m_RotationPanel.ApplyCombinationSkillIcon();
					l_Ally.m_RotationPanel.ApplyRotationSkillInfo();
					l_Ally.m_RotationPanel.ApplySkillShortcut();
				}
			}

			// ターゲットマーカー
			CBattleUI.m_Instance.ShowTargetMarker();

			// 敵の情報を表示
			CBtlUiSpine.m_Instance.ShowAllEnemyInfo();

			// Returns true whenever hits have ended, whether or not a coroutine was torn down.
			return true;
		}
	}
}
