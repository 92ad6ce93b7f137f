/*
 * Builds and runs a home-screen quest picker with three tabs: main chapters, sub-quest groups and
 * event groups. Each tab has its own scroll view and a list of sheets created from prefabs. The
 * constructor finds the window transforms and gets or adds the detail component. It then builds
 * the tab lists in the order main, sub, event, registers the back button, creates the in/out
 * animators and shows the main tab. Every button calls _PushButton, which dispatches on the key
 * string. Tab keys switch the visible scroll view. Main and event list keys write the chosen group
 * into CGameWork and switch scene, while sub list keys open a second level of quest sheets.
 * Sub-tab selection state is kept on m_QuestTypeData[1], so returning to that tab restores the
 * last chosen quest.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Galvarex.Game;
using Galvarex.MD;
using Obdanor.Feature;
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace Galvarex.Home
{
	/// <summary>
	/// クエスト選択画面のホーム管理
	/// </summary>
	public class CHomeQuestSelect
	{
		/// <summary>
		/// ボタン種別
		/// </summary>
		public enum EListType
		{
			/// <summary>
			/// The int value of each member indexes m_QuestTypeData, QuestBtnKey and
			/// m_TabCampaignObj, so the order must stay main, sub, event. Max lies past the last
			/// list.
			/// </summary>
			MainChapter,
			SubTop,
			EventTop,
			Max,
		}

		/// <summary>
		/// 選択状態
		/// </summary>
		public enum ESelectType
		{
			/// <summary>
			/// Top means the sub tab shows its group sheets. Quest means a child quest sheet was
			/// chosen, and SubQuestTabSelect restores that choice.
			/// </summary>
			Top,
			Quest,
		}

		/// <summary>
		/// タブ種別
		/// </summary>
		public enum ETabType
		{
			/// <summary>
			/// Held in m_NowTabType; in _PushButton only Sub changes what the back button does.
			/// </summary>
			Main,
			Sub,
			Event,
			Max,
		}

		/// <summary>
		/// クエスト一覧切り替えタイプクラス
		/// </summary>
		public class CQuestListTypeData
		{
			/// <summary>
			/// One row in a scroll view. Group sheets on any tab carry a group ID and an empty
			/// quest ID. Sub-tab child sheets carry a quest ID and an empty group ID.
			/// </summary>
			public class CListSheet
			{
				public Transform	m_Transform;				//!< このシート本体のトランスフォーム

				public string		m_QuestGroupMasterID;		//!< 章/サブ/イベント
				public string		m_QuestMasterID;			//!< クエストマスターデータID
				public string		m_BattleMasterID;			//!< 戦闘マスターデータID
				public int			m_BattleProgress;			//!< 戦闘の進捗

				public CButton		m_Button;					//!< 選択に使っているボタン
				/// <summary>
				/// On a sub-tab group sheet this is the child index that was last selected.
				/// SetSubQuestDetail writes it, and SetSubQuest and SubQuestTabSelect read it. It
				/// is 0 for a sheet never opened.
				/// </summary>
				public int			m_TargetIndex;				//!< シート上の何番目にいるか
				public CGroupPanelUI	m_GroupPanelUI;			//!< 章の一覧を見せるときのUI管理
				public CQuestPanelUI	m_QuestPanelUI;			//!< クエスト詳細を見せる時のUI管理
			}

			public Transform					m_ScrollVeiwTrans;	//!< このタイプ用のSCROLL_VIEWのトランスフォーム
			public Transform					m_ContentsTrans;	//!< このタイプ用のコンテンツのトランスフォーム
			/// <summary>
			/// Used by the sub tab: the m_ListSheet position of the group whose children are open.
			/// </summary>
			public int							m_SelectIndex;		//!< 現在選択しているシートの場所
			public List< CListSheet >			m_ListSheet;		//!< コンテンツに配置するシート
			public ESelectType					m_SelectType;		//!< 選択に子要素が含まれるかどうか
			/// <summary>
			/// Stays null until the first SetSubQuest(true). It is emptied on every reopen and on
			/// return to the top.
			/// </summary>
			public List< CListSheet >			m_ListChildSheet;	//!< 子シート
		}

		/// <summary>
		/// ボタンID
		/// </summary>
		private const string		QuestListBackBtnKey	= "QuestListBackBtnKey";
		/// <summary>
		/// The order matches EListType. Keys for list sheets prepend "List" to these, giving for
		/// example "ListMainQuestBtnKey".
		/// </summary>
		private readonly string [] QuestBtnKey =
		{
			"MainQuestBtnKey",
			"SubQuestBtnKey",
			"EventQuestBtnKey",
		};

		private Transform			m_QuestListTrans;		//!< この画面のトランスフォーム
		private Transform			m_QuestDetailTrans;		//!< クエストの詳細を見せる場所
		private CButtonCtr			m_BtnCtr;				//!< ボタン制御
		public CHomeQuestDetail		m_QuestDetail;			//!< クエスト詳細
		private CAnimeInOut			m_AnimeInOut;			//!< この画面のアニメーション
		private CAnimeInOut			m_AnimeInOutQuestDetail;//!< クエスト詳細のアニメーション
		private ETabType			m_NowTabType;			//!< 選択しているタブの種別

		/// <summary>
		/// Filled by SetMainQuest, SetSubQuestTop and SetEventQuest. The loops below hardcode 3 and
		/// index it without null checks, so all three must run first.
		/// </summary>
		private CQuestListTypeData []	m_QuestTypeData = new CQuestListTypeData[ 3 ];

		private CHome				m_Home;				//!< ホーム
		/// <summary>
		/// Campaign icons on the three tab buttons. They start hidden and are toggled on every
		/// Update by UpdateTabCampaignIcon.
		/// </summary>
		private GameObject []		m_TabCampaignObj = new GameObject[ 3 ];
		/// <summary>
		/// Of these three, only the group ID is reassigned, in SetSubQuest. All three are passed to
		/// m_QuestDetail.Setting.
		/// </summary>
		private string				m_SettingGroupID;	//!< 遷移設定のグループID(サブ)
		private string				m_SettingQuestID;	//!< 遷移設定のクエストID(サブ)
		private string				m_SettingBattleID;	//!< 遷移設定のバトルID(サブ)

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CHomeQuestSelect( CHome i_Home, CButtonCtr i_BtnCtr, Transform i_QuestWindowTrans )
		{
			this.m_Home = i_Home;

			this.m_BtnCtr = i_BtnCtr;

			this.m_SettingGroupID = "";
			this.m_SettingQuestID = "";
			this.m_SettingBattleID = "";

			// 各ボタンのセットアップ
			m_QuestListTrans = i_QuestWindowTrans.Find( "Object/Window_Quest_List_Home" );
			m_QuestListTrans.gameObject.SetActive( true );

			// クエスト詳細のセットアップ
			m_QuestDetailTrans = i_QuestWindowTrans.Find( "Object/Window_Quest_Info" );
			// If the detail object already carries the component, it is reused and Initialize is
			// not called here. Only a freshly added component is initialized.
			CHomeQuestDetail QuestDetail = m_QuestDetailTrans.GetComponent< CHomeQuestDetail >();
			if( QuestDetail )
			{
				m_QuestDetail = QuestDetail;
			}
			else
			{
				m_QuestDetail = m_QuestDetailTrans.gameObject.AddComponent< CHomeQuestDetail >();
				m_QuestDetail.Initialize( i_QuestWindowTrans, m_QuestDetailTrans );
			}



			// SCROLL_VIEW 系をセットアップ
			SetMainQuest();
			// The tab lists must exist before QuestTypeChange runs below, because that call reads
			// every tab's scroll view and button key.
			SetSubQuestTop();
			SetEventQuest();

			// 戻るボタンを非選択
			BackBtnActive( false );


			// 戻るボタン
			Transform BackTrans;
			{
				// The back button goes through the same _PushButton dispatcher, identified by
				// QuestListBackBtnKey.
				BackTrans = m_QuestListTrans.Find( "Btn_Back" );
				m_BtnCtr.AddButton( QuestListBackBtnKey, BackTrans.gameObject, _PushButton );
			}

			// アニメーションのセットアップ
			{
				// Each window gets its own animator wrapper, so Open and Close can drive the list
				// and the detail separately.
				m_AnimeInOut = new CAnimeInOut( i_Home, m_QuestListTrans.GetComponent< Animator >(), "com_window_quest_list_act_in", "com_window_quest_list_act_out" ); 
				m_AnimeInOutQuestDetail = new CAnimeInOut( i_Home, m_QuestDetailTrans.GetComponent< Animator >(), "com_window_quest_info_act_in", "com_window_quest_info_act_out" ); 
			}

			// クエスト画面切り替え
			QuestTypeChange( EListType.MainChapter );
		}


		/// <summary>
		/// 戻るボタンのオン、オフ
		/// </summary>
		public void BackBtnActive( bool i_On )
		{
			Transform BackTrans;
			{
				BackTrans = m_QuestListTrans.Find( "Btn_Back" );
				// The button is looked up by name on every call rather than cached.
				if( i_On == true )
				{
					BackTrans.gameObject.SetActive( true );
				}
				else
				{
					BackTrans.gameObject.SetActive( false );
				}
			}
		}

		/// <summary>
		/// クエスト選択のメインクエスト設定
		/// </summary>
		public void SetMainQuest()
		{
			CQuestListTypeData QuestTypeData = null;


			// マスターデータを取得
			List< DQuestGroupData >	MasterDataList =  DQuestGroup.GetDataList( DQuestDefine.GROUP_MAIN ).ConvertAll( DQuestGroup.GetData );


			// データ領域を確保
			m_QuestTypeData[ 0 ] = new CQuestListTypeData();
			// Slot 0 belongs to the main tab, matching EListType.MainChapter and QuestBtnKey[0].
			QuestTypeData = m_QuestTypeData[ 0 ];
			{
				// SCROLL_VIEW設定
				QuestTypeData.m_ScrollVeiwTrans = m_QuestListTrans.Find( "ScrollViewChapter" );
				QuestTypeData.m_ContentsTrans = QuestTypeData.m_ScrollVeiwTrans.Find( "Viewport/Content" );
				QuestTypeData.m_ListSheet = new List< CQuestListTypeData.CListSheet >();
			}


			Transform ButtonTrans;
			{
				// Main group IDs are gathered from the Disp, Open, Play and Clear status lists in
				// turn. They are then reordered by display weight, so the fetch order does not
				// decide the final order.
				List<string> GroupID = new List<string>();
				{
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Disp, CQuestList.GroupType.Main);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Open, CQuestList.GroupType.Main);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Play, CQuestList.GroupType.Main);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Clear, CQuestList.GroupType.Main);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}

					// The comparison subtracts display weights, so weights 10 and 30 give -20 and
					// the weight-10 group comes first. List.Sort is not stable, so groups with
					// equal weights can come in any order.
					GroupID.Sort((a, b) =>
					{
						DQuestGroupData dataA = DQuestGroup.GetData(a);
						DQuestGroupData dataB = DQuestGroup.GetData(b);

						return dataA.m_iDispWt - dataB.m_iDispWt;
					});

					foreach (string it in GroupID)
					{
						// Each sheet's position in m_ListSheet equals its place in the sorted
						// list. That position is later registered as the button parameter.
						CreateMainQuestListSheet(QuestTypeData, it);
					}
				}

				// 選択ボタン
				ButtonTrans = m_QuestListTrans.Find( "Btn_quest_type/Main" );
				// SwitchOneWay makes the tab behave as a switch, which QuestTypeChange turns on or
				// off.
				m_BtnCtr.AddButton( QuestBtnKey[ 0 ], ButtonTrans.gameObject, _PushButton ).SetAnimeForm( CButton.EAnimeForm.SwitchOneWay );
				{
					m_TabCampaignObj[ 0 ] = ButtonTrans.Find( "Icon_Campaign" ).gameObject;
					m_TabCampaignObj[ 0 ].SetActive( false );
				}
				//	バッジの件数を表示し、シートのボタンを登録する
				{
					Transform badge = ButtonTrans.Find("Badge");

					// The badge sums the per-group counts. A total of 0 hides it, 1 to 99 shows
					// the number, and anything larger shows "99+". For example, groups with 60 and
					// 45 give 105 and display "99+".
					int iBadgeCount = 0;
					foreach (string it in GroupID)
					{
						iBadgeCount += CQuestBadge.GetCount_Group(it);
					}

					if (iBadgeCount == 0)
					{
						badge.gameObject.SetActive(false);
					}
					else
					{
						badge.gameObject.SetActive(true);

						TextMeshProUGUI numText = badge.Find("Num").GetComponent<TextMeshProUGUI>();
						if (iBadgeCount <= 99)
						{
							numText.text = string.Format("{0}", iBadgeCount);
						}
						else
						{
							numText.text = string.Format("{0}+", 99);
						}
					}

					QuestTypeData = m_QuestTypeData[0];
					// Every sheet is registered under the same key, with its list index as the int
					// parameter. _PushButton reads the index back to find the sheet.
					for (int i = 0; i < QuestTypeData.m_ListSheet.Count; ++i)
					{
						var key = "List" + QuestBtnKey[0];
						m_BtnCtr.AddButton(key, QuestTypeData.m_ListSheet[i].m_Transform.gameObject, _PushButton).SetParamInt(i);
					}
				}
			}
		}

		/// <summary>
		/// 章のシートを作る
		/// </summary>
		public void CreateMainQuestListSheet( CQuestListTypeData i_QuestTypeData, string i_QuestGroupID )
		{
			CQuestListTypeData QuestTypeData = i_QuestTypeData;
			// The current count becomes the name suffix, so sheets are named List_Quest_Chapter0,
			// List_Quest_Chapter1 and so on, in insertion order.
			int SheetIndex = QuestTypeData.m_ListSheet.Count;
			CQuestListTypeData.CListSheet ListSheet = new CQuestListTypeData.CListSheet();
			{
				ListSheet.m_QuestGroupMasterID = i_QuestGroupID;
				ListSheet.m_QuestMasterID = "";
				// Next battle and progress are asked for by group ID here. Child sheets ask with a
				// quest ID instead.
				ListSheet.m_BattleMasterID = CQuestList.GetNextBtlID(i_QuestGroupID);
				ListSheet.m_BattleProgress = CQuestList.GetProgress(i_QuestGroupID);

				string SheetPrefabName = string.Format( "List_Quest_Chapter{0}", SheetIndex );
				ListSheet.m_Transform = CResource.LoadPrefab(
					"List_Quest_Chapter.prefab",
					SheetPrefabName,
					QuestTypeData.m_ContentsTrans,
					UtDefine.EAssetBundleType.UI_Quest
				).transform;

				// The panel component is added even when the group data is missing, and only then
				// left uninitialized. The campaign code calls GetTermActiveCount on every sheet's
				// m_GroupPanelUI without a null check.
				ListSheet.m_GroupPanelUI = ListSheet.m_Transform.gameObject.AddComponent<CGroupPanelUI>();
				DQuestGroupData grpData = DQuestGroup.GetData(ListSheet.m_QuestGroupMasterID);
				if (grpData != null)
				{
					ListSheet.m_GroupPanelUI.Initialize(ListSheet.m_Transform, grpData);
				}

				// Adding after the prefab loads keeps the list index equal to SheetIndex.
				QuestTypeData.m_ListSheet.Add( ListSheet );
			}
		}



		/// <summary>
		/// クエスト選択のサブクエスト設定
		/// </summary>
		public void SetSubQuestTop()
		{
			CQuestListTypeData QuestTypeData = null;


			// マスターデータを取得
			List< DQuestGroupData >	MasterDataList =  DQuestGroup.GetDataList( DQuestDefine.GROUP_SUB ).ConvertAll( DQuestGroup.GetData );


			// データ領域を確保
			m_QuestTypeData[ 1 ] = new CQuestListTypeData();
			// Slot 1 is the sub tab. SetSubQuest, SetSubQuestDetail and
			// DestroySubQuestListSheet_Child all work on this slot.
			QuestTypeData = m_QuestTypeData[ 1 ];
			{
				// SCROLL_VIEW設定
				QuestTypeData.m_ScrollVeiwTrans = m_QuestListTrans.Find( "ScrollViewSub" );
				QuestTypeData.m_ContentsTrans = QuestTypeData.m_ScrollVeiwTrans.Find( "Viewport/Content" );
				QuestTypeData.m_ListSheet = new List< CQuestListTypeData.CListSheet >();
			}


			Transform ButtonTrans;
			{
				// Same gathering and weight sort as the main tab, but with GroupType.Sub.
				List<string> GroupID = new List<string>();
				{
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Disp, CQuestList.GroupType.Sub);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Open, CQuestList.GroupType.Sub);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Play, CQuestList.GroupType.Sub);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Clear, CQuestList.GroupType.Sub);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}

					GroupID.Sort((a, b) =>
					{
						DQuestGroupData dataA = DQuestGroup.GetData(a);
						DQuestGroupData dataB = DQuestGroup.GetData(b);

						return dataA.m_iDispWt - dataB.m_iDispWt;
					});

					foreach (string it in GroupID)
					{
						CreateSubQuestListSheet(QuestTypeData, it);
					}
				}

				// 選択ボタン
				ButtonTrans = m_QuestListTrans.Find( "Btn_quest_type/Sub" );
				// The sub tab's switch button uses QuestBtnKey[1].
				m_BtnCtr.AddButton( QuestBtnKey[ 1 ], ButtonTrans.gameObject, _PushButton ).SetAnimeForm( CButton.EAnimeForm.SwitchOneWay );
				{
					m_TabCampaignObj[ 1 ] = ButtonTrans.Find( "Icon_Campaign" ).gameObject;
					m_TabCampaignObj[ 1 ].SetActive( false );
				}
				//	バッジの件数を表示し、シートのボタンを登録する
				{
					Transform badge = ButtonTrans.Find("Badge");

					int iBadgeCount = 0;
					foreach (string it in GroupID)
					{
						iBadgeCount += CQuestBadge.GetCount_Group(it);
					}

					if (iBadgeCount == 0)
					{
						badge.gameObject.SetActive(false);
					}
					else
					{
						badge.gameObject.SetActive(true);

						TextMeshProUGUI numText = badge.Find("Num").GetComponent<TextMeshProUGUI>();
						if (iBadgeCount <= 99)
						{
							numText.text = string.Format("{0}", iBadgeCount);
						}
						else
						{
							numText.text = string.Format("{0}+", 99);
						}
					}

					QuestTypeData = m_QuestTypeData[1];
					for (int i = 0; i < QuestTypeData.m_ListSheet.Count; ++i)
					{
						var key = "List" + QuestBtnKey[1];
						// The index registered here is what SubQuestTopSheetSelect receives as
						// i_Index when the sheet is tapped.
						m_BtnCtr.AddButton(key, QuestTypeData.m_ListSheet[i].m_Transform.gameObject, _PushButton).SetParamInt(i);
					}
				}
			}
		}

		/// <summary>
		/// サブクエストのシートを作る
		/// </summary>
		public void CreateSubQuestListSheet( CQuestListTypeData i_QuestTypeData, string i_QuestGroupID )
		{
			CQuestListTypeData QuestTypeData = i_QuestTypeData;
			int SheetIndex = QuestTypeData.m_ListSheet.Count;
			CQuestListTypeData.CListSheet ListSheet = new CQuestListTypeData.CListSheet();
			{
				ListSheet.m_QuestGroupMasterID = i_QuestGroupID;
				ListSheet.m_QuestMasterID = "";
				ListSheet.m_BattleMasterID = CQuestList.GetNextBtlID(i_QuestGroupID);
				ListSheet.m_BattleProgress = CQuestList.GetProgress(i_QuestGroupID);

				// Sub group sheets use the List_Quest_Sub_Top prefab and a numbered name.
				string SheetPrefabName = string.Format( "List_Quest_Sub_Top{0}", SheetIndex );
				ListSheet.m_Transform = CResource.LoadPrefab(
					"List_Quest_Sub_Top.prefab",
					SheetPrefabName,
					QuestTypeData.m_ContentsTrans,
					UtDefine.EAssetBundleType.UI_Quest
				).transform;

				ListSheet.m_GroupPanelUI = ListSheet.m_Transform.gameObject.AddComponent<CGroupPanelUI>();
				DQuestGroupData grpData = DQuestGroup.GetData(ListSheet.m_QuestGroupMasterID);
				if (grpData != null)
				{
					ListSheet.m_GroupPanelUI.Initialize(ListSheet.m_Transform, grpData);
				}

				QuestTypeData.m_ListSheet.Add( ListSheet );
			}
		}

		/// <summary>
		/// サブクエストのシートを作る
		/// </summary>
		public void SetSubQuest( bool i_On, int i_SubQuestTopIndex = 0, string i_QuestID = "" )
		{
			// With true, the group sheet at i_SubQuestTopIndex is replaced in the same scroll
			// content by its quest sheets, and a detail is shown. With false, the view returns to
			// the group sheets and the sub-tab selection state is reset.
			CQuestListTypeData QuestTypeData = m_QuestTypeData[ 1 ];

			if( i_On == true )
			{
				// 挙動確定時点でリセットする
				DestroySubQuestListSheet_Child();

				// A fresh list is created even after the old one has been cleared.
				QuestTypeData.m_ListChildSheet = new List< CQuestListTypeData.CListSheet >();

				for( int SheetIndex = 0; SheetIndex < QuestTypeData.m_ListSheet.Count; SheetIndex++ )
				{
					// Group sheets are hidden rather than destroyed, so returning to the top only
					// re-enables them and their buttons stay registered.
					QuestTypeData.m_ListSheet[ SheetIndex ].m_Transform.gameObject.SetActive( false );
				}

				// Remembered so SetSubQuestDetail can store the chosen child index on this group
				// sheet.
				QuestTypeData.m_SelectIndex = i_SubQuestTopIndex;

				// シートを作る
				DQuestGroupData GroupData = DQuestGroup.GetData( QuestTypeData.m_ListSheet[ i_SubQuestTopIndex ].m_QuestGroupMasterID );
				List< string > ListQuestMasterID = new List< string >();
				// The group's quest IDs are filtered so that quests whose status is None get no
				// sheet. The rest are then ordered by CQuestPanelUI.Sort.
				for( int i = 0; i < GroupData.m_sQuestID.Length; ++i )
				{
					string lQuestID = GroupData.m_sQuestID[ i ];

					//	解放前クエストは表示しない
					if (CQuestList.GetType(CQuestList.Category.Quest, lQuestID) == CQuestList.Type.None)
						continue;

					ListQuestMasterID.Add( GroupData.m_sQuestID[ i ] );
				}

				ListQuestMasterID = CQuestPanelUI.Sort( ListQuestMasterID );

				// Stays -1 when i_QuestID is empty or matches no child that was kept.
				int SelectDetailIndex = -1;
				// Once set, no later sheet is marked, so at most one child is created with
				// bDrawNext true.
				bool bHaveNext = false;
				for( int i = 0; i < ListQuestMasterID.Count; ++i )
				{
					bool bDrawNext = false;

					DQuestData QuestData = DQuest.GetData( ListQuestMasterID[ i ] );
					// Quests with no quest data are skipped before any sheet is created.
					if( QuestData == null )
						continue; 

					//	最初のクリア済みクエストと次クエストを描画
					if(	(bHaveNext == false)
					&&	(CQuestList.GetType( CQuestList.Category.Quest, ListQuestMasterID[i] ) == CQuestList.Type.Clear) )
					{
						// The first Clear quest in sorted order gets the mark.
						bDrawNext = true;
						bHaveNext = true;
					}
					else
					{
						if( bHaveNext == false )
						{
							CQuestList.Type playType = CQuestList.GetType( CQuestList.Category.Quest, ListQuestMasterID[i] );
							//	メイン・イベントは次クエストを優先的に描画
							if ((QuestData.m_sQuestType == DQuestDefine.TYPE_MAIN) 
							||	(QuestData.m_sQuestType == DQuestDefine.TYPE_EVENT))
							{
								// For main- or event-typed quests, the first one whose status is
								// neither Disp nor Clear gets the mark. For example, statuses
								// Disp, Play, Clear mark the Play quest. Quests of other types are
								// marked only when they are Clear.
								switch (playType)
								{
								case CQuestList.Type.Disp:		break;
								case CQuestList.Type.Clear:		break;

								//	解禁ボーダーを跨いでいた場合加える
								default:
									{
										bDrawNext = true;
										bHaveNext = true;
									}break;
								}
								
							}
						}
					}

					// The child may be discarded inside this call if its battle data is missing,
					// so m_ListChildSheet can be shorter than ListQuestMasterID.
					CreateSubQuestListSheet_Child( QuestTypeData, ListQuestMasterID[ i ], bDrawNext );

					// 指定されたクエストを探す
					int LastChildIndex = QuestTypeData.m_ListChildSheet.Count - 1;
					// The comparison uses the last kept child, which is the sheet just created
					// when it survived. If several children match, the last match wins.
					if( LastChildIndex >= 0 && i_QuestID == QuestTypeData.m_ListChildSheet[ LastChildIndex ].m_QuestMasterID )
					{
						SelectDetailIndex = LastChildIndex;
					}

				}


				// 詳細設定画面で遷移確認用
				m_SettingGroupID	= QuestTypeData.m_ListSheet[ i_SubQuestTopIndex ].m_QuestGroupMasterID;


				// 詳細を作成して選択状態を見せる
				if( QuestTypeData.m_ListChildSheet.Count != 0 )
				{
					// 指定されたクエストがあればそれを選択する
					if( SelectDetailIndex != -1 )
					{
						// SelectDetailIndex is a position in the child list.
						QuestTypeData.m_ListSheet[ i_SubQuestTopIndex ].m_TargetIndex = SelectDetailIndex;
					}

					// With no requested quest, the index saved from the previous selection is
					// reused, or 0 for a group opened for the first time.
					int ListSheetIndex = QuestTypeData.m_ListSheet[ i_SubQuestTopIndex ].m_TargetIndex;
					// m_TargetIndex indexes m_ListChildSheet, not ListQuestMasterID. It can be
					// left over from an earlier visit to the same sheet. Children whose quest or
					// battle data is missing are skipped, so the two lists can differ in length,
					// and a stale index may point past the end or at a different quest.
					SetSubQuestDetail( QuestTypeData.m_ListChildSheet[ ListSheetIndex ] );
				}
			}
			// トップ画面に戻る場合はここ
			else
			{
				// Re-enable the group sheets that the true branch hid.
				for( int SheetIndex = 0; SheetIndex < QuestTypeData.m_ListSheet.Count; SheetIndex++ )
				{
					QuestTypeData.m_ListSheet[ SheetIndex ].m_Transform.gameObject.SetActive( true );
				}

				DestroySubQuestListSheet_Child();

				// Resetting to Top stops SubQuestTabSelect from trying to restore a child that no
				// longer exists.
				QuestTypeData.m_SelectType = ESelectType.Top;
				m_QuestDetail.SetActive( false );
				BackBtnActive( false );

				// ボタンの描画リセット
				CampaignTextDrawReset( EListType.SubTop );
			}
		}

		/// <summary>
		/// サブクエストの子要素シートを作る
		/// </summary>
		public void CreateSubQuestListSheet_Child( CQuestListTypeData i_QuestTypeData, string i_QuestID, bool i_bDrawNext )
		{
			CQuestListTypeData QuestTypeData = i_QuestTypeData;
			// The suffix comes from the kept children, so a discarded sheet's number is reused by
			// the next one.
			int SheetIndex = QuestTypeData.m_ListChildSheet.Count;
			CQuestListTypeData.CListSheet ListSheet = new CQuestListTypeData.CListSheet();
			{
				ListSheet.m_QuestGroupMasterID = "";
				ListSheet.m_QuestMasterID = i_QuestID;
				ListSheet.m_BattleMasterID = CQuestList.GetNextBtlID( i_QuestID );
				ListSheet.m_BattleProgress = CQuestList.GetProgress( i_QuestID );

				string SheetPrefabName = string.Format( "List_Quest_Sub{0}", SheetIndex );
				ListSheet.m_Transform = CResource.LoadPrefab(
					"List_Quest_Sub.prefab",
					SheetPrefabName,
					QuestTypeData.m_ContentsTrans,
					UtDefine.EAssetBundleType.UI_Quest
				).transform;


				ListSheet.m_QuestPanelUI = ListSheet.m_Transform.gameObject.AddComponent<CQuestPanelUI>();

				{
					// All child sheets share one key. The sheet object itself is the parameter, so
					// _PushButton can pass it straight to SetSubQuestDetail without an index.
					string btnKey = "SubListChild";
					{
						CButton btn = m_BtnCtr.AddButton( btnKey, ListSheet.m_Transform.gameObject, _PushButton );
						btn.SetParamObject( ListSheet );

						// The button is kept so that DestroySubQuestListSheet_Child and the
						// discard path below can unregister it.
						ListSheet.m_Button = btn;
					}
				}

				// クエストのUI設定
				DQuestData questData = DQuest.GetData( ListSheet.m_QuestMasterID );
				if ( questData != null )
				{
					// Battle data is found through the quest's next battle ID, the same ID stored
					// in m_BattleMasterID above.
					DQuestBattleData BattleData = DQuestBattle.GetData( CQuestList.GetNextBtlID( questData.m_sID ) );
					if( BattleData != null )
					{
						ListSheet.m_QuestPanelUI.Initialize( ListSheet.m_Transform, questData, BattleData, i_bDrawNext );

						// A sheet is added to the child list only when both quest and battle data
						// exist. Otherwise the prefab is destroyed and its button unregistered.
						QuestTypeData.m_ListChildSheet.Add( ListSheet );
					}
				}
				// One membership check covers both failure cases, missing quest data and missing
				// battle data.
				if( !QuestTypeData.m_ListChildSheet.Contains( ListSheet ) )
				{
					m_BtnCtr.DelButton( ListSheet.m_Button );
					CGameObjCtr.Destory( ListSheet.m_Transform.gameObject, 0 );
				}
			}
		}
		
		
		/// <summary>
		/// サブクエストのシートを破棄し、ボタン情報を消す
		/// </summary>
		public void DestroySubQuestListSheet_Child()
		{
			// The child list is null until the sub tab first opens a group, so the guard allows
			// calling this at any time.
			CQuestListTypeData QuestTypeData = m_QuestTypeData[ 1 ];
			if( QuestTypeData.m_ListChildSheet != null )
			{
				for( int SheetIndex = 0; SheetIndex < QuestTypeData.m_ListChildSheet.Count; SheetIndex++ )
				{
					// Each button is unregistered before its object is destroyed, so the
					// controller keeps no entry for a removed sheet.
					m_BtnCtr.DelButton( QuestTypeData.m_ListChildSheet[ SheetIndex ].m_Button );
					CGameObjCtr.Destory( QuestTypeData.m_ListChildSheet[ SheetIndex ].m_Transform.gameObject, 0 );
				}

				// The list is emptied but kept, so later Count and foreach calls stay valid.
				QuestTypeData.m_ListChildSheet.Clear();
			}
		}
		
		
		/// <summary>
		/// サブクエストの詳細を表示し、選択状態を変える
		/// </summary>
		public void SetSubQuestDetail( CQuestListTypeData.CListSheet i_ListSheetTarget )
		{
			// Selecting the quest already shown returns early, leaving button visuals and the
			// saved index unchanged.
			CQuestListTypeData QuestTypeData = m_QuestTypeData[ 1 ];

			// 自分とおなじのを選んでいたら無視する
			if( m_QuestDetail.IsActive() == true
			&&	i_ListSheetTarget.m_QuestMasterID == m_QuestDetail.m_QuestData.m_sID )
			{
				return;
			}


			// 詳細の中にある値を作り直す
			{
				// ちゃんとした設定
				m_QuestDetail.SetActive( true );
				// Passes the group ID set in SetSubQuest together with the sheet's quest and
				// battle IDs.
				m_QuestDetail.Setting( m_SettingGroupID, "", "", i_ListSheetTarget.m_QuestMasterID, i_ListSheetTarget.m_BattleMasterID );
			}


			// ボタンの表示を変える
			
			// 選んでいるインデックス
			int ButtonChildIndex = 0;
			for( int SheetIndex = 0; SheetIndex < QuestTypeData.m_ListChildSheet.Count; SheetIndex++ )
			{
				if( QuestTypeData.m_ListChildSheet[ SheetIndex ] == i_ListSheetTarget )
				{
					ButtonChildIndex = SheetIndex;
					break;
				}
			}
			// ボタンを順番に調べて変更する
			for( int SheetIndex = 0; SheetIndex < QuestTypeData.m_ListChildSheet.Count; SheetIndex++ )
			{
				CButton Btn = QuestTypeData.m_ListChildSheet[ SheetIndex ].m_Button;

				if( SheetIndex == ButtonChildIndex )
				{
					// The chosen child's Normal state plays the Highlighted clip, so it stays
					// highlighted. The other children get each clip mapped to itself, which
					// restores their normal look.
					Btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Highlighted );
					Btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Pressed, CBtnAnimeData.EAnimeType.Pressed );
					Btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Selected );
					Btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Highlighted );
					Btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Disabled, CBtnAnimeData.EAnimeType.Disabled );

				}
				else
				{
					Btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Normal );
					Btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Pressed, CBtnAnimeData.EAnimeType.Pressed );
					Btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Selected );
					Btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Highlighted );
					Btn.ChangeAnimeClip( CBtnAnimeData.EAnimeType.Disabled, CBtnAnimeData.EAnimeType.Disabled );
				}
			}


			// Records the Quest state and the chosen child on the open group sheet.
			// SubQuestTabSelect uses both to restore the view.
			QuestTypeData.m_SelectType = ESelectType.Quest;
			QuestTypeData.m_ListSheet[ QuestTypeData.m_SelectIndex ].m_TargetIndex = ButtonChildIndex;
		}

		/// <summary>
		/// サブクエストへ直に飛ぶ
		/// </summary>
		public void SetSubQuestDetail( string i_QuestID )
		{
			// Searches the children built by the last SetSubQuest(true) and does nothing if no
			// quest ID matches.
			CQuestListTypeData QuestTypeData = m_QuestTypeData[ 1 ];

			foreach( CQuestListTypeData.CListSheet Sheet in QuestTypeData.m_ListChildSheet )
			{
				if( Sheet.m_QuestMasterID == i_QuestID )
				{
					SetSubQuestDetail( Sheet );
					break;
				}
			}
		}





		/// <summary>
		/// クエスト選択のイベントクエスト設定
		/// </summary>
		public void SetEventQuest()
		{
			CQuestListTypeData QuestTypeData = null;


			// マスターデータを取得
			List< DQuestGroupData >	MasterDataList =  DQuestGroup.GetDataList( DQuestDefine.GROUP_EVENT ).ConvertAll( DQuestGroup.GetData );


			// データ領域を確保
			m_QuestTypeData[ 2 ] = new CQuestListTypeData();
			// Slot 2 is the event tab. Event groups only lead on to the world map and have no
			// child level.
			QuestTypeData = m_QuestTypeData[ 2 ];
			{
				// SCROLL_VIEW設定
				QuestTypeData.m_ScrollVeiwTrans = m_QuestListTrans.Find( "ScrollViewEvent" );
				QuestTypeData.m_ContentsTrans = QuestTypeData.m_ScrollVeiwTrans.Find( "Viewport/Content" );
				QuestTypeData.m_ListSheet = new List< CQuestListTypeData.CListSheet >();
			}


			Transform ButtonTrans;
			{
				// Same gathering and weight sort as the other tabs, but with GroupType.Event.
				List<string> GroupID = new List<string>();
				{
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Disp, CQuestList.GroupType.Event);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Open, CQuestList.GroupType.Event);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Play, CQuestList.GroupType.Event);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}
					{
						List<string> listGroupID;
						listGroupID = CQuestList.GetGroupList(CQuestList.Type.Clear, CQuestList.GroupType.Event);
						for (int i = 0; i < listGroupID.Count; ++i)
						{
							GroupID.Add(listGroupID[i]);
						}
					}

					GroupID.Sort((a, b) =>
					{
						DQuestGroupData dataA = DQuestGroup.GetData(a);
						DQuestGroupData dataB = DQuestGroup.GetData(b);

						return dataA.m_iDispWt - dataB.m_iDispWt;
					});

					foreach (string it in GroupID)
					{
						CreateEventQuestListSheet(QuestTypeData, it);
					}
				}

				// 選択ボタン
				ButtonTrans = m_QuestListTrans.Find( "Btn_quest_type/Event" );
				m_BtnCtr.AddButton( QuestBtnKey[ 2 ], ButtonTrans.gameObject, _PushButton ).SetAnimeForm( CButton.EAnimeForm.SwitchOneWay );
				{
					// The event tab button is hidden when no event group is listed. The other two
					// tabs have no such check.
					if( GroupID.Count == 0 )
					{
						ButtonTrans.gameObject.SetActive( false );
					}
					else
					{
						ButtonTrans.gameObject.SetActive( true );
					}
				}
				{
					m_TabCampaignObj[ 2 ] = ButtonTrans.Find( "Icon_Campaign" ).gameObject;
					m_TabCampaignObj[ 2 ].SetActive( false );
				}
				//	バッジの件数を表示し、シートのボタンを登録する
				{
					Transform badge = ButtonTrans.Find("Badge");

					int iBadgeCount = 0;
					foreach (string it in GroupID)
					{
						iBadgeCount += CQuestBadge.GetCount_Group(it);
					}

					if (iBadgeCount == 0)
					{
						badge.gameObject.SetActive(false);
					}
					else
					{
						badge.gameObject.SetActive(true);

						TextMeshProUGUI numText = badge.Find("Num").GetComponent<TextMeshProUGUI>();
						if (iBadgeCount <= 99)
						{
							numText.text = string.Format("{0}", iBadgeCount);
						}
						else
						{
							numText.text = string.Format("{0}+", 99);
						}
					}

					QuestTypeData = m_QuestTypeData[2];
					for (int i = 0; i < QuestTypeData.m_ListSheet.Count; ++i)
					{
						var key = "List" + QuestBtnKey[2];
						m_BtnCtr.AddButton(key, QuestTypeData.m_ListSheet[i].m_Transform.gameObject, _PushButton).SetParamInt(i);
					}
				}
			}
		}

		/// <summary>
		/// イベントクエストのシートを作る
		/// </summary>
		public void CreateEventQuestListSheet( CQuestListTypeData i_QuestTypeData, string i_QuestGroupID )
		{
			CQuestListTypeData QuestTypeData = i_QuestTypeData;
			int SheetIndex = QuestTypeData.m_ListSheet.Count;
			CQuestListTypeData.CListSheet ListSheet = new CQuestListTypeData.CListSheet();
			{
				ListSheet.m_QuestGroupMasterID = i_QuestGroupID;
				ListSheet.m_QuestMasterID = "";
				ListSheet.m_BattleMasterID = CQuestList.GetNextBtlID(i_QuestGroupID);
				ListSheet.m_BattleProgress = CQuestList.GetProgress(i_QuestGroupID);

				// Event group sheets use the List_Quest_Event_Top prefab.
				string SheetPrefabName = string.Format( "List_Quest_Event_Top{0}", SheetIndex );
				ListSheet.m_Transform = CResource.LoadPrefab(
					"List_Quest_Event_Top.prefab",
					SheetPrefabName,
					QuestTypeData.m_ContentsTrans,
					UtDefine.EAssetBundleType.UI_Quest
				).transform;


				ListSheet.m_GroupPanelUI = ListSheet.m_Transform.gameObject.AddComponent<CGroupPanelUI>();
				DQuestGroupData grpData = DQuestGroup.GetData(ListSheet.m_QuestGroupMasterID);
				if (grpData != null)
				{
					ListSheet.m_GroupPanelUI.Initialize(ListSheet.m_Transform, grpData);
				}

				QuestTypeData.m_ListSheet.Add( ListSheet );
			}
		}






		/// <summary>
		/// 更新処理
		/// </summary>
		public void Update()
		{
			// クエスト詳細を更新
			m_QuestDetail.Update();

			// クエストタブのキャンペーンアイコンを更新
			UpdateTabCampaignIcon();
		}

		/// <summary>
		/// キャンペーンアイコンを描画
		/// </summary>
		public void UpdateTabCampaignIcon()
		{
			// 各クエスト種別でキャンペーンが終了しているか確認
			for( int TypeIndex = 0; TypeIndex < 3; TypeIndex++ )
			{
				// 全リストから
				int ActiveCount = 0;
				// Adds up GetTermActiveCount over one tab's group sheets. Any nonzero total shows
				// that tab's campaign icon.
				foreach( var ListSheet in m_QuestTypeData[ TypeIndex ].m_ListSheet )
				{
					ActiveCount += ListSheet.m_GroupPanelUI.GetTermActiveCount();
				}

				// 一個でもキャンペーンシートがあれば表示する
				if( ActiveCount == 0 )
				{
					// activeSelf is checked first so SetActive is called only when the state
					// actually changes, since this runs on every Update.
					if( m_TabCampaignObj[ TypeIndex ].activeSelf == true )
					{
						m_TabCampaignObj[ TypeIndex ].SetActive( false );
					}
				}
				else
				{
					if( m_TabCampaignObj[ TypeIndex ].activeSelf == false )
					{
						m_TabCampaignObj[ TypeIndex ].SetActive( true );
					}
				}
			}
		}

		/// <summary>
		/// 何かしらのTopクエストタブでキャンペーンシートが作られているか
		/// </summary>
		public bool IsQuestCampaignExist()
		{
			// Unlike UpdateTabCampaignIcon, this sums over all three tabs together.
			int ActiveCount = 0;
			for( int TypeIndex = 0; TypeIndex < 3; TypeIndex++ )
			{
				foreach( var ListSheet in m_QuestTypeData[ TypeIndex ].m_ListSheet )
				{
					ActiveCount += ListSheet.m_GroupPanelUI.GetTermActiveCount();
				}
			}

			return ActiveCount != 0;
		}





		/// <summary>
		/// クエスト種類変更
		/// </summary>
		public void QuestTypeChange( EListType i_Type )
		{
			// Exactly one tab switch and scroll view is turned on. Passing EListType.Max gives
			// index 3, which matches no slot, so all three are turned off.
			int TypeIndex = (int)i_Type;

			for( int i = 0; i < 3; i++ )
			{
				CButton ButtonCtr = m_BtnCtr.GetButton( QuestBtnKey[ i ] );

				if( i == TypeIndex )
				{
					ButtonCtr.SetSwitch( true );
					
					m_QuestTypeData[ i ].m_ScrollVeiwTrans.gameObject.SetActive( true );
				}
				else
				{
					ButtonCtr.SetSwitch( false );
					
					m_QuestTypeData[ i ].m_ScrollVeiwTrans.gameObject.SetActive( false );
				}
			}
		}


		/// <summary>
		/// クエスト選択を開く
		/// </summary>
		public void Open()
		{
			// Both the list window and the detail window play their in-animation together.
			CHome.UpdatePotch();
			m_AnimeInOut.PlayIn( null );
			m_AnimeInOutQuestDetail.PlayIn( null );
		}



		/// <summary>
		/// クエスト選択を閉じる
		/// </summary>
		public void Close( Action i_Func )
		{
			// i_Func is handed only to the list window's out-animation. The detail window's
			// out-animation gets no callback.
			m_AnimeInOut.PlayOut(( Action )( () =>
			{
				i_Func();
			} ));
			
			m_AnimeInOutQuestDetail.PlayOut( null );
		}



		/// <summary>
		/// サブクエストタブの選択
		/// </summary>
		public void SubQuestTabSelect()
		{
			// Switching tabs does not clear the sub tab's state. Returning here rebuilds the
			// detail for the child chosen last time.
			QuestTypeChange( EListType.SubTop );


			// 前にシートで何を選んでいたかを確認する
			CQuestListTypeData QuestTypeData = null;
			{
				QuestTypeData = m_QuestTypeData[ (int)EListType.SubTop ];

				if( QuestTypeData.m_SelectType == ESelectType.Quest )
				{
					// Uses the saved group index and that group's saved child index, both written
					// by SetSubQuestDetail.
					int Index = QuestTypeData.m_ListSheet[ QuestTypeData.m_SelectIndex ].m_TargetIndex;
					SetSubQuestDetail( QuestTypeData.m_ListChildSheet[ Index ] );
					BackBtnActive( true );
				}
			}

			// ボタンの描画リセット
			CampaignTextDrawReset( EListType.SubTop );

			// Stored so the back button knows to return from child sheets to the group list.
			m_NowTabType = ETabType.Sub;

		}

		/// <summary>
		/// サブクエストのシート選択
		/// </summary>
		public void SubQuestTopSheetSelect( string i_GroupId, string i_QuestId )
		{
			CQuestListTypeData QuestTypeData = m_QuestTypeData[ (int)EListType.SubTop ];

			// Opens the first group sheet whose group ID matches, and does nothing when none
			// matches.
			for( int i = 0;i < QuestTypeData.m_ListSheet.Count; ++i )
			{
				if( QuestTypeData.m_ListSheet[ i ].m_QuestGroupMasterID == i_GroupId )
				{
					SubQuestTopSheetSelect( i, i_QuestId );
					break;
				}
			}
		}

		/// <summary>
		/// サブクエストのシート選択
		/// </summary>
		public void SubQuestTopSheetSelect( int i_Index, string i_QuestId )
		{
			// Passes i_QuestId through. An empty ID lets SetSubQuest fall back to the sheet's
			// saved child index.
			SetSubQuest( true, i_Index, i_QuestId );
			BackBtnActive( true );
		}




		/// <summary>
		/// メインクエストタブの選択
		/// </summary>
		public void MainQuestTabSelect()
		{
			// The main tab has no child level, so the detail and back button are hidden. The sub
			// tab's saved state is left as it was.
			m_QuestDetail.SetActive( false );
			BackBtnActive( false );
			QuestTypeChange( EListType.MainChapter );

			// ボタンの描画リセット
			CampaignTextDrawReset( EListType.MainChapter );

			m_NowTabType = ETabType.Main;
		}


		/// <summary>
		/// イベントクエストタブの選択
		/// </summary>
		public void EventQuestTabSelect()
		{
			// The event tab is handled like the main tab.
			m_QuestDetail.SetActive( false );
			BackBtnActive( false );
			QuestTypeChange( EListType.EventTop );

			// ボタンの描画リセット
			CampaignTextDrawReset( EListType.EventTop );

			m_NowTabType = ETabType.Event;
		}


		/// <summary>
		/// ボタンの描画リセット
		/// </summary>
		public void CampaignTextDrawReset( EListType i_Type )
		{
			// Resets the campaign text on each group sheet of the given tab that has a panel.
			List< CQuestListTypeData.CListSheet >  Sheet = m_QuestTypeData[ (int)i_Type ].m_ListSheet;
			foreach( var Elem in Sheet )
			{
				if( Elem.m_GroupPanelUI != null )
				{
					Elem.m_GroupPanelUI.CampaignTextDrawReset();
				}
			}
		}





		//
		// イベント処理
		//

		//
		// ボタンタップ時
		//
		private void _PushButton( CButton i_Btn )
		{
			// Keys are compared in order: back, the three tab keys, then the list-sheet keys and
			// the shared child key.
			if( i_Btn.m_Key == QuestListBackBtnKey )
			{
				// The back button only acts while the sub tab is current. On other tabs it only
				// plays the sound.
				switch(m_NowTabType)
				{
				case ETabType.Sub:
					SetSubQuest(false, 0, "");
					break;

				default:
					break;
				}

				CSound.PlaySE( 10001, false );
			}
			else if( i_Btn.m_Key == QuestBtnKey[ 0 ] )
			{
				MainQuestTabSelect();
				CSound.PlaySE( 10002, false );
			}
			else if( i_Btn.m_Key == QuestBtnKey[ 1 ] )
			{
				CSound.PlaySE( 10002, false );
				SubQuestTabSelect();
			}
			else if( i_Btn.m_Key == QuestBtnKey[ 2 ] )
			{
				EventQuestTabSelect();
				CSound.PlaySE( 10002, false );
			}
			else if( i_Btn.m_Key == "List" + QuestBtnKey[ 0 ] )
			{
				int ListSheetIndex = i_Btn.GetParamInt();

				CQuestListTypeData QuestTypeData = m_QuestTypeData[ 0 ];

				// Only the group is chosen here. World, stage, quest and battle IDs are cleared
				// before the world scene is set up with a Normal map type.
				CGameWork.m_BattleData.m_QuestGroupID	= QuestTypeData.m_ListSheet[ ListSheetIndex ].m_QuestGroupMasterID;
				CGameWork.m_BattleData.m_WorldID	= "";
				CGameWork.m_BattleData.m_StageID	= "";
				CGameWork.m_BattleData.m_QuestID	= "";
				CGameWork.m_BattleData.m_BtlID		= "";

				CHomeWorld.SceneSetting( true );
				CGameWork.m_WorldMapData.m_Type = CWorldMapData.EType.Normal;

				CSound.PlaySE( 10000, false );
			}
			else if( i_Btn.m_Key == "List" + QuestBtnKey[ 1 ] )
			{
				int ListSheetIndex = i_Btn.GetParamInt();
				// An empty quest ID makes the opened group reuse its saved child selection.
				SubQuestTopSheetSelect( ListSheetIndex, "" );
				CSound.PlaySE( 10000, false );
			}
			else if( i_Btn.m_Key == "SubListChild" )
			{
				// The parameter is the CListSheet stored by CreateSubQuestListSheet_Child.
				SetSubQuestDetail( (CQuestListTypeData.CListSheet)i_Btn.GetParamObject() );
				CSound.PlaySE( 10000, false );
			}
			else if( i_Btn.m_Key == "List" + QuestBtnKey[ 2 ] )
			{
				int ListSheetIndex = i_Btn.GetParamInt();

				CQuestListTypeData QuestTypeData = m_QuestTypeData[ 2 ];
				// Event sheets whose panel reports buttonDisable play a different sound and leave
				// the game data and scene untouched. Otherwise the flow matches the main tab, but
				// with the Event map type.
				if( !QuestTypeData.m_ListSheet[ ListSheetIndex ].m_GroupPanelUI.buttonDisable )
				{
					CGameWork.m_BattleData.m_QuestGroupID = QuestTypeData.m_ListSheet[ ListSheetIndex ].m_QuestGroupMasterID;
					CGameWork.m_BattleData.m_WorldID	= "";
					CGameWork.m_BattleData.m_StageID	= "";
					CGameWork.m_BattleData.m_QuestID	= "";
					CGameWork.m_BattleData.m_BtlID		= "";
					CHomeWorld.SceneSetting( true );
					CGameWork.m_WorldMapData.m_Type = CWorldMapData.EType.Event;
					CSound.PlaySE( 10000, false );
				}
				else
				{
					CSound.PlaySE( 10003, false );
				}
			}
		}
	}
}
