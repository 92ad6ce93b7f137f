/*
 * Fills in and sizes one row of the adventure log. The spoken-line overload sets the name and the
 * bracketed message and then picks one of two heights from the rendered line count. The choice
 * overload sets tinted text at a fixed height. DisableName and SetAdd let the log merge
 * consecutive lines of one speaker.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using Obdanor.Feature;

namespace Galvarex.Adv
{
    public class CAdvLogCell : MonoBehaviour
    {
        [SerializeField]
        TMP_Text m_Text_Name;

        [SerializeField]
        TextMeshProUGUI m_Text_Message;

        [SerializeField]
        CTextMeshProExtension m_MesTMPEx;

        [SerializeField]
        RectTransform m_Rule;

        /// <summary>
        /// Heights are RectTransform sizes; the rule values are anchored Y positions of the
        /// divider.
        /// </summary>
        readonly int m_ChoiceHeight = 70;
        readonly int m_1LineHeight = 100;
        readonly int m_2LineHeight = 155;
        readonly int m_1RuleHeight = 20;
        readonly int m_2RuleHeight = 45;

        public void Set(string _name, string _message)
        {
            //名前
            m_Text_Name.text = _name;

            //メッセージ
            if (_message.Contains("<size=200%>")) {
                // Lines with 200% size text get brackets shifted by voffset so they line up with
                // the larger glyphs.
                m_Text_Message.text = "<voffset=1em>「</voffset><indent=3%>" + _message + "<voffset=-0.2em>」</voffset>";
            } else {
                m_Text_Message.text = "「<indent=3%>" + _message + "」";
            }
            // The hono function is registered before SetText so the extension can resolve it while
            // it renders the message.
            m_MesTMPEx.AddFuncString("hono", CAdvMes.GetHonoFunc);
            m_MesTMPEx.SetText(m_Text_Message.text);

            //行数に合わせてサイズ調整
            m_Text_Message.textInfo.textComponent.ForceMeshUpdate();
            // Only plain one-line text gets the short layout; any newline or size tag forces the
            // tall one. Example: "Hello" gives height 100 with the rule at 20, while "Hi\nthere"
            // gives 155 with the rule at 45.
            if (m_Text_Message.textInfo.lineCount == 1 && !_message.Contains("\n")&&!_message.Contains("<size="))
            {
                //1行
                SetHeight(m_1LineHeight);
                // A tween with duration 0 places the rule at once.
                m_Rule.DOAnchorPosY(m_1RuleHeight, 0);
            }
            else
            {
                //複数行
                SetHeight(m_2LineHeight);
                m_Rule.DOAnchorPosY(m_2RuleHeight, 0);
            }          
        }
        public void Set(string _message)//　選択肢用
        {
            m_Text_Message.text = "<color=#adff2f>" + $"「{_message}」" + "</color>";
            m_MesTMPEx.AddFuncString("hono", CAdvMes.GetHonoFunc);
            m_MesTMPEx.SetText(m_Text_Message.text);

            //一律１行の高さ
            SetHeight(m_ChoiceHeight);
        }

        private void SetHeight(int _height)
        {
            // A width of 0 in sizeDelta leaves the width to the anchors, so only the height
            // changes.
            this.GetComponent<RectTransform>().sizeDelta = new Vector2(0, _height);
        }

        //名前を削除するやつ
        public void DisableName()
        {
            m_Text_Name.gameObject.SetActive(false);
            m_Rule.gameObject.SetActive(false);
        }

        public void SetAdd()
        {
            // Called on the previous cell when the next line has the same speaker. A 100-high cell
            // becomes 50 and a 155-high cell becomes 105, and the rule, if still shown, moves down
            // by 20.
            this.GetComponent<RectTransform>().sizeDelta = new Vector2(0, this.GetComponent<RectTransform>().sizeDelta.y - 50);//高さを50減らす
            if (m_Rule.gameObject.activeInHierarchy)
            {
                Vector3 rulePos = m_Rule.gameObject.GetComponent<RectTransform>().localPosition;
                m_Rule.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(rulePos.x, rulePos.y - 20, rulePos.z);
            }
        }
    }
}
