/*
 * Shows the panel for a skill a character newly learned, and works out which skills count as newly
 * learned. The static GetSkillLearnParams overloads compare the before and after skill lists and
 * return one Parameter per new skill. Each Parameter implements BattleResult.ISequenceParameter:
 * it names the prefab, attaches this component in SetGameObject and reports IsEnd from it.
 * SetGameObject calls Initialize right after AddComponent, so mParam and mBattleResult are set
 * before Unity runs Start. Start fills the panel through
 * CharacterSkillLevelUp.SetupSkillInformation and fires the In animation. Update then steps from
 * Animation to Wait to Idle.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Galvarex.Game;
using SelbeDex;
using SelbeDex.Json;
using static Galvarex.Battle.Result.Characters.Parameter;

namespace Galvarex.Battle.Result
{
    public class CharacterSkillLearn : MonoBehaviour
    {
        /// <summary>
        /// Starts in Animation, and only Update moves it on. IsEnd turns true once it reaches Idle.
        /// </summary>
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
            // The skill is shown at mCurrentSkillLevel, which Init sets to 1 for every Parameter
            // built by GetSkillLearnParams.
            CharacterSkillLevelUp.SetupSkillInformation(mParam.mCurrentSkill
                                                        , mParam.mCurrentSkillLevel
                                                        , transform.Find("Information/Information01"));
            // どれも親しさ時と同じだが、一応エフェクト調整用に別Prefabを。

            // キャラアイコンを設定する.
            transform.Find("Characters/single/Image_Chara").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(mParam.mBustup, SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1f);

            mAnimator = transform.Find("Information").gameObject.GetComponent<Animator>();
            mSequence = Sequence.Animation;
            mAnimator.SetTrigger("In");
            Galvarex.Game.CSound.PlaySE(10007);
        }
        
        private void Update()
        {
            switch (mSequence)
            {
                case Sequence.Animation:
                    // Animation never ends by itself: it is left only when the player touches to
                    // advance. ResetTrigger first clears a still-pending In so it cannot fire
                    // after the jump below.
                    if (mBattleResult.IsTouchNext())
                    {
                        // 演出を飛ばす.
                        mAnimator.ResetTrigger("In");
                        // Jumps to the start of the stay state and applies it at once with a tiny
                        // Update. The Out trigger set next is then evaluated from the stay state,
                        // not from partway through the intro.
                        mAnimator.Play("res_param_up_title_stay", 0, 0);
                        mAnimator.Update(0.0001f);
                        mAnimator.SetTrigger("Out");
                        mSequence = Sequence.Wait;
                    }
                    break;
                case Sequence.Wait:
                    // Idle is reached only after the Out animation stops playing, so anything
                    // polling IsEnd waits for the panel to close.
                    if (!mAnimator.IsPlaying())
                    {
                        mSequence = Sequence.Idle;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the skills released in afterJson's "as" list but not in beforeJson's, matched by
        /// skill_group_id. Example: if after has A, B and C released and before has A released, the
        /// result holds B and C in after-list order. Each released before entry removes only the
        /// first match. Skills not released in after are never returned.
        /// </summary>
        private static Parameter[] GetSkillLearnParams(JsonNode beforeJson, JsonNode afterJson, CCharacters.CParameter cparam)
        {
            System.Collections.Generic.List<Parameter> result = new System.Collections.Generic.List<Parameter>();
            System.Collections.Generic.List<JsonNode> newSkillJsons = new System.Collections.Generic.List<JsonNode>();
            JsonNode beforeSkills = beforeJson["as"];
            JsonNode afterSkills = afterJson["as"];

            // まず解放されているものを列挙
            for (int i = 0; i < afterSkills.Count; ++i)
            {
                if (afterSkills[i]["released"].GetBool())
                {
                    newSkillJsons.Add(afterSkills[i]);
                }
            }

            // 解放されていたスキルは除去
            for (int i = 0; i < beforeSkills.Count; ++i)
            {
                if (beforeSkills[i]["released"].GetBool())
                {
                    string skill_id = beforeSkills[i]["skill_group_id"].GetString();
                    int idx = newSkillJsons.FindIndex(j => j["skill_group_id"].GetString() == skill_id);
                    if (idx >= 0)
                    {
                        newSkillJsons.RemoveAt(idx);
                    }
                }
            }

            foreach(var skill_json in newSkillJsons)
            {
                var param = new Parameter();
                // The skill is always built as active (is_passive false), so it is looked up in
                // the active level group.
                param.Init(skill_json["skill_group_id"].GetString(), cparam, false);
                result.Add(param);
            }

            return result.ToArray();
        }

        public static Parameter[] GetSkillLearnParams(CharacterIntimacy intimacy)
        {
            return GetSkillLearnParams(intimacy.mBeforeJson, intimacy.mAfterJson, intimacy.mCharacter);
        }

        public static Parameter[] GetSkillLearnParams(JsonNode json)
        {
            // The character is rebuilt from the "after" node, so its ID and bust-up image come
            // from that snapshot.
            return GetSkillLearnParams(json["before"], json["after"], new CCharacters.CParameter(json["after"]));
        }

        private enum Sequence
        {
            Animation,	// アニメーションする.
            Wait,		// アニメーション終わるのを待つ.
            Idle,		// しまい.
        }

        /// <summary>
        /// Holds the data for one learn panel and also acts as its sequence step. mUpdateTask is
        /// set only in SetGameObject, so IsEnd relies on that call coming first.
        /// </summary>
        public class Parameter : BattleResult.ISequenceParameter
        {
            public CharacterSkillLearn	mUpdateTask = null;
            public Galvarex.MD.ISkillUISupport	mCurrentSkill = null;
            public CCharacters.CParameter	mCharacter = null;
            public string	mBustup = null;
            public int		mCurrentSkillLevel = 0;

            BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence()
            {
                return BattleResult.Sequence.CharacterSkillLearn;
            }

            string BattleResult.ISequenceParameter.GetPrefab()
            {
                return "SkillMaster.prefab";
            }

            void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
            {
                mUpdateTask = go.AddComponent<CharacterSkillLearn>();
                mUpdateTask.Initialize(instance, this);
            }
            bool BattleResult.ISequenceParameter.IsEnd()
            {
                return mUpdateTask.IsEnd();
            }

            public string mCharacterID { get { return mCharacter.m_strID; } }

            /// <summary>
            /// Resolves the skill's UI data from its first level entry, m_Lv[0]. It reads the
            /// passive setting group when is_passive is set and the active level group otherwise.
            /// The shown level is fixed at 1 to match.
            /// </summary>
            public void Init(string skill_group_id, CCharacters.CParameter chara, bool is_passive)
            {
                mCharacter = chara;
                mBustup = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Bust_Thumbnail, chara);
                if(is_passive)
                {
                    mCurrentSkill = Galvarex.MD.DLeveledRandomSkill.GetUIElement(Galvarex.MD.DSkillPassiveSettingGroup.GetData(skill_group_id).m_Lv[0]);
                }
                else
                {
                    mCurrentSkill = Galvarex.MD.DLeveledRandomSkill.GetUIElement(Galvarex.MD.DSkillActiveLevelGroup.GetData(skill_group_id).m_Lv[0]);
                }
                mCurrentSkillLevel = 1;
            }
        }
    }
}
