/*
 * Routes a leveled skill to one of two master tables. A null or empty SkillID marks it as a random
 * skill, which is looked up by RandomSkillID in DSkillRandomGroup. Any other value is looked up by
 * SkillID in DSkillSetting.
 */
namespace Galvarex.MD{
    public static class DLeveledRandomSkill {
        public static bool IsRandomSkill(ILeveledSkillOrRandomSkill skill)
        {
            return string.IsNullOrEmpty(skill.SkillID);
        }

        public static string GetName(ILeveledSkillOrRandomSkill skill)
        {
            if (IsRandomSkill(skill))
            {
                var randomSkill = DSkillRandomGroup.GetData(skill.RandomSkillID);
                if (randomSkill != null)
                {
                    return randomSkill.m_sName;
                }

                // A name lookup that misses returns an empty string, whereas GetUIElement passes a
                // miss on as null.
                return "";
            }

            var masterData = DSkillSetting.GetData(skill.SkillID);
            if (masterData != null)
            {
                return masterData.m_sName;
            }

            return "";
        }

        public static ISkillUISupport GetUIElement(ILeveledSkillOrRandomSkill skill)
        {
            //ランダムスキルか通常スキルで取得元が変わるはず
            if (IsRandomSkill(skill))
            {
                return DSkillRandomGroup.GetData(skill.RandomSkillID);
            }
            else
            {
                return DSkillSetting.GetData(skill.SkillID);
            }
        }
    }
}
