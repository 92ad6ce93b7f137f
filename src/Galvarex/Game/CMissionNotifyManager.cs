/*
 * Queues mission progress notifications and shows them one at a time. AddNotify normalises the
 * numbers and enqueues them on the scene's manager. The Start coroutine loops forever: it waits
 * for a queued item and for the active flag, creates a popup for supported formats, then waits
 * until that popup begins its out phase. Active and Inactive toggle the flag, so notifications
 * pile up while it is off and play later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Galvarex.MD;

namespace Galvarex.Game
{
    public class CMissionNotifyManager : MonoBehaviour
    {
        public class Notify
        {
            public DMissionGroupData missionGroup;
            public DMissionSettingData mission;
            public long progress;
            public long whole;
            public long progress_prev;
            public GameObject prefab;
        }

        private static CMissionNotifyManager instance;
        /// <summary>
        /// Found lazily in the scene; this can be null, so callers check it before use.
        /// </summary>
        public static CMissionNotifyManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<CMissionNotifyManager>();
                }
                return instance;
            }
        }

        public static void AddNotify(string missionGroup, string mission, long progress, long whole, long progress_prev = -1)
        {
            // チュートリアル中の場合飛ばす
            if (!CGameWork.IsTutorialClear("tutorial_character_enhancement"))
            {
                return;
            }

            Notify notify = new Notify();
            notify.missionGroup = DMissionGroup.GetData(missionGroup);
            notify.mission = DMissionSetting.GetData(mission);
            notify.progress = progress;
            notify.whole = whole;
            notify.progress_prev = progress_prev;
            // A total of zero or less is shown as 1/1, a full gauge.
            if (whole <= 0)
            {
                notify.whole = 1;
                notify.progress = 1;
            }
            // The default -1, or a previous value above the current one, is replaced by the
            // current progress, so no fill is animated. For example, AddNotify(g, m, 3, 10) stores
            // 3/10 with previous 3.
            if (progress_prev < 0 || progress_prev > progress)
            {
                notify.progress_prev = notify.progress;
            }
            // Without a manager in the scene the notification is discarded.
            if (Instance)
            {
                Instance.mNotifyRequests.Enqueue(notify);
            }
        }

        public static void Active()
        {
            if (Instance)
            {
                Instance.mActive = true;
            }
        }
        public static void Inactive()
        {
            if (Instance)
            {
                Instance.mActive = false;
            }
        }
        public static bool IsActive()
        {
            return Instance && Instance.mActive;
        }

        private bool mActive;
        private Queue<Notify> mNotifyRequests = new Queue<Notify>();

        private IEnumerator Start()
        {
            CCanvasOrder.SetPriority(GetComponent<Canvas>(), CCanvasOrder.EPriority.Dialog);

            for (; ; )
            {
                while (mNotifyRequests.Count == 0)
                {
                    yield return null;
                }

                while (mActive == false)
                {
                    yield return null;
                }

                var notify = mNotifyRequests.Dequeue();

                CMissionNotifyPopup popup = null;
                // Groups with any other format are dequeued without a popup.
                switch (notify.missionGroup.m_sFormat)
                {
                    case "regular":
                    case "panel":
                    case "event_regular":
                    case "event_point":
                        popup = CMissionNotifyPopup.Create(notify, transform.GetChild(0));
                        break;
                }
                if (popup != null)
                {
                    // WaitEnd finishes when the popup enters Out, so the next popup may appear
                    // while the previous one plays its out animation.
                    yield return popup.WaitEnd();
                }
            }
        }
    }
}
