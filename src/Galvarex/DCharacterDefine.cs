/*
 * String codes for damage categories, attack ranges and weapon types. Being static readonly rather
 * than const, their values are read at run time instead of being copied into each caller, so they
 * cannot be used as switch case labels.
 */
namespace Galvarex
{
	namespace MD
	{
		public static class DCharacterDefine
		{
			//---------------------
			public static readonly string DMG_CATEGORY_DEPEND 		= "dep"; // 属性依存
			public static readonly string DMG_CATEGORY_PHYSICAL 	= "phy"; // 物理
			public static readonly string DMG_CATEGORY_SPECIAL 		= "spe"; // 特殊
			/// <summary>
			/// This differs from DMG_CATEGORY_HERESY only by the underscore, and ordinary string
			/// equality treats the two as distinct codes.
			/// </summary>
			public static readonly string DMG_CATEGORY_MULTIPLE 	= "physpe"; // 物理特殊
			public static readonly string DMG_CATEGORY_HERESY 		= "phy_spe"; // 異端
			public static readonly string DMG_CATEGORY_NONE 		= "none"; // 非攻撃キャラorモンスター

			//---------------------
			public static readonly string ATK_RANGE_SHORT 			= "sd"; // 近距離
			public static readonly string ATK_RANGE_LONG 			= "ld"; // 遠距離
			/// <summary>
			/// The flying codes are the short and long codes with an f prefix.
			/// </summary>
			public static readonly string ATK_RANGE_FLY_SHORT 		= "fsd"; // 飛行近距離
			public static readonly string ATK_RANGE_FLY_LONG 		= "fld"; // 飛行遠距離

			//---------------------
			public static readonly string WP_TYPE_ONE_HAND_SW		= "one_hand_sw";
			public static readonly string WP_TYPE_TWO_HAND_WE 		= "two_hand_we";
			public static readonly string WP_TYPE_SPEAR 			= "spear";
			public static readonly string WP_TYPE_BARE_HAND			= "bare_hand";
			public static readonly string WP_TYPE_MAG_HAND 			= "mag_hand";
			public static readonly string WP_TYPE_MAG_WAND 			= "mag_wand";
			public static readonly string WP_TYPE_HANDGUN 			= "handgun";
			public static readonly string WP_TYPE_RIFLE 			= "rifle";
			/// <summary>
			/// The mb_ codes are separate values from bare_hand and rifle, so a match on one does
			/// not match the other.
			/// </summary>
			public static readonly string WP_TYPE_MB_BARE_HAND 		= "mb_bare_hand";
			public static readonly string WP_TYPE_MB_RIFLE 			= "mb_rifle";
			public static readonly string WP_TYPE_FLOAT_MECHA 		= "float_mecha";
			public static readonly string WP_TYPE_F_HUMANOID 		= "f_humanoid";
			public static readonly string WP_TYPE_FUNNEL_SHOOT		= "funnel_shoot";
			public static readonly string WP_TYPE_FUNNEL_BODY 		= "funnel_body";
			// バトンヒーロー：一刀流 / 二刀流
			public static readonly string WP_TYPE_TWO_SW_STYLE		= "two_sw_style";
			// バトンヒーロー：刀
			public static readonly string WP_TYPE_KATANA			= "katana";
		}
	}
}
