/*
 * Fills the enemy-type icons of a battle info panel and returns each shown icon's transform with
 * its type data, marks type matchups with buff and debuff arrows, and keeps one enemy-type button
 * switched on. The methods are static and share no state; each works only on the transforms or
 * list it receives.
 */
namespace Galvarex.Home
{
	public class CCommonUI
	{
		// 出現する敵のタイプ共通化用構造体
		public class CEnemyType
		{
			/// <summary>
			/// UpdateTypeButtonSwitch reads only m_Button; m_TypeData is carried alongside it.
			/// </summary>
			public Galvarex.MD.DCharacterTypeData		m_TypeData;
			public Obdanor.Feature.CButton			m_Button;
		}

		/// <summary>
		/// Returns at most i_Max entries; when the battle data's enemy-type display field equals
		/// "display", every icon stays hidden and the list comes back empty.
		/// </summary>
		public static System.Collections.Generic.List<(Galvarex.MD.DCharacterTypeData, UnityEngine.Transform)> SetBattleInfo(
			UnityEngine.Transform							i_Root,
			Galvarex.MD.DQuestBattleData						i_BattleData,
			int												i_Max
		)
		{
			UnityEngine.Transform								l_Icon = i_Root.Find("Info_Enemy/Icon_CorrelationDiagram/Content");
			System.Collections.Generic.List<(Galvarex.MD.DCharacterTypeData, UnityEngine.Transform)>	l_IconTransList = new System.Collections.Generic.List<(Galvarex.MD.DCharacterTypeData, UnityEngine.Transform)>();

			// 一旦共通のタイプアイコンを全て非表示
			for(int i=0; i<(int)i_Max+1; ++i) {
				// Indices 0 through i_Max are hidden, so Content needs at least i_Max+1 children
				// or GetChild throws.
				UnityEngine.GameObject						l_GameObj = l_Icon.GetChild(i).gameObject;

				if(l_GameObj.activeSelf == true) {
					l_GameObj.SetActive(false);
				}
			}

			// アイコン情報作る前に演出用敵タイプが有効かどうかを確認
			if(i_BattleData.m_sArrEnemyTypeDisp != "display") {
				var l_IconInfoList = Galvarex.Game.CIconUtility.GetTypeIconEnemyNoRarityid(i_BattleData, i_Max);
				int l_IconNo = 0;

				foreach(var l_Info in l_IconInfoList) {
					UnityEngine.Transform				l_Child = l_Icon.GetChild(l_IconNo);

					// タイプアイコンを有効
					l_Child.gameObject.SetActive(true);

					// Child i_Max is switched on but gets no sprite and no list entry. With i_Max
					// 3 and five entries, children 0-2 get sprites and entries, child 3 is shown,
					// and the loop stops; with three entries child 3 stays hidden.
					if(l_IconNo == i_Max) {
						break;
					}

					// アイコンのSprite作成
					l_Child.Find("Icon_Class").GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate("Class/"+l_Info.m_FileName+".png" ,SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f);

					// タイプアイコンとトランスフォームをリストで登録
					l_IconTransList.Add((Galvarex.MD.DCharacterType.GetData(l_Info.m_TypeID), l_Child));

					// 次のアイコンへ
					++l_IconNo;
				}
			}
			return l_IconTransList;
		}

		/// <summary>
		/// Converts the filter type to its type ID string and defers to the string overload.
		/// </summary>
		public static void UpdateTypeCompatibility(CFriendFilter.FilterType i_PlayerCharaType, UnityEngine.Transform i_Transform, string i_EnemyTypeID)
		{
			UpdateTypeCompatibility(CFriendFilter.ToString(i_PlayerCharaType), i_Transform, i_EnemyTypeID);
		}

		// タイプ相性表示の更新
		public static void UpdateTypeCompatibility(string i_PlayerCharaTypeID, UnityEngine.Transform i_Transform, string i_EnemyTypeID)
		{
			// Buff_2 and Debuff_2 sit under Buff and Debuff, so hiding a parent below hides its
			// second arrow too; the second arrow is set explicitly whenever its parent is shown
			// again.
			UnityEngine.GameObject						l_Buff      = i_Transform.Find("Buff"     ).gameObject;
			UnityEngine.GameObject						l_Buff2     = i_Transform.Find("Buff/Buff_2"   ).gameObject;
			UnityEngine.GameObject						l_Debuff    = i_Transform.Find("Debuff"   ).gameObject;
			UnityEngine.GameObject						l_Debuff2   = i_Transform.Find("Debuff/Debuff_2" ).gameObject;

			// バフ、デバフ矢印の有効を全て消す
			if(l_Buff.activeSelf == true) {
				l_Buff.SetActive(false);
			}
			if(l_Debuff.activeSelf == true) {
				l_Debuff.SetActive(false);
			}

			// 未選択状態の時は下のタイプマルチ情報を取得できないので何もしない
			if(i_PlayerCharaTypeID == "") {
				// Both arrows are already hidden here, so an unselected player type shows no
				// matchup.
				return;
			}

			// 味方キャラには敵キャラのタイプDataにデバフ補正倍率が、敵キャラには味方キャラのタイプDataにバフ補正倍率が入っているからそれぞれAdd倍率だけ抽出
			float						l_Buff_Add   = Galvarex.MD.DCharacterType.GetData(i_PlayerCharaTypeID).m_MagData[i_EnemyTypeID]; 
			float						l_Debuff_Add = Galvarex.MD.DCharacterType.GetData(i_EnemyTypeID      ).m_MagData[i_PlayerCharaTypeID];

			// バフ矢印用
			if(l_Buff_Add == 1.5f) {
				if(l_Buff.activeSelf == false) {
					l_Buff.SetActive(true);
				}
				if(l_Buff2.activeSelf == true) {
					l_Buff2.SetActive(false);
				}
			}
			else if(l_Buff_Add == 2.0f) {
				if(l_Buff.activeSelf == false) {
					l_Buff.SetActive(true);
				}
				if(l_Buff2.activeSelf == false) {
					l_Buff2.SetActive(true);
				}
			}

			// デバフ矢印用
			if(l_Debuff_Add == 1.5f) {
				if(l_Debuff.activeSelf == false) {
					l_Debuff.SetActive(true);
				}
				if(l_Debuff2.activeSelf == true) {
					l_Debuff2.SetActive(false);
				}
			}
			else if(l_Debuff_Add == 2.0f) {
				if(l_Debuff.activeSelf == false) {
					l_Debuff.SetActive(true);
				}
				if(l_Debuff2.activeSelf == false) {
					l_Debuff2.SetActive(true);
				}
			}
		}

		public static void UpdateTypeButtonSwitch(
			System.Collections.Generic.List<CEnemyType>		i_EnemyType,
			int												i_OnIndex
		)
		{
			// 与えられたインデックスのボタン以外をoffにする
			for(int i=0; i<i_EnemyType.Count; ++i) {
				// An i_OnIndex outside 0..Count-1 switches every button off.
				i_EnemyType[i].m_Button.SetSwitch(i == i_OnIndex);
			}
		}
	}
}
