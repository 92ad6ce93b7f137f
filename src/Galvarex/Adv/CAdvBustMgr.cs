/*
 * Keeps one bust manager per scene, which owns a list of CAdvBust portraits keyed by an integer
 * index. Each static entry point returns quietly when no instance exists and otherwise hands off
 * to a private twin, which finds busts by index and calls into CAdvBust. Opening a bust first
 * starts closing any bust with the same index, then appends a new one and re-ranks priorities so
 * the newcomer gets the highest value. Update drops busts whose m_bDelete is set before updating
 * the rest, so a closing bust stays in the list until it is flagged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Galvarex.Adv
{
	/*! アドベンチャー立ち絵操作クラス */
	public class CAdvBustMgr : MonoBehaviour {
		/// <summary>
		/// The first instance to wake is kept. Later ones destroy their own component in Awake, and
		/// OnDestroy clears this field only while it still points at itself.
		/// </summary>
		static private CAdvBustMgr	m_Instance = null;
		/// <summary>
		/// Holds open and closing busts alike, so more than one entry can share an index while an
		/// old one fades out. After each sort, list order follows m_Priority in ascending order.
		/// </summary>
		private List<CAdvBust>		m_BustList = new List<CAdvBust>();

		/*! 生成時 */
		void Awake() {
			if( m_Instance != null ) {
				// Destroy(this) removes only this component, not its GameObject.
				Destroy( this );
				return;
			}
			m_Instance = this;
		}

		/*! 破棄時 */
		void OnDestroy() {
			if( m_Instance == this ) m_Instance = null;
		}


		/*! アップデート */
		private void Update() {
			bool bEnd = false;
			// Removing from a list inside foreach would break the enumerator. So each pass removes
			// at most one flagged bust, breaks out and rescans, until a pass finds none.
			do {
				bEnd = false;
				foreach( CAdvBust adv in m_BustList ) {
					if( adv.m_bDelete == true ) {
						_RemoveBust( adv );
						bEnd = true;
						break;
					}
				}
			}
			while( bEnd == true );

			// Runs after the purge, so flagged busts get no further Update call.
			foreach( CAdvBust adv in m_BustList ) adv.Update();
		}

		/*! 立ち絵の表示 */
		static public void Open( int i_Index, string i_BustName, string i_Face, int i_Pos, int i_FadeTime ) {
			if( m_Instance == null ) return;

			m_Instance._Open( i_Index, i_BustName, i_Face, i_Pos, i_FadeTime );
		}

		/*! 立ち絵の表示 */
		static public void Open( int i_Index, string i_BustName, string i_Face, int i_Pos_X, int i_Pos_Y, int i_FadeTime ) {
			if( m_Instance == null ) return;

			m_Instance._Open( i_Index, i_BustName, i_Face, i_Pos_X, i_Pos_Y, i_FadeTime );
		}

		/*! 立ち絵の表示 */
		void _Open( int i_Index, string i_BustName, string i_Face, int i_Pos, int i_FadeTime ) {
			CAdv.ResourceLoadCount();

			// Starts closing any bust already at this index with the same fade time, so the old
			// and new portraits overlap during the fade.
			_Close( i_Index, i_FadeTime );

			CAdvBust	adv = new CAdvBust();
			m_BustList.Add( adv );

			adv.Open( this.transform, i_Index, i_BustName, i_Face, i_Pos, i_FadeTime );

			// Gives the new bust a priority above every other bust.
			_PrioritySort( adv );
		}

		/*! 立ち絵の表示 */
		void _Open( int i_Index, string i_BustName, string i_Face, int i_Pos_X, int i_Pos_Y, int i_FadeTime ) {
			CAdv.ResourceLoadCount();

			_Close( i_Index, i_FadeTime );

			CAdvBust	adv = new CAdvBust();
			m_BustList.Add( adv );

			adv.Open( this.transform, i_Index, i_BustName, i_Face, i_Pos_X, i_Pos_Y, i_FadeTime );

			_PrioritySort( adv );
		}

		/*! 立ち絵のディゾルブ表示 */
		static public void DissolveOpen( int i_Index, string i_BustName, string i_Face, int i_Pos, int i_FadeTime, int i_DissolveTime ) {
			if( m_Instance == null ) return;

			m_Instance._DissolveOpen( i_Index, i_BustName, i_Face, i_Pos, i_FadeTime, i_DissolveTime );
		}

		/*! 立ち絵のディゾルブ表示 */
		void _DissolveOpen( int i_Index, string i_BustName, string i_Face, int i_Pos, int i_FadeTime, int i_DissolveTime ) {
			CAdv.ResourceLoadCount();

			_Close( i_Index, i_FadeTime );

			CAdvBust	adv = new CAdvBust();
			m_BustList.Add( adv );

			adv.DissolveOpen( this.transform, i_Index, i_BustName, i_Face, i_Pos, i_FadeTime, i_DissolveTime );

			_PrioritySort( adv );
		}

		/*! 立ち絵の影だけえぐれて表示 */
		static public void FaceShadowOpen( int i_Index, string i_BustName, string i_Face, int i_Pos, int i_FadeTime ) {
			if( m_Instance == null ) return;

			m_Instance._FaceShadowOpen( i_Index, i_BustName, i_Face, i_Pos, i_FadeTime );
		}

		/*! 立ち絵の影だけえぐれて表示 */
		void _FaceShadowOpen( int i_Index, string i_BustName, string i_Face, int i_Pos, int i_FadeTime ) {
			CAdv.ResourceLoadCount();

			_Close( i_Index, i_FadeTime );

			CAdvBust	adv = new CAdvBust();
			m_BustList.Add( adv );

			adv.FaceShadowOpen( this.transform, i_Index, i_BustName, i_Face, i_Pos, i_FadeTime );

			_PrioritySort( adv );
		}

		/*! 立ち絵の非表示 */
		static public void Close( int i_Index, int i_FadeTime ) {
			if( m_Instance == null ) return;

			m_Instance._Close( i_Index, i_FadeTime );
		}

		/*! 立ち絵の非表示 */
		void _Close( int i_Index, int i_FadeTime ) {
			foreach( CAdvBust adv in m_BustList ) {
				// Busts already closing are skipped so their fade is not restarted. An index of -1
				// matches every bust.
				if( adv.m_bClosing == true ) continue;
				if( ( i_Index != -1 ) && ( i_Index != adv.m_Index ) ) continue;
				adv.Close( i_FadeTime );
			}
		}

		/*! アドベンチャー立ち絵のリムーブ */
		static public void RemoveBust( CAdvBust i_AdvBust ) {
			if( m_Instance == null ) return;

			m_Instance._RemoveBust( i_AdvBust );
		}

		/*! アドベンチャー立ち絵のリムーブ */
		void _RemoveBust( CAdvBust i_AdvBust ) {
			m_BustList.Remove( i_AdvBust );
		}

		/*! アドベンチャー立ち絵の取得 */
		static public CAdvBust GetBust( int i_Index ) {
			if( m_Instance == null ) return null;

			return m_Instance._GetBust( i_Index );
		}

		/*! アドベンチャー立ち絵の取得 */
		CAdvBust _GetBust( int i_Index ) {
			// Returns the first bust in list order with this index, even one that is still
			// closing, or null when none matches.
			return m_BustList.Find( ( CAdvBust a ) => i_Index == a.m_Index );
		}

		/*! 立ち絵に通信中画像を重ねるか */
		static public void SetTeleCom( int i_Index, bool i_On ) {
			if( m_Instance == null ) return;

			m_Instance._SetTeleCom( i_Index, i_On );
		}

		/*! 立ち絵に通信中画像を重ねるか */
		void _SetTeleCom( int i_Index, bool i_On ) {
			CAdvBust adv = _GetBust( i_Index );
			if( adv != null ) adv.SetTeleCom( i_On );
		}

		/*! 優先度順にソートだけする */
		void _PrioritySortOnly() {
			// Sorts ascending by m_Priority through SortBustPriority. List.Sort is not stable, so
			// busts with equal priority may swap places.
			System.Comparison<CAdvBust>	comparison = SortBustPriority;
			m_BustList.Sort( comparison );
		}

		/*! 指定したindexの配列順に優先度をソートしなおす */
		void _PrioritySort( int[] i_Index ) {
			_PrioritySortOnly();
			// Renumbers in steps of 10 by sorted position; three busts get 0, 10 and 20.
			for( int i = 0; i < m_BustList.Count; i++ ) m_BustList[i].m_Priority = i * 10;

			for( int i = 0; i < i_Index.Length; i++ ) {
				CAdvBust adv = GetBust( i_Index[i] );
				if( adv == null ) continue;
				// Listed indices are lifted above all others in array order. With three busts and
				// i_Index {5, 2}, bust 5 gets 30 and bust 2 gets 40, so the last listed ends up
				// highest.
				adv.m_Priority = ( m_BustList.Count + i ) * 10;
				// The shadow renderer's sorting order is set one step above its bust's priority.
				if( adv.m_ShadowRenderer != null ) adv.m_ShadowRenderer.sortingOrder = adv.m_Priority + 1;
			}
		}

		/*! 立ち絵の優先度の高い物を最前面に */
		void _PrioritySort( CAdvBust i_Bust ) {
			_PrioritySortOnly();
			for( int i = 0; i < m_BustList.Count; i++ ) m_BustList[i].m_Priority = i * 10;

			// One step above the highest renumbered value, e.g. 30 with three busts. The list
			// itself is not re-sorted until the next sort.
			i_Bust.m_Priority = ( m_BustList.Count ) * 10;
		}

		/*! リストのソート用 */
		int SortBustPriority( CAdvBust i_Data1, CAdvBust i_Data2 ) {
			// Negative when the first bust has the lower priority, so lower priorities sort first.
			return i_Data1.m_Priority - i_Data2.m_Priority;
		}

		/*! 話す人以外を暗くする */
		static public void SetTalkChara( int[] i_Index ) {
			if( m_Instance == null ) return;

			m_Instance._SetTalkChara( i_Index );
		}

		/*! 話す人以外を暗くする */
		void _SetTalkChara( int[] i_Index ) {
			// A first entry of -2 asks for the speaker list to be filled from the current busts.
			// After sorting, slot i of the caller's array is overwritten with the index of the
			// i-th bust, up to the array's length. Slots matching a closing bust keep their old
			// value.
			if( ( i_Index.Length >= 1 ) && ( i_Index[0] == -2 ) ) {
				_PrioritySortOnly();
				for( int i=0;i<m_BustList.Count;i++ ) {
					if( i >= i_Index.Length ) break;
					if( m_BustList[i].m_bClosing == true ) continue;
					i_Index[i] = m_BustList[i].m_Index;
				}
			}

			// Every bust is dimmed first, and the loop below then undims each bust whose index
			// appears in i_Index.
			foreach( CAdvBust adv in m_BustList ) adv.SetFilter( true );

			bool bPrioritySort = false;
			foreach( CAdvBust adv in m_BustList ) {
				foreach( int ind in i_Index ) {
					if( ind == adv.m_Index ) {
						adv.SetFilter( false );
						bPrioritySort = true;
					}
				}
			}

			// Re-ranking happens only when at least one listed index matched a bust.
			if( bPrioritySort == true ) _PrioritySort( i_Index );
		}

		/*! 表示位置の移動 */
		static public void Move( int i_Index, int i_Pos, int i_FadeTime, Ease i_EaseType ) {
			if( m_Instance == null ) return;

			m_Instance._Move( i_Index, i_Pos, i_FadeTime, i_EaseType );
		}

		/*! 表示位置の移動 */
		static public void Move( int i_Index, int i_PosX, int i_PosY, int i_FadeTime, Ease i_EaseType ) {
			if( m_Instance == null ) return;

			m_Instance._Move( i_Index, i_PosX, i_PosY, i_FadeTime, i_EaseType );
		}

		/*! 表示位置の移動 */
		void _Move( int i_Index, int i_Pos, int i_FadeTime, Ease i_EaseType ) {
			CAdvBust	adv = _GetBust( i_Index );
			if( adv != null ) {
				adv.Move( i_Pos, i_FadeTime, i_EaseType );
				// Moving a bust also gives it the top priority, and so does starting a shake.
				_PrioritySort( adv );
			}
		}

		/*! 表示位置の移動 */
		void _Move( int i_Index, int i_PosX, int i_PosY, int i_FadeTime, Ease i_EaseType ) {
			CAdvBust	adv = _GetBust( i_Index );
			if( adv != null ) {
				adv.Move( i_PosX, i_PosY, i_FadeTime, i_EaseType );
				_PrioritySort( adv );
			}
		}

		/*! 立ち絵揺れ開始 */
		static public void StartShake( int i_Index, int i_Strong, int i_Time, int i_Dir ) {
			if( m_Instance == null ) return;

			m_Instance._StartShake( i_Index, i_Strong, i_Time, i_Dir );
		}

		/*! 立ち絵揺れ開始 */
		void _StartShake( int i_Index, int i_Strong, int i_Time, int i_Dir ) {
			CAdvBust adv = _GetBust( i_Index );
			if( adv != null ) {
				adv.Shake( i_Strong, i_Time, i_Dir );
				_PrioritySort( adv );
			}
		}

		/*! 立ち絵震え停止 */
		static public void StopShake( int i_Index ) {
			if( m_Instance == null ) return;
			m_Instance._StopShake( i_Index );
		}

		/*! 立ち絵震え停止 */
		void _StopShake( int i_Index ) {
			CAdvBust adv = _GetBust( i_Index );
			// Stopping reuses Shake with strength 0 and time -1. Unlike StartShake, it leaves
			// priorities unchanged.
			if( adv != null ) adv.Shake( 0, -1, 0 );
		}

		/*! 色の変更 */
		static public void SetColor( int i_Index, Color i_color, float _duration ) {
			if( m_Instance == null ) return;
			// Splits the Color into components so both overloads share one path.
			m_Instance._SetColor( i_Index, i_color.r, i_color.g, i_color.b, i_color.a, _duration );
		}

		/*! 色の変更 */
		static public void SetColor( int i_Index, float _r, float _g, float _b, float _a, float _duration ) {
			if( m_Instance == null ) return;
			m_Instance._SetColor( i_Index, _r, _g, _b, _a, _duration );
		}

		/*! 色の変更 */
		void _SetColor( int i_Index, float _r, float _g, float _b, float _a, float _duration ) {
			CAdvBust adv = _GetBust( i_Index );
			if( adv != null ) {
				adv.SetColor( _r, _g, _b, _a, _duration );
			}
		}

		/*! 色リセット */
		static public void SetColorReset() {
			if( m_Instance == null ) return;
			m_Instance._SetColorReset();
		}

		/*! 色リセット */
		void _SetColorReset() {
		}

		/*! 影の表示 */
		static public void FaceShadowOn( int i_Index ) {
			if( m_Instance == null ) return;
			m_Instance._FaceShadowOn( i_Index );
		}

		/*! 影の表示 */
		void _FaceShadowOn( int i_Index ) {
			CAdvBust adv = _GetBust( i_Index );
			if( adv != null ) adv.SetFaceShadow( 0 );
		}


		/*! 影のフェード */
		static public void FaceShadowFade( int i_Index, float i_a1, float i_a2, float i_time ) {
			if( m_Instance == null ) return;
			m_Instance._FaceShadowFade( i_Index, i_a1, i_a2, i_time );
		}

		/*! 影のフェード */
		void _FaceShadowFade( int i_Index, float i_a1, float i_a2, float i_time ) {
			CAdvBust adv = _GetBust( i_Index );
			if( adv != null ) adv.FaceShadowFade( i_a1, i_a2, i_time );
		}

		/*! 立ち絵差分再読み込み */
		static public void BustUpdate( int i_Index, string i_Face, int i_Pos, int i_FadeTime ) {
			if( m_Instance == null ) return;
			m_Instance._BustUpdate( i_Index, i_Face, i_Pos, i_FadeTime );
		}

		/*! 立ち絵差分再読み込み */
		void _BustUpdate( int i_Index, string i_Face, int i_Pos, int i_FadeTime ) {
			// Rebuilds a bust at the same index with a new face. The old bust supplies the name,
			// material and shadow mode, plus either its locked color or its telecom overlay.
			// Nothing happens when no bust has this index.
			CAdvBust GetAdvBust = _GetBust( i_Index );
			if( GetAdvBust == null ) return;

			// The old bust closes with fade time 0 while the new one fades in over i_FadeTime.
			_Close( i_Index, 0 );

			CAdvBust	adv = new CAdvBust();
			m_BustList.Add( adv );
			if( GetAdvBust.m_bFaceShadowPlay == true ) adv.FaceShadowOpen( this.transform, i_Index, GetAdvBust.m_bustName, i_Face, i_Pos, i_FadeTime );
			else adv.Open( this.transform, i_Index, GetAdvBust.m_bustName, i_Face, i_Pos, i_FadeTime );
			adv.SetMaterial( GetAdvBust.GetMaterial());
			// A locked color is copied from the old image and takes precedence. The telecom
			// overlay carries over only when the color is not locked.
			if( GetAdvBust.m_isLockColor ) adv.SetColor( GetAdvBust.m_BustImg.color.r, GetAdvBust.m_BustImg.color.g, GetAdvBust.m_BustImg.color.b, GetAdvBust.m_BustImg.color.a );
			else if( GetAdvBust.m_bTeleComPlay ) adv.SetTeleCom( true );

			_PrioritySort( adv );
		}

		/*! アドベンチャー立ち絵の拡縮 */
		static public void SetScale( int i_Index, float _scale, float _duration ) {
			if( m_Instance == null ) return;
			m_Instance._SetScale( i_Index, _scale, _duration );
		}

		/*! アドベンチャー立ち絵の拡縮 */
		void _SetScale( int i_Index, float _scale, float _duration ) {
			CAdvBust	adv = _GetBust( i_Index );
			if( adv != null ) {
				adv.SetScale( _scale, _duration );
			}
		}

		/*! 立ち絵の差分変更 */
		static public void SetMaterial( int i_Index, string i_MaterialName ) {
			if( m_Instance == null ) return;
			m_Instance._SetMaterial( i_Index, i_MaterialName );
		}

		/*! アドベンチャー立ち絵の差分変更 */
		void _SetMaterial( int i_Index, string i_MaterialName ) {
			CAdvBust	adv = _GetBust( i_Index );
			if( adv != null ) {
				adv.SetMaterial( i_MaterialName );
			}
		}

		/*! 選択肢シルエット対策 */
		static public void SetMonochrome( int i_Index, bool i_On ) {
			if( m_Instance == null ) return;
			m_Instance._SetMonochrome( i_Index, i_On );
		}

		/*! 選択肢シルエット対策 */
		void _SetMonochrome( int i_Index, bool i_On ) {
			CAdvBust GetAdvBust = _GetBust( i_Index );
			if( GetAdvBust != null ) GetAdvBust.SetMonochrome( i_On );
		}

		static public void AllMonochrome( int i_Index, bool i_On ) {
			if( m_Instance == null ) return;
			m_Instance._AllMonochrome( i_Index, i_On );
		}

		void _AllMonochrome( int i_Index, bool i_On ) {
			// With i_On true, every open bust except i_Index is switched to monochrome in place.
			// With false, those busts are collected and each is rebuilt as a fresh bust instead of
			// calling SetMonochrome(false).
			List<int> GetBustIndex = new List<int>();
			foreach( CAdvBust adv in m_BustList ) {
				if( adv.m_bClosing == true || i_Index == adv.m_Index ) continue;
				if( i_On == true ) {
					adv.SetMonochrome( i_On );
				} else {
					GetBustIndex.Add( adv.m_Index );
				}
			}

			for( int i=0;i<GetBustIndex.Count;++i ) {
				// i_Index is reused from here on as the index of the bust being rebuilt.
				i_Index = GetBustIndex[i];
				CAdvBust GetAdvBust = _GetBust( GetBustIndex[i] );
				if( GetAdvBust == null ) return;

				// The old bust closes with fade time 0, just before its replacement is added.
				_Close( i_Index, 0 );

				CAdvBust adv = new CAdvBust();
				m_BustList.Add( adv );
				// The rebuilt bust reuses name, face and position but opens with a fade time of
				// 1.
				if( GetAdvBust.m_bFaceShadowPlay == true ) adv.FaceShadowOpen( this.transform, i_Index, GetAdvBust.m_bustName, GetAdvBust.m_Face, GetAdvBust.m_CastPosX, 1 );
				else adv.Open( this.transform, i_Index, GetAdvBust.m_bustName, GetAdvBust.m_Face, 1, 1 );
				// A duration of 0 places the new bust at the old one's stored X and Y position at
				// once.
				adv.Move( GetAdvBust.m_CastPosX, GetAdvBust.m_CastPosY, 0, Ease.Linear );
				_PrioritySort( adv );
			}
		}
	}
}
