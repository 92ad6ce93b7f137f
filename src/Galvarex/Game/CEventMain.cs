/*
 * Event screen scene: SceneSetting stores the event ID, first tab and add mode in static fields
 * and requests the EventMain home mode, and Start, run when the scene's object starts, reads those
 * fields back. Start looks up the event and its mother record, then builds a menu according to the
 * mother's type, and sends the player to the home top screen on any failure. Instance helpers
 * report the event's period state and whether a given part of the event has ended, both against
 * CNetworkRequest.serverTime.
 */
using UnityEngine;
using Galvarex.Home;
using SelbeDex;
using System;
using Galvarex.MD;
using System.Collections;
using Galvarex.Network;

namespace Galvarex.Game {

	/// <summary>
	/// The event and mother data set in Start are the state that GetPeriod and IsEventEndTiming
	/// read, so those must not be called before Start has filled them.
	/// </summary>
	public class CEventMain : CAssetBundleCollectorMonoBehaviour {

		//---------------------------
		// inspector
		//---------------------------
		[SerializeField]
		public Transform mCanvasBase;
		[SerializeField]
		public Transform mCanvasDialog;

		//---------------------------
		// static
		//---------------------------
		static string mEventID;
		public static string mFirstViewTabID;
		static bool mAddMode;
		/// <summary>
		/// Must be called before the scene starts, because Start reads mEventID and mAddMode from
		/// these statics. Without add mode the EventMain mode replaces the current one and both
		/// callbacks are ignored; with it, the mode is pushed as a sub mode that receives the
		/// callbacks.
		/// </summary>
		public static void SceneSetting(string event_id, string tab_id = "", bool add_mode = false, CHomeMode.ModeChangeCallBack fadeout_callback = null, CHomeMode.ModeChangeCallBack return_callback = null) {
			mEventID = event_id;
			mFirstViewTabID = tab_id;
			mAddMode = add_mode;

            if (!add_mode)
                CHomeMode.SetNextMode(CHomeMode.EMode.EventMain);
            else
                CHomeMode.AddSubMode(CHomeMode.EMode.EventMain, fadeout_callback, null, return_callback);
        }

		//---------------------------
		// member
		//---------------------------
		public DEventData mEventData;
		public DEventMotherData mEventMotherData;
		public CEventMenu mEventMenu; 
		public bool mSubMode;

        //==============================================================================
        private IEnumerator Start() {

			// The menu prefab is parented under the base canvas child named "SafeArea".
			Transform l_basic_parent = mCanvasBase.Find("SafeArea");

			CCanvasOrder.SetPriority(mCanvasBase, CCanvasOrder.EPriority.Home_Party_Bg);
            CCanvasOrder.SetPriority(mCanvasDialog, 2100);

            CheckOpenAssetBundle("event_ui.arc");

            // Any exception in this block, from an unknown event ID, an unknown mother ID or an
            // unsupported type, is caught below and sent to the home top screen instead.
            try {
				//argument
				mSubMode = mAddMode;
				mEventData = DEvent.GetData(mEventID);
				if(mEventData == null) throw new Exception("unknown event id[" + mEventID + "]");
				mEventMotherData = DEventMother.GetData(mEventData.m_MotherID);
				if(mEventMotherData == null) throw new Exception("unknown event_mother id[" + mEventData.m_MotherID + "]");

				string event_type = mEventMotherData.m_sType;
				// Only "shop" and "box" build a menu; every other type, named or not, throws.
				switch(event_type) {
                    case "tower":
						throw new Exception("not implemented event type");

                    case "shop_tower":
						throw new Exception("not implemented event type");

                    case "shop":
                    case "box":
						GameObject l_box_gacha_event = CResource.LoadPrefab("Object_Box_Gacha.prefab", "Object_Box_Gacha", l_basic_parent, UtDefine.EAssetBundleType.UI_Event);
						Transform l_event_header = l_box_gacha_event.transform.Find("Header_Title_Event_Exchange_v");

						// The box gacha component is attached at runtime to the loaded prefab and
						// given this scene plus the header found inside it.
						mEventMenu = l_box_gacha_event.AddComponent<CEventBoxGacha>();
						mEventMenu.Init(this, l_event_header);
						yield break;

                    case "onsen_tower":
						throw new Exception("not implemented event type");

					default:
						throw new Exception("not implemented event type");
				}
			}
            catch (Exception) {
				CHomeTop.SceneSetting();
			}
		}

		//==============================================================================
		//static public function
		//==============================================================================
		static public string GetRemain(DateTime limit) {
			// Example: a remaining-time string that starts with "あと" keeps the text after those
			// two characters and gets "残り" in front; any other string is returned as is.
			string l_remain = CMission.RemainToString(limit);
			if(l_remain.StartsWith("あと")) {
				l_remain = "残り" + l_remain.Substring(2);
			}
			return l_remain;
		}

        /// <summary>
        /// カレントデートを参照して現在の状態を取得する
        /// </summary>
        /// <returns>開催前の場合は-1, 開催中の場合は0, 終了している場合は1</returns>
        public int GetPeriod() {
            // An unparsable start date falls back to DateTime.MaxValue, so the event reads as not
            // yet started (-1) and the end date is never consulted. If only the end date fails,
            // its MinValue fallback makes any time after the start read as ended (1).
            DateTime startd = CTime.GetDate(mEventData.m_Event.m_sStartDate, DateTime.MaxValue);
            DateTime endd = CTime.GetDate(mEventData.m_Event.m_sEndDate, DateTime.MinValue);
            if (CNetworkRequest.serverTime < startd) {
                return -1;
            } else if (CNetworkRequest.serverTime > endd) {
                return 1;
            } else {
                return 0;
            }
        }


        /// <summary>
        /// Returns true only when server time is strictly past the latest parsable end date among
        /// the periods. Example: ends on the 10th and the 20th with server time on the 15th gives a
        /// latest end of the 20th, so false. Null, empty or all-unparsable input gives false.
        /// </summary>
        private bool _CheckEndDate(DEventData.CPeriod[] periods) {
            if (periods == null || periods.Length == 0) {
                return false;
            }
            DateTime l_MaxDT = DateTime.MinValue;
            foreach (var l_Item in periods) {
                if (CTime.TryGetDate(l_Item.m_sEndDate, out DateTime l_DT)) {
                    l_MaxDT = l_MaxDT > l_DT ? l_MaxDT : l_DT;
                }
            }
            if (l_MaxDT == DateTime.MinValue) {
                return false;
            }
            return CNetworkRequest.serverTime > l_MaxDT;
        }

        /// <summary>
        /// Maps a part selector to that part's period array; an unknown selector returns false,
        /// meaning not ended.
        /// </summary>
        public bool IsEventEndTiming(string timingSelect) {
            switch (timingSelect) {
                case "world":
                    return _CheckEndDate(mEventData.m_World);
                case "quest":
                    return _CheckEndDate(mEventData.m_QuestGroup);
                case "mission":
                    return _CheckEndDate(mEventData.m_Mission);
                case "exchange":
                    return _CheckEndDate(mEventData.m_Shop);
                case "step":
                    return _CheckEndDate(mEventData.m_Step);
                case "gacha":
                    return _CheckEndDate(mEventData.m_Gacha);
            }
            return false;
        }
    }
}
