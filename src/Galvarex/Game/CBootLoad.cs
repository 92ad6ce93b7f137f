/*
 * Drives the boot load screen. A coroutine loads the asset list, then all master data, then
 * resident sounds, and then marks BootEnd. Update then deletes the BootLoad scene once and keeps
 * the bar showing combined progress. CGameManager waits for that deletion before switching to
 * Logo.
 */
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Galvarex.MD;

namespace Galvarex.Game
{
	public class CBootLoad : MonoBehaviour
	{

		public enum ESeq
		{
			None = 0,
			BootOBB,
			BootEnd,
		}

		[SerializeField] private Text m_LoadMsg;

		private CLoadingBar m_LoadingBar;
		private ESeq m_Seq = ESeq.None;



		private void Start ()
		{
			m_LoadingBar = transform.Find("SafeArea/Titl_Download_Bar").GetComponent<CLoadingBar>();

			StartCoroutine(BoolLoading());
			m_Seq = ESeq.None;
		}

		void Update ()
		{
			// シーケンス.
			switch( m_Seq )
			{
			case ESeq.BootEnd:		// 次の起動シーケンスへ.
				CScene.Del("BootLoad");
				m_Seq = ESeq.None;
				break;
			}

			// プログレスバー.
			if( m_Seq != ESeq.BootOBB )
			{
				// Bundle and master counts are summed: 3 of 10 bundles plus 5 of 20 masters shows
				// 8 of 30.
				m_LoadingBar.SetProgress(CResident.m_AssetBundleLoadedCount + CMasterData.GetInitializeLoadCount, CResident.m_AssetBundleLoadMax + CMasterData.GetInitializeLoadMax);
			}
		}



		//ロード.
		private IEnumerator BoolLoading()
		{
			yield return CResident.AssetLoad();	// Asset一覧の読み込み.


			yield return CMasterData.Initialize();	// 全マスター読み込み.


			CResident.LoadSound();	//常駐SE読み込み.



			//---
			m_Seq = ESeq.BootEnd;
		}
	}
}
