/*
 * Keeps the Canvas sortingOrder value for every screen layer in a single enum, and provides static
 * helpers that write one of those values to a Canvas or create a child Canvas with it. Every
 * SetPriority overload funnels into the Canvas/int overload, which does nothing when the Canvas is
 * missing. Every CreateCanvas overload funnels into SelbeDex.CGameObjCtr.AddChildCanvas. Values
 * from different screens overlap, for example several entries at 0 or 1000, so an order only has
 * meaning among canvases shown at the same time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Game
{
	// --------------------------------------------------------------------------------------------------
	// 【CanvasOrder】
	// 1.不足数が出た時はこのClassの"EPriority"に直接値を追加する
	// 2.優先順位順にここに記載をすれば、一括管理ができ他クラスに影響で、曖昧な設定(間の数字が無いけど入れたい)とかの問題の防止にもなるはず
	// 　⇒敢えてEnumで定義
	// --------------------------------------------------------------------------------------------------
	public class CCanvasOrder
	{
		/// <summary>
		/// Enumの値に合わせて優先を設定する(ない場合は適時追加してください)
		/// </summary>
		public enum EPriority
		{
			// --------------------
			// Title
			Title_Main				= 0,
			/// <summary>
			/// The same number can appear in several groups, because each screen's block sets its
			/// layers relative to its own base only.
			/// </summary>
			Title_User				= 10,

			// --------------------
			// DL画面
			DL_Base					= 0,
			DL_Movie				= 10,
			DL_UI					= 100,

			// --------------------
			// Home
			// Bg
			Home_Bg					= 0,
			/// <summary>
			/// Home_Top at 100 sits above Home_Bg at 0 but below every menu layer from 2000 upward.
			/// </summary>
			Home_Top				= 100,			// 新しいHome画面
			/// <summary>
			/// At 10000 this sits above every other Home, party, support and tutorial entry. Only
			/// entries from Btl_Support_Confirm upward cover it.
			/// </summary>
			Home_Illust				= 10000,		// ハートポップアップ(見えなくなるHomeでミニ会話を再生する時に背景下部に半透明で紫が入る)
			/// <summary>
			/// Aliases that share a value, such as this one and Home_Menu, cast to the same int.
			/// Enum.ToString on either one may give back either name.
			/// </summary>
			Home_Menu_Base			= 2000,
			Home_Menu				= 2000,
			Home_Player				= 2001,
			Home_MenuBtn			= 2002,
			Home_NoticeBtn			= 2002,
			Home_SubMenu			= 2010,
			Home_Footer				= 2011,
			Home_Menu_BackBtn		= 2020,
			Home_Menu_Btm			= 2100,
			// パーティ編成画面
			Home_Party_Bg			= 1000,
			Home_Party_Base			= 1001,
			Home_Party_Setting		= 1002,
			Home_Hero_Fragment		= 1003,
			Home_Party_Name			= 2100,
			Home_Party_Setting_Act	= 2100,
			Home_Party_Setting_Act_Front = 2101,
			Home_Party_CharaEnhMode	= 1100,
			Home_Party_FragmentEnhMode = 1100,
			Home_Party_CharaSelect	= 1100,
			Home_Party_FragmentSelect = 1100,
			Home_Party_Detail		= 1200,
			// キャラ選択画面
			Home_CharaSelect_Bg     = 1000,
			Home_CharaSelect_Base   = 1001,
			// サポート選択
			Home_Support_Bg			= 1000,
			Home_Support_Base		= 1001,
			Home_Support_Diagram	= 2103,
			Home_Support_Bonus_Filter = 2100,
			Home_Support_Sort		= 2100,
			Home_Support_Confirm	= 1010,
			Home_Support_Detail		= 1010,
			// サポート編成画面
			Home_SupportSet			= 1000,
			Home_SupportSet_Name	= 2100,
			Home_SupportSet_Detail	= 1100,
			// ゲーム設定画面
			Home_GameSetting		= 1000,
			Home_GameSetting_CharaEnhMode = 1001,
			// 準備画面
			Home_Preparation_Bg		= 1000,
			Home_Preparation_Base	= 1001,
			Home_Preparation_Setting = 1002,
			Home_Preparation_Diagram = 2100,
			Home_Preparation_Setting_Act = 2100,
			Home_Preparation_Setting_Act_Front = 2101,
			// WorldMap
			Home_WorldMap_Map		= 0,
			Home_WorldMap_UI_Event	= 100,
			Home_WorldMap_UI		= 101,
			Home_WorldMap_Info		= 2100,
			/// <summary>
			/// This entry is lower than Home_WorldMap_Info (2100), so the info layer drops to 1000
			/// while the menu is open.
			/// </summary>
			Home_WorldMap_Info_MenuOpen = 1000,
			// シリアルコード入力画面
			Home_SerialCode			= 1000,
			Home_SerialCode_Reward	= 2101,
			Home_SerialCode_Receive	= 2101,
			Home_SerialCode_Dialog	= 2102,

			// Tutorial
			Tutorial				= 2101,
			Tutorial_Mask			= 2102,
			Tutorial_Cursor			= 2103,
			Tutorial_UI				= 2103,
			Tutorial_TapNg			= 2104,
			Tutorial_ADV			= 2105,

			// --------------------
			// ADV系
			Adv_BackFilter			= 0,
			Adv_Map					= 1,
			Adv_Sprite				= 10,
			Adv_Screen				= 20,
			Adv_Mes					= 100,
			Adv_Choice				= 110,
			Adv_Menu				= 120,
			Adv_Log					= 150,
			Adv_HiddenDraw			= 200,
			Adv_Fade				= 300,
			Adv_VoiceIcon			= 2000,

			Event_Main				= 1000,

			Btl_Support_Confirm		= 10001,

			BtnTapNg				= 19000,		//スクリプトから呼ぶことがあるので大きい値が必要
			Dialog_FadeDown			= 19499,
			Fade					= 19500,
			/// <summary>
			/// From here upward the values are global overlays that must stay above every
			/// per-screen layer listed above.
			/// </summary>
			NowLoading				= 19996,
			NowConnect				= 19996,		//ローディングは1つのGameObjectで画面が使いまわされる可能性があるので大雑把に設定

			DebugMode				= 19997,

			NetworkDebug			= 19998,
			QuestListDebug			= 19998,

			Dialog					= 19999,		//大将の顔の絵が入るため大きい値に設定必要
			
			TapEffect				= 20000,		// TapEffectは省くため大きくしてます。

            /// <summary>
            /// This is the highest value in the enum, so a canvas given this value is drawn above
            /// all other priorities here, including TapEffect.
            /// </summary>
            WebView                 = 30000,        // お問い合わせ
        }

		/// <summary>
		/// The cast to int passes the enum's underlying number to sortingOrder, for example Fade
		/// becomes 19500.
		/// </summary>
		public static void SetPriority(GameObject i_Obj, EPriority i_Priority)
		{
			// GetComponent returns null when the object has no Canvas, and the final overload then
			// does nothing.
			SetPriority(i_Obj.GetComponent<Canvas>(), (int)i_Priority);
		}
		public static void SetPriority(GameObject i_Obj, int i_Priority)
		{
			SetPriority(i_Obj.GetComponent<Canvas>(), i_Priority);
		}
		public static void SetPriority(Transform i_Tarns, EPriority i_Priority)
		{
			SetPriority(i_Tarns.GetComponent<Canvas>(), (int)i_Priority);
		}
		public static void SetPriority(Transform i_Tarns, int i_Priority)
		{
			SetPriority(i_Tarns.GetComponent<Canvas>(), i_Priority);
		}
		public static void SetPriority(Canvas i_Canvas, EPriority i_Priority)
		{
			SetPriority(i_Canvas, (int)i_Priority);
		}
		/// <summary>
		/// Every other SetPriority overload ends here.
		/// </summary>
		public static void SetPriority(Canvas i_Canvas, int i_Priority)
		{
			// Unity's overloaded != also treats a destroyed Canvas as null, so a Canvas that has
			// been destroyed is skipped as well.
			if(i_Canvas != null)
			{
				// Canvasの深度はPriorityがより大きい値のCanvasがより前面に表示される。
				// sortingOrderに表示優先度を設定する
				i_Canvas.sortingOrder = i_Priority;
			}
		}

		/// <summary>
		/// The overloads only convert Transform to GameObject and the enum to int. The real work
		/// happens in AddChildCanvas.
		/// </summary>
		public static Canvas CreateCanvas(Transform i_Trans, EPriority i_Priority, bool i_bGrahicsRaycaster)
		{
			return CreateCanvas(i_Trans.gameObject, (int)i_Priority, i_bGrahicsRaycaster);
		}
		public static Canvas CreateCanvas(Transform i_Trans, int i_Priority, bool i_bGrahicsRaycaster)
		{
			return CreateCanvas(i_Trans.gameObject, i_Priority, i_bGrahicsRaycaster);
		}
		public static Canvas CreateCanvas(GameObject i_GameObject, EPriority i_Priority, bool i_bGrahicsRaycaster)
		{
			return CreateCanvas(i_GameObject, (int)i_Priority, i_bGrahicsRaycaster);
		}
		public static Canvas CreateCanvas(GameObject i_GameObject, int i_Priority, bool i_bGrahicsRaycaster)
		{
			// The priority and the raycaster flag are passed to
			// SelbeDex.CGameObjCtr.AddChildCanvas unchanged, and its Canvas is returned.
			return SelbeDex.CGameObjCtr.AddChildCanvas(i_GameObject, i_Priority, i_bGrahicsRaycaster);
		}

	}
	// --------------------------------------------------------------------------------------------------
}
