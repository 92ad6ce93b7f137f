/*
 * Plays a movie in a UI window loaded from a prefab, turning the border mask black while it plays
 * and white again when it ends or is stopped. Play shows the window and starts CMovie with a
 * callback that runs SetEnd. Stop runs SetEnd directly, and Exit destroys the window.
 */
using DG.Tweening;
using Galvarex.Battle;
using Galvarex.Game;
using SelbeDex;
using Obdanor.Feature;
using UnityEngine;
using UnityEngine.UI;
using static SelbeDex.UtDefine;

namespace Galvarex.Adv
{
    public class CAdvMovie : MonoBehaviour
    {
        /// <summary>
        /// Single instance taken by the first Awake; the forwarding methods do nothing without it.
        /// </summary>
        private static CAdvMovie m_Instance;

        [SerializeField]
        private Transform m_PlayTans;
        [SerializeField]
        private GameObject m_TapBtn;

        private GameObject m_prefab;

        /// <summary>
        /// Handle returned by CMovie.PlayUI, used to stop the movie and to query playback.
        /// </summary>
        long m_movieHundle;
        
        private void Awake()
        {
            if (m_Instance != null)
            {
                Destroy(this);
                return;
            }

            m_Instance = this;
        }

        /// <summary>
        /// The window is created hidden, with CCanvasFit added to it here.
        /// </summary>
        private void Start()
        {
            if (CAdv.IsSimpleAdv())
            {
                return;
            }

            m_prefab = CResource.LoadPrefab("Window_Movie.prefab", "Window_Movie", transform, EAssetBundleType.UI_Adv);
            m_PlayTans = m_prefab.transform.Find("Movie").GetComponent<RectTransform>();
            m_TapBtn = m_prefab.transform.Find("TapBtn").gameObject;

            m_prefab.AddComponent<CCanvasFit>();

            m_prefab.SetActive(false);
        }

        public static void Play(string i_FilePath,float i_Vol)
        {
            m_Instance?._Play(i_FilePath,i_Vol);
        }

        private void _Play(string i_FilePath,float i_Vol)
        {
            // A volume of exactly 1.0 is replaced by the master BGM volume times the option BGM
            // volume; any other value is passed on unchanged.
            if(i_Vol== 1.0f)
            {
                i_Vol = CSound.GetMasterVolumeBGM() * CSound.GetOptionVolumeBGM();
            }

            m_prefab.SetActive(true);
            BorderMask.SetBorderColor(Color.black);
            m_movieHundle = CMovie.PlayUI(i_FilePath, m_PlayTans, i_Vol, false
                                        ,null, ()=> 
                                        { 
                                            SetEnd(); 
                                        });
            CMovie.SetMatchSizeDraw(m_movieHundle);
        }

        public static void Stop()
        {
            m_Instance?._Stop();
        }

        private void _Stop()
        {
            SetEnd();
        }

        /// <summary>
        /// 動画再生中か
        /// </summary>
        public static bool isPlaying()
        {
            return CMovie.IsPlaying(m_Instance.m_movieHundle);
        }

        /// <summary>
        /// Shared end path for the PlayUI callback and Stop: stops the handle, hides the window and
        /// restores the white border.
        /// </summary>
        void SetEnd()
        {
            CMovie.Stop(m_movieHundle);
            m_prefab.SetActive(false);
            BorderMask.SetBorderColor(Color.white);
        }

        public static void Exit()
        {
            m_Instance?._Exit();
        }

        private void _Exit()
        {
            Destroy(m_prefab);
        }
    }
}
