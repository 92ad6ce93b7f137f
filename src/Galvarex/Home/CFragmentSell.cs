/*
 * Builds and runs the fragment sell screen. Start finds the scene's "Canvas" and "Canvas_Dialog"
 * roots. It loads the list prefab under the main canvas safe area, and the select, confirm, sort,
 * filter and title dialogs under the dialog safe area, then attaches a controller to each and
 * opens the list. The dialog controllers sit in static fields read through static getters. After
 * Start, Update watches the list in LIST mode and returns to home when it ends by back. Destroying
 * the screen forces a garbage collection and then unloads unused assets.
 */
namespace Galvarex.Home
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Numerics;
	using UnityEngine;
	using UnityEngine.Networking;
	using UnityEngine.SceneManagement;
	using UnityEngine.U2D;

	using Game = Galvarex.Game.CGameDefine;

	using Galvarex.Game;
	using Galvarex.MD;

	using SelbeDex;	
	using TMPro;

	using GameDef = Galvarex.Game.CGameDefine;

	public class CFragmentSell : CAssetBundleCollectorMonoBehaviour
	{
		enum MODE
		{
			API_RES,
			LIST,
			SELECT,
			CONFIRM,
		}

		MODE 					m_Mode;
		/// <summary>
		/// Set only after Start has finished and waited a frame; until then Update returns at once
		/// and never touches m_SellList.
		/// </summary>
		bool					m_bStartEnd			= false;
		CFragmentSellList		m_SellList;
		/// <summary>
		/// These are static, so the getters return the components created by the latest Start call.
		/// </summary>
		static CFragmentSellSelect 	m_SellSelect;
		static CFragmentSellConfirm m_SellConfirm;
		
		static CSortDialog 	m_SortDialog;
		static CFilterDialog	m_FilterDialog;
		static COpusFilterDialog  	m_OpusDialog;
		
		public static CFragmentSellSelect GetSellSelect()
		{
			return m_SellSelect;
		}
		
		public static CFragmentSellConfirm GetSellConfirm()
		{
			return m_SellConfirm;
		}

		public static CSortDialog GetSortDialog()
		{
			return m_SortDialog;
		}

		public static CFilterDialog GetFilterDialog()
		{
			return m_FilterDialog;
		}

		public static COpusFilterDialog GetOpusDialog()
		{
			return m_OpusDialog;
		}

		/// <summary>
		/// Order matters: index 0 is the list, 1 the select dialog and 2 the confirm dialog, and
		/// Start attaches each controller by that position.
		/// </summary>
		List<GameObject> 		m_lstUI				= new List< GameObject >();

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Collecting first releases objects the screen dropped, so their assets count as
			// unused when UnloadUnusedAssets runs.
			System.GC.Collect();
			UnityEngine.Resources.UnloadUnusedAssets();
		}

		IEnumerator Start()
		{
			Scene scene = this.gameObject.scene;
            Scene sce = SceneManager.GetSceneByName(scene.name); 
			GameObject[] rootGameObjects = sce.GetRootGameObjects();

			Transform canvas = null;
			Transform dialog = null;

			// Both roots are required, because the safe-area lookups below dereference canvas and
			// dialog.
			for( int i = 0; i < rootGameObjects.Length; i++ ){
				if( rootGameObjects[i].name == "Canvas" ){
					canvas = rootGameObjects[i].transform;
				}else if( rootGameObjects[i].name == "Canvas_Dialog" ){
					dialog = rootGameObjects[i].transform;
					// ダイアログは一番前面に表示する
					CCanvasOrder.SetPriority( dialog, CCanvasOrder.EPriority.Home_Party_Setting_Act_Front );
				}
			}

			Transform safe_area_parent = canvas.Find( "SafeArea" );
			// The background is not added to m_lstUI, so it stays active and gets no controller.
			CResource.LoadPrefab( "BG_Filter.prefab", "BG_Filter", safe_area_parent, SelbeDex.UtDefine.EAssetBundleType.UI_Common );
			m_lstUI.Add( CResource.LoadPrefab( "fragment_sell_List.prefab", "fragment_sell_List", safe_area_parent, SelbeDex.UtDefine.EAssetBundleType.UI_Fragment) );

			// From here on, every prefab, including the sort and filter dialogs, goes under the
			// dialog canvas safe area.
			safe_area_parent = dialog.Find( "SafeArea" );
			m_lstUI.Add( CResource.LoadPrefab( "Window_Dialog_Fragment_Sell_Select.prefab", "Window_Dialog_Fragment_Sell_Select", safe_area_parent, SelbeDex.UtDefine.EAssetBundleType.UI_Fragment).gameObject );
			m_lstUI.Add( CResource.LoadPrefab( "Window_Dialog_Fragment_Sell_Confirm.prefab", "Window_Dialog_Fragment_Sell_Confirm", safe_area_parent, SelbeDex.UtDefine.EAssetBundleType.UI_Fragment).gameObject );

			// Everything is hidden before the controllers are attached, so nothing shows until its
			// Open call activates it.
			foreach( GameObject g in m_lstUI ){
				g.SetActive(false);
			}

			m_SellList = m_lstUI[0].AddComponent<CFragmentSellList>();
			m_SellList.Init( this, canvas );

			m_SellSelect = m_lstUI[1].AddComponent<CFragmentSellSelect>();
			m_SellSelect.Init( canvas );

			m_SellConfirm = m_lstUI[2].AddComponent<CFragmentSellConfirm>();
			m_SellConfirm.Init( canvas );

			GameObject obj = CResource.LoadPrefab( "Window_Dialog_Sort.prefab", "Window_Dialog_Sort", safe_area_parent, SelbeDex.UtDefine.EAssetBundleType.UI_Common).gameObject;
			obj.SetActive(false);
			m_SortDialog = obj.AddComponent<CSortDialog>();

			obj = CResource.LoadPrefab( "Window_Dialog_Filter.prefab", "Window_Dialog_Filter", safe_area_parent, SelbeDex.UtDefine.EAssetBundleType.UI_Common).gameObject;
			obj.SetActive(false);
			m_FilterDialog = obj.AddComponent<CFilterDialog>();
			
			obj = CResource.LoadPrefab( "Window_Dialog_Appearance_Title.prefab", "Window_Dialog_Appearance_Title", safe_area_parent, SelbeDex.UtDefine.EAssetBundleType.UI_Common).gameObject;
			obj.SetActive(false);
			m_OpusDialog = obj.AddComponent<COpusFilterDialog>();

			// Only the list opens at startup, and LIST is the mode Update handles.
			m_SellList.Open();
			m_Mode = MODE.LIST;

			yield return null;
			m_bStartEnd = true; 
		}

        void Update () 
		{
			if( !m_bStartEnd )
				return;
			
			switch (m_Mode)
			{
				case MODE.LIST:
					// Only an end by back acts; any other end leaves the mode as it is, and the
					// check repeats each frame.
					if(m_SellList.IsEnd())
					{
						// 終了した場合
						if (m_SellList.IsBack())
						{
							// ホームに全面戻る
							CHomeTop.SceneSetting();
						}
					}
				break;
			}
		}
	}
}
