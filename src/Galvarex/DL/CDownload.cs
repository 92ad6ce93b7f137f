/*
 * Runs the download screen. Start decides from the pending total size and item count whether the
 * opening movie plays. Update first deals with the movie: it fades in once the player reaches
 * Playing and lets a tap stop it. When the movie ends, or none plays, Update moves the progress
 * gauge onto the now-loading overlay. Only then does it step a small sequence that starts the
 * asset download and waits for it to finish or be cancelled. It then fades out to the home scene
 * or back to the title. The sizes and the master update list come from CDownloadData's static
 * state, which must be filled before this component starts.
 */
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Home;
using Galvarex.Network;

namespace Galvarex.DL
{
public class CDownload : MonoBehaviour
{
    /// <summary>
    /// Steps of the Update state machine; GoHome and ReturnTitle are resting states that are
    /// entered once the matching coroutine has been started.
    /// </summary>
    enum ESeq
    {
        None,
        Get_Asset_Start,
        Get_Asset,
        Get_Asset_Error,
        GoHome_Start,
        GoHome,
        ReturnTitle_Start,
        ReturnTitle,
    }

    private const string MoviePath = "Movie/opening.usm";
    private const int MasterDownloadLimitSize = 8192;
	/// <summary>
	/// Static so CDownloadData can set it before this scene starts; it is set true when the user
	/// confirms a download while master files are pending, and Start reads it to decide whether the
	/// master update list is queued.
	/// </summary>
	static public bool m_DownloadMaster = false;

    [SerializeField]
    private Transform m_Canvas;
    [SerializeField]
    private Transform m_MoveRootObj;

    private GameObject          m_DownloadObj;
    private Image               m_PercentGage;
    private TextMeshProUGUI     m_PercentText;
    private GameObject          m_DebugObj;
    private Text                m_DebugGageText;
    private Transform           m_DebugText;

    private List<(string, string)> m_MaseterDownloadFileList = new List<(string, string)>();

    private CAssetDownloader    m_AssetDownloader;
    private CInput              m_Input = new CInput();
    private CDialog             m_Dialog;
    private bool                m_MoviePlaying      = false;
    private long                m_MovieHandle;
    private long                m_MovieLoopCount;
    /// <summary>
    /// True while the screen is held under the instant black fade from Awake; cleared once the
    /// movie is playing or has stopped, or at once when no movie plays.
    /// </summary>
    private bool                m_MovieMask         = false;
    /// <summary>
    /// Set when no movie plays so that Update still runs the one-time gauge handover before the
    /// download sequence starts.
    /// </summary>
    private bool                m_MovieNone         = false;

    ESeq                        m_Seq               = ESeq.None;
    private int                 m_MasterUpdateCount = 0;

    //---------------------------------------
    //---------------------------------------
    void OnDestroy()
    {
        // Detaches the gauge from this scene's objects, since the downloader instance outlives
        // this component.
        m_AssetDownloader.SetGageParent(null, null, true);
    }

    //---------------------------------------
    //---------------------------------------
    void Awake()
    {
        CCanvasOrder.SetPriority(m_Canvas, CCanvasOrder.EPriority.Title_Main);

        m_DownloadObj = m_Canvas.Find("Title_Download").gameObject;
        m_PercentGage = m_DownloadObj.transform.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Base_Gauge/Gauge").GetComponent<Image>();
        m_PercentText = m_DownloadObj.transform.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Text_Percentage/Text_PercentageNumber").GetComponent<TextMeshProUGUI>();

        m_DebugObj = null;

        m_AssetDownloader = CAssetDownloader.Instance;
        // The gauge starts under this canvas's download object; Update later re-parents it to the
        // now-loading overlay.
        m_AssetDownloader.SetGageParent(m_DownloadObj, m_DebugObj);
        m_DownloadObj.transform.Find("Titl_Download_ShipIcon").gameObject.SetActive(false);
        // Black with zero duration hides everything at once, until Update decides to fade in.
        CFade.FadeOut(Color.black, 0.0f);
        m_MovieMask = true;
    }

    //---------------------------------------
    //---------------------------------------
    void Start()
    {
        m_DebugObj?.SetActive(true);
        m_DownloadObj.SetActive(true);

        int count = 0;
        if (m_DownloadMaster) {
            count = m_AssetDownloader.InsertMasterData(CDownloadData.m_MasterUpdateList);
            m_Seq = ESeq.Get_Asset_Start;
        } else {
            count = m_AssetDownloader.GetDownloadCount();
            m_Seq = ESeq.Get_Asset_Start;
        }

        // Example: a total of 6,291,456 bytes gives 6.0 MB and plays the movie; 3 MB with 25
        // queued items also plays it, because either limit is enough.
        double check_size_mb = CDownloadData.GetDownloadSize() / 1024.0 / 1024.0;

        if (check_size_mb >= 5.0 || count >= 20)
        {
            SetMovie();
            StartMovie();
        }
        else
        {
            // Without a movie, nothing waits for a fade-in, and m_MovieNone makes the next Update
            // perform the handover once.
            m_MovieMask = false;
            m_MovieNone = true;
        }

    }


    //---------------------------------------
    //---------------------------------------
    void Update()
    {
        // This block returns every frame while the movie gates the screen, so the switch below,
        // and with it the download start, only runs after the movie has ended or been skipped.
        if (m_MovieNone || m_MoviePlaying)
        {
            if (m_MovieMask)
            {
                // Keep waiting under the black fade while the player prepares, until it is Playing
                // or has stopped, then fade in over half a second.
                if (CMovie.IsPlaying(m_MovieHandle) && CMovie.GetStatus(m_MovieHandle) != CriMana.Player.Status.Playing)
                {
                    return;
                }
                CFade.FadeIn(new Color(0.0f, 0.0f, 0.0f, 1.0f), 0.5f);
                
                m_MovieMask = false;
            }

            // A tap only counts once the player reports Playing. Stopping clears m_MoviePlaying,
            // so the handover below runs in this same frame.
            if (m_MoviePlaying && CMovie.IsPlaying(m_MovieHandle))
            {
                if (CMovie.GetStatus(m_MovieHandle) == CriMana.Player.Status.Playing)
                {
                    if (m_Input.IsTouchStart())
                    {
                        m_MoviePlaying = false;
                        CMovie.Stop(m_MovieHandle);
                    }
                }
            }
            else
            {
                // The player stopped by itself, or no movie was started.
                m_MoviePlaying = false;
            }

            // Clears the fade, moves the gauge into CNowLoading's Title_Download object and opens
            // the tips overlay. This runs once, because both flags are false afterwards and later
            // frames fall through to the switch.
            if (!m_MoviePlaying)
            {
                m_MovieNone = false;
                CFade.FadeIn(new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.0f);
                GameObject gageParent = CNowLoading.GetInstance().transform.Find("Title_Download").gameObject;
                m_AssetDownloader.SetGageParent(gageParent, null);
                CNowLoading.OpenNormal(DGeneralTips.Timing.login, true);
                BorderMask.SetBorderColor(Color.white);
            }
            return;
        }
        switch (m_Seq)
        {
            case ESeq.Get_Asset_Start:
                // Clears the asset bundle cache before any transfer starts.
                DownloadAssetClose();
                // Nothing to fetch: the download version is saved and the screen goes straight
                // home.
                if (m_AssetDownloader.GetDownloadSize() == 0) {
                    CNetworkRequest.SaveDownloadVersion(false);
                    m_Seq = ESeq.GoHome_Start;
                    break;
                }
                m_AssetDownloader.StartDownloadAllMode(this.transform.Find("CanvasDebug"));
                m_Seq = ESeq.Get_Asset;
                break;

            case ESeq.Get_Asset:
                // A finished download that was cancelled returns to the title. Otherwise the
                // version is saved, so the next launch does not download the same data again.
                if (m_AssetDownloader.IsDone()) {
                    if (m_AssetDownloader.IsCancel())
                    {
                        m_Seq = ESeq.ReturnTitle_Start;
                        break;
                    }
                    CNetworkRequest.SaveDownloadVersion(false);
                    m_Seq = ESeq.GoHome_Start;
                }
                break;

            case ESeq.GoHome_Start:
                // m_Seq changes in the same frame, so the coroutine is not started a second time.
                StartCoroutine(GoHomeCoroutine());
                m_Seq = ESeq.GoHome;
                break;

            case ESeq.ReturnTitle_Start:
                CNowLoading.Close();
                StartCoroutine(ReturnTitleCoroutine());
                m_Seq = ESeq.ReturnTitle;
                break;
        }
    }

    //ダウンロード進捗表示
    void UpdateDownloadText(int i_NowDLCounter, List<(string,string)> i_FileInfo)
    {
        // Sums data size plus rounded size for the first i_NowDLCounter master entries and divides
        // by the whole download size to get a 0–1 fraction. Example: one entry of 1000 + 4096
        // against a total of 20384 gives 0.25, so the gauge shows 0.25 and the text "25.00".
        long total = 0;
        for (int i = 0; i < i_NowDLCounter; i++) {
            total += CDownloadData.m_MasterUpdateList[i].m_DataSize + CDownloadData.m_MasterUpdateList[i].m_FormatSize;
        }
        double sizePer = total / 1.0 / CDownloadData.GetDownloadSize();
        if (sizePer > 100.0)
        {
            sizePer = 100.0;
        }
        m_PercentGage.fillAmount = (float)sizePer;
        m_PercentText.text = (sizePer * 100.0).ToString("0.00");

    }

    void UpdateDebugText(int i_NowDLCounter ,List<(string, string)> i_FileInfo)
    {
    }

    //動画設定
    private void SetMovie()
    {
        // Hides the tips, line, ship and effect parts. The bar and the Movie object get child
        // canvases with orders 100 and 10, so the bar's order is above the movie's.
        m_DownloadObj.transform.Find("Titl_Download_Base/Titl_Download_TIPS").gameObject.SetActive(false);
        m_DownloadObj.transform.Find("Titl_Download_Base/Titl_Downroad_Line").gameObject.SetActive(false);
        m_DownloadObj.transform.Find("Titl_Download_ShipIcon/Loading_Ship_Flight").gameObject.SetActive(false);
        m_DownloadObj.transform.Find("Titl_Download_ShipIcon/Titl_Vfx_base").gameObject.SetActive(false);
        CGameObjCtr.AddChildCanvas(m_DownloadObj.transform.Find("Titl_Download_ShipIcon/Titl_Download_Bar").gameObject, 100, true);
        CGameObjCtr.AddChildCanvas(m_Canvas.transform.Find("Movie").gameObject, 10, true);
    }

    //動画再生
    private void StartMovie()
    {
        Transform destTrans = m_Canvas.transform.Find("Movie");

        // Volume is the master BGM level multiplied by the option BGM level.
        m_MovieHandle = CMovie.PlayUI(MoviePath, destTrans, CSound.GetMasterVolumeBGM() * CSound.GetOptionVolumeBGM(), false);
        CMovie.SetMatchSizeDraw(m_MovieHandle);
        // A negative handle means the movie did not start; m_MovieNone then stays true, so Update
        // still performs the handover.
        m_MoviePlaying = (m_MovieHandle >= 0);
        m_MovieNone = !m_MoviePlaying;
        BorderMask.SetBorderColor(Color.black);
    }

    //アセットダウンロードの後処理
    void DownloadAssetClose()
    {
        foreach (CAssetDownloader.DOWNLOAD dl in m_AssetDownloader.GetUpdateList())
        {
        }

        //---------------------------------------------------
        //ダウンロードしたアセットバンドル使用時に壊れてたらクリアする処理
        //---------------------------------------------------
        CAssetBundleMgr.CacheClear();
    }

    //ホーム画面にジャンプするコルーチン
    IEnumerator GoHomeCoroutine()
    {
        // Waits for the half-second fade to black to end before touching the gauge or the movie. A
        // movie that is still playing is stopped, with a further half second before the scene
        // changes.
        CFade.FadeOut(Color.black, 0.5f);
        yield return new WaitWhile(()=> { return !CFade.IsEnd(); });
        m_AssetDownloader.m_bGageAutoOff = true;

        if (m_MoviePlaying)
        {
            m_MoviePlaying = false;
            CMovie.Stop(m_MovieHandle);
            yield return new WaitForSeconds(0.5f);
        }

        CHome.SceneSetting(CHome.TransType.Title);
    }

    //タイトル画面に戻るコルーチン
    IEnumerator ReturnTitleCoroutine()
    {
        // Same fade and movie teardown as GoHomeCoroutine, but ends by switching the scene mode to
        // Title.
        CFade.FadeOut(Color.black, 0.5f);
        yield return new WaitWhile(() => { return !CFade.IsEnd(); });
        m_AssetDownloader.m_bGageAutoOff = true;

        if (m_MoviePlaying)
        {
            m_MoviePlaying = false;
            CMovie.Stop(m_MovieHandle);
            yield return new WaitForSeconds(0.5f);
        }

        CScene.SetMode("Title");
    }
}
}
