/*
 * Builds a mode status effect that shows nothing of its own but gathers child status effects. The
 * normal constructor reads the setting rows for the skill effect's mode ID and applies one skill
 * effect per row that has an ID. It hands over Add, which creates each child on the same unit and
 * records it in m_List. PopupCB then forwards to every recorded child, and the save-data
 * constructor leaves the list empty.
 */
using System.Collections.Generic;
using Galvarex.MD;
using UnityEngine.Events;
using static Galvarex.Battle.Skill.CSkillEffect;

namespace Galvarex.Battle
{
    /// <summary>
    /// モード時間（スキルが使われるまで or モードチェンジするまで）
    /// スキルに決められているスキルエフェクト
    /// 時間計測系の測定テーブルで個別計測をする（リストの追加と消去）
    /// スキルが終了するタイミングとはリンクしない
    /// おそらく専用のForm関数生成する必要あり
    /// おそらく実行時にモードに変更するスキルが使われていて、アニメーションが終了したときに有効にする必要あり
    /// 見た目は持たないので、ステルスで状態変化するスキルエフェクトを生成するだけでよさそう
    /// 終了タイミングは当該モードのスキルを使用するか、モードスキル関係なくモードチェンジタイミング
    /// </summary>
    public class CStatusEffectMode : CStatusEffect
    {
        //自身についたモードエフェクトのみを持っているリスト
        private List<CStatusEffect> m_List = new List<CStatusEffect>();
        /// <summary>
        /// 通常生成
        /// </summary>
        /// <param name="i_Unit"></param>
        /// <param name="i_SkillEffect"></param>
        /// <param name="i_CountUpTiming"></param>
        /// <param name="i_Provisional"></param>
        /// <param name="i_Order"></param>
        public CStatusEffectMode(Unit.AbstractUnit i_Unit, Skill.CSkillEffect i_SkillEffect, CountUpTiming i_CountUpTiming, bool i_Provisional, int i_Order, AddParam i_AddParam = AddParam.Normal) : base(i_Unit, i_SkillEffect, i_CountUpTiming, i_Provisional, i_Order, false, null)
        {
            DSkillModeEffectSettingData.CEffect[] l_SettingParam = DSkillModeEffectSetting.GetData(i_SkillEffect.m_ModeEffectID).m_Effect;
            foreach (DSkillModeEffectSettingData.CEffect l_SettingParam1 in l_SettingParam)
            {
                //効果内容もIDなければ何もつけない(例:モードがレベル1だった場合の０）
                if (l_SettingParam1.m_sID != "")
                {
                    CStatusEffect l_Se;
                    // l_DelList is a fresh local list, so anything the call puts into it is
                    // dropped once the loop moves on.
                    List<CStatusEffect> l_DelList = new List<CStatusEffect>();
                    Skill.CSkillEffect l_skillEffect = new Skill.CSkillEffect(l_SettingParam1.m_sID, l_SettingParam1.m_sDataType, l_SettingParam1.m_lValue, null);
                    // Add is passed as a method group, and the returned l_Se is not kept, because
                    // Add already records each child it creates.
                    l_skillEffect.ApplySkillEffectMode(Add, out l_Se, l_DelList, i_Provisional, i_Unit, AddParam.ForceGrant, true);
                }
            }
        }
        /// <summary>
        /// セーブデータ生成用コンストラクタ
        /// </summary>
        /// <param name="i_Result"></param>
        public CStatusEffectMode(Skill.CSkillEffect.AddResult i_Result) : base(i_Result)
        {
        }

        public CStatusEffect Add(Skill.CSkillEffect i_Param, bool i_Prov, List<CStatusEffect> i_DelStatusList,
            CountUpTiming i_CountUpTiming, AddParam i_AddParam, bool i_LotOcc)
        {
            // Each child gets order 0 and this effect's unit, and passes true where the normal
            // constructor's base call passes false.
            CStatusEffect l_Se = new CStatusEffect(m_Unit, i_Param, i_CountUpTiming, i_Prov, 0, true, null);

            m_List.Add(l_Se);
            return l_Se;
        }

        public override void PopupCB()
        {
            // The base PopupCB is not called, so only the recorded children pop up, in the order
            // Add stored them.
            foreach (CStatusEffect l_SeMode in m_List)
            {
                l_SeMode.PopupCB();
            }
        }
    }
}
