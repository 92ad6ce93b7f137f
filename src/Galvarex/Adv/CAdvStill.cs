/*
 * Shows a still picture prefab and animates it from ADV script commands through one scene
 * instance. Opening loads the prefab, caches its directors, mesh renderers and the
 * "timeline_root/bg_root" transform, and pauses the timelines one frame later until StillPlay
 * resumes them. Colour fades tint each renderer material with DOTween, while moves, shakes and
 * zoom act on the cached transform. Script offsets are divided by 50 to give local units and times
 * are frames at 60 per second. Update drives shakes from a base position and m_Pos, the current
 * offset. Start loads a window prefab under the safe area unless the ADV is in simple mode.
 */
using DG.Tweening;
using Galvarex.Game;
using SelbeDex;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Galvarex.Adv
{
    public class CAdvStill : MonoBehaviour
    {
        // シーングラフ上に存在するための
        static CAdvStill m_Instance = null;
        void Awake()
        {
            if (m_Instance != null)
            {
                // Only the component is destroyed; the first instance keeps receiving the static
                // calls.
                Destroy(this);
            }
            else
            {
                m_Instance = this;
            }
        }

        [SerializeField] Transform m_SafeArea;
        CanvasGroup m_Still_Canvas;
        Image m_Still_Image;
        GameObject m_prefab;

        // Start is called before the first frame update
        void Start()
        {
            if (CAdv.IsSimpleAdv())
                return;

            // The loaded window is not kept; it lives under m_SafeArea.
            CResource.LoadPrefab("Window_Still.prefab", "Window_Still", m_SafeArea, UtDefine.EAssetBundleType.UI_Adv);
        }

        private PlayableDirector[] m_directors;
        private MeshRenderer[] m_renderer;
        private Material[] m_materials;
        private Transform m_transform;

        public static void StillOpen(string _name)
        {
            m_Instance._StillOpen(_name);
        }
        void _StillOpen(string _name)
        {
            CAdvAssetBundle.OpenBustArc(_name + ".arc");
            // One still name selects the archive, the prefab file and the object name.
            m_prefab = CResource.LoadPrefab(_name+".prefab", _name, this.transform, UtDefine.EAssetBundleType.Bg);
            m_directors = m_prefab.transform.GetComponentsInChildren<PlayableDirector>();
            m_renderer = m_prefab.transform.GetComponentsInChildren<MeshRenderer>();
            m_transform = m_prefab.transform.Find("timeline_root/bg_root");
            // PosZ keeps the picture's starting world z as the base that zoom scales from.
            PosZ = m_transform.position.z;

            StartCoroutine("Pause");
        }

        IEnumerator Pause() // 逆シークするために1フレーム待ってからPause
        {
            yield return null;
            // Pausing every director freezes the still on its first frame until StillPlay resumes
            // it.
            foreach (var coa in m_directors)
            {
                coa.Pause();
            }
        }

        public static void StillPlay()
        {
            m_Instance._StillPlay();
        }
        void _StillPlay()
        {
            foreach (var coa in m_directors)
            {
                coa.Play();
            }
        }
        /// <summary>
        /// Moves and shakes call this first so the timelines are stopped before the tweens or
        /// Update position the picture.
        /// </summary>
        void _StillStop()
        {
            foreach (var coa in m_directors)
            {
                coa.Stop();
            }
        }

        public static void StillColor(Color i_color, float _duration)
        {
            // The components are passed unscaled and _StillColor divides them by 255, so this
            // overload expects a Color on a 0 to 255 scale.
            m_Instance._StillColor(i_color.r, i_color.g, i_color.b, i_color.a, _duration);

        }
        public static void StillColor(float _r, float _g, float _b, float _a, float _time)
        {
            m_Instance._StillColor(_r, _g, _b, _a, _time);
        }
        void _StillColor(float _r, float _g, float _b, float _a, float _time)
        {
            foreach(var coa in m_renderer)
            {
                if (coa.material)
                {
                    // Example: r 255 with time 30 fades red to 1.0 over 0.5 seconds; reading
                    // material gives each renderer its own material instance.
                    coa.material.DOColor(new Color(_r / 255f, _g / 255f, _b / 255f, _a / 255f), _time / 60f);
                }
            }
        }

        public static void StillClose()
        {
            m_Instance?._StillClose();
        }
        void _StillClose()
        {
            // A running shake ends with the picture it moves.
            m_isShake = false;
            // Clearing the offset here means Update does not restore the base position afterwards.
            m_Pos.Set(0, 0);
            Destroy(m_prefab);
        }

        public Vector2 m_Pos = Vector2.zero;

        public static void LocalMove(int i_PosX, int i_PosY, int i_FadeTime, Ease i_EaseType)
        {
            // Coordinates are negated, so a script move of (100, 0) over 60 frames shifts the
            // picture by -2 local x over one second.
            m_Instance?._LocalMove(-i_PosX, -i_PosY, i_FadeTime, i_EaseType);
        }
        void _LocalMove(int i_PosX, int i_PosY, int i_FadeTime, Ease i_EaseType)
        {
            // Ending the shake stops Update from overwriting localPosition while the tween runs.
            if (m_isShake)
            {
                m_isShake = false;
            }
            _StillStop();

            // INTERNAL_Custom is used as a marker for a two-stage ease-out and ease-in move that
            // splits the time and the offset in half.
            if(i_EaseType == Ease.INTERNAL_Custom) // リルーダウン
            {
                // Example: a negated x of -100 over 60 frames moves -1 in 0.5 seconds with an
                // ease-out, then another -1 after a 0.5 second delay with an ease-in, for -2 in
                // total.
                m_transform.DOLocalMove(new Vector2(i_PosX / 50f / 2, i_PosY / 50f / 2), i_FadeTime / 60f / 2 , false).SetEase(Ease.OutSine).SetRelative();
                m_transform.DOLocalMove(new Vector2(i_PosX / 50f / 2, i_PosY / 50f / 2), i_FadeTime / 60f / 2 , false).SetEase(Ease.InSine).SetDelay(i_FadeTime / 60f / 2).SetRelative();
                return;
            }

            // SetRelative adds the offset to the current local position instead of moving to it.
            m_transform.DOLocalMove(new Vector3(i_PosX / 50f, i_PosY / 50f, 0), i_FadeTime / 60f, false).SetEase(i_EaseType).SetRelative();
        }

        bool m_isShake;
        bool m_isLoop;
        Vector2 m_BeforeShakePos;
        float m_Strong;
        int m_Wait;
        enum EDir : int
        {
            Random,
            Side,
            Vertical
        };
        EDir m_Dir;
        public static void Shake(int i_Strong, int i_Time, int i_Dir)
        {
            m_Instance?._Shake(i_Strong, i_Time,i_Dir);
        }
        void _Shake(int i_Strong, int i_Time, int i_Dir)
        {
            _StillStop();
            // A time of -1 ends the shake, and Update then snaps the picture back to its base.
            if(i_Time == -1) // 揺れ戻し
            {
                m_isShake = false;
                return;
            }
            m_Wait = i_Time;
            m_Strong = i_Strong;
            m_Dir = (EDir)i_Dir;
            // The picture stands at its own place while no offset is applied; shakes offset from it.
            if (m_Pos == Vector2.zero)
            {
                // While a shake is active m_Pos is nonzero, so a new shake keeps the earlier base
                // instead of capturing a shaken position.
                m_BeforeShakePos = m_transform.localPosition;
            }
            m_isShake = true;
            m_isLoop = false;
            // A time of 0 makes the shake run until -1, a move or a close ends it.
            if(i_Time == 0)
            {
                m_isLoop = true;
            }

        }

        void Update()
        {
            if (CAdv.IsSimpleAdv())
                return;

            if (m_isShake)
			{
                if(m_Dir == EDir.Random || m_Dir == EDir.Side)
                {
                    // The offset is Rand of twice the strength minus the strength, centring the
                    // range on zero; a strength of 10 gives Rand(20) - 10, and after dividing by
                    // 50 at most 0.2 local units.
                    m_Pos.x = CGameManager.m_SysRand.Rand((uint)m_Strong * 2) - m_Strong;
                }
                else
                {
                    m_Pos.x = 0;
                }
                if (m_Dir == EDir.Random || m_Dir == EDir.Vertical)
                {
                    m_Pos.y = CGameManager.m_SysRand.Rand((uint)m_Strong * 2) - m_Strong;
                }
                else
                {
                    m_Pos.y = 0;
                }
                // z is kept so a shake never fights the zoom.
                m_transform.localPosition = new Vector3(m_BeforeShakePos.x + m_Pos.x / 50, m_BeforeShakePos.y + m_Pos.y / 50, m_transform.localPosition.z);
                if (!m_isLoop)
                {
                    // The wait counts Update calls, so a time of 30 lasts 30 frames, not seconds.
                    m_Wait--;
                    if(m_Wait <= 0)
                    {
                        m_isShake = false;
                    }
                }
            }
            else
            {
                // This runs once after a shake ends: the offset becomes zero and the picture
                // returns to its base.
                if (m_Pos != new Vector2(0, 0))
                {
                    m_Pos.Set(0, 0);
                    m_transform.localPosition = new Vector3(m_BeforeShakePos.x + m_Pos.x, m_BeforeShakePos.y + m_Pos.y, m_transform.localPosition.z);
                }
            }
        }

        float PosZ;

        /// <summary>
        /// Converts the magnification in percent into a factor, for example 100 becomes 0, 150
        /// becomes -0.5 and 200 becomes -1.
        /// </summary>
        public static void StillZoom(int i_Magnification, int i_Time)
        {
            m_Instance?._StillZoom(-(i_Magnification / 100f - 1), (i_Time/ 60f));
        }

        void _StillZoom(float i_Magnification, float i_Time)
        {
            // With a starting z of 0 the factor itself becomes the target z, since scaling zero
            // would never move.
            if(PosZ == 0)
            {
                m_transform.DOMoveZ(PosZ + (1 * i_Magnification), i_Time);
                return;
            }
            // Otherwise the start z is scaled: PosZ 10 at magnification 150 gives a factor of -0.5
            // and a target z of -5 over the converted time.
            m_transform.DOMoveZ(PosZ * (i_Magnification), i_Time);
        }
    }
}
