/*
 * Shows the cannot-pay dialog with close and shop buttons, stores the choice in m_Result and hides
 * itself. CAPRecovery polls IsEnd, then IsClose or IsShop. Open resets the result to NONE each
 * time the dialog is shown.
 */
using UnityEngine;
using UnityEngine.UI;

using Obdanor.Feature;
using Galvarex.Game;

namespace Galvarex.Home{
	public class CAPRecoveryDialog1 : MonoBehaviour{
		private const string			m_strCloseBtn	= "button_close";
		private const string			m_strShopBtn	= "button_shop";

		private CButtonCtr				m_BtnCtr		= new CButtonCtr();

		private Transform				m_Canvas;

		private enum RESULT{
			NONE	= 0,
			CLOSE,
			SHOP,
		}

		private RESULT					m_Result;



		public bool	IsEnd()		{return	m_Result!=RESULT.NONE;}
		public bool	IsClose()	{return	m_Result==RESULT.CLOSE;}
		public bool	IsShop()	{return	m_Result==RESULT.SHOP;}



		public void	Init( Transform canvas)
		{
			m_Canvas	= canvas;
			m_BtnCtr.Initialize( m_Canvas.gameObject.GetComponent<RectTransform>() );
		}



		public void	Open()
		{
			m_Result	= RESULT.NONE;

			gameObject.SetActive(true);

			CSound.PlaySE(10004, false);
		}



		private void	Start()
		{
			// Buttons are registered in Start, which runs only once the object is first active, so
			// after Init has set up the controller and Open has run.
			m_BtnCtr.AddButton( m_strCloseBtn,	transform.Find("window/Btn/button_close").gameObject, _PushButton)
					.SetAndroidBackKey( ()=>{ this._BackKey(); });
			m_BtnCtr.AddButton( m_strShopBtn,	transform.Find("window/Btn/button_shop").gameObject,  _PushButton);
		}



		private void	Update()
		{
			m_BtnCtr.Update();
		}



		private void	_BackKey()
		{
			// 押印
			CSound.PlaySE(10004, false);

			m_Result	= RESULT.CLOSE;
			gameObject.SetActive(false);
		}



		private void	_PushButton( CButton i_Btn)
		{
			string	key = i_Btn.m_Key;
			// Close goes through _BackKey, giving the same sound and result as the Android back
			// key.
			if( key == m_strCloseBtn)
			{
				_BackKey();
			}else
			if( key == m_strShopBtn)
			{
				// 押印
				CSound.PlaySE(10000, false);

				m_Result	= RESULT.SHOP;
				gameObject.SetActive(false);
			}
		}
	}
}
