/*
 * Runs a loading screen through a single registered instance: each static method forwards to the
 * instance set in Awake and does nothing, or returns false, when none is registered. Initialize
 * must run before the open, close, progress and tips methods, because they use the download object
 * and loading bar it looks up, and both are null until then. OpenNormal shuffles the tips for a
 * timing, keeps up to ten of them and shows the first. A tap on the tips area shows the next tip
 * only once the counter, raised each frame and each tap, has passed the threshold. OpenSimple
 * shows only the bar with the load text, and Close hides the whole object.
 */
namespace Galvarex.Game
{
	using TMPro;
	using DG.Tweening;
	using UnityEngine;
	using Obdanor.Feature;
	using SelbeDex;
	using Galvarex.MD;
	using System.Collections.Generic;
	using System.Collections;

	/// <summary>
	/// ロード中に表示するメニュー
	/// </summary>
    public class CNowLoading : MonoBehaviour
    {
		private static CNowLoading m_Instance;		// インスタンス

		/// <summary>
		/// Registered with the button controller in _Initialize for the tips tap area.
		/// </summary>
		private const string TapBtnKey = "TapBtnKey";   // タップボタンのキー
		/// <summary>
		/// Cap on tips kept per open: with 25 tips available only the first 10 of the shuffled
		/// order are kept, while with 4 tips all four are kept.
		/// </summary>
		private const int TipsDrawMax = 10;				// TIPS抽選の最大数
		/// <summary>
		/// The tap handler compares with greater-than, so the counter must reach 61 after the last
		/// tip change before a tap changes the tip.
		/// </summary>
		private const int TipsChangeOkTime = 60;		// TIPS抽選が可能になるまでのカウンター

		[SerializeField]
		private Transform m_Canvas;				// キャンバス
		private GameObject m_DownloadObj;		// ダウンロードオブジェクト
		private CLoadingBar m_LoadingBar;       // 進行度を示したメーターオブジェクト

		/// <summary>
		/// Index of the next tip to show, wrapped by modulo in SetTips.
		/// </summary>
		private int m_TipsIndex;				// TIPS表示番号
		private CButtonCtr m_BtnCtr = new CButtonCtr();	// ボタンコントローラー
		private List<CTips.CData> m_TipsList = new List<CTips.CData>();	// TIPSリスト
		/// <summary>
		/// Reset to zero in Start and in each SetTips; raised once per frame in Update and once per
		/// tap.
		/// </summary>
		private int m_TipsChangeCounter;		// TIPSを変更するためのカウンター

		/// <summary>
		/// インスタンスを取得する
		/// </summary>
		public static CNowLoading GetInstance() {
			return m_Instance;
		}

		// 宣言時の処理
		private void Awake() {
            // A second instance destroys only this component, not its GameObject, so the first one
            // stays registered.
            if (m_Instance != null) {
                Destroy(this);
                return;
            }

            m_Instance = this;
        }

		// 宣言が取られた時の処理
		void OnDestroy() {
			// Only the registered instance clears the static, so destroying a duplicate leaves the
			// first in place.
			if (m_Instance == this) {
				m_Instance = null;
			}
		}

		// 開始時の処理
        void Start()
        {
			CCanvasOrder.SetPriority(m_Canvas, CCanvasOrder.EPriority.NowLoading);	// 優先度設定
			m_TipsChangeCounter = 0;
        }

		// 更新
		void Update() {
			m_BtnCtr?.Update();
			m_TipsChangeCounter++;
		}

		// 初期化(登録されたインスタンスに内容の初期化をさせる)
		static public void Initialize()
        {
			m_Instance?._Initialize();	// インスタンスに内容の初期化をさせる
        }
		// 初期化の内容
		private void _Initialize(){
            // Hidden until one of the open methods runs; the child paths must exist, or the
            // lookups here throw.
            m_DownloadObj = transform.Find("Title_Download").gameObject;
            m_DownloadObj.SetActive(false);
			m_LoadingBar = m_DownloadObj.transform.Find("Titl_Download_ShipIcon/Titl_Download_Bar").GetComponent<CLoadingBar>();

			m_BtnCtr.Initialize(GetComponent<RectTransform>());
			// Only the press handler is supplied; the other handler slots are left null.
			m_BtnCtr.AddButton(TapBtnKey, m_DownloadObj.transform.Find("TipsTap").gameObject, _PushButton, null, null, null, null, null);
		}

		// 表示中かを取得
		static public bool IsOpen() {
			if (!m_Instance) {
				return false;
			}
			return m_Instance._IsOpen();
		}
		// 表示中かを取得する為の内容
		private bool _IsOpen() {
			// Unity's null check lets IsOpen return false before Initialize has run.
			if (!m_DownloadObj) {
				return false;
			}
			return m_DownloadObj.activeSelf;
		}

		// テキストをロード中に設定
		static public void SetTextLoading() {
			m_Instance?._SetTextLoading();
		}
		// テキストをロード中に設定の内容
		private void _SetTextLoading() {
			Transform l_Obj = m_DownloadObj.transform;
			l_Obj.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Text_LOAD").gameObject.SetActive(true);
			l_Obj.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Text_DL").gameObject.SetActive(false);
		}

		// 開く(ロード専用)
		static public void OpenSimple() {
			m_Instance?._OpenSimple();
		}
		// 開く(ロード専用)の内容
		private void _OpenSimple() {
			// Shows only the bar: the backdrop, tap area and effect children are hidden, and the
			// load text is chosen over the download text.
			if (!m_DownloadObj.activeSelf) {
				m_DownloadObj.SetActive(true);
			}
			Transform l_Obj = m_DownloadObj.transform;
			l_Obj.Find("Titl_Download_Base").gameObject.SetActive(false);
			l_Obj.Find("TipsTap").gameObject.SetActive(false);
			l_Obj.Find("Titl_Download_ShipIcon/Titl_Vfx_base").gameObject.SetActive(false);
			l_Obj.Find("Titl_Download_ShipIcon/Titl_Download_Bg_Mask_Right").gameObject.SetActive(false);
			l_Obj.Find("Titl_Download_ShipIcon/Loading_Ship_Flight").gameObject.SetActive(false);
			l_Obj.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Text_LOAD").gameObject.SetActive(true);
			l_Obj.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Text_DL").gameObject.SetActive(false);
			SetProgress(0, 100);
		}

		// 開く(通常)
		static public void OpenNormal(DGeneralTips.Timing i_Timing, bool download = false) {
			m_Instance?._OpenNormal(i_Timing, download);
		}
		// 開く(通常)の内容
		private void _OpenNormal(DGeneralTips.Timing i_Timing, bool download) {
			if (!m_DownloadObj.activeSelf) {
				m_DownloadObj.SetActive(true);
			}
			Transform l_Obj = m_DownloadObj.transform;
			l_Obj.Find("Titl_Download_Base").gameObject.SetActive(true);
			l_Obj.Find("TipsTap").gameObject.SetActive(true);
			l_Obj.Find("Titl_Download_ShipIcon/Titl_Vfx_base").gameObject.SetActive(true);
			l_Obj.Find("Titl_Download_ShipIcon/Titl_Download_Bg_Mask_Right").gameObject.SetActive(true);
			l_Obj.Find("Titl_Download_ShipIcon/Loading_Ship_Flight").gameObject.SetActive(true);

			// The download text wins when either the flag is set or the timing is dl; otherwise
			// the load text is shown.
			if (download || (i_Timing == DGeneralTips.Timing.dl)) {
				l_Obj.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Text_LOAD").gameObject.SetActive(false);
				l_Obj.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Text_DL").gameObject.SetActive(true);
			} else {
				l_Obj.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Text_LOAD").gameObject.SetActive(true);
				l_Obj.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Text_DL").gameObject.SetActive(false);
			}
			
			// Each open restarts the bar at 0 of 100.
			SetProgress(0, 100);

			m_TipsList.Clear();
			m_TipsIndex = 0;

			// TIPSリストの作成
			List<CTips.CData> l_TipsList = CTips.SetLocalData(i_Timing);	// TIPSデータを作成

			// ランダムでTIPSを取り出すためのリストを作成
			int[] l_IndexList = new int[l_TipsList.Count];
			// Identity indices 0..n-1, which are shuffled so the tip data itself is not reordered.
			for (int i = 0; i < l_IndexList.Length; i++) {
				l_IndexList[i] = i;
			}

			// TIPSのリストをFisher-Yatesアルゴリズムでシャッフル
			System.Random l_Random = new System.Random();
			int l_ListCount = l_IndexList.Length;
			// With 3 tips, the count drops to 2 and a pick from 0..2 is swapped into slot 2, then
			// to 1 and a pick from 0..1 is swapped into slot 1, and the loop stops.
			while (l_ListCount > 1) {
				l_ListCount--;
				int i = l_Random.Next(l_ListCount + 1);
				int l_Value = l_IndexList[i];
				l_IndexList[i] = l_IndexList[l_ListCount];
				l_IndexList[l_ListCount] = l_Value;
			}

			// Copies tips in the shuffled order until TipsDrawMax have been taken.
			int l_OkCount = 0;
			foreach (int item in l_IndexList) {
				m_TipsList.Add(l_TipsList[item]);
				l_OkCount++;
				if (l_OkCount >= TipsDrawMax) {
					break;
				}
            }

			// 最初の設定時にTIPS設定
			SetTips();
		}

		// 閉じる
		static public void Close() {
			m_Instance?._Close();
		}
		// 閉じるの内容
		private void _Close() {
			if (m_DownloadObj.activeSelf) {
				m_DownloadObj.SetActive(false);
			}
		}

		// 進行度の設定(インスタンス内呼ぶ用)
		static public void SetProgress(long i_NowValue, long i_MaxValue) {
			m_Instance?._SetProgress(i_NowValue, i_MaxValue);
		}
		// 進行度の設定
		public void _SetProgress(long i_NowValue, long i_MaxValue) {
			m_LoadingBar.SetProgress(i_NowValue, i_MaxValue);
		}

		// 進行度の設定(インスタンス内呼ぶ用)
		static public void SetProgress(float i_NowValue, float i_MaxValue) {
			m_Instance?._SetProgress(i_NowValue, i_MaxValue);
		}
		// 進行度の設定
		private void _SetProgress(float i_NowValue, float i_MaxValue) {
			m_LoadingBar.SetProgress(i_NowValue, i_MaxValue);
		}

		// 進行度の設定(インスタンス内呼ぶ用)
		static public void SetProgress(float i_Progress) {
			m_Instance?._SetProgress(i_Progress);
		}
		// 進行度の設定
		private void _SetProgress(float i_Progress) {
			m_LoadingBar.SetProgress(i_Progress);
		}

		// 進行度の設定(インスタンス内呼ぶ用)
		static public IEnumerator SetProgressCoroutine(float i_Progress) {
			// Unity runs the yielded enumerator as a nested coroutine, which sets the progress and
			// waits one frame; with no instance it yields null and only waits one frame.
			yield return m_Instance?._SetProgressCoroutine(i_Progress);
		}
		// 進行度の設定
		private IEnumerator _SetProgressCoroutine(float i_Progress) {
			m_LoadingBar.SetProgress(i_Progress);
			yield return null;
		}
		/// <summary>
		/// TIPSの変更
		/// </summary>
		private void SetTips() {
			// With an empty list the previous texts stay and the counter is not reset.
			if (m_TipsList.Count > 0) {
				m_DownloadObj.transform.Find("Titl_Download_Base/Titl_Download_TIPS/Title_Loading_TipsText/Text_TIPS").GetComponent<TextMeshProUGUI>().text = m_TipsList[m_TipsIndex].m_Title;
				m_DownloadObj.transform.Find("Titl_Download_Base/Titl_Download_TIPS/Title_Loading_TipsText/Text_Tips_Infomation").GetComponent<TextMeshProUGUI>().text = m_TipsList[m_TipsIndex].m_Text;
				// The index advances and wraps, so 3 tips show in the order 0, 1, 2, 0.
				m_TipsIndex++;
				m_TipsIndex %= m_TipsList.Count;
				m_TipsChangeCounter = 0;
			}
		}

		/// <summary>
		/// ボタンを押した
		/// </summary>
		/// <param name="i_Btn">来たボタン</param>
		private void _PushButton(CButton i_Btn) {

			// A tap also counts toward the threshold, so taps alone can reach it.
			m_TipsChangeCounter++;
			// With one tip or none, taps never replay the animation.
			if (m_TipsList.Count > 1) {
				if (m_TipsChangeCounter > CNowLoading.TipsChangeOkTime) {
					// Restarts the entry animation from time zero on layer 0 before the text is
					// swapped.
					m_DownloadObj.transform.Find("Titl_Download_Base/Titl_Download_TIPS/Title_Loading_TipsText").GetComponent<Animator>().Play("titl_loading_tips_in", 0, 0);
					SetTips();
				}
			}
		}
	}
}
