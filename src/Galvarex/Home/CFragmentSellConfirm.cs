/*
 * Confirmation window for the fragment sale. Init registers only the OK button with a button
 * controller and hides cancel. Open writes the player's coins and one item's capped count into the
 * window and shows it. Update drives the button controller every frame, and pressing OK sets the
 * end flag that callers poll through IsEnd and hides the window.
 */
namespace Galvarex.Home
{
	using UnityEngine;
	using UnityEngine.UI;

	using SelbeDex;	

	using Galvarex.Game;

	using Game = Galvarex.Game.CGameDefine;

	public class CFragmentSellConfirm : MonoBehaviour 
	{
		Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();
		const string m_strCancelBtn = "button_cancel";
		const string m_strOkBtn = "button_ok";
		bool m_bEnd = false;
		
		public bool IsEnd()
		{
			return m_bEnd;
		}

		public void Init( Transform canvas )
		{
			gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;

			m_BtnCtr.Initialize( canvas.gameObject.GetComponent< RectTransform >() );
			m_BtnCtr.AddButton(	m_strOkBtn,			transform.Find("window/Btn/button_ok").gameObject,			_PushButton, null, null, null, null, null );
			// Cancel is hidden and never registered, so OK is the only way to close the window.
			transform.Find("window/Btn/button_cancel").gameObject.SetActive(false);
		}

		public void Open()
		{
			transform.Find("window/Num_My_OP").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text 
				= SelbeDex.CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_Coins);
			
			CPossessionItem item_data = CGameWork.m_PossessionItems.Find(i => i.m_Data.m_sID == "mat03030001");
			// A missing item shows as 0.
			long count = (item_data == null) ? 0 : item_data.m_Count;
			long item_max = Galvarex.MD.DConstDef.GetData("player_exchg_possession_max").GetInteger( 999999 ); 
			// The count is capped by the configured maximum; for example, 1,200,000 held with a
			// maximum of 999,999 shows 999,999.
			count = (item_max < count ) ? item_max : count;
			transform.Find("window/Num_My_Cube").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text 
				= SelbeDex.CString.ChangeCommaNumberL(count);

			gameObject.SetActive(true);
			// Each Open clears the flag, so one window can be reused for several confirmations.
			m_bEnd = false;
		}

		void Start () 
		{
		}
        
        void Update () 
		{
			m_BtnCtr.Update();
        }


// ----------------------------
// keyがあたかもEnumのように扱われている
// ----------------------------
		void _PushButton( Obdanor.Feature.CButton i_Btn )
		{
			if( i_Btn.m_Key == m_strOkBtn )
			{
				m_bEnd = true;
				gameObject.SetActive(false);
			}
		}
		
	}
}
