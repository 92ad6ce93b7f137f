/*
 * Provides the on/off switch pair in the options for CGameWork.m_OptionData.m_bSkillChoiceConfirm.
 * Awake finds the parent canvas, which Start needs to set up the button controller. Start then
 * registers both switches with states that mirror the flag, and Update pumps the controller.
 * _OnClick keeps the two switches opposite each other and writes the flag back.
 */
using Obdanor.Feature;
using SelbeDex;
using UnityEngine;
using Galvarex.Unit;
using Galvarex.Battle.Skill;
using Galvarex.Game;
using UI = UnityEngine.UI;
using Text = TMPro.TextMeshProUGUI;

namespace Galvarex.Battle.UI
{
    public class CBtlUiSkillConfirmSetting : MonoBehaviour
    {
        #region data

        //-- メンバー --
        private GameObject m_UICanvasObj;
        private CButtonCtr m_BtnCtr = new CButtonCtr();
        private Color m_OffColor { get; set; }
        #endregion

        #region MtdPublic

        void Awake()
        {
            // Done in Awake so the canvas is known before Start initializes the controller with
            // it.
            m_UICanvasObj = this.transform.gameObject.SearchParentCanvas();
        }

        
        // Start is called before the first frame update
        void Start()
        {
            // ボタン押下時の挙動の設定.
            m_OffColor = transform.Find("obj/Button_off/Base").GetComponent<UnityEngine.UI.Image>().color;

            m_BtnCtr.Initialize(m_UICanvasObj.GetComponent<RectTransform>());
            CButton node_on = m_BtnCtr.AddButton
            (
                "on",
                transform.Find("obj/Button_on/").gameObject,
                this._OnClick
            );
            node_on.SetAnimeForm(CButton.EAnimeForm.Switch);
            // The "on" switch starts lit when the flag is true, and the "off" switch below starts
            // lit when it is false.
            node_on.SetSwitch(CGameWork.m_OptionData.m_bSkillChoiceConfirm);

            CButton node_off = m_BtnCtr.AddButton
            (
                "off",
                transform.Find("obj/Button_off/").gameObject,
                this._OnClick
            );
            node_off.SetAnimeForm(CButton.EAnimeForm.Switch);
            node_off.SetSwitch(CGameWork.m_OptionData.m_bSkillChoiceConfirm == false);
        }

        // 適時呼ぶ系はここから下に記述。
        // Update is called once per frame
        void Update()
        {
            m_BtnCtr.Update();
        }

        // ボタン押下時の呼び出しハンドラ。
        private void _OnClick(CButton i_Btn)
        {
            switch (i_Btn.m_Key)
            {
                case "on":
                    // For example, switching "on" to lit sets "off" unlit and stores true. The
                    // "off" case below mirrors this and stores the inverse of its own switch.
                    m_BtnCtr.GetButton("off").SetSwitch(i_Btn.m_bButtonSwitch == false);
                    CGameWork.m_OptionData.m_bSkillChoiceConfirm = i_Btn.m_bButtonSwitch;
                    break;
                case "off":
                    m_BtnCtr.GetButton("on").SetSwitch(i_Btn.m_bButtonSwitch == false);
                    CGameWork.m_OptionData.m_bSkillChoiceConfirm = i_Btn.m_bButtonSwitch == false;
                    break;
            }
        }
        #endregion
    }
}
