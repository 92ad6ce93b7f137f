/*
 * Runs a unit's death as a battle command. The constructor marks the unit dead and cancels its
 * reserved commands. It also updates the death or kill count and picks a death direction
 * coroutine: allies always get the common one, while enemies get the one named in their
 * parameters. Process detaches the unit from passive skill targets, hands out enemy drops, plays a
 * damage or knockback animation and subscribes to Spine animation events. A "Death" event starts
 * the chosen coroutine, which sets m_IEnum to null when it ends. Process waits for that, for a
 * touch skip or for the Spine object to go inactive, then hides the unit and removes this command
 * with DeleteDead.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Galvarex.Battle.Skill;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using Spine.Unity;
using SelbeDex;
using UnityEngine;
using BattleDefine = Galvarex.Battle.BattleDefine;


namespace Galvarex.Battle
{
	public class CDead : AbstractCommand
	{
		/// <summary>
		/// m_Color and m_Scale are created here because the direction coroutines drive them. If the
		/// unit's parameters are neither ally nor enemy parameters, m_DirectionName stays empty and
		/// m_IEnum stays null, so the wait in Process ends on its first check.
		/// </summary>
		public CDead(AbstractUnit i_Unit, bool i_bSmash = false) : base(i_Unit)
		{
			m_EffectObj = null;
			m_Color = new CPos1Move();
			m_Scale = new CPos1Move();

			// 死亡状態にする
			m_ActUnit.GetParam().SetDead();

			// 当ターンだけ生を保つ
			m_ActUnit.GetParam().SetDeadTmp();

			// 入力系
			m_Input = new CInput();

			// スマッシュ攻撃による死亡か？
			m_bSmash = i_bSmash;

			// 演出種類を決める
			CAllyParam l_AllyParam = i_Unit.m_Param as CAllyParam;
			CEnemyParam l_EnemyParam = i_Unit.m_Param as CEnemyParam;
			// Allies always use the common death direction. Their reserved commands and their
			// reserved rotation skill command are deleted from the action queue.
			if (null != l_AllyParam)
			{
				CAllyUnit l_Unit = m_ActUnit as CAllyUnit;

				// ひんし演出
				m_IEnum = CommonDeadDirection();

				// ＳＰをリセット
				l_AllyParam.ResetSP();

				// 演出の名前を決める
				m_DirectionName = DQuestDefine.DEAD_DIRECTION_COMMON_DEATH;

				// 残存コマンド削除
				foreach (AbstractCommand l_Cmd in l_Unit.m_ReserveCmds)
				{
					CBattle.m_Instance.m_Action.Delete(l_Cmd);
				}

				// The list is cleared only after the loop, because changing a list inside its own
				// foreach throws.
				l_Unit.m_ReserveCmds.Clear();
				CBattle.m_Instance.m_Action.Delete(l_Unit.m_ReserveRSkillCmd);
				l_Unit.m_ReserveRSkillCmd = null;

				// リザーブ表示を消す
				l_Unit.m_RotationPanel.HiddenReserveAction();

				// 死亡数を更新
				CBattle.m_Instance.m_Achievement.m_DeadCount += 1;
			}
			else if (null != l_EnemyParam)
			{
				// 演出の名前を決める
				m_DirectionName = l_EnemyParam.m_DeadDirectionName;

				// A direction name that matches none of the four constants leaves m_IEnum null, so
				// Process ends its wait at once. The stay direction also leaves m_IEnum null, but
				// Process returns before the wait in that case.
				if (m_DirectionName == DQuestDefine.DEAD_DIRECTION_COMMON_DEATH)
				{
					CSound.PlaySE(20014, false);
					// 通常死演出
					m_IEnum = CommonDeadDirection();
				}
				else if (m_DirectionName == DQuestDefine.DEAD_DIRECTION_BOSS_DEATH)
				{
					CSound.PlaySE(20015, false);
					// ボス死演出
					m_IEnum = BossDeadDirection();
				}
				else if (m_DirectionName == DQuestDefine.DEAD_DIRECTION_STAY)
				{
					// "そこにとどまる"
				}
				else if (m_DirectionName == DQuestDefine.DEAD_DIRECTION_EVACUATION)
				{
					// ばいばい演出
					m_IEnum = EvacationDirection();
				}

				// 残存コマンド削除
				foreach (AbstractCommand l_Cmd in m_ActUnit.m_ReserveCmds)
				{
					CBattle.m_Instance.m_Action.Delete(l_Cmd);
				}
				m_ActUnit.m_ReserveCmds.Clear();

				// 撃破数を更新
				CBattle.m_Instance.m_Achievement.m_KillCount += 1;
			}
		}

		// 開始
		public override void Initialize()
		{
			// 死亡表示
			CAllyUnit l_Ally = m_ActUnit as CAllyUnit;
			// Only allies have a rotation panel that shows death; enemies show nothing here.
			if (null != l_Ally)
			{
				l_Ally.m_RotationPanel.ShowDead();
			}
		}

		// 処理
		public override IEnumerator Process()
		{
			CBattle.m_Instance.PlayVoice(m_ActUnit, CGameVoice.Category.death);
			
			// ステータスエフェクト削除
			m_ActUnit.m_StatusEffectMgr.Delete();
			
			// 自身の効果対象を削除
			foreach (CPassiveSkillParam l_SkillPrm in m_ActUnit.m_Param.m_PassiveSkill)
			{
				// The dying unit's own passive effects, from both its base and fragment
				// parameters, lose every target they held.
				foreach (AbstractSkillParam.EffectContext l_EffectData in l_SkillPrm.m_Effects)
				{
					l_EffectData.m_SkillEffect.m_EffectiveTarget.Clear();
				}
			}

			foreach (CPassiveSkillParam l_SkillPrm in m_ActUnit.m_FragmentParam.m_PassiveSkill)
			{
				foreach (AbstractSkillParam.EffectContext l_EffectData in l_SkillPrm.m_Effects)
				{
					l_EffectData.m_SkillEffect.m_EffectiveTarget.Clear();
				}
			}
			// 味方/敵の効果対象から削除
			IEnumerable<AbstractUnit> l_Units = CUnitManager.m_Instance.m_AllyUnits.Where(x => null != x && x != m_ActUnit);
			List<AbstractUnit> l_TargetUnits = new List<AbstractUnit>();
			l_TargetUnits.AddRange(l_Units);
			l_TargetUnits.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
			
			foreach (AbstractUnit l_Target in l_TargetUnits)
			{
				if (null == l_Target || m_ActUnit == l_Target)
				{
					continue;
				}
				foreach (CPassiveSkillParam l_SkillPrm in l_Target.m_Param.m_PassiveSkill)
				{
					foreach (AbstractSkillParam.EffectContext l_EffectData in l_SkillPrm.m_Effects)
					{
						if (l_EffectData.m_SkillEffect.m_EffectiveTarget.Contains(m_ActUnit))
						{
							l_EffectData.m_SkillEffect.m_EffectiveTarget.Remove(m_ActUnit);
						}
					}
				}
				foreach (CPassiveSkillParam l_SkillPrm in l_Target.m_FragmentParam.m_PassiveSkill)
				{
					foreach (AbstractSkillParam.EffectContext l_EffectData in l_SkillPrm.m_Effects)
					{
						if (l_EffectData.m_SkillEffect.m_EffectiveTarget.Contains(m_ActUnit))
						{
							l_EffectData.m_SkillEffect.m_EffectiveTarget.Remove(m_ActUnit);
						}
					}
				}
			}

			if (m_ActUnit is CAllyUnit) (m_ActUnit as CAllyUnit).m_RotationPanel.ApplyStatusEffectIcon();
			else if (m_ActUnit is CEnemyUnit)
			{
				CEnemyUnit l_Enemy = m_ActUnit as CEnemyUnit;
				CBattleData.CReward[] l_Rewards = null;
				// Rewards are found by matching the enemy's unique ID against each grid's generate
				// ID in every wave. The scan never stops early, so if several grids match, the
				// last one wins.
				foreach (CBattleData.CWave l_Wave in CGameWork.m_BattleData.m_Waves)
				{
					foreach (CBattleData.CGroup l_Group in l_Wave.m_Groups)
					{
						foreach (CBattleData.CGrid l_Grid in l_Group.m_Grids)
						{
							if (l_Grid.m_GenerateID == l_Enemy.m_UniqueID)
							{
								l_Rewards = l_Grid.m_Rewards;
							}
						}
					}
				}

				// Each reward is added to the drop list before one drop effect starts for the
				// whole set.
				if (null != l_Rewards)
				{
					foreach (CBattleData.CReward l_Reward in l_Rewards) CBattle.m_Instance.m_Reward.AddDropList(l_Reward);
					CBattle.m_Instance.m_Reward.StartRewardDropEffect(m_ActUnit, l_Rewards);
				}
			}

			// その場に留まる
			if (m_DirectionName == DQuestDefine.DEAD_DIRECTION_STAY)
			{
				// The stay direction leaves the unit where it is, with no animation, coroutine or
				// wait. The method returns here, so DeleteDead at its end is not called on this
				// path.
				m_bWait = false;
				yield break;
			}
			else
			{
				// ばいばい、演出
				if (m_DirectionName == DQuestDefine.DEAD_DIRECTION_EVACUATION) m_ActUnit.Play("dmg_a", false);
				else
				{
					// Evacuation always uses the plain damage animation. The other directions use
					// knockback only when the death came from a smash attack.
					if (m_bSmash) m_ActUnit.PlayKnockback();
					else m_ActUnit.Play("dmg_a", false);
				}
				
				// The handler must be attached before the wait, because the direction coroutine
				// starts only when the animation raises the Death event.
				AddDeathEvent();

				// 死亡演出終了まで待機
				WaitWhile l_WaitEnd = new WaitWhile(() =>
				{
					// 死亡演出完了
					if (null == m_IEnum) return false;
					
					// 死亡演出スキップ
					if (SkipDeadEffect()) return false;
					
					// 死亡演出終了
					if (!m_ActUnit.m_Spine.activeSelf)
					{
						EndDeadEffect();
						return false;
					}
					
					return true;
				});
				// The predicate runs every frame. A null m_IEnum means the direction finished or
				// none was chosen. A touch end skips the direction, and a Spine object deactivated
				// elsewhere ends it. Both of those early exits go through EndDeadEffect, which
				// also sets m_IEnum to null.
				yield return l_WaitEnd;

				// 死亡演出終了
				DelDeathEvent();

				// スパインを非表示
				m_ActUnit.m_Spine.SetActive(false);

				// 死亡演出以外のサブエフェクトを停止
				foreach (Transform l_SpineChild in m_ActUnit.m_Spine.transform)
				{
					// Children named SphereRoot and shadow keep running. Every other child of the
					// Spine object is stopped as an effect.
					string l_ChildName = l_SpineChild.name;
					if (l_ChildName == "SphereRoot" || l_ChildName == "shadow") continue;

					GameObject l_ChildObj = l_SpineChild.gameObject;
					CEffect.Stop(l_ChildObj);
				}

				// m_bWait is cleared only after the Spine object is hidden and its child effects
				// are stopped.
				m_bWait = false;
			}

			CBattle.m_Instance.m_Action.DeleteDead(this);
		}

		void AddDeathEvent()
		{
			m_ActUnit.m_SkeletonAnimation.AnimationState.Event += DeathEvent;
		}

		/// <summary>
		/// The handler is removed both after the wait and in EndDeadEffect. Removing a handler that
		/// is not attached does nothing for a C# event.
		/// </summary>
		void DelDeathEvent()
		{
			m_ActUnit.m_SkeletonAnimation.AnimationState.Event -= DeathEvent;
		}

		void DeathEvent(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			// The event's string form is compared with "Death", and any other animation event is
			// ignored.
			if (e.ToString() == "Death")
			{
				CBattle.m_Instance.StartCoroutine(m_IEnum);
			}
		}
		
		// 通常死
		IEnumerator CommonDeadDirection()
		{
			// 全ての動きを止める
			m_ActUnit.Pause();

			// エフェクトの大きさ
			Vector3 l_Scale = new Vector3(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleX, Mathf.Abs(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleY), 1.0f);

			// エフェクトの回転値
			Vector3 l_Rotate = new Vector3(0f, 0f, 0f);

			// サイズが特大なら本来の2.5倍
			if (m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL) l_Scale *= 2.5f;

			// 味方か敵か
			if (m_ActUnit is CAllyUnit)
			{
				// エフェクトを再生
				m_EffectObj = m_ActUnit.PlayEffect("cmn_player_death", "center", l_Scale, l_Rotate, CBattle.m_BtlSpeed, "BattleUnit");

				// カラーパラメータ
				int l_Length = (int) (41f / CBattle.m_BtlSpeed);
				// The color length is a step count divided by battle speed and truncated. For
				// allies, 41 / 2 gives 20 steps at speed 2; enemies use 20, which gives 10 steps
				// at speed 2. The effect scale keeps the skeleton's X sign so the effect faces the
				// same way as the unit. It uses the absolute Y value and is 2.5 times larger for
				// LL units.
				m_Color.Set(0.0f);
				m_Color.Move(1.0f, l_Length, CCounter.EType.Linear);
			}
			else if (m_ActUnit is CEnemyUnit)
			{
				// エフェクトを再生
				m_EffectObj = m_ActUnit.PlayEffect("cmn_enemy_death", "center", l_Scale, l_Rotate, CBattle.m_BtlSpeed, "BattleUnit");

				// カラーパラメータ
				int l_Length = (int) (20f / CBattle.m_BtlSpeed);
				m_Color.Set(0.0f);
				m_Color.Move(1.0f, l_Length, CCounter.EType.Linear);
			}

			// Unity's WaitWhile.MoveNext returns its predicate's result, so stepping it by hand in
			// a while loop runs one update per frame inside this coroutine. While the tutorial has
			// free select off and its stop flag set, each wait returns true without advancing,
			// which freezes the direction mid-way.
			WaitWhile l_WaitColor = new WaitWhile(() =>
			{
				if (!CBattleTutorial.m_Instance.m_bFreeSelect && CBattleTutorial.m_Instance.m_bStopDeadDirection)
				{
					return true;
				}

				// カラー反映
				m_Color.Update();

				if (m_ActUnit is CAllyUnit)
				{
					// The overlay alpha rises from 0 to 1 over the color length. The overlay is
					// white for allies and black for enemies.
					m_ActUnit.m_Spine.GetComponent<MeshRenderer>().material.SetColor("_OverlayColor", new Color(1.0f, 1.0f, 1.0f, m_Color.GetPos()));
				}
				else if (m_ActUnit is CEnemyUnit)
				{
					m_ActUnit.m_Spine.GetComponent<MeshRenderer>().material.SetColor("_OverlayColor", new Color(0.0f, 0.0f, 0.0f, m_Color.GetPos()));
				}

				return m_Color.IsMove();
			});

			// カラー待機
			while (l_WaitColor.MoveNext()) yield return null;

			// スケールパラメータ
			m_Scale.Set(1.0f);
			if (m_ActUnit is CAllyUnit)
			{
				// The shrink lasts 3 steps for allies and 5 for enemies. Here these counts are not
				// divided by battle speed.
				m_Scale.Move(0.0f, 3, CCounter.EType.Linear);
			}
			else if (m_ActUnit is CEnemyUnit)
			{
				m_Scale.Move(0.0f, 5, CCounter.EType.Linear);
			}

			WaitWhile l_WaitScale = new WaitWhile(() =>
			{
				if (!CBattleTutorial.m_Instance.m_bFreeSelect && CBattleTutorial.m_Instance.m_bStopDeadDirection)
				{
					return true;
				}

				// スケール反映
				m_Scale.Update();
				// The second scale argument moves from 1 to 0.5 as the counter goes from 1 to 0;
				// at 0.4 it is 0.7. The shadow alpha follows the counter directly.
				m_ActUnit.SetScale(m_Scale.GetPos(), 0.5f + 0.5f * m_Scale.GetPos());
				m_ActUnit.SetShadowAlpha(m_Scale.GetPos());

				return m_Scale.IsMove();
			});

			// スケール待機
			while (l_WaitScale.MoveNext()) yield return null;

			WaitWhile l_WaitEffect = new WaitWhile(() =>
			{
				if (!CBattleTutorial.m_Instance.m_bFreeSelect && CBattleTutorial.m_Instance.m_bStopDeadDirection)
				{
					return true;
				}

				// The coroutine ends only after the death effect stops playing. Setting m_IEnum to
				// null is what lets the wait in Process finish.
				return CEffect.IsPlay(m_EffectObj);
			});

			// エフェクト待機
			while (l_WaitEffect.MoveNext()) yield return null;

			// 演出完了
			m_IEnum = null;
		}

		// ボス死
		IEnumerator BossDeadDirection()
		{
			// 全ての動きを止める
			m_ActUnit.Pause();

			// エフェクトの大きさ
			Vector3 l_Scale = new Vector3(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleX, Mathf.Abs(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleY), 1.0f);

			// エフェクトの回転値
			Vector3 l_Rotate = new Vector3(0f, 0f, 0f);

			// サイズが特大なら本来の2.5倍
			if (m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL) l_Scale *= 2.5f;

			// 味方か敵か
			if (m_ActUnit is CAllyUnit)
			{
				// エフェクトを再生
				m_EffectObj = m_ActUnit.PlayEffect("cmn_boss_death", "center", l_Scale, l_Rotate, CBattle.m_BtlSpeed, "BattleUnit");

				// カラーパラメータ
				int l_Length = (int) (41f / CBattle.m_BtlSpeed);
				// Both sides use cmn_boss_death here, with the same color timing as the common
				// direction. None of this coroutine's waits check the tutorial stop flag.
				m_Color.Set(0.0f);
				m_Color.Move(1.0f, l_Length, CCounter.EType.Linear);
			}
			else if (m_ActUnit is CEnemyUnit)
			{
				// エフェクトを再生
				m_EffectObj = m_ActUnit.PlayEffect("cmn_boss_death", "center", l_Scale, l_Rotate, CBattle.m_BtlSpeed, "BattleUnit");

				// カラーパラメータ
				int l_Length = (int) (20f / CBattle.m_BtlSpeed);
				m_Color.Set(0.0f);
				m_Color.Move(1.0f, l_Length, CCounter.EType.Linear);
			}

			WaitWhile l_WaitColor = new WaitWhile(() =>
			{
				// カラー反映
				m_Color.Update();

				if (m_ActUnit is CAllyUnit)
				{
					m_ActUnit.m_Spine.GetComponent<MeshRenderer>().material.SetColor("_OverlayColor", new Color(1.0f, 1.0f, 1.0f, m_Color.GetPos()));
				}
				else if (m_ActUnit is CEnemyUnit)
				{
					m_ActUnit.m_Spine.GetComponent<MeshRenderer>().material.SetColor("_OverlayColor", new Color(0.0f, 0.0f, 0.0f, m_Color.GetPos()));
				}

				return m_Color.IsMove();
			});

			// カラー待機
			while (l_WaitColor.MoveNext()) yield return null;

			// スケールパラメータ
			m_Scale.Set(1.0f);
			if (m_ActUnit is CAllyUnit)
			{
				// Unlike the common direction, the shrink length is divided by battle speed and
				// truncated: at speed 2, 3 becomes 1 and 5 becomes 2.
				int l_Length = (int) (3f / CBattle.m_BtlSpeed);
				m_Scale.Move(0.0f, l_Length, CCounter.EType.Linear);
			}
			else if (m_ActUnit is CEnemyUnit)
			{
				int l_Length = (int) (5f / CBattle.m_BtlSpeed);
				m_Scale.Move(0.0f, l_Length, CCounter.EType.Linear);
			}

			WaitWhile l_WaitScale = new WaitWhile(() =>
			{
				// スケール反映
				m_Scale.Update();
				m_ActUnit.SetScale(m_Scale.GetPos(), 0.5f + 0.5f * m_Scale.GetPos());
				m_ActUnit.SetShadowAlpha(m_Scale.GetPos());

				return m_Scale.IsMove();
			});

			// スケール待機
			while (l_WaitScale.MoveNext()) yield return null;

			WaitWhile l_WaitEffect = new WaitWhile(() => { return CEffect.IsPlay(m_EffectObj); });

			// エフェクト待機
			while (l_WaitEffect.MoveNext()) yield return null;

			// 演出完了
			m_IEnum = null;
		}

		// ばいばい
		IEnumerator EvacationDirection()
		{
			// The exit effect plays at the unit's position and the unit holds for one real-time
			// second, whatever the battle speed. The overlay then fades to black while the Spine
			// slides 80 units left and the shadow fades out.
			m_ActUnit.Pause();
			
			// エフェクトの大きさ
			Vector3 l_Scale = new Vector3(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleX, Mathf.Abs(m_ActUnit.m_SkeletonAnimation.skeleton.ScaleY), 1.0f);
			
			// エフェクトの回転値
			Vector3 l_Rotate = new Vector3(0f, 0f, 0f);

			// サイズが特大なら本来の2.5倍
			if (m_ActUnit.m_Param.m_Size == BattleDefine.UnitSize.LL) l_Scale *= 2.5f;
			
			// The start position is saved once, so each step sets X to the start plus the
			// counter's offset instead of adding to the last position.
			Vector3 l_InitPos = m_ActUnit.m_Spine.transform.position;

			// X移動座標
			CPos1Move l_MovePosX = new CPos1Move();
			l_MovePosX.Init(0.0f);
			
			if (m_ActUnit is CAllyUnit)
			{
				// エフェクトを再生
				m_EffectObj = CEffect.Play("cmn_enemy_out", CBattle.m_Instance.GetVFXPool(), m_ActUnit.m_Spine.GetComponent<MeshRenderer>().sortingOrder, CBattle.m_BtlSpeed, "BattleUnit");
				m_EffectObj.transform.position = m_ActUnit.m_Spine.transform.position;
				m_EffectObj.transform.localScale = l_Scale;
				m_EffectObj.transform.rotation = Quaternion.Euler(l_Rotate);

				// とどまる時間
				yield return new WaitForSecondsRealtime(1f);
				
				// カラーパラメータ
				int l_Length = (int) (10f / CBattle.m_BtlSpeed);
				// The fade lasts 10 steps at speed 1 and 5 at speed 2. The X counter gets the same
				// length with accelerating easing, so the slide and the fade end together.
				m_Color.Set(0.0f);
				m_Color.Move(1.0f, l_Length, CCounter.EType.Linear);
				
				// Xの位置パラメータ
				l_MovePosX.Move(-80f, l_Length, CCounter.EType.Accele2);
			}
			else if (m_ActUnit is CEnemyUnit)
			{
				// エフェクトを再生
				m_EffectObj = CEffect.Play("cmn_enemy_out", CBattle.m_Instance.GetVFXPool(), m_ActUnit.m_Spine.GetComponent<MeshRenderer>().sortingOrder, CBattle.m_BtlSpeed, "BattleUnit");
				m_EffectObj.transform.position = m_ActUnit.m_Spine.transform.position;
				m_EffectObj.transform.localScale = l_Scale;
				m_EffectObj.transform.rotation = Quaternion.Euler(l_Rotate);

				// とどまる時間
				yield return new WaitForSecondsRealtime(1f);
				
				// カラーパラメータ
				int l_Length = (int) (10f / CBattle.m_BtlSpeed);
				m_Color.Set(0.0f);
				m_Color.Move(1.0f, l_Length, CCounter.EType.Linear);
				
				// Xの位置パラメータ
				l_MovePosX.Move(-80f, l_Length, CCounter.EType.Accele2);
			}
			
			CSound.PlaySE(20010, false);

			WaitWhile l_WaitColor = new WaitWhile(() =>
			{
				// カラー反映
				m_Color.Update();
				m_ActUnit.m_Spine.GetComponent<MeshRenderer>().material.SetColor("_OverlayColor", new Color(0.0f, 0.0f, 0.0f, m_Color.GetPos()));

				// 位置反映
				l_MovePosX.Update();
				m_ActUnit.m_Spine.transform.position = new Vector3(l_InitPos.x + l_MovePosX.GetPos(), l_InitPos.y, l_InitPos.z);
				
				// 影の反映
				m_ActUnit.SetShadowAlpha(1f - m_Color.GetPos());

				return m_Color.IsMove();
			});

			// カラー待機
			while (l_WaitColor.MoveNext()) yield return null;

			WaitWhile l_WaitEffect = new WaitWhile(() => { return CEffect.IsPlay(m_EffectObj); });

			// エフェクト待機
			while (l_WaitEffect.MoveNext()) yield return null;

			// 演出完了
			m_IEnum = null;
		}

		// 死亡演出スキップ
		bool SkipDeadEffect()
		{
			// While the tutorial holds the death direction, a touch never skips it.
			if (!CBattleTutorial.m_Instance.m_bFreeSelect && CBattleTutorial.m_Instance.m_bStopDeadDirection)
			{
				return false;
			}

			// A touch end both finishes the effect and returns true, so the wait in Process stops.
			if (CInput.ETouchInfo.Ended == m_Input.GetTouch())
			{
				EndDeadEffect();
				return true;
			}

			return false;
		}

		// 死亡演出終了
		void EndDeadEffect()
		{
			// コルーチンを止める
			m_IEnum = null;

			// AnimationStateのコールバック削除
			DelDeathEvent();

			// スケールを０に
			m_ActUnit.SetScale(0f, 0f);
			CBattle.m_Instance.m_Reward.Delete(m_ActUnit);

			// エフェクト削除
			CEffect.Stop(m_EffectObj);
		}

		// エフェクトをポーズ
		public void PauseEffect()
		{
			// Speed 0 freezes the death effect. ResumeEffect restores the current battle speed,
			// not a saved value.
			CEffect.SetSpeed(m_EffectObj, 0f);
		}

		// エフェクトを再生
		public void ResumeEffect()
		{
			CEffect.SetSpeed(m_EffectObj, CBattle.m_BtlSpeed);
		}

		// スマッシュ攻撃による死亡か？
		bool m_bSmash
		{
			get;
			set;
		}

		CPos1Move m_Color;
		CPos1Move m_Scale;
		/// <summary>
		/// Stays empty until the constructor assigns a direction. Process compares it against the
		/// stay and evacuation names.
		/// </summary>
		string m_DirectionName = "";
		GameObject m_EffectObj;
		CInput m_Input;
		/// <summary>
		/// Holds the direction coroutine. Null means it finished, was skipped or was never chosen,
		/// and the wait in Process treats all three cases the same.
		/// </summary>
		IEnumerator m_IEnum;
	}
}
