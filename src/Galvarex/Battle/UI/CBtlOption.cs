/*
 * Builds and runs the battle options screen. Awake publishes the instance and creates the button
 * controller. The Start coroutine loads the background, options panel, title and back-button
 * prefabs, waits for every load, instantiates them and wires the back button. CBtlUiSpine is
 * disabled while the screen is open. The active root records which panel is showing, so Back
 * either closes the screen or returns from the settings panel to the options panel, switching the
 * title's two labels to match.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Obdanor.Feature;
using SelbeDex;
using Galvarex.Game;

namespace Galvarex.Battle.UI
{
	public class CBtlOption : MonoBehaviour
	{
		public static CBtlOption m_Instance { get; private set; } = null;

		[SerializeField] private GameObject m_SafeAreaObj = null;
		[SerializeField] private Image m_Bg = null;

		/// <summary>
		/// Holds either m_OptionObj or m_SettingObj. Back compares against it, so it must be
		/// updated whenever a panel is swapped.
		/// </summary>
		private GameObject m_ActiveRootObj { get; set; } = null;
		private GameObject m_OptionObj { get; set; } = null;
		private GameObject m_TitleObj { get; set; } = null;
		private GameObject m_BackObj { get; set; } = null;
		private GameObject m_BG { get; set; } = null;
		private GameObject m_SettingObj { get; set; } = null;

		private CButtonCtr m_BtnCtr = null;

		private RectTransform m_CanvasRectTransform = null;

		/// <summary>
		/// These values index the load array in Start, and Max sets its length. A new prefab needs
		/// an entry placed before Max.
		/// </summary>
		private enum Resource
		{
			BG,
			Option,
			Title,
			Back,

			Max
		}

		private void Awake()
		{
			m_Instance = this;

			m_BtnCtr = new CButtonCtr();
		}

		private IEnumerator Start()
		{
			RectTransform l_CanvasRectTransform = this.transform.gameObject.GetComponent<RectTransform>();

			m_CanvasRectTransform = this.transform.gameObject.GetParentCanvasRectTransform(true);
			this.m_BtnCtr.Initialize(m_CanvasRectTransform);

			ResourceAsync[] resource = new ResourceAsync[(int)Resource.Max];
			resource[(int)(Resource.BG)] = CResource.LoadAsync("BG_Filter.prefab", UtDefine.EAssetBundleType.UI_Common);
			resource[(int)(Resource.Option)] = CResource.LoadAsync("option/BattleOption.prefab", UtDefine.EAssetBundleType.UI_Battle);
            resource[(int)(Resource.Title)] = CResource.LoadAsync("option/Title_BattleOption.prefab", UtDefine.EAssetBundleType.UI_Battle);
            resource[(int)(Resource.Back)] = CResource.LoadAsync("Btn_Back_Horizontal.prefab", UtDefine.EAssetBundleType.UI_Common);

            // Suspends the coroutine until every non-null load reports done, because the prefabs
            // are instantiated right after.
            yield return new WaitWhile(() =>
            {
                foreach (ResourceAsync ret in resource)
                {
                    if (ret != null && ret.IsDone() == false)
                    {
                        return true;
                    }
                }
                return false;
            });

			// The background, title and back button go under the safe area, while the options
			// panel is parented straight to the canvas.
			m_BG = resource[(int)(Resource.BG)].LoadPrefab("BG", m_SafeAreaObj.transform);
			m_BG.GetComponent<Image>().color = new Color32(255, 255, 255, 220);
			m_OptionObj = resource[(int)(Resource.Option)].LoadPrefab("BattleOption", m_CanvasRectTransform.transform);
            m_TitleObj = resource[(int)(Resource.Title)].LoadPrefab("Title_BattleOption", m_SafeAreaObj.transform);
            m_BackObj = resource[(int)(Resource.Back)].LoadPrefab("Btn_Back_Horizontal", m_SafeAreaObj.transform);


            // The options panel is the first active root, so the first Back closes the whole
            // screen.
            m_ActiveRootObj = m_OptionObj;

            // The on-screen button and the Android back key both end in Back.
            m_BtnCtr.AddButton("Back", m_BackObj, _PushButtonBattleOption).SetAndroidBackKey(() => { Back(); });

            CBtlUiSpine.m_Instance.enabled = false;

			foreach(var ret in resource)
            {
				ret?.ClearReferences();
            }

			resource = null;
		}

		private void Update()
		{
			this.m_BtnCtr.Update();
		}

		/// <summary>戻る</summary>
		private void Back()
        {
			// Any root other than the options or settings panel makes Back do nothing.
			if (m_ActiveRootObj == m_OptionObj)
			{
				CScene.Del("BtlOptionTask");

				CBtlUiSpine.m_Instance.enabled = true;

				CSound.PlaySE(10001, false);
			}
			else if (m_ActiveRootObj == m_SettingObj)
			{
				RemoveSettingWindow();
				m_OptionObj.SetActive(true);
				m_ActiveRootObj = m_OptionObj;

				m_TitleObj.transform.Find("Text_Option").gameObject.SetActive(true);
				m_TitleObj.transform.Find("Text_Settings").gameObject.SetActive(false);

				CSound.PlaySE(10001, false);
			}
		}

		private void _PushButtonBattleOption(CButton i_Btn)
		{
			if (i_Btn.m_Key == "Back")
			{
				this.Back();
			}
		}

		/// <summary>
		/// The settings panel is reparented to the canvas like the options panel, and the current
		/// root is hidden behind it.
		/// </summary>
		public void CreateSettingWindow()
        {
            m_SettingObj = CResource.LoadPrefab("option/BattleSetting.prefab", "BattleSetting", m_SafeAreaObj.transform, UtDefine.EAssetBundleType.UI_Battle);
			m_SettingObj.transform.SetParent(m_CanvasRectTransform.transform);
            m_ActiveRootObj.SetActive(false);
            m_ActiveRootObj = m_SettingObj;

			m_TitleObj.transform.Find("Text_Option").gameObject.SetActive(false);
			m_TitleObj.transform.Find("Text_Settings").gameObject.SetActive(true);
		}

        public void RemoveSettingWindow()
        {
			// This only destroys the panel; Back then shows the options panel again and resets the
			// active root.
			CGameObjCtr.Destory(m_SettingObj);
			m_SettingObj = null;
        }
	}
}
