/*
 * Runs a combination special skill performed together by two or three allied units, as a
 * coroutine-driven battle presentation. Initialize logs the activation, finds the group centre,
 * precalculates results and generates SP for every partner except the acting unit. Process hides
 * most UI, plays the start effect and camera move, and starts LoadAsyncCutin in parallel, using
 * m_bLoading to signal when it is done. It then shows the cutin, loads the main animation prefab,
 * hands it to the SpecialSkillTimeline and waits for its end flag before cleanup and AfterProcess.
 * CheckHitDamage lets target barrier or invincibility effects cancel a hit unless every
 * participant holds the matching counter effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Galvarex.Unit;
using SelbeDex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using Galvarex.Game;
using Galvarex.Battle.UI;
using Galvarex.Battle.Timeline;
using Galvarex.Battle.Skill;
using Galvarex;

namespace Galvarex.Battle
{
	public class CCombinationSkillSp : CSpecialSkill
	{
		/// <summary>
		/// Participating units in cutin order. Entries may be null and are skipped where they are
		/// iterated.
		/// </summary>
		private List<CAllyUnit> m_Units { get; set; }

		private string m_SpAnimeName = "";

		/// <summary>
		/// One slot per Resource value, shared by LoadAsyncCutin, StartCutIn and Process; slots
		/// that never get loaded stay null.
		/// </summary>
		private ResourceAsync[] m_ResourceAsync = new ResourceAsync[(int)Resource.Max];

		/// <summary>
		/// True from just before LoadAsyncCutin starts until all its loads finish; StartCutIn
		/// blocks on it.
		/// </summary>
		bool m_bLoading = false;

		/// <summary>
		/// ActivateCutinTex1..3 must stay consecutive, because partner slots are addressed as
		/// ActivateCutinTex1 + idx.
		/// </summary>
		enum Resource : int
		{
			ActionInfo = 0,
			ActivateCutinObj,
			ActivateCutinTex1,
			ActivateCutinTex2,
			ActivateCutinTex3,
			Animation,
			Max,
		};

		public CCombinationSkillSp(CCombinationSkillParam i_SkillPrm, List<CAllyUnit> i_Units, string i_AnimationName) : base(i_SkillPrm)
		{
			m_Units = i_Units;
			m_SpAnimeName = i_AnimationName;
		}

		~CCombinationSkillSp()
		{
		}
		public override void Initialize()
		{
			CBattle.Log(m_SkillParam.GetLogActivation(), true);
			SetCenterPos();
			PreCalc();
			
			foreach (CAllyUnit unit in m_Units)
			{
				// The acting unit is skipped, so only partners get SP generated here.
				if (unit == null || unit == m_ActUnit) 
					continue;

				GenerateSP(unit);
			}

		}

		public override IEnumerator Process()
		{
			// With no action result, clearing m_bWait ends the skill with no presentation at all.
			if (m_ActResult == null)
			{
				m_bWait = false;
				yield break;
			}

			Transform special_skill_root = CBattle.m_Instance.m_SpecialSkillRoot;
			if (special_skill_root == null)
			{
				m_bWait = false;
				yield break;
			}
			m_SpecialSkillTimeline = special_skill_root.GetComponent<SpecialSkillTimeline>();
			
			// ウェーブ中の行動数
			CCommonParam i_Param = m_ActUnit.m_Param;
			i_Param.m_WaveActNum++;

			// スキルを使用するキャラ情報
			CAllyParam ally_param = m_ActUnit.m_Param as CAllyParam;
			Transform safe_area = CBattleUI.m_CanvasRectTransform.Find("SafeArea");

			{
				// Stops at the first effect whose targets include a unit of a different runtime
				// type than the actor; if none does, m_BaseTargets keeps the last effect's
				// targets. For example, an ally actor whose first effect targets only allies moves
				// on to the next effect.
				foreach (var eff_ctx in m_SkillParam.m_Effects)
				{
					var eff = eff_ctx.m_SkillEffect;
					m_BaseTargets = eff.GetTargets();

					bool enemy_target = false;
					foreach (var target in m_BaseTargets)
					{
						if(target.GetType() == m_ActUnit.GetType())
						{
							continue;
						}
						enemy_target = true;
						break;
					}
					if(enemy_target)
					{
						break;
					}
				}

				// Mirroring applies only to an enemy actor with a Character resource type, and is
				// passed to the main timeline below.
				bool flip = (m_ActUnit is CEnemyUnit && m_ActUnit.m_ResourceType == AbstractUnit.ResourceType.Character) ? true : false;
				// テロップを非アクティブ化する
				m_SwActives.Clear();
				int child_count = safe_area.childCount;
				// Every active SafeArea child except the four named ones is hidden and recorded in
				// m_SwActives; children that were already inactive are not recorded.
				for (int i = 0; i < child_count; i++)
				{
					Transform obj = safe_area.GetChild(i);
					if (obj.name == "NamedCutIn"
					|| obj.name == "ActionInfoSpSkl"
					|| obj.name == "OverkillUI"
					|| obj.name == "TotalValue"
					)
					{
						continue;
					}
					if (obj.gameObject.activeSelf)
					{
						obj.gameObject.SetActive(false);
						m_SwActives.Add(obj.gameObject);
					}
				}

				CBattle.m_Instance.GetBtlUiRotationPanelGroup().Hidden();
				CBattleUI.m_Instance.Hidden();

				CBattle.Log("[direction start] " + m_SkillParam.GetLogName());

				// スキル名導入
				{
					string bundle_name = "AssetData_skill/spskl_start.prefab";
					m_SelfEffectTimelineObj = CResource.LoadPrefab(bundle_name, "spskl_start", m_ActUnit.m_Spine.transform, UtDefine.EAssetBundleType.Effect);

					/// レイヤーセット
					int layer_number = LayerMask.NameToLayer("BattleUnit");
					GameObjectExt.SetLayer(m_SelfEffectTimelineObj, layer_number);

					PlayableDirectorExtensions director_obj = m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>();
					// Uses the actor's mesh sortingOrder so the start effect sorts against the
					// actor's sprite.
					director_obj.SetEffectOrderInLayer(m_ActUnit.m_Spine.transform.GetComponent<MeshRenderer>().sortingOrder);
					director_obj.Play();

					CSound.PlaySE(30009);
				}

				// BGM変更
				bool b_change_bgm = false;
				// A skill BGM mutes channel 0 and plays on channel 1; b_change_bgm records that
				// this must be undone at the end or in RestoreWithoutMainEffect.
				if (m_SkillParam.m_BgmName != "")
				{
					CSound.SetVolumeBGM(0, 0);
					CSound.PlayBGM(1, m_SkillParam.m_BgmName, 100, true);
					b_change_bgm = true;
				}

				// スキル名と会話テキスト以外のUIをレイヤー交換
				int default_layer = LayerMask.NameToLayer("Default");
				// Living front units outside the combination are moved to the Default layer.
				// Non-ally units cast to null, so the Contains check does not skip them.
				foreach (AbstractUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit())
				{
					if (unit == null)
						continue;
					if (m_Units.Contains(unit as CAllyUnit))
						continue;
					if (unit.m_Param.IsDead())
						continue;

					GameObjectExt.SetLayer(unit.m_Spine, default_layer);
				}
				foreach (AbstractUnit unit in CUnitManager.m_Instance.m_FrontEnemyUnits)
				{
					if (unit == null)
						continue;
					if (m_ActUnit == unit)
						continue;
					if (unit.m_Param.IsDead())
						continue;

					GameObjectExt.SetLayer(unit.m_Spine, default_layer);
				}

				// カメラ
				CBattleCamera btl_cam = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
				btl_cam.PlayAnime("spskl_player_in");
				btl_cam.Move(m_ActGroupCenterPos, 15, new Vector3(), CCounter.EType.Decele);

				// Set before the loader starts, so StartCutIn can never see false before loading
				// has begun.
				m_bLoading = true;

				CBattle.m_Instance.StartCoroutine(LoadAsyncCutin());

				var wait_frame = new CPos1Move();
				// The counter runs (int)(60 / m_BtlSpeed) steps, one per frame through the
				// WaitWhile predicate. For example, speed 2 gives 30 frames, and speed 1.5 gives
				// 40.
				wait_frame.Move(1.0f, (int)(60.0f / CBattle.m_BtlSpeed), CCounter.EType.Linear);
				yield return new WaitWhile(() =>
				{
					wait_frame.Update();
					return wait_frame.IsMove();
				});

				// カットイン演出開始
				yield return StartCutIn();

				// 必殺技
				if (m_SpAnimeName == "")
				{
					yield break;
				}

				// スペシャルスキル エフェクトの非同期読み込み
				string path = m_SpAnimeName + "/spskl/" + m_SpAnimeName + "_spskl.prefab";
				m_ResourceAsync[(int)Resource.Animation] = CResource.LoadAsync(path, UtDefine.EAssetBundleType.Combination);

				yield return new WaitWhile(() =>
				{
					if (!m_ResourceAsync[(int)Resource.Animation].IsDone())
						return true;
					return false;
				});

				//直前の状態異常効果
				yield return BeforeStatusEffect();

				// カメラ演出終了待機
				yield return new WaitWhile(() =>
				{
					return btl_cam.m_Animation.IsPlaying();
				});

				btl_cam.PlayAnime("spskl_player_out");

				// カメラアニメーション終了待機
				yield return new WaitWhile(() =>
				{
					return btl_cam.m_Animation.IsPlaying();
				});

				// ロードが遅かったらロードが終わるを待つ
				yield return new WaitWhile(() =>
				{
					if (!m_ResourceAsync[(int)Resource.Animation].IsDone())
						return true;
					return false;
				});

				// スペシャルスキルアニメーション再生
				Transform main_object_parent = special_skill_root.Find("Main");
				var main_obj = m_ResourceAsync[(int)CCombinationSkillSp.Resource.Animation].LoadPrefab(m_SpAnimeName, main_object_parent);

				// If the prefab fails to load, the fallback path gets the BGM flag so it can
				// restore the music itself.
				if (main_obj == null)
				{
					RestoreWithoutMainEffect(b_change_bgm);
					yield break;
				}

				// Kept inactive when it is handed to the timeline along with a copy of the unit
				// list, the cutin event, the Hit callback and the flip flag.
				main_obj.SetActive(false);

				PlayableDirector main_director = main_obj.transform.Find("timeline_root").GetComponent<PlayableDirector>();
				m_SpecialSkillTimeline.MainEffectTimelineData.SetData(this, main_director, new List<AbstractUnit>(m_Units), CutInPlayEvent()
					, Hit, null, flip);

				// playableの停止待ちをしないコールバック
				m_SpecialSkillTimeline.m_StopCB = RootPlayableDirectorStopEvent();

				m_SpecialSkillTimeline.Play();

				// シーンエフェクトで攻撃演出が指定されているか
				CBattle.m_Instance.m_Action.m_SmashTrigger.Initialize();

				// Marks this skill as in use and counts one use for it and for each partner skill.
				m_ActUnit.m_Param.m_UsingSkillParam = m_SkillParam;
				m_SkillParam.AddUsedCount();

				foreach (var i_Skill in (m_SkillParam as CCombinationSkillParam).m_PartnerSkillParam)
				{
					i_Skill.AddUsedCount();
				}


				// 演出待ち
				CBtlUiSpine.m_Instance.HiddenAllEnemyInfo();

				// The WaitWhile is stepped by hand with MoveNext so SortOrderInLayer runs every
				// frame until the timeline sets m_bEnd.
				var wait = new WaitWhile(() =>
				{
					return !m_SpecialSkillTimeline.m_bEnd;
				});

				while (wait.MoveNext())
				{
					SortOrderInLayer();

					yield return null;
				}



				CBattle.Log("[direction end] " + m_SkillParam.GetLogName());

				// 総ダメージをリセット
				CBattleUI.m_Instance.m_OverkillObj.GetComponent<CBtlUiOverkill>().Close();

				if (b_change_bgm)
				{
					CSound.SetVolumeBGM(0, 1);
					CSound.StopBGM(1);
				}

				GameObject.Destroy(main_obj);


				// The total is shown only when more than one damage instance was counted.
				if (m_DamageCount > 1)
				{
					CBattleUI.m_Instance.ShowTotalDamage(m_TotalDamage, false);
				}

				// 直後の状態異常効果
				yield return AfterStatusEffect();

				// バックグラウンドに持っていかれた時のために参照を解放しておく
				foreach (var async in m_ResourceAsync)
				{
					if (async != null)
						async.ClearReferences();
				}
				// The array is nulled here, so this instance cannot run Process through this path
				// a second time.
				m_ResourceAsync = null;

				GameObject.Destroy(m_SelfEffectTimelineObj); m_SelfEffectTimelineObj = null;

			}

			foreach (var unit in m_Units)
			{
				// Each unit's SP bar is reset to 0, and its displayed SP is set to the actor's
				// current m_Sp.
				if (unit == null || unit.m_RotationPanel == null) { continue; }
				unit.m_RotationPanel.ApplySpBarSync(0);
				(unit.m_Param as CAllyParam).m_SpUI = ally_param.m_Sp;
			}

			var units = new List<AbstractUnit>();
			units.AddRange(m_Units);

			// Runs after the async references are cleared, so those assets can be unloaded.
			yield return Resources.UnloadUnusedAssets();

			yield return AfterProcess(units);


		}

		/// <summary>
		/// カットイン演出非同期読み込み
		/// </summary>
		IEnumerator LoadAsyncCutin()
		{
			string path = "";

			// The cutin frame and the action-info bar load one after the other; the illustrations
			// below are all started before any of them is awaited.
			path = "CutIn/Cmbskl_Cutin.prefab";
			m_ResourceAsync[(int)Resource.ActivateCutinObj] = CResource.LoadAsync(path, UtDefine.EAssetBundleType.UI_Battle);
			yield return new WaitWhile(() =>
			{
				if (!m_ResourceAsync[(int)Resource.ActivateCutinObj].IsDone())
					return true;
				return false;
			});
			path = "information/ActionInfoCombSkl_Var.prefab";
			m_ResourceAsync[(int)Resource.ActionInfo] = CResource.LoadAsync(path, UtDefine.EAssetBundleType.UI_Battle);
			yield return new WaitWhile(() =>
			{
				if (!m_ResourceAsync[(int)Resource.ActionInfo].IsDone())
					return true;
				return false;
			});

			int idx = 1;
			foreach (CAllyUnit unit in m_Units)
			{
				path = "";
				// The skill owner, taken from m_SkillParam.m_Unit, always uses Tex1, and partners
				// fill Tex2 and Tex3 in list order. For units [B, A(owner), C]: B goes to Tex2, A
				// to Tex1 and C to Tex3.
				if (unit == m_SkillParam.m_Unit)
				{
					CAllyUnit spUnit = m_SkillParam.m_Unit as CAllyUnit;
					path = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Details, spUnit.m_Unit.m_Character);
					m_ResourceAsync[(int)Resource.ActivateCutinTex1] = CResource.LoadAsync(path, UtDefine.EAssetBundleType.UI_Charcter_Icon);
					continue;
				}

				path = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Details, unit.m_Unit.m_Character);
				m_ResourceAsync[(int)Resource.ActivateCutinTex1 + idx] = CResource.LoadAsync(path, UtDefine.EAssetBundleType.UI_Charcter_Icon);
				idx++;
			}

			// Null slots pass immediately, so a two-unit skill does not wait on Tex3.
			yield return new WaitWhile(() =>
			{
				if (m_ResourceAsync[(int)Resource.ActivateCutinTex1] != null && !m_ResourceAsync[(int)Resource.ActivateCutinTex1].IsDone())
					return true;
				return false;
			});
			yield return new WaitWhile(() =>
			{
				if (m_ResourceAsync[(int)Resource.ActivateCutinTex2] != null && !m_ResourceAsync[(int)Resource.ActivateCutinTex2].IsDone())
					return true;
				return false;
			});
			yield return new WaitWhile(() =>
			{
				if (m_ResourceAsync[(int)Resource.ActivateCutinTex3] != null && !m_ResourceAsync[(int)Resource.ActivateCutinTex3].IsDone())
					return true;
				return false;
			});

			m_bLoading = false;
		}

		IEnumerator StartCutIn()
		{
			yield return new WaitWhile(() =>
			{
				return m_bLoading;
			});


			Transform safeArea = CBattleUI.m_CanvasRectTransform.Find("SafeArea");
			GameObject skill_name_belt;

			{
				var activate_cutin_obj = m_ResourceAsync[(int)Resource.ActivateCutinObj].LoadPrefab("Cmbskl_Cutin", safeArea);

				Animator animator = activate_cutin_obj.GetComponent<Animator>();

				string[] path_list = null;
				// Exactly two units use the Twin layout; any other count uses Triple.
				if (m_Units.Count == 2)
				{
					path_list = new string[]
					{
						"Twin/1st/Img_Mask",
						"Twin/2nd/Img_Mask",
					};
				}
				else
				{
					path_list = new string[]
					{
						"Triple/1st/Img_Mask",
						"Triple/2nd/Img_Mask",
						"Triple/3rd/Img_Mask"
					};
				}

				// Uses the same owner/partner index mapping as LoadAsyncCutin, so path_list[idx]
				// matches the slot at ActivateCutinTex1 + idx.
				int idx = 1;
				foreach (CAllyUnit unit in m_Units)
				{
					Sprite sprite = null;
					if (unit == m_SkillParam.m_Unit)
					{
						sprite = m_ResourceAsync[(int)Resource.ActivateCutinTex1].CreateSprite();

						activate_cutin_obj.transform.Find(path_list[0] + "/Img_Chara").GetComponent<UnityEngine.UI.Image>().sprite = sprite;
						activate_cutin_obj.transform.Find(path_list[0] + "/Img_Chara_Add").GetComponent<UnityEngine.UI.Image>().sprite = sprite;

						continue;
					}
					sprite = m_ResourceAsync[(int)Resource.ActivateCutinTex1 + idx].CreateSprite();

					activate_cutin_obj.transform.Find(path_list[idx] + "/Img_Chara").GetComponent<UnityEngine.UI.Image>().sprite = sprite;
					activate_cutin_obj.transform.Find(path_list[idx] + "/Img_Chara_Add").GetComponent<UnityEngine.UI.Image>().sprite = sprite;

					idx++;
				}
				if (m_Units.Count == 2)
				{
					animator.Play("btl_cmbskl_twin_in", 0, 0.0f);
				}
				else
				{
					animator.Play("btl_cmbskl_triple_in", 0, 0.0f);
				}
				// Updating by zero applies the entry state immediately, so the wait below sees the
				// "in" state rather than the previous one.
				animator.Update(0.0f);

				// スキル名の帯
				skill_name_belt = m_ResourceAsync[(int)Resource.ActionInfo].LoadPrefab("ActionInfoCombSkl_Var", safeArea);

				skill_name_belt.GetComponent<CBtlUiActionInfoBar>().SetName(m_SkillParam.m_Name, m_SkillParam.m_NameRuby);

				CSound.PlaySE(20003);

				var wait = new WaitWhile(() =>
				{
					AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
					// Blocks while an "in" state is playing below normalizedTime 1, and releases
					// once it finishes or the animator leaves it.
					if ((stateInfo.IsName("btl_cmbskl_twin_in") || stateInfo.IsName("btl_cmbskl_triple_in")) && stateInfo.normalizedTime < 1.0f)
					{
						return true;
					}
					return false;
				});

				yield return wait;

				GameObject.Destroy(activate_cutin_obj);
			}
			GameObject.Destroy(skill_name_belt);
		}

		/// <summary>
		/// Returns the same list instance, typed as read-only, not a copy.
		/// </summary>
		public System.Collections.Generic.IReadOnlyList<CAllyUnit> GetUnitList()
		{
			return m_Units;
		}

		protected override BattleDefine.HitType CheckHitDamage(AbstractUnit i_Target)
		{
			// バリア
			BattleDefine.HitType hit_type = BattleDefine.HitType.Hit;
			{
				// An unused barrier on the target is consumed even when the attack gets through.
				var status_effect = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_60").Where(x => x.m_ActiveState != CStatusEffect.ActiveState.Used).ToArray();
				if (status_effect.Length != 0)
				{
					status_effect[0].m_ActiveState = CStatusEffect.ActiveState.Used;

					bool dive = false;
					// dive ends true only if every unit holds an unused exc_61; the loop breaks at
					// the first unit without one, and an empty list leaves it false.
					foreach (CAllyUnit unit in m_Units)
					{
						status_effect = unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_61").Where(x => x.m_ActiveState != CStatusEffect.ActiveState.Used).ToArray();
						dive = status_effect.Length != 0;
						if (!dive)
							break;
					}
					if (dive)
					{
						// Only the exc_61 effect of the last unit checked is marked used.
						status_effect[0].m_ActiveState = CStatusEffect.ActiveState.Used;
					}
					else
					{
						hit_type = BattleDefine.HitType.Avoidance;
					}
				}
			}

			// 無敵
			{
				var status_effect = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_62").Where(x => x.m_ActiveState != CStatusEffect.ActiveState.Used).ToArray();
				// Invincibility is checked only when the barrier has not already turned the hit
				// into Avoidance.
				if (hit_type == BattleDefine.HitType.Hit && status_effect.Count() > 0)
				{
					status_effect[0].m_ActiveState = CStatusEffect.ActiveState.Used;

					bool invincible = false;
					foreach (CAllyUnit unit in m_Units)
					{
						// Same rule as the barrier: every participant needs an unused exc_63, and
						// only the last unit's effect is consumed.
						status_effect = unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_63").Where(x => x.m_ActiveState != CStatusEffect.ActiveState.Used).ToArray();
						invincible = status_effect.Length != 0;
						if (!invincible)
							break;
					}
					if (invincible)
					{
						status_effect[0].m_ActiveState = CStatusEffect.ActiveState.Used;
					}
					else
					{
						hit_type = BattleDefine.HitType.Invincible;
					}
				}
			}
			return hit_type;
		}
	}
}
