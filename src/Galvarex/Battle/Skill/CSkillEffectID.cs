/*
 * Holds the string keys that identify skill effects in resource data, as prefixed numbered series
 * such as param_, abnml_, exc_ and dmg_qty_, plus readable aliases that point at chosen members of
 * those series. A static table maps each character type key to six exc_ IDs bundled in a struct. A
 * set of static predicates classifies an incoming effect ID by comparing it against the aliases.
 * The class has no state beyond that table, which the runtime builds once during type
 * initialization, so its members can be called in any order. Because the IDs are const strings
 * compared with ==, matching is ordinal and case-sensitive.
 */
namespace Galvarex.Battle.Skill
{
  /// <summary>
  /// リソース参照スキルエフェクトID
  /// </summary>
  public static class CSkillEffectID
  {
    /// <summary>
    /// Bundles six effect ID strings for one character type, filled by position through the
    /// constructor. As a struct it is copied on each read from the dictionary, so assigning a field
    /// of a looked-up value changes only the local copy and not the table entry. A default instance
    /// has every field null.
    /// </summary>
    public struct CharacterTypeRelation
    {
      /// <summary>
      /// Table entries fill these fields with consecutive exc_ IDs in declaration order, so for
      /// type_braver this field holds exc_97 and the five fields below hold exc_98 through exc_102.
      /// </summary>
      public string m_DealtCorrectUp;
      public string m_DealtCorrectDown;
      public string m_DealtCorrectIgnore;
      /// <summary>
      /// The three m_Taken fields take the fourth to sixth constructor arguments; for type_phantom
      /// they hold exc_172, exc_173 and exc_174.
      /// </summary>
      public string m_TakenCorrectUp;
      public string m_TakenCorrectDown;
      public string m_TakenCorrectIgnore;

      /// <summary>
      /// Assigns each argument to the field in the same position, so argument order must follow
      /// field order: the three Dealt values first, then the three Taken values. All six parameters
      /// are strings, so swapping two arguments still compiles and order is the only guard. No
      /// argument is checked, so a null passes straight into its field.
      /// </summary>
      public CharacterTypeRelation(string i_DealtCorrectUp, string i_DealtCorrectDown, string i_DealtCorrectIgnore, string i_TakenCorrectUp, string i_TakenCorrectDown, string i_TakenCorrectIgnore) {
        m_DealtCorrectUp = i_DealtCorrectUp;
        m_DealtCorrectDown = i_DealtCorrectDown;
        m_DealtCorrectIgnore = i_DealtCorrectIgnore;
        m_TakenCorrectUp = i_TakenCorrectUp;
        m_TakenCorrectDown = i_TakenCorrectDown;
        m_TakenCorrectIgnore = i_TakenCorrectIgnore;
      }
    }

    /// <summary>
    /// Keyed by character type string and filled with Add calls when the class is first used, so a
    /// repeated key would make type initialization throw and leave the whole class unusable. Each
    /// entry takes six consecutive exc_ IDs, starting at exc_97 and advancing by six per type: 13
    /// types times 6 gives 78 IDs, ending at exc_174 for type_phantom. The EXC_ constants are
    /// declared further down, but as compile-time constants their values are available here
    /// regardless of order. With the default comparer, lookups are case-sensitive; the indexer
    /// throws KeyNotFoundException for an unknown key, while TryGetValue returns false.
    /// </summary>
    public static readonly System.Collections.Generic.Dictionary<string, CharacterTypeRelation> m_CharacterTypeRelation = new System.Collections.Generic.Dictionary<string, CharacterTypeRelation>(){
            {"type_braver", new CharacterTypeRelation(EXC_97, EXC_98, EXC_99, EXC_100, EXC_101, EXC_102)},
            {"type_shooter", new CharacterTypeRelation(EXC_103, EXC_104, EXC_105, EXC_106, EXC_107, EXC_108)},
            {"type_penetrator", new CharacterTypeRelation(EXC_109, EXC_110, EXC_111, EXC_112, EXC_113, EXC_114)},
            {"type_mystic", new CharacterTypeRelation(EXC_115, EXC_116, EXC_117, EXC_118, EXC_119, EXC_120)},
            {"type_strider", new CharacterTypeRelation(EXC_121, EXC_122, EXC_123, EXC_124, EXC_125, EXC_126)},
            {"type_crusher", new CharacterTypeRelation(EXC_127, EXC_128, EXC_129, EXC_130, EXC_131, EXC_132)},
            {"type_trickstar", new CharacterTypeRelation(EXC_133, EXC_134, EXC_135, EXC_136, EXC_137, EXC_138)},
            {"type_ignite", new CharacterTypeRelation(EXC_139, EXC_140, EXC_141, EXC_142, EXC_143, EXC_144)},
            {"type_extend", new CharacterTypeRelation(EXC_145, EXC_146, EXC_147, EXC_148, EXC_149, EXC_150)},
            {"type_variable", new CharacterTypeRelation(EXC_151, EXC_152, EXC_153, EXC_154, EXC_155, EXC_156)},
            {"type_reaper", new CharacterTypeRelation(EXC_157, EXC_158, EXC_159, EXC_160, EXC_161, EXC_162)},
            {"type_twinkle", new CharacterTypeRelation(EXC_163, EXC_164, EXC_165, EXC_166, EXC_167, EXC_168)},
            {"type_phantom", new CharacterTypeRelation(EXC_169, EXC_170, EXC_171, EXC_172, EXC_173, EXC_174)},
        };

    //指定キー
    public const string PARAM_1 = "param_1";
    /// <summary>
    /// In this series each value is its constant name in lower case, so PARAM_12 is "param_12",
    /// running from param_1 to param_69. NO_EFFECT further down uses "param_0", one below the start
    /// of this range.
    /// </summary>
    public const string PARAM_2 = "param_2";
    public const string PARAM_3 = "param_3";
    public const string PARAM_4 = "param_4";
    public const string PARAM_5 = "param_5";
    public const string PARAM_6 = "param_6";
    public const string PARAM_7 = "param_7";
    public const string PARAM_8 = "param_8";
    public const string PARAM_9 = "param_9";
    public const string PARAM_10 = "param_10";
    public const string PARAM_11 = "param_11";
    public const string PARAM_12 = "param_12";
    public const string PARAM_13 = "param_13";
    public const string PARAM_14 = "param_14";
    public const string PARAM_15 = "param_15";
    public const string PARAM_16 = "param_16";
    public const string PARAM_17 = "param_17";
    public const string PARAM_18 = "param_18";
    public const string PARAM_19 = "param_19";
    public const string PARAM_20 = "param_20";
    public const string PARAM_21 = "param_21";
    public const string PARAM_22 = "param_22";
    public const string PARAM_23 = "param_23";
    public const string PARAM_24 = "param_24";
    public const string PARAM_25 = "param_25";
    public const string PARAM_26 = "param_26";
    public const string PARAM_27 = "param_27";
    public const string PARAM_28 = "param_28";
    public const string PARAM_29 = "param_29";
    public const string PARAM_30 = "param_30";
    public const string PARAM_31 = "param_31";
    public const string PARAM_32 = "param_32";
    public const string PARAM_33 = "param_33";
    public const string PARAM_34 = "param_34";
    public const string PARAM_35 = "param_35";
    public const string PARAM_36 = "param_36";
    public const string PARAM_37 = "param_37";
    public const string PARAM_38 = "param_38";
    public const string PARAM_39 = "param_39";
    public const string PARAM_40 = "param_40";
    public const string PARAM_41 = "param_41";
    public const string PARAM_42 = "param_42";
    public const string PARAM_43 = "param_43";
    public const string PARAM_44 = "param_44";
    public const string PARAM_45 = "param_45";
    public const string PARAM_46 = "param_46";
    public const string PARAM_47 = "param_47";
    public const string PARAM_48 = "param_48";
    public const string PARAM_49 = "param_49";
    public const string PARAM_50 = "param_50";
    public const string PARAM_51 = "param_51";
    public const string PARAM_52 = "param_52";
    public const string PARAM_53 = "param_53";
    public const string PARAM_54 = "param_54";
    public const string PARAM_55 = "param_55";
    public const string PARAM_56 = "param_56";
    public const string PARAM_57 = "param_57";
    public const string PARAM_58 = "param_58";
    public const string PARAM_59 = "param_59";
    public const string PARAM_60 = "param_60";
    public const string PARAM_61 = "param_61";
    public const string PARAM_62 = "param_62";
    public const string PARAM_63 = "param_63";
    public const string PARAM_64 = "param_64";
    public const string PARAM_65 = "param_65";
    public const string PARAM_66 = "param_66";
    public const string PARAM_67 = "param_67";
    public const string PARAM_68 = "param_68";
    public const string PARAM_69 = "param_69";

    /// <summary>
    /// cnt_ series, cnt_1 to cnt_16. All sixteen get count aliases further down, from
    /// LIMIT_BREAK_UP at cnt_1 to ALL_SKILL_CNT_DOWN at cnt_16.
    /// </summary>
    public const string CNT_1 = "cnt_1";
    public const string CNT_2 = "cnt_2";
    public const string CNT_3 = "cnt_3";
    public const string CNT_4 = "cnt_4";
    public const string CNT_5 = "cnt_5";
    public const string CNT_6 = "cnt_6";
    public const string CNT_7 = "cnt_7";
    public const string CNT_8 = "cnt_8";
    public const string CNT_9 = "cnt_9";
    public const string CNT_10 = "cnt_10";
    public const string CNT_11 = "cnt_11";
    public const string CNT_12 = "cnt_12";
    public const string CNT_13 = "cnt_13";
    public const string CNT_14 = "cnt_14";
    public const string CNT_15 = "cnt_15";
    public const string CNT_16 = "cnt_16";

    /// <summary>
    /// crt_ series, crt_1 to crt_20. The aliases split it into two blocks of ten: crt_1 to crt_10
    /// for CRT_INC_* and crt_11 to crt_20 for CRT_AMP_*. Each block lists the plain, turn, act and
    /// taken up/down pairs first, then the two HP variants.
    /// </summary>
    public const string CRT_1 = "crt_1";
    public const string CRT_2 = "crt_2";
    public const string CRT_3 = "crt_3";
    public const string CRT_4 = "crt_4";
    public const string CRT_5 = "crt_5";
    public const string CRT_6 = "crt_6";
    public const string CRT_7 = "crt_7";
    public const string CRT_8 = "crt_8";
    public const string CRT_9 = "crt_9";
    public const string CRT_10 = "crt_10";
    public const string CRT_11 = "crt_11";
    public const string CRT_12 = "crt_12";
    public const string CRT_13 = "crt_13";
    public const string CRT_14 = "crt_14";
    public const string CRT_15 = "crt_15";
    public const string CRT_16 = "crt_16";
    public const string CRT_17 = "crt_17";
    public const string CRT_18 = "crt_18";
    public const string CRT_19 = "crt_19";
    public const string CRT_20 = "crt_20";

    /// <summary>
    /// dmg_qty_ series, dmg_qty_1 to dmg_qty_55. The aliases below use 3 to 12 for DMG_DEALT_*, 13
    /// to 22 for DMG_TAKEN_*, 37 to 46 for SPSKL_DMG_*, 51 for SMASH_DMG_UP and 52 to 55 for
    /// TRUE_DMG_*. The other indices have no alias in this class and can be matched only through
    /// the raw constant.
    /// </summary>
    public const string DMG_QTY_1 = "dmg_qty_1";
    public const string DMG_QTY_2 = "dmg_qty_2";
    public const string DMG_QTY_3 = "dmg_qty_3";
    public const string DMG_QTY_4 = "dmg_qty_4";
    public const string DMG_QTY_5 = "dmg_qty_5";
    public const string DMG_QTY_6 = "dmg_qty_6";
    public const string DMG_QTY_7 = "dmg_qty_7";
    public const string DMG_QTY_8 = "dmg_qty_8";
    public const string DMG_QTY_9 = "dmg_qty_9";
    public const string DMG_QTY_10 = "dmg_qty_10";
    public const string DMG_QTY_11 = "dmg_qty_11";
    public const string DMG_QTY_12 = "dmg_qty_12";
    public const string DMG_QTY_13 = "dmg_qty_13";
    public const string DMG_QTY_14 = "dmg_qty_14";
    public const string DMG_QTY_15 = "dmg_qty_15";
    public const string DMG_QTY_16 = "dmg_qty_16";
    public const string DMG_QTY_17 = "dmg_qty_17";
    public const string DMG_QTY_18 = "dmg_qty_18";
    public const string DMG_QTY_19 = "dmg_qty_19";
    public const string DMG_QTY_20 = "dmg_qty_20";
    public const string DMG_QTY_21 = "dmg_qty_21";
    public const string DMG_QTY_22 = "dmg_qty_22";
    public const string DMG_QTY_23 = "dmg_qty_23";
    public const string DMG_QTY_24 = "dmg_qty_24";
    public const string DMG_QTY_25 = "dmg_qty_25";
    public const string DMG_QTY_26 = "dmg_qty_26";
    public const string DMG_QTY_27 = "dmg_qty_27";
    public const string DMG_QTY_28 = "dmg_qty_28";
    public const string DMG_QTY_29 = "dmg_qty_29";
    public const string DMG_QTY_30 = "dmg_qty_30";
    public const string DMG_QTY_31 = "dmg_qty_31";
    public const string DMG_QTY_32 = "dmg_qty_32";
    public const string DMG_QTY_33 = "dmg_qty_33";
    public const string DMG_QTY_34 = "dmg_qty_34";
    public const string DMG_QTY_35 = "dmg_qty_35";
    public const string DMG_QTY_36 = "dmg_qty_36";
    public const string DMG_QTY_37 = "dmg_qty_37";
    public const string DMG_QTY_38 = "dmg_qty_38";
    public const string DMG_QTY_39 = "dmg_qty_39";
    public const string DMG_QTY_40 = "dmg_qty_40";
    public const string DMG_QTY_41 = "dmg_qty_41";
    public const string DMG_QTY_42 = "dmg_qty_42";
    public const string DMG_QTY_43 = "dmg_qty_43";
    public const string DMG_QTY_44 = "dmg_qty_44";
    public const string DMG_QTY_45 = "dmg_qty_45";
    public const string DMG_QTY_46 = "dmg_qty_46";
    public const string DMG_QTY_47 = "dmg_qty_47";
    public const string DMG_QTY_48 = "dmg_qty_48";
    public const string DMG_QTY_49 = "dmg_qty_49";
    public const string DMG_QTY_50 = "dmg_qty_50";
    public const string DMG_QTY_51 = "dmg_qty_51";
    public const string DMG_QTY_52 = "dmg_qty_52";
    public const string DMG_QTY_53 = "dmg_qty_53";
    public const string DMG_QTY_54 = "dmg_qty_54";
    public const string DMG_QTY_55 = "dmg_qty_55";

    /// <summary>
    /// tgt_ope_ series, tgt_ope_1 to tgt_ope_11. The HATE_* aliases cover tgt_ope_1 to tgt_ope_8,
    /// leaving 9 to 11 reachable only through these raw constants.
    /// </summary>
    public const string TGT_OPE_1 = "tgt_ope_1";
    public const string TGT_OPE_2 = "tgt_ope_2";
    public const string TGT_OPE_3 = "tgt_ope_3";
    public const string TGT_OPE_4 = "tgt_ope_4";
    public const string TGT_OPE_5 = "tgt_ope_5";
    public const string TGT_OPE_6 = "tgt_ope_6";
    public const string TGT_OPE_7 = "tgt_ope_7";
    public const string TGT_OPE_8 = "tgt_ope_8";
    public const string TGT_OPE_9 = "tgt_ope_9";
    public const string TGT_OPE_10 = "tgt_ope_10";
    public const string TGT_OPE_11 = "tgt_ope_11";

    /// <summary>
    /// abnml_ series, abnml_1 to abnml_175. The named status aliases take every seventh index from
    /// 1 to 64 (1, 8, 15, and so on), then from 78 to 162 in steps of seven, so 71 and the indices
    /// between picks have no alias in this class.
    /// </summary>
    public const string ABNML_1 = "abnml_1";
    public const string ABNML_2 = "abnml_2";
    public const string ABNML_3 = "abnml_3";
    public const string ABNML_4 = "abnml_4";
    public const string ABNML_5 = "abnml_5";
    public const string ABNML_6 = "abnml_6";
    public const string ABNML_7 = "abnml_7";
    public const string ABNML_8 = "abnml_8";
    public const string ABNML_9 = "abnml_9";
    public const string ABNML_10 = "abnml_10";
    public const string ABNML_11 = "abnml_11";
    public const string ABNML_12 = "abnml_12";
    public const string ABNML_13 = "abnml_13";
    public const string ABNML_14 = "abnml_14";
    public const string ABNML_15 = "abnml_15";
    public const string ABNML_16 = "abnml_16";
    public const string ABNML_17 = "abnml_17";
    public const string ABNML_18 = "abnml_18";
    public const string ABNML_19 = "abnml_19";
    public const string ABNML_20 = "abnml_20";
    public const string ABNML_21 = "abnml_21";
    public const string ABNML_22 = "abnml_22";
    public const string ABNML_23 = "abnml_23";
    public const string ABNML_24 = "abnml_24";
    public const string ABNML_25 = "abnml_25";
    public const string ABNML_26 = "abnml_26";
    public const string ABNML_27 = "abnml_27";
    public const string ABNML_28 = "abnml_28";
    public const string ABNML_29 = "abnml_29";
    public const string ABNML_30 = "abnml_30";
    public const string ABNML_31 = "abnml_31";
    public const string ABNML_32 = "abnml_32";
    public const string ABNML_33 = "abnml_33";
    public const string ABNML_34 = "abnml_34";
    public const string ABNML_35 = "abnml_35";
    public const string ABNML_36 = "abnml_36";
    public const string ABNML_37 = "abnml_37";
    public const string ABNML_38 = "abnml_38";
    public const string ABNML_39 = "abnml_39";
    public const string ABNML_40 = "abnml_40";
    public const string ABNML_41 = "abnml_41";
    public const string ABNML_42 = "abnml_42";
    public const string ABNML_43 = "abnml_43";
    public const string ABNML_44 = "abnml_44";
    public const string ABNML_45 = "abnml_45";
    public const string ABNML_46 = "abnml_46";
    public const string ABNML_47 = "abnml_47";
    public const string ABNML_48 = "abnml_48";
    public const string ABNML_49 = "abnml_49";
    public const string ABNML_50 = "abnml_50";
    public const string ABNML_51 = "abnml_51";
    public const string ABNML_52 = "abnml_52";
    public const string ABNML_53 = "abnml_53";
    public const string ABNML_54 = "abnml_54";
    public const string ABNML_55 = "abnml_55";
    public const string ABNML_56 = "abnml_56";
    public const string ABNML_57 = "abnml_57";
    public const string ABNML_58 = "abnml_58";
    public const string ABNML_59 = "abnml_59";
    public const string ABNML_60 = "abnml_60";
    public const string ABNML_61 = "abnml_61";
    public const string ABNML_62 = "abnml_62";
    public const string ABNML_63 = "abnml_63";
    public const string ABNML_64 = "abnml_64";
    public const string ABNML_65 = "abnml_65";
    public const string ABNML_66 = "abnml_66";
    public const string ABNML_67 = "abnml_67";
    public const string ABNML_68 = "abnml_68";
    public const string ABNML_69 = "abnml_69";
    public const string ABNML_70 = "abnml_70";
    public const string ABNML_71 = "abnml_71";
    public const string ABNML_72 = "abnml_72";
    public const string ABNML_73 = "abnml_73";
    public const string ABNML_74 = "abnml_74";
    public const string ABNML_75 = "abnml_75";
    public const string ABNML_76 = "abnml_76";
    public const string ABNML_77 = "abnml_77";
    public const string ABNML_78 = "abnml_78";
    public const string ABNML_79 = "abnml_79";
    public const string ABNML_80 = "abnml_80";
    public const string ABNML_81 = "abnml_81";
    public const string ABNML_82 = "abnml_82";
    public const string ABNML_83 = "abnml_83";
    public const string ABNML_84 = "abnml_84";
    public const string ABNML_85 = "abnml_85";
    public const string ABNML_86 = "abnml_86";
    public const string ABNML_87 = "abnml_87";
    public const string ABNML_88 = "abnml_88";
    public const string ABNML_89 = "abnml_89";
    public const string ABNML_90 = "abnml_90";
    public const string ABNML_91 = "abnml_91";
    public const string ABNML_92 = "abnml_92";
    public const string ABNML_93 = "abnml_93";
    public const string ABNML_94 = "abnml_94";
    public const string ABNML_95 = "abnml_95";
    public const string ABNML_96 = "abnml_96";
    public const string ABNML_97 = "abnml_97";
    public const string ABNML_98 = "abnml_98";
    public const string ABNML_99 = "abnml_99";
    public const string ABNML_100 = "abnml_100";
    public const string ABNML_101 = "abnml_101";
    public const string ABNML_102 = "abnml_102";
    public const string ABNML_103 = "abnml_103";
    public const string ABNML_104 = "abnml_104";
    public const string ABNML_105 = "abnml_105";
    public const string ABNML_106 = "abnml_106";
    public const string ABNML_107 = "abnml_107";
    public const string ABNML_108 = "abnml_108";
    public const string ABNML_109 = "abnml_109";
    public const string ABNML_110 = "abnml_110";
    public const string ABNML_111 = "abnml_111";
    public const string ABNML_112 = "abnml_112";
    public const string ABNML_113 = "abnml_113";
    public const string ABNML_114 = "abnml_114";
    public const string ABNML_115 = "abnml_115";
    public const string ABNML_116 = "abnml_116";
    public const string ABNML_117 = "abnml_117";
    public const string ABNML_118 = "abnml_118";
    public const string ABNML_119 = "abnml_119";
    public const string ABNML_120 = "abnml_120";
    public const string ABNML_121 = "abnml_121";
    public const string ABNML_122 = "abnml_122";
    public const string ABNML_123 = "abnml_123";
    public const string ABNML_124 = "abnml_124";
    public const string ABNML_125 = "abnml_125";
    public const string ABNML_126 = "abnml_126";
    public const string ABNML_127 = "abnml_127";
    public const string ABNML_128 = "abnml_128";
    public const string ABNML_129 = "abnml_129";
    public const string ABNML_130 = "abnml_130";
    public const string ABNML_131 = "abnml_131";
    public const string ABNML_132 = "abnml_132";
    public const string ABNML_133 = "abnml_133";
    public const string ABNML_134 = "abnml_134";
    public const string ABNML_135 = "abnml_135";
    public const string ABNML_136 = "abnml_136";
    public const string ABNML_137 = "abnml_137";
    public const string ABNML_138 = "abnml_138";
    public const string ABNML_139 = "abnml_139";
    public const string ABNML_140 = "abnml_140";
    public const string ABNML_141 = "abnml_141";
    public const string ABNML_142 = "abnml_142";
    public const string ABNML_143 = "abnml_143";
    public const string ABNML_144 = "abnml_144";
    public const string ABNML_145 = "abnml_145";
    public const string ABNML_146 = "abnml_146";
    public const string ABNML_147 = "abnml_147";
    public const string ABNML_148 = "abnml_148";
    public const string ABNML_149 = "abnml_149";
    public const string ABNML_150 = "abnml_150";
    public const string ABNML_151 = "abnml_151";
    public const string ABNML_152 = "abnml_152";
    public const string ABNML_153 = "abnml_153";
    public const string ABNML_154 = "abnml_154";
    public const string ABNML_155 = "abnml_155";
    public const string ABNML_156 = "abnml_156";
    public const string ABNML_157 = "abnml_157";
    public const string ABNML_158 = "abnml_158";
    public const string ABNML_159 = "abnml_159";
    public const string ABNML_160 = "abnml_160";
    public const string ABNML_161 = "abnml_161";
    public const string ABNML_162 = "abnml_162";
    public const string ABNML_163 = "abnml_163";
    public const string ABNML_164 = "abnml_164";
    public const string ABNML_165 = "abnml_165";
    public const string ABNML_166 = "abnml_166";
    public const string ABNML_167 = "abnml_167";
    public const string ABNML_168 = "abnml_168";
    public const string ABNML_169 = "abnml_169";
    public const string ABNML_170 = "abnml_170";
    public const string ABNML_171 = "abnml_171";
    public const string ABNML_172 = "abnml_172";
    public const string ABNML_173 = "abnml_173";
    public const string ABNML_174 = "abnml_174";
    public const string ABNML_175 = "abnml_175";

    /// <summary>
    /// Unlike every other series, these values begin with an uppercase letter ("Instant_death_1").
    /// String == is case-sensitive, so data must carry exactly this spelling to match.
    /// </summary>
    public const string INSTANT_DEATH_1 = "Instant_death_1";
    public const string INSTANT_DEATH_2 = "Instant_death_2";
    public const string INSTANT_DEATH_3 = "Instant_death_3";
    public const string INSTANT_DEATH_4 = "Instant_death_4";
    public const string INSTANT_DEATH_5 = "Instant_death_5";
    public const string INSTANT_DEATH_6 = "Instant_death_6";

    /// <summary>
    /// def_thru_ series, def_thru_1 to def_thru_6. No alias or predicate in this class refers to
    /// them.
    /// </summary>
    public const string DEF_THRU_1 = "def_thru_1";
    public const string DEF_THRU_2 = "def_thru_2";
    public const string DEF_THRU_3 = "def_thru_3";
    public const string DEF_THRU_4 = "def_thru_4";
    public const string DEF_THRU_5 = "def_thru_5";
    public const string DEF_THRU_6 = "def_thru_6";

    /// <summary>
    /// exc_ series, exc_1 to exc_190. exc_97 through exc_174 feed the character type table above.
    /// Other indices back aliases such as the FORCIBLY_ROTATION group (exc_1 to exc_6), GUTS
    /// (exc_45) and SPHERE_GENERATE (exc_177).
    /// </summary>
    public const string EXC_1 = "exc_1";
    public const string EXC_2 = "exc_2";
    public const string EXC_3 = "exc_3";
    public const string EXC_4 = "exc_4";
    public const string EXC_5 = "exc_5";
    public const string EXC_6 = "exc_6";
    public const string EXC_7 = "exc_7";
    public const string EXC_8 = "exc_8";
    public const string EXC_9 = "exc_9";
    public const string EXC_10 = "exc_10";
    public const string EXC_11 = "exc_11";
    public const string EXC_12 = "exc_12";
    public const string EXC_13 = "exc_13";
    public const string EXC_14 = "exc_14";
    public const string EXC_15 = "exc_15";
    public const string EXC_16 = "exc_16";
    public const string EXC_17 = "exc_17";
    public const string EXC_18 = "exc_18";
    public const string EXC_19 = "exc_19";
    public const string EXC_20 = "exc_20";
    public const string EXC_21 = "exc_21";
    public const string EXC_22 = "exc_22";
    public const string EXC_23 = "exc_23";
    public const string EXC_24 = "exc_24";
    public const string EXC_25 = "exc_25";
    public const string EXC_26 = "exc_26";
    public const string EXC_27 = "exc_27";
    public const string EXC_28 = "exc_28";
    public const string EXC_29 = "exc_29";
    public const string EXC_30 = "exc_30";
    public const string EXC_31 = "exc_31";
    public const string EXC_32 = "exc_32";
    public const string EXC_33 = "exc_33";
    public const string EXC_34 = "exc_34";
    public const string EXC_35 = "exc_35";
    public const string EXC_36 = "exc_36";
    public const string EXC_37 = "exc_37";
    public const string EXC_38 = "exc_38";
    public const string EXC_39 = "exc_39";
    public const string EXC_40 = "exc_40";
    public const string EXC_41 = "exc_41";
    public const string EXC_42 = "exc_42";
    public const string EXC_43 = "exc_43";
    public const string EXC_44 = "exc_44";
    public const string EXC_45 = "exc_45";
    public const string EXC_46 = "exc_46";
    public const string EXC_47 = "exc_47";
    public const string EXC_48 = "exc_48";
    public const string EXC_49 = "exc_49";
    public const string EXC_50 = "exc_50";
    public const string EXC_51 = "exc_51";
    public const string EXC_52 = "exc_52";
    public const string EXC_53 = "exc_53";
    public const string EXC_54 = "exc_54";
    public const string EXC_55 = "exc_55";
    public const string EXC_56 = "exc_56";
    public const string EXC_57 = "exc_57";
    public const string EXC_58 = "exc_58";
    public const string EXC_59 = "exc_59";
    public const string EXC_60 = "exc_60";
    public const string EXC_61 = "exc_61";
    public const string EXC_62 = "exc_62";
    public const string EXC_63 = "exc_63";
    public const string EXC_64 = "exc_64";
    public const string EXC_65 = "exc_65";
    public const string EXC_66 = "exc_66";
    public const string EXC_67 = "exc_67";
    public const string EXC_68 = "exc_68";
    public const string EXC_69 = "exc_69";
    public const string EXC_70 = "exc_70";
    public const string EXC_71 = "exc_71";
    public const string EXC_72 = "exc_72";
    public const string EXC_73 = "exc_73";
    public const string EXC_74 = "exc_74";
    public const string EXC_75 = "exc_75";
    public const string EXC_76 = "exc_76";
    public const string EXC_77 = "exc_77";
    public const string EXC_78 = "exc_78";
    public const string EXC_79 = "exc_79";
    public const string EXC_80 = "exc_80";
    public const string EXC_81 = "exc_81";
    public const string EXC_82 = "exc_82";
    public const string EXC_83 = "exc_83";
    public const string EXC_84 = "exc_84";
    public const string EXC_85 = "exc_85";
    public const string EXC_86 = "exc_86";
    public const string EXC_87 = "exc_87";
    public const string EXC_88 = "exc_88";
    public const string EXC_89 = "exc_89";
    public const string EXC_90 = "exc_90";
    public const string EXC_91 = "exc_91";
    public const string EXC_92 = "exc_92";
    public const string EXC_93 = "exc_93";
    public const string EXC_94 = "exc_94";
    public const string EXC_95 = "exc_95";
    public const string EXC_96 = "exc_96";
    /// <summary>
    /// First ID in the character type table, used as type_braver's first field. The table reads
    /// these constants by name, so changing any value from here through EXC_174 changes the ID
    /// stored for the matching type and field.
    /// </summary>
    public const string EXC_97 = "exc_97";
    public const string EXC_98 = "exc_98";
    public const string EXC_99 = "exc_99";
    public const string EXC_100 = "exc_100";
    public const string EXC_101 = "exc_101";
    public const string EXC_102 = "exc_102";
    public const string EXC_103 = "exc_103";
    public const string EXC_104 = "exc_104";
    public const string EXC_105 = "exc_105";
    public const string EXC_106 = "exc_106";
    public const string EXC_107 = "exc_107";
    public const string EXC_108 = "exc_108";
    public const string EXC_109 = "exc_109";
    public const string EXC_110 = "exc_110";
    public const string EXC_111 = "exc_111";
    public const string EXC_112 = "exc_112";
    public const string EXC_113 = "exc_113";
    public const string EXC_114 = "exc_114";
    public const string EXC_115 = "exc_115";
    public const string EXC_116 = "exc_116";
    public const string EXC_117 = "exc_117";
    public const string EXC_118 = "exc_118";
    public const string EXC_119 = "exc_119";
    public const string EXC_120 = "exc_120";
    public const string EXC_121 = "exc_121";
    public const string EXC_122 = "exc_122";
    public const string EXC_123 = "exc_123";
    public const string EXC_124 = "exc_124";
    public const string EXC_125 = "exc_125";
    public const string EXC_126 = "exc_126";
    public const string EXC_127 = "exc_127";
    public const string EXC_128 = "exc_128";
    public const string EXC_129 = "exc_129";
    public const string EXC_130 = "exc_130";
    public const string EXC_131 = "exc_131";
    public const string EXC_132 = "exc_132";
    public const string EXC_133 = "exc_133";
    public const string EXC_134 = "exc_134";
    public const string EXC_135 = "exc_135";
    public const string EXC_136 = "exc_136";
    public const string EXC_137 = "exc_137";
    public const string EXC_138 = "exc_138";
    public const string EXC_139 = "exc_139";
    public const string EXC_140 = "exc_140";
    public const string EXC_141 = "exc_141";
    public const string EXC_142 = "exc_142";
    public const string EXC_143 = "exc_143";
    public const string EXC_144 = "exc_144";
    public const string EXC_145 = "exc_145";
    public const string EXC_146 = "exc_146";
    public const string EXC_147 = "exc_147";
    public const string EXC_148 = "exc_148";
    public const string EXC_149 = "exc_149";
    public const string EXC_150 = "exc_150";
    public const string EXC_151 = "exc_151";
    public const string EXC_152 = "exc_152";
    public const string EXC_153 = "exc_153";
    public const string EXC_154 = "exc_154";
    public const string EXC_155 = "exc_155";
    public const string EXC_156 = "exc_156";
    public const string EXC_157 = "exc_157";
    public const string EXC_158 = "exc_158";
    public const string EXC_159 = "exc_159";
    public const string EXC_160 = "exc_160";
    public const string EXC_161 = "exc_161";
    public const string EXC_162 = "exc_162";
    public const string EXC_163 = "exc_163";
    public const string EXC_164 = "exc_164";
    public const string EXC_165 = "exc_165";
    public const string EXC_166 = "exc_166";
    public const string EXC_167 = "exc_167";
    public const string EXC_168 = "exc_168";
    public const string EXC_169 = "exc_169";
    public const string EXC_170 = "exc_170";
    public const string EXC_171 = "exc_171";
    public const string EXC_172 = "exc_172";
    public const string EXC_173 = "exc_173";
    public const string EXC_174 = "exc_174";
    public const string EXC_175 = "exc_175";
    public const string EXC_176 = "exc_176";
    public const string EXC_177 = "exc_177";
    public const string EXC_178 = "exc_178";
    public const string EXC_179 = "exc_179";
    public const string EXC_180 = "exc_180";
    public const string EXC_181 = "exc_181";
    public const string EXC_182 = "exc_182";
    public const string EXC_183 = "exc_183";
    public const string EXC_184 = "exc_184";
    public const string EXC_185 = "exc_185";
    public const string EXC_186 = "exc_186";
    public const string EXC_187 = "exc_187";
    public const string EXC_188 = "exc_188";
    public const string EXC_189 = "exc_189";
    public const string EXC_190 = "exc_190";

    /// <summary>
    /// attach_ series, attach_1 to attach_3, aliased in index order by ATTACH_NATK, ATTACH_SKILL
    /// and ATTACH_ALL.
    /// </summary>
    public const string ATTACH_1 = "attach_1";
    public const string ATTACH_2 = "attach_2";
    public const string ATTACH_3 = "attach_3";

    /// <summary>
    /// rcvr_ series, rcvr_1 to rcvr_26. Only some indices get recovery aliases below: 1 to 6, 8, 9,
    /// 10, 15, 17, 18, 20 and 21.
    /// </summary>
    public const string RCVR_1 = "rcvr_1";
    public const string RCVR_2 = "rcvr_2";
    public const string RCVR_3 = "rcvr_3";
    public const string RCVR_4 = "rcvr_4";
    public const string RCVR_5 = "rcvr_5";
    public const string RCVR_6 = "rcvr_6";
    public const string RCVR_7 = "rcvr_7";
    public const string RCVR_8 = "rcvr_8";
    public const string RCVR_9 = "rcvr_9";
    public const string RCVR_10 = "rcvr_10";
    public const string RCVR_11 = "rcvr_11";
    public const string RCVR_12 = "rcvr_12";
    public const string RCVR_13 = "rcvr_13";
    public const string RCVR_14 = "rcvr_14";
    public const string RCVR_15 = "rcvr_15";
    public const string RCVR_16 = "rcvr_16";
    public const string RCVR_17 = "rcvr_17";
    public const string RCVR_18 = "rcvr_18";
    public const string RCVR_19 = "rcvr_19";
    public const string RCVR_20 = "rcvr_20";
    public const string RCVR_21 = "rcvr_21";
    public const string RCVR_22 = "rcvr_22";
    public const string RCVR_23 = "rcvr_23";
    public const string RCVR_24 = "rcvr_24";
    public const string RCVR_25 = "rcvr_25";
    public const string RCVR_26 = "rcvr_26";

    /// <summary>
    /// dir_dmg_ series, dir_dmg_1 to dir_dmg_17. The HP_DAMAGE_* aliases take 1 to 6, and the
    /// NORMAL_ATK_* aliases take 14, 16 and 17.
    /// </summary>
    public const string DIR_DMG_1 = "dir_dmg_1";
    public const string DIR_DMG_2 = "dir_dmg_2";
    public const string DIR_DMG_3 = "dir_dmg_3";
    public const string DIR_DMG_4 = "dir_dmg_4";
    public const string DIR_DMG_5 = "dir_dmg_5";
    public const string DIR_DMG_6 = "dir_dmg_6";
    public const string DIR_DMG_7 = "dir_dmg_7";
    public const string DIR_DMG_8 = "dir_dmg_8";
    public const string DIR_DMG_9 = "dir_dmg_9";
    public const string DIR_DMG_10 = "dir_dmg_10";
    public const string DIR_DMG_11 = "dir_dmg_11";
    public const string DIR_DMG_12 = "dir_dmg_12";
    public const string DIR_DMG_13 = "dir_dmg_13";
    public const string DIR_DMG_14 = "dir_dmg_14";
    public const string DIR_DMG_15 = "dir_dmg_15";
    public const string DIR_DMG_16 = "dir_dmg_16";
    public const string DIR_DMG_17 = "dir_dmg_17";

    //体力
    public const string NO_EFFECT = "param_0";
    /// <summary>
    /// Each status alias is a const copy of a raw abnml_ constant, so POISON equals "abnml_1" and a
    /// check against either name matches the same string. Because these are compile-time constants,
    /// other assemblies embed the value when they are built and must be rebuilt to see a change.
    /// </summary>
    public const string POISON = ABNML_1;
    public const string BURN = ABNML_8;
    public const string FROSTBITE = ABNML_15;
    public const string LACERATION = ABNML_22;
    public const string CURSE = ABNML_29;
    public const string CONFUSE = ABNML_36;
    public const string STAN = ABNML_43;
    public const string PARALYSIS = ABNML_50;
    /// <summary>
    /// BERSERK is also counted as a dealt-damage increase: IsDamageDealtUp returns true for
    /// abnml_57.
    /// </summary>
    public const string BERSERK = ABNML_57;
    public const string CHARM = ABNML_64;
    /// <summary>
    /// After CHARM at abnml_64, SLEEP takes abnml_78 rather than abnml_71. The statuses that follow
    /// keep the seven-step spacing from 78 up to UNDEAD at abnml_162.
    /// </summary>
    public const string SLEEP = ABNML_78;
    public const string PETRIFIED = ABNML_85;
    public const string SEALED_SPSKL = ABNML_92;
    public const string SEALED_ACTSKL = ABNML_99;
    public const string SEALED_ROTSKL = ABNML_106;
    public const string SEALED_COMBSKL = ABNML_113;
    public const string SEALED_ENESPSKL = ABNML_120;
    public const string SEALED_NORMALATK = ABNML_127;
    public const string SEALED_COUNT = ABNML_134;
    public const string SEALED_ROTATION = ABNML_141;
    public const string SEALED_HEROSKL = ABNML_148;
    public const string DARKNESS = ABNML_155;
    public const string UNDEAD = ABNML_162;
    /// <summary>
    /// The CONDITION_ALL_* aliases come after the seven-step run. 169, 170 and 171 are consecutive,
    /// 172 and 173 are skipped, and 174 and 175 close the abnml_ series.
    /// </summary>
    public const string CONDITION_ALL_REGIST_UP = ABNML_169;
    public const string CONDITION_ALL_REGIST_DOWN = ABNML_170;
    public const string CONDITION_ALL_INVALID = ABNML_171;
    public const string CONDITION_ALL_ADD_UP = ABNML_174;
    public const string CONDITION_ALL_ADD_DOWN = ABNML_175;

    /// <summary>
    /// The HP damage aliases take dir_dmg_1 through dir_dmg_6 in order. None of the predicates at
    /// the end of the class tests them.
    /// </summary>
    public const string HP_DAMAGE_NORMAL = DIR_DMG_1;
    public const string HP_DAMAGE_TRUE = DIR_DMG_2;
    public const string HP_DAMAGE_TARGET_HP_RATE = DIR_DMG_3;
    public const string HP_DAMAGE_SHARE = DIR_DMG_4;
    public const string HP_DAMAGE_SHARE_TRUE = DIR_DMG_5;
    public const string HP_DAMAGE_SELF_HP_RATE = DIR_DMG_6;
    /// <summary>
    /// The three normal attack aliases use dir_dmg_14, 16 and 17, so dir_dmg_15 has no alias here.
    /// </summary>
    public const string NORMAL_ATK_1 = DIR_DMG_14;
    public const string NORMAL_ATK_2 = DIR_DMG_16;
    public const string NORMAL_ATK_3 = DIR_DMG_17;
    /// <summary>
    /// The forced rotation aliases take exc_1 to exc_6 in order, ending with
    /// FORCIBLY_ROTATION_ADS_DOWN at exc_6.
    /// </summary>
    public const string FORCIBLY_ROTATION = EXC_1;
    public const string FORCIBLY_ROTATION_RESIST_UP = EXC_2;
    public const string FORCIBLY_ROTATION_RESIST_DOWN = EXC_3;
    public const string FORCIBLY_ROTATION_INVALID = EXC_4;
    public const string FORCIBLY_ROTATION_ADD_UP = EXC_5;
    public const string FORCIBLY_ROTATION_ADS_DOWN = EXC_6;
    /// <summary>
    /// exc_9 through exc_11 are aliased. Of these, only SPHERE_GENERATE_UP and SPHERE_GENERATE_DOWN
    /// are tested by predicates below.
    /// </summary>
    public const string DOUBLE_HIT_NATK = EXC_9;
    public const string SPHERE_GENERATE_UP = EXC_10;
    public const string SPHERE_GENERATE_DOWN = EXC_11;
    /// <summary>
    /// GUTS at exc_45 and the four aliases after it at exc_60 to exc_63 are only given names here;
    /// no predicate in this class tests them.
    /// </summary>
    public const string GUTS = EXC_45;
    public const string DODGE = EXC_60;
    public const string SUREHIT = EXC_61;
    public const string INVINCIBLE = EXC_62;
    public const string IGNORE_INVINCIBLE = EXC_63;
    /// <summary>
    /// SKILL_PROB_UP and SKILL_PROB_DOWN map to exc_78 and exc_79, and SPHERE_GENERATE maps to
    /// exc_177. All three lie outside the exc_97 to exc_174 block used by the type table.
    /// </summary>
    public const string SKILL_PROB_UP = EXC_78;
    public const string SKILL_PROB_DOWN = EXC_79;
    public const string SPHERE_GENERATE = EXC_177;

    //回復系
    public const string HEAL = RCVR_1;
    /// <summary>
    /// HEAL and HEAL_OF_TIME use rcvr_1 and rcvr_2. The four heal dealt/taken modifiers after them
    /// use rcvr_3 to rcvr_6, and each is tested by one IsHeal predicate.
    /// </summary>
    public const string HEAL_OF_TIME = RCVR_2;
    public const string HEAL_DEALT_UP = RCVR_3;
    public const string HEAL_DEALT_DOWN = RCVR_4;
    public const string HEAL_TAKEN_UP = RCVR_5;
    public const string HEAL_TAKEN_DOWN = RCVR_6;
    public const string SPHEAL_OF_TIME = RCVR_8;
    /// <summary>
    /// Besides the heal modifiers, SP_GEN_UP and SP_GEN_DOWN (rcvr_9 and rcvr_10) are the only
    /// recovery aliases with predicates, IsSpGenerateUp and IsSpGenerateDown.
    /// </summary>
    public const string SP_GEN_UP = RCVR_9;
    public const string SP_GEN_DOWN = RCVR_10;
    /// <summary>
    /// The absorb and back-heal aliases (rcvr_15, 17, 18, 20 and 21) are named here only; no
    /// predicate below refers to them.
    /// </summary>
    public const string HP_ABSORB = RCVR_15;
    public const string SP_ABSORB_ENEMY = RCVR_17;
    public const string SP_ABSORB_ALLY = RCVR_18;
    public const string BACK_HEAL_UP = RCVR_20;
    public const string BACK_HEAL_DOWN = RCVR_21;
    public const string SPHERE_GET_OF_TIME = RCVR_8;

    //付与系
    public const string ATTACH_NATK = ATTACH_1;
    /// <summary>
    /// The attach aliases follow ATTACH_1 to ATTACH_3 in order, with ATTACH_NATK just above taking
    /// attach_1.
    /// </summary>
    public const string ATTACH_SKILL = ATTACH_2;
    public const string ATTACH_ALL = ATTACH_3;

    //計算スキル
    //ヘイト増加
    public const string HATE_UP = TGT_OPE_1;              //増加
    /// <summary>
    /// The hate aliases alternate up and down across tgt_ope_1 to tgt_ope_8, in the same plain,
    /// turn, act, taken order that the crt_ and dmg_qty_ blocks use. Unlike those blocks, they have
    /// no HP-based variants.
    /// </summary>
    public const string HATE_DOWN = TGT_OPE_2;            //低下
    public const string HATE_UP_TURN = TGT_OPE_3;         //増加
    public const string HATE_DOWN_TURN = TGT_OPE_4;       //低下
    public const string HATE_UP_ACT = TGT_OPE_5;          //増加
    public const string HATE_DOWN_ACT = TGT_OPE_6;        //低下
    public const string HATE_UP_TAKEN = TGT_OPE_7;        //増加
    public const string HATE_DOWN_TAKEN = TGT_OPE_8;      //低下

    //クリ発生率
    public const string CRT_INC_UP = CRT_1;                     // 増加
    /// <summary>
    /// Critical incidence uses crt_1 to crt_10. The four up/down pairs come first, followed by two
    /// up-only HP variants, which is why IsCriticalIncidenceUp checks six IDs and
    /// IsCriticalIncidenceDown checks four.
    /// </summary>
    public const string CRT_INC_DOWN = CRT_2;                   // 低下
    public const string CRT_INC_UP_TURN = CRT_3;                // 増加
    public const string CRT_INC_DOWN_TURN = CRT_4;              // 低下
    public const string CRT_INC_UP_ACT = CRT_5;                 // 増加
    public const string CRT_INC_DOWN_ACT = CRT_6;               // 低下
    public const string CRT_INC_UP_TAKEN = CRT_7;               // 増加
    public const string CRT_INC_DOWN_TAKEN = CRT_8;             // 低下
    public const string CRT_INC_UP_HP_HIGH = CRT_9;             // 増加（体力高いほど強化される）
    public const string CRT_INC_UP_HP_LOW = CRT_10;             // 増加（体力減るほど強化される）

    //クリ増幅率
    public const string CRT_AMP_UP = CRT_11;                    // 増加
    /// <summary>
    /// Critical amplification mirrors the incidence block ten indices higher, from crt_11 for
    /// CRT_AMP_UP to crt_20 for CRT_AMP_UP_HP_LOW.
    /// </summary>
    public const string CRT_AMP_DOWN = CRT_12;                  // 低下
    public const string CRT_AMP_UP_TURN = CRT_13;               // 増加
    public const string CRT_AMP_DOWN_TURN = CRT_14;             // 低下
    public const string CRT_AMP_UP_ACT = CRT_15;                // 増加
    public const string CRT_AMP_DOWN_ACT = CRT_16;              // 低下
    public const string CRT_AMP_UP_TAKEN = CRT_17;              // 増加
    public const string CRT_AMP_DOWN_TAKEN = CRT_18;            // 低下
    public const string CRT_AMP_UP_HP_HIGH = CRT_19;            // 増加（体力高いほど強化される）
    public const string CRT_AMP_UP_HP_LOW = CRT_20;             // 増加（体力減るほど強化される）

    //ダメ与
    public const string DMG_DEALT_UP = DMG_QTY_3;               // 増加
    /// <summary>
    /// Dealt damage starts at dmg_qty_3 and runs to dmg_qty_12, so dmg_qty_1 and dmg_qty_2 have no
    /// alias in this class.
    /// </summary>
    public const string DMG_DEALT_DOWN = DMG_QTY_4;             // 低下
    public const string DMG_DEALT_UP_TURN = DMG_QTY_5;          // 増加
    public const string DMG_DEALT_DOWN_TURN = DMG_QTY_6;        // 低下
    public const string DMG_DEALT_UP_ACT = DMG_QTY_7;           // 増加
    public const string DMG_DEALT_DOWN_ACT = DMG_QTY_8;         // 低下
    public const string DMG_DEALT_UP_TAKEN = DMG_QTY_9;         // 増加
    public const string DMG_DEALT_DOWN_TAKEN = DMG_QTY_10;      // 低下
    public const string DMG_DEALT_UP_HP_HIGH = DMG_QTY_11;      // 増加（体力高いほど強化される）
    public const string DMG_DEALT_UP_HP_LOW = DMG_QTY_12;       // 増加（体力減るほど強化される）

    //ダメ被
    public const string DMG_TAKEN_UP = DMG_QTY_13;              // 増加
    /// <summary>
    /// Taken damage continues directly at dmg_qty_13 through dmg_qty_22, with the same up/down and
    /// HP layout as the dealt block.
    /// </summary>
    public const string DMG_TAKEN_DOWN = DMG_QTY_14;            // 低下
    public const string DMG_TAKEN_UP_TURN = DMG_QTY_15;         // 増加
    public const string DMG_TAKEN_DOWN_TURN = DMG_QTY_16;       // 低下
    public const string DMG_TAKEN_UP_ACT = DMG_QTY_17;          // 増加
    public const string DMG_TAKEN_DOWN_ACT = DMG_QTY_18;        // 低下
    public const string DMG_TAKEN_UP_TAKEN = DMG_QTY_19;        // 増加
    public const string DMG_TAKEN_DOWN_TAKEN = DMG_QTY_20;      // 低下
    public const string DMG_TAKEN_UP_HP_HIGH = DMG_QTY_21;      // 増加（体力高いほど強化される）
    public const string DMG_TAKEN_UP_HP_LOW = DMG_QTY_22;       // 増加（体力減るほど強化される）

    //スキルのダメ与
    public const string SPSKL_DMG_UP = DMG_QTY_37;              // 増加
    /// <summary>
    /// Special skill damage uses dmg_qty_37 to dmg_qty_46 in the same layout. dmg_qty_23 to 36 and
    /// 47 to 50 fall between blocks and have no alias.
    /// </summary>
    public const string SPSKL_DMG_DOWN = DMG_QTY_38;            // 低下
    public const string SPSKL_DMG_UP_TURN = DMG_QTY_39;         // 増加
    public const string SPSKL_DMG_DOWN_TURN = DMG_QTY_40;       // 低下
    public const string SPSKL_DMG_UP_ACT = DMG_QTY_41;          // 増加
    public const string SPSKL_DMG_DOWN_ACT = DMG_QTY_42;        // 低下
    public const string SPSKL_DMG_UP_TAKEN = DMG_QTY_43;        // 増加
    public const string SPSKL_DMG_DOWN_TAKEN = DMG_QTY_44;      // 低下
    public const string SPSKL_DMG_UP_HP_HIGH = DMG_QTY_45;      // 増加（体力高いほど強化される）
    public const string SPSKL_DMG_UP_HP_LOW = DMG_QTY_46;       // 増加（体力減るほど強化される）

    //追加効果
    public const string SMASH_DMG_UP = DMG_QTY_51;              // 増加

    // 直接ダメージ
    public const string TRUE_DMG_DEALT_UP = DMG_QTY_52;         // 増加
    /// <summary>
    /// True damage modifiers are four single IDs, dmg_qty_52 to dmg_qty_55, each matched by its own
    /// one-ID predicate. There are no turn, act or HP variants.
    /// </summary>
    public const string TRUE_DMG_DEALT_DOWN = DMG_QTY_53;       // 低下
    public const string TRUE_DMG_TAKEN_UP = DMG_QTY_54;         // 増加
    public const string TRUE_DMG_TAKEN_DOWN = DMG_QTY_55;       // 低下

    // カウント増減
    public const string LIMIT_BREAK_UP = CNT_1;                     // リミットブレイク増加
    /// <summary>
    /// The count aliases take cnt_1 to cnt_16 in up/down pairs, each up on an odd index and its
    /// down on the next even one. Only the limit break pair has predicates.
    /// </summary>
    public const string LIMIT_BREAK_DOWN = CNT_2;                   // リミットブレイク低下
    public const string ACTIVE_SKILL_CNT_UP = CNT_3;                // 行動可能スキル回数増加
    public const string ACTIVE_SKILL_CNT_DOWN = CNT_4;              // 行動可能スキル回数低下
    public const string ALL_ACTIVE_SKILL_CNT_UP = CNT_5;            // 全キャラ行動可能スキル回数増加
    public const string ALL_ACTIVE_SKILL_CNT_DOWN = CNT_6;          // 全キャラ行動可能スキル回数低下
    public const string ROTATION_SKILL_CNT_UP = CNT_7;              // ローテーションスキル回数増加
    public const string ROTATION_SKILL_CNT_DOWN = CNT_8;            // ローテーションスキル回数減少
    public const string COMBINATION_SKILL_CNT_UP = CNT_9;           // コンビネーションスキル回数増加
    public const string COMBINATION_SKILL_CNT_DOWN = CNT_10;        // コンビネーションスキル回数減少
    public const string ALL_COMBINATION_SKILL_CNT_UP = CNT_11;      // 全キャラコンビネーションスキル回数増加
    public const string ALL_COMBINATION_SKILL_CNT_DOWN = CNT_12;    // 全キャラコンビネーションスキル回数減少
    public const string ENEMY_SP_SKILL_CNT_UP = CNT_13;             // 敵専用SPスキル回数増加
    public const string ENEMY_SP_SKILL_CNT_DOWN = CNT_14;           // 敵専用SPスキル回数減少
    public const string ALL_SKILL_CNT_UP = CNT_15;                  // 全スキル使用回数増加
    public const string ALL_SKILL_CNT_DOWN = CNT_16;                // 全スキル使用回数減少

    /// <summary>
    /// INSTANT_DEATH names only the first of the six Instant_death_ keys; the other five are
    /// reachable only through the raw constants.
    /// </summary>
    public const string INSTANT_DEATH = INSTANT_DEATH_1;

    /// <summary>
    /// Each predicate compares the given ID with ==, which for strings is ordinal and
    /// case-sensitive and returns false rather than throwing when i_ID is null. This one accepts
    /// the six CRT_INC up IDs: crt_1, 3, 5, 7, 9 and 10. For example, "crt_3" returns true and
    /// "crt_2" returns false.
    /// </summary>
    public static bool IsCriticalIncidenceUp(string i_ID) { return (i_ID == CRT_INC_UP) || (i_ID == CRT_INC_UP_TURN) || (i_ID == CRT_INC_UP_ACT) || (i_ID == CRT_INC_UP_TAKEN) || (i_ID == CRT_INC_UP_HP_HIGH) || (i_ID == CRT_INC_UP_HP_LOW); }
    /// <summary>
    /// Accepts only the four down IDs crt_2, 4, 6 and 8, because the block has no HP-based down
    /// variant. An up ID such as crt_9 is false here and true in the up predicate, so each value
    /// from crt_1 to crt_10 is true in at most one of the pair.
    /// </summary>
    public static bool IsCriticalIncidenceDown(string i_ID) { return (i_ID == CRT_INC_DOWN) || (i_ID == CRT_INC_DOWN_TURN) || (i_ID == CRT_INC_DOWN_ACT) || (i_ID == CRT_INC_DOWN_TAKEN); }
    /// <summary>
    /// Has the same shape as IsCriticalIncidenceUp for the amplification block: true for crt_11,
    /// 13, 15, 17, 19 and 20.
    /// </summary>
    public static bool IsCriticalAmplificationUp(string i_ID) { return (i_ID == CRT_AMP_UP) || (i_ID == CRT_AMP_UP_TURN) || (i_ID == CRT_AMP_UP_ACT) || (i_ID == CRT_AMP_UP_TAKEN) || (i_ID == CRT_AMP_UP_HP_HIGH) || (i_ID == CRT_AMP_UP_HP_LOW); }
    /// <summary>
    /// True for crt_12, 14, 16 and 18 only.
    /// </summary>
    public static bool IsCriticalAmplificationDown(string i_ID) { return (i_ID == CRT_AMP_DOWN) || (i_ID == CRT_AMP_DOWN_TURN) || (i_ID == CRT_AMP_DOWN_ACT) || (i_ID == CRT_AMP_DOWN_TAKEN); }

    /// <summary>
    /// Returns true for the six DMG_DEALT up IDs (dmg_qty_3, 5, 7, 9, 11 and 12) and also for the
    /// BERSERK status abnml_57. Any caller grouping IDs by this predicate therefore places berserk
    /// in the dealt-up group.
    /// </summary>
    public static bool IsDamageDealtUp(string i_ID) { return (i_ID == BERSERK) || (i_ID == DMG_DEALT_UP) || (i_ID == DMG_DEALT_UP_TURN) || (i_ID == DMG_DEALT_UP_ACT) || (i_ID == DMG_DEALT_UP_TAKEN) || (i_ID == DMG_DEALT_UP_HP_HIGH) || (i_ID == DMG_DEALT_UP_HP_LOW); }
    /// <summary>
    /// True for dmg_qty_4, 6, 8 and 10. Unlike the up check, it includes no status ID.
    /// </summary>
    public static bool IsDamageDealtDown(string i_ID) { return (i_ID == DMG_DEALT_DOWN) || (i_ID == DMG_DEALT_DOWN_TURN) || (i_ID == DMG_DEALT_DOWN_ACT) || (i_ID == DMG_DEALT_DOWN_TAKEN); }
    /// <summary>
    /// True for dmg_qty_13, 15, 17, 19, 21 and 22.
    /// </summary>
    public static bool IsDamageTakenUp(string i_ID) { return (i_ID == DMG_TAKEN_UP) || (i_ID == DMG_TAKEN_UP_TURN) || (i_ID == DMG_TAKEN_UP_ACT) || (i_ID == DMG_TAKEN_UP_TAKEN) || (i_ID == DMG_TAKEN_UP_HP_HIGH) || (i_ID == DMG_TAKEN_UP_HP_LOW); }
    /// <summary>
    /// True for dmg_qty_14, 16, 18 and 20.
    /// </summary>
    public static bool IsDamageTakenDown(string i_ID) { return (i_ID == DMG_TAKEN_DOWN) || (i_ID == DMG_TAKEN_DOWN_TURN) || (i_ID == DMG_TAKEN_DOWN_ACT) || (i_ID == DMG_TAKEN_DOWN_TAKEN); }

    /// <summary>
    /// True for dmg_qty_37, 39, 41, 43, 45 and 46. The down predicate on the next line accepts 38,
    /// 40, 42 and 44.
    /// </summary>
    public static bool IsSpecialSkillDmgDealtUp(string i_ID) { return (i_ID == SPSKL_DMG_UP) || (i_ID == SPSKL_DMG_UP_TURN) || (i_ID == SPSKL_DMG_UP_ACT) || (i_ID == SPSKL_DMG_UP_TAKEN) || (i_ID == SPSKL_DMG_UP_HP_HIGH) || (i_ID == SPSKL_DMG_UP_HP_LOW); }
    public static bool IsSpecialSkillDmgDealtDown(string i_ID) { return (i_ID == SPSKL_DMG_DOWN) || (i_ID == SPSKL_DMG_DOWN_TURN) || (i_ID == SPSKL_DMG_DOWN_ACT) || (i_ID == SPSKL_DMG_DOWN_TAKEN); }
    /// <summary>
    /// Single-ID check for dmg_qty_51.
    /// </summary>
    public static bool IsSmashDmgDealtUp(string i_ID) { return i_ID == SMASH_DMG_UP; }

    /// <summary>
    /// These four each match exactly one ID, dmg_qty_52 through dmg_qty_55 in order, so at most one
    /// of them is true for any input.
    /// </summary>
    public static bool IsTrueDmgDealtUp(string i_ID) { return i_ID == TRUE_DMG_DEALT_UP; }
    public static bool IsTrueDmgDealtDown(string i_ID) { return i_ID == TRUE_DMG_DEALT_DOWN; }
    public static bool IsTrueDmgTakenUp(string i_ID) { return i_ID == TRUE_DMG_TAKEN_UP; }
    public static bool IsTrueDmgTakenDown(string i_ID) { return i_ID == TRUE_DMG_TAKEN_DOWN; }

    /// <summary>
    /// Single-ID heal checks for rcvr_3 to rcvr_6, in the order dealt up, dealt down, taken up,
    /// taken down.
    /// </summary>
    public static bool IsHealDealtUp(string i_ID) { return i_ID == HEAL_DEALT_UP; }
    public static bool IsHealDealtDown(string i_ID) { return i_ID == HEAL_DEALT_DOWN; }
    public static bool IsHealTakenUp(string i_ID) { return i_ID == HEAL_TAKEN_UP; }
    public static bool IsHealTakenDown(string i_ID) { return i_ID == HEAL_TAKEN_DOWN; }
    /// <summary>
    /// Single-ID checks for rcvr_9 and rcvr_10.
    /// </summary>
    public static bool IsSpGenerateUp(string i_ID) { return i_ID == SP_GEN_UP; }
    public static bool IsSpGenerateDown(string i_ID) { return i_ID == SP_GEN_DOWN; }

    /// <summary>
    /// Single-ID checks for exc_10 and exc_11; SPHERE_GENERATE at exc_177 matches neither.
    /// </summary>
    public static bool IsSphereGenerateUp(string i_ID) { return i_ID == SPHERE_GENERATE_UP; }
    public static bool IsSphereGenerateDown(string i_ID) { return i_ID == SPHERE_GENERATE_DOWN; }

    /// <summary>
    /// Single-ID checks for cnt_1 and cnt_2. The other fourteen count aliases have no predicate.
    /// </summary>
    public static bool IsLimitBreakUp(string i_ID) { return i_ID == LIMIT_BREAK_UP; }
    public static bool IsLimitBreakDown(string i_ID) { return i_ID == LIMIT_BREAK_DOWN; }

    public static bool IsAddStatus(string i_SkillEffectID) { return false; }
  }
}
