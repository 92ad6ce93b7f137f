/*
 * Keeps the live background instances in a single component and forwards static calls to the one
 * registered instance. These calls do nothing when no instance is registered. Open adds a new
 * background. Close starts fading every background that is not already closing. Each frame, Update
 * advances all backgrounds and then removes those marked as deleted. A second component that wakes
 * while one is already registered destroys itself.
 */
namespace Galvarex.Adv
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class CAdvBgMgr : MonoBehaviour
    {
        private static CAdvBgMgr m_Instance;
        private List<CAdvBg> m_BgList = new List<CAdvBg>();

        private void Awake()
        {
            if (m_Instance != null)
            {
                // This destroys only the duplicate component, not its GameObject.
                UnityEngine.Object.Destroy(this);
            }
            else
            {
                m_Instance = this;
            }
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the static field, so destroying a duplicate
            // leaves the original registered.
            if (m_Instance == this)
            {
                m_Instance = null;
            }
        }

        private void Update()
        {
            foreach (CAdvBg bg in this.m_BgList)
            {
                bg.Update();
            }
            bool flag;
            // The scan restarts after each removal, because removing from the list during foreach
            // would break the enumerator. The loop ends on a pass that finds nothing marked
            // deleted.
            do
            {
                flag = false;
                foreach (CAdvBg bg2 in this.m_BgList)
                {
                    if (bg2.m_bDelete)
                    {
                        this._RemoveBg(bg2);
                        flag = true;
                        break;
                    }
                }
            }
            while (flag);
        }

        public static void Open(string i_BgName, int i_FadeTime)
        {
            if (m_Instance != null)
            {
                m_Instance._Open(i_BgName, i_FadeTime);
            }
        }

        private void _Open(string i_BgName, int i_FadeTime)
        {
            CAdv.ResourceLoadCount();
            CAdvBg item = new CAdvBg();
            this.m_BgList.Add(item);
            item.Open(base.transform, i_BgName, i_FadeTime);
        }

        public static void Close(int i_FadeTime)
        {
            if (m_Instance != null)
            {
                m_Instance._Close(i_FadeTime);
            }
        }

        private void _Close(int i_FadeTime)
        {
            foreach (CAdvBg bg in this.m_BgList)
            {
                // Backgrounds that are already fading out are skipped, so a repeated Close does
                // not restart their fade with a new time.
                if (!bg.m_bClosing)
                {
                    bg.Close(i_FadeTime);
                }
            }
        }

        public static void RemoveBg(CAdvBg i_AdvBg)
        {
            if (m_Instance != null)
            {
                m_Instance._RemoveBg(i_AdvBg);
            }
        }

        private void _RemoveBg(CAdvBg i_AdvBg)
        {
            this.m_BgList.Remove(i_AdvBg);
        }
    }
}
