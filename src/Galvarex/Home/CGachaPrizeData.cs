/*
 * Fills one page of the gacha prize list with a character's details. Init works out the
 * character's stats at the highest rebuild level, using the growth curve, and resolves its skills.
 * The owning CGachaPrizeList later runs the Setup coroutine, which loads icons and the bust-up
 * illustration, writes every text field, builds the hexagon radar chart and registers skill and OK
 * buttons with the parent's shared button controller. Init must run before Setup, because Setup
 * relies on mData and mParent. Skill buttons carry an integer parameter that _OnSkillDetail maps
 * back to the skill to show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SelbeDex;
using Obdanor;
using Obdanor.Feature;
using Galvarex.MD;
using Galvarex.Game;

namespace Galvarex.Home
{
    public class CGachaPrizeData : MonoBehaviour
    {
        /// <summary>
        /// Collects every sprite loaded through LoadSprite for this page; OnDestroy clears the
        /// list.
        /// </summary>
        private List<Sprite> mSprites = new List<Sprite>();

        //spriteのロード処理と同時にリストに格納
        private Sprite LoadSprite(string name, UtDefine.EAssetBundleType ab)
        {
            var sprite = CResource.LoadSprite(name, ab);
            if (sprite != null)
            {
                mSprites.Add(sprite);
            }
            return sprite;
        }
        void OnDestroy()
        {
            mSprites.Clear();
        }

        /// <summary>
        /// Stays null when the character id is unknown, and then Setup does nothing.
        /// </summary>
        private DCharacterData mData = null;
        /// <summary>
        /// The last entry of the rarity's rebuild max level table, filled by _InitCharacter; it is
        /// shown in the pickup note and picks the growth-curve entry.
        /// </summary>
        private int mLevel = 0;
        private int mHp = 0;
        private int mPhyAtk = 0;
        private int mPhyDef = 0;
        private int mSpeAtk = 0;
        private int mSpeDef = 0;
        /// <summary>
        /// One entry per entry of the character's m_ASkill, each the first-level skill of its
        /// active level group; _SetupSkills shows at most the first three.
        /// </summary>
        private DSkillSettingData[] mSupAct = null;

        /// <summary>
        /// Like the other properties below, this reads master data on every access and uses only
        /// the first character setting id.
        /// </summary>
        private string mName => DCharacterSetting.GetData( mData.m_sCharaSetID[0] ).m_sName;
        /// <summary>
        /// The rank number picks the star icon file in Setup, so rank 3 loads
        /// com_ui_icon_rare_star_3_info.png.
        /// </summary>
        private int mRarity => DCharacterRarity.GetData( mData.m_sRarityID ).GetRank();
        private string mIllustrator {
            get { 
                var setting = DCharacterSetting.GetData( mData.m_sCharaSetID[0] );
                return "イラスト: " + DIllustrator.GetData( setting.m_sIllustratorID ).m_sIllName;
            }
        }
        /// <summary>
        /// Builds "CV: " followed by each non-empty voice actor's name plus a space, so two actors
        /// give "CV: A B " with a trailing space; empty ids are skipped.
        /// </summary>
        private string mVoiceActor
        {
            get
            {
                var setting = DCharacterSetting.GetData(mData.m_sCharaSetID[0]);
                var voActName = "CV: ";
                foreach (var vo_act_id in setting.m_sVoActID)
                {
                    if( string.IsNullOrEmpty(vo_act_id) ){ continue; }
                    voActName += DVoiceActor.GetData( vo_act_id ).m_sVoiceActor + " ";
                }
                return voActName;
            }
        }
        /// <summary>
        /// Both the special and rotation skills use level 0 of their level group, i.e. the first
        /// level.
        /// </summary>
        private DSkillSettingData mSpecialSkill => DSkillSetting.GetData( DSkillSpecialLevelGroup.GetData( mData.m_sSpSkillID ).m_Lv[ 0 ].SkillID );
        private DSkillSettingData mRotationSkill => DSkillSetting.GetData( DSkillRotationLevelGroup.GetData( mData.m_sRSkillID ).m_Lv[ 0 ].SkillID );

        private string mAttackCategory
        {
            get
            {
                string text = "";
                // Looks up the display text for the attack category in the table on CFriendUI; the
                // spaces are then removed from it.
                CFriendUI.AttackCategoryToString.TryGetValue( mData.m_sAtkCat, out text );
                text = text.Replace( " ", "" );      // ワードラップ効かないので
                return text;
            }
        }

        private const string SysMesPickupAttention = "M0016_01";   //「                 Lv.{{ 0 }}時\n最大ステータスで提供します」
        
        //--------------------------------------------------------

        CGachaPrizeList mParent;
        /// <summary>
        /// Stats are computed before mParent is stored, and neither step loads assets; asset
        /// bundles and sprites are loaded only in Setup.
        /// </summary>
        public void Init( CGachaPrizeList parent, string character_id )
        {
            _InitCharacter( character_id );
            mParent = parent;
        }


        /// <summary>
        /// Coroutine the parent yields on page by page; the yield return null steps split the work
        /// across three frames.
        /// </summary>
        public IEnumerator Setup()
        {
            if (mData == null)
            {
                yield break;
            }

            // アセットバンドルを開く
            _OpenAssetBundle();

            // タイプ
            var type = DCharacterType.GetData(mData.m_sTypeID);
            // Builds the filled-circle type icon from the first 17 characters of the type icon
            // name plus a fixed suffix; a shorter name makes Substring throw.
            string resPath = "Class/" + type.m_sTypeIcon1_2.Substring( 0, 17 ) + "0_ll.png";  // 込み黒丸
            transform.Find("Icon_Style_Bg").gameObject.GetComponent<Image>().sprite = LoadSprite(resPath, UtDefine.EAssetBundleType.UI_Data_Common_Icon);
            transform.Find("Text_Type_Bg").gameObject.GetComponent<TMP_Text>().text = type.m_sTypeSpell.ToUpper();
            // The white-circle type icon instead takes its name from CIconUtility.
            resPath = "Class/" + CIconUtility.GetTypeIcon(mData, 0) + ".png";                                    // 込み白丸
            transform.Find("Basic_Information/Icon_Type").gameObject.GetComponent<Image>().sprite = LoadSprite(resPath, UtDefine.EAssetBundleType.UI_Data_Common_Icon);
            transform.Find("Basic_Information/Type_Rarity/Text_Type").gameObject.GetComponent<TMP_Text>().text = type.m_sTypeName;
            // レア度
            resPath = string.Format("Rarity/com_ui_icon_rare_star_{0}_info.png", mRarity );
            transform.Find("Basic_Information/Type_Rarity/Icon_Rarity").gameObject.GetComponent<Image>().sprite = LoadSprite(resPath, UtDefine.EAssetBundleType.UI_Data_Common_Icon);
            // 攻撃属性
            transform.Find("Basic_Information/Category_Atk/Text_Type").gameObject.GetComponent<TMP_Text>().text = mAttackCategory ;
            // キャラ名
            transform.Find("Basic_Information/Text_Chara_Name").gameObject.GetComponent<TMP_Text>().text = mName;
            // Cv
            transform.Find("Basic_Information/Text_Cv").gameObject.GetComponent<TMP_Text>().text = mVoiceActor;
            transform.Find("Basic_Information/Text_Cv/Text_Illust").gameObject.GetComponent<TMP_Text>().text = mIllustrator;
            // キャラ画像
            transform.Find("Chara_Image").gameObject.GetComponent<Image>().sprite = _LoadSpriteCreate();

            yield return null;

            // ピックアップ期間中備考
            transform.Find("Paramater/Text_Attention").gameObject.GetComponent<TMP_Text>().text = DSystemMessage.Format(SysMesPickupAttention, mLevel );
            // ステータス
            transform.Find("Paramater/Paramater/HP/Num_Max_Status").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumber(mHp);
            transform.Find("Paramater/Paramater/Physical_Atk/Num_Max_Status").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumber(mPhyAtk);
            transform.Find("Paramater/Paramater/Physical_Def/Num_Max_Status").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumber(mPhyDef);
            transform.Find("Paramater/Paramater/Special_Atk/Num_Max_Status").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumber(mSpeAtk);
            transform.Find("Paramater/Paramater/Special_Def/Num_Max_Status").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumber(mSpeDef);

            // レーダーチャート
            _SetupRadarChart( transform.Find( "Paramater/Radar_Chart" ) );

            // The skill list exists twice, before and after touch, and both copies get the same
            // icons and handlers; root.name in the button keys keeps the two sets apart.
            _SetupSkills( transform.Find( "Skill/List_Toutch_Before" ) );
            _SetupSkills( transform.Find( "Skill/List_Toutch_After" ) );

            yield return null;

            // OKボタン
            mParent.mButtonController.AddButton("Ok", transform.Find("Btn_Ok").gameObject, mParent.OnEnd);
        }

        /// <summary>
        /// Parameters given to the buttons: 0 is the special skill, 1 the rotation skill, and 2 to
        /// 4 the active or support slots, which _OnSkillDetail turns back into mSupAct indices.
        /// </summary>
        private void _SetupSkills( Transform root )
        {
            // 必殺技とロスト技
            var sp_button = CIconUtility.ChangeSkillIcon( root.Find("Skill_Sp").GetChild( 0 ), mSpecialSkill, false, 144, false, -1, CIconUtility.LevelColor.White );
            // ChangeSkillIcon's result is tested before use, so a skill that gets no button simply
            // gets no detail handler.
            if( sp_button )
            {
                mParent.mButtonController.AddButton( root.name + ":sp", sp_button.gameObject, _OnSkillDetail ).SetParamInt( 0 );
            }
            var ro_button = CIconUtility.ChangeSkillIcon( root.Find("Skill_Ro").GetChild( 0 ), mRotationSkill, false, 144, false, -1, CIconUtility.LevelColor.White );
            if( ro_button )
            {
                mParent.mButtonController.AddButton( root.name + ":ro", ro_button.gameObject, _OnSkillDetail ).SetParamInt( 1 );
            }
            
            // アクティブ＆サポート
            for( int i = 0; i < 3; ++i )
            {
                // Slot i sits under the node Skill_{i+1}, so i = 0 finds Skill_1.
                var skill_root = root.Find( string.Format( "Skill_{0}", ( i + 1 ) ) );
                // Slots with no skill, past the end of mSupAct or null, are hidden; a genre other
                // than "as" or "sus" leaves the slot as it is.
                if( i < mSupAct.Length && mSupAct[i] != null )
                {
                    switch( mSupAct[i].m_sGenre )
                    {
                        case "as":
                            skill_root.Find("Title").gameObject.GetComponent<TMP_Text>().text = "アクティブ";

                            var skill_button_r = skill_root.Find("Icon_Ac_144x144");
                            // When the active icon node is missing, the case ends early and the
                            // support icon is left as it is.
                            if( skill_button_r == null )
                                break;
                            skill_button_r.gameObject.SetActive( true );
                            var skill_button = CIconUtility.ChangeSkillIcon(
                                skill_button_r,
                                mSupAct[i],
                                false, 144, false, -1, CIconUtility.LevelColor.White );
                            if( skill_button )
                            {
                                mParent.mButtonController.AddButton(
                                    string.Format( "{0}:{1}", root.name, ( i + 1 ) ),
                                    skill_button.gameObject, _OnSkillDetail ).SetParamInt( (i + 2) );
                            }
                            // Hides the support icon so only the active icon shows in this slot.
                            skill_root.Find("Icon_Su_144x144").gameObject.SetActive( false );
                            break;
                        
                        case "sus":
                            skill_root.Find("Title").gameObject.GetComponent<TMP_Text>().text = "サポート";
                            
                            var skill_sus_button_r = skill_root.Find("Icon_Su_144x144");
                            if( skill_sus_button_r != null )
                            {
                                skill_sus_button_r.gameObject.SetActive( true );
                                var skill_sus_button = CIconUtility.ChangeSkillIcon(
                                    skill_sus_button_r,
                                    mSupAct[i],
                                    false, 144, false, -1, CIconUtility.LevelColor.White );
                                    if( skill_sus_button )
                                    {
                                        mParent.mButtonController.AddButton(
                                            string.Format( "{0}:{1}", root.name, ( i + 1 ) ),
                                            skill_sus_button.gameObject, _OnSkillDetail ).SetParamInt( (i + 2) );
                                    }
                                // The reverse of the active case: the active icon is hidden only
                                // after the support icon was found.
                                skill_root.Find("Icon_Ac_144x144").gameObject.SetActive( false );
                            }
                            break;
                    }
                }
                else
                {
                    skill_root.gameObject.SetActive(false);
                }
            }
        }

        private void _OnSkillDetail( CButton button )
        {
            // Maps the parameter set in _SetupSkills back to a skill; for example parameter 3
            // gives mSupAct[1], the skill in Skill_2.
            int param = button.GetParamInt();
            DSkillSettingData skill;
            switch( param )
            {
                case 0: { skill = mSpecialSkill; break; }
                case 1: { skill = mRotationSkill; break; }
                default:
                {
                    skill = mSupAct[param-2]; break;
                }
            }
            // Scrolling stays off while the skill info is open and is turned back on by the close
            // callback passed to CGachaPickupSkillInfo.Open.
            mParent.EnableScroll( false );
            CSound.PlaySE( 10000 );
            CGachaPickupSkillInfo.Open(
                mParent.GetSkillInfoNode(),
                skill,
                () => { mParent.EnableScroll( true ); } );
        }

        // キャラデータからキャラステータスを算出
        private void _InitCharacter( string chr_id )
        {
            mData = DCharacter.GetData( chr_id );
            if (mData == null)
            {
                return;
            }

            var rarity = DCharacterRarity.GetData( mData.m_sRarityID );
            // Uses the highest rebuild level, the last entry in the array.
            mLevel = rarity.m_iRebuildMaxLevel[ rarity.m_iRebuildMaxLevel.Length - 1 ];
            // Levels count from 1 while the curve array counts from 0, so level 80 reads
            // m_pGrowthCurve[79].
            var curve_pow = DCharacterGrowthCurve.GetData(mData.m_sGrowtCrvID).m_pGrowthCurve[mLevel-1];

            // Each stat is its maximum value scaled by the curve and truncated; for example, 1000
            // × 1.25 gives 1250, and 1000 × 1.2345 gives 1234.
            mHp = (int)(mData.m_iHpMax * curve_pow);
            mPhyAtk = (int)(mData.m_iPhyAtkMax * curve_pow);
            mPhyDef = (int)(mData.m_iPhyDefMax * curve_pow);
            mSpeAtk = (int)(mData.m_iSpeAtkMax * curve_pow);
            mSpeDef = (int)(mData.m_iSpeDefMax * curve_pow);

            // Keeps the order of m_ASkill, which fixes which slot each skill lands in.
            mSupAct = new DSkillSettingData[mData.m_ASkill.Length];
            for( int i = 0; i < mData.m_ASkill.Length; ++i )
            {
                var active_group = DSkillActiveLevelGroup.GetData(mData.m_ASkill[i].m_ID);
                mSupAct[i] = DSkillSetting.GetData( active_group.m_Lv[0].SkillID );
            }
        }

        //アセットバンドル処理け
        private void _OpenAssetBundle()
        {
            // Nothing to open when the character id was unknown.
            if( mData == null ){ return; }
            // アセットバンドル取得
            mParent.OpenCharacterImageAssetBundle( mData, 0 );
        }
        
        //スプライトロード
        private Sprite _LoadSpriteCreate()
        {
            if( mData == null ){ return null; }

            // リソースの取得
            string file_name = CGameWork.GetCharaIllustFileName( CGameDefine.EIllust.Bustup, mData.m_sID, i_RebuildLv: 0 );
            Sprite sprite_ab = LoadSprite(file_name, UtDefine.EAssetBundleType.Character_Icon);
            return sprite_ab;
        }

        /// <summary>
        /// Draws a six-axis radar chart of the character's ranks: adds a hexagon object that copies
        /// the layout of the Base node, writes a rank letter and rank material to six labels, and
        /// passes vertex rings and colors to DrawHexagon.
        /// </summary>
        void _SetupRadarChart(Transform radar_chart)
        {
            var base_obj =  radar_chart.Find("Base");
            var draw     = CGameObjCtr.CreateUI(base_obj, "hexagon", UtDefine.ELayer.UI);
            var chart    = draw.AddComponent<DrawHexagon>();
            var src_rec  = base_obj as RectTransform;
            var dst_Rec  = draw.transform as RectTransform;
            dst_Rec.anchorMax        = src_rec.anchorMax;
            dst_Rec.anchorMin        = src_rec.anchorMin;
            dst_Rec.pivot            = src_rec.pivot;
            dst_Rec.anchoredPosition3D = src_rec.anchoredPosition3D;
            dst_Rec.localScale       = src_rec.localScale;
            dst_Rec.sizeDelta        = src_rec.sizeDelta;

            // Chart Data
            var spi = mData.m_iSpi;
            var cou = mData.m_iCou;
            var con = mData.m_iCon;
            var res = mData.m_iRes;
            var dex = mData.m_iDex;
            var luc = mData.m_iLuc;

            // Rank String
            var rank_list = new string[]{ "", "G", "F", "E", "D", "C", "B", "A", "S", "SS", "SSS" };
            
            // Rank Shader
            Material mat_sss = CResource.Load<Material>( "D_FOT-NewRodinProN-DB SDF_Rank_SSS.mat", UtDefine.EAssetBundleType.Font );
            Material mat_a   = CResource.Load<Material>( "D_FOT-NewRodinProN-DB SDF_Rank_A.mat", UtDefine.EAssetBundleType.Font );
            Material mat_d   = CResource.Load<Material>( "D_FOT-NewRodinProN-DB SDF_Rank_D.mat", UtDefine.EAssetBundleType.Font );
            // Index 0 has no material, ranks 1 to 4 use the D material, 5 to 7 the A material and
            // 8 to 10 the SSS material.
            Material[] mat_array = new Material[]{ null, mat_d, mat_d, mat_d, mat_d, mat_a, mat_a, mat_a, mat_sss, mat_sss, mat_sss };

            // Apply Rank String / Shader
            {
                var target = radar_chart.Find( "Rank_Yell" ).gameObject.GetComponent<TMP_Text>();
                target.text         = rank_list[spi];
                target.fontMaterial = mat_array[spi];
            }
            {
                var target = radar_chart.Find( "Rank_Courage" ).gameObject.GetComponent<TMP_Text>();
                target.text         = rank_list[cou];
                target.fontMaterial = mat_array[cou];
            }
            {
                var target = radar_chart.Find( "Rank_Concentration" ).gameObject.GetComponent<TMP_Text>();
                target.text         = rank_list[con];
                target.fontMaterial = mat_array[con];
            }
            {
                var target = radar_chart.Find( "Rank_Resistance" ).gameObject.GetComponent<TMP_Text>();
                target.text         = rank_list[res];
                target.fontMaterial = mat_array[res];
            }
            {
                var target = radar_chart.Find( "Rank_Dexterous" ).gameObject.GetComponent<TMP_Text>();
                target.text         = rank_list[dex];
                target.fontMaterial = mat_array[dex];
            }
            {
                var target = radar_chart.Find( "Rank_Luck" ).gameObject.GetComponent<TMP_Text>();
                target.text         = rank_list[luc];
                target.fontMaterial = mat_array[luc];
            }
            
            float radius = 150;
            // A rank of 10 reaches the full radius of 150, so each rank step is 15 units; rank 6
            // gives 90.
            float[] size_list = new float[]{ radius / 10.0f * spi, radius / 10.0f * cou, radius / 10.0f * con,
                                             radius / 10.0f * res, radius / 10.0f * dex, radius / 10.0f * luc };

            Vector2 center = new Vector2(0, 0);

            // Converts degrees to radians for the angle below.
            float offsetRad = Mathf.Deg2Rad;
            Vector2[] vtxs = new Vector2[6];
            Vector2[] line_inner_vtxs = new Vector2[vtxs.Length];
            Vector2[] line_outer_vtxs = new Vector2[vtxs.Length];
            {
                float line_width = 2.0f;
                // 60 degrees per axis, since there are six vertices.
                int rotationStep = 360 / vtxs.Length;
                for (int i = 0; i < vtxs.Length; i++)
                {
                    // Subtracting 90 degrees and flipping y puts vertex 0 (spirit) straight up: at
                    // -90° the point is (0, size). Vertex 1 at -30° lands upper right, so the axes
                    // go clockwise in the order of size_list.
                    float rad = offsetRad * (i * rotationStep - 90);
                    float size = size_list[i];

                    // The inner ring sits 2 units inside each vertex and the outer ring 1 unit
                    // outside, giving the outline its thickness.
                    float halfWidth = size - line_width ;
                    float outWidth  = size + 1;

                    float x = Mathf.Cos(rad) * size;
                    float y = Mathf.Sin(rad) * size;
                    vtxs[i] = new Vector2(x, -y);

                    x = Mathf.Cos(rad) * halfWidth;
                    y = Mathf.Sin(rad) * halfWidth;
                    line_inner_vtxs[i] = new Vector2(x, -y);
                    
                    x = Mathf.Cos(rad) * outWidth;
                    y = Mathf.Sin(rad) * outWidth;
                    line_outer_vtxs[i]  = new Vector2(x, -y);
                }
            }

            Color lineColor = new Color(0, 168 / 255.0f, 1, 0.75f);
            Color[] colors = new Color[vtxs.Length];
            for (int i = 0; i < vtxs.Length; i++)
            {
                // Fill alpha drops as the rank grows: rank 0 gives 0.25, rank 6 (size 90) gives
                // 0.25 − 0.15 = 0.10 and rank 10 gives 0.
                float alpha = 0.25f - 0.25f / radius * size_list[i];
                colors[i] = new Color(0, 168 / 255.0f, 1, alpha);
            }
            Color vertexColor = new Color(0, 168 / 255.0f, 1, 1);
            Color outerColor  = new Color(0, 168 / 255.0f, 1, 0.5f);
            
            chart.Init( center, vtxs, line_inner_vtxs, line_outer_vtxs, lineColor, colors, vertexColor, outerColor );
        }


    }
}
