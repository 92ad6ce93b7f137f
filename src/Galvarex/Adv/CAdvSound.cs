/*
 * Wraps CSound for ADV scripts through one scene instance reached by static calls, which do
 * nothing when no instance exists. Every SE handle the instance starts is kept in a list so that a
 * volume change reaches all of them. Update prunes handles whose SE has stopped playing. BGM
 * always uses channel 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Galvarex.Game;
using SelbeDex;

namespace Galvarex.Adv
{
    public class CAdvSound : MonoBehaviour
    {
        // シーングラフ上に存在するための
        static CAdvSound m_Instance = null;
        List<long> m_SeHandles = new List<long>();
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

        /// <summary>
        /// The list is created with the object, so an SE played before the first Update is kept.
        /// </summary>
        void Update()
        {
            for (int i = 0; i < m_SeHandles.Count; i++)
            {
                // Handles are removed once CSound reports them finished, which keeps later volume
                // changes from addressing dead handles.
                if (!CSound.IsPlayingSE(m_SeHandles[i]))
                {
                    m_SeHandles.RemoveAt(i);
                }
            }
        }

        public static void PlayBgm(int _bgmNo)
        {
            m_Instance?._PlayBgm(_bgmNo);
        }
        void _PlayBgm(int _bgmNo)
        {
            // A BGM number of -1 is the script's way to stop channel 0 instead of playing.
            if(_bgmNo == -1)
            {
                CSound.StopBGM(0);
            }
            else
            {
                CSound.PlayBGM(0, _bgmNo, 0, true, false);
            }
        }

		public static void PlaySe(int _seNo, bool _type)
		{
            m_Instance?._PlaySe(_seNo, _type);
		}
        void _PlaySe(int _seNo, bool _type)
        {
            // The handle returned by PlaySE is what lets _SeVolume reach this SE later.
            m_SeHandles.Add(CSound.PlaySE(_seNo, _type));
        }

        public static void StopSe(int _seNo)
        {
            m_Instance?._StopSe(_seNo);
        }
        void _StopSe(int _seNo)
        {
            // StopSE is given the SE number rather than a handle, so the tracked list is only
            // pruned by the next Update.
            CSound.StopSE(_seNo);
        }

        public static void SeVolume(int _volume, int _time)
        {
            m_Instance?._SeVolume(_volume,_time);
        }
        void _SeVolume(int _volume, int _time)
        {
            for (int i = 0; i < m_SeHandles.Count; i++)
            {
                // Volume arrives as a percentage and time is divided by 0.06; for example volume
                // 50 and time 30 give 0.5 and 500.
                CSound.SetVolumeSE(m_SeHandles[i], _volume / 100f, (int)(_time / 0.06f));
            }
        }
    }
}
