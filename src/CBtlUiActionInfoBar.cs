/**  
  @file    BtlUiActionInfoBar.cs
  @brief   戦闘UI アクション表示バークラス
*/

using UnityEngine;
using TMPro;
using Galvarex.Battle;
using SelbeDex;
using Obdanor.Feature;

public class CBtlUiActionInfoBar : MonoBehaviour
{
    /// <summary>
    /// Wraps the Animator on the "Objects" child. Update destroys the bar once its IsPlaying
    /// returns false. The field stays null when that child has no Animator, and then Update never
    /// destroys the bar.
    /// </summary>
    private CAnimation m_Animation = null;         // アニメーション
    /// <summary>
    /// These values are filled by SetName and SetSpecialSkillData and read only once, in Start.
    /// They must therefore be set before this component's first frame.
    /// </summary>
    private string m_SkillName { get; set; } = "";
    private string m_SkillNameRuby { get; set; } = "";
    /// <summary>
    /// A negative level, SP cost or limit break hides the matching text in Start.
    /// </summary>
    private int m_Level { get; set; }
    private int m_ConsumeSp { get; set; }
    private int m_LimitBreak { get; set; }


    /// <summary>
    /// 初期化
    /// </summary>
    private void Start()
    {
        // アニメーション取得
        var animation = transform.Find("Objects").GetComponent<Animator>();
        if( animation != null )
        {
            m_Animation = new CAnimation( animation );
            // The animation speed is taken from CBattle.m_BtlSpeed once, at Start. Later changes
            // to the battle speed are not applied to this bar.
            m_Animation.m_Animator.speed = CBattle.m_BtlSpeed;   
        }
        Transform tr = null;

        // 表示テキスト名
        var txtName = transform.Find("Objects/Txt_Action_Name").GetComponent<CTextMeshProExtension>();
        // With the extension component, the ruby is embedded as a tag around the name. Without it,
        // the plain name and the ruby go to two separate text objects.
        if (txtName)
        {
            // For example, name "Fire" with an empty ruby shows "Fire", while ruby "hi" gives
            // "<ruby=hi>Fire</ruby>".
            if(string.IsNullOrEmpty(m_SkillNameRuby))
            {
                txtName.SetText(m_SkillName);
            }
            else
            {
                txtName.SetText("<ruby=" + m_SkillNameRuby + ">" + m_SkillName + "</ruby>");
            }
        }
        else
        {
            transform.Find("Objects/Txt_Action_Name").GetComponent<TextMeshProUGUI>().text = m_SkillName;
            tr = transform.Find("Objects/Txt_Action_Name_Sub");
            if (tr != null)
            {
                tr.GetComponent<TextMeshProUGUI>().text = m_SkillNameRuby;
            }
        }

        // スキルレベル
        if (m_Level < 0)
        {
            // Find is not null-checked on this path, so all three children must exist whenever the
            // level is negative.
            transform.Find("Objects/Img_Icn_Base_Lv").gameObject.SetActive(false);
            transform.Find("Objects/Txt_Action_Skill_Lv").gameObject.SetActive(false);
            transform.Find("Objects/Txt_Action_Skill_Lv_02").gameObject.SetActive(false);
        }
        else
        {
            tr = transform.Find("Objects/Txt_Action_Skill_Lv");
            if (tr != null)
            {
                tr.GetComponent<TextMeshProUGUI>().text = m_Level.ToString();
            }
        }

        // consume SP.
        if (m_ConsumeSp < 0)
        {
            transform.Find("Objects/Txt_Action_Sp_par").gameObject.SetActive(false);
        }
        else
        {
            tr = transform.Find("Objects/Txt_Action_Sp_par");
            if (tr != null)
            {
                // For example, m_ConsumeSp 30 displays "SP 30%".
                tr.GetComponent<TextMeshProUGUI>().text = string.Format("SP {0}%", m_ConsumeSp);
            }
        }

        // 限界突破
        if (m_LimitBreak < 0)
        {
            transform.Find("Objects/Txt_Action_Lb"    ).gameObject.SetActive(false);
            transform.Find("Objects/Txt_Action_Lb_Num").gameObject.SetActive(false);
        }
        else if (m_LimitBreak <= 1)
        {   // LB 0.1はLBを非表示に.
            // Values 0 and 1 also hide both texts, with null checks here. Only 2 and above show
            // the number, so 3 shows "3".
            tr = transform.Find("Objects/Txt_Action_Lb");
            if (tr != null)
            {
                tr.gameObject.SetActive(false);
            }
            tr = transform.Find("Objects/Txt_Action_Lb_Num");
            if (tr != null)
            {
                tr.gameObject.SetActive(false);
            }
        }
        else
        {
            tr = transform.Find("Objects/Txt_Action_Lb_Num");
            if (tr != null)
            {
                tr.GetComponent<TextMeshProUGUI>().text = m_LimitBreak.ToString();
            }
        }
    }


    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        // アニメーション終了検査
        if (m_Animation != null && !m_Animation.IsPlaying())
        {
            // Destroy is deferred to the end of the frame. Disabling the component keeps Update
            // from running again before then.
            GameObject.Destroy(this.gameObject);

            // 役目を終えたので、更新停止する
            this.enabled = false;
        }
    }

    /// <summary>
	/// 名前設定
	/// </summary>
    public void SetName( string i_Name, string i_NameRuby )
    {
        // This only stores the values, and the texts are built from them in Start. A call made
        // after Start has no visible effect.
        m_SkillName     = i_Name;
        m_SkillNameRuby = i_NameRuby; 
    }

    /// <summary>
	/// スキル時設定
	/// </summary>
    public void SetSpecialSkillData( int i_Level, int i_ConsumeSp, int i_LimitBreak )
    {
        // Each value below zero hides its field. Like SetName, this only stores values for Start
        // to read.
        m_Level = i_Level;
        m_ConsumeSp = i_ConsumeSp;
        m_LimitBreak = i_LimitBreak;
    }
} // public class CBtlUiActionInfoBar : MonoBehaviour
