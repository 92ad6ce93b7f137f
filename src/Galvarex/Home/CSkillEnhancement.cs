/*
 * Builds and drives the skill level-up panel for the character that CCharacterEnhancement has
 * selected. MakeMaterialData turns each of that character's non-empty skills into a SkillData
 * holding its current level, the materials and cost for the next level, and the owned counts;
 * CreateSkillObject shows skill and blank slots to match, and SetSkillUI and SetMaterialUI fill
 * them in. Init must run before Start, which passes m_Canvas to a new quest list. Update then
 * draws once in SET mode, selects the first skill and sends its parameters to
 * CEnhancementCharacterInfo, and from then on only pumps the button controller. Taps change
 * m_SelectSkillIndex, which GetUseMaterial, UseMaterial, SkillLevelUp and IsLevelUpOk all read.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;

using SelbeDex;
using Galvarex.Game;

namespace Galvarex.Home
{
  public class CSkillEnhancement : CAssetBundleCollectorMonoBehaviour
  {
    /// <summary>
    /// Buttons are keyed by GameObject name ("skillN" or "materialN"), and _PushButton parses the
    /// index back out of that key.
    /// </summary>
    Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();
    /// <summary>
    /// Holds only the skill button keys, in the order they were registered; _PushButton walks it to
    /// switch exactly one skill button on.
    /// </summary>
    List<string> m_lstBtnName = new List<string>();
    /// <summary>
    /// One entry per non-empty skill of the selected character, in parameter order; entry i is
    /// drawn into the slot named "skill{i}".
    /// </summary>
    List<SkillData> m_lstSkillData = new List<SkillData>();
    int m_SelectIndex;

    Transform m_Canvas=null;
    Transform m_SkillRootUI=null;
    Transform m_MaterialRootUI=null;
    CAvailableQuestList m_QuestList;
    /// <summary>
    /// Index into m_lstSkillData of the skill shown in the material area; reset to 0 by the SET
    /// pass and set by skill taps.
    /// </summary>
    int m_SelectSkillIndex=0;
    /// <summary>
    /// Set by SetMaterialUI to whether every material of the drawn skill is owned in the needed
    /// amount; an early return there leaves the previous value.
    /// </summary>
    bool m_bEnough = true;

    MODE m_Mode = MODE.NONE;

    /// <summary>
    /// When false, _PushButton ignores taps.
    /// </summary>
    private bool m_bEnable = true;

    public bool IsEnough()
    {
        return m_bEnough;
    }

    public void Enable( bool flag )
    {
        m_bEnable = flag;
    }

    /// <summary>
    /// NONE until Start; SET draws everything in one frame and then moves to STAY; STAY only
    /// updates buttons; INIT3 waits one frame and then becomes SET.
    /// </summary>
    enum MODE
    {
        NONE,
        SET,
        STAY,
        INIT3
    };

    /// <summary>
    /// m_HaveCount is read from CMaterials when MakeMaterialData runs and is lowered locally by
    /// UseMaterial.
    /// </summary>
    public struct Material
    {
        public string m_strID;
        public int m_NeedCount;
        public int m_HaveCount;
    }

    /// <summary>
    /// m_lstMaterial is null and m_Cost is 0 when the level-up material table has no entry for the
    /// skill.
    /// </summary>
    public struct SkillData
    {
        public string m_strID;
        public int m_Level;
        public List<Material> m_lstMaterial;
        public long m_Cost;
        public bool m_bOverWrite;
        public int m_OverWrite;  // 上書きIDの参照先
    }

    /// <summary>
    /// Filled by Init2 and skill taps, then assigned to CEnhancementCharacterInfo before its
    /// SetSelectSkillInfoUI is called.
    /// </summary>
    public CEnhancementResult.SkillParam m_SkillParam = new CEnhancementResult.SkillParam();

    /** Start */
    public void Init(Transform canvas, int index )
    {
        m_Canvas = canvas;
        // The canvas is kept for Start, which hands it to a quest list it has to create.
        m_BtnCtr.Initialize(m_Canvas.gameObject.GetComponent<RectTransform>());

        // Must come before CreateSkillObject, which sizes the visible slots from
        // m_lstSkillData.Count.
        MakeMaterialData();

        // 変身キャラの時に取得するオブジェクトが違うので応急処置
        Transform object_skill = this.transform.Find("Skill_Category/Skill");

        CreateSkillObject();

        object_skill = this.transform.Find("Content_Need_Material/Object");
        // Material slots are renamed "material0", "material1", … because these names become button
        // keys, and _PushButton reads the digit at position 8.
        for (int i = 0; i < object_skill.childCount; ++i)
        {
            var obj = object_skill.GetChild(i).gameObject;
            obj.name = "material" + i.ToString();
            obj.SetActive(false);
        }
        m_MaterialRootUI = object_skill;
    }

    public void Init2()
    {
        // Sends the selected skill's before and after IDs to the info panel, plus its coin cost.
        // For ID "X" at level 3 the before ID is "X_lv03" and the after ID is "X_lv04".
        int active = CCharacterEnhancement.m_Instance.GetSelectIndex();

        if (m_SelectSkillIndex < m_lstSkillData.Count)
        {
            SkillData data = m_lstSkillData[m_SelectSkillIndex];

            m_SkillParam.m_strID = CEnhancementCharacters.GetParam(active).m_strID;
            m_SkillParam.m_strSkillGroupID = data.m_strID;
            m_SkillParam.m_strBeforeID = data.m_strID + "_lv" + data.m_Level.ToString("00");
            m_SkillParam.m_strAfterID = data.m_strID + "_lv" + (data.m_Level + 1).ToString("00");
            m_SkillParam.m_bOverWrite = data.m_bOverWrite;
            m_SkillParam.m_OverWrite = data.m_OverWrite;
            CEnhancementCharacterInfo.m_Instance.m_SkillParam = m_SkillParam;

            CEnhancementCharacterInfo.m_Instance.SetSelectSkillInfoUI();

            CCharacterEnhancement.m_Instance.SetCoinUI(data.m_Cost);
        }
        else
        {
            // Runs when the index is outside the list, for example with no skills. The character's
            // m_sRSkillID from DCharacter, or from DHeroine when the character is not there, fills
            // the group, before and after IDs alike. The coin display and the overwrite fields are
            // left unchanged.
            m_SkillParam.m_strID = CEnhancementCharacters.GetParam(active).m_strID;
            Galvarex.MD.DCharacterData chara_data = Galvarex.MD.DCharacter.GetData(m_SkillParam.m_strID);
            if (chara_data != null)
            {
                m_SkillParam.m_strSkillGroupID = chara_data.m_sRSkillID;
                m_SkillParam.m_strBeforeID = chara_data.m_sRSkillID;
                m_SkillParam.m_strAfterID = chara_data.m_sRSkillID;
            }
            else
            {
                var heroine_data = MD.DHeroine.GetData(m_SkillParam.m_strID);
                m_SkillParam.m_strSkillGroupID = heroine_data.m_sRSkillID;
                m_SkillParam.m_strBeforeID = heroine_data.m_sRSkillID;
                m_SkillParam.m_strAfterID = heroine_data.m_sRSkillID;
            }
            CEnhancementCharacterInfo.m_Instance.m_SkillParam = m_SkillParam;
            CEnhancementCharacterInfo.m_Instance.SetSelectSkillInfoUI();
        }
    }

    public void Init3(int index )
    {
        // All buttons and skill keys are cleared, so that SetSkillUI and SetMaterialUI register
        // them again for the newly selected character.
        m_BtnCtr.DelButtonAll();
        m_lstBtnName.Clear();
        MakeMaterialData();

        CreateSkillObject();
        
        // Update turns INIT3 into SET, so the redraw happens a frame later.
        m_Mode = MODE.INIT3;
    }


    void MakeMaterialData()
    {
        // The character is read on every call, so a rebuild picks up any change in selection or
        // level.
        CEnhancementCharacters.CParameter param 
            = CEnhancementCharacters.GetParam( CCharacterEnhancement.m_Instance.GetSelectIndex());

        m_lstSkillData.Clear();

        for (int i = 0; i < param.m_lstSkill.Count; ++i)
        {
            CEnhancementCharacters.CSkill skill = param.m_lstSkill[i];

            // Empty skill IDs are skipped, so list indexes can differ from m_lstSkill indexes.
            if (skill.m_strID == "") continue;

            string material_id = "";
            // RS.
            if (skill.m_strID.StartsWith("rot"))
            {
                string level = (skill.m_Level+1).ToString("00");
                material_id = skill.m_strID + "_lv" + level;
            }
            else
            {
                MD.DSkillActiveLevelGroupData skill_data = MD.DSkillActiveLevelGroup.GetData(skill.m_strID);
                if (skill_data != null)
                {
                    string withDrawID = skill_data.m_Lv[skill.m_Level].m_sRandomID;
                    string normalID = skill_data.m_Lv[skill.m_Level].m_sID;
                    //	引き出しが存在する場合は、引き出しIDで設定したIDを参照する
                    //  資材データにも両方のIDの資材は記述されているため、加工する必要はない
                    material_id = (withDrawID == "") ? normalID : withDrawID;
                }
            }

            MD.DSkillLevelUpMaterialData skill_level_up_material_data 
                = MD.DSkillLevelUpMaterial.GetData(material_id); 
            SkillData data = new SkillData();
            data.m_strID = skill.m_strID;
            data.m_Level = skill.m_Level;
            data.m_bOverWrite = skill.m_bOverWrite; //上書き情報の追加(ep4.5コードマージ漏れ)

            // No.573強化クエストリストからの素材取集システムにおいて、素材が無い属性のキャラが強化できてしまうバグ
            // ---
            // 資材ではなく、アクティブスキルID順に指定するように修正。
            // 非 亜人キャラ：SDEV_DKF_SK_DST_006_lv01
            // 亜人  キャラ：SDEV_DKF_SK_DST_006_lv02
            // ---
            data.m_OverWrite = skill.m_OverWrite; // 上書きIDの参照先の追加

            if (skill_level_up_material_data != null)
            {
                data.m_lstMaterial = new List<Material>();

                // Reading stops at the first empty material ID, so any entries after it are
                // ignored.
                foreach (var mat in skill_level_up_material_data.m_Material)
                {
                    // 空情報だったら作らず終了
                    if (mat.m_sMatID == "")
                    {
                        break;
                    }

                    var tmp = new Material();
                    tmp.m_strID = mat.m_sMatID;
                    tmp.m_NeedCount = mat.m_iReqNum;
                    var materials_data = CMaterials.GetMaterial(tmp.m_strID);
                    // A material with no CMaterials record counts as 0 owned.
                    if (materials_data != null)
                    {
                        tmp.m_HaveCount = materials_data.m_HaveCount;
                    }
                    else
                    {
                        tmp.m_HaveCount = 0;
                    }
                    data.m_lstMaterial.Add(tmp);
                }

                // 元からコストは0の表がほとんどのようだが判明した
                data.m_Cost = skill_level_up_material_data.m_lReqEp;
            }
            else
            {
                data.m_lstMaterial = null;
                data.m_Cost = 0;
            }

            m_lstSkillData.Add(data);
        }
    }

    /** Start */
    void Start()
    {
        // Reuses the quest list component on the enhancement screen's quest list UI, or adds and
        // initialises one with the canvas stored by Init.
        var quest_list_obj = CCharacterEnhancement.m_Instance.GetQuestListUI().gameObject;
        m_QuestList = quest_list_obj.GetComponent<CAvailableQuestList>();

        if (m_QuestList == null)
        {
            m_QuestList = quest_list_obj.AddComponent<CAvailableQuestList>();
            m_QuestList.Init(m_Canvas);
        }
        // The first draw happens on the next Update.
        m_Mode = MODE.SET;
    }

    /** Update */
    void Update()
    {
        switch (m_Mode)
        {
            case MODE.SET:
                SetSkillUI();
                SetMaterialUI(0);
                // With no registered skill buttons, nothing is selected and Init2 is not called
                // here.
                if( 0 < m_lstBtnName.Count )
                {
                    var btn = m_BtnCtr.GetButton( m_lstBtnName[0] );
                    btn.SetAnimeForm(Obdanor.Feature.CButton.EAnimeForm.SwitchOneWay);
                    btn.SetSwitch(true);
                    m_SelectSkillIndex = 0;

                    Init2();
                }
                m_Mode = MODE.STAY;

                break;
            case MODE.STAY:
                // Buttons are only updated in STAY, so taps are handled only after the first draw.
                m_BtnCtr.Update();
                break;
            case MODE.INIT3:
                m_Mode = MODE.SET;
                break;
        }
    }

    void _PushButton(Obdanor.Feature.CButton i_Btn)
    {
        if( !m_bEnable ) return;
        // Skill buttons act as a radio group: the pressed key is switched on and every other
        // registered skill key is switched off.
        if (i_Btn.m_Key.StartsWith("skill") )
        {
            foreach( string key in m_lstBtnName )
            {
                if (key == i_Btn.m_Key)
                {
                    i_Btn.SetAnimeForm(Obdanor.Feature.CButton.EAnimeForm.SwitchOneWay);
                    i_Btn.SetSwitch(true);
                }
                else
                {
                    var btn = m_BtnCtr.GetButton( key );
                    btn.SetSwitch(false);
                }
            }
            // Only the one character after "skill" is parsed: "skill2" gives 2. It matches the
            // list index because SetSkillUI names buttons by index.
            int btn_index = int.Parse(i_Btn.m_Key.Substring(5, 1));
            SetMaterialUI(btn_index);
            m_SelectSkillIndex = btn_index;

            var data = m_lstSkillData[m_SelectSkillIndex];

            // Same fields as Init2, except m_strID, which keeps the character ID Init2 set.
            m_SkillParam.m_strSkillGroupID = data.m_strID;
            m_SkillParam.m_strBeforeID = data.m_strID + "_lv" + data.m_Level.ToString("00");
            m_SkillParam.m_strAfterID = data.m_strID + "_lv" + (data.m_Level + 1).ToString("00");
            m_SkillParam.m_bOverWrite = data.m_bOverWrite;
            m_SkillParam.m_OverWrite = data.m_OverWrite;
            CEnhancementCharacterInfo.m_Instance.m_SkillParam = m_SkillParam;

            CEnhancementCharacterInfo.m_Instance.SetSelectSkillInfoUI();

            CCharacterEnhancement.m_Instance.SetCoinUI(data.m_Cost);

            CSound.PlaySE(10002);
        }
        else if (i_Btn.m_Key.StartsWith("material"))
        {
            var itemDetail = CCharacterEnhancement.m_Instance.GetItemDetail();
            // Taps are ignored while the item detail window is open.
            if (itemDetail.gameObject.activeSelf) return; //詳細開いてるとき無視

            // "material3" gives 3, an index into the selected skill's material list.
            int material_num = int.Parse( i_Btn.m_Key.Substring( 8, 1) ); 
            var material_data = m_lstSkillData[m_SelectSkillIndex].m_lstMaterial[material_num];
            m_QuestList.Open(material_data.m_strID);
            CSound.PlaySE(10004);
        }
    }

    /// <summary>
    /// Reached only from material buttons, the only ones registered with a long-press callback; it
    /// opens the item detail for that material.
    /// </summary>
    void _LongPushButton( Obdanor.Feature.CButton i_Btn )
    {
        int material_num = int.Parse( i_Btn.m_Key.Substring( 8, 1) ); 
        var material_data = m_lstSkillData[m_SelectSkillIndex].m_lstMaterial[material_num];
        MD.DItemSettingData item_data = MD.DItemSetting.GetData( material_data.m_strID );
        CCharacterEnhancement.m_Instance.GetItemDetail().Open( item_data );
        CSound.PlaySE(10004);
    }


    void CreateSkillObject()
    {
        // While a child named "Content_Strengthen_Skill_Ro" exists, children containing "Blank"
        // become blank0, blank1, … and the others become skill0, skill1, …. Each skill slot's
        // child 3 / child 0 is renamed "icon" for SetSkillUI's paths. The renaming removes that
        // name, so later calls skip this step.
        Transform object_skill = this.transform.Find("Skill_Category/Skill");

        if (object_skill.Find("Content_Strengthen_Skill_Ro") != null)
        {
            int iSkillIndex = 0;
            int iBlankNameIndex = 0;
            foreach (Transform obj in object_skill)
            {
                if (obj.name.IndexOf("Blank") != -1)
                {
                    obj.name = string.Format("blank{0}", iBlankNameIndex);
                    ++iBlankNameIndex;
                }
                else
                {
                    obj.name = string.Format("skill{0}", iSkillIndex);
                    obj.GetChild(3).GetChild(0).name = "icon"; //スキル画像がprefab内で余計に子オブジェクト挟まってたので修正
                    ++iSkillIndex;
                }
                obj.gameObject.SetActive(false);
            }
            //バグ修正対応 スキルオブジェクトの名前が名前参照先と異なっていた
            //バグチケット　3878
        }
        m_SkillRootUI = object_skill;

        // Four slots are assumed. With 3 skills, skill0–skill2 and blank0 are shown; skill3 and
        // the remaining blanks are hidden. With more than 4 skills, iUnUseSkillNum is negative and
        // every blank is hidden.
        int ObjNum = 4;//一応作っておく数
        int iUseSkillNum = m_lstSkillData.Count;
        int iUnUseSkillNum = ObjNum - iUseSkillNum;
        int iObjIndex = 0;
        int iBlankIndex = 0;
        foreach (Transform obj in object_skill)
        {
            if (obj.name.StartsWith("skill"))
            {
                obj.gameObject.SetActive((iObjIndex < iUseSkillNum) ? true : false);
                ++iObjIndex;
            }
            else
            {
                obj.gameObject.SetActive((iBlankIndex < iUnUseSkillNum) ? true : false);
                ++iBlankIndex;
            }
        }
    }

    void SetSkillUI()
    {
        for (int i = 0; i < m_lstSkillData.Count; ++i)
        {
            Transform obj = m_SkillRootUI.Find(string.Format("skill{0}", i));

            SkillData skill_data = m_lstSkillData[i];

            // Looks up the current level's setting; a missing setting or a genre other than
            // rotation, active or support hides the slot and skips its button.
            MD.DSkillSettingData param 
                = MD.DSkillSetting.GetData(skill_data.m_strID+"_lv"+skill_data.m_Level.ToString("00"));
            if (param == null)
            {
                obj.gameObject.SetActive(false);
                continue;
            }

            string lbl = "";
            string base_type = "";
            if (param.m_sGenre == MD.DSkillDefine.SKILL_GENRE_ROTATION)
            {
                lbl = "R";
                base_type = "com_icon_ps_skill_base";
            }
            else if( param.m_sGenre == MD.DSkillDefine.SKILL_GENRE_ACTIVE)
            {
                lbl = "A";
                base_type = "com_icon_ps_skill_base_ac";
            }
            else if (param.m_sGenre == MD.DSkillDefine.SKILL_GENRE_SUPPORT)
            {
                lbl = "S";
                base_type = "com_icon_ps_skill_base_su";
            }
            else
            {
                obj.gameObject.SetActive(false);
                continue;
            }

            // 背景の色画像切り替え
            obj.gameObject.SetActive(true);
            var text_type_active = obj.Find("Base_Active/Base_Active/Text_Skill_Type_Active").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
            text_type_active.text = lbl;
            var text_type_normal = obj.Find("Base_Normal/Base_Normal/Text_Skill_Type_Normal").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
            text_type_normal.text = lbl;
            var sprite_base = CGameWork.GetSpriteAtlasParts("CommonUI", base_type);
            obj.Find("Skill_Info/icon/Base").gameObject.GetComponent<Image>().sprite = sprite_base;
            // アイコン設定
            Sprite sprite = CResource.LoadSpriteCreate(@"Skill/" + param.m_sIcon + ".png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f);
            if (sprite != null)
            {
                obj.Find("Skill_Info/icon/Base/Image_Icon").gameObject.GetComponent<Image>().sprite = sprite;
            }
            // 覚醒（素材をつぎ込めば、ずっと解放されている亜人が対象)
            if (!skill_data.m_bOverWrite) // 亜人スキル(上書きしないスキル)はfalse
            {
                obj.Find("Skill_Info/Icon_Awaken_Skill_Before").gameObject.SetActive(false);  // アルフレッド
                obj.Find("Skill_Info/Icon_Awaken_Skill_After").gameObject.SetActive(false);  // アルフレッド(亜人)
            }
            else // 亜人スキルが上書きするスキルなら true
            {
                obj.Find("Skill_Info/Icon_Awaken_Skill_Before").gameObject.SetActive(skill_data.m_OverWrite == 0);  // 上書きする亜人以前のスキル
                obj.Find("Skill_Info/Icon_Awaken_Skill_After").gameObject.SetActive(skill_data.m_OverWrite != 0);  // 上書きした亜人以後のスキル
            }
            // LV
            var text_lv = obj.Find("Skill_Info/Num_Lv").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
            text_lv.text = String.Format("<color=#FDE247>Lv.{0}</color>", skill_data.m_Level);

            // A button is registered only once per name; Init3 clears both the controller and the
            // name list so registration can happen again.
            if (m_BtnCtr.GetButtonObj(obj.name) == null)
            {
                if (m_lstBtnName.IndexOf(obj.name) == -1)
                {
                    obj.gameObject.GetComponent<Button>().transition = Selectable.Transition.Animation;
                    m_BtnCtr.AddButton(obj.name, obj.gameObject, new Obdanor.Feature.CButton.OnClickCallBack(_PushButton));
                    //		タップターゲットを画像そのものにしているため、長押しは採用しない
                    m_lstBtnName.Add(obj.name);
                }
            }
        }
    }

    void SetMaterialUI(int index)
    {     
        // An index outside the list returns at once, leaving both the slots and m_bEnough
        // unchanged.
        if (m_lstSkillData.Count <= index) return;

        var skill_data = m_lstSkillData[index];
        int need_count = 0;
        int num = 0;
        foreach (Transform content in m_MaterialRootUI)
        {
            // With a null or empty material list every slot is hidden and need_count stays 0, so
            // m_bEnough becomes true.
            content.gameObject.SetActive(skill_data.m_lstMaterial != null && 0 < skill_data.m_lstMaterial.Count );
            if (!content.gameObject.activeSelf)
            {
                continue;
            }
            // Slots past the end of the list show the blank placeholder.
            if (num >= skill_data.m_lstMaterial.Count)
            {
                // visible状態は変えてないため「false」はせずに次へ
                content.Find("Blank_Set").gameObject.SetActive(true);
                content.Find("Icon_Material_160x160_Var_Strengthen").gameObject.SetActive(false);
                content.Find("Count_Material").gameObject.SetActive(false);
                ++num;
                continue;
            }

            var material = skill_data.m_lstMaterial[num];
            // Needing 5 with 3 owned is not enough: it counts toward need_count and the owned
            // number goes to the Num_Possess_Lack text.
            bool is_enough = material.m_NeedCount <= material.m_HaveCount;
            if (!is_enough)
            {
                ++need_count;
            }
            content.Find("Blank_Set").gameObject.SetActive(false);
            var materialObject = content.Find("Icon_Material_160x160_Var_Strengthen");
            materialObject.gameObject.SetActive(true);

            if (m_BtnCtr.GetButtonObj(content.name) == null)
            {
                // Material buttons take a tap to open the quest list and a long press to open the
                // item detail.
                m_BtnCtr.AddButton(content.name, materialObject.gameObject, new Obdanor.Feature.CButton.OnClickCallBack(_PushButton), null, null, null, new Obdanor.Feature.CButton.OnClickCallBack(_LongPushButton) ); //ロングタップ対応
            }

            //--- アイテムアイコン生成 ---
            //アイテムMDデータ取得
            var tIconRootTransform = materialObject.Find("Object");
            var material_data = MD.DItemSetting.GetData(material.m_strID);
            //ベース画像、フレーム画像設定
            CIconUtility.ERarityColor tRarityType = CIconUtility.GetRarityColor(material_data.m_sRarityID, 0);
            var sprite_base = CGameWork.GetSpriteAtlasParts("CommonUI", CIconUtility.GetIconBase(tRarityType));
            tIconRootTransform.Find("Base").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = sprite_base;
            //アイコン画像設定
            CheckOpenAssetBundle(material_data.m_sIcon + ".arc");
            string strThumbnailFilename = @"Item/" + material_data.m_sIcon + ".png";
            tIconRootTransform.Find("Icon_Thumbnail").gameObject.GetComponent<UnityEngine.UI.Image>().sprite
                = CResource.LoadSpriteCreate(strThumbnailFilename, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f);
            //フレーム画像設定
            var sprite_frame = CGameWork.GetSpriteAtlasParts("CommonUI", CIconUtility.GetIconFrame(tRarityType));
            tIconRootTransform.Find("Frame").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = sprite_frame;
            //NEWアイコン非表示
            tIconRootTransform.Find("Icon_New").gameObject.SetActive(false);


            //アイテム必要数
            materialObject = content.Find("Count_Material");
            materialObject.gameObject.SetActive(true);
            var count_string = CString.ChangeCommaNumber(material.m_HaveCount);
            if (is_enough)
            {
                materialObject.Find( "Num_Possess_Lack" ).gameObject.SetActive(false);
                var object_possess = materialObject.Find("Num_Possess").gameObject;
                object_possess.SetActive(true);
                var text_possess = object_possess.GetComponent<TMPro.TextMeshProUGUI>();
                text_possess.text = count_string;
            }
            else
            {
                var object_possess_lack = materialObject.Find("Num_Possess_Lack").gameObject;
                object_possess_lack.SetActive(true);
                var text_possess_lack = object_possess_lack.GetComponent<TMPro.TextMeshProUGUI>();
                text_possess_lack.text = count_string;
                materialObject.Find("Num_Possess").gameObject.SetActive(false);
            }
            count_string = CString.ChangeCommaNumber(material.m_NeedCount);
            var text_need = materialObject.Find("Num_Need").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
            text_need.text = count_string;

            ++num;
        }
        m_bEnough = need_count == 0;
    }

    // 素材を返す
    public string[] GetUseMaterial()
    {
        // Returns the selected skill's material IDs in table order, or null when it has no
        // material data.
        SkillData skill_data = m_lstSkillData[m_SelectSkillIndex];

        if (skill_data.m_lstMaterial == null) return null;

        string[] materials = new string[skill_data.m_lstMaterial.Count];

        for (int i = 0; i < skill_data.m_lstMaterial.Count; ++i)
        {
            Material data = skill_data.m_lstMaterial[i];
            materials[i] = data.m_strID;
        }

        return materials;
    }

    // 素材を消費
    public void UseMaterial()
    {
        // skill_data is a struct copy, but m_lstMaterial is the same list object, so writes into
        // it reach m_lstSkillData.
        SkillData skill_data = m_lstSkillData[m_SelectSkillIndex];

        if (skill_data.m_lstMaterial == null) return;
        for (int i = 0; i < skill_data.m_lstMaterial.Count; ++i)
        {
            Material data = skill_data.m_lstMaterial[i];
            data.m_HaveCount -= data.m_NeedCount;
            // Material is a struct, so the changed copy has to be stored back into the list.
            skill_data.m_lstMaterial[i] = data;
            
            CMaterials.GetMaterial(data.m_strID).SetHaveCount( data.m_HaveCount );
        }
    }

        public void SkillLevelUp()
        {
            // Rebuilds the data from the character's current parameters and redraws while keeping
            // the selected index. CreateSkillObject is not called, so slot visibility does not
            // change.
            MakeMaterialData();
            Init2();

            SetSkillUI();
            SetMaterialUI( m_SelectSkillIndex );
        }

    public bool IsLevelUpOk()
    {
        // Checks only that the selected skill exists and has material data; material sufficiency
        // is reported separately by IsEnough.
        bool isOk = true;

        if ( m_lstSkillData.Count <= m_SelectSkillIndex || m_lstSkillData[m_SelectSkillIndex].m_lstMaterial == null)
        {
            isOk = false;
        }

        return isOk;
    }
  }
}
