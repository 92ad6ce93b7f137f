/*
 * Shows the special-skill level-up dialog, comparing the skill before and after along with its SP
 * charge gauge, and works out whether such a level-up happened. GetSpecialSkillLevelUpParams reads
 * the "ss" entry of the before and after JSON. It returns a Parameter only when CheckAndAdd
 * recorded a rise. IsExist applies that test to each entry of the "update" list under
 * "new_characters". The Parameter names SpLevelUp.prefab, attaches this component in SetGameObject
 * and forwards IsEnd. Start fills the dialog through _SetupUI, and Update steps Animation, Wait,
 * Idle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Timeline;
using TMPro;
using SelbeDex;
using Galvarex.Game;
using Galvarex.MD;
using SelbeDex.Json;
using static Galvarex.Battle.Result.Characters.Parameter;

namespace Galvarex.Battle.Result
{
    public class CharacterSpecialSkillUp : MonoBehaviour
    {
        private Sequence			mSequence = Sequence.Animation;
        private BattleResult		mBattleResult = null;
        private Parameter			mParam = null;
        private Animator			mAnimator = null;

        public void Initialize(BattleResult parentInstance, Parameter param)
        {
            mBattleResult = parentInstance;
            mParam = param;
        }

        public bool IsEnd() { return mSequence == Sequence.Idle; }

        private void Start()
        {
            // Asks the parent BattleResult to open the character's Illust asset bundle when the
            // dialog starts.
            mBattleResult.OpenCharacterImageAssetBundle_NgGift(mParam.mCharacter, CGameDefine.ECharaAssetBundle.Illust);
            _SetupUI();
            // This dialog's animator is on this object itself, not on an Information child, and
            // its triggers are the lowercase in and out.
            mAnimator = this.GetComponent<Animator>();
            mSequence = Sequence.Animation;
            CSound.PlaySE(10007);
        }
        
        private void Update()
        {
            switch (mSequence)
            {
                case Sequence.Animation:
                    // Only the player's touch leaves Animation. The pending in trigger is cleared
                    // first so it cannot fire after the jump.
                    if (mBattleResult.IsTouchNext())
                    {
                        // 演出を飛ばす.
                        mAnimator.ResetTrigger("in");
                        // Jumps to the start of the dialog's stay state and applies it with a tiny
                        // Update, so the out trigger is evaluated from there.
                        mAnimator.Play("com_splvlup_dialog_stay", 0, 0);
                        mAnimator.Update(0.0001f);
                        mAnimator.SetTrigger("out");
                        mSequence = Sequence.Wait;
                    }
                    break;
                case Sequence.Wait:
                    // Idle, and so IsEnd, waits until the out animation has stopped.
                    if (!mAnimator.IsPlaying())
                    {
                        mSequence = Sequence.Idle;
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills the dialog from mParam. It hides the Touch prompt, shows the current skill's name,
        /// draws the previous skill plainly in Skill_01, and draws the current skill in Skill_02
        /// with highlights. The lookups are not null-checked, so every path must exist in the
        /// prefab.
        /// </summary>
        private void _SetupUI()
        {
            transform.Find("bg/Text_Touch").gameObject.SetActive(false);

            var information = transform.Find("Information/Object/Information01");

            information.Find("SkillName/Text_SkillName").gameObject.GetComponent<TMP_Text>().text = mParam.mCurrentSkill.Name;

            _SetupSkill(information.Find("Skill_01/Img_Partition"), mParam.mPreviousSkill, mParam.mPreviousSkillLevel, false, false);

            // Skill_02 highlights its charge when Sp rose and its level when the level rose.
            // Example: previous Sp 100 and current Sp 200 colors the charge. For Parameters from
            // CheckAndAdd the level is always highlighted, since they require a rise.
            _SetupSkill(information.Find("Skill_02/Img_Partition"), mParam.mCurrentSkill, mParam.mCurrentSkillLevel, (mParam.mPreviousSkill.Sp < mParam.mCurrentSkill.Sp), (mParam.mPreviousSkillLevel < mParam.mCurrentSkillLevel));

            // キャラアイコンを設定する.
            transform.Find("Characters/single/Image_Chara").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(mParam.mBustup, SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1f);
        }

        /// <summary>
        /// Draws one skill column: description, three SP gauge segments, charge percentage, icon
        /// and level. When isChgUp or isLvUp is set, the charge or level text is wrapped in a
        /// TextMeshPro color tag.
        /// </summary>
        private void _SetupSkill(Transform root, Galvarex.MD.ISkillUISupport skill, int level, bool isChgUp, bool isLvUp)
        {
            root.Find("Detail/Text_Information").gameObject.GetComponent<TMP_Text>().text = skill.Info;

            // Each gauge segment lights at its own threshold. Example: Sp 250 shows the 100 and
            // 200 segments and hides the 300 one.
            root.Find("Detail/Sp_Charge/Base/Base_Gauge_300/Gauge_300").gameObject.SetActive(skill.Sp >= 300);
            root.Find("Detail/Sp_Charge/Base/Base_Gauge_200/Gauge_200").gameObject.SetActive(skill.Sp >= 200);
            root.Find("Detail/Sp_Charge/Base/Base_Gauge_100/Gauge_100").gameObject.SetActive(skill.Sp >= 100);

            if(isChgUp)
            {
                // Sp is printed as a percentage, so 200 becomes 200% inside the color tag.
                root.Find("Detail/Sp_Charge/Base/Num_Charge").gameObject.GetComponent<TMP_Text>().text = string.Format("<color=#FFDF00>{0}%</color>", skill.Sp);
            }
            else
            {
                root.Find("Detail/Sp_Charge/Base/Num_Charge").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}%", skill.Sp);
            }

            // スキルアイコン
            CIconUtility.ChangeSkillIcon(root.Find("SkillIcons/SkillIcon/Icon_Sp_144x144"), skill, true, 144);

            if (isLvUp)
            {
                // The level is highlighted only when the caller passes isLvUp.
                root.Find("SkillIcons/SkillLevel/Text_skill_Lv_Num").gameObject.GetComponent<TMP_Text>().text = string.Format("<color=#FFDF00>{0}</color>", level);
            }
            else
            {
                root.Find("SkillIcons/SkillLevel/Text_skill_Lv_Num").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}", level);
            }
        }

        /// <summary>
        /// Runs the same check as CharacterSkillLevelUp.CheckAndAdd but produces this class's
        /// Parameter. It returns early unless the group found by the before skill_group_id exists
        /// and the positive level rose. It then resolves both levels' skills through the delegate's
        /// 1-based mapping, and skips the add if either skill is missing.
        /// </summary>
        public static void CheckAndAdd<Type>(JsonNode bSkill, JsonNode aSkill, System.Collections.Generic.List<Parameter> result, CCharacters.CParameter character, Func<string, Type> _GetDataDelegate, Func<Type, int, ILeveledSkillOrRandomSkill> _GetLeveledSkillIDDelegate)
        {
            var bLv = bSkill["lv"].GetInt();
            var aLv = aSkill["lv"].GetInt();
            var data = _GetDataDelegate(bSkill["skill_group_id"].GetString());

            if (data == null ||
                bLv <= 0 || aLv <= 0 ||
                bLv >= aLv)
            {
                // skillIDが不正もしくはレベルアップでない.
                return;
            }

            var bLvSkillId = _GetLeveledSkillIDDelegate(data, bLv);
            var aLvSkillId = _GetLeveledSkillIDDelegate(data, aLv);
            var bLvSkill = DLeveledRandomSkill.GetUIElement(bLvSkillId);
            var aLvSkill = DLeveledRandomSkill.GetUIElement(aLvSkillId);
            if (bLvSkill == null || aLvSkill == null)
            {
                // skillが見つからない.
                return;
            }

            var param = new Parameter();
            param.mCharacter = character;
            param.mBustup = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Bust_Thumbnail, character);
            param.mPreviousSkill = bLvSkill;
            param.mCurrentSkill = aLvSkill;
            param.mPreviousSkillLevel = bLv;
            param.mCurrentSkillLevel = aLv;
            result.Add(param);

        }

        /// <summary>
        /// Returns the special-skill level-up for a CharacterIntimacy, or null when there is none.
        /// CheckAndAdd runs at most once on the single "ss" entry, so the list holds zero or one
        /// item.
        /// </summary>
        public static Parameter GetSpecialSkillLevelUpParams(CharacterIntimacy characterIntimacy)
        {
            System.Collections.Generic.List<Parameter> result = new System.Collections.Generic.List<Parameter>();

            if (characterIntimacy.mBeforeJson.KeyIsValid("ss") &&
               characterIntimacy.mAfterJson.KeyIsValid("ss"))
            {
                // スペシャルスキル.
                var bActiveSkills = characterIntimacy.mBeforeJson["ss"];
                var aActiveSkills = characterIntimacy.mAfterJson["ss"];
                CheckAndAdd(bActiveSkills
                            , aActiveSkills
                            , result
                            , characterIntimacy.mCharacter
                            , (string s) => { return DSkillSpecialLevelGroup.GetData(s); }
                            , (DSkillSpecialLevelGroupData data, int lv) => { return data.m_Lv[lv - 1]; });
            }

            if(result.Count == 1)
            {
                return result[0];
            }

            return null;
        }

        /// <summary>
        /// JSON form of the lookup. It needs both "before" and "after", builds the character from
        /// "after" only when both have "ss", and returns null in every other case.
        /// </summary>
        public static Parameter GetSpecialSkillLevelUpParams(JsonNode json)
        {
            System.Collections.Generic.List<Parameter> result = new System.Collections.Generic.List<Parameter>();

            if(json.KeyIsValid("before") && json.KeyIsValid("after"))
            {
                var bJson = json["before"];
                var aJson = json["after"];

                if (bJson.KeyIsValid("ss") &&
                   aJson.KeyIsValid("ss"))
                {
                    // スペシャルスキル.
                    var bActiveSkills = bJson["ss"];
                    var aActiveSkills = aJson["ss"];
                    CheckAndAdd(bActiveSkills
                                , aActiveSkills
                                , result
                                , new CCharacters.CParameter(aJson)
                                , (string s) => { return DSkillSpecialLevelGroup.GetData(s); }
                                , (DSkillSpecialLevelGroupData data, int lv) => { return data.m_Lv[lv - 1]; });
                }

                if (result.Count == 1)
                {
                    return result[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true if any entry under new_characters.update has a special-skill level-up. It
        /// builds and discards a Parameter for each entry and stops at the first hit. Missing keys
        /// give false.
        /// </summary>
        public static bool IsExist(JsonNode json)
        {
            if(json.KeyIsValid("new_characters"))
            {
                var newCharas = json["new_characters"];
                if(newCharas.KeyIsValid("update"))
                {
                    var updateCharas = newCharas["update"];
                    for(int i = 0; i < updateCharas.Count; ++i)
                    {
                        if(GetSpecialSkillLevelUpParams(updateCharas[i]) != null)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private enum Sequence
        {
            Animation,	// アニメーションする.
            Wait,		// アニメーション終わるのを待つ.
            Idle,		// しまい.
        }

        /// <summary>
        /// Holds the data for the dialog and acts as its sequence step. mUpdateTask is set only in
        /// SetGameObject, which must run before IsEnd.
        /// </summary>
        public class Parameter : BattleResult.ISequenceParameter
        {
            public CharacterSpecialSkillUp			mUpdateTask = null;
            public CCharacters.CParameter	mCharacter = null;
            public string	mBustup = null;
            /// <summary>
            /// _SetupUI reads all four of these without null checks. It compares the two skills' Sp
            /// values and the two levels to decide the highlights.
            /// </summary>
            public Galvarex.MD.ISkillUISupport	mPreviousSkill = null;
            public Galvarex.MD.ISkillUISupport	mCurrentSkill = null;
            public int		mPreviousSkillLevel = 0;
            public int		mCurrentSkillLevel = 0;

            BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence()
            {
                return BattleResult.Sequence.CharacterSpUp;
            }

            string BattleResult.ISequenceParameter.GetPrefab()
            {
                return "SpLevelUp.prefab";
            }

            void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
            {
                mUpdateTask = go.AddComponent<CharacterSpecialSkillUp>();
                mUpdateTask.Initialize(instance, this);
            }
            bool BattleResult.ISequenceParameter.IsEnd()
            {
                return mUpdateTask.IsEnd();
            }

            public string mCharacterID { get { return mCharacter.m_strID; } }
        }
    }
}
