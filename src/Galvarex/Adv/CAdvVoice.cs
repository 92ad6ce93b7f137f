/*
 * Plays ADV voice lines through CSound and shows a voice icon while one plays. Static wrappers
 * forward to the one instance, which keeps the handle of the last voice started and the cue sheet
 * from the last Load or pack-qualified ID. The pack and ID Play variants stop a voice that is
 * still playing before starting another, and the timed variant also runs a coroutine that stops
 * playback after a number of seconds. Update toggles the icon each frame to match IsPlaying; the
 * icon exists only after VoiceIconSet has run.
 */
using UnityEngine;
using Galvarex.Game;
using System.Collections;

namespace Galvarex.Adv
{
    public class CAdvVoice : MonoBehaviour
    {
        // シーングラフ上に存在するための
        static CAdvVoice m_Instance = null;
        void Awake()
        {
            if (m_Instance != null)
            {
                Destroy(this);
            }
            else
            {
                m_Instance = this;
            }
        }

        long m_handle;
        string m_pack;
        long m_cueSheet;
        IEnumerator m_playCoroutine = null; // 制限時間内ボイス再生

        void Start()
        {
            // The icon is created only in an enhanced ADV that has not ended and is not a
            // character-joining play.
            if (CAdv.m_IsEnhanceAdv && !CAdv.IsEnhanceAdvEnd() && CAdv.m_bCharaJoiningPlay == false)
                VoiceIconSet();

        }
        void Update()
        {
            _VoiceIconUpdate();
        }

        // ボイスファイルを読み込み、NowLoadingで使われるiOS負荷対策
        public static void Load(string _pack)
        {
            m_Instance?._Load(_pack);
        }

        void _Load(string _pack)
        {
            // The cue sheet is kept so that later single-part IDs can be played from it.
            m_cueSheet = CSound.LoadVoice(_pack);
        }

        public static void Play(string _pack, string _file)
        {
            m_Instance?._Play(_pack, _file);
        }
        void _Play(string _pack, string _file)
        {
            // 再生中再再生命令対策
            if (CSound.IsPlayingVoice(m_handle))
            {
                // Stop goes through the static instance, which is this component, and also cancels
                // any pending timed stop.
                Stop();
            }

            // The load result is not kept; this overload plays by pack name.
            CSound.LoadVoice(_pack);
            m_handle = CSound.PlayVoice(_pack, _file);
            CSound.SetVolumeVoice(m_handle, 1);
        }

        public static void Play(string _id)
        {
            m_Instance?._Play(_id);
        }
        void _Play(string _id)
        {
            // 再生中再再生命令対策
            if (CSound.IsPlayingVoice(m_handle))
            {
                Stop();
            }

            // An ID is either "file" or "pack:file"; for "a:b" pack a is loaded and becomes the
            // current cue sheet, and any parts after the second are ignored.
            string[] _IDArr = _id.Split(':');
            if(_IDArr.Length == 1)
            {
                m_handle = CSound.PlayVoice(m_cueSheet, _IDArr[0]);
                CSound.SetVolumeVoice(m_handle, 1);
            }
            else
            {
                m_cueSheet = CSound.LoadVoice(_IDArr[0]);
                m_handle = CSound.PlayVoice(m_cueSheet, _IDArr[1]);
                CSound.SetVolumeVoice(m_handle, 1);        
            }
        }

        public static void Play(string _pack, string _file, long _start, float _stop)
        {
            m_Instance?._Play(_pack, _file, _start, _stop);
        }
        void _Play(string _pack, string _file, long _start, float _stop)
        {
            // 再生中再再生命令対策
            if (CSound.IsPlayingVoice(m_handle))
            {
                Stop();
            }

            CSound.LoadVoice(_pack);
            m_handle = CSound.PlayVoice(_pack, _file, _start);
            // A timer still waiting from an earlier voice would otherwise stop this new one when
            // it fires.
            if (m_playCoroutine != null)
            {
                StopCoroutine(m_playCoroutine);
                m_playCoroutine = null;
            }
            m_playCoroutine = PlayUntillStopTime(_stop);
            StartCoroutine(m_playCoroutine);

            CSound.SetVolumeVoice(m_handle, 1);
        }

        IEnumerator PlayUntillStopTime(float _time)
        {
            // The stop time is in seconds of scaled game time.
            yield return new WaitForSeconds(_time);

            // The voice is stopped only if the current handle is still playing when the time runs
            // out.
            if (CSound.IsPlayingVoice(m_handle))
            {
                Stop();
            }
        }

        public static void Play()
        {
            m_Instance?._Play();
        }
        void _Play()
        {
            // Without a parameter nothing plays and the previous handle is kept.
            if (CAdv.m_Parameter == null)
            {
                return;
            }

            // This path starts a voice without stopping one already playing.
            m_handle = CGameVoice.Play(CAdv.m_Parameter, CAdv.m_VoiceCategory);
        }

        public static void Stop()
        {
            m_Instance?._Stop();
        }
        void _Stop()
        {
            // The timer is cancelled first so it cannot fire on a later voice.
            if (m_playCoroutine != null)
            {
                StopCoroutine(m_playCoroutine);
                m_playCoroutine = null;
            }
            CSound.StopVoice(m_handle);
            // The handle is unloaded right after stopping, so a stopped voice cannot be resumed.
            CSound.VoiceUnload(m_handle);
        }

        // ボイス再生中か否か
        public static bool IsPlaying()
        {
            // Returns false when no instance exists.
            return m_Instance != null && m_Instance._IsPlaying();
        }
        bool _IsPlaying()
        {
            return CSound.IsPlayingVoice(m_handle);
        }

        [SerializeField] Transform m_IconTrn;
        GameObject m_VoiceIcon;
        public static void VoiceIconSet()
        {
            // Unlike most wrappers this one is not null-conditional and requires a live instance.
            m_Instance._VoiceIconSet();
        }

        void _VoiceIconSet()
        {
            m_VoiceIcon = SelbeDex.CResource.LoadPrefab("Voice_Icon.prefab", "VoiceIcon", m_IconTrn, SelbeDex.UtDefine.EAssetBundleType.UI_Adv);
            // overrideSorting lets the icon's canvas take its own priority instead of its parent's
            // order.
            m_IconTrn.GetComponent<Canvas>().overrideSorting = true;
            CCanvasOrder.SetPriority(m_IconTrn.GetComponent<Canvas>(), CCanvasOrder.EPriority.Home_Menu_Base);

        }

        void _VoiceIconUpdate()
        {
            if (!m_VoiceIcon)
            {
                return;
            }
            if (IsPlaying())
            {
                // SetActive is called only when the state differs, which avoids repeated
                // activation each frame.
                if (m_VoiceIcon.activeInHierarchy == false)
                {
                    m_VoiceIcon.SetActive(true);
                }
            }
            else
            {
                if (m_VoiceIcon.activeInHierarchy == true)
                {
                    m_VoiceIcon.SetActive(false);
                }
            }
        }
    }
}
