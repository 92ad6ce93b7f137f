/*
 * Shows tutorial guidance on screen and sets up scripted tutorial battles. A single scene instance
 * registers itself in m_Instance; each public static UI method forwards to its private counterpart
 * only while that instance exists, so calls made without one do nothing. The UI side keeps up to
 * five cursor boxes by index and toggles a canvas that blocks touches. The battle side copies IDs
 * from the tutorial battle table into the shared battle data and asks the server to summon the
 * fixed party's characters. It then lays out a seven-slot fixed formation, fades to black and
 * waits for the fade to end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Galvarex.MD;
using Obdanor.Feature;

namespace Galvarex.Game
{
	public class CTutorial : MonoBehaviour
	{
		/// <summary> カーソル </summary>
		CTutorialCursor[] m_Cursor = new CTutorialCursor[5];

		/// <summary> インスタンス </summary>
		public static CTutorial m_Instance;

		/// <summary>
		/// Canvas shown by SetTapNg(true) to swallow touches; Start gives it its own sort priority.
		/// </summary>
		[SerializeField]
		private Canvas m_TapNgCanvas;

		private void Awake()
		{
			// A second instance removes only this component, not its GameObject, and the first
			// instance stays registered.
			if (m_Instance != null)
			{
				Destroy(this);
				return;
			}

			m_Instance = this;
		}
		private void OnDestroy()
		{
			// Clears the static only for the registered instance, so destroying a rejected
			// duplicate does not unregister the live one.
			if (m_Instance == this)
			{
				m_Instance = null;
			}
		}

		private void Start()
		{
            // CanVasの優先度の変更 ホーム編成系 < チュートリアル
            CCanvasOrder.SetPriority( this.gameObject, CCanvasOrder.EPriority.Home_Party_Setting_Act_Front );

			// CanvasTapNgの優先度を設定
			CCanvasOrder.SetPriority(m_TapNgCanvas, CCanvasOrder.EPriority.Tutorial_TapNg);
		}

		/// <summary>
		/// ボタン設定とサイズ調整
		/// </summary>
		/// <param name="i_Index">インデックス</param>
		/// <param name="i_Btn">手ボタンの名前</param>
		/// <param name="i_BoxSize">ボックスサイズ</param>
		/// <param name="i_ArrowOffset">手の位置</param>
		/// <param name="i_Pos">表示する方向</param>
		public static void SetCursorBox(int i_Index, CButton i_Btn ,UnityEngine.Vector2 i_ArrowOffset, UnityEngine.Vector2 i_BoxSize, UnityEngine.Vector2 i_BoxOffset = default(Vector2), CTutorialCursor.Position i_Pos = CTutorialCursor.Position.Top)
		{
			if (m_Instance != null)
            {
				m_Instance._SetCursorBox(i_Index, i_Btn,i_ArrowOffset, i_BoxSize, i_BoxOffset, i_Pos);
            }
		}

		/// <summary>
		/// ボタン設定とサイズ調整
		/// </summary>
		/// <param name="i_Index">インデックス</param>
		/// <param name="i_Btn">手ボタンの名前</param>
		/// <param name="i_BoxSize">ボックスサイズ</param>
		/// <param name="i_ArrowOffset">手の位置</param>
		/// <param name="i_Pos">表示する方向</param>
		private void _SetCursorBox(int i_Index, CButton i_Btn ,UnityEngine.Vector2 i_ArrowOffset, UnityEngine.Vector2 i_BoxSize, UnityEngine.Vector2 i_BoxOffset, CTutorialCursor.Position i_Pos)
		{
            // Uses the button's GameObject, so a CButton and a raw GameObject go through the same
            // cursor setup.
            _SetCursorBox(i_Index, i_Btn.m_GameObj,i_ArrowOffset, i_BoxSize, i_BoxOffset, i_Pos);
		}

		/// <summary>
		/// ボタン設定とサイズ調整
		/// </summary>
		/// <param name="i_Index">インデックス</param>
		/// <param name="i_Obj">対象のオブジェクト</param>
		/// <param name="i_BoxSize">ボックスサイズ</param>
		/// <param name="i_ArrowOffset">手の位置</param>
		/// <param name="i_Pos">表示する方向</param>
		public static void SetCursorBox(int i_Index, GameObject i_Obj ,UnityEngine.Vector2 i_ArrowOffset, UnityEngine.Vector2 i_BoxSize, UnityEngine.Vector2 i_BoxOffset = default(Vector2), CTutorialCursor.Position i_Pos = CTutorialCursor.Position.Top)
		{
			if (m_Instance != null)
            {
				m_Instance._SetCursorBox(i_Index, i_Obj,i_ArrowOffset, i_BoxSize, i_BoxOffset, i_Pos);			}
		}

		/// <summary>
		/// ボタン設定とサイズ調整
		/// </summary>
		/// <param name="i_Index">インデックス</param>
		/// <param name="i_Obj">対象のオブジェクト</param>
		/// <param name="i_BoxSize">ボックスサイズ</param>
		/// <param name="i_ArrowOffset">手の位置</param>
		/// <param name="i_Pos">表示する方向</param>
		private void _SetCursorBox(int i_Index, GameObject i_Obj ,UnityEngine.Vector2 i_ArrowOffset, UnityEngine.Vector2 i_BoxSize, UnityEngine.Vector2 i_BoxOffset, CTutorialCursor.Position i_Pos)
		{
			// Builds a box frame of the given size and offset around the target.
			CTutorialCursor.FrameDescription frame_description = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, i_BoxSize, i_BoxOffset);

            // The index must be 0 to 4, the size of m_Cursor; the new cursor replaces whatever
            // reference the slot held.
            m_Cursor[i_Index] = CTutorialCursor.Activate(i_Obj, i_Pos, i_ArrowOffset, 0.0f, frame_description );
		}

		/// <summary>
		/// 矢印の切り替え
		/// </summary>
		/// <param name="i_Index">対象のボックス</param>
		/// <param name="i_Sw">オン->true オフ->false</param>
		public static void SetArrow(int i_Index, bool i_Sw)
		{
			if (m_Instance != null)
            {
				m_Instance._SetArrow(i_Index, i_Sw);
            }
		}

		/// <summary>
		/// 矢印の切り替え
		/// </summary>
		/// <param name="i_Index">対象のボックス</param>
		/// <param name="i_Sw">オン->true オフ->false</param>
		private void _SetArrow(int i_Index, bool i_Sw)
		{
			// The null-conditional call skips slots that were never set, but an index outside 0 to
			// 4 still throws.
			m_Cursor[i_Index]?.SetArrow(i_Sw);
		}

		/// <summary>
		/// ボックスの切り替え
		/// </summary>
		/// <param name="i_Index">対象のボックス</param>
		/// <param name="i_Sw">オン->true オフ->false</param>
		public static void SetBox(int i_Index, bool i_Sw)
		{
			if (m_Instance != null)
			{
				m_Instance._SetBox(i_Index, i_Sw);
			}
		}

		/// <summary>
		/// ボックスの切り替え
		/// </summary>
		/// <param name="i_Index">対象のボックス</param>
		/// <param name="i_Sw">オン->true オフ->false</param>
		private void _SetBox(int i_Index, bool i_Sw)
		{
			m_Cursor[i_Index]?.SetFrame(i_Sw);
		}

		/// <summary>
		/// ボックスの非表示
		/// </summary>
		/// <param name="i_Index">対象のボックス</param>
		public static void CursorBoxDeactivate(int i_Index)
        {
			if (m_Instance != null)
            {
				m_Instance._CursorBoxDeactivate(i_Index);
            }
        }

		/// <summary>
		/// ボックスの非表示
		/// </summary>
		/// <param name="i_Index">対象のボックス</param>
		private void _CursorBoxDeactivate(int i_Index)
        {
            m_Cursor[i_Index]?.Deactivate();
        }

		/// <summary>
		/// カーソルタグの反映
		/// </summary>
		/// <param name="i_Index">インデックス</param>
		/// <param name="i_Offset">位置調整</param>
		public static void SetCursorPosition(int i_Index, UnityEngine.Vector2 i_Offset)
        {
			if (m_Instance != null)
            {
				m_Instance._SetCursorPosition(i_Index, i_Offset);
            }
        }

		/// <summary>
		/// カーソルタグの反映
		/// </summary>
		/// <param name="i_Index">インデックス</param>
		/// <param name="i_Offset">位置調整</param>
		private void _SetCursorPosition(int i_Index, UnityEngine.Vector2 i_Offset)
		{
            m_Cursor[i_Index]?.SetCursorAnchoredPosition(i_Offset);
		}

		/// <summary>
		/// 操作時に全てのタッチを遮断する。
		/// </summary>
		public static void SetTapNg(bool i_Sw)
		{
			if (m_Instance != null)
            {
				m_Instance._SetTapNg(i_Sw);
			}
		}

		/// <summary>
		/// 操作時に全てのタッチを遮断する。
		/// </summary>
		private void _SetTapNg(bool i_Sw)
		{
			if (i_Sw)
			{
				m_TapNgCanvas.gameObject.SetActive(true);
			}
			else
			{
				m_TapNgCanvas.gameObject.SetActive(false);
			}
		}

        /// <summary>
        /// フィックスパーティとバトルIDとワールドステージクエストIDセット
        /// </summary>
        /// <param name="i_TutorialID"></param>
        public static void SetFixedBattleQuestID(string i_TutorialID)
        {
			// チュートリアルバトルデータ取得
			DTutorialBattleData tutorial_battle_data = DTutorialBattle.GetData(i_TutorialID);

			// バトルデータにセット
			CBattleData battle_data = CGameWork.m_BattleData;
			// Copies five IDs from the tutorial row into the shared battle data; FixedBattleStart
			// reads m_BtlID right after this call, so this has to run first.
			battle_data.m_QuestGroupID = tutorial_battle_data.m_sGroupID;
			battle_data.m_WorldID = tutorial_battle_data.m_sWorldID;
			battle_data.m_StageID = tutorial_battle_data.m_sStageID;
			battle_data.m_QuestID = tutorial_battle_data.m_sQuestID;
			battle_data.m_BtlID = tutorial_battle_data.m_sBattleID;
		}

		/// <summary>
		/// 固定メンバーでバトル開始
		/// </summary>
		/// <param name="i_TutorialID"></param>
		/// <returns></returns>
		public static IEnumerator FixedBattleStart(string i_TutorialID)
        {
			// チュートリアルバトルデータ取得
			DTutorialBattleData tutorial_battle_data = DTutorialBattle.GetData(i_TutorialID);

			// バトルデータにセット
			CBattleData battle_data = CGameWork.m_BattleData;

			// フィックスパーティとバトルIDとワールドステージクエストIDセット
			SetFixedBattleQuestID(i_TutorialID);

			// 設定情報取得
			DQuestBattleData player_fix_battle_data = DQuestBattle.GetData(battle_data.m_BtlID);

			// フィックスパーティIDを取得
			DQuestFixedPartyData quest_fix_party = DQuestFixedParty.GetData(player_fix_battle_data.m_sAdmCrePartyID);


			// 固定キャラリスト
			List<string> fixed_chr_list = new List<string>();
			// 固定キャラリストインデックス
			List<int> fixed_index_list = new List<int>();

			// リストに登録していく
			for (int i = 0; i < quest_fix_party.m_Party.Length; i++)
			{
				// Keeps only slots that have a character ID, and records each slot's position
				// alongside so the summon results can be placed back. For example, filled slots 0,
				// 2 and 5 give the index list [0, 2, 5].
				string chr_id = quest_fix_party.m_Party[i].m_sCharacter;

				if (string.IsNullOrEmpty(chr_id))
				{
					continue;
				}

				fixed_chr_list.Add(chr_id);
				fixed_index_list.Add(i);
			}

			// 固定パーティリセット
			CFixedParty.Reset();

			// リストがある場合のみ
			if (fixed_chr_list.Count > 0)
			{
				// 待たせて通信する制限が掛かっていると通信できないので待たせる
				yield return new WaitWhile(() =>
				{
					// Only reached when some slot has a character; otherwise no request is sent,
					// and the formation is still built with empty parameters.
					return Galvarex.Network.CNetworkRequest.isStatusConnecting;
				});

				// 固定パーティ召喚
				Galvarex.Network.CNetworkRequest.ReqApiQuestFixed(fixed_chr_list.ToArray());

				// 通信が終わるのを待つ
				yield return new WaitWhile(() =>
				{
					// Waits for the summon request to finish before the party data is built from
					// CFixedParty.m_ListParam.
					return Galvarex.Network.CNetworkRequest.isStatusConnecting;
				});
			}

			// 固定パーティデータのセット
			SetFixedPartyData(fixed_index_list);

			// バトルを開始
			CFade.FadeOut(new Color(0, 0, 0, 1), 0.5f);

			// Keeps the coroutine running until CFade reports that the half-second fade to opaque
			// black has ended.
			yield return new WaitWhile(() =>
			{
				return !CFade.IsEnd();
			});
		}

		/// <summary>
		/// 固定パーティデータのセット
		/// </summary>
		/// <param name="i_IndexList">配置位置</param>
		private static void SetFixedPartyData(List<int> i_IndexList)
        {
			// 設定情報取得
			DQuestBattleData player_fix_battle_data = DQuestBattle.GetData(CGameWork.m_BattleData.m_BtlID);
			// フィックスパーティIDを取得
			DQuestFixedPartyData quest_fix_party = DQuestFixedParty.GetData(player_fix_battle_data.m_sAdmCrePartyID);

			// 固定パーティ
			CFixedParty.m_Info = new CFixedParty.CInformation();
			// There are always seven formation slots, so the fixed party data must have at least
			// seven entries in m_Party.
			CFixedParty.m_Info.m_Formation = new CFixedParty.CFormation[7];

			// フレームの設定(空の箱を作る)
			for (int i = 0; i < 7; i++)
			{
				// フォーメーション
				CFixedParty.CFormation work_formation = new CFixedParty.CFormation();

				// パラメータ
				work_formation.m_Parameter = new CFixedParty.CParameter();

				// 枠の設定
				work_formation.m_FrameType = quest_fix_party.m_Party[i].m_sFrameSelect;

				CFixedParty.m_Info.m_Formation[i] = work_formation;
			}

			// 召喚した固定の配置
			for (int i = 0; i < i_IndexList.Count; i++)
			{
				// The i-th filled slot gets the i-th entry of m_ListParam: with the index list [0,
				// 2, 5], slot 2 receives m_ListParam[1]. This needs m_ListParam to hold at least
				// as many entries as there are filled slots, in the same order.
				CFixedParty.m_Info.m_Formation[i_IndexList[i]].m_Parameter = CFixedParty.m_ListParam[i];
			}

			// エンディの処理
			for (int i = 0; i < 7; i++)
			{
				CFixedParty.CFormation formation = CFixedParty.m_Info.m_Formation[i];
				// Slots with the user frame type get the heroine's character ID, written into
				// whatever parameter the slot holds, whether summoned or the empty default.
				if (formation.m_FrameType != DQuestDefine.FIX_FRAME_USER_ENDE)
				{
					continue;
				}

				// 開始キャラクターのIDを入れる
				formation.m_Parameter.m_Character = CCharacters.GetHeroine();				
			}

			// 英雄断片設定
			CFixedParty.m_Info.m_bHeroFragmentEquip = (player_fix_battle_data.m_sHeroSkillOff == "OFF");
			
			// Equipping starts enabled only when the battle's hero-skill field reads exactly
			// "OFF". It then stays on only if the player owns the fragment with the fixed ID, and
			// that fragment's possession ID is stored.
			if (CFixedParty.m_Info.m_bHeroFragmentEquip)
            {
				// 英雄断片を探す
				CHeroFragment data = CGameWork.m_HeroFragments.Find(fragment => fragment.m_Data.m_sID == "gfr_001");

				// ONの場合
				if (data != null)
				{
					CFixedParty.m_Info.m_HeroFragmentID = data.m_PossessionID;
				}
				else
				{
					// Without that fragment, equipping is turned off and the ID is cleared to an
					// empty string.
					CFixedParty.m_Info.m_bHeroFragmentEquip = false;
					CFixedParty.m_Info.m_HeroFragmentID = "";
				}
			}
		}

		/// <summary>
		/// Sets the tutorial battle IDs into the shared battle data, then fades to black and waits
		/// for the fade, like FixedBattleStart but without the party setup.
		/// </summary>
		public static IEnumerator BattleAfterAdvStart(string i_TutorialID)
        {
			DTutorialBattleData tutorial_battle_data = DTutorialBattle.GetData(i_TutorialID);

			// 戦闘情報取得
			CBattleData battle_data = CGameWork.m_BattleData;

			// チュートリアル用の戦闘ID、ステージIDをセット
			// フィックスパーティとバトルIDとワールドステージクエストIDセット
			SetFixedBattleQuestID(i_TutorialID);

			// バトルを開始
			CFade.FadeOut(new Color(0, 0, 0, 1), 0.5f);

			yield return new WaitWhile(() =>
			{
				return !CFade.IsEnd();
			});
		}
	}
}
