/*
 * Loads character master tables from JSON row arrays into in-memory lookups and gives typed access
 * to their fields. Each section pairs a row class, derived from CMasterDataBase, with a table
 * class, derived from CMasterRoot, that owns one eagerly created static instance. Initialize
 * empties that instance's dictionary and calls DataInit once per array element, storing each row
 * under its m_sID. The static GetData reads the same dictionary, so it finds nothing until
 * Initialize has filled it. The last section is a row class whose accessors return the value only
 * when its type tag matches.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Galvarex.MD
{


    #region CharacterAlignment


    /// <summary>
    /// 属性相性テーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterAlignment : CMasterRoot
    {
        /// <summary>
        /// The single shared table object, created when the type loads. Initialize fills the
        /// dictionary on this object, and GetData reads it. If the public field is set to null,
        /// GetData returns null for every ID.
        /// </summary>
        public static DCharacterAlignment m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterAlignmentData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterAlignmentData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            // The base row fields are loaded from the same node before the table-specific keys.
            // Every DataInit in this file follows this order, and Initialize later uses the row's
            // m_sID as its dictionary key.
            cData.LoadBase(json);

            // データリスト設定
            cData.m_sAlignAttr = SelbeDex.CJsonNodeCtr.GetString(json, "align_attr");
            // Both alignment fields are plain strings read by key, with no validation of their
            // contents at load time.
            cData.m_sAttrGroup = SelbeDex.CJsonNodeCtr.GetString(json, "attr_gr");
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterAlignmentData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // TryGetValue leaves this at null when the ID is not registered, so a miss returns
            // null rather than throwing. A null i_ID makes the Dictionary lookup throw
            // ArgumentNullException.
            DCharacterAlignmentData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            // Returns the stored row object itself, so changes a caller makes to its fields are
            // seen by every later lookup.
            return cData;
        }


        /// <summary>
        /// Keys are row IDs. Dictionary.Add throws on a repeated ID, so two rows with the same
        /// m_sID stop Initialize partway through, with the earlier rows already registered.
        /// </summary>
        private Dictionary<string, DCharacterAlignmentData> m_Data = new Dictionary<string, DCharacterAlignmentData>();
    }


    #endregion CharacterAlignment


    #region CharacterExp


    /// <summary>
    /// キャラクター経験値データ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterExpData : CMasterDataBase
    {
        /// <summary>
        /// Whatever GetLongList returns for "exp_table" is stored as-is. No length, ordering or
        /// range check is made when loading.
        /// </summary>
        public long[] m_lExp; // 必要キャラクター経験値量**入力例: 0|50|100
    }

    /// <summary>
    /// キャラクター経験値テーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterExp : CMasterRoot
    {
        /// <summary>
        /// Same single-instance pattern as the other tables: one object per table, filled by
        /// Initialize and read by the static GetData.
        /// </summary>
        public static DCharacterExp m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterExpData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterExpData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_lExp = SelbeDex.CJsonNodeCtr.GetLongList(json, "exp_table");
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterExpData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Returns null for an unknown ID, so callers must check the result before reading
            // m_lExp.
            DCharacterExpData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        /// <summary>
        /// Calling Initialize again clears this dictionary first, so a reload replaces the table
        /// rather than merging with it.
        /// </summary>
        private Dictionary<string, DCharacterExpData> m_Data = new Dictionary<string, DCharacterExpData>();
    }


    #endregion CharacterExp


    #region CharacterIntimacyExp


    /// <summary>
    /// キャラクター親密度必要経験値データ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterIntimacyExpData : CMasterDataBase
    {
        public string m_sName; // 名前
        /// <summary>
        /// Read from "intimacy_exp_table" with GetLongList, the same way the plain experience table
        /// reads its list.
        /// </summary>
        public long[] m_lIntimacyExp; // 親密度必要経験値
    }

    /// <summary>
    /// キャラクター親密度必要経験値テーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterIntimacyExp : CMasterRoot
    {
        /// <summary>
        /// Shared table instance read by the static GetData through m_Data.
        /// </summary>
        public static DCharacterIntimacyExp m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterIntimacyExpData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterIntimacyExpData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_sName = SelbeDex.CJsonNodeCtr.GetString(json, "name");
            // The name and the list come from separate keys of the same row, and neither is
            // checked against the other.
            cData.m_lIntimacyExp = SelbeDex.CJsonNodeCtr.GetLongList(json, "intimacy_exp_table");
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterIntimacyExpData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // A miss leaves this null, which is the value returned.
            DCharacterIntimacyExpData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        private Dictionary<string, DCharacterIntimacyExpData> m_Data = new Dictionary<string, DCharacterIntimacyExpData>();
    }


    #endregion CharacterIntimacyExp


    #region CharacterPeculiar


    /// <summary>
    /// キャラクター変えがたき人データデータ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterPeculiarData : CMasterDataBase
    {
        /// <summary>
        /// A single string per row, read from "pec_name".
        /// </summary>
        public string m_sPecName; // 変えがたき人 name**入力例: eff_pec_1
    }

    /// <summary>
    /// キャラクター変えがたき人データテーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterPeculiar : CMasterRoot
    {
        /// <summary>
        /// Shared table instance for these rows; reloading clears and refills its dictionary.
        /// </summary>
        public static DCharacterPeculiar m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterPeculiarData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterPeculiarData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_sPecName = SelbeDex.CJsonNodeCtr.GetString(json, "pec_name");
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterPeculiarData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Null on a miss, as with every table's GetData here.
            DCharacterPeculiarData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        private Dictionary<string, DCharacterPeculiarData> m_Data = new Dictionary<string, DCharacterPeculiarData>();
    }


    #endregion CharacterPeculiar


    #region CharacterGrowthCurve


    /// <summary>
    /// キャラクター補正カーブデータ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterGrowthCurveData : CMasterDataBase
    {
        /// <summary>
        /// Filled by GetPercentList, not by a plain float-list reader, so any conversion of the
        /// values happens in that helper.
        /// </summary>
        public float[] m_pGrowthCurve; // 補正値(%)**入力例: 0|3.96|10.51|20.00|30.49|40.04|46.59|50.00
        /// <summary>
        /// DataInit still fills this from the "exr_table" key, so a value present in the row is
        /// kept.
        /// </summary>
        public string m_sExGrowtCrvID; // (内部的に参照される値なので見えない)Ex補正カーブID※データ記載不要
    }

    /// <summary>
    /// キャラクター補正カーブテーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterGrowthCurve : CMasterRoot
    {
        /// <summary>
        /// Shared table instance for growth-curve rows.
        /// </summary>
        public static DCharacterGrowthCurve m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterGrowthCurveData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterGrowthCurveData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_pGrowthCurve = SelbeDex.CJsonNodeCtr.GetPercentList(json, "growth_curve_table");
            cData.m_sExGrowtCrvID = SelbeDex.CJsonNodeCtr.GetString(json, "exr_table");
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterGrowthCurveData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Returns null for an unknown curve ID.
            DCharacterGrowthCurveData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        private Dictionary<string, DCharacterGrowthCurveData> m_Data = new Dictionary<string, DCharacterGrowthCurveData>();
    }


    #endregion CharacterGrowthCurve


    #region CharacterReleaseCondition


    /// <summary>
    /// キャラクター開放条件データ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterReleaseConditionData : CMasterDataBase
    {
        public string m_sCheckTiming; // 呼出タイミング
        /// <summary>
        /// Read with GetInt like m_iTotalPoint; the two counters are loaded independently, and
        /// nothing here combines them.
        /// </summary>
        public int m_CheckCounter; // カウンタ
        public int m_iTotalPoint; // いずれかの条件の点数が
        /// <summary>
        /// Never null after DataInit: an empty "point_table" gives a zero-length array.
        /// </summary>
        public CCond[] m_Cond; // 条件**入力例: 20|typeA|condA|entrusted|6|5|7|4
        /// <summary>
        /// One entry of "point_table". The point value and the type, validate and four argument
        /// strings are copied one-to-one from the entry's keys.
        /// </summary>
        public class CCond
        {
            public int m_iPoint; // 点数
            public string m_sType; // 開放条件タイプ
            public string m_sValidate; // 細かな条件
            public string m_sArg1; // 条件１
            public string m_sArg2; // 条件２
            public string m_sArg3; // 条件３
            public string m_sArg4; // 条件４
        }
    }

    /// <summary>
    /// キャラクター開放条件データデータ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterReleaseCondition : CMasterRoot
    {
        /// <summary>
        /// Shared table instance for release-condition rows.
        /// </summary>
        public static DCharacterReleaseCondition m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterReleaseConditionData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterReleaseConditionData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            // Reused for each list entry inside the loop; it only holds the current element node.
            SelbeDex.Json.JsonNode condNode = null;
            int num = 0;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_sCheckTiming = SelbeDex.CJsonNodeCtr.GetString(json, "check_timing");
            cData.m_CheckCounter = SelbeDex.CJsonNodeCtr.GetInt(json, "check_counter");
            cData.m_iTotalPoint = SelbeDex.CJsonNodeCtr.GetInt(json, "total_point");
            // The key is held in a variable because it is used twice, once for the count and once
            // to index each element.
            var sCondData = "point_table";
            num = SelbeDex.CJsonNodeCtr.GetListCount(json, sCondData);
            // With num 0 an empty array is stored instead of leaving the field null, so callers
            // can loop over m_Cond without a null check. With num 3, a three-slot array is created
            // and the loop fills slots 0 to 2.
            cData.m_Cond = (num == 0) ? (new DCharacterReleaseConditionData.CCond[] { }) : new DCharacterReleaseConditionData.CCond[num];
            for (var i0 = 0; i0 < num; i0++)
            {
                // Each slot starts null in a new array, so the entry object is created before its
                // fields are set.
                cData.m_Cond[i0] = new DCharacterReleaseConditionData.CCond();
                // Indexes the same list that GetListCount measured, so i0 stays within the counted
                // range.
                condNode = json[sCondData][i0];
                // The point is read as an int; the other condition fields stay strings, and how
                // they are interpreted is left to the caller.
                cData.m_Cond[i0].m_iPoint = SelbeDex.CJsonNodeCtr.GetInt(condNode, "point");
                cData.m_Cond[i0].m_sType = SelbeDex.CJsonNodeCtr.GetString(condNode, "type");
                cData.m_Cond[i0].m_sValidate = SelbeDex.CJsonNodeCtr.GetString(condNode, "validate");
                cData.m_Cond[i0].m_sArg1 = SelbeDex.CJsonNodeCtr.GetString(condNode, "arg1");
                cData.m_Cond[i0].m_sArg2 = SelbeDex.CJsonNodeCtr.GetString(condNode, "arg2");
                cData.m_Cond[i0].m_sArg3 = SelbeDex.CJsonNodeCtr.GetString(condNode, "arg3");
                cData.m_Cond[i0].m_sArg4 = SelbeDex.CJsonNodeCtr.GetString(condNode, "arg4");
            }
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterReleaseConditionData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Null when the ID is not registered.
            DCharacterReleaseConditionData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        private Dictionary<string, DCharacterReleaseConditionData> m_Data = new Dictionary<string, DCharacterReleaseConditionData>();
    }


    #endregion CharacterReleaseCondition


    #region CharacterRarity


    /// <summary>
    /// キャラクターレアリティデータ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterRarityData : CMasterDataBase, IRarityData
    {
        /// <summary>
        /// GetRank returns this string's length, so the rank depends only on how many characters it
        /// has.
        /// </summary>
        public string m_sRarity; // レア度
        public int m_iCharaCost; // キャラクターコスト**入力例: 1
        public string m_sRewardGroupID; // 報酬グループID**入力例: ST_100_reward_group
        public string m_sTcImg; // 思い出台詞画像*ファイル名は大文字書き**入力例: HINATA_頑張る_012
        public string m_sReinBasicCost; // 限界突破基本コスト**入力例: 240
        /// <summary>
        /// Read with GetLong, while m_sReinBasicCost above is kept as a string even though its
        /// example is numeric.
        /// </summary>
        public long m_lParamRfcCost; // パラ強化係数コスト**入力例: 1

        // 再建設コスト
        public long[] m_lRebuildCost;
        /// <summary>
        /// The rebuild lists come from separate keys, and DataInit does not require them to have
        /// matching lengths.
        /// </summary>
        public int[] m_iRebuildMaxLevel;
        public int m_iRebuildExMaterialBase;
        public string[] m_sRebuildExMaterialLevel;
        /// <summary>
        /// Read from "rebuild_ex_cost_table"; m_iRebuildExMaterialBase and
        /// m_sRebuildExMaterialLevel come from their own keys.
        /// </summary>
        public long[] m_lRebuildExCost;


        // レア度ランク取得(レア度全探索しないよう、足さず\文字数で判定。レア度に\が入ったら見直すこと)
        public int GetRank()
        {
            // Returns the character count of m_sRarity: a three-character rarity gives 3 and a
            // one-character rarity gives 1. A null m_sRarity makes this throw
            // NullReferenceException.
            return m_sRarity.Length;
        }
    }

    /// <summary>
    /// キャラクターレアリティテーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterRarity : CMasterRoot
    {
        /// <summary>
        /// Shared table instance for rarity rows.
        /// </summary>
        public static DCharacterRarity m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterRarityData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterRarityData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_sRarity = SelbeDex.CJsonNodeCtr.GetString(json, "rarity");
            cData.m_iCharaCost = SelbeDex.CJsonNodeCtr.GetInt(json, "chara_cost");
            cData.m_sRewardGroupID = SelbeDex.CJsonNodeCtr.GetString(json, "reward_group_id");
            cData.m_sTcImg = SelbeDex.CJsonNodeCtr.GetString(json, "tc_img");
            // Kept as the raw string from "rein_basic_cost"; any numeric use must parse it
            // elsewhere.
            cData.m_sReinBasicCost = SelbeDex.CJsonNodeCtr.GetString(json, "rein_basic_cost");
            cData.m_lParamRfcCost = SelbeDex.CJsonNodeCtr.GetLong(json, "param_rfc_cost");

            //レア度上限引き上げ用「現在の上限」「次に上げることが出来る上限」「上限を上げるのに必要な再生「強化の鍵」のID」「強化の鍵を現在の上限引き上げ回数に応じて要求する数」「再構築に必要な管理通貨の値」
            cData.m_lRebuildCost = SelbeDex.CJsonNodeCtr.GetLongList(json, "rebuild_cost_table");
            // Read as an int list, unlike the long lists around it.
            cData.m_iRebuildMaxLevel = SelbeDex.CJsonNodeCtr.GetIntList(json, "rebuild_max_level_table");
            cData.m_iRebuildExMaterialBase = SelbeDex.CJsonNodeCtr.GetInt(json, "rebuild_ex_material_base");
            // The material level list is read as strings, not numbers.
            cData.m_sRebuildExMaterialLevel = SelbeDex.CJsonNodeCtr.GetStringList(json, "rebuild_ex_material_level_table");
            cData.m_lRebuildExCost = SelbeDex.CJsonNodeCtr.GetLongList(json, "rebuild_ex_cost_table");
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterRarityData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Returns null for an unknown rarity ID.
            DCharacterRarityData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        /// <summary>
        /// Keys are rarity row IDs; a repeated ID makes Initialize throw.
        /// </summary>
        private Dictionary<string, DCharacterRarityData> m_Data = new Dictionary<string, DCharacterRarityData>();
    }


    #endregion CharacterRarity


    #region CharacterFlavor


    /// <summary>
    /// キャラフレーバーデータ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterFlavorData : CMasterDataBase
    {
        public string m_sCharaIntro; //キャラごとのイントロ
        /// <summary>
        /// Never null after DataInit: it is an empty array when "rel_cond_id_table" has no entries.
        /// </summary>
        public CCond[] m_Cond; // トップレベル条件ID

        /// <summary>
        /// One entry of "rel_cond_id_table": a condition ID, a display-timer string and the flavor
        /// text, read as strings.
        /// </summary>
        public class CCond
        {
            public string m_sRelCondID; // トップレベル条件ID
            public string m_sDispTimer; // 表示時分
            public string m_sFlavor; // キャラフレーバー
        }
    }

    /// <summary>
    /// キャラフレーバーテーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterFlavor : CMasterRoot
    {
        /// <summary>
        /// Shared table instance for flavor rows.
        /// </summary>
        public static DCharacterFlavor m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterFlavorData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterFlavorData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            // Holds the current element of the condition list while its three fields are copied.
            SelbeDex.Json.JsonNode condNode = null;
            int num = 0;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_sCharaIntro = SelbeDex.CJsonNodeCtr.GetString(json, "intro");

            // The key is stored once and used both for counting and for indexing each element.
            var sCondData = "rel_cond_id_table";
            num = SelbeDex.CJsonNodeCtr.GetListCount(json, sCondData);
            // An empty list gives a zero-length array; otherwise one slot per counted element,
            // filled by the loop below.
            cData.m_Cond = (num == 0) ? (new DCharacterFlavorData.CCond[] { }) : new DCharacterFlavorData.CCond[num];
            for (var i0 = 0; i0 < num; i0++)
            {
                cData.m_Cond[i0] = new DCharacterFlavorData.CCond();
                // The element node is fetched by the same index the loop counts, so each slot
                // matches list position i0.
                condNode = json[sCondData][i0];
                cData.m_Cond[i0].m_sRelCondID = SelbeDex.CJsonNodeCtr.GetString(condNode, "rel_cond_id");
                cData.m_Cond[i0].m_sDispTimer = SelbeDex.CJsonNodeCtr.GetString(condNode, "disp_timer");
                cData.m_Cond[i0].m_sFlavor = SelbeDex.CJsonNodeCtr.GetString(condNode, "flavor");
            }
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterFlavorData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Null when the flavor ID is not registered.
            DCharacterFlavorData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        private Dictionary<string, DCharacterFlavorData> m_Data = new Dictionary<string, DCharacterFlavorData>();
    }


    #endregion CharacterFlavor


    #region CharacterNormalAttack


    /// <summary>
    /// キャラクター通常攻撃データ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterNormalAttackData : CMasterDataBase
    {
        /// <summary>
        /// A free-form string; no fixed set of categories is enforced here.
        /// </summary>
        public string m_sAtkCategory; // 通常攻撃区分**入力例: 単体/全体（現状/近接/遠距離しか無いので他の入力値が必要になった時に変える
        public string m_sAtkRange; // 攻撃範囲**入力例: 遠距離
        public string m_sMotion; // モーション**入力例: normal_attack
        public string m_sTimeline; // タイムライン
        public string m_sHitEff; // ヒットエフェクト
        public string m_sHitSe; // ヒットSE
        public int m_iHitCnt; // ヒット回数**入力例: 3
        /// <summary>
        /// Stored unsplit as the raw string from "hit_cnt_dmg_rate"; it is not matched against
        /// m_iHitCnt when loading.
        /// </summary>
        public string m_sHitCntDmgRate; // ヒット回数ダメージ値(%)**入力例: 80|100|120
    }

    /// <summary>
    /// キャラクター通常攻撃テーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterNormalAttack : CMasterRoot
    {
        /// <summary>
        /// Shared table instance for normal-attack rows.
        /// </summary>
        public static DCharacterNormalAttack m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterNormalAttackData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterNormalAttackData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_sAtkCategory = SelbeDex.CJsonNodeCtr.GetString(json, "atk_cat");
            cData.m_sAtkRange = SelbeDex.CJsonNodeCtr.GetString(json, "atk_range");
            cData.m_sMotion = SelbeDex.CJsonNodeCtr.GetString(json, "motion");
            cData.m_sTimeline = SelbeDex.CJsonNodeCtr.GetString(json, "timeline");
            cData.m_sHitEff = SelbeDex.CJsonNodeCtr.GetString(json, "hit_eff");
            cData.m_sHitSe = SelbeDex.CJsonNodeCtr.GetString(json, "hit_se");
            // The hit count is the only numeric field in this row; every other field is read as a
            // string.
            cData.m_iHitCnt = SelbeDex.CJsonNodeCtr.GetInt(json, "hit_cnt");
            cData.m_sHitCntDmgRate = SelbeDex.CJsonNodeCtr.GetString(json, "hit_cnt_dmg_rate");
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterNormalAttackData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Null for an unknown attack ID.
            DCharacterNormalAttackData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        private Dictionary<string, DCharacterNormalAttackData> m_Data = new Dictionary<string, DCharacterNormalAttackData>();
    }


    #endregion CharacterNormalAttack


    #region CharacterRebuildMaterial


    /// <summary>
    /// キャラクター再構築素材データデータ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterRebuildMaterialData : CMasterDataBase
    {
        /// <summary>
        /// Stays null when "matl_id_table" is empty or every inner list is empty. Otherwise the
        /// outer count gives the first dimension and the longest inner list gives the second.
        /// </summary>
        public CMaterial[,] m_Material = null;
        /// <summary>
        /// One material cell, holding the ID from "matl_id" and the count from "matl_val".
        /// </summary>
        public class CMaterial
        {
            public string m_sID; // 素材ID
            public int m_iNum; // 素材個数
        }
    }

    /// <summary>
    /// キャラクター再構築素材データテーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterRebuildMaterial : CMasterRoot
    {
        /// <summary>
        /// Shared table instance for rebuild-material rows.
        /// </summary>
        public static DCharacterRebuildMaterial m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterRebuildMaterialData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterRebuildMaterialData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            // Holds the current inner element while its ID and count are copied into a cell.
            SelbeDex.Json.JsonNode matNode = null;
            int num = 0;
            // Tracks the longest inner list, which sets the column count of the rectangular array.
            int maxLen = 0;
            cData.LoadBase(json);

            // データリスト設定
            string types = "matl_id_table";
            // Number of outer lists. The rectangular array is created only when this is nonzero.
            num = SelbeDex.CJsonNodeCtr.GetListCount(json, types);
            if (num != 0)
            {
                // Saves each inner length so the fill loop below visits only cells that have data.
                int[] typeLen = new int[num];
                for (int i = 0; i < num; i++)
                {
                    // Uses the single-argument count on the inner list node itself.
                    int len = SelbeDex.CJsonNodeCtr.GetListCount(json[types][i]);
                    if (maxLen < len)
                    {
                        maxLen = len;
                    }
                    typeLen[i] = len;
                }
                // If every inner list is empty, no array is created and m_Material stays null.
                if (maxLen != 0)
                {
                    // Example: inner lengths 2, 3 and 0 give typeLen {2,3,0} and maxLen 3, so a 3
                    // by 3 array is created. Cells [0,2] and [2,0] to [2,2] are left null.
                    cData.m_Material = new DCharacterRebuildMaterialData.CMaterial[num, maxLen];
                    for (int t = 0; t < num; ++t)
                    {
                        int len = typeLen[t];
                        // Stops at this row's own length rather than maxLen, so shorter rows leave
                        // their trailing cells null. Callers must check each cell before use.
                        for (int l = 0; l < len; ++l)
                        {
                            cData.m_Material[t, l] = new DCharacterRebuildMaterialData.CMaterial();
                            // Indexes the outer list by t and its inner list by l, matching the
                            // cell position in the array.
                            matNode = json[types][t][l];
                            cData.m_Material[t, l].m_sID = SelbeDex.CJsonNodeCtr.GetString(matNode, "matl_id");
                            cData.m_Material[t, l].m_iNum = SelbeDex.CJsonNodeCtr.GetInt(matNode, "matl_val");
                        }
                    }
                }
            }
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterRebuildMaterialData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Null when the material row ID is not registered.
            DCharacterRebuildMaterialData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        private Dictionary<string, DCharacterRebuildMaterialData> m_Data = new Dictionary<string, DCharacterRebuildMaterialData>();
    }


    #endregion CharacterRebuildMaterial


    #region CharacterGrowthOp


    /// <summary>
    /// キャラクター補正OPデータ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterGrowthOpData : CMasterDataBase
    {
        /// <summary>
        /// Whatever GetLongList returns for "op_table" is stored unchanged, with no length check
        /// against the growth-curve list.
        /// </summary>
        public long[] m_lOp; // OP値**入力例: 0|1940|8950|17800|26400|34750|42850|50000
    }

    /// <summary>
    /// キャラクター補正OPテーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterGrowthOp : CMasterRoot
    {
        /// <summary>
        /// Shared table instance for growth OP rows.
        /// </summary>
        public static DCharacterGrowthOp m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterGrowthOpData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterGrowthOpData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_lOp = SelbeDex.CJsonNodeCtr.GetLongList(json, "op_table");
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterGrowthOpData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Null on a miss.
            DCharacterGrowthOpData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        private Dictionary<string, DCharacterGrowthOpData> m_Data = new Dictionary<string, DCharacterGrowthOpData>();
    }


    #endregion CharacterGrowthOp


    #region CharacterVoicePack


    /// <summary>
    /// ボイスパックデータ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterVoicePackData : CMasterDataBase
    {
        /// <summary>
        /// Read with GetInt from "disp_priority"; no re-read is attempted here when it comes back
        /// zero.
        /// </summary>
        public int m_iDispPriority; // 表示優先順位**入力例: 1
        public string[] m_sVoiceID; // ボイスID**入力例: voice_01|voice_02|voice_03
    }

    /// <summary>
    /// ボイスパックテーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterVoicePack : CMasterRoot
    {
        /// <summary>
        /// Shared table instance for voice-pack rows.
        /// </summary>
        public static DCharacterVoicePack m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterVoicePackData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterVoicePackData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_iDispPriority = SelbeDex.CJsonNodeCtr.GetInt(json, "disp_priority");
            // The voice IDs come from a string list; they are not checked against the voice table
            // here.
            cData.m_sVoiceID = SelbeDex.CJsonNodeCtr.GetStringList(json, "voice_table");
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterVoicePackData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Null for an unknown pack ID.
            DCharacterVoicePackData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        private Dictionary<string, DCharacterVoicePackData> m_Data = new Dictionary<string, DCharacterVoicePackData>();
    }


    #endregion CharacterVoicePack


    #region CharacterVoice


    /// <summary>
    /// キャラクターボイスデータ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterVoiceData : CMasterDataBase
    {
        public string m_sCategory; // ボイス呼出区分*ここに書く単語は、リリース前にデータ側で辞書を作る必要あり**入力例: boothA
        /// <summary>
        /// Read with GetBool, like m_bListDispFlag further down.
        /// </summary>
        public bool m_bCommonFlag; // 共通区分
        public string m_sCharaDist; // キャラクター区分**入力例: 女の子
        public int m_iWeight; // ボイスWeight
        /// <summary>
        /// Never null after DataInit: zero-length when "voice_file_table" has no entries.
        /// </summary>
        public CMainData[] m_MainData; // ボイスUnitName
        public class CMainData
        {
            public string m_sFile; // ボイスファイル名
            public string m_sPackFile; // ボイスパックファイル名
        }

        /// <summary>
        /// Never null after DataInit: zero-length when "additional_voice_table" has no entries.
        /// </summary>
        public CAddition[] m_Addition; // 追加２
        public class CAddition
        {
            public string m_sID; // 追加ボイスUnitName
            public string m_sPackFile; // ボイスパックファイル名
            /// <summary>
            /// The only float in the voice row, read with GetFloat from "timing".
            /// </summary>
            public float m_fTiming; // ボイス呼出タイミング
        }

        public string[] m_sReleaseCond; // ボイス解放条件
        public string[] m_sCombinationCharacterId; // 組み合わせキャラ
        public string m_sCombinationHeroineId; // ヒロインＩＤ**入力例: ID_TEST
        /// <summary>
        /// Read once with GetInt, unlike the category-list table, which re-reads a zero priority as
        /// a string.
        /// </summary>
        public int m_iDispPriority; // 表示優先順位*空ならボイスのほうのを参照*空白でもエラーにはしない**入力例: 2|1
        public string m_sDispCategory; // ボイス表示区分**入力例: booth
        public string m_sRelCondText;//ボイス解放条件テキスト
        public string m_sName;//ボイス名（トーク履歴に使う）
        public bool m_bListDispFlag; //ボイスリスト表示フラグ
    }


    /// <summary>
    /// キャラクターボイスデータテーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterVoice : CMasterRoot
    {
        /// <summary>
        /// Shared table instance for voice rows.
        /// </summary>
        public static DCharacterVoice m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterVoiceData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterVoiceData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            // Holds the current element of whichever sub-list is being copied; both loops below
            // reuse it.
            SelbeDex.Json.JsonNode siblingsNode = null;
            int num = 0;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_sCategory = SelbeDex.CJsonNodeCtr.GetString(json, "voice_category");
            cData.m_bCommonFlag = SelbeDex.CJsonNodeCtr.GetBool(json, "voice_common_flag");
            cData.m_sCharaDist = SelbeDex.CJsonNodeCtr.GetString(json, "character_distinction");
            cData.m_iWeight = SelbeDex.CJsonNodeCtr.GetInt(json, "weight");

            // ボイスファイル関連
            var sMainData = "voice_file_table";
            // Counts the main file list; the loop copies the file and pack file names of each
            // element.
            num = SelbeDex.CJsonNodeCtr.GetListCount(json, sMainData);
            // An empty list gives a zero-length array rather than null.
            cData.m_MainData = (num == 0) ? (new DCharacterVoiceData.CMainData[] { }) : new DCharacterVoiceData.CMainData[num];
            for (var i0 = 0; i0 < num; i0++)
            {
                cData.m_MainData[i0] = new DCharacterVoiceData.CMainData();
                // Taken from the list named by sMainData, which is "voice_file_table" at this
                // point.
                siblingsNode = json[sMainData][i0];
                cData.m_MainData[i0].m_sFile = SelbeDex.CJsonNodeCtr.GetString(siblingsNode, "voice_file");
                cData.m_MainData[i0].m_sPackFile = SelbeDex.CJsonNodeCtr.GetString(siblingsNode, "voice_pack_file");
            }

            // 追加ボイスファイル関連
            sMainData = "additional_voice_table";
            num = SelbeDex.CJsonNodeCtr.GetListCount(json, sMainData);
            // Same empty-array rule as the main file list.
            cData.m_Addition = (num == 0) ? (new DCharacterVoiceData.CAddition[] { }) : new DCharacterVoiceData.CAddition[num];
            for (var i0 = 0; i0 < num; i0++)
            {
                cData.m_Addition[i0] = new DCharacterVoiceData.CAddition();
                siblingsNode = json[sMainData][i0];
                cData.m_Addition[i0].m_sID = SelbeDex.CJsonNodeCtr.GetString(siblingsNode, "additional_voice");
                cData.m_Addition[i0].m_sPackFile = SelbeDex.CJsonNodeCtr.GetString(siblingsNode, "voice_pack_file");
                // Each additional entry carries its own pack file name and timing, read from the
                // element node.
                cData.m_Addition[i0].m_fTiming = SelbeDex.CJsonNodeCtr.GetFloat(siblingsNode, "timing");
            }


            // The release conditions and the combination character IDs are string lists; the
            // heroine ID is a single string.
            cData.m_sReleaseCond = SelbeDex.CJsonNodeCtr.GetStringList(json, "voice_rel_cond_table");
            //組み合わせキャラクターID設定
            cData.m_sCombinationCharacterId = SelbeDex.CJsonNodeCtr.GetStringList(json, "combination_character_id_table");
            cData.m_sCombinationHeroineId = SelbeDex.CJsonNodeCtr.GetString(json, "combination_heroine_id");

            // A zero from GetInt is stored as zero; this table does not re-read it as a string.
            cData.m_iDispPriority = SelbeDex.CJsonNodeCtr.GetInt(json, "disp_priority");
            cData.m_sDispCategory = SelbeDex.CJsonNodeCtr.GetString(json, "disp_category");
            cData.m_sRelCondText = SelbeDex.CJsonNodeCtr.GetString(json, "voice_rel_cond_text");
            cData.m_sName = SelbeDex.CJsonNodeCtr.GetString(json, "voice_name");
            cData.m_bListDispFlag = SelbeDex.CJsonNodeCtr.GetBool(json, "voice_list_disp_flag");
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterVoiceData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Null when the voice ID is not registered.
            DCharacterVoiceData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }


        private Dictionary<string, DCharacterVoiceData> m_Data = new Dictionary<string, DCharacterVoiceData>();
    }


    #endregion CharacterVoice

    #region CharacterVoiceCategoryList


    /// <summary>
    /// キャラクターボイスカテゴリーリストデータ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterVoiceCategoryListData : CMasterDataBase
    {
        public int m_iDispPriority; // 表示優先順位
    }


    /// <summary>
    /// キャラクターボイスカテゴリーリストデータテーブル
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DCharacterVoiceCategoryList : CMasterRoot
    {
        /// <summary>
        /// Shared table instance for voice category rows; GetDataAll exposes its whole dictionary.
        /// </summary>
        public static DCharacterVoiceCategoryList m_Instance = new();

        /// <summary>
        /// データ初期化
        /// </summary>
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // 初期化前に全削除
            m_Data.Clear();

            // データ数取得
            var iCount = i_JsonNode.Count;
            // データ数分ループ
            for (var i = 0; i < iCount; i++)
            {
                // データ初期化
                var cData = DataInit(i_JsonNode[i]);
                // 登録
                m_Data.Add(cData.m_sID, cData);
            }
        }

        /// <summary>
        /// data1行分初期化
        /// </summary>
        private DCharacterVoiceCategoryListData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // データ生成
            var cData = new DCharacterVoiceCategoryListData();
            // ベース初期化
            SelbeDex.Json.JsonNode json = i_JsonNode;
            cData.LoadBase(json);

            // データリスト設定
            cData.m_iDispPriority = SelbeDex.CJsonNodeCtr.GetInt(json, "disp_priority");
            // A priority of zero is taken as a failed integer read, so the value is read again as
            // a string and parsed. A stored "0" parses back to 0, and an empty string keeps 0. A
            // non-numeric string makes int.Parse throw, which aborts the whole table load.
            if (cData.m_iDispPriority == 0)//何かintで普通に取れない事があるのでその対応
            {
                // Reads the same "disp_priority" key a second time, as text.
                var sPriority = SelbeDex.CJsonNodeCtr.GetString(json, "disp_priority");
                if (!string.IsNullOrEmpty(sPriority))
                {
                    // int.Parse uses the current culture here.
                    cData.m_iDispPriority = int.Parse(sPriority);
                }
            }
            return cData;
        }

        /// <summary>
        /// ID指定でデータ取得
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="i_ID">データID</param>
        public static DCharacterVoiceCategoryListData GetData(string i_ID)
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // Null when the category ID is not registered.
            DCharacterVoiceCategoryListData cData = null;
            // 登録されていれば返す
            m_Instance.m_Data.TryGetValue(i_ID, out cData);
            return cData;
        }

        /// <summary>
        /// Returns the table's own dictionary, not a copy, so changes a caller makes to it alter
        /// what GetData later finds. Returns null only when m_Instance has been set to null.
        /// </summary>
        public static Dictionary<string, DCharacterVoiceCategoryListData> GetDataAll()
        {
            // マスターデータが生成されていなかったら
            if (m_Instance == null)
            {
                // エラー返す
                return null;
            }

            // The same object that Initialize clears, so a reload changes the contents seen
            // through a reference taken earlier.
            return m_Instance.m_Data;
        }

        /// <summary>
        /// Keys are category IDs; a repeated ID makes Initialize throw.
        /// </summary>
        private Dictionary<string, DCharacterVoiceCategoryListData> m_Data = new Dictionary<string, DCharacterVoiceCategoryListData>();
    }


    #endregion CharacterVoiceCategoryList

    #region ConstDef


    /// <summary>
    /// マスタデータで決め打ちしているconstデータ定義データ
    /// データ定義書. Excelファイル参照
    /// </summary>
    public class DConstDefData : CMasterDataBase
    {
        /// <summary>
        /// Each accessor below compares this tag to one exact string, and any other tag makes it
        /// return its default.
        /// </summary>
        public string m_sCast; // 型**入力例: 文字列|整数|小数点
        /// <summary>
        /// Kept as text; it is converted only when the matching accessor is called.
        /// </summary>
        public string m_sValue; // 値

        /// <summary>
        /// The value is parsed only when the type tag is exactly "小数点". Any other tag returns the
        /// default. double.Parse uses the invariant culture and throws on text it cannot parse.
        /// </summary>
        public double GetFloat(double defaultValue = 0)
        {
            // Exact, case-sensitive string comparison; a null tag is simply unequal and returns
            // the default.
            if (m_sCast != "小数点")
            {
                return defaultValue;
            }

            return double.Parse(m_sValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The default has no preset value here, so callers must pass one.
        /// </summary>
        public long GetInteger(long defaultValue)
        {
            // Any tag other than "整数" returns the given default without looking at m_sValue.
            if (m_sCast != "整数")
            {
                return defaultValue;
            }

            // Parsed with the current culture, unlike GetFloat, which uses the invariant culture.
            // Text that is not a valid long, or that is out of range, throws.
            return long.Parse(m_sValue);
        }


        /// <summary>
        /// The default is an empty string when none is passed.
        /// </summary>
        public string GetString(string defaultValue = "")
        {
            // Only the "文字列" tag returns the stored text; any other tag returns defaultValue.
            if (m_sCast != "文字列")
            {
                return defaultValue;
            }

            // Returned unparsed and may be null if m_sValue was never set.
            return m_sValue;
        }
    }


    #endregion ConstDef
}
