/*
 * Produces a per-frame screen shake offset that other code reads through GetPos. StartQuake sets
 * strength, a duration counted in Update calls and a direction. Each Update in the Main state
 * picks a new random offset until the count runs out or StopQuake is called; in None the offset is
 * zero.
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
    public class CAdvQuake : MonoBehaviour
    {
        private static CAdvQuake m_Instance;

        public Vector2 m_Pos = Vector2.zero;

        private ESeq m_Seq;
        private bool m_isLoop;
        private int m_Strong;
        private int m_Wait;
        private EDir m_Dir;

        private enum EDir
        {
            Random,
            Side,
            Vertical,
        }
        private enum ESeq
        {
            None,
            Main,
        }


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
        /// Clears the static reference only when this is the registered instance, so a destroyed
        /// duplicate leaves it in place.
        /// </summary>
        private void OnDestroy()
        {
            if(m_Instance == this)
            {
                m_Instance = null;
            }
        }

        private void Update()
        {
            switch(m_Seq)
            {
                case ESeq.None:
                    m_Pos.Set(0, 0);
                    break;

                case ESeq.Main:
                    // Random shakes both axes, Side only x and Vertical only y; a direction value
                    // outside the enum leaves both axes at zero.
                    if(m_Dir == EDir.Random || m_Dir == EDir.Side)
                    {
                        // The offset is Rand(2 × strength) minus strength, centred on zero; with
                        // strength 5, a result of 8 gives +3.
                        m_Pos.x = (int)CGameManager.m_SysRand.Rand((uint)(m_Strong * 2)) - m_Strong;
                    }
                    else
                    {
                        m_Pos.x = 0;
                    }
                    if (m_Dir == EDir.Random || m_Dir == EDir.Vertical)
                    {
                        m_Pos.y = (int)CGameManager.m_SysRand.Rand((uint)(m_Strong * 2)) - m_Strong;
                    }
                    else
                    {
                        m_Pos.y = 0;
                    }
                    
                    if(!m_isLoop)
                    {
                        // m_Wait counts Update calls, not seconds, so a time of 30 ends the quake
                        // after 30 frames.
                        m_Wait--;
                        if(m_Wait <= 0)
                        {
                            m_Seq = ESeq.None;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 画面の揺れ位置を取得
        /// </summary>
        public static Vector2 GetPos()
        {
            if (m_Instance)
            {
                return m_Instance.m_Pos;
            }
            return Vector2.zero;
        }

        public static void StartQuake(int i_Strong, int i_Time,int i_Dir)
        {
            m_Instance?._StartQuake(i_Strong, i_Time,i_Dir);
        }

        /// <summary>
        /// i_Dir maps by enum order: 0 Random, 1 Side, 2 Vertical.
        /// </summary>
        private void _StartQuake(int i_Strong, int i_Time,int i_Dir)
        {
            m_Wait = i_Time;
            m_Strong = i_Strong;
            m_Seq = ESeq.Main;
            m_Dir = (EDir)i_Dir;
            // A time of 0 makes the quake loop until StopQuake. Any other time gives a timed quake,
            // even if an earlier one was looping.
            m_isLoop = false;
            if (i_Time == 0)
            {
                m_isLoop = true;
            }
        }

        public static void StopQuake()
        {
            m_Instance?._StopQuake();
        }

        /// <summary>
        /// Zeroes the offset at once instead of waiting for the next Update in None.
        /// </summary>
        private void _StopQuake()
        {
            m_Seq = ESeq.None;
            m_isLoop = false;
            m_Pos.x = 0;
            m_Pos.y = 0;
        }
    }
}
