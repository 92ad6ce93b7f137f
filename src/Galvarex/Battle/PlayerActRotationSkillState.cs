/*
 * Handles individually targeted rotation skills between other battle steps. The constructor stores
 * the previous state's type name and maps it to a timing string from
 * CRotationSkillParam.ACT_TIMING. NextState uses the same name to choose the state that follows,
 * so the two mappings must stay in step. StartNamedCutIn is a coroutine that spawns one info
 * prefab for each command that has an action result and stacks the prefabs vertically. It then
 * waits until every animation has finished and any tutorial hold is released, and finally destroys
 * the prefabs.
 */
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using Galvarex.Unit;
using SelbeDex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Obdanor.Feature;

namespace Galvarex.Battle
{
	/// <summary>
	/// 個別指定ローテスキルの状態
	/// </summary>
	public class PlayerActRotationSkillState : AbstractBattleState
	{
		// 前の状態名
		private string m_PreStateName;

		public string m_Timing
		{
			get; set;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public PlayerActRotationSkillState(string i_PreStateName)
		{
			m_PreStateName = i_PreStateName;

            // Names are compared through Type.ToString(), which yields the namespace-qualified
            // name, so callers must pass GetType().ToString() of the real state. If the name is
            // not recognized, m_Timing is left null.
            if(IsNextPlayerActionState())
            {
                m_Timing = CRotationSkillParam.ACT_TIMING[0];
            }
            else if (m_PreStateName == typeof(PlayerActionState).ToString())
            {
            	m_Timing = CRotationSkillParam.ACT_TIMING[1];
            }
            else if (m_PreStateName == typeof(EnemySupportState).ToString())
            {
            	m_Timing = CRotationSkillParam.ACT_TIMING[2];
            }
            else if (m_PreStateName == typeof(EnemyActionState).ToString())
            {
            	m_Timing = CRotationSkillParam.ACT_TIMING[3];
            }
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize()
		{
		}
		
		/// <summary>
		/// 更新
		/// </summary>
		public override void Update()
		{
		}
		
		/// <summary>
		/// 次の状態がプレイヤーの行動の状態か
		/// </summary>
		public bool IsNextPlayerActionState()
		{
			// Despite its name, this tests the previous state: coming from command selection means
			// the player action step comes next.
			return (m_PreStateName == typeof(PlayerCommandState).ToString());
		}
		
		/// <summary>
		/// 次の状態
		/// </summary>
		public void NextState()
		{
            // 次の状態がプレイヤーの行動の状態
            if (IsNextPlayerActionState())
            {
                CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerActionState());
            }
			// 前の状態がプレイヤーの行動の場合は、次の状態はプレイヤーフェーズの終了
			else if (m_PreStateName == typeof(PlayerActionState).ToString())
			{
				CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerPhaseEndState());
			}
			// 前の状態がサポートアクションの場合は、次の状態は敵の行動の状態
			else if (m_PreStateName == typeof(EnemySupportState).ToString())
			{
				EnemyActionState.StartState(false);
			}
			// 前の状態が敵の行動の場合は、次の状態は敵フェーズの終了
			else if (m_PreStateName == typeof(EnemyActionState).ToString())
			{
				EnemyPhaseEndState.StartState(false);
			}
		}
		
		/// <summary>
		/// 個別選択ローテスキルのCutInを開始
		/// </summary>
		public IEnumerator StartNamedCutIn(IReadOnlyList<AbstractCommand> i_List)
		{
			var cutin_animes = new List<SelbeDex.CAnimation>();
			int count = 0;
			// Each element is cast to CRotationSkill, so the list must hold only that type or
			// nulls; nulls are skipped just below.
			foreach(CRotationSkill cmd in i_List)
			{
				// データが無い場合は、次のデータへ
				if (cmd == null || !cmd.IsExistActResult())
				{
					continue;
				}
				
				var unit = cmd.m_SkillParam.m_Unit as CAllyUnit;
				
				// リソースのロードと初期化
				var resource_name = "RotationSkillInfo:" + unit.m_ID + ":" + cmd.m_SkillParam.m_Candidate[0].m_ID;
				var prefab_game_object = CResource.LoadPrefab("information/RotationSkillInfo.prefab", resource_name, CBattleUI.m_CanvasRectTransform.Find("SafeArea"), UtDefine.EAssetBundleType.UI_Battle);
				var position = prefab_game_object.transform.localPosition;
				// count grows only for cut-ins actually shown, so skipped commands leave no gap;
				// the first three sit at y = 256, 100 and -56.
				position.y = 256 - 156 * count;
				prefab_game_object.transform.localPosition = position;
				
				// キャラクター画像
				var sprite = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Details, unit.m_Unit.m_Character, 0);
				prefab_game_object.transform.Find("Img_Chara").GetComponent<UICommonImage>().sprite = CResource.LoadSpriteCreate(sprite, UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1);
				
				// スキル情報
				var textmesh = prefab_game_object.transform.Find("Txt_Rot_SkillName_sub").GetComponent<CTextMeshProExtension>();
				// Unity's bool conversion on the component skips a missing or destroyed text
				// object.
				if(textmesh)
				{
					// When a ruby reading exists, the name is wrapped in a ruby tag so the reading
					// shows above it.
					if (string.IsNullOrEmpty(cmd.m_SkillParam.m_NameRuby))
						textmesh.SetText(cmd.m_SkillParam.m_Name);
					else
						textmesh.SetText("<ruby=" + cmd.m_SkillParam.m_NameRuby + ">" + cmd.m_SkillParam.m_Name + "</ruby>");
				}
				
				textmesh = prefab_game_object.transform.Find("Txt_Rot_SkillName_main").GetComponent<CTextMeshProExtension>();
				if(textmesh)
				{
					if (string.IsNullOrEmpty(cmd.m_SkillParam.m_NameRuby))
						textmesh.SetText(cmd.m_SkillParam.m_Name);
					else
						textmesh.SetText("<ruby=" + cmd.m_SkillParam.m_NameRuby + ">" + cmd.m_SkillParam.m_Name + "</ruby>");
				}
				
				// アニメーション再生
				var animation = new SelbeDex.CAnimation(prefab_game_object.GetComponent<Animator>());
				cutin_animes.Add(animation);
				animation.Play("btl_rotation_skill_info_cutin");
				
				// Starts are staggered by 0.1 seconds of real time, so the stagger is unaffected
				// by Time.timeScale.
				yield return new WaitForSecondsRealtime(0.1f);
				
				++count;
			}
			
			// The wait holds while any cut-in is still playing, or while the tutorial stops
			// rotation cut-ins outside free selection.
			yield return new WaitWhile(() => {
				foreach(var anim in cutin_animes)
				{
					if (anim.IsPlaying())
					{
						return true;
					}
				}
				if (!CBattleTutorial.m_Instance.m_bFreeSelect && CBattleTutorial.m_Instance.m_bStopRotationCutin)
				{
					return true;
				}
				return false;
			});
			
			// The prefabs are destroyed only after the wait, so every cut-in stays on screen until
			// the slowest one finishes.
			foreach(var anim in cutin_animes)
			{
				UnityEngine.Object.Destroy(anim.m_Animator.gameObject);
			}
		}
	}
}
