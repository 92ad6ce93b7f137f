/*
 * Shows the choice between recovering AP with stones or with an item. Init registers the three
 * buttons and sets the banner icons once. Open receives the caller's holdings, shows the stone
 * total and enables only the options the player can use. A button press stores STONE, ITEM or
 * CLOSE in m_Result and hides the dialog, and CAPRecovery polls IsEnd, IsStone and IsItem.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using SelbeDex;
using Obdanor.Feature;

using Galvarex.Game;
using Galvarex.MD;

namespace Galvarex.Home{
	public class CAPRecoveryDialog2 : CAssetBundleCollectorMonoBehaviour{
		private const string			m_strStoneBtn	= "Btn_AP_Recovery_FantasyStone";
		private const string			m_strItemBtn	= "Btn_AP_Recovery_Item";
		private const string			m_strCloseBtn	= "button_close";

		private CButtonCtr				m_BtnCtr		= new CButtonCtr();

		/// <summary>
		/// These are the holdings passed to Open; they decide which banner buttons are
		/// interactable.
		/// </summary>
		private bool					m_bStoneHave	= false;
		private bool					m_bItemHave		= false;

		private enum MODE{
			NONE	= 0,
			START,
			MAIN,
		}

		private enum RESULT{
			NONE	= 0,
			STONE,
			ITEM,
			CLOSE,
		}

		private MODE					m_Mode;

		private	Transform				m_Canvas;

		private RESULT					m_Result;



		public bool	IsEnd()		{return	m_Result!=RESULT.NONE;}
		public bool	IsStone()	{return	m_Result==RESULT.STONE;}
		public bool	IsItem()	{return	m_Result==RESULT.ITEM;}



		public void	Init( Transform canvas)
		{
			m_Canvas	= canvas;
			m_BtnCtr.Initialize( m_Canvas.gameObject.GetComponent<RectTransform>() );

			GameObject	go = transform.Find("window/Btn_AP_Banner/Btn_AP_Recovery_FantasyStone").gameObject;
			// Both banner buttons use the Animation transition, and Open plays the Normal anime
			// only on the enabled ones.
			go.GetComponent<Button>().transition	= Selectable.Transition.Animation;

			m_BtnCtr.AddButton( m_strStoneBtn, go, _PushButton);

			go = transform.Find("window/Btn_AP_Banner/Btn_AP_Recovery_Item").gameObject;
			go.GetComponent<Button>().transition	= Selectable.Transition.Animation;

			m_BtnCtr.AddButton( m_strItemBtn, go, _PushButton);

			m_BtnCtr.AddButton( m_strCloseBtn, transform.Find("window/Btn/button_close").gameObject,  _PushButton )
					.SetAndroidBackKey( ()=>{ this._BackKey(); });

			{
				// The stone banner icon comes from the "f_stn_01" illusion stone data, and its
				// asset bundle is checked before use.
				DItemIllusionStoneData	ill_st	= DItemIllusionStone.GetData("f_stn_01");
				CheckOpenAssetBundle( ill_st.m_sIconImg+".arc" );

				Transform	trs	= transform.Find("window/Btn_AP_Banner/Btn_AP_Recovery_FantasyStone/Icon_Item_160x160");
				// With Icon_Item_160x160 the icon is built on that node; without it, only the
				// sprite on the Icon_AP_Recovery_Item path is replaced.
				if(trs != null)
				{
					CIconUtility.ChangeRewardToStone160x160( trs, ill_st, 0, 0);

					GameObject	go2 = trs.gameObject;
					go2.GetComponent<Animator>().enabled = false;

					go2 = trs.Find("Image/Img_Icon").gameObject;
					go2.SetActive(true);
					go2 = trs.Find("Image/ItemBox").gameObject;
					go2.SetActive(false);

					go2 = trs.Find("Possession_Count").gameObject;
					go2.SetActive(false);
				}else
				{
					// ICONだけ旧状態のもの
					transform.Find("window/Btn_AP_Banner/Btn_AP_Recovery_FantasyStone/Icon_AP_Recovery_Item/Image/Img_Icon").gameObject
						.GetComponent<Image>().sprite	= CResource.LoadSpriteCreate( "Item/" + ill_st.m_sIconImg + ".png",
																				SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f);
				}
			}
			{
				Transform	trs	= transform.Find("window/Btn_AP_Banner/Btn_AP_Recovery_Item/Icon_Item_160x160");
				// The item banner has no fallback, so without this node its icon is left as the
				// prefab has it.
				if(trs != null)
				{
					string					item_id	= "mat02010001";
					CheckOpenAssetBundle( item_id+".arc" );

					CIconUtility.ChangeRewardToItem160x160AsThumbnail( trs, item_id);

					GameObject	go2 = trs.gameObject;
					go2.GetComponent<Animator>().enabled = false;

					go2 = trs.Find("Image/Img_Icon").gameObject;
					go2.SetActive(true);
					go2 = trs.Find("Image/ItemBox").gameObject;
					go2.SetActive(false);

					go2 = trs.Find("Image/Img_Icon/Item/Base").gameObject;
					go2.GetComponent<Image>().sprite= CGameWork.GetSpriteAtlasParts( "CommonUI", "item_icon_001");
				}
			}

		}



		public void	Open( bool b_stone_have, bool b_item_have)
		{
			// 所持状況いれとく

			m_bStoneHave	= b_stone_have;
			m_bItemHave		= b_item_have;

			gameObject.SetActive(true);

			{
				string		path_to	= "window/Btn_AP_Banner/Btn_AP_Recovery_FantasyStone/Text_ItemTotal";
				// This is the same three-way stone sum that CAPRecovery compares with NEED_STONE.
				transform.Find(path_to).gameObject.GetComponent<TextMeshProUGUI>().text
					= CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_PaidStones + CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_GameStones);
			}

			m_Result	= RESULT.NONE;

			CSound.PlaySE(10004, false);



			{
				CButton	btn_stone	= m_BtnCtr.GetButton( m_strStoneBtn);
				// An option the player cannot pay for is made non-interactable and gets no Normal
				// anime.
				btn_stone.Interactable( m_bStoneHave);
				if(m_bStoneHave)
				{
					btn_stone.PlayAnime( CBtnAnimeData.EAnimeType.Normal);
				}
			}
			{
				CButton	btn_item	= m_BtnCtr.GetButton( m_strItemBtn);
				btn_item.Interactable( m_bItemHave);
				if(m_bItemHave)
				{
					btn_item.PlayAnime( CBtnAnimeData.EAnimeType.Normal);
				}
			}
			// The controller is updated once here and again by the START step of Update, then
			// every frame in MAIN.
			m_BtnCtr.Update();

			m_Mode		= MODE.START;
		}



		private void	Start()
		{
		}



		private void	Update()
		{
			// The START and MAIN states do the same work; before the first Open the mode is NONE
			// and buttons are not updated.
			switch(m_Mode)
			{
				case MODE.START:
				{
					m_BtnCtr.Update();
					m_Mode	= MODE.MAIN;
				}break;

				case MODE.MAIN:
				{
					m_BtnCtr.Update();
				}break;
			}
		}



		private void	_BackKey()
		{
			// 押印
			CSound.PlaySE(10001, false);
			// Hides the dialog as _PushButton does, so no later button press can change the result.
			m_Result	= RESULT.CLOSE;
			gameObject.SetActive(false);
		}



		private void	_PushButton( CButton i_Btn)
		{
			// Stone and item set the result here; close sets CLOSE and plays sound 10001 through
			// _BackKey.
			switch(i_Btn.m_Key)
			{
				case m_strStoneBtn:
				{
					m_Result	= RESULT.STONE;
				}break;

				case m_strItemBtn:
				{
					m_Result	= RESULT.ITEM;
				}break;

				case m_strCloseBtn:
				{
					_BackKey();
				}break;
			}
			gameObject.SetActive(false);
		}
	}
}
