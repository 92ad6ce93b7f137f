/*
 * Prefab effects are loaded, started and tracked in a static list keyed by a rising integer
 * handle, and -1 is returned on failure. A prefab is playable when it has
 * PlayableDirectorExtensions on "timeline_root" or a ParticleSystem at "effect/eff01/root"; any
 * other shape is destroyed at once. With auto-delete on, Update destroys and unregisters entries
 * whose timeline or particles have finished, and Stop does the same on demand. IsPlay therefore
 * only reports whether a handle is still registered.
 */
using Galvarex.Adv;
using Galvarex.Game;
using SelbeDex;
using System.Collections.Generic;
using UnityEngine;
using static SelbeDex.UtDefine;
using static UnityEngine.ParticleSystem;

namespace Galvarex.Adv
{
    public class CAdvEffectPlayer
    {
        /// <summary>
        /// 再生情報.
        /// </summary>
        public class CData
        {
            /// <summary>
            /// Taken from m_HandleCounter, which is incremented first, so the first handle is 1.
            /// </summary>
            public int m_Handle;
            public GameObject m_MainObj;

            /// <summary>
            /// Particle root for particle entries and null for timeline entries; Update polls its
            /// ParticleSystem.
            /// </summary>
            public Transform m_RootTrans;

            public bool m_bTimeline;
            public PlayableDirectorExtensions m_PlayableDirectorEx;
        }
        /// <summary>
        /// Shared by every caller; entries stay until Update or Stop removes them.
        /// </summary>
        static List<CData> m_List = new List<CData>();
        static int m_HandleCounter = 0;

        /// <summary>
        /// ハンドルからデータ取得.
        /// </summary>
        public static CData GetData(int i_Handle)
        {
            return m_List.Find(a => a.m_Handle == i_Handle);
        }

        /// <summary>
        /// エフェクト再生.
        /// </summary>
        public static int Play(string i_EffName, Transform i_Parent, float i_Speed = 1f)
        {
            // A load failure returns -1 before anything is registered.
            var data = CResource.LoadPrefab($"AssetData_adv/{i_EffName}.prefab", i_EffName, i_Parent, EAssetBundleType.Effect);
            if (data == null)
            {
                return -1;
            }

            var handle = -1;
            var rootTrans = data.transform.Find("timeline_root");
            // Timeline prefabs are checked first; when "timeline_root" exists, the particle path
            // is not looked at.
            if (rootTrans)
            {
                //タイムライン.
                var playableDirector = rootTrans.GetComponent<PlayableDirectorExtensions>();
                if (playableDirector)
                {
                    m_HandleCounter++;
                    m_List.Add(new CData { m_Handle = m_HandleCounter, m_MainObj = data, m_RootTrans = null, m_bTimeline = true, m_PlayableDirectorEx = playableDirector });
                    // Timeline entries are started here, while particle entries get no Play call
                    // in this method.
                    playableDirector.Play();
                    handle = m_HandleCounter;
                }
                else
                {
                    GameObject.Destroy(data);
                }
            }
            else
            {
                rootTrans = data.transform.Find("effect/eff01/root");
                if(rootTrans)
                {
                    var particle = rootTrans.GetComponent<ParticleSystem>();
                    if (particle)
                    {
                        m_HandleCounter++;
                        m_List.Add(new CData { m_Handle = m_HandleCounter, m_MainObj = data, m_RootTrans = rootTrans, m_bTimeline = false, m_PlayableDirectorEx = null });
                        handle = m_HandleCounter;
                    }
                    else
                    {
                        GameObject.Destroy(data);
                    }
                    // Runs in both branches; with no particle, the null check in
                    // SetParticleSystemInfo makes it a no-op. i_Speed 1 keeps normal speed and 2
                    // doubles it.
                    SetParticleSystemInfo(particle, i_Speed);
                }
                else
                {
                    // 不要なエフェクトを破棄
                    GameObject.Destroy(data);
                }
            }
            return handle;
        }

        /// <summary>
        /// 再生中チェック.
        /// </summary>
        public static bool IsPlay(int i_Handle)
        {
            // True from Play until Update or Stop removes the entry.
            return (m_List.Find(a => a.m_Handle == i_Handle) != null);
        }

        /// <summary>
        /// 更新.
        /// </summary>
        public static void Update(bool i_bAutoDelete = true)
        {
            // When false, this pass removes nothing.
            if (i_bAutoDelete)
            {
                // Finished entries are gathered first and removed afterwards, because removing
                // from m_List inside the foreach would throw.
                List<CData> delList = new List<CData>();
                foreach (var data in m_List)
                {
                    if (data.m_bTimeline)
                    {
                        if (!data.m_PlayableDirectorEx.IsPlayEffect()) delList.Add(data);
                    }
                    else
                    {
                        // A particle entry whose root has been destroyed is neither checked nor
                        // removed here.
                        if (data.m_RootTrans)
                        {
                            // withChildren includes child systems, so the effect ends only when
                            // every system in the hierarchy has no live particles.
                            if (!data.m_RootTrans.GetComponent<ParticleSystem>().IsAlive(withChildren: true))
                            {
                                delList.Add(data);
                            }
                        }
                    }
                }
                foreach (var data in delList)
                {
                    GameObject.Destroy(data.m_MainObj);
                    m_List.Remove(data);
                }
            }
        }

        /// <summary>
        /// Recurses into direct children. A child without a ParticleSystem ends the descent, so
        /// systems below it keep their speed.
        /// </summary>
        public static void SetParticleSystemInfo(ParticleSystem i_ParticleSystem, float i_Speed)
        {
            if (i_ParticleSystem == null) return;

            // MainModule is a struct, but its setters write straight to the particle system, so no
            // copy back is needed.
            MainModule mainModule = i_ParticleSystem.main;
            mainModule.simulationSpeed = i_Speed;

            foreach (Transform child in i_ParticleSystem.transform)
            {
                SetParticleSystemInfo(child.GetComponent<ParticleSystem>(), i_Speed);
            }
        }

        /// <summary>
        /// エフェクト停止.
        /// </summary>
        public static void Stop(int i_Handle)
        {
            // Unknown handles are ignored. Unity destroys the object at the end of the frame,
            // while the entry is unregistered at once.
            var data = GetData(i_Handle);
            if (data != null)
            {
                GameObject.Destroy(data.m_MainObj);
                m_List.Remove(data);
            }
        }

    }
}
