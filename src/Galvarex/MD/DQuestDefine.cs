/*
 * Names the fixed string values used for quest groups, quest types, damage categories, death
 * effects, enemy sizes, action steps, fixed frames and continue permission. The fields are static
 * readonly rather than const, so they cannot serve as switch case labels or attribute arguments;
 * compare them with == or Equals instead.
 */
namespace Galvarex.MD
{
    public static class DQuestDefine
    {
        //----------------------------------
        public static readonly string GROUP_MAIN        = "main_quest";     // メインクエストのグループID
        //----------------------------------
        public static readonly string GROUP_SUB         = "sub_quest";      // サブクエストのグループID
        //----------------------------------
        public static readonly string GROUP_EVENT       = "event_quest";    // イベントクエストのグループID
        
        //----------------------------------
        public static readonly string TYPE_MAIN         = "main";     // メインクエスト
        //----------------------------------
        public static readonly string TYPE_SUB          = "sub";      // サブクエスト
        //----------------------------------
        public static readonly string TYPE_EVENT        = "event";    // イベントクエスト
        //----------------------------------
        public static readonly string TYPE_ENHANCE      = "enhance";  // 強化クエスト
        //----------------------------------
        public static readonly string TYPE_FREE         = "free";     // フリークエスト
        //----------------------------------
        public static readonly string TYPE_WEEKLY       = "weekly";   // 週間クエスト

        //----------------------------------
        // ダメージ属性指定
        public static readonly string DMG_CATEGORY_DEPEND       = "dep";            // 依存
        public static readonly string DMG_CATEGORY_PHYSICAL     = "phy";            // 物理
        public static readonly string DMG_CATEGORY_SPECIAL      = "spe";            // 特殊
        /// <summary>
        /// MULTIPLE and HERESY differ only by the underscore, so a comparison must use the intended
        /// field.
        /// </summary>
        public static readonly string DMG_CATEGORY_MULTIPLE     = "physpe";         // 物理＆特殊
        /// <summary>
        /// Has no description in the code; treat it only as an exact key.
        /// </summary>
        public static readonly string DMG_CATEGORY_HERESY       = "phy_spe";
        public static readonly string DMG_CATEGORY_NONE         = "none";           // 無し

        //----------------------------------
        // 死亡演出指定
        public static readonly string DEAD_DIRECTION_COMMON_DEATH   = "zak_death";  // 雑魚死亡
        /// <summary>
        /// Death effect keys are matched as whole strings.
        /// </summary>
        public static readonly string DEAD_DIRECTION_BOSS_DEATH     = "bos_death";  // ボス死亡
        public static readonly string DEAD_DIRECTION_EVACUATION     = "evacuation"; // 逃げる
        public static readonly string DEAD_DIRECTION_STAY           = "stay";       // 留まる

        /// <summary>
        /// Size keys are separate strings. Nothing here maps them to numbers or orders them.
        /// </summary>
        public static readonly string ENEMY_SIZE_M      = "m_size";         // 標準サイズ
        public static readonly string ENEMY_SIZE_L      = "l_size";         // 大サイズ
        public static readonly string ENEMY_SIZE_LL     = "ll_size";        // 特大サイズ

        //----------------------------------
        // 行動ステップ指定
        public static readonly string ACT_STEP_FIRST    = "first_strike_step";  // 先制攻撃
        /// <summary>
        /// The two action step keys are full distinct strings, so any lookup must match them
        /// exactly.
        /// </summary>
        public static readonly string ACT_STEP_NORMAL   = "enemy_action_step";  // 通常行動

        //----------------------------------
        // 固定フレーム
        public static readonly string FIX_FRAME_ADD_CHARA   = "add_chara";      // 追加キャラ
        /// <summary>
        /// These fixed frame values carry no description in the code; use them only as exact keys.
        /// </summary>
        public static readonly string FIX_FRAME_USER_ENDE   = "user_ende";
        public static readonly string FIX_FRAME_CBS_FRAME   = "cbs_frame";
        public static readonly string FIX_FRAME_BON_INSERT  = "bonta_insert";
        public static readonly string FIX_FRAME_CNBS_FRAME  = "cnbs_frame";

        //----------------------------------
        // クエスト継続可否
        public static readonly string CONTINUE_CAN      = "can";          // コンティニュー可
        /// <summary>
        /// CONTINUE_CAN is a prefix of CONTINUE_CAN_NOT, so a StartsWith check would match both.
        /// Compare the whole string.
        /// </summary>
        public static readonly string CONTINUE_CAN_NOT  = "can_not";      // コンティニュー不可
    }
}
