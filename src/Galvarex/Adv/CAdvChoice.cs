/*
 * Drives the choice window. Start loads the window prefab once and prepares four answer slots.
 * Each slot's three labels expand a player-name tag and a hono function, and each slot is
 * registered as a button carrying its slot number. Add fills the next free slot and maps it to a
 * caller-chosen index, and Open shows the filled slots. A press records the index and slot, logs
 * the text and plays the press animation, then hides and clears the choices and sets m_bEndJudge,
 * which IsEndJudge and GetPushIndex expose.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Obdanor.Feature;
using DG.Tweening;
using SelbeDex;
using static SelbeDex.UtDefine;

namespace Galvarex.Adv
{
	/*! アドベンチャー選択肢クラス */
	public class CAdvChoice : MonoBehaviour {
		/// <summary>
		/// The first instance to wake is kept, and later duplicates destroy their own component.
		/// </summary>
		static private CAdvChoice	m_Instance = null;
		private CButtonCtr			m_BtnCtr = new CButtonCtr();
		/// <summary>
		/// m_IndexList[slot] holds the caller's choice index for that slot. Its count is the number
		/// of filled slots, at most DATA_MAX.
		/// </summary>
		private List<int>			m_IndexList = new List<int>();

		public class CData {
			public Transform				m_ContentTrans;
			public CTextMeshProExtension	m_ActiveTmpEx;
			public CTextMeshProExtension	m_NormalTmpEx;
			public CTextMeshProExtension	m_CoverTmpEx;
		}
		/// <summary>
		/// Slot data, filled in Start. The array size matches DATA_MAX.
		/// </summary>
		private CData[]						m_DataArray = new CData[4];
		private const int					DATA_MAX = 4;

		private const string				ChoiceBtnKey = "ChoiceBtnKey";

		[SerializeField]
		private Transform					m_SafeArea;
		private Transform					m_RootTrans;
		/// <summary>
		/// The caller's index of the pressed choice, while m_PushSlot holds the slot it sat in.
		/// </summary>
		private int							m_PushIndex = 0;
		private int							m_PushSlot = 0;
		/// <summary>
		/// Becomes true once the press animation and hiding have finished, and stays true until the
		/// next Open.
		/// </summary>
		private bool						m_bEndJudge = false;

		//-----------------------------------------------------------------
		/*! 押されたインデックスの取得 */
		public static int GetPushIndex() {
			// Without an instance this returns 0, the same value as a pressed choice whose index
			// is 0.
			if(!m_Instance) return 0;
			return m_Instance.m_PushIndex;
		}

		/*! エンドジャッジ */
		public static bool IsEndJudge() {
			if(!m_Instance) return false;
			return m_Instance.m_bEndJudge;
		}

		//-----------------------------------------------------------------
		void Awake() {
			if( m_Instance != null ) {
				Destroy( this );
				return;
			}
			m_Instance = this;
		}

		//-----------------------------------------------------------------
		void OnDestroy() {
			if( m_Instance == this ) m_Instance = null;
		}

		//-----------------------------------------------------------------
		void Start() {
			// In simple mode no prefab is loaded and no buttons are made, and Update also skips
			// the button controller.
			if( CAdv.IsSimpleAdv() ) return;

			Transform GetTrans = null;
			m_RootTrans = SelbeDex.CResource.LoadPrefabTrans( "Window_Select.prefab", "Window_Select", m_SafeArea, EAssetBundleType.UI_Adv );
			Galvarex.Game.CCanvasOrder.SetPriority( m_RootTrans, Galvarex.Game.CCanvasOrder.EPriority.Adv_Choice + Galvarex.Game.CGameWork.m_AdvPriority );

			for( int i = 0; i < DATA_MAX; i++ ) {
				m_DataArray[i] = new CData();
				// Child names are 1-based, so slot i uses Content_Select_Answer{i+1}.
				m_DataArray[i].m_ContentTrans = m_RootTrans.Find( string.Format( "Content_Select_Answer_List/Content_Select_Answer{0}", i + 1 ) );

				GetTrans = m_DataArray[i].m_ContentTrans.Find( "Btn_Active/Base_Active/Text_Active" );
				m_DataArray[i].m_ActiveTmpEx = GetTrans.gameObject.GetComponent<CTextMeshProExtension>();
				// The active, normal and cover labels each get the same player-name insert and
				// hono function.
				m_DataArray[i].m_ActiveTmpEx.AddInsertString( "name", CString.TagEscape( CAdvMes.GetPlayerName() ));
				m_DataArray[i].m_ActiveTmpEx.AddFuncString( "hono", CAdvMes.GetHonoFunc );

				GetTrans = m_DataArray[i].m_ContentTrans.Find( "Btn_Normal/Base_Normal/Text_Normal" );
				m_DataArray[i].m_NormalTmpEx = GetTrans.gameObject.GetComponent<CTextMeshProExtension>();
				m_DataArray[i].m_NormalTmpEx.AddInsertString( "name", CString.TagEscape( CAdvMes.GetPlayerName() ));
				m_DataArray[i].m_NormalTmpEx.AddFuncString( "hono", CAdvMes.GetHonoFunc );

				GetTrans = m_DataArray[i].m_ContentTrans.Find( "Btn_Normal_Cover/Base_Normal/Text_Normal" );
				m_DataArray[i].m_CoverTmpEx = GetTrans.gameObject.GetComponent<CTextMeshProExtension>();
				m_DataArray[i].m_CoverTmpEx.AddInsertString( "name", CString.TagEscape( CAdvMes.GetPlayerName() ));
				m_DataArray[i].m_CoverTmpEx.AddFuncString( "hono", CAdvMes.GetHonoFunc );

				// All slots start hidden until Open shows the filled ones.
				m_DataArray[i].m_ContentTrans.gameObject.SetActive( false );
			}

			m_BtnCtr.Initialize( CGameObjCtr.GetParentCanvasRectTransform( gameObject, true ));

			for( int i = 0; i < DATA_MAX; i++ ) {
				CButton btn = m_BtnCtr.AddButton( ChoiceBtnKey, m_DataArray[i].m_ContentTrans.gameObject, _PushButton );
				// _PushButton reads this stored slot number back to find the slot.
				btn.SetParamInt( i );
			}
		}

		//-----------------------------------------------------------------
		void Update() {
			if( CAdv.IsSimpleAdv() ) return;

			m_BtnCtr.Update();
		}

		//-----------------------------------------------------------------
		/*! クリアー */
		public void Clear() {
			m_IndexList.Clear();
			for( int i = 0; i < DATA_MAX; i++ ) m_DataArray[i].m_ContentTrans.gameObject.SetActive( false );
		}

		//-----------------------------------------------------------------
		/*! 追加 */
		static public void Add( int i_Index, string i_Message ) {
			if( m_Instance == null ) return;
			m_Instance._Add( i_Index, i_Message );
		}
		
		//-----------------------------------------------------------------
		/*! 追加 */
		public void _Add( int i_Index, string i_Message ) {
			// Pads the text with a space on each side before dash styling. The same text goes to
			// all three labels of the slot.
			i_Message = " " + i_Message + " ";
			i_Message = _MesCorrect( i_Message );
			// A fifth or later choice is dropped without any error.
			if( m_IndexList.Count < DATA_MAX ) {
				m_IndexList.Add( i_Index );
				int _Index = m_IndexList.Count - 1;
				m_DataArray[_Index].m_ActiveTmpEx.SetText( i_Message );
				m_DataArray[_Index].m_NormalTmpEx.SetText( i_Message );
				m_DataArray[_Index].m_CoverTmpEx.SetText( i_Message );
			}
		}

		//-----------------------------------------------------------------
		/*! 開く */
		static public void Open() {
			if( m_Instance == null ) return;
			m_Instance._Open();
		}

		//-----------------------------------------------------------------
		/*! 開く */
		public void _Open() {
			// Clearing the end flag lets the next press be accepted.
			m_bEndJudge = false;
			for( int i = 0; i < m_IndexList.Count; i++ ) {
				m_DataArray[i].m_ContentTrans.gameObject.SetActive( true );
				// Undoes the press animation's end state. The normal button and effect return to
				// full alpha, the cover's scale returns to 1 instantly and the cover is hidden.
				m_DataArray[i].m_ContentTrans.Find( "Btn_Normal" ).GetComponent<CanvasGroup>().alpha = 1;
				m_DataArray[i].m_ContentTrans.Find( "Eff_Add" ).GetComponent<CanvasGroup>().alpha = 1;
				m_DataArray[i].m_ContentTrans.Find( "Btn_Normal_Cover" ).DOScale( new Vector2( 1.0f, 1.0f ), 0 );
				m_DataArray[i].m_ContentTrans.Find( "Btn_Normal_Cover" ).GetComponent<CanvasGroup>().alpha = 0;
				m_BtnCtr.GetButton( m_DataArray[i].m_ContentTrans.gameObject ).PlayAnime( CBtnAnimeData.EAnimeType.Normal, false );
			}
		}

		//-----------------------------------------------------------------
		/*! 非表示 */
		static public void SetHidden( bool i_bSw ) {
			if( m_Instance == null ) return;
			m_Instance._SetHidden( i_bSw );
		}

		//-----------------------------------------------------------------
		/*! 非表示 */
		private void _SetHidden( bool i_bSw ) {
			m_RootTrans.gameObject.SetActive( !i_bSw );
		}

		//-----------------------------------------------------------------
		/*! ボタンが押された */
		private async void _PushButton( CButton i_Btn ) {
			// Ignores presses once a choice has finished, until the next Open. Touch is also
			// disabled while the animation plays.
			if( m_bEndJudge == true ) return;

			// 押されたボタンを判断
			int	GetIndex = i_Btn.GetParamInt();
			// Maps the pressed slot back to the caller's choice index.
			m_PushIndex = m_IndexList[GetIndex];
			m_PushSlot = GetIndex;
			CAdvLog.AddLogChoice(m_DataArray[GetIndex].m_ActiveTmpEx.GetText());

			// SE
			Game.CSound.PlaySE( 10000 );

			// 押下演出の終了待ち
			await Task.WhenAll(new Task[] {
				_PushDownAnim(),
			}); ;

			// 選択肢閉じる
			for( int i = 0; i < m_IndexList.Count; i++ ) m_DataArray[i].m_ContentTrans.gameObject.SetActive( false );
			m_IndexList.Clear();
			// Set last, after the animation and the hiding, so IsEndJudge turns true only once the
			// window is cleared.
			m_bEndJudge = true;
		}

		/*! 押下時アニメ */
		private async Task _PushDownAnim() {
			// Touch stays off for the 800 ms and 200 ms waits, which match the 0.8 s tweens and
			// the 0.2 s fades.
			m_BtnCtr.EnableTouch( false );
			for( int j = 0; j < m_IndexList.Count; j++ ) {
				// Slots are picked by m_PushSlot, the slot number of the pressed button.
				if( j != m_PushSlot ) {
					m_DataArray[j].m_ContentTrans.Find( "Btn_Normal" ).GetComponent<CanvasGroup>().DOFade( 0, 0.8f );
				}
			}
			// The pressed slot's cover grows to 1.2 over 0.8 s. It is shown at half alpha and
			// fades out between 0.5 s and 0.8 s.
			m_DataArray[m_PushSlot].m_ContentTrans.Find( "Btn_Normal_Cover" ).DOScale( new Vector2( 1.2f, 1.2f ), 0.8f ).SetEase( Ease.OutQuad );
			CanvasGroup anime = m_DataArray[m_PushSlot].m_ContentTrans.Find( "Btn_Normal_Cover" ).GetComponent<CanvasGroup>();
			anime.alpha = 0.5f;
			anime.DOFade( 0, 0.3f ).SetDelay( 0.5f ).SetEase( Ease.Linear );
			await Task.Delay( 800 );
			m_DataArray[m_PushSlot].m_ContentTrans.Find( "Btn_Normal" ).GetComponent<CanvasGroup>().DOFade( 0, 0.2f );
			m_DataArray[m_PushSlot].m_ContentTrans.Find( "Eff_Add" ).GetComponent<CanvasGroup>().DOFade( 0, 0.2f );
			await Task.Delay( 200 );
			m_BtnCtr.EnableTouch( true );
		}

		/*! メッセージ中の強制インデント対策 */
		string _MesCorrect( string _mes ) {
			// Turns escaped ampersands back into '&' before styling.
			_mes = _mes.Replace("&amp;", "&" );
			for( int i = 0; i != -1 || i > _mes.Length; i += 20 ) {
				int _t1 = _mes.IndexOf("―", i);
				if( _t1 == -1 ) break;
				i = _t1 + 1;
				for( ; i < _mes.Length; i++ ) { if( _mes[i] != '―' ) break; }
				if( i == -1 ) { _mes = _mes.Insert( _t1, "<style=Dash> " ); break; }
				// Each run of dashes is wrapped in a Dash style. The closing tag goes in after the
				// run first, so the run's start offset stays valid, and the opening tag goes in
				// before it. For example, 'a――b' becomes 'a<style=Dash> ――</style>b'.
				_mes = _mes.Insert( i, "</style>" );
				_mes = _mes.Insert( _t1, "<style=Dash> " );
			}
			return _mes;
		}
	}
}
