/*
 * Shows a before-and-after panel for an active or rotation skill whose level rose, and builds the
 * list of such level-ups from before and after character JSON. GetSkillLevelUpParams walks the
 * "as" entries in pairs plus the single "rs" entry, and passes each pair to CheckAndAdd.
 * CheckAndAdd resolves both leveled skills and appends a Parameter only for a real increase. Each
 * Parameter, as a BattleResult.ISequenceParameter, names SkillLevelUp.prefab, attaches and
 * initializes this component in SetGameObject, and forwards IsEnd to it. Start fills both skill
 * panels and the character icon, and Update steps Animation, Wait, Idle. SetupSkillInformation is
 * shared with the skill-learn screen.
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
    public class CharacterSkillLevelUp : MonoBehaviour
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
            mBattleResult.OpenCharacterImageAssetBundle_NgGift(mParam.mCharacter, CGameDefine.ECharaAssetBundle.Illust);
            // 名前や説明など
            SetupSkillInformation(mParam.mPreviousSkill
                                  , mParam.mPreviousSkillLevel
                                  , transform.Find("Information/Information01/Skill_01"));
            // Skill_02 shows the raised skill, and Skill_01 above showed the previous one.
            // SetupSkillInformation returns early on a null skill, leaving that panel as the
            // prefab has it.
            SetupSkillInformation(mParam.mCurrentSkill
                                  , mParam.mCurrentSkillLevel
                                  , transform.Find("Information/Information01/Skill_02"));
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
                    // The only way out of Animation is the player's touch. ResetTrigger first
                    // clears a pending In so it cannot fire after the jump.
                    if (mBattleResult.IsTouchNext())
                    {
                        // 演出を飛ばす.
                        mAnimator.ResetTrigger("In");
                        // Jumps to the start of the stay state and applies it with a tiny Update
                        // in this frame, so the Out trigger is evaluated from the stay state.
                        mAnimator.Play("res_param_up_title_stay", 0, 0);
                        mAnimator.Update(0.0001f);
                        mAnimator.SetTrigger("Out");
                        mSequence = Sequence.Wait;
                    }
                    break;
                case Sequence.Wait:
                    // Waits for the Out animation to stop before reporting Idle through IsEnd.
                    if (!mAnimator.IsPlaying())
                    {
                        mSequence = Sequence.Idle;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes a skill's name, description, charge time, cool time, icon and level into the
        /// children of root. Each text child is optional: if a node or its TMP_Text is missing,
        /// that field is skipped. A null skill writes nothing at all.
        /// </summary>
        public static void SetupSkillInformation(Galvarex.MD.ISkillUISupport skill, int lv, Transform root)
        {
            if (skill == null)
            {
                return;
            }

            {
                var node = root.Find("SkillName");
                if (node != null)
                {
                    // The name text is searched in children of SkillName. The other fields must
                    // carry TMP_Text on the found node itself.
                    var name = node.gameObject.GetComponentInChildren<TMP_Text>();
                    if (name != null)
                    {
                        name.text = skill.Name;
                    }
                }
            }

            {
                var node = root.Find("Text_Information");
                if (node != null)
                {
                    var information = node.gameObject.GetComponent<TMP_Text>();
                    if (information != null)
                    {
                        information.text = skill.Info;
                    }
                }
            }

            {
                var node = root.Find("Text_ChargeTime/Text_ChargeTime_Num");
                if (node != null)
                {
                    var charge = node.gameObject.GetComponent<TMP_Text>();
                    if (charge != null)
                    {
                        charge.text = skill.ChargeTime.ToString();
                    }
                }
            }

            {
                var node = root.Find("Text_CoolTime/Text_CoolTime_Num");
                if (node != null)
                {
                    var cooltime = node.gameObject.GetComponent<TMP_Text>();
                    if (cooltime != null)
                    {
                        cooltime.text = skill.CoolTime.ToString();
                    }
                }
            }

            // スキルアイコン
            CIconUtility.ChangeSkillIcon(root.Find("SkillIcon/Icon_Su_144x144"), skill, true, 144);

            {
				// skillLevelを表示.
                var node = root.Find("Text_skill_Lv_Num");
                if (node != null)
                {
                    var skill_lv = node.gameObject.GetComponent<TMP_Text>();
                    if (skill_lv != null)
                    {
						// The shown level is the caller's lv argument, not a value read from
						// skill.
						skill_lv.text = lv.ToString();
                    }
                }
			}
        }

        /// <summary>
        /// Maps a skill genre key to a frame texture name. The table is built on the first call and
        /// kept in the static field below for later calls. Some genres share a texture: "rs" and
        /// "cs" both give com_icon_ps_skill_base.png. For an unknown key, TryGetValue sets the out
        /// value to null, so null is returned rather than the empty string iconname started with.
        /// </summary>
        public static string SkillGenreToFrameTexture(string skillGenre)
        {
			if(_SkillGenreToFrameTexture == null)
			{
				_SkillGenreToFrameTexture = new Dictionary<string, string>();
				_SkillGenreToFrameTexture["rs"] = "com_icon_ps_skill_base.png";
				_SkillGenreToFrameTexture["ps"] = "com_icon_ps_skill_base_pa.png";
				_SkillGenreToFrameTexture["sus"] = "com_icon_ps_skill_base_su.png";
				_SkillGenreToFrameTexture["as"] = "com_icon_ps_skill_base_ac.png";
				_SkillGenreToFrameTexture["cs"] = "com_icon_ps_skill_base.png";		// とりあえずPSと同じに作っておく.
				_SkillGenreToFrameTexture["ss"] = "com_icon_sp_skill_base.png";
				_SkillGenreToFrameTexture["fs"] = "";
				_SkillGenreToFrameTexture["hs"] = "com_icon_hero_skill_base";
				_SkillGenreToFrameTexture["stgs"] = "";
			}

			string iconname = "";
			_SkillGenreToFrameTexture.TryGetValue(skillGenre, out iconname);
			return iconname;
		}
        private static Dictionary<string, string> _SkillGenreToFrameTexture = null;

		/// <summary>
		/// Appends one Parameter when a skill's level rose between two JSON snapshots. The group
		/// data is looked up by the before entry's skill_group_id. _GetLeveledSkillIDDelegate maps
		/// a 1-based level to that level's entry: with bLv 2 and aLv 4, the callers' lambdas return
		/// m_Lv[1] and m_Lv[3]. If either level resolves to no UI element, nothing is added.
		/// </summary>
		public static void CheckAndAdd<Type>(JsonNode bSkill, JsonNode aSkill, System.Collections.Generic.List<Parameter> result, CCharacters.CParameter character, Func<string, Type> _GetDataDelegate, Func<Type, int, ILeveledSkillOrRandomSkill> _GetLeveledSkillIDDelegate)
        {
            var bLv = bSkill["lv"].GetInt();
            var aLv = aSkill["lv"].GetInt();
            var data = _GetDataDelegate(bSkill["skill_group_id"].GetString());

            // An equal or lower after level, or any level of 0 or less, counts as no level-up. A
            // missing group also returns here before any m_Lv index is touched.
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
            // The bust-up thumbnail file name is resolved here, once, for the icon that Start
            // loads.
            param.mBustup = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Bust_Thumbnail, character);
            param.mPreviousSkill = bLvSkill;
            param.mCurrentSkill = aLvSkill;
            param.mPreviousSkillLevel = bLv;
            param.mCurrentSkillLevel = aLv;
            result.Add(param);
        }

        /// <summary>
        /// Collects level-ups from a CharacterIntimacy's before and after JSON. Active skills come
        /// first, in "as" index order, then at most one rotation skill. Returns an empty array when
        /// nothing rose or the keys are absent.
        /// </summary>
        public static Parameter[] GetSkillLevelUpParams(CharacterIntimacy characterIntimacy)
        {
            System.Collections.Generic.List<Parameter> result = new System.Collections.Generic.List<Parameter>();

            if(characterIntimacy.mBeforeJson.KeyIsValid("as") &&
               characterIntimacy.mAfterJson.KeyIsValid("as"))
            {
                // アクティブスキル.
                var bActiveSkills = characterIntimacy.mBeforeJson["as"];
                var aActiveSkills = characterIntimacy.mAfterJson["as"];
                // The "as" lists are paired by position, so they are compared only when their
                // lengths match; otherwise all active skills are skipped. Both entries at an index
                // must be released.
                if (bActiveSkills.Count == aActiveSkills.Count)
                {
                    for (int i = 0; i < bActiveSkills.Count; ++i)
                    {
                        if (bActiveSkills[i]["released"].GetBool() &&
                            aActiveSkills[i]["released"].GetBool())
                        {
                            // The second lambda turns the 1-based level into an array index with
                            // m_Lv[lv - 1].
                            CheckAndAdd(bActiveSkills[i]
                                        , aActiveSkills[i]
                                        , result
                                        , characterIntimacy.mCharacter
                                        , (string s) => { return DSkillActiveLevelGroup.GetData(s); }
                                        , (DSkillActiveLevelGroupData data, int lv) => { return data.m_Lv[lv - 1]; });
                        }
                    }
                }
            }

            // The "rs" node is a single skill, passed to CheckAndAdd whole rather than iterated.
            if (characterIntimacy.mBeforeJson.KeyIsValid("rs") &&
               characterIntimacy.mAfterJson.KeyIsValid("rs"))
            {
                // ローテーションスキル.
                var bActiveSkills = characterIntimacy.mBeforeJson["rs"];
                var aActiveSkills = characterIntimacy.mAfterJson["rs"];
                CheckAndAdd(bActiveSkills
                            , aActiveSkills
                            , result
                            , characterIntimacy.mCharacter
                            , (string s) => { return DSkillRotationLevelGroup.GetData(s); }
                            , (DSkillRotationLevelGroupData data, int lv) => { return data.m_Lv[lv - 1]; });
            }

            return result.ToArray();
        }

        /// <summary>
        /// Works like the CharacterIntimacy overload but reads the snapshots from json's "before"
        /// and "after" keys. The character is built from "after". Without both keys the result is
        /// empty.
        /// </summary>
        public static Parameter[] GetSkillLevelUpParams(JsonNode json)
        {
            System.Collections.Generic.List<Parameter> result = new System.Collections.Generic.List<Parameter>();

            if(json.KeyIsValid("before") && json.KeyIsValid("after"))
            {
                var bJson = json["before"];
                var aJson = json["after"];
                var character = new CCharacters.CParameter(aJson);

                if (bJson.KeyIsValid("as") &&
                    aJson.KeyIsValid("as"))
                {
                    // アクティブスキル.
                    var bActiveSkills = bJson["as"];
                    var aActiveSkills = aJson["as"];
                    // Position-based pairing again requires equal list lengths.
                    if (bActiveSkills.Count == aActiveSkills.Count)
                    {
                        for (int i = 0; i < bActiveSkills.Count; ++i)
                        {
                            if (bActiveSkills[i]["released"].GetBool() &&
                                aActiveSkills[i]["released"].GetBool())
                            {
                                CheckAndAdd(bActiveSkills[i]
                                            , aActiveSkills[i]
                                            , result
                                            , character
                                            , (string s) => { return DSkillActiveLevelGroup.GetData(s); }
                                            , (DSkillActiveLevelGroupData data, int lv) => { return data.m_Lv[lv - 1]; });
                            }
                        }
                    }
                }

                if (bJson.KeyIsValid("rs") &&
                   aJson.KeyIsValid("rs"))
                {
                    // ローテーションスキル.
                    var bActiveSkills = bJson["rs"];
                    var aActiveSkills = aJson["rs"];
                    CheckAndAdd(bActiveSkills
                                , aActiveSkills
                                , result
                                , character
                                , (string s) => { return DSkillRotationLevelGroup.GetData(s); }
                                , (DSkillRotationLevelGroupData data, int lv) => { return data.m_Lv[lv - 1]; });
                }
            }

            return result.ToArray();
        }

        private enum Sequence
        {
            Animation,	// アニメーションする.
            Wait,		// アニメーション終わるのを待つ.
            Idle,		// しまい.
        }

        /// <summary>
        /// Holds the data for one level-up panel and also acts as the sequence step that creates
        /// it. mUpdateTask is set only in SetGameObject, so IsEnd depends on that call coming
        /// first.
        /// </summary>
        public class Parameter : BattleResult.ISequenceParameter
        {
            public CharacterSkillLevelUp	mUpdateTask = null;
            public CCharacters.CParameter	mCharacter = null;
            public string	mBustup = null;
            /// <summary>
            /// CheckAndAdd fills the previous and current skills and both levels. For those
            /// parameters, mPreviousSkillLevel is always positive and below mCurrentSkillLevel.
            /// </summary>
            public Galvarex.MD.ISkillUISupport	mPreviousSkill = null;
            public Galvarex.MD.ISkillUISupport	mCurrentSkill = null;
            public int		mPreviousSkillLevel = 0;
            public int		mCurrentSkillLevel = 0;

            BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence()
            {
                return BattleResult.Sequence.CharacterSkillLevelUp;
            }

            string BattleResult.ISequenceParameter.GetPrefab()
            {
                return "SkillLevelUp.prefab";
            }

            void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
            {
                mUpdateTask = go.AddComponent<CharacterSkillLevelUp>();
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
