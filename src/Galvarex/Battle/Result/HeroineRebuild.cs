/*
 * Plays the result screen for a heroine whose rebuild count rose in battle, showing the raised
 * level cap, the lit rebuild slots and any newly available skill. GetHeroineRebuildParam creates a
 * Parameter only when the after rebuild value exceeds the before value. BattleResult then adds
 * this component to the prefab and calls Initialize. Start fills the UI and starts the in
 * animation and an enhance scene, and Update steps through Animation, Adv, Touch and Wait to Idle,
 * which IsEnd reports. A static reference to the newest instance lets SetCharaImage change the
 * portrait from outside.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Galvarex.Adv;
using Galvarex.Game;
using Galvarex.MD;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.Battle.Result
{
    public class HeroineRebuild : MonoBehaviour
    {
        enum Sequence
        {
            Animation,
            Wait,
            Adv,
            Touch,
            Idle, // 終わりかつ終わりの演出開始中
        }
        /// <summary>
        /// Holds the before and after heroine JSON, plus the character, bust-up name and new skill
        /// that Init derives from them.
        /// </summary>
        public class Parameter : BattleResult.ISequenceParameter
        {
            public HeroineRebuild mUpdateTask;
            public JsonNode mBeforeJson;
            public JsonNode mAfterJson;
            public CCharacters.CParameter mCharacter;
            public string mBustup;
            public DSkillSettingData mAddSkill; // 習得

            BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence()
            {
                return BattleResult.Sequence.HeroineRebuild;
            }

            string BattleResult.ISequenceParameter.GetPrefab()
            {
                return "Strengthen_Result_Character.prefab";
            }
            void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
            {
                mUpdateTask = go.AddComponent<HeroineRebuild>();
                mUpdateTask.Initialize(instance, this);
            }
            bool BattleResult.ISequenceParameter.IsEnd()
            {
                return mUpdateTask.IsEnd();
            }
            public string mCharacterID
            {
                get
                {
                    return mCharacter.m_strID;
                }
            }

            /// <summary>
            /// The bust-up image comes from the heroine setting selected by the after rebuild
            /// count.
            /// </summary>
            public void Init(JsonNode before, JsonNode after)
            {
                mBeforeJson = before;
                mAfterJson = after;
                mCharacter = new CCharacters.CParameter(mAfterJson);
                DHeroineSettingData data = DHeroineSetting.GetData(mCharacter.m_HeroineData.m_sHeroineSetID[mCharacter.m_Rebuild]);
                mBustup = data.m_sCharaImg;
                mAddSkill = null;
                // 習得
                JsonNode before_as = mBeforeJson["as"];
                JsonNode after_as = mAfterJson["as"];
                // Walks only the slots present in both lists and picks the first one released
                // after the battle but not before, taking its first skill candidate. If no such
                // slot exists, mAddSkill stays null.
                for (int i = 0; i < before_as.Count; ++i)
                {
                    if (after_as.Count <= i)
                    {
                        break;
                    }
                    if (after_as[i]["released"].GetBool())
                    {
                        if (!before_as[i]["released"].GetBool())
                        {
                            mAddSkill = DSkillSetting.GetData(after_as[i]["skill_candidate"][0].GetString());
                            break;
                        }
                    }
                }
            }
        }

        private Sequence mSequence;
        private BattleResult mBattleResult;
        private Parameter mParam;

        private Animator mAnimator;

        /// <summary>
        /// Newest initialized instance, and the target of the static SetCharaImage.
        /// </summary>
        private static HeroineRebuild mInstance = null;

        /// <summary>
        /// Returns null for non-heroines and when the rebuild count did not rise, for example
        /// before 1 and after 1.
        /// </summary>
        public static Parameter GetHeroineRebuildParam(Characters.Parameter.CharacterIntimacy intimacy)
        {
            if (intimacy.mIsHeroine)
            {
                int before = intimacy.mBeforeJson["rebuild"].GetInt();
                int after = intimacy.mAfterJson["rebuild"].GetInt();
                if (before < after)
                {
                    Parameter param = new Parameter();
                    param.Init(intimacy.mBeforeJson, intimacy.mAfterJson);
                    return param;
                }
            }
            return null;
        }

        public static void SetCharaImage(int face_no)
        {
            if (mInstance!=null)
            {
                mInstance._SetCharaImage(face_no);
            }  
        }

        /// <summary>
        /// Must run before Start, which reads mParam.
        /// </summary>
        public void Initialize(BattleResult parentInstance, Parameter param)
        {
            mInstance = this;
            mBattleResult = parentInstance;
            mParam = param;
        }

        public bool IsEnd()
        {
            return mSequence == Sequence.Idle;
        }

        private void Destroy()
        {
            if (mInstance == this)
            {
                mInstance = null;
            }
        }

        private void Start()
        {
            // 最前面に表示するため
            {
                Canvas canvasL = transform.Find("Contents_L").gameObject.AddComponent<Canvas>();
                canvasL.overrideSorting = true;
                canvasL.sortingOrder = 11;

                Canvas canvasR = transform.Find("Contents_R").gameObject.AddComponent<Canvas>();
                canvasR.overrideSorting = true;
                canvasR.sortingOrder = 11;
            }
            // とりあえず隠しておいて演出のタイミングで表示する
            {
                transform.Find("Contents_L/Image/Chara_Step_1").gameObject.SetActive(false);
                transform.Find("Contents_R/Base/Results/Img_Txt_Next").gameObject.SetActive(false);
            }
            {
                Transform upTransform = transform.Find("Contents_R/Base/Results/Contents_04/Content_Rebuild_Info/Content_LvUp/Base/Object_top");
                // Shows the level cap after and before the rebuild.
                upTransform.Find("Lvup/Num_Lv_After").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}", mParam.mAfterJson["lv_max"].GetInt());
                upTransform.Find("Lvup/Num_Lv_Before").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}", mParam.mBeforeJson["lv_max"].GetInt());
                // Slots above the after rebuild count, up to slot 4, are hidden; for example,
                // rebuild 2 hides slots 03 and 04.
                for (int i=mParam.mAfterJson["rebuild"].GetInt()+1; i<=4; ++i)
                {
                    upTransform.Find(string.Format("Rebuild/LimitBreak/Img_On_{0:00}", i)).gameObject.SetActive(false);
                    upTransform.Find(string.Format("Rebuild/LimitBreak/Vfx_Base_Glow_{0:00}", i)).gameObject.SetActive(false);
                }
            }
            // The skill panel is filled only when a newly released skill was found. The genre
            // picks the type label, and any other genre leaves the label as the prefab has it.
            if (mParam.mAddSkill!=null)
            {
                Transform skillTransform = transform.Find("Contents_R/Base/Results/Contents_05/Content_Learn_Skill/Base/Object_top");
                skillTransform.Find("Time/CoolTime/Title/Num_Titme").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}", mParam.mAddSkill.CoolTime);
                skillTransform.Find("Time/CharageTime/Title/Num_Titme").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}", mParam.mAddSkill.ChargeTime);
                if (mParam.mAddSkill.Genre=="as")
                {
                    skillTransform.Find("Text_Skill_Type").gameObject.GetComponent<TMP_Text>().text = "ACTIVE SKILL";
                } else if (mParam.mAddSkill.Genre== "sus")
                {
                    skillTransform.Find("Text_Skill_Type").gameObject.GetComponent<TMP_Text>().text = "SUPPORT SKILL";
                }
                skillTransform.Find("Text_Skill_Name").gameObject.GetComponent<TMP_Text>().text = mParam.mAddSkill.Name;
                skillTransform.Find("Scroll View_Info_Skill/Viewport/Content/Text_Skill_Information").gameObject.GetComponent<TMP_Text>().text = mParam.mAddSkill.Info;
                CIconUtility.ChangeSkillIcon(
                    skillTransform.Find("Icon_Ac_200x200"),
                    mParam.mAddSkill,
                    true,
                    200,
                    false,
                    -1,
                    CIconUtility.LevelColor.White);

            }

            mAnimator = gameObject.GetComponent<Animator>();
            mAnimator.enabled = true;
            mSequence = Sequence.Animation;
            // The in animation chosen depends on whether a skill panel is shown.
            if (mParam.mAddSkill==null)
            {
                mAnimator.Play("chr_result_str_rebuild_02_in");
            } else
            {
                mAnimator.Play("chr_result_rebuild_01_in");
            }

            CSound.PlaySE(10007);
            // Taps are disabled so the animation and scene play out; Update turns them back on in
            // the Touch state.
            mBattleResult.SwitchTouchToNext(false);

            _StopVoiceIcon();

            // Starts the enhance scene for this heroine; Update waits for CAdv.IsEnhanceAdvEnd
            // before allowing taps.
            CAdv.SceneSettingCharaEnhance(0, mParam.mCharacter, CGameVoice.Category.heroine_rebuild_at_result);
        }

        void _StopVoiceIcon()
        {
            transform.Find("Contents_L/Image/Voice_Icon/vfx_front_light").gameObject.SetActive(false);
        }

        /// <summary>
        /// Animation waits for the in animation to finish. Adv waits for the scene to end. Touch
        /// waits for a tap, then plays the out animation and ends any scene still playing. Wait
        /// moves to Idle once both the animator and the scene have stopped.
        /// </summary>
        private void Update()
        {
            switch(mSequence)
            {
            case Sequence.Animation:
                if (AnimatorExtension.IsPlaying(mAnimator))
                {
                    break;
                }
                mSequence = Sequence.Adv;
                break;
            case Sequence.Adv:
                if (CAdv.IsEnhanceAdvEnd())
                {
                    mSequence = Sequence.Touch;
                    mBattleResult.SwitchTouchToNext(true);
                }
                break;
            case Sequence.Touch:
                if (mBattleResult.IsTouchNext())
                {
                    if (mParam.mAddSkill==null)
                    {
                        mAnimator.Play("chr_result_str_rebuild_02_out");
                    } else
                    {
                        mAnimator.Play("chr_result_str_rebuild_01_out");
                    }
                    if (CAdv.IsPlaying())
                    {
                        // Forces a running scene to end so that the Wait state can complete.
                        CAdv.SetEnd(10);
                    }
                    mSequence = Sequence.Wait;
                }
                break;
            case Sequence.Wait:
                if (!AnimatorExtension.IsPlaying(mAnimator) && !CAdv.IsPlaying())
                {
                    mSequence = Sequence.Idle;
                }
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Builds the sprite path from the bust-up name and a two-digit face number; for example,
        /// face 3 with bust-up X gives X/X_bustup03.png.
        /// </summary>
        private void _SetCharaImage(int face_no)
        {
            string setName = string.Format("{0}/{1}_bustup{2:00}.png", mParam.mBustup, mParam.mBustup, face_no);
            transform.Find("Contents_L/Image/Chara_Step_1").gameObject.GetComponent<Image>().sprite =
                CResource.LoadSpriteCreate(setName, SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon);
        }
    }
}
