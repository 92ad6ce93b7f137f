// Stand-in for SimpleWebBrowser (an in-game web view): not available here, so the game's scripts run on this plain version.
// It shows nothing: each page asked for is offered to the before-browse callback and, when allowed, counts as loaded at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SimpleWebBrowser
{
    public class WebBrowser2D : MonoBehaviour
    {
        public string InitialURL = "about:blank";

        private Func<string, bool> m_BeforeBrowse;
        private readonly List<string> m_History = new List<string>();
        private int m_Index = -1;

        public string CurrentURL { get { return m_Index >= 0 ? m_History[m_Index] : null; } }

        public event Action<string> OnPageLoaded;

        public void SetBeforeBrowseCallback(Func<string, bool> callback)
        {
            m_BeforeBrowse = callback;
        }

        private void Start()
        {
            Navigate(InitialURL);
        }

        public void Navigate(string url)
        {
            if (m_BeforeBrowse != null && !m_BeforeBrowse(url))
            {
                return;
            }
            m_History.RemoveRange(m_Index + 1, m_History.Count - m_Index - 1);
            m_History.Add(url);
            m_Index = m_History.Count - 1;
            OnPageLoaded?.Invoke(url);
        }

        /// <summary>true goes forward, false goes back, as far as the pages seen allow.</summary>
        public void GoBackForward(bool forward)
        {
            int next = m_Index + (forward ? 1 : -1);
            if (next < 0 || next >= m_History.Count)
            {
                return;
            }
            m_Index = next;
            OnPageLoaded?.Invoke(m_History[m_Index]);
        }
    }
}
