/*
 * Shows a dialog about the fragment possession limit that lets the player close it, go to selling
 * or go to enhancement. SceneSetting resets the static m_Result to Close and queues the scene;
 * Start loads the prefab, registers the three buttons and fills the count texts; Update pumps the
 * button controller. Each press writes m_Result, so the choice can be read outside the scene, and
 * only the close path removes the scene itself.
 */
using UnityEngine;


namespace Galvarex.Home
{
	/// <summary>
	/// フラグメントオーバーしていた時に選択するダイアログ
	/// </summary>
	public class CFragmentOverDialog : Galvarex.Game.CAssetBundleCollectorMonoBehaviour
	{
		private const string		SellBtnKey = "SellBtnKey";
		private const string		EnhancementBoxBtnKey = "EnhancementBtnKey";
		private const string		CloseBtnKey		= "CloseBtnKey";

		public enum Result
		{
			Sell,
			Enhancement,
			Close
		}
		public const string			SceneName = "FragmentOverDialog";
		private Transform			m_RootTrans;

		/// <summary>
		/// Static so the choice outlives the dialog instance; it stays Close unless sell or
		/// enhancement was pressed after the last SceneSetting.
		/// </summary>
		public static Result		m_Result;

		public static void SceneSetting()
		{
			m_Result = Result.Close;
			SelbeDex.CScene.AddTask(SceneName);
		}

		void Start()
		{
			Galvarex.Game.CCanvasOrder.SetPriority(transform, Galvarex.Game.CCanvasOrder.EPriority.Dialog_FadeDown);

			Transform						l_Icon;

			m_RootTrans = SelbeDex.CResource.LoadPrefabTrans("Window_Dialog_Fragment_Limit_on_number.prefab", "Window_Dialog_Fragment_Limit_on_number", transform, SelbeDex.UtDefine.EAssetBundleType.UI_Fragment);

			m_BtnCtr.Initialize(GetComponent<RectTransform>());

			l_Icon = m_RootTrans.Find("window/Btn/button_close");
			// The close button also answers the Android back key, and both routes end in
			// CallCloseKey.
			m_BtnCtr.AddButton(CloseBtnKey, l_Icon.gameObject, _PushButton).SetAndroidBackKey(() => { CallCloseKey(); });
			l_Icon = m_RootTrans.Find("window/Btn/button_sell");
			m_BtnCtr.AddButton(SellBtnKey, l_Icon.gameObject, _PushButton);
			l_Icon = m_RootTrans.Find("window/Btn/button_strengthen");
			m_BtnCtr.AddButton(EnhancementBoxBtnKey, l_Icon.gameObject, _PushButton);

			Transform				l_TextDetailGacha		= m_RootTrans.Find("window/Text_details_gacha");
			Transform				l_TextDetailQuest		= m_RootTrans.Find("window/Text_details_quest");
			TMPro.TextMeshProUGUI	l_MaxNumText			= m_RootTrans.Find("window/Limit_on_Num")				.GetComponent<TMPro.TextMeshProUGUI>();
			TMPro.TextMeshProUGUI	l_HaveFragmentNumText	= m_RootTrans.Find("window/Text_Num_of_Fragment_Over")	.GetComponent<TMPro.TextMeshProUGUI>();

			long l_MaxFragmentNum						= Galvarex.MD.DConstDef.GetInteger("player_fragment_possession_max", 0);
			long l_OverFlowMaxFragmentNum				= Galvarex.MD.DConstDef.GetInteger("player_fragment_possession_overflow_max", 0);
			// The held count is the size of the fragment list, shown against the non-overflow
			// maximum.
			long l_HaveFragmentNum						= Galvarex.Game.CFragments.m_ListParam.Count;

			//------------------------------------------------------------

			l_MaxNumText.text			= string.Format("/{0}", l_MaxFragmentNum);
			l_HaveFragmentNumText.text	= string.Format("{0}", l_HaveFragmentNum);

			// ガチャ内で取得を試みたかどうか
			if(SelbeDex.CScene.IsExist("GachaSequence") || SelbeDex.CScene.IsExist("GachaMenu")){
				l_TextDetailGacha.gameObject.SetActive(true);
				l_TextDetailQuest.gameObject.SetActive(false);
				// Inside gacha scenes a different message is fed the maximum and the overflow
				// maximum minus 10, and a fade-in runs at once with a fully transparent colour and
				// zero duration.
				l_TextDetailGacha.GetComponent<TMPro.TextMeshProUGUI>().text = Galvarex.MD.DSystemMessage.Format("M0023_02", l_MaxFragmentNum, l_OverFlowMaxFragmentNum - 10);
				Galvarex.Game.CFade.FadeIn(new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.0f);
			} else {
				l_TextDetailGacha.gameObject.SetActive(false);
				l_TextDetailQuest.gameObject.SetActive(true);
				l_TextDetailQuest.GetComponent<TMPro.TextMeshProUGUI>().text = Galvarex.MD.DSystemMessage.Format("M0023_03", l_MaxFragmentNum);
			}
		}

		void Update()
		{
			m_BtnCtr.Update();
		}

		// キャンセルボタンが押された
		private void CallCloseKey()
		{
			Galvarex.Game.CSound.PlaySE(10004);
			SelbeDex.CScene.Del(SceneName);
			m_Result = Result.Close;
		}

		private void _PushButton(Obdanor.Feature.CButton i_Btn)
		{
			if(i_Btn.m_Key == CloseBtnKey) {
				CallCloseKey();
			}
			if(i_Btn.m_Key == SellBtnKey) {
				// Sell and enhancement only queue the next home mode, play a sound, clear
				// CBtnTapNg and record the result; the scene is not deleted here.
				CHomeMode.SetNextMode(CHomeMode.EMode.FragmentSell);
				Galvarex.Game.CSound.PlaySE(10000);
				Galvarex.Game.CBtnTapNg.Set(false);
				m_Result = Result.Sell;
			}
			if(i_Btn.m_Key == EnhancementBoxBtnKey) {
				CHomeMode.SetNextMode(CHomeMode.EMode.FragmentEnhancement);
				Galvarex.Game.CSound.PlaySE(10000);
				Galvarex.Game.CBtnTapNg.Set(false);
				m_Result = Result.Enhancement;
			}
		}

		/// <summary>
		/// Created at declaration so it exists before Start calls Initialize; Update forwards to it
		/// every frame.
		/// </summary>
		private Obdanor.Feature.CButtonCtr		m_BtnCtr = new Obdanor.Feature.CButtonCtr();
	}
}
