/*
 * Adventure scripts use static calls that forward to a single live component. Those calls spawn
 * particle or timeline prefabs through CAdvEffectPlayer, and they set screen-wide looks (negative,
 * monochrome, sepia, bloom, volume layer) on a post-processing profile. Each spawned effect is
 * recorded as a pair of a caller-chosen index and the player's handle, so scripts can stop it by
 * index. Update drops any pair whose handle the player no longer knows. Monochrome and sepia fades
 * are small state machines that Update advances from CPos1Move counters, and both write the same
 * mono setting. The post-processing calls use settings that Start fetches, so Start has to run
 * before them.
 */
using Galvarex.Game;
using SelbeDex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using DG.Tweening;
using UnityEngine.Rendering.PostProcessing;
using static SelbeDex.UtDefine;

namespace Galvarex.Adv
{
    public class CAdvEffectMgr : MonoBehaviour
    {
        /// <summary>
        /// Z given to every effect spawned by _Play, in the local space of this transform.
        /// </summary>
        const float Zpos = -10f;
        /// <summary>
        /// Local X offsets indexed by EPos: Left -600, Center 0, Right 600, CenterLeft -450,
        /// CenterRight 450. There is one entry for each EPos value below Max.
        /// </summary>
        readonly int[] PosAdjust = { -600, 0, 600, -450, 450 };
        Transform m_EffectTrans;
        Vector3 m_Position = Vector3.zero;
        /// <summary>
        /// The instance kept by Awake; every static entry point does nothing while this is null.
        /// </summary>
        static CAdvEffectMgr m_Instance = null;

        [SerializeField]
        GameObject m_PostEffectObj = null;

        /// <summary>
        /// Custom setting from the volume's shared profile. Its mono, nega and filter parameters
        /// are switched on through overrideState and blended through value.
        /// </summary>
        GalvarexChromaticAberration m_ChromaticAberrationSettings;
        /// <summary>
        /// Monochrome fade state: 0 idle, 1 fading toward full, 2 fading toward off. _Mono sets it;
        /// Update advances it and sets it back to 0 when the counter stops.
        /// </summary>
        int m_MonoSeq = 0;
        /// <summary>
        /// Sepia fade state, with the same meaning as m_MonoSeq, set by _Sepia.
        /// </summary>
        int m_SepiaSeq = 0;
        PostProcessProfile m_Profile;
        /// <summary>
        /// Effects started here that are still tracked; several entries may share one index.
        /// </summary>
        List<CEffect> m_PlayEffectList = new List<CEffect>();
        /// <summary>
        /// Fade counter whose position is the current monochrome strength, 0 for off and 1 for
        /// full; m_SepiaAlpha plays the same role for sepia.
        /// </summary>
        CPos1Move m_MonoAlpha = new CPos1Move();
        CPos1Move m_SepiaAlpha = new CPos1Move();
        /// <summary>
        /// Filter tint at full sepia strength; it is lerped from white by the sepia counter's
        /// position.
        /// </summary>
        Color m_SepiaColor = new Color(0.7169812f, 0.61852f, 0.4092204f, 1);

        /// <summary>
        /// 再生中エフェクト.
        /// </summary>
        class CEffect
        {
            /// <summary>
            /// Caller-chosen key that Stop looks up; it does not have to be unique.
            /// </summary>
            public int m_Index;
            /// <summary>
            /// Handle from CAdvEffectPlayer.Play, used to poll the effect and to stop it.
            /// </summary>
            public int m_Handle;
        }

        /// <summary>
        /// Fixed horizontal slots for Play; their numeric values index PosAdjust.
        /// </summary>
        enum EPos
        {
            Left = 0,           //左.
            Center,             //中央.
            Right,              //右.
            CenterLeft,         //中央左.
            CenterRight,        //中央右.
            Max,
        };

        /// <summary>
        /// Keeps the first instance. A later duplicate removes only its own component and leaves
        /// its GameObject in place.
        /// </summary>
        void Awake()
        {
            if (m_Instance != null)
            {
                Destroy(this);
                return;
            }

            m_Instance = this;
        }

        /// <summary>
        /// Clears the static reference only when the registered instance goes, so a rejected
        /// duplicate cannot null out the live one.
        /// </summary>
        void OnDestroy()
        {
            if (m_Instance == this)
            {
                m_Instance = null;
            }
        }

        /// <summary>
        /// In simple adventure mode nothing is fetched, and Update returns early for the same
        /// check.
        /// </summary>
        void Start()
        {
            if (CAdv.IsSimpleAdv()) return;

            // sharedProfile is the profile asset itself, so the edits below reach every volume
            // that uses it.
            var profile = m_PostEffectObj.GetComponent<PostProcessVolume>().sharedProfile;
            m_ChromaticAberrationSettings = profile.GetSetting<GalvarexChromaticAberration>();
            // Starts with negative, monochrome and tint all disabled, whatever overrides the asset
            // was saved with.
            m_ChromaticAberrationSettings.mono.overrideState = false;
            m_ChromaticAberrationSettings.nega.overrideState = false;
            m_ChromaticAberrationSettings.filter.overrideState = false;

            // Bloom intensity starts at 0; _Bloom later tweens it from this value.
            m_Bloom = profile.GetSetting<Bloom>();
            m_Bloom.intensity.value = 0f;

            // Additive scenes skip opening the common effects archive but keep the settings
            // fetched above.
            if (CAdv.IsAddScene()) return;

            CAssetBundleMgr.Open("common_effects.arc", false, false, null);
        }

        void Update()
        {
            if (CAdv.IsSimpleAdv()) return;

            // Runs the player's auto-delete pass first, so effects that ended this frame are
            // already unregistered when IsPlay is checked below.
            CAdvEffectPlayer.Update();

            //エフェクト再生チェック.
            {
                int count = m_PlayEffectList.Count;
                int i = 0;
                // A manual index is used so entries can be removed in place, and i advances only
                // when nothing was removed. E.g. with two finished entries, removing at 0 shifts
                // the second to 0, i stays 0, it is removed too, count reaches 0 and the loop
                // ends.
                while (i < count)
                {
                    if (CAdvEffectPlayer.IsPlay(m_PlayEffectList[i].m_Handle) == false)
                    {
                        m_PlayEffectList.RemoveAt(i);
                        count--;
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            // Case 1 ends by snapping mono to exactly 1 with its override left on. Case 2 ends by
            // turning the mono override off and zeroing it.
            switch (m_MonoSeq)
            {
                case 1:
                    m_MonoAlpha.Update();
                    if (m_MonoAlpha.IsMove() == false)
                    {
                        m_ChromaticAberrationSettings.mono.value = 1f;
                        m_MonoSeq = 0;
                    }
                    else
                    {
                        m_ChromaticAberrationSettings.mono.value = m_MonoAlpha.GetPos();
                    }
                    break;
                case 2:
                    m_MonoAlpha.Update();
                    if (m_MonoAlpha.IsMove() == false)
                    {
                        m_ChromaticAberrationSettings.mono.overrideState = false;
                        m_ChromaticAberrationSettings.mono.value = 0f;
                        m_MonoSeq = 0;
                    }
                    else
                    {
                        m_ChromaticAberrationSettings.mono.value = m_MonoAlpha.GetPos();
                    }
                    break;
            }
            // This runs after the mono switch, so when both fades are active in one frame, the
            // sepia value is the one left in mono.
            switch (m_SepiaSeq)
            {
                case 1:
                    m_SepiaAlpha.Update();
                    if (m_SepiaAlpha.IsMove() == false)
                    {
                        m_ChromaticAberrationSettings.mono.value = 1f;
                        // Lerp at t = 1 is m_SepiaColor itself.
                        m_ChromaticAberrationSettings.filter.value = Color.Lerp(Color.white, m_SepiaColor, 1f);
                        m_SepiaSeq = 0;
                    }
                    else
                    {
                        var alpha = m_SepiaAlpha.GetPos();
                        m_ChromaticAberrationSettings.mono.value = alpha;
                        // E.g. alpha 0.5 gives a red channel of (1 + 0.7169812) / 2 ≈ 0.858,
                        // halfway between white and the tint.
                        m_ChromaticAberrationSettings.filter.value = Color.Lerp(Color.white, m_SepiaColor, alpha);
                    }
                    break;
                case 2:
                    m_SepiaAlpha.Update();
                    if (m_SepiaAlpha.IsMove() == false)
                    {
                        // At the end of the fade-out, both the mono and filter overrides go off,
                        // and the filter returns to white (Lerp at 0).
                        m_ChromaticAberrationSettings.mono.overrideState = false;
                        m_ChromaticAberrationSettings.mono.value = 0f;
                        m_ChromaticAberrationSettings.filter.overrideState = false;
                        m_ChromaticAberrationSettings.filter.value = Color.Lerp(Color.white, m_SepiaColor, 0f);
                        m_SepiaSeq = 0;
                    }
                    else
                    {
                        var alpha = m_SepiaAlpha.GetPos();
                        m_ChromaticAberrationSettings.mono.value = alpha;
                        m_ChromaticAberrationSettings.filter.value = Color.Lerp(Color.white, m_SepiaColor, alpha);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the earliest-added entry with that index, or null.
        /// </summary>
        CEffect GetEffect(int i_Index)
        {
            return m_PlayEffectList.Find(a => a.m_Index == i_Index);
        }

        /// <summary>
        /// エフェクト再生(位置=定位置).
        /// </summary>
        public static void Play(int i_Index, string i_EffectName, int i_Pos)
        {
            // Ignored when no manager instance exists.
            m_Instance?._Play(i_Index, i_EffectName, i_Pos);
        }

        /// <summary>
        /// エフェクト再生(位置=XY).
        /// </summary>
        public static void Play(int i_Index, string i_EffectName, int i_Pos_X, int i_Pos_Y)
        {
            m_Instance?._Play(i_Index, i_EffectName, i_Pos_X, i_Pos_Y);
        }

        /// <summary>
        /// エフェクト再生(位置=定位置).
        /// </summary>
        private void _Play(int i_Index, string i_EffectName, int i_Pos)
        {
            // The effect is spawned under this transform, so the positions below are relative to
            // the manager. A result of -1 means nothing was spawned, and nothing is recorded.
            int handle = CAdvEffectPlayer.Play(i_EffectName, this.transform);
            if (handle != -1)
            {
                var data = CAdvEffectPlayer.GetData(handle);

                // Puts the whole effect hierarchy on the AdvSprite layer.
                SelbeDex.CGameObjCtr.SetLayerRecursively(UtDefine.ELayer.AdvSprite, data.m_MainObj);

                m_EffectTrans = data.m_MainObj.transform;
                // Slots outside 0..4 fall back to Left. E.g. slot 4 (CenterRight) gives local
                // (450, 0, -10), and slot 7 gives (-600, 0, -10).
                if (0 > i_Pos || (int)EPos.Max <= i_Pos) i_Pos = (int)EPos.Left;
                m_EffectTrans.localPosition = new Vector3(PosAdjust[i_Pos], 0f, Zpos);
                // Both fields are overwritten on every play, so they describe only the most recent
                // effect.
                m_Position = m_EffectTrans.localPosition;
                var effect = new CEffect();
                effect.m_Index = i_Index;
                effect.m_Handle = handle;
                m_PlayEffectList.Add(effect);
            }
        }

        /// <summary>
        /// エフェクト再生(位置=XY).
        /// </summary>
        private void _Play(int i_Index, string i_EffectName, int i_Pos_X, int i_Pos_Y)
        {
            int handle = CAdvEffectPlayer.Play(i_EffectName, this.transform);
            if (handle != -1)
            {
                var data = CAdvEffectPlayer.GetData(handle);

                SelbeDex.CGameObjCtr.SetLayerRecursively(UtDefine.ELayer.AdvSprite, data.m_MainObj);

                m_EffectTrans = data.m_MainObj.transform;
                // X and Y are used as given, in the same local units as PosAdjust; only Z is
                // fixed.
                m_EffectTrans.localPosition = new Vector3(i_Pos_X, i_Pos_Y, Zpos);
                m_Position = m_EffectTrans.localPosition;
                var effect = new CEffect();
                effect.m_Index = i_Index;
                effect.m_Handle = handle;
                m_PlayEffectList.Add(effect);
            }
        }

        /// <summary>
        /// エフェクト停止.
        /// </summary>
        public static void Stop(int i_Index)
        {
            m_Instance?._Stop(i_Index);
        }

        /// <summary>
        /// エフェクト停止.
        /// </summary>
        private void _Stop(int i_Index)
        {
            // With duplicate indices, only the earliest entry's effect is stopped. The entry
            // itself stays in m_PlayEffectList until Update finds its handle gone.
            var effect = GetEffect(i_Index);
            if (effect != null) CAdvEffectPlayer.Stop(effect.m_Handle);
        }

        /// <summary>
        /// 色反転.
        /// </summary>
        public static void Nega(bool i_On)
        {
            m_Instance?._Nega(i_On);
        }

        /// <summary>
        /// 色反転.
        /// </summary>
        private void _Nega(bool i_On)
        {
            // Only the override switch changes; the negative strength is whatever value the
            // profile holds.
            m_ChromaticAberrationSettings.nega.overrideState = i_On;
        }

        /// <summary>
        /// 白黒.
        /// </summary>
        public static void Mono(bool i_On, int i_FadeTime)
        {
            m_Instance?._Mono(i_On, i_FadeTime);
        }

        /// <summary>
        /// i_FadeTime is passed to CPos1Move.Move unchanged, and 0 means an instant switch. A fade
        /// sets m_MonoSeq, and Update finishes it.
        /// </summary>
        void _Mono(bool i_On, int i_FadeTime)
        {
            if (i_On)
            {
                m_ChromaticAberrationSettings.mono.overrideState = true;
                if (i_FadeTime == 0)
                {
                    m_ChromaticAberrationSettings.mono.value = 1f;
                    m_MonoSeq = 0;
                }
                else
                {
                    // A fade-in always restarts from 0, whatever the current strength.
                    m_MonoAlpha.Init(0f);
                    m_MonoAlpha.Move(1f, i_FadeTime, CCounter.EType.Linear);
                    m_ChromaticAberrationSettings.mono.value = 0f;
                    m_MonoSeq = 1;
                }
            }
            else
            {
                if (i_FadeTime == 0)
                {
                    // Also resets the counter, so a later fade-out starts from 0.
                    m_MonoAlpha.Set(0f);
                    m_ChromaticAberrationSettings.mono.overrideState = false;
                    m_ChromaticAberrationSettings.mono.value = 0f;
                    m_MonoSeq = 0;
                }
                else
                {
                    // A fade-out starts only while the mono override is on. It moves from the
                    // counter's current position, not from mono.value.
                    if (m_ChromaticAberrationSettings.mono.overrideState == true)
                    {
                        m_MonoAlpha.Move(0f, i_FadeTime, CCounter.EType.Linear);
                        m_MonoSeq = 2;
                    }
                }
            }
        }

        /// <summary>
        /// セピア調.
        /// </summary>
        public static void Sepia(bool i_On, int i_FadeTime)
        {
            m_Instance?._Sepia(i_On, i_FadeTime);
        }

        /// <summary>
        /// Sepia is monochrome plus a tint: one counter drives both the mono strength and the
        /// filter's blend from white to sepia. The fade states mirror _Mono and are kept in
        /// m_SepiaSeq.
        /// </summary>
        void _Sepia(bool i_On, int i_FadeTime)
        {
            if (i_On)
            {
                m_ChromaticAberrationSettings.filter.overrideState = true;
                m_ChromaticAberrationSettings.mono.overrideState = true;
                if (i_FadeTime == 0)
                {
                    m_ChromaticAberrationSettings.mono.value = 1f;
                    m_ChromaticAberrationSettings.filter.value = Color.Lerp(Color.white, m_SepiaColor, 1f);
                    m_SepiaSeq = 0;
                }
                else
                {
                    // Mono and filter are both set to zero strength, so the first frame of the
                    // fade matches the counter.
                    m_SepiaAlpha.Init(0);
                    m_SepiaAlpha.Move(1f, i_FadeTime, CCounter.EType.Linear);
                    m_ChromaticAberrationSettings.mono.value = 0f;
                    m_ChromaticAberrationSettings.filter.value = Color.Lerp(Color.white, m_SepiaColor, 0f);
                    m_SepiaSeq = 1;
                }
            }
            else
            {
                // Instant off disables both overrides and zeroes mono; the filter value is left as
                // it was.
                if (i_FadeTime == 0)
                {
                    m_SepiaAlpha.Set(0f);
                    m_ChromaticAberrationSettings.filter.overrideState = false;
                    m_ChromaticAberrationSettings.mono.value = 0f;
                    m_ChromaticAberrationSettings.mono.overrideState = false;
                    m_SepiaSeq = 0;
                }
                else
                {
                    // This fade-out is gated on the filter override, which _Sepia turns on.
                    if (m_ChromaticAberrationSettings.filter.overrideState == true)
                    {
                        m_SepiaAlpha.Move(0f, i_FadeTime, CCounter.EType.Linear);
                        m_SepiaSeq = 2;
                    }
                }
            }
        }

        /// <summary>
        /// Bloom setting from the same profile, fetched in Start.
        /// </summary>
        Bloom m_Bloom;
        /// <summary>
        /// ブルーム
        /// </summary>
        public static void Bloom(float _intensity,float _duration)
        {
            m_Instance?._Bloom(_intensity,_duration);
        }
        void _Bloom(float _intensity, float _duration)
        {
            // Turns the intensity override on at first use; nothing here turns it off again.
            if (!m_Bloom.intensity.overrideState)
            {
                m_Bloom.intensity.overrideState = true;
            }

            // A DOTween tween from the current intensity to _intensity over _duration. Each call
            // starts its own tween from the value at that moment.
            DOTween.To(() => m_Bloom.intensity.value,
                n =>  m_Bloom.intensity.value = n,
                _intensity, _duration);            
        }
        /// <summary>
        /// ターゲットレイヤー
        /// </summary>
        public static void TargetLayer(LayerMask _layer)
        {
            m_Instance?._TargetLayer(_layer);
        }
        /// <summary>
        /// Looks up the PostProcessLayer on the post-effect object's parent on every call, then
        /// sets the layer mask it takes volumes from.
        /// </summary>
        void _TargetLayer(LayerMask _layer)
        {
            m_Layer = m_PostEffectObj.transform.parent.gameObject.GetComponent<PostProcessLayer>();
            m_Layer.volumeLayer = _layer;
        }
        /// <summary>
        /// Last layer component found by _TargetLayer.
        /// </summary>
        PostProcessLayer m_Layer;
    }
}
