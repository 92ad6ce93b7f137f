/*
 * Runs a unit's special skill as a staged scene. Initialize rolls the limit-break status effects,
 * turns an ally's SP into a limit-break level, empties SP and precomputes the result, and puts SP
 * back if no result comes out. Process then loads the info bar, cut-in, voice, main effect and
 * name images into the m_ResourceAsync slots, hides the UI and the other units, and hands
 * CutInPlayEvent, Hit and RootPlayableDirectorStopEvent to the SpecialSkillTimeline before waiting
 * for it to end. CutInPlayEvent moves the targets picked in Process into the effect's hierarchy,
 * and RootPlayableDirectorStopEvent moves them back, restores layers, camera and UI, then applies
 * guts recoveries and deaths. Process must run after Initialize, because it stops at once when
 * m_ActResult is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using Spine.Unity;
using Galvarex.Battle.Skill;
using Galvarex.Battle.Timeline;
using Galvarex.Game;
using Galvarex.Battle.UI;
using Galvarex.MD;
using Galvarex.Unit;
using SelbeDex;
using Cinemachine;

namespace Galvarex.Battle
{
	/// <summary>
	/// A skill command that plays a special skill through the scene's SpecialSkillTimeline. It
	/// keeps the state that has to be undone afterwards: the hidden UI objects, the 3D camera, the
	/// moved targets and the load handles.
	/// </summary>
	public class CSpecialSkill : CSkillCommand
	{
		/// <summary>
		/// UI children under SafeArea that Process switched off. AfterEffectPlayEvent switches them
		/// back on and clears the list, so each one is restored once.
		/// </summary>
		protected List<GameObject> m_SwActives = new List<GameObject>();

		/// <summary>
		/// Taken from the battle's special-skill root in Process. Methods that read
		/// MainEffectTimelineData assume Process has already set it.
		/// </summary>
		protected SpecialSkillTimeline m_SpecialSkillTimeline;

		/// <summary>
		/// The battle map camera, taken in the constructor. CutInPlayEvent disables it while the
		/// effect plays, and AfterEffectPlayEvent enables it again.
		/// </summary>
		protected Camera m_3DCamera;
		protected List<Transform> m_TargetTransform;
		/// <summary>
		/// Targets of the first skill effect that reaches a unit of a different runtime type than
		/// the actor. If no effect does, this holds the last effect's targets. CutInPlayEvent
		/// attaches these units to the effect, SortOrderInLayer orders them, and
		/// RootPlayableDirectorStopEvent returns them.
		/// </summary>
		protected IReadOnlyList<AbstractUnit> m_BaseTargets;
        /// <summary>
        /// SP shown on the info bar: whole multiples of the skill's SP cost, times 100. It is set
        /// only for allies.
        /// </summary>
        private int m_ConsumeSP;
		/// <summary>
		/// Limit-break level: whole SP multiples plus the status-effect bonus, capped at
		/// CSkillEffect.LimitBreakMax. It is also copied into the skill param.
		/// </summary>
		public int m_LimitBreak { get; set; }

		/// <summary>
		/// One async load slot per Resource value, so there are seven slots. A slot stays null when
		/// its asset is not requested, and Process checks that before waiting on it.
		/// </summary>
		private ResourceAsync[] m_ResourceAsync = new ResourceAsync[(int)Resource.Max];

		public CSpecialSkill(CSpecialSkillParam i_SkillParam) : base(i_SkillParam, i_SkillParam.m_Unit)
		{
			m_SkillParam = i_SkillParam;

			// Both constructors keep the map camera so the later steps can switch it off and on.
			m_3DCamera = CBattle.m_Instance.m_BtlMap.GetCamera();
		}

		public CSpecialSkill( CCombinationSkillParam i_SkillParam ) : base( i_SkillParam, i_SkillParam.m_Unit )
		{
			m_SkillParam = i_SkillParam;

			m_3DCamera = CBattle.m_Instance.m_BtlMap.GetCamera();
		}

		~CSpecialSkill()
		{
		}

		// =====================================================================

		public static bool IsExistSpecialSkillData(AbstractUnit i_Unit)
		{
			// Looks for the avatar bone's special-skill root playable among the paths of its .arc
			// bundle. It returns false when the bundle has no path list.
			string[] path_list = CAssetBundleMgr.GetPathList(i_Unit.m_AvatarBoneID + ".arc");
			if (path_list == null)
			{
				return false;
			}
			foreach (string path in path_list)
			{
				if (path == i_Unit.m_AvatarBoneID + "_spskl_root.playable")
				{
					return true;
				}
			}
			return false;
		}

		// =====================================================================

		public override void Initialize()
		{
			m_CharacterAnimeName = m_SkillParam.m_AnimationName;
			m_bRanged = m_SkillParam.m_bRanged;

			// Rateでの抽選
			foreach (CStatusEffect status_effect in m_ActUnit.m_StatusEffectMgr.GetList().
				Where(x => CSkillEffectID.IsLimitBreakUp(x.m_SkillEffect.m_SkillEffectID))
			)
			{
				if (status_effect.m_SkillEffect.LotOccur(m_ActUnit))
				{
					status_effect.m_ActiveState = CStatusEffect.ActiveState.Occ;
				}
				else
				{
					status_effect.m_ActiveState = CStatusEffect.ActiveState.None;
				}
			}
			// Limit-break-down effects are rolled the same way, after the up effects.
			foreach (CStatusEffect status_effect in m_ActUnit.m_StatusEffectMgr.GetList().
				Where(x => CSkillEffectID.IsLimitBreakDown(x.m_SkillEffect.m_SkillEffectID))
			)
			{
				if (status_effect.m_SkillEffect.LotOccur(m_ActUnit))
				{
					status_effect.m_ActiveState = CStatusEffect.ActiveState.Occ;
				}
				else
				{
					status_effect.m_ActiveState = CStatusEffect.ActiveState.None;
				}
			}
			CAllyUnit ally_unit = m_ActUnit as CAllyUnit;
			CAllyParam ally_param = m_ActUnit.m_Param as CAllyParam;

			if(ally_unit != null)
			{
				// Integer division keeps whole multiples. For SP 250 and cost 100, m_ConsumeSP = 2
				// * 100 = 200 and m_LimitBreak = 2 plus the status bonus. For enemies both keep
				// their previous values.
				m_ConsumeSP = ally_param.m_Sp / m_SkillParam.m_ConsumeSp * 100;
				m_LimitBreak = ally_param.m_Sp / m_SkillParam.m_ConsumeSp + (int)ally_unit.m_StatusEffectMgr.GetLimitBreakAddition(true);
			}
			// The cap applies to enemies too, and it comes after the bonus has been added.
			if (m_LimitBreak > CSkillEffect.LimitBreakMax)
			{
				m_LimitBreak = CSkillEffect.LimitBreakMax;
			}
			m_SkillParam.m_LimitBreak = m_LimitBreak;

			// Status effects that count up on a special skill advance once per activation, before
			// anything is calculated.
			foreach (CStatusEffect status_effect in m_ActUnit.m_StatusEffectMgr.GetList()
				.Where(x => x.GetCountUpTiming() == CStatusEffect.CountUpTiming.SpecialSkill)
			)
			{
				status_effect.AddActCount();
			}

			// 計算
			SetCenterPos();
			// SP is saved and then emptied before PreCalc, so the calculation runs with SP already
			// spent.
			int saveSpValue = 0;
			if(ally_unit != null)
			{
				saveSpValue = ally_param.m_Sp;
				ally_param.ResetSP();
				ally_param.m_SpUI = ally_param.m_Sp;
			}
			PreCalc();
			// With no result the skill does not happen, so both the real SP and the UI SP go back
			// to the saved value. The bar is left as it was.
			if (m_ActResult == null)
			{
				if (ally_unit != null)
				{
					ally_param.m_SpUI = saveSpValue;
					ally_param.ForceSetSP(saveSpValue);
				}
				return;
			}
			else if(ally_unit != null)
			{
				// Only a successful activation animates the ally's SP bar down to zero.
				if(ally_unit.m_RotationPanel != null)
				{
					ally_unit.m_RotationPanel.ApplySpBarAsync(0, 0, true);
				}
			}
		}

		public override IEnumerator Process()
		{
			// Initialize produced nothing to play, so the command ends its wait and stops.
			if (m_ActResult == null)
			{
				m_bWait = false;
				yield break;
			}

			//**************************************************
			// Prefab の読み込み
			//**************************************************
			Transform special_skill_root = CBattle.m_Instance.m_SpecialSkillRoot;
			// Without the scene's special-skill root there is nothing to play in, so the wait ends
			// here.
			if (special_skill_root == null)
			{
				m_bWait = false;
				yield break;
			}

			// Play directing.
			m_SpecialSkillTimeline = special_skill_root.GetComponent<SpecialSkillTimeline>();

			CCommonParam common_param = m_ActUnit.m_Param;
			// Counts this activation as one of the unit's actions for the wave.
			common_param.m_WaveActNum++;
			CAllyUnit ally_unit = m_ActUnit as CAllyUnit;
			CAllyParam ally_param = m_ActUnit.m_Param as CAllyParam;

			Transform ui_safe_area = CBattleUI.m_CanvasRectTransform.Find("SafeArea");

			string resource_path;

			resource_path = "information/ActionInfoSpSkl.prefab";
			m_ResourceAsync[(int)Resource.ActionInfo] = CResource.LoadAsync(resource_path, UtDefine.EAssetBundleType.UI_Battle);
			// The null check lets the wait end even if the load slot was never filled.
			yield return new WaitWhile(() => m_ResourceAsync[(int)Resource.ActionInfo] != null && !m_ResourceAsync[(int)Resource.ActionInfo].IsDone());
			CBtlUiActionInfoBar info_bar = m_ResourceAsync[(int)Resource.ActionInfo].LoadPrefab("ActionInfoSpSkl", ui_safe_area).GetComponent<CBtlUiActionInfoBar>();
			info_bar.SetName(m_SkillParam.m_Name, m_SkillParam.m_NameRuby);
			if (m_ActUnit is CEnemyUnit)
			{
				// Enemies show -1 for level, SP and limit break in place of real values.
				info_bar.SetSpecialSkillData(-1, -1, -1);
			}
			else
			{
				info_bar.SetSpecialSkillData(m_SkillParam.m_Level, m_ConsumeSP,m_LimitBreak);
			}

			Transform spskl_cutin_tf = special_skill_root.Find( "CutIn" );
			Transform spskl_main_tf = special_skill_root.Find( "Main" );

			resource_path = "spskl_cutin/spskl_cutin.prefab";
			GameObject cutin_obj = CResource.LoadPrefab(
				resource_path, "spskl_cutin[Timeline]", spskl_cutin_tf, UtDefine.EAssetBundleType.Skill);
			// The cut-in is kept inactive here. Only its director is passed to the timeline.
			cutin_obj.SetActive(false);
			PlayableDirector cutin_pd = cutin_obj.transform.Find("timeline_root").GetComponent<PlayableDirector>();

			if (ally_unit != null)
			{
				resource_path = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Bustup, ally_unit.m_Unit.m_Character);
			}
			else
			{
				resource_path = m_ActUnit.m_AvatarBoneID + "/" + m_ActUnit.m_AvatarBoneID + "_bustup01.png";
			}
			// An empty illustration path leaves the slot null. The cut-in then gets a null
			// texture, because the wait below is skipped.
			m_ResourceAsync[(int)Resource.ActivateCutinTex] = resource_path == "" ? null : CResource.LoadAsync( resource_path, UtDefine.EAssetBundleType.UI_Charcter_Icon );

			resource_path = m_ActUnit.m_AvatarBaseID + "/" + m_ActUnit.m_AvatarBaseID + "_cmn/spskl/CutinVoice.prefab";
			m_ResourceAsync[(int)Resource.ActivateCutinVoice] = CResource.LoadAsync(resource_path, UtDefine.EAssetBundleType.Character);

			Texture tex = null;
			if( m_ResourceAsync[(int)Resource.ActivateCutinTex] != null )
			{
				yield return new WaitWhile( () =>!m_ResourceAsync[(int)Resource.ActivateCutinTex].IsDone() );
				tex = m_ResourceAsync[(int)Resource.ActivateCutinTex].GetTexture2D();
			}

			GameObject cutin_voice_obj = null;
			if (m_ResourceAsync[(int)Resource.ActivateCutinVoice] != null)
			{
				yield return new WaitWhile(() => !m_ResourceAsync[(int)Resource.ActivateCutinVoice].IsDone());
				cutin_voice_obj = m_ResourceAsync[(int)Resource.ActivateCutinVoice].LoadPrefab("CutinVoice", spskl_cutin_tf);
			}

			// Picks the base targets from the first effect that reaches the other side. For
			// example, a heal-then-attack skill ends on the attack's targets, and a pure heal
			// falls through to its last effect's targets.
			foreach ( AbstractSkillParam.EffectContext context in m_SkillParam.m_Effects )
			{
				CSkillEffect skill_effect = context.m_SkillEffect;
				m_BaseTargets = skill_effect.GetTargets();
				bool b_exist = false;
				foreach( AbstractUnit unit in m_BaseTargets )
				{
					if( unit.GetType() != m_ActUnit.GetType() )
					{
						b_exist = true;
						break;
					}
				}
				if( b_exist ) break;
			}


			// Flip
			bool flip = (m_ActUnit is CEnemyUnit && m_ActUnit.m_ResourceType == AbstractUnit.ResourceType.Character);

			// Cut-in activaion timeline will now start.
			m_SpecialSkillTimeline.CutInTimelineData.SetData(
				cutin_pd,
				new List<AbstractUnit>() {m_ActUnit},
				null,
				( PlayableDirector i_Pd ) => ShowTargetEnemyInfo()
				 , tex
				);


			// Prepare to effect directing
			m_SwActives.Clear();
			// Hides every active SafeArea child except the four that the direction itself uses,
			// and records each one so it can be shown again afterwards.
			int ui_count = ui_safe_area.childCount;
			for (int i = 0; i < ui_count; i++)
			{
				Transform child = ui_safe_area.GetChild(i);
				if (child.name == "NamedCutIn") continue;
				if (child.name == "ActionInfoSpSkl") continue;
				if (child.name == "OverkillUI") continue;
				if (child.name == "TotalValue") continue;
				if (!child.gameObject.activeSelf) continue;
				child.gameObject.SetActive(false);
				m_SwActives.Add(child.gameObject);
			}
			CBattle.m_Instance.GetBtlUiRotationPanelGroup().Hidden();
			CBattleUI.m_Instance.Hidden();
			CBattle.Log( "[direction start] " + m_SkillParam.GetLogName() );
			resource_path = "AssetData_skill/spskl_start.prefab";
			m_SelfEffectTimelineObj = CResource.LoadPrefab(resource_path, "spskl_start", m_ActUnit.m_Spine.transform, UtDefine.EAssetBundleType.Effect);
			// The start effect is drawn on the unit layer, with the actor's sorting order, so it
			// layers with the actor's Spine.
			int layer = LayerMask.NameToLayer( "BattleUnit" );
			m_SelfEffectTimelineObj.SetLayer( layer, true );
			PlayableDirectorExtensions effect_pde = m_SelfEffectTimelineObj.transform.Find( "timeline_root" ).GetComponent<PlayableDirectorExtensions>();
			effect_pde.SetEffectOrderInLayer(m_ActUnit.m_Spine.transform.GetComponent<MeshRenderer>().sortingOrder);
			effect_pde.Play();

			CSound.PlaySE( 30009 );

			// BGM Override
			bool b_change_bgm = false;
			// An empty BGM name keeps the current music. Otherwise channel 0 is muted and channel
			// 1 plays the skill's track, which is undone after the timeline or in
			// RestoreWithoutMainEffect.
			if( m_SkillParam.m_BgmName != "" )
			{
				CSound.SetVolumeBGM(0, 0.0f);
				CSound.PlayBGM( 1, m_SkillParam.m_BgmName, 100, true );
				b_change_bgm = true;
			}

            //****************************************************************************
            // ターゲット以外のバトラーは表示をすべてOFFにする
            //****************************************************************************
            int masking_unit_layer = LayerMask.NameToLayer("Default");
			// Moves every other living front ally and enemy onto the Default layer. The same units
			// are moved back to BattleUnit when the direction ends or fails.
			foreach (AbstractUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit())
			{
				if (unit == null) continue;
				if (m_ActUnit == unit) continue;
				if (unit.m_Param.IsDead()) continue;
				unit.m_Spine.SetLayer(masking_unit_layer, true);
			}
			foreach (AbstractUnit unit in CUnitManager.m_Instance.m_FrontEnemyUnits)
			{
				if (unit == null) continue;
				if (m_ActUnit == unit) continue;
				if (unit.m_Param.IsDead()) continue;
				unit.m_Spine.SetLayer(masking_unit_layer, true);
			}

			var btl_cam = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
			btl_cam.PlayAnime("spskl_player_in");

			// Effect のCamera。ルール的に不具合が出そうなので Timeline の中で操作しているがここで強制設定.
			btl_cam.Move(m_ActUnit.m_Spine, 15, Vector3.zero, CCounter.EType.Decele);

			#region "Load Resource"
			
			string anime_name = "";
			// Starts the main effect and name image loads. Their results are collected further
			// down, after the camera animations.
			LoadAsyncAnimation(out anime_name);

			// リソースの読み出しやアニメーションが何フレーム目から始まるとか、若干ムラがあり、アニメーションなどが始まらない場合があるので少し待つ
			var wait_frame = new CPos1Move();
			// Waits 60 / m_BtlSpeed frames, truncated. For speed 2 that is 30 frames, and for
			// speed 1 it is 60.
			wait_frame.Move(1, (int)(60 / CBattle.m_BtlSpeed), CCounter.EType.Linear);
			yield return new WaitWhile(() => {
				wait_frame.Update();
				return wait_frame.IsMove();
			});

			// 特殊技能前ステータス変動エフェクト呼び出し
			yield return BeforeStatusEffect();

			// The out animation plays only after the in animation and the pre-skill status effects
			// have finished.
			yield return new WaitWhile( () =>btl_cam.m_Animation.IsPlaying() );


			// カメラアニメをもともとの場所に戻す.
			btl_cam.PlayAnime("spskl_player_out");

			yield return new WaitWhile( () =>btl_cam.m_Animation.IsPlaying() );
						
			Sprite named_cutin_s_sprite = null;
			Sprite named_cutin_l_sprite = null;
			// The main animation slot is read without a null check, so LoadAsyncAnimation must
			// have filled it.
			yield return new WaitWhile(() => !m_ResourceAsync[(int)Resource.Animation].IsDone());

			GameObject main_obj = m_ResourceAsync[(int)Resource.Animation].LoadPrefab(anime_name, spskl_main_tf);
			// Returning early here puts the UI, the unit layers and the BGM back before leaving.
			if (main_obj == null)
            {
				RestoreWithoutMainEffect(b_change_bgm);
				yield break;
            }
			// Like the cut-in, the main effect is kept inactive, and only its director is handed
			// to the timeline.
			main_obj.SetActive(false);
			PlayableDirector main_pd = main_obj.transform.Find("timeline_root").GetComponent<PlayableDirector>();

			yield return new WaitWhile(() => !m_ResourceAsync[(int)Resource.NamedCutinObj].IsDone());
			GameObject named_cutin_obj = m_ResourceAsync[(int)Resource.NamedCutinObj].LoadPrefab("NamedCutIn", ui_safe_area);
			PlayableDirector named_cutin_pd = named_cutin_obj.transform.Find("timeline_root").GetComponent<PlayableDirector>();
			// The name cut-in is stopped and hidden until the timeline uses it.
			named_cutin_pd.Stop();
			named_cutin_obj.SetActive(false);
			if (m_ResourceAsync[(int)Resource.NamedCutinTexS] != null)
			{
				yield return new WaitWhile(() => !m_ResourceAsync[(int)Resource.NamedCutinTexS].IsDone());
				// A sprite is made only when the texture really loaded. A missing slot or a failed
				// load leaves the sprite null.
				if (m_ResourceAsync[(int)Resource.NamedCutinTexS].GetTexture())
				{
					named_cutin_s_sprite = m_ResourceAsync[(int)Resource.NamedCutinTexS].CreateSprite();
				}
			}
			if (m_ResourceAsync[(int)Resource.NamedCutinTexL] != null)
			{
				yield return new WaitWhile(() => !m_ResourceAsync[(int)Resource.NamedCutinTexL].IsDone());
				if (m_ResourceAsync[(int)Resource.NamedCutinTexL].GetTexture())
				{
					named_cutin_l_sprite = m_ResourceAsync[(int)Resource.NamedCutinTexL].CreateSprite();
				}
			}

			// A missing small or large name image hides that image object, so nothing is shown
			// with an empty sprite.
			if (named_cutin_s_sprite == null)
			{
				named_cutin_obj.transform.Find("timeline_root/Title_Name/Img_Text_Base_S").gameObject.SetActive(false);
			}
			else
			{
				named_cutin_obj.transform.Find("timeline_root/Title_Name/Img_Text_Base_S").GetComponent<UnityEngine.UI.Image>().sprite = named_cutin_s_sprite;
				named_cutin_obj.transform.Find("timeline_root/Title_Name/Img_Text_Base_S/Img_Text_Base_add").GetComponent<UnityEngine.UI.Image>().sprite = named_cutin_s_sprite;
			}
			if (named_cutin_l_sprite == null)
			{
				named_cutin_obj.transform.Find("timeline_root/Title_Name/Img_Text_Base_L").gameObject.SetActive(false);
			}
			else
			{
				named_cutin_obj.transform.Find("timeline_root/Title_Name/Img_Text_Base_L").GetComponent<UnityEngine.UI.Image>().sprite = named_cutin_l_sprite;
				named_cutin_obj.transform.Find("timeline_root/Title_Name/Img_Text_Base_L/Img_Text_Base_add").GetComponent<UnityEngine.UI.Image>().sprite = named_cutin_l_sprite;
			}

			#endregion
			
			
			// カットインタイムライン再生セットアップ
			m_SpecialSkillTimeline.MainEffectTimelineData.SetData(
				this,
				main_pd,
				new List<AbstractUnit>{m_ActUnit},
				CutInPlayEvent(),
				new UnityEngine.Events.UnityAction(Hit),
				named_cutin_obj,
				flip
			);

			// スキル発動前カットイン再生開始
			m_SpecialSkillTimeline.m_StopCB = RootPlayableDirectorStopEvent();
			m_SpecialSkillTimeline.Play();
			CBattle.m_Instance.m_Action.m_SmashTrigger.Initialize();

            // 特殊技能カットインで効果させるためのスキル情報を保持しておく
            m_ActUnit.m_Param.m_UsingSkillParam = m_SkillParam;

            // 使用回数加算
            m_SkillParam.AddUsedCount();

            // 表示中の敵Infoを非表示
            CBtlUiSpine.m_Instance.HiddenAllEnemyInfo();
			
			// Steps the WaitWhile by hand so SortOrderInLayer runs every frame until the timeline
			// sets m_bEnd.
			WaitWhile wait = new WaitWhile(() => !m_SpecialSkillTimeline.m_bEnd);
			while (wait.MoveNext())
			{
				SortOrderInLayer();
				yield return null;
			}
			CBattle.Log( "[direction end] " + m_SkillParam.GetLogName() );
			CBattleUI.m_Instance.m_OverkillObj.GetComponent<CBtlUiOverkill>().Close();

			// BGM戻す
			if (b_change_bgm)
			{
				CSound.SetVolumeBGM(0, 1.0f);
				CSound.StopBGM( 1 );
			}

			#region "Unload resource"
			// Each filled load slot drops its references, and then the whole slot array is
			// released.
			foreach( ResourceAsync resource_async in m_ResourceAsync )
			{
				if( resource_async != null ) resource_async.ClearReferences();
			}
			m_ResourceAsync = null;
			GameObject.Destroy( cutin_voice_obj );
			GameObject.Destroy( main_obj );
			GameObject.Destroy( cutin_obj );
			GameObject.Destroy( named_cutin_obj );
			#endregion

			#region "Show effect result."

			// TotalValue is shown up.
			if (m_DamageCount > 1)
			{
				CBattleUI.m_Instance.ShowTotalDamage(m_TotalDamage, false);
			}

			// 特殊技能後ステータス変動エフェクト呼び出し
			yield return AfterStatusEffect();
			#endregion

            // The start effect outlives the main effect so it can be hidden in CutInPlayEvent. It
            // is destroyed only after the post-skill status effects.
            GameObject.Destroy( m_SelfEffectTimelineObj ); m_SelfEffectTimelineObj = null;

            // ゲージUIを相応の位置スコアで後から更新
            if (ally_param != null)
			{
				// Resyncs the SP bar and UI value with the real SP after the skill, since SP was
				// emptied in Initialize.
				if(ally_unit.m_RotationPanel != null)
				{
					ally_unit.m_RotationPanel.ApplySpBarSync(0, true);
				}
				ally_param.m_SpUI = ally_param.m_Sp; 
			}

			// Runs after the prefabs are destroyed and their references cleared, so their assets
			// can be freed.
			yield return Resources.UnloadUnusedAssets();

			yield return AfterProcess();
		}
		/// <summary>
		/// Indexes into m_ResourceAsync. Max sizes the array and must stay last.
		/// </summary>
		private enum Resource : int
		{
			ActionInfo = 0,
			ActivateCutinTex,
			ActivateCutinVoice,
			Animation,
			NamedCutinObj,
			NamedCutinTexS,
			NamedCutinTexL,
			Max,
		}

		// =====================================================================

		/// <summary>
		/// カットインタイムラインからのイベント
		/// 闘技のエフェクト発動コールバック
		/// </summary>
		protected IEnumerator CutInPlayEvent()
		{
			IReadOnlyList<AbstractUnit> targets = m_BaseTargets;

			// Mirrors the targets with the same flag that RootPlayableDirectorStopEvent checks, so
			// that second negation restores them.
			if (m_SpecialSkillTimeline.MainEffectTimelineData.m_bFlip)
			{
				foreach (AbstractUnit unit in targets)
				{
					if (unit == null) continue;
					unit.m_SkeletonAnimation.skeleton.ScaleX *= -1;
				}
			}
			// トランスフォームの更新が遅延する場合があり、ちゃんと取得できないので1フレして取得するようにしてます。
			yield return null;
			// The map camera stays off while the targets are inside the effect, and
			// AfterEffectPlayEvent turns it back on.
			m_3DCamera.enabled = false;

			string path = "enemy_root/";
			// A size_multi node gives each target its own slot. Without it, one shared parent is
			// chosen by target size.
			Transform effect_enemy_parent = m_SpecialSkillTimeline.MainEffectTimelineData.m_PlayableDirector.transform.Find(path + "size_multi");
			if( effect_enemy_parent == null )
			{
				// 特効によるサイズチェック
				if (targets.Where(x => x.m_Param.m_Size == BattleDefine.UnitSize.LL).Count() > 0)
				{
					path += "size_LL";
				}
				else
				{
					path += "size_normal";
				}
				effect_enemy_parent = m_SpecialSkillTimeline.MainEffectTimelineData.m_PlayableDirector.transform.Find(path);
				if (effect_enemy_parent == null)
				{
					// With no parent node at all, the living targets other than the actor are
					// hidden instead of being moved.
					foreach (AbstractUnit unit in targets)
					{
						if (m_ActUnit == unit) continue;
						if (unit.m_Param.IsDead()) continue;
						unit.m_Spine.SetActive(false);
					}
				}
				else
				{
					if( targets.Count > 0 )
					{
						Vector2 center = GetCenter(targets);
						AttachTarget2Effect(targets, center, effect_enemy_parent);
					}
				}
			}
			else
			{
				Vector2 center = GetCenter(targets);
				for (int i = 0; i < targets.Count; i++)
				{
					// Targets fill the slots in turn. For 5 targets and 3 slots the children used
					// are 0, 1, 2, 0, 1.
					AttachTarget2Effect(targets[i], center, effect_enemy_parent.GetChild(i % effect_enemy_parent.childCount));
				}
			}
			// The start effect is hidden once the targets are placed, and sorting orders are set
			// for this frame.
			m_SelfEffectTimelineObj.SetActive(false);
			SortOrderInLayer();
		}
		/// <summary>
		/// Builds one x-z point per unit. Allies use their current Spine position, enemies use
		/// their default position, and any other unit type stays at (0, 0).
		/// </summary>
		private Vector2 GetCenter( IReadOnlyList<AbstractUnit> i_Units )
		{
			Vector2[] points = new Vector2[i_Units.Count];
			for( int i = 0; i < i_Units.Count; i++ )
			{
				if( i_Units[i] is CAllyUnit )
				{
					points[i] = new Vector2(
						i_Units[i].m_Spine.transform.position.x,
						i_Units[i].m_Spine.transform.position.z);
				}
				else if( i_Units[i] is CEnemyUnit )
				{
					Vector3 defalutpos = (i_Units[i] as CEnemyUnit).GetDefaultPosition(); 
					points[i] = new Vector2(
						defalutpos.x,
						defalutpos.z);
				}
			}
			return GetCenterPoint( points );
		}
		/// <summary>
		/// Puts each living unit under the given parent. A single unit goes to the parent's origin.
		/// With several units, each keeps its offset from the center through the single-unit
		/// overload.
		/// </summary>
		private void AttachTarget2Effect( IReadOnlyList<AbstractUnit> i_Units, Vector2 i_Center, Transform i_Parent )
		{
			foreach( AbstractUnit unit in i_Units)
			{
				if( unit.m_Param.IsDead() ) continue;

				if( (i_Units as List<AbstractUnit>).Contains( unit ) )
				{
					if( i_Units.Count == 1 )
					{
						// The unit moves to the SpecialSkill layer while its shadow goes to
						// Default.
						int layer = LayerMask.NameToLayer( "SpecialSkill" );
						unit.m_Spine.SetLayer( layer, true );
						unit.m_Spine.transform.SetParent( i_Parent );
						unit.m_Spine.transform.localPosition = new Vector3(0, 0, 0);
						unit.m_Spine.transform.rotation = new Quaternion(0, 0, 0, 0);
						unit.m_Spine.SetActive(true);

						Transform shadow_tf = unit.m_Spine.transform.Find("shadow");
                        if (shadow_tf == false || shadow_tf == null)
                        {
							continue;
                        }
						shadow_tf.gameObject.SetLayer( LayerMask.NameToLayer( "Default" ), true );
					}
					else
					{
						AttachTarget2Effect( unit, i_Center, i_Parent );
					}
				}
				else
				{
					unit.m_Spine.SetActive(false);
				}
			}
		}
		/// <summary>
		/// Reparents the unit under the effect node and sets its local position from the group
		/// center. An ally at (3, 0, 5) with center (1, 2) ends at local (2, 0, 3). An enemy uses
		/// its default position minus the center in the same way.
		/// </summary>
		private void AttachTarget2Effect( AbstractUnit i_Unit, Vector2 i_Center, Transform i_Parent )
		{
			int layer = LayerMask.NameToLayer( "SpecialSkill" );

			i_Unit.m_Spine.SetLayer( layer, true );
			i_Unit.m_Spine.transform.SetParent( i_Parent );
			Transform shadow_tf = i_Unit.m_Spine.transform.Find("shadow");
			if (shadow_tf != null)
			{
				shadow_tf.gameObject.SetLayer(LayerMask.NameToLayer("Default"), true);
			}
			if ( i_Unit is CAllyUnit )
			{
				i_Unit.m_Spine.transform.localPosition = new Vector3(
					i_Unit.m_Spine.transform.position.x - i_Center.x,
					i_Unit.m_Spine.transform.position.y,
					i_Unit.m_Spine.transform.position.z - i_Center.y);
				i_Unit.m_Spine.transform.rotation = new Quaternion(0, 0, 0, 0);
			}
			else if( i_Unit is CEnemyUnit) 
			{
				Vector3 default_pos = (i_Unit as CEnemyUnit).GetDefaultPosition();
				i_Unit.m_Spine.transform.localPosition = 
					default_pos - new Vector3( i_Center.x, 0, i_Center.y);
				i_Unit.m_Spine.transform.rotation = new Quaternion(0, 0, 0, 0);
			}

			i_Unit.m_Spine.SetActive(true);
		}

		/// <summary>
		/// Puts back what the direction changed before its main effect, for a main effect that
		/// fails to load: the other living units' layer, the music and the UI; then ends the wait.
		/// </summary>
		protected void RestoreWithoutMainEffect(bool i_ChangeBgm)
		{
			int layer = LayerMask.NameToLayer( "BattleUnit" );
			foreach (AbstractUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit())
			{
				if (unit == null) continue;
				if (m_ActUnit == unit) continue;
				if (unit.m_Param.IsDead()) continue;
				unit.m_Spine.SetLayer(layer, true);
			}
			foreach (AbstractUnit unit in CUnitManager.m_Instance.m_FrontEnemyUnits)
			{
				if (unit == null) continue;
				if (m_ActUnit == unit) continue;
				if (unit.m_Param.IsDead()) continue;
				unit.m_Spine.SetLayer(layer, true);
			}
			if (i_ChangeBgm)
			{
				CSound.SetVolumeBGM(0, 1.0f);
				CSound.StopBGM( 1 );
			}
			// Shows the hidden UI and panels again and turns the map camera back on. It then ends
			// the command without the main effect or result display.
			AfterEffectPlayEvent();
			m_bWait = false;
		}

		/// <summary>
		/// Shared by the normal end and the failed-load path, so the UI restore happens in one
		/// place. Clearing m_SwActives stops a second call from touching those objects again.
		/// </summary>
		private void AfterEffectPlayEvent()
		{
			m_3DCamera.enabled = true;
			foreach( GameObject go in m_SwActives )
			{
				if (go == null)
				{
					continue;
				}
				go.SetActive( true );
			}
			m_SwActives.Clear();

			CBattle.m_Instance.GetBtlUiRotationPanelGroup().Show();
			CBattleUI.m_Instance.Show();
		}

		/// <summary>
		/// Runs when the root timeline stops. It returns the base targets to their usual parents,
		/// restores layers and culling, then shows guts recoveries, deaths and spheres.
		/// </summary>
		protected IEnumerator RootPlayableDirectorStopEvent()
		{
			var btl_cam = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
			// The camera plays its out animation and returns to the origin without delay.
			btl_cam.PlayAnime("out");
			btl_cam.Move( Vector3.zero, 0, Vector3.zero, CCounter.EType.Linear ); 
			
            //****************************************************************************
            // ターゲット以外のバトラーを再表示する
            //****************************************************************************
			m_3DCamera.enabled = true;
            // タイムライン使ったカメラの後にCutullingMaskを戻さないとうまくいかないので、苦肉の策
            // おそらくタイミング物理エフェクトのレイヤーを戻す際なのだろうが、PlayableDirectorの再生中は整数変数以外の変更はダメなようである
            int backupCutMask = m_3DCamera.cullingMask;
            // The culling mask is zeroed while units are moved and layers change. It is restored
            // only after one frame has passed.
            m_3DCamera.cullingMask = 0;

			foreach( AbstractUnit unit in m_BaseTargets )
			{
				if (unit != null)
				{
					if (unit is CAllyUnit) {
						// An ally goes back to the ally parent, at the map position for its
						// current front slot.
						unit.m_Spine.transform.SetParent(CUnitManager.m_Instance.m_AllySpinesParent);
						CAllyUnit ally_unit = unit as CAllyUnit;
						Vector3[] pos = CBattle.m_Instance.m_BtlMap.GetAllyPositions();
						int tmp_front_no = CUnitManager.m_Instance.GetTmpFrontNo(ally_unit);
						unit.m_Spine.transform.position = pos[tmp_front_no];
					}
					else if (unit is CEnemyUnit)
					{
						unit.m_Spine.transform.SetParent(CUnitManager.m_Instance.m_EnemySpinesParent);
						Vector3 pos = (unit as CEnemyUnit).GetDefaultPosition();
						unit.m_Spine.transform.position = pos;
						unit.m_Spine.transform.rotation = new Quaternion( 0, 0, 0, 0 );
					}
					if (m_SpecialSkillTimeline.MainEffectTimelineData.m_bFlip)
					{
						unit.m_SkeletonAnimation.skeleton.ScaleX *= -1;
					}
				}
			}
			// Waits one frame before the layers are reset.
			yield return null;

			int layer = LayerMask.NameToLayer( "BattleUnit" );
			foreach( AbstractUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit() )
			{
				if (unit == null) continue;
				if (m_ActUnit == unit) continue;
				if (unit.m_Param.IsDead()) continue;
				unit.m_Spine.SetLayer( layer, true );
				Transform sd_tf =m_ActUnit.m_Spine.transform.Find("shadow");
				if( sd_tf == null )
				{
					continue;
				}
				sd_tf.gameObject.SetLayer( layer, true );
			}
			foreach( AbstractUnit unit in CUnitManager.m_Instance.m_FrontEnemyUnits )
			{
				if( m_ActUnit == unit ) continue;
				if( unit.m_Param.IsDead() ) continue;
				unit.m_Spine.SetLayer( layer, true );
				Transform sd_tf =m_ActUnit.m_Spine.transform.Find("shadow");
				if( sd_tf == null )
				{
					continue;
				}
				sd_tf.gameObject.SetLayer( layer, true );
			}
			
			// The actor and its shadow return to BattleUnit last, then every unit is re-sorted and
			// the actor goes back to looping idle_a.
			m_ActUnit.m_Spine.SetLayer( layer, true );
			Transform shadow_tf = m_ActUnit.m_Spine.transform.Find("shadow");
			if( shadow_tf != null )
			{
				shadow_tf.gameObject.SetLayer( layer, true );
			}

			CUnitManager.m_Instance.Sorting();
			m_ActUnit.m_Spine.transform.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "idle_a", true);

            CBattle.m_Instance.GetCinemachineWrapper().RemoveCameraTargets();
            m_3DCamera.cullingMask = backupCutMask;
            AfterEffectPlayEvent();

			// ガッツ復活値
			bool b_add_status_effect = false;
			foreach( var targetSkillContext in m_TargetSkillContext )
			{
				// Targets with a positive guts value get a resist message, and the value is added
				// to their UI HP. The HP bar is then refreshed on the rotation panel for allies,
				// or on the enemy UI at the unit's front-enemy index.
				if( targetSkillContext.Value.m_GutsValue > 0 )
				{
					AbstractUnit unit = targetSkillContext.Key;
					CBattleUI.m_Instance.CreateAddStatusEffectUI( unit, DSystemMessage.GetMessage("M0008_11"), CBtlUiValue.FontType.Resist );
					unit.m_Param.m_HpUI += targetSkillContext.Value.m_GutsValue;
					if( unit is CAllyUnit ){
						(unit as CAllyUnit).m_RotationPanel.ApplyHpBar();
					}
					else if( unit is CEnemyUnit)
					{
						int enemy_no = CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf(unit as CEnemyUnit);
						CBtlUiSpine.m_Instance.GetEnemyUI( enemy_no ).SetEnemyHpBar( true );
					}
					b_add_status_effect = true;
				}
			}
			if( b_add_status_effect )
			{
				// Gives the guts messages 1 / m_BtlSpeed seconds of real time before deaths start.
				// At speed 2 that is half a second.
				float wait = 1.0f / CBattle.m_BtlSpeed;
				yield return new WaitForSecondsRealtime( wait );
			}

			// Deaths are queued only after guts recoveries, and ActDead skips units that used
			// guts.
			ActDead();

			// しゃぼんだま表示
			foreach( var pair in m_SphereObjs )
			{
				AbstractUnit key = pair.Key;
				List<GameObject> value = pair.Value;

				foreach( GameObject sphere in value )
				{
					// Each sphere draws one sorting step in front of its unit's mesh.
					SpriteRenderer sphere_renderer = sphere.transform.Find("root/sphere").GetComponent<SpriteRenderer>();
					sphere_renderer.sortingOrder = key.m_Spine.GetComponent<MeshRenderer>().sortingOrder+ 1;
					// One roll sets both offsets. For rand 2500, x moves by (0.25 - 0.5) * 5 =
					// -1.25 and z moves back by 0.05 + 0.25 * 2.5 = 0.675.
					uint rand = CGameManager.m_BtlRand.Rand(10000);
					float offset = (((int)rand / 10000.0f) - 0.5f) * 5.0f;
					Vector3 new_pos = key.m_Spine.transform.position;
					new_pos.x += offset;
					// Raises the sphere by half its scaled texture height divided by 100. For
					// height 200 at scale 1 that is 1.0.
					new_pos.y += ((sphere_renderer.sprite.textureRect.height * sphere_renderer.transform.localScale.y) / 2.0f) / 100.0f;
					offset = 0.05f + ((int)rand / 10000.0f) * 2.5f;
					new_pos.z -= offset;
					sphere.transform.position = new_pos;
				}
			}

		}

		// =====================================================================

		public override int GetHitNum()
		{
			return m_HitNum;
		}

		public override int GetHitMax()
		{
			return m_AllEffHitMax;
		}

		#region "Common"

		public override void ShowHpDamageUI( AbstractUnit i_Unit, long i_Value, bool i_bCritical, BattleDefine.AtkCategory i_AtkCat, BattleDefine.HitType i_HitType, bool i_Smash )
		{
			// The actor may be shown by a direction Spine inside the effect. It is matched by
			// SkeletonAnimation name and counts only when it is active and both its renderer and
			// animation are enabled.
			if( i_Unit == m_ActUnit )
			{
				IReadOnlyList<GameObject> spine_objs = m_SpecialSkillTimeline.MainEffectTimelineData.GetDirectionSpines();
				GameObject obj = null;
				foreach( GameObject spine_obj in spine_objs )
				{
					SkeletonAnimation sa = spine_obj.GetComponent<SkeletonAnimation>();
					if( m_ActUnit.m_SkeletonAnimation.name != sa.name ) continue;
					obj = spine_obj;
					break;
				}
				bool visible = false;
				if( obj != null )
				{
					visible = (obj.activeSelf && obj.activeInHierarchy &&
					obj.GetComponent<MeshRenderer>().enabled &&
					obj.GetComponent<SkeletonAnimation>().enabled);
				}
				if( visible )
				{
					SkeletonAnimation sa = obj.GetComponent<SkeletonAnimation>();

					CBattleUI.m_Instance.CreateDamageValueUI( sa, i_Value, i_bCritical, i_AtkCat, i_HitType, i_Smash);
					m_ActUnit.ShowHpDamageUI( i_Value, i_bCritical, i_AtkCat, i_HitType, i_Smash, true );
				}
				else
				{
					// When no visible direction Spine exists, the last flag depends on whether the
					// actor's own Spine is currently on the SpecialSkill layer.
					if( i_Unit.m_Spine.layer == LayerMask.NameToLayer("SpecialSkill"))
					{
						i_Unit.ShowHpDamageUI( i_Value, i_bCritical, i_AtkCat, i_HitType, i_Smash, true );
					}
					else
					{
						i_Unit.ShowHpDamageUI( i_Value, i_bCritical, i_AtkCat, i_HitType, i_Smash, false );
					}
				}
			}
			else
			{
				i_Unit.ShowHpDamageUI( i_Value, i_bCritical, i_AtkCat, i_HitType, i_Smash, true );
			}
		}

		public override void ShowHpHealUI( AbstractUnit i_Unit, long i_Value )
		{
			// Same lookup as ShowHpDamageUI. A visible direction Spine gets the heal number, and
			// otherwise the flag follows the actor's layer.
			if( i_Unit == m_ActUnit )
			{
				IReadOnlyList<GameObject> spine_objs = m_SpecialSkillTimeline.MainEffectTimelineData.GetDirectionSpines();
				GameObject obj = null;
				foreach( GameObject spine_obj in spine_objs )
				{
					SkeletonAnimation sa = spine_obj.GetComponent<SkeletonAnimation>();
					if( m_ActUnit.m_SkeletonAnimation.name != sa.name ) continue;
					obj = spine_obj;
					break;
				}
				bool visible = false;
				if( obj != null )
				{
					visible = (obj.activeSelf && obj.activeInHierarchy &&
					obj.GetComponent<MeshRenderer>().enabled &&
					obj.GetComponent<SkeletonAnimation>().enabled);
				}
				if( visible )
				{
					SkeletonAnimation sa = obj.GetComponent<SkeletonAnimation>();
						
					CBattleUI.m_Instance.CreateHealValueUI( sa, i_Value );
					m_ActUnit.ShowHpHealUI( i_Value, false,BattleDefine.HitType.Hit ,false);
				}
				else
				{
					if( i_Unit.m_Spine.layer == LayerMask.NameToLayer("SpecialSkill"))
					{
						i_Unit.ShowHpHealUI( i_Value, false,BattleDefine.HitType.Hit ,true);
					}
					else
					{
						m_ActUnit.ShowHpHealUI( i_Value, false,BattleDefine.HitType.Hit ,false);
					}
				}
			}
			else
			{
				i_Unit.ShowHpHealUI( i_Value, false,BattleDefine.HitType.Hit ,true);
			}
		}

		public bool IsMainEffectTimeline()
		{
			// True once the main effect's director has advanced past time zero. It is false while
			// there is no director.
			if( m_SpecialSkillTimeline.MainEffectTimelineData.m_PlayableDirector == null ) return false;
			return m_SpecialSkillTimeline.MainEffectTimelineData.m_PlayableDirector.time > 0;
		}

		protected void ActDead( AbstractUnit i_ActUnit = null )
		{
			if( m_ActResult == null ) return;

			// Walks every result of every skill effect. Units marked dead enter their death unless
			// guts kept them alive.
			foreach( var skill_effect_result in m_ActResult )
			{
				foreach( List<Dictionary<AbstractUnit,ActionResult> > results in skill_effect_result.m_Result )
				{
					foreach( Dictionary<AbstractUnit,ActionResult> result in results )
					{
						foreach( KeyValuePair<AbstractUnit,ActionResult> pair in result )
						{
							AbstractUnit tgt_unit = pair.Key;
							ActionResult act_result = pair.Value;
							if( act_result.m_bDead && !IsUsedGuts(pair.Key) )
							{
								tgt_unit.EntryActDead();
							}
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Starts the main effect load and the name cut-in loads. i_Name returns the prefab name
		/// Process uses to instantiate it. For a base B and a name N_spskl, the path is
		/// B/B_cmn/spskl/N/N_spskl.prefab.
		/// </summary>
		private void LoadAsyncAnimation(out string i_Name)
		{
			i_Name = "";
			string asset_name = "";
			if (m_ActUnit is CAllyUnit)
			{
				CAllyUnit unit = (m_ActUnit as CAllyUnit);

				i_Name = CGameWork.GetCharaSpecialSkillAnimeID( unit.m_Unit.m_Character );

				asset_name = m_ActUnit.m_AvatarBaseID+"/"+m_ActUnit.m_AvatarBaseID+"_cmn/spskl/"+i_Name.Replace("_spskl", "") + "/"+i_Name+".prefab";
				m_ResourceAsync[(int)Resource.Animation] = CResource.LoadAsync( asset_name, UtDefine.EAssetBundleType.Character );
			}
			else if( m_ActUnit is CEnemyUnit )
			{
				DQuestBattleEnemyParamData master_data = DQuestBattleEnemyParam.GetData( (m_ActUnit.m_Param as CEnemyParam).m_ParamID );
				i_Name = master_data.m_sSpecialSkillAnimeName;

				asset_name = m_ActUnit.m_AvatarBaseID+"/"+m_ActUnit.m_AvatarBaseID+"_cmn/spskl/" + master_data.m_sSpecialSkillAnimeName.Replace("_spskl", "") + "/"+master_data.m_sSpecialSkillAnimeName+".prefab";
				m_ResourceAsync[(int)Resource.Animation] = CResource.LoadAsync( asset_name, UtDefine.EAssetBundleType.Character );
			}

			// 名称表示エフェクトにセットする名称画像を AB から見て変更する
			CAssetBundle ab = m_ActUnit.m_AssetBundleHandleCommon == -1 ?
				null : CAssetBundleMgr.GetAssetBundle( m_ActUnit.m_AssetBundleHandleCommon );

			asset_name = "spskl_name/spskl_name.prefab";
			m_ResourceAsync[(int)Resource.NamedCutinObj] = CResource.LoadAsync( asset_name, UtDefine.EAssetBundleType.Skill );
			asset_name = m_ActUnit.m_AvatarBaseID + "/" + m_ActUnit.m_AvatarBaseID + "_cmn/skill_text01_s.png";
			// A name image is loaded only if the common bundle contains it. Otherwise its slot
			// stays null, and Process hides that image.
			if( ab != null && ab.Contains( asset_name, UtDefine.EAssetBundleType.Character ) )
			{
				m_ResourceAsync[(int)Resource.NamedCutinTexS] = CResource.LoadAsync( asset_name, UtDefine.EAssetBundleType.Character );
			}
			asset_name = m_ActUnit.m_AvatarBaseID + "/" + m_ActUnit.m_AvatarBaseID + "_cmn/skill_text01_l.png";
			if( ab != null && ab.Contains( asset_name, UtDefine.EAssetBundleType.Character ) )
			{
				m_ResourceAsync[(int)Resource.NamedCutinTexL] = CResource.LoadAsync( asset_name, UtDefine.EAssetBundleType.Character );
			}
		}
		#region "Utility Functions"

		/// <summary>
		/// Handles one to four points through the CUnitManager helpers. Zero points, or more than
		/// four, return (0, 0).
		/// </summary>
		private Vector2 GetCenterPoint( Vector2[] i_Point )
		{
			if( i_Point.Length == 1 )
			{
				return i_Point[0];
			}
			else if( i_Point.Length == 2 )
			{
				return CUnitManager.GetCenter2Points( i_Point[0], i_Point[1] );
			}
			else if( i_Point.Length == 3 )
			{
				return CUnitManager.GetCenter3Points( i_Point[0], i_Point[1], i_Point[2] );
			}
			else if( i_Point.Length == 4 )
			{
				return CUnitManager.GetCenter4Points( i_Point[0], i_Point[1], i_Point[2], i_Point[3] );
			}
			return new Vector2();
		}

		protected void SortOrderInLayer()
		{
			List<GameObject> objs = new List<GameObject>();
			IReadOnlyList<GameObject> enemy_units = m_SpecialSkillTimeline.MainEffectTimelineData.GetDirectionSpines();
			objs.AddRange(m_SpecialSkillTimeline.MainEffectTimelineData.GetDirectionSpines());
			foreach (AbstractUnit unit in m_BaseTargets)
			{
				if (unit == null) continue;
				objs.Add(unit.m_Spine);
			}
			// Sorts by z, largest first, so farther objects come earlier and get lower orders.
			objs.Sort((a, b) =>
			{
				if (a.transform.position.z - b.transform.position.z > 0)
				{
					return -1;
				}
				else if (a.transform.position.z - b.transform.position.z < 0)
				{
					return 1;
				}
				return 0;
			});

			int enemy_unit_count = 0;
			for (int i = 0; i < objs.Count; i++)
			{
				// Finds where the first direction Spine landed after sorting, so that it gets
				// order 0.
				if (enemy_units[0] == objs[i])
				{
					enemy_unit_count = i;
					break;
				}
			}

			for (int i = 0; i < objs.Count; i++)
			{
				// Orders are relative to that index. With three objects and the first direction
				// Spine at index 1, the orders are -offset, 0 and +offset.
				AbstractUnit.SetSortingOrder(objs[i], (i - enemy_unit_count) * CUnitManager.UnitOrderInLayerOffset);
			}
		}

		public UnityEngine.Camera GetCamera(){

			// Returns the main effect's camera, or null before Process has found the timeline or
			// when no camera is set.
			if(m_SpecialSkillTimeline == null || (m_SpecialSkillTimeline != null && m_SpecialSkillTimeline.MainEffectTimelineData.m_Camera == null))return null;
			return m_SpecialSkillTimeline.MainEffectTimelineData.m_Camera;
		}
		#endregion
	}
}
