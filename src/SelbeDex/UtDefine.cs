/*
 * Holds project-wide constants: the reference canvas size, the asset bundle kinds, layer numbers
 * and a folder prefix for each bundle kind. AssetBundlePrefixPath is laid out in the same order as
 * EAssetBundleType, so casting a kind to int gives the index of its folder.
 */
using UnityEngine;

namespace SelbeDex
{
	public class UtDefine
	{
		/// <summary>キャンバスの解像度</summary>
		public const float CANVAS_RESOLUTION_WIDTH = 1920;
		public const float CANVAS_RESOLUTION_HEIGHT = 1080;
		/// <summary>
		/// Both operands are float, so this is 1920 / 1080, about 1.778, the 16:9 ratio.
		/// </summary>
		public const float ASPECT = CANVAS_RESOLUTION_WIDTH / CANVAS_RESOLUTION_HEIGHT;//Aspect比

		
		// AssetBundleの種類
		public enum EAssetBundleType
		{
			/// <summary>
			/// None is index 0 and pairs with the empty prefix string at the start of the array.
			/// </summary>
			None,

			// フォント
			Font,

			UI,
			UI_Common,
			UI_Download,
			UI_Atlas,
			UI_Battle,
			UI_Battle_Result,
			/// <summary>
			/// This kind and Character_Icon map to the same character icon folder, at indexes 8 and
			/// 41.
			/// </summary>
			UI_Charcter_Icon,
			UI_Data_Common,
			UI_Data_Common_Icon,
			UI_HomeTex,
			UI_Title,
			UI_AP_Recovery,
			UI_Chara_Info,
			UI_Chara_Strength,
			UI_Enhancement,
			UI_Fragment,
			UI_Fragment_Info,
			UI_Home,
			UI_Information,
			UI_Mission,
			UI_Quest,
			UI_Library,
			UI_Gacha,
			UI_HeroEquipment,
			UI_ItemList,
			UI_PlayerProfile,
			UI_PresentBox,
			UI_LoginBonus,
			UI_Search,
			UI_Shop,
			UI_Support,
			UI_GameSetting,
			UI_SerialCode,
			UI_Adv,
			UI_ScenarioTitle,


			/// <summary>
			/// Bg is 37 and maps to the background asset data folder; a new kind must be inserted
			/// at the same position in the array, or every later index points at the wrong folder.
			/// </summary>
			Bg,
			QuestMap,

			//キャラチップ
			Character,

			//カラーマテリアル
			Character_Mat,

			//キャラアイコン
			Character_Icon,

			//敵アイコン
			EnemyIcon,

			//敵
			Enemies,

			//エフェクトデータ
			Effect,

			//エフェクトデータ Skill
			Skill,

			//組み合わせ
			Combination,

			//フラグメント
			Fragment,

			// カメラに関するAsset
			Camera,

			// 敵ドロップアイテム
			EnemyDrop,

			// アドベンチャー
			AdvScript,

			//バナー
			Banner,

			/// <summary>
			/// UI_Event is 52; the next kind, Event_First_Effect at 53, uses a folder under the
			/// banner folder rather than an effects folder.
			/// </summary>
			UI_Event,

			//初回ガチャ
			Event_First_Effect,

			//HomeGacha
			Home_Gacha_Button,

			/// <summary>
			/// Max is 55, the number of kinds before it and also the length of the prefix array, so
			/// it counts the kinds and is not itself a valid index.
			/// </summary>
			Max
		};

		//レイヤー
		public enum ELayer
		{
			/// <summary>
			/// Default 0 and UI 5 match Unity's built-in layer indices, while 20 and 30 fall in the
			/// range Unity leaves for user layers, 8 to 31.
			/// </summary>
			Default              = 0,
			UI                   = 5,
			RotationPanel        = 20,
			AdvSprite            = 30,
		}

		// とりあえず暫定で、ここにパスを記載しています。
		//アセットバンドルのパスを指定したくない場合は
		//このパスにとりあえず放り込んで行くよう。
		public static readonly string[] AssetBundlePrefixPath = new string[]
		{
			// 無し
			"",

			// 外部フォント載っているフォルダ
			"Assets/Galvarex/Fonts/",
			"Assets/Galvarex/GALVAREX-UI/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/Common/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/Download/",
			"Assets/Galvarex/GALVAREX-UI/Data/atlas/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/Battle/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/Battle/Result/",
			"Assets/Galvarex/GALVAREX-UI/Data/CharacterIcon/",
			"Assets/Galvarex/GALVAREX-UI/Data/CommonUI/",
			"Assets/Galvarex/GALVAREX-UI/Data/CommonIcon/",
			"Assets/Galvarex/GALVAREX-UI/Data/OutGameUI/HomeUI/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Title/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/AP_Recovery/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Chara_Informaion/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Chara_Strengthen/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Enhancement/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Fragment/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Fragment_Information/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Home/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Information/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Mission/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Quest/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Library/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Gacha/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Hero_Equipment_List/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Item_List/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/PlayerProfile/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/PresentBox/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Login_Bonus/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Search/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Shop/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Support/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Game_Setting/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/SerialCode/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/Adv/",
			"Assets/Galvarex/GALVAREX-UI/ScenarioTitle/",
			"Assets/Galvarex/GALVAREX-Background/AssetData/",
			"Assets/Galvarex/GALVAREX-QuestMap/",

			"Assets/Galvarex/GALVAREX-Characters/Characters/",
			"Assets/Galvarex/GALVAREX-Characters/CommonMaterial/",
			"Assets/Galvarex/GALVAREX-UI/Data/CharacterIcon/",
			"Assets/Galvarex/GALVAREX-UI/Data/EnemyIcon/",
			"Assets/Galvarex/GALVAREX-Characters/Enemies/",
			"Assets/Galvarex/GALVAREX-Effects/EffectData/",
			"Assets/Galvarex/GALVAREX-Effects/special_skill/",
			"Assets/Galvarex/GALVAREX-Combi/",
			"Assets/Galvarex/GALVAREX-Fragment/",
			"Assets/Galvarex/GALVAREX-Other/Camera/",
			"Assets/Galvarex/GALVAREX-Other/EnemyDrop/",
			"Assets/Galvarex/AdvScript/",
			"Assets/Galvarex/GALVAREX-Banner/",
			"Assets/Galvarex/GALVAREX-UI/Prefabs/OutGame/Event/",
			"Assets/Galvarex/GALVAREX-Banner/EventTitles/",
			"Assets/Galvarex/GALVAREX-UI/Data/OutGameUI/Home_Gacha_Button/",
		};
	}
}
