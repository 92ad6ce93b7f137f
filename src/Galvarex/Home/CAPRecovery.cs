/*
 * Runs the AP recovery screen as a per-frame state machine over five dialog prefabs. Start finds
 * the scene's root Canvas, loads the dialogs under its SafeArea, and attaches and initialises one
 * dialog component to each before entering PLAYER_GETS. Update reads the player's stones and
 * items, then opens Dialog1 (cannot pay) or Dialog2 (choose stones or item). From there it opens
 * Dialog3 or Dialog4 and finally Dialog5 with the before and after AP. Each dialog reports back
 * only through its result queries, which Update polls every frame.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using SelbeDex;

using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;

namespace Galvarex.Home{
	public class CAPRecovery : MonoBehaviour{
		public enum CallType
		{
			None,
			CHomePlayer,
			SkipTichet,
		}

		private enum MODE{
			NONE = 0,
			PLAYER_GETS,
			DIALOG1,
			DIALOG2,
			DIALOG3,
			DIALOG4,
			DIALOG5,
			END,
		}

		/// <summary>
		/// Static, so it is shared across instances; cleared on destroy, in Finish and when leaving
		/// for the shop, and never set true in this class.
		/// </summary>
		public static bool m_bSceneLoaded = false;

		/// <summary>
		/// Start overwrites this from the "max_ap_cure" constant, passing 600 as the default.
		/// </summary>
		public static int AP_LIMIT = 600;
		public static int NEED_STONE = 5;

		private List<GameObject> m_lstDialog = new List<GameObject>();

		private MODE				m_Mode;				//!< ステートマシン

		private Transform			m_Canvas;
		private CAPRecoveryDialog1	m_Dialog1;
		private CAPRecoveryDialog2	m_Dialog2;
		private CAPRecoveryDialog3	m_Dialog3;
		private CAPRecoveryDialog4	m_Dialog4;
		private CAPRecoveryDialog5	m_Dialog5;

		private static CallType		m_CallType = CallType.None;

		private bool				m_bBattle;

		/// <summary>
		/// Start resets this to false; it becomes true only when the player closes Dialog1 or
		/// Dialog2 without recovering.
		/// </summary>
		public static bool			m_bNotRecovery;



		public static void SetCallType(CAPRecovery.CallType ct)
		{
			m_CallType = ct;
		}



		private void	OnDestroy()
		{
			m_bSceneLoaded	= false;
		}



		private void	Start()
		{
			AP_LIMIT	= (int)DConstDef.GetData("max_ap_cure").GetInteger(600L);

			// レンダーモードが変わっているのでカスタマイズして頑張って探す

			var loadedScene = gameObject.scene;
			Scene targetScene = SceneManager.GetSceneByName(loadedScene.name);
			GameObject[]	root_objs = targetScene.GetRootGameObjects();

			// If several root objects are named "Canvas", the last one found is used.
			for(var i=0; i<root_objs.Length; ++i)
			{
				if(root_objs[i].name == "Canvas")
				{
					m_Canvas	= root_objs[i].transform;
				}
			}
			CCanvasOrder.SetPriority( m_Canvas, CCanvasOrder.EPriority.Home_Menu_Btm);

			Transform	root = m_Canvas.Find("SafeArea");

			m_lstDialog.Add(CResource.LoadPrefab("Window_Dialg_AP_Recovery01.prefab",	"Window_Dialg_AP_Recovery01",	root,	SelbeDex.UtDefine.EAssetBundleType.UI_AP_Recovery ));
			m_lstDialog.Add(CResource.LoadPrefab("Window_Dialg_AP_Recovery02.prefab",	"Window_Dialg_AP_Recovery02",	root,	SelbeDex.UtDefine.EAssetBundleType.UI_AP_Recovery ));
			m_lstDialog.Add(CResource.LoadPrefab("Window_Dialg_AP_Recovery03.prefab",	"Window_Dialg_AP_Recovery03",	root,	SelbeDex.UtDefine.EAssetBundleType.UI_AP_Recovery ));
			m_lstDialog.Add(CResource.LoadPrefab("Window_Dialg_AP_Recovery04.prefab",	"Window_Dialg_AP_Recovery04",	root,	SelbeDex.UtDefine.EAssetBundleType.UI_AP_Recovery ));
			m_lstDialog.Add(CResource.LoadPrefab("Window_Dialg_AP_Recovery05.prefab",	"Window_Dialg_AP_Recovery05",	root,	SelbeDex.UtDefine.EAssetBundleType.UI_AP_Recovery ));

			// The prefabs are hidden before their components are added, so each dialog's Start
			// waits until Open activates it.
			foreach(var d in m_lstDialog)
			{
				d.SetActive(false);
			}

			{
				// Indexes 0 to 4 follow the load order of prefabs 01 to 05.
				m_Dialog1	= m_lstDialog[0].AddComponent<CAPRecoveryDialog1>();
				m_Dialog1.Init( m_Canvas );

				m_Dialog2	= m_lstDialog[1].AddComponent<CAPRecoveryDialog2>();
				m_Dialog2.Init( m_Canvas );

				m_Dialog3	= m_lstDialog[2].AddComponent<CAPRecoveryDialog3>();
				m_Dialog3.Init( m_Canvas );

				m_Dialog4	= m_lstDialog[3].AddComponent<CAPRecoveryDialog4>();
				m_Dialog4.Init( m_Canvas );

				m_Dialog5	= m_lstDialog[4].AddComponent<CAPRecoveryDialog5>();
				m_Dialog5.Init( m_Canvas );
			}

			Image	Bg_Blur	= root.Find("Bg_Blur").gameObject.GetComponent<Image>();
			// Bg_Blur loses its material and becomes a plain black overlay at 50% alpha.
			Bg_Blur.material= null;
			Bg_Blur.color	= new Color( 0.0f, 0.0f, 0.0f, 0.5f);

			m_bNotRecovery	= false;

			m_bBattle	= CScene.IsExist("Battle");

			m_Mode	= MODE.PLAYER_GETS;
		}



		private void	Update()
		{
			switch(m_Mode)
			{
				case MODE.PLAYER_GETS:
				{
					// Waits while a request is in flight so the holdings read below are current;
					// cancelling Dialog3 or Dialog4 also returns here.
					if(CNetworkRequest.isStatusConnecting)
					{
						break;
					}

					bool	b_stone_have	= false;
					{
						// Example: 2 paid + 1 extra + 2 game stones = 5, which meets NEED_STONE of
						// 5 and enables the stone option.
						int	ap_stone_have	= CGameWork.m_PlayerData.m_PaidStones + CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_GameStones;
						if(NEED_STONE <= ap_stone_have)
						{
							b_stone_have	= true;
						}
					}

					bool	b_item_have		= false;
					{
						foreach(var item in CGameWork.m_PossessionItems)
						{
							// Any owned item whose category starts with "ap_rcvr" counts; its
							// quantity is not checked.
							if(item.m_Data.m_sCategorySelect.StartsWith("ap_rcvr"))
							{
								b_item_have	= true;
								break;
							}
						}
					}

					if((b_stone_have == false)&&(b_item_have == false))
					{
						// 回復の料金が払えないことを通知
						m_Dialog1.Open();

						m_Mode	= MODE.DIALOG1;
					}else
					{
						// どちらか所持している時にはＡＰ回復手段の選択から始める

						m_Dialog2.Open( b_stone_have, b_item_have);

						m_Mode	= MODE.DIALOG2;
					}
				}break;

				case MODE.DIALOG1:
				{
					if(!m_Dialog1.IsEnd()){
						break;
					}
					if(m_Dialog1.IsClose())
					{
						Finish();
						CAPRecovery.m_bNotRecovery	= true;
					}else
					if(m_Dialog1.IsShop())
					{
						// This branch only requests the home mode change; m_Mode stays DIALOG1 and
						// the scene is not deleted here.
						m_bSceneLoaded	= false;
						CHomeMode.SetNextMode( CHomeMode.EMode.ShopBilling);
					}
				}break;

				case MODE.DIALOG2:
				{
					if(!m_Dialog2.IsEnd())
					{
						break;
					}

					// Dialog2 has no close query, so a result that is neither stone nor item is
					// handled as close.
					if(m_Dialog2.IsStone())
					{
						// 石でＡＰ回復へ
						m_Dialog3.Open();
						m_Mode	= MODE.DIALOG3;
					}else
					if(m_Dialog2.IsItem())
					{
						// アイテムでＡＰ回復へ
						m_Dialog4.Open();
						m_Mode	= MODE.DIALOG4;
					}else
					{
						// 終了
						Finish();
						CAPRecovery.m_bNotRecovery	= true;
					}
				}break;

				case MODE.DIALOG3:
				{
					// 石でＡＰ回復
					if(!m_Dialog3.IsEnd())
					{
						break;
					}

					if(m_Dialog3.IsCancel())
					{
						// Going back to PLAYER_GETS re-checks holdings, so the next dialog can be
						// Dialog1 if nothing is left.
						m_Mode	= MODE.PLAYER_GETS;
					}else
					if(m_Dialog3.IsRecovery())
					{
						m_Dialog5.Open( m_Dialog3.GetBeforeAP(), m_Dialog3.GetAfterAP());
						m_Mode	= MODE.DIALOG5;
					}
				}break;

				case MODE.DIALOG4:
				{
					// ＡＰ回復アイテムで回復
					if(!m_Dialog4.IsEnd())
					{
						break;
					}

					if(m_Dialog4.IsCancel())
					{
						// 途中全て反故
						m_Mode	= MODE.PLAYER_GETS;
					}else
					if(m_Dialog4.IsRecovery())
					{
						m_Dialog5.Open( m_Dialog4.GetBeforeAP(), m_Dialog4.GetAfterAP());
						m_Mode	= MODE.DIALOG5;
					}
				}break;

				case MODE.DIALOG5:
				{
					if(m_Dialog5.IsEnd())
					{
						Finish();
					}
				}break;

				default:
				{
				}break;
			}
		}



		private void	Finish()
		{
			// Setting END makes Update do nothing during any frames that pass before CScene.Del
			// removes "APRecovery".
			m_Mode	= MODE.END;
			m_bSceneLoaded	= false;
			CScene.Del("APRecovery");
		}
	}
}
