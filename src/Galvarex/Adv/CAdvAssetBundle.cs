/*
 * Tracks the asset bundle handles opened for adventure scenes in four static lists, so that Close
 * can release them all together. Map, background and bust handles are capped at 8, 16 and 64. When
 * one of those lists is full, its oldest handle is closed and removed before a new one is opened,
 * so each list acts as a first-in, first-out cache. Handles in the other list have no cap and stay
 * open until Close. A bust open is skipped when the manager already reports a handle for that file
 * name.
 */
namespace Galvarex.Adv
{
    using SelbeDex;
    using System.Collections.Generic;

    public class CAdvAssetBundle
    {

        //..........................................................================
        //	Const macro definisions
        //..........................................................================

        private const int MAP_HANDLE_MAX = 8;
        private const int BG_HANDLE_MAX = 16;
        private const int BUST_HANDLE_MAX = 64;
        private static List<int> m_OtherArc = new List<int>();
        private static List<int> m_MapArc = new List<int>();
        private static List<int> m_BgArc = new List<int>();
        private static List<int> m_BustArc = new List<int>();

        /// <summary>
        /// Each list is cleared after its handles are closed, so a later Close call does not close
        /// the same handles again.
        /// </summary>
        public static void Close()
        {
            foreach (var handle in m_OtherArc)
            {
                CAssetBundleMgr.Close(handle);
            }
            m_OtherArc.Clear();

            foreach (var handle in m_MapArc)
            {
                CAssetBundleMgr.Close(handle);
            }
            m_MapArc.Clear();

            foreach (var handle in m_BgArc)
            {
                CAssetBundleMgr.Close(handle);
            }
            m_BgArc.Clear();

            foreach (var handle in m_BustArc)
            {
                CAssetBundleMgr.Close(handle);
            }
            m_BustArc.Clear();
        }

        public static void OpenOtherArc(string i_FileName)
        {
            int handle = CAssetBundleMgr.Open(i_FileName);

            m_OtherArc.Add(handle);
        }

        public static void OpenMapArc(string i_FileName)
        {
            // For example, with 8 map handles held, opening a ninth closes the one at index 0 and
            // shifts the rest down. The count is back to 8 after the Add.
            if (m_MapArc.Count == MAP_HANDLE_MAX)
            {
                CAssetBundleMgr.Close(m_MapArc[0]);
                m_MapArc.RemoveAt(0);
            }
            int handle = CAssetBundleMgr.Open(i_FileName);

            m_MapArc.Add(handle);
        }

        public static void OpenBgArc(string i_FileName)
        {
            if (m_BgArc.Count == BG_HANDLE_MAX)
            {
                CAssetBundleMgr.Close(m_BgArc[0]);
                m_BgArc.RemoveAt(0);
            }
            int handle = CAssetBundleMgr.Open(i_FileName);

            m_BgArc.Add(handle);
        }

        public static void OpenBustArc(string i_FileName)
        {
            // A result other than -1 means the manager already holds this bundle, so no new handle
            // is opened and nothing is added to the list. The map and background opens make no
            // such check.
            if (CAssetBundleMgr.GetHandle(i_FileName) != -1)
            {
                return;
            }

            if (m_BustArc.Count == BUST_HANDLE_MAX)
            {
                CAssetBundleMgr.Close(m_BustArc[0]);
                m_BustArc.RemoveAt(0);
            }
            int handle = CAssetBundleMgr.Open(i_FileName);

            m_BustArc.Add(handle);
        }
    }
}
