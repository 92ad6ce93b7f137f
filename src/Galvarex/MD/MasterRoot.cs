/*
 * Provides the shared base for master tables and the home banner table with its display rule.
 * CMasterRoot gives each table a virtual Initialize and debug-only log switches. DHomeBanner loads
 * banner rows by id, stamps each with its position in the source array, and sets up the weekday
 * table that display checks depend on. DHomeBannerData.IsEnable decides visibility from the server
 * time by testing three things in turn: the date period, an optional daily time window that may
 * cross midnight, and the weekday.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Galvarex.Network;
using SelbeDex.Json;

namespace Galvarex.MD
{
    /// <summary>
    /// マスタールート
    /// </summary>
    public class CMasterRoot
    {
        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public virtual void Initialize(JsonNode jsonNode) {}

        /// <summary>
        /// ログをExportで吐くか設定
        /// </summary>
        /// <param name="i_Index"></param>
        [Conditional("UNITY_DEBUG")]
        public void OutLogSetting(int i_Index)
        {
        }

        /// <summary>
        /// ログをExportで吐くか設定
        /// </summary>
        /// <param name="i_On"></param>
        [Conditional("UNITY_DEBUG")]
        public void OutLogSetting(bool i_On)
        {
            // Because of the Conditional attribute, calls to this method are removed at compile
            // time unless UNITY_DEBUG is defined, so release builds never reach SetOutLog from
            // here.
            SelbeDex.CJsonNodeCtr.SetOutLog(i_On);
        }
    }

    // @table    : ホームバナー
    // @path     : Master/T_HomeBanner.json
    // @class    : DHomeBannerData
    // @instance : DHomeBanner.m_Instance
    /// <summary>ホームバナー</summary>
    public class DHomeBannerData : CMasterDataBase
    {
        /// <summary>インデックス</summary>
        public int m_iIndex;
        /// <summary>表示位置</summary>
        public string m_sDispPosition;
        /// <summary>表示優先度</summary>
        public int m_iDispPriority;
        /// <summary>バナーサイズ</summary>
        public string m_sBannerSize;
        /// <summary>バナー画像</summary>
        public string m_sBannerImg;
        /// <summary>遷移先</summary>
        public string m_sTransition;
        /// <summary>　表示開始日</summary>
        public string m_sDispSD;
        /// <summary>表示終了日</summary>
        public string m_sDispED;
        /// <summary>表示時刻</summary>
        public string m_sDispTz;
        /// <summary>
        /// 表示曜日
        /// all:全て、sun:日、mon:月、tue:火、wed:水、thu:木、fri:金、sat:土
        /// </summary>
        public string m_sDispWeekly;
        /// <summary>
        /// 曜日テーブル
        /// </summary>
        public Dictionary<string, string> m_Weekly
        {
            // Filled only by InitWeekly; before that it is null and IsEnable fails on any weekday
            // other than "all".
            get;
            private set;
        }
        
        /// <summary>
        /// Maps the short weekday codes used in disp_weekly to the names DayOfWeek.ToString()
        /// produces, so IsEnable can compare them directly. For example, "mon" maps to "Monday".
        /// </summary>
        public void InitWeekly()
        {
            // A fresh table is built and then assigned, so each row gets its own dictionary.
            var weekly = new Dictionary<string, string>();
            weekly.Add("sun", "Sunday");
            weekly.Add("mon", "Monday");
            weekly.Add("tue", "Tuesday");
            weekly.Add("wed", "Wednesday");
            weekly.Add("thu", "Thursday");
            weekly.Add("fri", "Friday");
            weekly.Add("sat", "Saturday");
            m_Weekly = weekly;
        }

        /// <summary>
        /// 表示できるか
        /// </summary>
        /// <returns></returns>
        public bool IsEnable()
        {
            // Visibility is judged against server time, not the device clock; DateTime.Now below
            // is only a placeholder value that is used when no time window is set.
            DateTime current = CNetworkRequest.serverTime;
            // The period is half-open: a banner shows from sd up to, but not including, ed.
            DateTime sd = SelbeDex.CTime.GetDate(m_sDispSD);
            DateTime ed = SelbeDex.CTime.GetDate(m_sDispED);
            DateTime tzS = DateTime.Now;
            DateTime tzE = DateTime.Now;
            bool isTZ = false;
            // An empty or null disp_tz means no daily time restriction, and isTZ stays false.
            if (!string.IsNullOrEmpty(m_sDispTz))
            {
                // disp_tz is read at fixed offsets, and the separator characters are skipped.
                // Offsets 0, 3 and 6 give the start hour, minute and second; 9, 12 and 15 give the
                // end. For example, "10:00:00-12:30:00" yields 10:00:00 to 12:30:00 on the server
                // date. Text shorter than 17 characters throws ArgumentOutOfRangeException,
                // non-digits throw FormatException, and out-of-range hours make the DateTime
                // constructor throw.
                tzS = new DateTime(current.Year, current.Month, current.Day,
                    int.Parse(m_sDispTz.Substring(0, 2)), int.Parse(m_sDispTz.Substring(3, 2)), int.Parse(m_sDispTz.Substring(6, 2)));
                tzE = new DateTime(current.Year, current.Month, current.Day,
                    int.Parse(m_sDispTz.Substring(9, 2)), int.Parse(m_sDispTz.Substring(12, 2)), int.Parse(m_sDispTz.Substring(15, 2)));
                // A window whose start is after its end crosses midnight. Before today's end the
                // start moves to the previous day, otherwise the end moves to the next day. For
                // example, 22:00 to 02:00 becomes yesterday 22:00 to today 02:00 at 01:00, and
                // today 22:00 to tomorrow 02:00 at 23:00.
                if (tzS > tzE)
                {
                    if (current < tzE)
                    {
                        tzS = tzS.AddDays(-1);
                    }
                    else
                    {
                        tzE = tzE.AddDays(1);
                    }
                }

                // isTZ marks that tzS and tzE now hold a real window, which the check below must
                // honour.
                isTZ = true;
            }

            // The checks run in order (period, then time window, then weekday), and each later one
            // is evaluated only if the earlier ones pass.
            if (current >= sd && current < ed)
            {
                // The window is half-open like the period, so equal start and end times admit no
                // moment at all.
                if (!isTZ || (current >= tzS && current < tzE))
                {
                    // "all" skips the table. Any other value must be a key InitWeekly added, or
                    // the indexer throws KeyNotFoundException, or ArgumentNullException for null.
                    // For example, "mon" on a Monday compares "Monday" with "Monday" and passes.
                    if (m_sDispWeekly == "all" || m_Weekly[m_sDispWeekly] == current.DayOfWeek.ToString())
                    {
                        // 表示可能
                        return true;
                    }
                }
            }

            // Reached when any of the three checks fails.
            return false;
        }
    }

    /// <summary>ホームバナー</summary>
    public class DHomeBanner : CMasterRoot
    {
        /// <summary>ホームバナー</summary>
        public static DHomeBanner m_Instance = new DHomeBanner();

        /// <summary>プロパティ</summary>
        private  Dictionary<string, DHomeBannerData> m_Data = new Dictionary<string, DHomeBannerData>();

        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first lets Initialize replace all banners on a reload.
            m_Data.Clear();

            var iNum = i_JsonNode.Count;
            // ホームバナーデータ取得
            for (var iI = 0; iI < iNum; iI++)
            {
                var Data = DataInit(i_JsonNode[iI]);
                // Records the row's position in the source array, since Dictionary enumeration
                // order is not something to rely on for keeping source order.
                Data.m_iIndex = iI;
                // A duplicate id makes Dictionary.Add throw, leaving only the banners read before
                // it.
                m_Data.Add(Data.m_sID, Data);
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="i_JsonNode"></param>
        private DHomeBannerData DataInit(JsonNode i_JsonNode)
        {
            var Data = new DHomeBannerData();
            var Node = i_JsonNode;
            // 基底情報をセット.
            Data.LoadBase(Node);
            // 表示位置
            Data.m_sDispPosition = SelbeDex.CJsonNodeCtr.GetString(Node, "disp_position");
            // 表示優先度
            Data.m_iDispPriority = SelbeDex.CJsonNodeCtr.GetInt(Node, "disp_priority");
            // バナーサイズ
            Data.m_sBannerSize = SelbeDex.CJsonNodeCtr.GetString(Node, "banner_size");
            // バナー画像
            Data.m_sBannerImg = SelbeDex.CJsonNodeCtr.GetString(Node, "banner_img");
            // 遷移先
            Data.m_sTransition = SelbeDex.CJsonNodeCtr.GetString(Node, "transition");
            // 表示開始日
            Data.m_sDispSD = SelbeDex.CJsonNodeCtr.GetString(Node, "disp_sd");
            // 表示終了日
            Data.m_sDispED = SelbeDex.CJsonNodeCtr.GetString(Node, "disp_ed");
            // 表示時刻(時間帯)
            Data.m_sDispTz = SelbeDex.CJsonNodeCtr.GetString(Node, "disp_tz");
            // 表示曜日
            Data.m_sDispWeekly = SelbeDex.CJsonNodeCtr.GetString(Node, "disp_weekly");
            // Must run before IsEnable is called, because the weekday lookup depends on m_Weekly
            // being set.
            Data.InitWeekly();

            return Data;
        }

        /// <summary>
        /// ホームバナーデータ取得
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns>指定ID＝string.Emptyの場合はnull,該当するホームバナーデータが見つからない場合はnull</returns>
        public static DHomeBannerData GetData(string i_ID)
        {
            // Returns null if the public static m_Instance has been set to null.
            if (m_Instance == null)
            {
                return null;
            }
            DHomeBannerData Data = null;
            // Data stays null on a miss; a null i_ID makes TryGetValue throw
            // ArgumentNullException.
            m_Instance.m_Data.TryGetValue(i_ID, out Data);
            return Data;
        }

        /// <summary>
        /// ホームバナーデータ全体取得
        /// </summary>
        public static Dictionary<string, DHomeBannerData> GetData()
        {
            // Returns the live dictionary rather than a copy, and throws NullReferenceException if
            // m_Instance has been set to null.
            return m_Instance.m_Data;
        }
    }
}
