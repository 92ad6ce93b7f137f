/*
 * Sets up a battle scene, restores a suspended battle from saved resume data, writes the live
 * battle back into a nested dictionary for later resumption, and handles battle speed, SE pack
 * loading and character voices. Awake publishes the singleton and starts AwakeInitialize, which
 * opens the loading screen, opens the shared asset bundles, reads each resume key and sets
 * AwakeEnd. Start waits on that flag, then builds the map and units, runs the PvE sequence setup
 * and LoadSePack, and only then starts the action coroutine. CreateContinueData and
 * AwakeInitialize share the CBattleResume.BattleKey names, so a key renamed on one side stops
 * round-tripping. The static m_Instance and m_BtlSpeed are visible to other code for as long as
 * the scene lives.
 */
using Galvarex;using Galvarex.Adv;using Galvarex.Battle;using Galvarex.Battle.Skill;using Galvarex.Battle.Timeline;using Galvarex.Battle.UI;using Galvarex.Game;using Galvarex.Home;using Galvarex.MD;using Galvarex.Network;using Galvarex.Unit;using System.Collections;using System.Collections.Generic;using System;using System.Linq;using UnityEngine;using SelbeDex;using Cinemachine;using DG.Tweening;
using SelbeDex.Json;

namespace Galvarex.Battle
{
    /// <summary>
    /// 戦闘の解析クラス
    /// </summary>
    public class CBattle : MonoBehaviour
    {
//-------------------------------------------------------------------------------------------
        /// <summary>通信進捗</summary>
        public enum NetworkProgress
        {
            /// <summary>
            /// AwakeInitialize restores these members by calling Enum.TryParse on the saved string,
            /// so renaming a member makes an older saved value fail to parse and fall back to
            /// QuestEnd.
            /// </summary>
            QuestEnd,			//クエストの終了
            QuestEndRetry,		//クエストの終了中リトライしたら
            Tutorial,			//チュートリアルの終了
            TutorialRetry,      //チュートリアルの終了中リトライしたら
            End,                //すべての終了

        };
        /// <summary>
        /// Set from the NetworkProgress resume key in AwakeInitialize. It is QuestEnd when that key
        /// is absent or does not parse, and CreateContinueData writes it back unchanged.
        /// </summary>
        public NetworkProgress	m_NetworkProgress;	//通信進捗状況
        public bool m_Retire;
//-------------------------------------------------------------------------------------------
        /// <summary>戦闘のアチーブメント用クラス</summary>
        public class Achievement
        {
            /// <summary>
            /// SetData reads each counter and GetData writes it under the same JSON key. A counter
            /// added to only one of the two methods is lost on a save and restore. Instances of
            /// this class serve both the whole battle and each unit, as CreateContinueData shows.
            /// </summary>
            public long m_UsedHeroSkillCount{get;set;}	// ヒロインスキル使用回数
            public long m_CriticalCount{get;set;}	// クリティカル回数
            public long m_OverkillCount{get;set;}	// オーバーキル回数
            
            public long m_TotalDamage{get;set;}	// 与えた累計HPダメージ
            public long m_SPDamage{get;set;}	// 与えたSPダメージ
            public long m_HPHeal{get;set;}		// 回復したHP
            public long m_SPHeal{get;set;}		// 回復したSP
            public long m_SPGen{get;set;}		// 獲得したSP
            public long m_SphereGen{get;set;}	// 獲得球数
            public long m_SphereEffectGen{get;set;}	// 獲得球の補正数
            public long m_GutsHeal{get;set;}		// ガッツ発動
            
            public long m_DeadCount{get;set;}	// 死亡回数
            
            public long m_SmashCount{get;set;}	// スマッシュ発動回数
            public long m_KillCount{get;set;}	// 敵撃破数

            /// <summary>
            /// データのセット
            /// </summary>
            public void SetData( JsonNode i_Json )
            {
                // None of these keys is checked with KeyIsValid before it is read, unlike the
                // resume reads in AwakeInitialize. A node that lacks any of the fourteen keys
                // GetData writes therefore depends on what JsonNode does for a missing key.
                m_UsedHeroSkillCount = i_Json[ "hs_count" ].Get< long >();
                m_CriticalCount = i_Json[ "critical_count" ].Get< long >();
                m_OverkillCount = i_Json[ "overkill_count" ].Get< long >();
                
                m_TotalDamage = i_Json[ "damage_total" ].Get< long >();
                m_SPDamage = i_Json[ "sp_damage_total" ].Get< long >();
                m_HPHeal = i_Json[ "heal_total" ].Get< long >();
                m_SPHeal = i_Json[ "sp_heal_total" ].Get< long >();
                m_SPGen = i_Json[ "sp_gen_total" ].Get< long >();
                m_SphereGen = i_Json[ "sphere_gen_total" ].Get< long >();
                m_SphereEffectGen = i_Json[ "sphere_effect_total" ].Get< long >();
                m_GutsHeal = i_Json[ "guts_total" ].Get< long >();
                
                m_DeadCount = i_Json[ "dead_count" ].Get< long >();
                
                m_SmashCount = i_Json[ "smash_count" ].Get< long >();
                // The field name and the key differ here ("enemy_count" holds the kill count). The
                // same spelling has to be kept in GetData.
                m_KillCount = i_Json[ "enemy_count" ].Get< long >();
            }
            /// <summary>
            /// Builds a new dictionary on every call, so callers can nest the result without
            /// sharing it. Dictionary.Add throws on a repeated key, so each key may appear only
            /// once in this list.
            /// </summary>
            public Dictionary<string, object> GetData()
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add( "hs_count", m_UsedHeroSkillCount );
                data.Add( "critical_count", m_CriticalCount );
                data.Add( "overkill_count", m_OverkillCount );

                data.Add( "damage_total", m_TotalDamage );
                data.Add( "sp_damage_total", m_SPDamage );
                data.Add( "heal_total", m_HPHeal );
                data.Add( "sp_heal_total", m_SPHeal );
                data.Add( "sp_gen_total", m_SPGen );
                data.Add( "sphere_gen_total", m_SphereGen );
                data.Add( "sphere_effect_total", m_SphereEffectGen );
                
                data.Add( "guts_total", m_GutsHeal );
                data.Add( "dead_count", m_DeadCount );
                
                data.Add( "smash_count", m_SmashCount );
                data.Add( "enemy_count", m_KillCount );
                return data;
            }
        }
        /// <summary>
        /// Starts at all zeros and is overwritten in AwakeInitialize only when saved Achievement
        /// data exists. CreateContinueData writes it back through GetData.
        /// </summary>
        public Achievement m_Achievement{get;private set;}= new Achievement();      //バトルのアチーブメント
//-------------------------------------------------------------------------------------------
        private List<string> m_LoadSePackList = new();
//-------------------------------------------------------------------------------------------
        /// <summary>ボイス</summary>
        public class VoiceHandle
        {
            /// <summary>
            /// One entry per voice registered by PlayVoice with i_FadeVoice set. m_Frame stores
            /// Time.frameCount at play time, and the damage-voice throttle in PlayVoice compares
            /// against it.
            /// </summary>
            public AbstractUnit m_Unit;
            public long m_Handle;
            public Galvarex.Game.CGameVoice.Category m_Category;
            public int m_Frame;
        }
        /// <summary>
        /// A later PlayVoice call stops or fades these voices and drops them from the list. Entries
        /// whose voice has already ended stay here until they match one of those rules.
        /// </summary>
        public List<VoiceHandle>  m_StopVoiceHandle{get;private set;} = new List<VoiceHandle>(); //停止するボイス
        /// <summary>
        /// Static, so the value outlives a single CBattle. AwakeInitialize resets it to 1, and
        /// SetBattleSpeed sets it to 1.0 or 2.0 and pushes it to units, their effects and the map.
        /// </summary>
        public static float m_BtlSpeed { get; set; } = 1;           //バトルの速度
//-------------------------------------------------------------------------------------------
        /// <summary>
        /// WaveやTutorialの、継続中の進行状況
        /// </summary>
        public PvESequence m_PvESequence{get;}= new PvESequence();
        /// <summary>
        /// Started as a coroutine in Start once everything else is ready. The enumerator is kept in
        /// m_ActionCoroutine.
        /// </summary>
        public CAction m_Action{get;} = new CAction();
        public CWinCondition m_WinCondition{get;}= new CWinCondition();
        /// <summary>
        /// Saved rewards are reloaded into it in AwakeInitialize. CreateContinueData walks GetList
        /// to write them back.
        /// </summary>
        public CReward m_Reward{get;private set;} = new CReward();
        /// <summary>
        /// Starts as an empty array so the Length checks and loops in AwakeInitialize and
        /// CreateContinueData work before any hero skill data is read. Once filled, a slot can
        /// still be null for an unreleased skill or one with no usable candidate.
        /// </summary>
        public CHeroSkillParam[] m_HeroSkillParam{get;private set;} = new CHeroSkillParam[]{};
//-------------------------------------------------------------------------------------------
        [SerializeField] Transform m_AllySpines;
        [SerializeField] Transform m_EnemySpines;
        [SerializeField] Transform m_Bg;
        [SerializeField] Transform m_SkillVFXPool;
        [SerializeField] Canvas m_UICanvas;
        [SerializeField] Transform m_VFXPool;
        [SerializeField] CinemachineWrapper m_CinemachineWrapper;
        [SerializeField] CBtlUiRotationPanelGroup m_BtlUiRotationPanelGroup;
        [SerializeField] Transform m_HeroSkillCutInRoot;

        /// <summary>
        /// Plain accessors that expose the inspector-assigned transforms and components to code
        /// outside this class.
        /// </summary>
        public Transform GetAllySpineParent()
        {
            return m_AllySpines;
        }
        public Transform GetSkillVFXPool()
        {
            return m_SkillVFXPool;
        }
        public CinemachineWrapper GetCinemachineWrapper()
        {
            return m_CinemachineWrapper;
        }
        public CBtlUiRotationPanelGroup GetBtlUiRotationPanelGroup()
        {
            return m_BtlUiRotationPanelGroup;
        }        
        public Transform GetHeroSkillCutInRoot()
        {
            return m_HeroSkillCutInRoot;
        }

        /// <summary>
        /// Holds the enumerator from m_Action.Exec so the running action coroutine has a reference
        /// on this object.
        /// </summary>
        private IEnumerator m_ActionCoroutine;

        /// <summary>
        /// SPスキルで使用するプレハブをまとめる親
        /// </summary>
        public Transform m_SpecialSkillRoot { get; private set; }
        /// <summary>
        /// Assigned first thing in Awake and cleared in OnDestroy. SetBattleSpeed and
        /// CreateContinueData reach the map and the action object through it, so they depend on the
        /// instance being alive.
        /// </summary>
        public static CBattle m_Instance { get; private set; }

        public CBattleMap m_BtlMap { get; private set; }

        /// <summary>
        /// 戦闘をコンテニューしているかどうか
        /// </summary>
        public bool m_bContinued { get; private set; } = false;
        public bool m_bContinueInit { get; private set; } = false;
        public void DelContinueInit()
        {
            m_bContinueInit = false;
        }
        /// <summary>
        /// Copied from CGameWork.m_BattleData in AwakeInitialize. It selects the master battle row
        /// used to count waves and to pick the field in CreateMap.
        /// </summary>
        public string m_BattleID { get; private set; }
        /// <summary>
        /// Restored from resume data, with a saved 0 turned into 1. m_WaveMax counts the non-empty
        /// wave IDs of the battle, and AddWave shows both values on the info panel.
        /// </summary>
        public int m_WaveNow { get; set; } = 0;
        public int m_WaveMax { get; set; } = 0;

        /// <summary>戦闘中のターン(タイムラインイベントで増える)</summary>
        public int m_Turn { get; private set; } = 0;

        /// <summary>戦闘中のターン</summary>
        public int m_TurnTotal { get; private set; } = 0;
        /// <summary>
        /// Stone and item continue counts. They are saved together under the Continue key and each
        /// is restored only if its own sub-key is present.
        /// </summary>
        public int m_StoneContinueNum { get; set; } = 0;
        public int m_ItemContinueNum { get; set; } = 0;
        public CSphere m_Sphere { get; private set; }

        /// <summary>回転(配置)が固定される(攻撃コマンドが入力された、敵の数が0)</summary>
        public int m_RotationLockObstructCount { get; private set; } = 0;

        /// <summary>戦闘の初期化の終わり</summary>
        public bool m_bInitializeEnd { get; private set; }

        /// <summary>戦闘セットアップの終わり</summary>
        private bool AwakeEnd = false;

        /// <summary> 戦闘の読み込み進捗 </summary>
        private float m_LoadProgress = 0.0f;

        /// <summary> 表示している戦闘の読み込み進捗 見栄え重視 </summary>
        private float m_ShowNowProgress = 0.0f;

        /// <summary> 読み込み進捗の上書きしていい数値か </summary>
        private bool m_LoadProgressOverwrite = false;

        /// <summary>
        /// 読み込み進捗の上書きで数字を進める
        /// </summary>
        public void AddLoadProgress(float i_Add)
        {
            // Example: real progress is 0.05 and the bar shows 0.03 with the flag set. Adding 0.05
            // makes the real value 0.10 and the bar jumps to 0.10. The flag is set again after the
            // clamp, so the next call behaves the same unless the bar has caught up in between.
            m_LoadProgress += i_Add;
            if (m_LoadProgressOverwrite)
            {
                m_ShowNowProgress = m_LoadProgress;
            }

            if (m_LoadProgress > 1.0f)
            {
                m_LoadProgress = 1.0f;
            }

            m_LoadProgressOverwrite = true;
        }

        /// <summary>
        /// Runs for the whole loading phase. The WaitWhile predicate is checked once per frame and
        /// the coroutine ends only when the displayed value reaches 1. Because the displayed value
        /// is held at m_LoadProgress, the stop depends on the amounts passed to AddLoadProgress by
        /// every caller adding up to 1. The calls in this class add 0.2 plus 0.05 per SE pack.
        /// </summary>
        private IEnumerator UpdateProgress()
        {
            yield return new WaitWhile(() =>
            {
                //	進捗を進める
                m_ShowNowProgress += CGameManager.m_SysRand.Rand(200, 300) * 0.0001f;

                // The bar never shows more than the real progress. Clearing the overwrite flag
                // here means the next AddLoadProgress lets the bar animate up again instead of
                // jumping.
                if (m_ShowNowProgress >= m_LoadProgress)
                {
                    m_LoadProgressOverwrite = false;
                    m_ShowNowProgress = m_LoadProgress;
                }

                CNowLoading.SetProgress(m_ShowNowProgress);

                if (m_ShowNowProgress < 1f)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Publishes the singleton and creates the unit and delay-skill managers before any
        /// coroutine runs. The rest of the setup has to wait on asset loading, which Awake cannot
        /// do, so it moves to AwakeInitialize.
        /// </summary>
        private void Awake()
        {
            m_Instance = this;

            //	データの生成
            CUnitManager.CreateInstance();
            CDelaySkillManager.CreateInstance();

            //非同期処理が必要なのでコルーチンで実行
            StartCoroutine(AwakeInitialize());
        }

        /// <summary>
        /// Reads everything the battle needs from save data and resume data in a fixed order, then
        /// sets AwakeEnd for Start. A battle with zero waves leaves early for the result screen,
        /// and none of the resume keys after that point are read.
        /// </summary>
        private IEnumerator AwakeInitialize()
        {
            //	ローディング画面の
            CNowLoading.OpenNormal(DGeneralTips.Timing.qst_start);

            //	進捗更新
            StartCoroutine(UpdateProgress());

            //	共通効果音の読み込み
            if (CSound.IsFileExistSeMemory("SE_Btl_Mem"))
            {
                CSound.LoadSeMemory("SE_Btl_Mem");

                //	メモリ回復のためフレームを挟む
                //	クエスト開始時直後で CueSheet が見つからない対策
                yield return null;
            }

            //	全体で共有の動的AssetBundle
            //	読み込みができていないものだけ読み込む
            List<CAssetBundle> asset_bundle = new();

            //	エフェクトがまとまっているAssetBundle
            if (!CAssetBundleMgr.IsOpen("common_effects.arc"))
            {
                asset_bundle.Add(CAssetBundleMgr.OpenAsync("common_effects.arc"));
            }

            //	カメラ設定がまとまっているAssetBundle
            if (!CAssetBundleMgr.IsOpen("camera.arc"))
            {
                asset_bundle.Add(CAssetBundleMgr.OpenAsync("camera.arc"));
            }

            //	ユニット位置設定がまとまっているAssetBundle
            if (!CAssetBundleMgr.IsOpen("unit_position_normal.arc"))
            {
                asset_bundle.Add(CAssetBundleMgr.OpenAsync("unit_position_normal.arc"));
            }

            //	ユニット位置設定がまとまっているAssetBundle
            if (!CAssetBundleMgr.IsOpen("unit_position_ll.arc"))
            {
                asset_bundle.Add(CAssetBundleMgr.OpenAsync("unit_position_ll.arc"));
            }

            //	影がまとまっているAssetBundle
            if (!CAssetBundleMgr.IsOpen("shadow.arc"))
            {
                asset_bundle.Add(CAssetBundleMgr.OpenAsync("shadow.arc"));
            }

            //	敵のドロップアイテムAssetBUndle
            if (!CAssetBundleMgr.IsOpen("enemy_drop.arc"))
            {
                asset_bundle.Add(CAssetBundleMgr.OpenAsync("enemy_drop.arc"));
            }

            //	登録したAssetBundleがすべて読込完了するまで待つ
            yield return new WaitWhile(() =>
            {
                // Null handles are skipped. The wait keeps going while any started bundle still
                // reports IsLoaded as false.
                foreach (CAssetBundle i in asset_bundle)
                {
                    if (i != null)
                    {
                        if (!i.IsLoaded())
                        {
                            return true;
                        }
                    }
                }


                return false;
            });

            AddLoadProgress(0.05f);

            // Marks the saved header as being in battle and writes the continue data. This happens
            // only when the stored position differs, so entering a battle already marked this way
            // does not save again.
            if (CGameWork.m_SaveData.m_Header.m_Position != CContinueData.ContinuePosition.Battle)
            {
                CGameWork.SetHeaderType(CContinueData.ContinuePosition.Battle);
                CGameWork.SaveContinueData();
            }

            // Reset to normal speed here. Start later applies the saved option through
            // SetBattleSpeed once units and the map exist.
            m_BtlSpeed = 1;

            // Created here, but CBattleHistory.Initialize runs only in Start after the map is
            // built. The turn-0 check below sets its m_bBtlStartJustNow flag in between.
            CBattleHistory.CreateInstance();

            //	戦闘をコンテニューしているかどうか
            if (CGameWork.IsContinueDataExist())
            {
                // Both flags come from whether continue data exists. The turn-0 check further down
                // can clear m_bContinueInit again.
                m_bContinued = m_bContinueInit = true;
            }
            else
            {
                m_bContinued = m_bContinueInit = false;
            }

            CSound.SetOptionVolumeBGM(CGameWork.m_OptionData.m_BgmVolume);
            CSound.SetOptionVolumeSE(CGameWork.m_OptionData.m_SeVolume);
            CSound.SetOptionVolumeVoice(CGameWork.m_OptionData.m_VoiceVolume);

            // temp is reused for each resume key in turn. Every read is guarded by a null check
            // except the Progress key.
            JsonNode temp;
            int enemyUniqueID = 0;
            m_BattleID = CGameWork.m_BattleData.m_BtlID;
            temp = null;

            //	報酬を貯めておくように
            temp = CBattleResume.GetBattleData(CBattleResume.BattleKey.Reward);
            if (temp != null)
            {
                m_Reward.SetData(temp);
            }

            //	スフィアの継続の為、保存された値を入れておく
            temp = CBattleResume.GetBattleData(CBattleResume.BattleKey.Sphere);
            if (temp != null)
            {
                enemyUniqueID = temp.GetInt();
            }

            // The saved game-work data is expected to hold a "HeroSkill" dictionary; the cast
            // fails for any other type. An empty dictionary means no hero skill, so the array
            // becomes empty.
            var heroSkillData = (Dictionary<string, object>)CGameWork.m_SaveData.m_GameWorkBattleData["HeroSkill"];
            if (heroSkillData.Count > 0)
            {
                temp = new JsonNode(heroSkillData);
                // This top-level "lv" is read but overwritten by each released skill's own "lv"
                // before it is used.
                int level = temp["lv"].GetInt();
                int skillCount = temp["skills"].Count;
                if (skillCount > 0)
                {
                    // The array has one slot per listed skill, but only released skills whose
                    // first candidate is non-empty get a parameter. Example: three skills with the
                    // second unreleased give [param, null, param]. Later code checks each slot for
                    // null.
                    m_HeroSkillParam = new CHeroSkillParam[skillCount];
                    foreach (var (value, index) in temp["skills"].Select((Value, Index) => (Value, Index)))
                    {
                        if (value["released"].GetBool())
                        {
                            var skillGroupID = value["skill_group_id"].GetString();
                            level = value["lv"].GetInt();
                            var candidateJson = value["skill_candidate"];
                            // An empty candidate list leaves candidates null, so the check below
                            // skips that skill and its slot stays null.
                            var candidates = candidateJson.Count == 0 ? null : new string[candidateJson.Count];
                            for (int i = 0; i < candidateJson.Count; ++i)
                            {
                                candidates[i] = candidateJson[i].GetString();
                            }

                            if (candidates != null && candidates[0] != "")
                            {
                                m_HeroSkillParam[index] = new CHeroSkillParam(candidates, skillGroupID, level);
                            }
                        }
                    }
                }
            }
            else
            {
                m_HeroSkillParam = Array.Empty<CHeroSkillParam>();
            }

            //	保存の為CHeroSkillParamから取得したデータをここに入れる
            temp = CBattleResume.GetBattleData(CBattleResume.BattleKey.HeroSkill);
            // Saved timers are applied only when the saved list has exactly as many entries as
            // there are slots now. For example, three saved entries against two slots restore
            // nothing. Entries without "ID", which CreateContinueData writes for null slots, are
            // skipped, and so are slots that are null now.
            if (temp != null && m_HeroSkillParam.Length == temp.Count)
            {
                List<object> heroSkill = new();
                for (int i = 0; i < temp.Count; i++)
                {
                    JsonNode heroData = temp[i];
                    if (heroData.KeyIsValid("ID") && m_HeroSkillParam[i] != null)
                    {
                        m_HeroSkillParam[i].m_ChargeTime = heroData["ChargeTime"].GetInt();
                        m_HeroSkillParam[i].m_CoolTime = heroData["CoolTime"].GetInt();
                        m_HeroSkillParam[i].m_UsedCount = heroData["UsedCount"].GetInt();
                    }
                }
            }

            // クエスト開始通信からリトライ時のis_first_startを取得しておく
            var json = JsonNode.Parse(CGameWork.m_SaveData.m_ResponseQuestStart, false);
            CGameWork.m_BattleData.SetStartResponse(json);

            //	ウエーブが0の場合チュートリアル用の戦闘なので、部隊編成を飛ばす
            if (CGameWork.m_BattleData.m_Waves.Length <= 0)
            {
                CFade.FadeIn(Color.black);
                StartCoroutine(BattleEndState.StartResult());
                AwakeEnd = true;
                yield break;
            }

            // A saved wave of 0 is raised to 1. When the key is absent, m_WaveNow keeps its
            // initial 0.
            temp = CBattleResume.GetBattleData(CBattleResume.BattleKey.Wave);
            if (temp != null)
            {
                m_WaveNow = temp.GetInt();
                if (m_WaveNow == 0)
                {
                    m_WaveNow = 1;
                }
            }

            temp = CBattleResume.GetBattleData(CBattleResume.BattleKey.Turn);
            if (temp != null)
            {
                m_Turn = temp.GetInt();
            }

            temp = CBattleResume.GetBattleData(CBattleResume.BattleKey.TurnTotal);
            if (temp != null)
            {
                m_TurnTotal = temp.GetInt();
            }

            temp = CBattleResume.GetBattleData(CBattleResume.BattleKey.Continue);
            if (temp != null)
            {
                // Each continue count is checked on its own, so data holding only one of the two
                // keys still restores that one.
                if (temp.KeyIsValid("StoneContinueNum"))
                {
                    m_StoneContinueNum = temp["StoneContinueNum"].GetInt();
                }

                if (temp.KeyIsValid("ItemContinueNum"))
                {
                    m_ItemContinueNum = temp["ItemContinueNum"].GetInt();
                }
            }

            temp = CBattleResume.GetBattleData(CBattleResume.BattleKey.ObRotationLock);
            if (temp != null)
            {
                m_RotationLockObstructCount = temp.GetInt();
            }

            // Passed on without a null check, so m_WinCondition.SetData receives null when no
            // progress was saved.
            JsonNode winCondition = CBattleResume.GetBattleData(CBattleResume.BattleKey.Progress);
            m_WinCondition.SetData(winCondition);

            temp = CBattleResume.GetBattleData(CBattleResume.BattleKey.Achievement);
            if (temp != null)
            {
                m_Achievement.SetData(temp);
            }

            JsonNode networkProgress = CBattleResume.GetBattleData(CBattleResume.BattleKey.NetworkProgress);
            // The value is restored by parsing its saved name. A missing key or an unknown name
            // both fall back to QuestEnd.
            if (networkProgress == null || !Enum.TryParse(networkProgress.GetString(), out m_NetworkProgress))
            {
                m_NetworkProgress = NetworkProgress.QuestEnd;
            }


            // m_Turn counts turns within the current wave, since AddWave resets it. A restore at
            // turn 0 is therefore treated as a fresh start: m_bContinueInit is cleared and history
            // is told the battle just began, while m_bContinued keeps the value set above.
            if (m_Turn == 0)
            {
                m_bContinueInit = false;
                CBattleHistory.m_Instance.m_bBtlStartJustNow= true;
            }

            // Created only after the resume reads, so Initialize receives the restored value, or
            // 0.
            m_Sphere = new CSphere();
            m_Sphere.Initialize(enemyUniqueID);

            // Counts wave IDs up to the first empty one. Example: ["w1","w2","","w4"] gives
            // m_WaveMax 2. The count starts from the field's initial 0 on each new CBattle.
            foreach (string i in DQuestBattle.GetData(m_BattleID).m_sWaveID)
            {
                if (string.IsNullOrEmpty(i))
                {
                    break;
                }

                m_WaveMax++;
            }


            AddLoadProgress(0.05f);

            AwakeEnd = true;
        }

        /// <summary>
        /// Unity runs Start as a coroutine here. It cannot go past the first wait until
        /// AwakeInitialize has finished, because unit creation, the PvE sequence and SE loading all
        /// need the restored state.
        /// </summary>
        private IEnumerator Start()
        {
            yield return new WaitWhile(() => { return !AwakeEnd; });

            yield return CreateMap();

            AddLoadProgress(0.1f);

            yield return null;
            // The zero-wave case marks the unit manager as initialised so code waiting on it can
            // continue. It leaves before units, the action coroutine or CBattle's own
            // m_bInitializeEnd are set up.
            if (CGameWork.m_BattleData.m_Waves.Length == 0)
            {
                CUnitManager.m_Instance.m_bInitializeEnd = true;
                yield break;
            }

            //	ユニットデータの生成
            yield return CUnitManager.m_Instance.Initialize(m_AllySpines, m_EnemySpines);

            //	アクティブになっていないゲームオブジェクトをすべてアクティブにする
            foreach (GameObject i in gameObject.scene.GetRootGameObjects())
            {
                if (i != gameObject && !i.activeSelf && i.name != "_DebugCanvas" && i.name != "Tutorial")
                {
                    i.SetActive(true);
                }
            }

            //-------SPスキルの親を取得--------
            GameObject root_object = CResource.LoadPrefab($"SpecialSkillTimelineParent.prefab", "SpecialSkillTimelineParent", GetSkillVFXPool(), UtDefine.EAssetBundleType.Skill);
            m_SpecialSkillRoot = root_object.transform;

            //	戦闘履歴の初期化
            //	初期化設定値の利用を期待し、背景更新終了後に処理
            CBattleHistory.m_Instance.Initialize();

            //	PvEの初期化処理
            //	シーケンスの初期化ができたら実行できる
            yield return m_PvESequence.InitializeSeq(m_AllySpines, m_EnemySpines);

            //--------SEパックの読み込み開始-------------------
            //	ボスがSPスキルを撃つタイミングで読み込みが終わっていないとエラーが発生する
            yield return LoadSePack();
            //--------SEパックの読み込み終了-------------------

            //	行動設定監視の開始
            m_ActionCoroutine = m_Action.Exec();
            StartCoroutine(m_ActionCoroutine);

            //	戦闘速度を設定
            SetBattleSpeed(CGameWork.m_OptionData.m_bBattleSpeedUp);

            m_bInitializeEnd = true;
        }

        /// <summary>
        /// Releases what this scene loaded: the singleton reference, every pack in
        /// m_LoadSePackList, the shared battle SE, and the global UV scroll speed, which goes back
        /// to 1.
        /// </summary>
        private void OnDestroy()
        {
            m_Instance = null;

            UnloadSePack();

            //	共通効果音を解放
            CSound.SeUnload("SE_Btl_Mem");
            GlobalUvScroll.SetSpeed(1f);
        }

        /// <summary>
        /// m_PvESequence is created with the object, so the null-conditional only matters if it is
        /// ever cleared. Stamina recovery is also ticked every frame while the battle runs.
        /// </summary>
        private void Update()
        {
            m_PvESequence?.Update();

            //	スタミナの回復整合性
            CApInfo.NaturalRecovery();
        }

        /// <summary>
        /// Shows and hides the canvas, the rotation panels and the battle UI together, so the three
        /// stay in step.
        /// </summary>
        public void ShowUI()
        {
            m_UICanvas.enabled = true;
            m_BtlUiRotationPanelGroup.Show();
            CBattleUI.m_Instance.Show();
        }

        public void HiddenUI()
        {
            m_UICanvas.enabled = false;

            m_BtlUiRotationPanelGroup.Hidden();
            CBattleUI.m_Instance.Hidden();
        }

        public Transform GetVFXPool()
        {
            return m_VFXPool;
        }

        /// <summary>
        /// Stores the choice in the option data so it carries over, then applies 2.0 or 1.0. The
        /// two branches differ only in that value.
        /// </summary>
        public void SetBattleSpeed(bool i_Up)
        {
            //	セットする倍速数を記憶しておく
            CGameWork.m_OptionData.m_bBattleSpeedUp = i_Up;

            // The info panel may be null, for example if this runs before the UI exists, so its
            // button refresh is guarded below.
            CBtlUiInfoPanel panel = CBattleUI.m_Instance.m_BtlUiInfoPanel;

            if (i_Up)
            {
                m_BtlSpeed = 2.0f;

                // Only allies and front enemies are updated. Each direct child of a unit's spine
                // transform gets the effect speed, but deeper children are not visited. A null
                // entry in either unit list is skipped.
                List<AbstractUnit> units = new();
                units.AddRange(CUnitManager.m_Instance.m_AllyUnits);
                units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
                
                foreach (AbstractUnit unit in units)
                {
                    if (unit != null)
                    {
                        unit.SetSpeed(m_BtlSpeed);

                        for (int i = 0; i < unit.m_Spine.transform.childCount; ++i)
                        {
                            CEffect.SetSpeed(unit.m_Spine.transform.GetChild(i).gameObject, m_BtlSpeed);
                        }
                    }
                }

                // Reached through the singleton rather than this, and it needs m_BtlMap, which
                // CreateMap sets in Start.
                CBattle.m_Instance.m_BtlMap.SetSpeed(m_BtlSpeed);
                if (panel != null)
                {
                    panel.ApplySpeedButton();
                }
            }
            else
            {
                m_BtlSpeed = 1.0f;

                List<AbstractUnit> units = new();
                units.AddRange(CUnitManager.m_Instance.m_AllyUnits);
                units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);

                foreach (AbstractUnit unit in units)
                {
                    if (unit != null)
                    {
                        unit.SetSpeed(m_BtlSpeed);

                        for (int i = 0; i < unit.m_Spine.transform.childCount; ++i)
                        {
                            CEffect.SetSpeed(unit.m_Spine.transform.GetChild(i).gameObject, m_BtlSpeed);
                        }
                    }
                }

                CBattle.m_Instance.m_BtlMap.SetSpeed(m_BtlSpeed);
                if (panel != null)
                {
                    panel.ApplySpeedButton();
                }
            }
        }

        /// <summary>
        /// Captures the live battle as nested dictionaries and lists keyed by
        /// CBattleResume.BattleKey names. Of these keys, AwakeInitialize reads back Reward, Sphere,
        /// HeroSkill, Wave, Turn, TurnTotal, Continue, ObRotationLock, Progress, Achievement and
        /// NetworkProgress. Units are stored by reference key, ally index or enemy unique ID,
        /// through GetUnitDictionary, never as objects.
        /// </summary>
        public Dictionary<string, object> CreateContinueData()
        {
            var data = new Dictionary<string, object>
            {
                {
                    CBattleResume.BattleKey.NetworkProgress.ToString(),
                    m_NetworkProgress
                },
                {
                    CBattleResume.BattleKey.Progress.ToString(),
                    m_WinCondition.m_NowCondition
                }
            };


            // Needs CBattleTutorial.m_Instance to exist whenever continue data is built, even in a
            // battle without a tutorial.
            string tutorialID = CBattleTutorial.m_Instance.m_TutorialID;
            data.Add(CBattleResume.BattleKey.Tutorial.ToString(), tutorialID);

            // The phase is saved as the full type name of the current sequence state.
            data.Add(CBattleResume.BattleKey.Phase.ToString(), m_PvESequence.m_State.GetType().ToString());

            data.Add(CBattleResume.BattleKey.Turn.ToString(), m_Turn);
            data.Add(CBattleResume.BattleKey.TurnTotal.ToString(), m_TurnTotal);

            data.Add(CBattleResume.BattleKey.Wave.ToString(), m_WaveNow);
            data.Add(CBattleResume.BattleKey.Sphere.ToString(), m_Sphere.m_Value);
            data.Add(CBattleResume.BattleKey.ObRotationLock.ToString(), m_RotationLockObstructCount);

            // Saves both the fixed and the temporary front-row index, along with the panel lock
            // and whether the rotation was decided.
            var rotation = new Dictionary<string, object>
            {
                { "FrontUnitIndex", CUnitManager.m_Instance.m_FixedFrontTopIdx },
                { "TmpFrontUnitIndex", CUnitManager.m_Instance.m_TmpFrontTopIdx },
                { "Lock", GetBtlUiRotationPanelGroup().m_bPanelLock },
                { "Decision", CUnitManager.m_Instance.m_bDecisionRotation }
            };

            data.Add(CBattleResume.BattleKey.Rotation.ToString(), rotation);

            // Writes one entry per slot, using an empty dictionary for a null slot, so list
            // positions match m_HeroSkillParam. AwakeInitialize depends on that match: it requires
            // equal counts and skips the entries without "ID".
            var heroSkill = new List<object>();
            for (int i = 0; i < m_HeroSkillParam.Length; ++i)
            {
                var data2 = new Dictionary<string, object>();
                if (m_HeroSkillParam[i] != null)
                {
                    data2.Add("ID", m_HeroSkillParam[i].m_Candidate[0].m_ID);
                    data2.Add("Level", m_HeroSkillParam[i].m_Level);
                    data2.Add("ChargeTime", m_HeroSkillParam[i].m_ChargeTime);
                    data2.Add("CoolTime", m_HeroSkillParam[i].m_CoolTime);
                    data2.Add("UsedCount", m_HeroSkillParam[i].m_UsedCount);
                }

                heroSkill.Add(data2);
            }

            data.Add(CBattleResume.BattleKey.HeroSkill.ToString(), heroSkill);

            var allyUnits = new List<object>();
            // A null ally slot is kept as an entry with an empty ID. GetUnitDictionary and GetUnit
            // identify allies by their position in m_AllyUnits, and dropping the slot would shift
            // every later index.
            foreach (CAllyUnit i in CUnitManager.m_Instance.m_AllyUnits)
            {
                var data2 = new Dictionary<string, object>();
                var data3 = new Dictionary<string, object>();
                if (i == null)
                {
                    data2.Add( "ID", "" );
                    allyUnits.Add(data2);
                    continue;
                }

                data2.Add("ID", i.m_ID);
                data2.Add("BaseID", i.m_BaseID);
                data2.Add("Support", i.m_bSupport);

                Dictionary<string, object> temp = i.m_Achievement.GetData();
                data2.Add("Log", temp);

                // The cast is not checked, so every ally here is expected to carry a CAllyParam.
                var param = i.m_Param as CAllyParam;
                data3.Add("Hp", param.m_Hp);
                data3.Add("HpUI", param.m_HpUI);
                data3.Add("Sp", param.m_Sp);
                data3.Add("SpUI", param.m_SpUI);
                var buff = new Dictionary<string, object>();

                data3.Add("NormalAttack", param.m_NormalAttackID);

                List<object> activeSkillData = new();
                List<object> activeSkillTmpSingleTargetData = new();
                // For each active skill this stores its timers, its named single targets, and a
                // "Targets" list with one inner list per entry of m_Effects in order. Example: two
                // effects with one and three targets give [[u],[u,u,u]].
                foreach (CActiveSkillParam j in param.m_ActiveSkill)
                {
                    var data5 = new Dictionary<string, object>();
                    data5.Add("CoolTime", j.m_CoolTime);
                    data5.Add("ChargeTime", j.m_ChargeTime);
                    data5.Add("UsedCount", j.m_UsedCount);
                    data5.Add("PreCT", j.m_PreCT);
                    var data4 = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, AbstractUnit> kvp in j.m_TmpSingleTarget)
                    {
                        data4.Add(kvp.Key, GetUnitDictionary(kvp.Value));
                    }

                    data5.Add("SingleTarget", data4);

                    activeSkillTmpSingleTargetData = new List<object>();
                    foreach (var effect in j.m_Effects)
                    {
                        var skillEffect = effect.m_SkillEffect;
                        var tmpEffectTargetData = new List<object>();
                        foreach (var target in skillEffect.GetTargets())
                        {
                            tmpEffectTargetData.Add(GetUnitDictionary(target));
                        }

                        activeSkillTmpSingleTargetData.Add(tmpEffectTargetData);
                    }

                    data5.Add("Targets", activeSkillTmpSingleTargetData);
                    activeSkillData.Add(data5);
                }

                data3.Add("ActiveSkill", activeSkillData);

                var supportSkillData = new List<object>();
                foreach (CSupportSkillParam j in param.m_SupportSkill)
                {
                    var data4 = new Dictionary<string, object>();
                    data4.Add("CoolTime", j.m_CoolTime);
                    data4.Add("ChargeTime", j.m_ChargeTime);
                    data4.Add("UsedCount", j.m_UsedCount);
                    data4.Add("PreCT", j.m_PreCT);
                    supportSkillData.Add(data4);
                }

                data3.Add("SupportSkill", supportSkillData);

                var combinationSkillData = new List<object>();
                // Combination skills use the same layout as active skills: timers, "SingleTarget"
                // and "Targets" per effect.
                foreach (CCombinationSkillParam j in param.m_CombinationSkill)
                {
                    var data5 = new Dictionary<string, object>();
                    data5.Add("CoolTime", j.m_CoolTime);
                    data5.Add("ChargeTime", j.m_ChargeTime);
                    data5.Add("UsedCount", j.m_UsedCount);
                    data5.Add("PreCT", j.m_PreCT);
                    var data4 = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, AbstractUnit> kvp in j.m_TmpSingleTarget)
                    {
                        data4.Add(kvp.Key, GetUnitDictionary(kvp.Value));
                    }

                    data5.Add("SingleTarget", data4);

                    activeSkillTmpSingleTargetData = new List<object>();
                    foreach (AbstractSkillParam.EffectContext effect in j.m_Effects)
                    {
                        var skillEffect = effect.m_SkillEffect;
                        var tmpEffectTargetData = new List<object>();
                        foreach (var target in skillEffect.GetTargets())
                        {
                            tmpEffectTargetData.Add(GetUnitDictionary(target));
                        }

                        activeSkillTmpSingleTargetData.Add(tmpEffectTargetData);
                    }

                    data5.Add("Targets", activeSkillTmpSingleTargetData);

                    combinationSkillData.Add(data5);
                }

                data3.Add("CombinationSkill", combinationSkillData);

                {
                    var data4 = new Dictionary<string, object>();
                    // The special skill is stored with the same layout. The rotation skill keeps
                    // only its four timer values.
                    data4.Add("CoolTime", param.m_SpecialSkill.m_CoolTime);
                    data4.Add("ChargeTime", param.m_SpecialSkill.m_ChargeTime);
                    data4.Add("UsedCount", param.m_SpecialSkill.m_UsedCount);
                    data4.Add("PreCT", param.m_SpecialSkill.m_PreCT);
                    {
                        var singleTargetData = new Dictionary<string, object>();
                        foreach (KeyValuePair<string, AbstractUnit> kvp in param.m_SpecialSkill.m_TmpSingleTarget)
                        {
                            singleTargetData.Add(kvp.Key, GetUnitDictionary(kvp.Value));
                        }

                        data4.Add("SingleTarget", singleTargetData);

                        activeSkillTmpSingleTargetData = new List<object>();
                        foreach (var effect in param.m_SpecialSkill.m_Effects)
                        {
                            var skillEffect = effect.m_SkillEffect;
                            var tmpEffectTargetData = new List<object>();
                            foreach (var target in skillEffect.GetTargets())
                            {
                                tmpEffectTargetData.Add(GetUnitDictionary(target));
                            }

                            activeSkillTmpSingleTargetData.Add(tmpEffectTargetData);
                        }

                        data4.Add("Targets", activeSkillTmpSingleTargetData);

                        data3.Add("SpecialSkill", data4);

                        {
                            var data6 = new Dictionary<string, object>();
                            data6.Add("CoolTime", param.m_RotationSkill.m_CoolTime);
                            data6.Add("ChargeTime", param.m_RotationSkill.m_ChargeTime);
                            data6.Add("UsedCount", param.m_RotationSkill.m_UsedCount);
                            data6.Add("PreCT", param.m_RotationSkill.m_PreCT);
                            data3.Add("RotationSkill", data6);

                            var passiveSkillData = new List<object>();
                            // Passive skills record only the effective targets of each effect,
                            // read from m_EffectiveTarget rather than GetTargets.
                            foreach (CPassiveSkillParam j in param.m_PassiveSkill)
                            {
                                var data5 = new Dictionary<string, object>();
                                List<object> passiveSkillTmpSingleTargetData = new();
                                foreach (var effect in j.m_Effects.Select((Value, Index) => (Value, Index)))
                                {
                                    List<object> tmpEffectTargetData = new();
                                    foreach (AbstractUnit k in effect.Value.m_SkillEffect.m_EffectiveTarget)
                                    {
                                        tmpEffectTargetData.Add(GetUnitDictionary(k));
                                    }

                                    passiveSkillTmpSingleTargetData.Add(tmpEffectTargetData);
                                }

                                data5.Add("EffectiveTarget", passiveSkillTmpSingleTargetData);
                                passiveSkillData.Add(data5);
                            }

                            data3.Add("PassiveSkill", passiveSkillData);
                            data2.Add("Param", data3);
                            // Fragment data is written only when the ally has one. Its passive
                            // skills also record the first candidate's ID and group, so they can
                            // be matched again by identity.
                            if (i.m_FragmentParam != null)
                            {
                                var fragmentData = new Dictionary<string, object>();
                                fragmentData.Add("Level", i.m_FragmentParam.m_Level);
                                fragmentData.Add("ID", i.m_FragmentParam.m_ID);
                                fragmentData.Add("Release", i.m_FragmentParam.m_Release);
                                fragmentData.Add("ReleaseMax", i.m_FragmentParam.m_ReleaseMax);
                                fragmentData.Add("HpMax", i.m_FragmentParam.m_HpMax);
                                fragmentData.Add("PhyAtk", i.m_FragmentParam.m_PhyAtk);
                                fragmentData.Add("SpeAtk", i.m_FragmentParam.m_SpeAtk);
                                fragmentData.Add("PhyDef", i.m_FragmentParam.m_PhyDef);
                                fragmentData.Add("SpeDef", i.m_FragmentParam.m_SpeDef);
                                var fragmentSkillData = new List<object>();
                                foreach (var j in i.m_FragmentParam.m_PassiveSkill)
                                {
                                    var data5 = new Dictionary<string, object>();
                                    data5.Add("ID", j.m_Candidate[0].m_ID);
                                    data5.Add("GroupID", j.m_GroupID);
                                    data5.Add("Level", j.m_Level);
                                    data5.Add("CoolTime", j.m_CoolTime);
                                    data5.Add("ChargeTime", j.m_ChargeTime);
                                    data5.Add("UsedCount", j.m_UsedCount);
                                    List<object> passiveSkillTmpSingleTargetData = new();
                                    foreach (var effect in j.m_Effects.Select((Value, Index) => (Value, Index)))
                                    {
                                        List<object> tmpEffectTargetData = new();
                                        foreach (var k in effect.Value.m_SkillEffect.m_EffectiveTarget)
                                        {
                                            tmpEffectTargetData.Add(GetUnitDictionary(k));
                                        }

                                        passiveSkillTmpSingleTargetData.Add(tmpEffectTargetData);
                                    }

                                    data5.Add("EffectiveTarget", passiveSkillTmpSingleTargetData);
                                    fragmentSkillData.Add(data5);
                                }

                                fragmentData.Add("Skills", fragmentSkillData);
                                data2.Add("FragmentParam", fragmentData);
                            }

                            var reserveCmds = new List<object>();
                            Dictionary<string, object> data4b = null;
                            // Each reserved command is saved as one key naming its kind plus an
                            // index: the position in the ally's active or combination list, or 0
                            // for normal attack and special skill. Index comes from
                            // m_Action.GetCommandIndex, and Last is included too. A normal attack
                            // also saves its targets. A command of any other kind gets only Index
                            // and Last.
                            foreach (AbstractCommand j in i.m_ReserveCmds)
                            {
                                data4b = new Dictionary<string, object>();
                                if (j is CNormalAttack)
                                {
                                    var normalAttack = j as CNormalAttack;
                                    data4b.Add("CNormalAttack", 0);
                                    var tempSingleTargetData = new List<object>();
                                    foreach (AbstractSkillParam.EffectContext effect in normalAttack.m_SkillParam.m_Effects)
                                    {
                                        var skillEffect = effect.m_SkillEffect;
                                        var tmpEffectTargetData = new List<object>();
                                        foreach (var target in skillEffect.GetTargets())
                                        {
                                            tmpEffectTargetData.Add(GetUnitDictionary(target));
                                        }

                                        tempSingleTargetData.Add(tmpEffectTargetData);
                                    }

                                    data4b.Add("Targets", tempSingleTargetData);
                                }
                                else if (j is CActiveSkill)
                                {
                                    var activeSkill = j as CActiveSkill;
                                    // IndexOf returns -1 when the command's parameter is not in
                                    // this ally's list, and -1 is then what gets saved.
                                    var skillIndex = param.m_ActiveSkill.IndexOf(activeSkill.m_SkillParam as CActiveSkillParam);
                                    data4b.Add("CActiveSkill", skillIndex);
                                }
                                else if (j is CCombinationSkillSp || j is CCombinationSkillSimple)
                                {
                                    var command = j as CSkillCommand;
                                    var skillIndex = param.m_CombinationSkill.IndexOf(command.m_SkillParam as CCombinationSkillParam);
                                    data4b.Add("CCombinationSkill", skillIndex);
                                }
                                else if (j is CSpecialSkill)
                                {
                                    data4b.Add("CSpecialSkill", 0);
                                }

                                var index = CBattle.m_Instance.m_Action.GetCommandIndex(j);
                                data4b.Add("Index", index);
                                data4b.Add("Last", j.m_bLast);
                                reserveCmds.Add(data4b);
                            }

                            // rotation
                            if (i.m_ReserveRSkillCmd != null)
                            {
                                data4b = new Dictionary<string, object>();
                                data4b.Add("CRotationSkill", 0);
                                data4b.Add("Index", 0);
                                reserveCmds.Add(data4b);
                            }

                            data2.Add("ReserveCmds", reserveCmds);
                            var statusEffect = new List<object>();
                            // Each status effect starts from the caster's reference (ally index or
                            // enemy ID), then adds one key naming the source skill kind and its
                            // index. If no branch or fallback matches, no skill key is written.
                            foreach (var j in i.m_StatusEffectMgr.GetList())
                            {
                                var data5 = GetUnitDictionary(j.m_SkillEffect.m_SkillParam.m_Unit);
                                if (j.m_SkillEffect.m_SkillParam is CNormalAttackParam)
                                {
                                    data5.Add("CNormalAttack", 0);
                                }
                                else if (j.m_SkillEffect.m_SkillParam is CActiveSkillParam)
                                {
                                    // An active-skill parameter flagged as special is saved as
                                    // CSpecialSkill, ahead of the list lookup.
                                    if (j.m_SkillEffect.m_SkillParam.m_bSpecialSkill)
                                    {
                                        data5.Add("CSpecialSkill", 0);
                                    }
                                    else
                                    {
                                        CCommonParam commonParam = j.m_SkillEffect.m_SkillParam.m_Unit.m_Param;
                                        var skillIndex = -1;
                                        if (commonParam is CAllyParam)
                                        {
                                            skillIndex = (commonParam as CAllyParam).m_ActiveSkill.IndexOf(j.m_SkillEffect.m_SkillParam as CActiveSkillParam);
                                            data5.Add("CActiveSkill", skillIndex);
                                        }
                                        else if (commonParam is CEnemyParam)
                                        {
                                            var enemyParam = commonParam as CEnemyParam;
                                            // Enemy skill lists hold wrappers with a m_SkillParam
                                            // field, so the match is a linear scan by reference
                                            // rather than IndexOf.
                                            foreach (var activeSkill in enemyParam.m_ActiveSkill.Select((asSkill, index) => (asSkill, index)))
                                            {
                                                if (activeSkill.asSkill.m_SkillParam == j.m_SkillEffect.m_SkillParam)
                                                {
                                                    skillIndex = activeSkill.index;
                                                    data5.Add("CActiveSkill", skillIndex);
                                                    break;
                                                }
                                            }

                                            // When no enemy active skill matches, the pop skill
                                            // and then the souvenir skill are tried. The pop skill
                                            // is compared through its m_Skill field and the
                                            // souvenir skill directly.
                                            if (skillIndex == -1)
                                            {
                                                if (enemyParam.m_PopSkill != null && enemyParam.m_PopSkill.m_Skill == j.m_SkillEffect.m_SkillParam)
                                                {
                                                    data5.Add("PopSkill", 0);
                                                }
                                                else if (enemyParam.m_SouvenirSkill != null && enemyParam.m_SouvenirSkill == j.m_SkillEffect.m_SkillParam)
                                                {
                                                    data5.Add("SouvenirSkill", 0);
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (j.m_SkillEffect.m_SkillParam is CSupportSkillParam)
                                {
                                    CCommonParam commonParam = j.m_SkillEffect.m_SkillParam.m_Unit.m_Param;
                                    var skillIndex = -1;
                                    if (commonParam is CAllyParam)
                                    {
                                        skillIndex = (commonParam as CAllyParam).m_SupportSkill.IndexOf(j.m_SkillEffect.m_SkillParam as CSupportSkillParam);
                                        data5.Add("CSupportSkill", skillIndex);
                                    }
                                    else if (commonParam is CEnemyParam)
                                    {
                                        var enemyParam = commonParam as CEnemyParam;
                                        foreach (var activeSkill in enemyParam.m_SupportSkill.Select((asSkill, index) => (asSkill, index)))
                                        {
                                            if (activeSkill.asSkill.m_SkillParam == j.m_SkillEffect.m_SkillParam)
                                            {
                                                skillIndex = activeSkill.index;
                                                data5.Add("CSupportSkill", skillIndex);
                                                break;
                                            }
                                        }

                                        if (skillIndex == -1)
                                        {
                                            if (enemyParam.m_PopSkill != null && enemyParam.m_PopSkill.m_Skill == j.m_SkillEffect.m_SkillParam)
                                            {
                                                data5.Add("PopSkill", 0);
                                            }
                                            else if (enemyParam.m_SouvenirSkill != null && enemyParam.m_SouvenirSkill == j.m_SkillEffect.m_SkillParam)
                                            {
                                                data5.Add("SouvenirSkill", 0);
                                            }
                                        }
                                    }
                                }
                                else if (j.m_SkillEffect.m_SkillParam is CSpecialSkillParam)
                                {
                                    data5.Add("CSpecialSkill", 0);
                                }
                                else if (j.m_SkillEffect.m_SkillParam is CCombinationSkillParam)
                                {
                                    var allyParam = j.m_SkillEffect.m_SkillParam.m_Unit.m_Param as CAllyParam;

                                    var skillIndex = allyParam.m_CombinationSkill.IndexOf(j.m_SkillEffect.m_SkillParam as CCombinationSkillParam);
                                    data5.Add("CCombinationSkill", skillIndex);
                                }
                                else if (j.m_SkillEffect.m_SkillParam is CRotationSkillParam)
                                {
                                    data5.Add("CRotationSkill", 0);
                                }
                                else if (j.m_SkillEffect.m_SkillParam is CPassiveSkillParam)
                                {
                                    // The unit's own passive list is tried first. Only on a miss
                                    // is the fragment's passive list searched, and then the key is
                                    // CFragmentSkill, so the two index spaces stay apart.
                                    var skillIndex = j.m_SkillEffect.m_SkillParam.m_Unit.m_Param.m_PassiveSkill.IndexOf(j.m_SkillEffect.m_SkillParam as CPassiveSkillParam);
                                    if (skillIndex < 0)
                                    {
                                        skillIndex = j.m_SkillEffect.m_SkillParam.m_Unit.m_FragmentParam.m_PassiveSkill.IndexOf(j.m_SkillEffect.m_SkillParam as CPassiveSkillParam);
                                        data5.Add("CFragmentSkill", skillIndex);
                                    }
                                    else
                                    {
                                        data5.Add("CPassiveSkill", skillIndex);
                                    }
                                }
                                else if (j.m_SkillEffect.m_SkillParam is CHeroSkillParam)
                                {
                                    // The index is the position in this battle's m_HeroSkillParam,
                                    // null slots included.
                                    var skillIndex = m_HeroSkillParam.ToList().IndexOf(j.m_SkillEffect.m_SkillParam as CHeroSkillParam);
                                    data5.Add("CHeroSkill", skillIndex);
                                }

                                // Finds the root of the effect chain and how deep the effect sits
                                // under it. Example: an effect whose parent P has parent R, where
                                // R has no parent, gives root R and child index 2. An effect with
                                // no parent is its own root with index 0.
                                var skillEffectIndex = 0;
                                var attachEffect = false;
                                var skillEffectChildIdx = 0;

                                var effectParent = j.m_SkillEffect.m_Parent;
                                if (effectParent == null)
                                {
                                    effectParent = j.m_SkillEffect;
                                }
                                else
                                {
                                    ++skillEffectChildIdx;
                                    while (effectParent.m_Parent != null)
                                    {
                                        effectParent = effectParent.m_Parent;
                                        ++skillEffectChildIdx;
                                    }
                                }

                                // Looks for the root in its skill's effect list, either as an
                                // effect itself or as an effect's attached effect; the second case
                                // sets AttachEffect. Example: root attached to entry 1 gives
                                // CSkillEffect 1 and AttachEffect true. With no match, the index
                                // ends at the list's count.
                                for (; skillEffectIndex < effectParent.m_SkillParam.m_Effects.Count; ++skillEffectIndex)
                                {
                                    if (effectParent.m_SkillParam.m_Effects[skillEffectIndex].m_SkillEffect == effectParent)
                                    {
                                        break;
                                    }

                                    if (effectParent.m_SkillParam.m_Effects[skillEffectIndex].m_SkillEffect.m_AttachSkillEffect == effectParent)
                                    {
                                        attachEffect = true;
                                        break;
                                    }
                                }

                                data5.Add("CSkillEffect", skillEffectIndex);
                                data5.Add("CSkillEffectChildIdx", skillEffectChildIdx);

                                data5.Add("AttachEffect", attachEffect);
                                // Saves the effect context's current value, rate, act count and
                                // time, plus its active state, so a restore can continue the
                                // effect where it stopped.
                                data5.Add("ContextValue", j.GetValue());

                                //バフ・デバフ・ダメージ・封印などの数値補正などはこれ！
                                data5.Add("ContextRate", j.GetRate());
                                //ガッツや毒などの補正値などはこれ
                                data5.Add("ContextActNum", j.GetActCount());
                                //ブレイクなどの効果時間などはこれ！
                                data5.Add("ContextTime", j.GetTime());
                                data5.Add("ActiveState", j.m_ActiveState);
                                statusEffect.Add(data5);
                            }

                            data2.Add("StatusEffectMgr", statusEffect);
                            // The per-unit interception state from the status effect manager is
                            // saved next to the effect list.
                            data2.Add("ActInterceptState", i.m_StatusEffectMgr.GetActInterceptState());
                        }
                    }
                }

                allyUnits.Add(data2);
            }

            data.Add(CBattleResume.BattleKey.AllyUnits.ToString(), allyUnits);

            var enemyUnits = new List<object>();
            // Both front and dead enemies are saved, with IsFront telling them apart. Dead enemies
            // are kept because status effects and targets may still refer to them by unique ID.
            var enemyUnitsAll = new List<AbstractUnit>();
            enemyUnitsAll.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits);
            enemyUnitsAll.AddRange(CUnitManager.m_Instance.m_DeadEnemyUnits);

            foreach (CEnemyUnit i in enemyUnitsAll)
            {
                var data2 = new Dictionary<string, object>();
                var data3 = new Dictionary<string, object>();
                data2.Add("ID", i.m_ID);
                data2.Add("BaseID", i.m_BaseID);
                
                data2.Add( "UniqueID", i.m_UniqueID );
                data2.Add("PositionID", i.m_PositionID);
                data2.Add( "IsFront", CUnitManager.m_Instance.m_FrontEnemyUnits.Contains( i ) );
                data2.Add( "AvatarBoneID", i.m_AvatarBoneID );
                data2.Add( "AvatarTexID", i.m_AvatarTexID );
                data2.Add( "PopWaveNo", i.m_PopWaveNo );

                Dictionary<string, object> temp = i.m_Achievement.GetData();
                data2.Add("Log", temp);

                var param = i.m_Param as CEnemyParam;
                data3.Add("SameParamNo", param.m_SameParamNo);
                data3.Add("Hp", param.m_Hp);
                data3.Add("HpUI", param.m_HpUI);
                data3.Add("PhyAtk", param.m_PhyAtk);
                data3.Add("SpeAtk", param.m_SpeAtk);
                data3.Add("PhyDef", param.m_PhyDef);
                data3.Add("SpeDef", param.m_SpeDef);
                data3.Add("BreakGauge", param.m_BreakGauge);
                data3.Add("ParamID", param.m_ParamID);

                // Only sizes M, L and LL map to a master-data size string. Any other size is saved
                // as an empty string.
                string size = "";
                switch (param.m_Size)
                {
                    case BattleDefine.UnitSize.M:
                        size = DQuestDefine.ENEMY_SIZE_M;
                        break;
                    case BattleDefine.UnitSize.L:
                        size = DQuestDefine.ENEMY_SIZE_L;
                        break;
                    case BattleDefine.UnitSize.LL:
                        size = DQuestDefine.ENEMY_SIZE_LL;
                        break;
                }

                data3.Add("Size", size);

                data2.Add("Param", data3);
                var activeSkillData = new List<object>();
                // Enemy skills are saved with the first candidate's ID plus the draw weight and
                // priority stored on each wrapper.
                foreach (var j in param.m_ActiveSkill)
                {
                    var data4 = new Dictionary<string, object>();
                    data4.Add("ID", j.m_SkillParam.m_Candidate[0].m_ID);
                    data4.Add("CoolTime", j.m_SkillParam.m_CoolTime);
                    data4.Add("ChargeTime", j.m_SkillParam.m_ChargeTime);
                    data4.Add("UsedCount", j.m_SkillParam.m_UsedCount);
                    data4.Add("PreCT", j.m_SkillParam.m_PreCT);
                    data4.Add("Probability", j.m_Probability);
                    data4.Add("Priority", j.m_Priority);
                    activeSkillData.Add(data4);
                }

                data3.Add("ActiveSkill", activeSkillData);

                var supportSkillData = new List<object>();
                foreach (var j in param.m_SupportSkill)
                {
                    var data4 = new Dictionary<string, object>();
                    data4.Add("ID", j.m_SkillParam.m_Candidate[0].m_ID);
                    data4.Add("CoolTime", j.m_SkillParam.m_CoolTime);
                    data4.Add("ChargeTime", j.m_SkillParam.m_ChargeTime);
                    data4.Add("UsedCount", j.m_SkillParam.m_UsedCount);
                    data4.Add("PreCT", j.m_SkillParam.m_PreCT);
                    data4.Add("Probability", j.m_Probability);
                    data4.Add("Priority", j.m_Priority);
                    supportSkillData.Add(data4);
                }

                data3.Add("SupportSkill", supportSkillData);
                {
                    var data4 = new Dictionary<string, object>();
                    // The special skill's runtime type name is saved along with its ID.
                    data4.Add("Typeof", param.m_SpecialSkill.GetType().ToString());
                    data4.Add("ID", param.m_SpecialSkill.m_Candidate[0].m_ID);
                    data4.Add("CoolTime", param.m_SpecialSkill.m_CoolTime);
                    data4.Add("ChargeTime", param.m_SpecialSkill.m_ChargeTime);
                    data4.Add("UsedCount", param.m_SpecialSkill.m_UsedCount);
                    data4.Add("PreCT", param.m_SpecialSkill.m_PreCT);
                    data3.Add("SpecialSkill", data4);
                    if (param.m_PopSkill != null)
                    {
                        var data5 = new Dictionary<string, object>();
                        data5.Add("ID", param.m_PopSkill.m_Skill.m_Candidate[0].m_ID);
                        data5.Add("CoolTime", param.m_PopSkill.m_Skill.m_CoolTime);
                        data5.Add("ChargeTime", param.m_PopSkill.m_Skill.m_ChargeTime);
                        data5.Add("UsedCount", param.m_PopSkill.m_Skill.m_UsedCount);
                        data5.Add("PreCT", param.m_PopSkill.m_Skill.m_PreCT);
                        data3.Add("PopSkill", data5);
                    }

                    if (param.m_SouvenirSkill != null)
                    {
                        var data5 = new Dictionary<string, object>();
                        data5.Add("ID", param.m_SouvenirSkill.m_Candidate[0].m_ID);
                        data5.Add("CoolTime", param.m_SouvenirSkill.m_CoolTime);
                        data5.Add("ChargeTime", param.m_SouvenirSkill.m_ChargeTime);
                        data5.Add("UsedCount", param.m_SouvenirSkill.m_UsedCount);
                        data5.Add("PreCT", param.m_SouvenirSkill.m_PreCT);
                        data3.Add("SouvenirSkill", data5);
                    }

                    var passiveSkillData = new List<object>();
                    foreach (var j in param.m_PassiveSkill)
                    {
                        var data5 = new Dictionary<string, object>();
                        data5.Add("ID", j.m_Candidate[0].m_ID);
                        var passiveSkillTmpSingleTargetData = new List<object>();
                        foreach (var effect in j.m_Effects.Select((Value, Index) => (Value, Index)))
                        {
                            var tmpEffectTargetData = new List<object>();
                            foreach (var k in effect.Value.m_SkillEffect.m_EffectiveTarget)
                            {
                                tmpEffectTargetData.Add(GetUnitDictionary(k));
                            }

                            passiveSkillTmpSingleTargetData.Add(tmpEffectTargetData);
                        }

                        data5.Add("EffectiveTarget", passiveSkillTmpSingleTargetData);
                        passiveSkillData.Add(data5);
                    }

                    data3.Add("PassiveSkill", passiveSkillData);

                    // The action pattern position is saved only when the enemy has one.
                    if (param.m_ActionPattern != null)
                    {
                        var actionPatternData = new Dictionary<string, object>();
                        actionPatternData.Add("ActNum", param.m_ActionPattern.m_ActNum);
                        actionPatternData.Add("NowIndex", param.m_ActionPattern.m_NowIndex);
                        actionPatternData.Add("NormalPattern", param.m_ActionPattern.m_bNormalPattern);
                        data3.Add("ActionPattern", actionPatternData);
                    }
                    
                    var statusEffect = new List<object>();
                    // Enemy status effects use exactly the same encoding as the ally ones above,
                    // including the caster reference and the effect-chain index and depth.
                    foreach (var j in i.m_StatusEffectMgr.GetList())
                    {
                        var data6 = GetUnitDictionary(j.m_SkillEffect.m_SkillParam.m_Unit);
                        if (j.m_SkillEffect.m_SkillParam is CNormalAttackParam)
                        {
                            data6.Add("CNormalAttack", 0);
                        }
                        else if (j.m_SkillEffect.m_SkillParam is CActiveSkillParam)
                        {
                            if (j.m_SkillEffect.m_SkillParam.m_bSpecialSkill)
                            {
                                data6.Add("CSpecialSkill", 0);
                            }
                            else
                            {
                                var commonParam = j.m_SkillEffect.m_SkillParam.m_Unit.m_Param;
                                var skillIndex = -1;
                                if (commonParam is CAllyParam)
                                {
                                    skillIndex = (commonParam as CAllyParam).m_ActiveSkill.IndexOf(j.m_SkillEffect.m_SkillParam as CActiveSkillParam);
                                    data6.Add("CActiveSkill", skillIndex);
                                }
                                else if (commonParam is CEnemyParam)
                                {
                                    var enemyParam = commonParam as CEnemyParam;
                                  
                                    foreach (var activeSkill in enemyParam.m_ActiveSkill.Select((asSkill, index) => (asSkill, index)))
                                    {
                                        if (activeSkill.asSkill.m_SkillParam == j.m_SkillEffect.m_SkillParam)
                                        {
                                            skillIndex = activeSkill.index;
                                            data6.Add("CActiveSkill", skillIndex);
                                            break;
                                        }
                                    }

                                    if (skillIndex == -1)
                                    {
                                        if (enemyParam.m_PopSkill != null && enemyParam.m_PopSkill.m_Skill == j.m_SkillEffect.m_SkillParam)
                                        {
                                            data6.Add("PopSkill", 0);
                                        }
                                        else if (enemyParam.m_SouvenirSkill != null && enemyParam.m_SouvenirSkill == j.m_SkillEffect.m_SkillParam)
                                        {
                                            data6.Add("SouvenirSkill", 0);
                                        }
                                    }
                                }
                            }
                        }
                        else if (j.m_SkillEffect.m_SkillParam is CSupportSkillParam)
                        {
                            var commonParam = j.m_SkillEffect.m_SkillParam.m_Unit.m_Param;
                            var skillIndex = -1;
                            if (commonParam is CAllyParam)
                            {
                                skillIndex = (commonParam as CAllyParam).m_SupportSkill.IndexOf(j.m_SkillEffect.m_SkillParam as CSupportSkillParam);
                                data6.Add("CSupportSkill", skillIndex);
                            }
                            else if (commonParam is CEnemyParam)
                            {
                                var enemyParam = commonParam as CEnemyParam;
                               
                                foreach (var activeSkill in enemyParam.m_SupportSkill.Select((asSkill, index) => (asSkill, index)))
                                {
                                    if (activeSkill.asSkill.m_SkillParam == j.m_SkillEffect.m_SkillParam)
                                    {
                                        skillIndex = activeSkill.index;
                                        data6.Add("CSupportSkill", skillIndex);
                                        break;
                                    }
                                }

                                if (skillIndex == -1)
                                {
                                    if (enemyParam.m_PopSkill != null && enemyParam.m_PopSkill.m_Skill == j.m_SkillEffect.m_SkillParam)
                                    {
                                        data6.Add("PopSkill", 0);
                                    }
                                    else if (enemyParam.m_SouvenirSkill != null && enemyParam.m_SouvenirSkill == j.m_SkillEffect.m_SkillParam)
                                    {
                                        data6.Add("SouvenirSkill", 0);
                                    }
                                }
                            }
                        }
                        else if (j.m_SkillEffect.m_SkillParam is CSpecialSkillParam)
                        {
                            data6.Add("CSpecialSkill", 0);
                        }
                        else if (j.m_SkillEffect.m_SkillParam is CCombinationSkillParam)
                        {
                            var allyParam = j.m_SkillEffect.m_SkillParam.m_Unit.m_Param as CAllyParam;

                            var skillIndex = allyParam.m_CombinationSkill.IndexOf(j.m_SkillEffect.m_SkillParam as CCombinationSkillParam);
                            data6.Add("CCombinationSkill", skillIndex);
                        }
                        else if (j.m_SkillEffect.m_SkillParam is CRotationSkillParam)
                        {
                            data6.Add("CRotationSkill", 0);
                        }
                        else if (j.m_SkillEffect.m_SkillParam is CPassiveSkillParam)
                        {
                            var skillIndex = j.m_SkillEffect.m_SkillParam.m_Unit.m_Param.m_PassiveSkill.IndexOf(j.m_SkillEffect.m_SkillParam as CPassiveSkillParam);
                            if (skillIndex < 0)
                            {
                                skillIndex = j.m_SkillEffect.m_SkillParam.m_Unit.m_FragmentParam.m_PassiveSkill.IndexOf(j.m_SkillEffect.m_SkillParam as CPassiveSkillParam);
                                data6.Add("CFragmentSkill", skillIndex);
                            }
                            else
                            {
                                data6.Add("CPassiveSkill", skillIndex);
                            }
                        }
                        else if (j.m_SkillEffect.m_SkillParam is CHeroSkillParam)
                        {
                            var skillIndex = m_HeroSkillParam.ToList().IndexOf(j.m_SkillEffect.m_SkillParam as CHeroSkillParam);
                            data6.Add("CHeroSkill", skillIndex);
                        }

                        var skillEffectIndex = 0;
                        var attachEffect = false;
                        var skillEffectChildIdx = 0;

                        var effectParent = j.m_SkillEffect.m_Parent;
                        if (effectParent == null)
                        {
                            effectParent = j.m_SkillEffect;
                        }
                        else
                        {
                            ++skillEffectChildIdx;
                            while (effectParent.m_Parent != null)
                            {
                                effectParent = effectParent.m_Parent;
                                ++skillEffectChildIdx;
                            }
                        }

                        for (; skillEffectIndex < effectParent.m_SkillParam.m_Effects.Count; ++skillEffectIndex)
                        {
                            if (effectParent.m_SkillParam.m_Effects[skillEffectIndex].m_SkillEffect == effectParent)
                            {
                                break;
                            }

                            if (effectParent.m_SkillParam.m_Effects[skillEffectIndex].m_SkillEffect.m_AttachSkillEffect == effectParent)
                            {
                                attachEffect = true;
                                break;
                            }
                        }

                        data6.Add("CSkillEffect", skillEffectIndex);
                        data6.Add("CSkillEffectChildIdx", skillEffectChildIdx);
                        data6.Add("AttachEffect", attachEffect);
                        data6.Add("ContextValue", j.GetValue());
                        //バフ・デバフ・ダメージ・封印などの数値補正などはこれ！
                        data6.Add("ContextRate", j.GetRate());
                        //ガッツや毒などの補正値などはこれ
                        data6.Add("ContextActNum", j.GetActCount());
                        //ブレイクなどの効果時間などはこれ！
                        data6.Add("ContextTime", j.GetTime());
                        data6.Add("ActiveState", j.m_ActiveState);
                        statusEffect.Add(data6);
                    }

                    data2.Add("StatusEffectMgr", statusEffect);
                    data2.Add("ActInterceptState", i.m_StatusEffectMgr.GetActInterceptState());
                }

                enemyUnits.Add(data2);
            }

            data.Add(CBattleResume.BattleKey.EnemyUnits.ToString(), enemyUnits);

            // Only the "EnemyGroup" entry of the returned dictionary is stored.
            Dictionary<string, object> temp2 = CUnitManager.m_Instance.GetEnemyWaveGroup();
            data.Add(CBattleResume.BattleKey.EnemyGroup.ToString(), temp2["EnemyGroup"]);

            // The unique ID counter and the pop counts are saved so that enemies created after a
            // restore get IDs that do not collide with saved ones.
            data.Add(CBattleResume.BattleKey.EnemyUniqueID.ToString(), CUnitManager.m_Instance.m_EnemyUniqueIDCounter);
            data.Add(CBattleResume.BattleKey.PopEnemyParamCount.ToString(), CUnitManager.m_Instance.GetPopEnemyParamCount());

            var rewardData = new List<object>();
            // Each reward keeps its display type and wrap image. Its object list is written only
            // when it is non-null, so a restore must treat "Objects" as optional.
            foreach (CBattleData.CReward i_reward in m_Reward.GetList())
            {
                var sub = new Dictionary<string, object>();
                sub.Add("DispType", i_reward.m_DispType);
                sub.Add("WrapImage", i_reward.m_WrapImage);
                if (i_reward.m_Objects != null)
                {
                    var sub2 = new List<object>();
                    foreach (var reward_object in i_reward.m_Objects)
                    {
                        var sub3 = new Dictionary<string, object>();
                        sub3.Add("ID", reward_object.m_ID);
                        sub3.Add("Number", reward_object.m_Number);
                        sub3.Add("Addition", reward_object.m_Addition);
                        sub2.Add(sub3);
                    }

                    sub.Add("Objects", sub2);
                }

                rewardData.Add(sub);
            }

            data.Add(CBattleResume.BattleKey.Reward.ToString(), rewardData);

            data.Add(CBattleResume.BattleKey.DelaySkill.ToString(), CDelaySkillManager.m_Instance.GetContinueData());

            data.Add(CBattleResume.BattleKey.Achievement.ToString(), m_Achievement.GetData());

            // Stored as Dictionary<string,int>. AwakeInitialize reads each of these two keys only
            // if present.
            var continueData = new Dictionary<string, int>();
            continueData.Add("StoneContinueNum", m_StoneContinueNum);
            continueData.Add("ItemContinueNum", m_ItemContinueNum);
            data.Add(CBattleResume.BattleKey.Continue.ToString(), continueData);


            return data;
        }

        /// <summary>
        /// Turns a unit into a reference that can be stored. An ally becomes its index in
        /// m_AllyUnits, which is -1 if it is not there. An enemy becomes its unique ID. Any other
        /// type, or null, gives an empty dictionary. GetUnit performs the reverse lookup.
        /// </summary>
        private Dictionary<string, object> GetUnitDictionary(AbstractUnit i_Unit)
        {
            var data = new Dictionary<string, object>();

            if (i_Unit is CAllyUnit)
            {
                var allyUnit = i_Unit as CAllyUnit;
                var unitIndex = CUnitManager.m_Instance.m_AllyUnits.IndexOf(allyUnit);
                data.Add("CAllyUnit", unitIndex);
            }
            else if (i_Unit is CEnemyUnit)
            {
                var enemyUnit = i_Unit as CEnemyUnit;
                data.Add("CEnemyUnit", enemyUnit.m_UniqueID);
            }

            return data;
        }

        /// <summary>
        /// Reverse of GetUnitDictionary. An ally index is used directly as a list index, and an
        /// enemy ID is read as a string and looked up. A node with neither key returns null.
        /// </summary>
        public AbstractUnit GetUnit(JsonNode i_Json)
        {
            AbstractUnit unit = null;
            if (i_Json.KeyIsValid("CAllyUnit"))
            {
                var unitIndex = i_Json["CAllyUnit"].GetInt();
                unit = CUnitManager.m_Instance.m_AllyUnits[unitIndex] as CAllyUnit;
            }
            else if (i_Json.KeyIsValid("CEnemyUnit"))
            {
                var unitID = i_Json["CEnemyUnit"].GetString();
                unit = CUnitManager.m_Instance.GetEnemyUnit(unitID);
            }

            return unit;
        }

        /// <summary>
        /// m_Turn counts within the wave and m_TurnTotal across the battle. The panel shows the
        /// total.
        /// </summary>
        public void AddTurn()
        {
            m_Turn++;
            m_TurnTotal++;
            CBattleUI.m_Instance.m_BtlUiInfoPanel.SetTurn(m_TurnTotal);
        }

        /// <summary>
        /// Resets the per-wave turn count. The panel keeps showing the total, so the visible turn
        /// number does not drop when a wave starts.
        /// </summary>
        public void AddWave()
        {
            m_WaveNow++;
            CBattleUI.m_Instance.m_BtlUiInfoPanel.SetWave(m_WaveNow, m_WaveMax);
            m_Turn = 0;
            CBattleUI.m_Instance.m_BtlUiInfoPanel.SetTurn(m_TurnTotal);
        }

        public void DelRotationLockOb()
        {
            m_RotationLockObstructCount = 0;
        }

        /// <summary>
        /// Example: -3 is stored as 0, and 2 is stored as 2.
        /// </summary>
        public void SetRotationLockOb(int i_Count)
        {
            if (i_Count < 0)
            {
                m_RotationLockObstructCount = 0;
                return;
            }

            m_RotationLockObstructCount = i_Count;
        }

        /// <summary>
        /// バトル結果直後の次シーン管理
        /// </summary>
        public static void BtlEndNextModeSetting(bool i_BtlClear, bool i_BtlRetry)
        {
            Shader.SetGlobalFloat("_GlobalUvScrollScale", 1f);
            
            //--ゲームオーバー
            if (!i_BtlClear)
            {
                CHome.SceneSetting(CHome.TransType.BattleLose);
                return;
            }

            //--引き続きシナリオ再生
            if (CPlayCallAdv.BattleEnd(CGameWork.m_BattleData.m_BtlID))
            {
                return;
            }

            CGameWork.RemoveContinueData();

            if (i_BtlRetry)
            {
                CHome.SceneSetting(CHome.TransType.BattleRetry);
                return; 
            }
            
            CHome.SceneSetting(CHome.TransType.Battle);
        }

        /// <summary>
        /// マップ作成
        /// </summary>
        private IEnumerator CreateMap()
        {
            // A missing field row still creates a map. LoadMap is then called with an empty name
            // and no entries, so m_BtlMap is never null after this.
            DQuestBattleData battleData = DQuestBattle.GetData(m_BattleID);
            m_BtlMap = new CBattleMap();
            DQuestBattleFieldData field = DQuestBattleField.GetData(battleData.m_sFieldBgID);
            if (field != null)
            {
                yield return m_BtlMap.LoadMap(field, m_Bg);
            }
            else
            {
                yield return m_BtlMap.LoadMap("", new string[] { }, m_Bg);
            }
        }

        /// <summary>
        /// SPスキルのリソースロードの完了を待機
        /// </summary>
        private IEnumerator WaitSpecialSkillResource(GameObject i_Object)
        {
            if (i_Object == null)
            {
                yield break;
            }

            var main_eff_binder = i_Object.GetComponent<SpecialSkillMainEffectBinder>();
    		WaitWhile wait = new( () => { return !main_eff_binder.m_bInitializeEnd; } );

            //	リソースロードの完了を待機
            yield return wait;
        }

        /// <summary>
        /// SEパックの読み込み
        /// </summary>
        private IEnumerator LoadSePack()
        {
            int layer = LayerMask.NameToLayer("SpecialSkill");

            Transform root_transform = m_SpecialSkillRoot;

            //	すべての味方ユニットのSPスキルで読み込むSEパックを取得
            foreach (CAllyUnit i in CUnitManager.m_Instance.m_AllyUnits)
            {
                if (i == null)
                {
                    continue;
                }

//SPスキル
                string sePackID = "";
                // A unit whose heroine flag is 0 takes its pack from the regular setting data. Any
                // other value uses the heroine setting data.
                if (i.m_Unit.m_Character.m_Heroine == 0)
                {
                    sePackID = i.m_Unit.m_Character.m_SettingData.m_sSePackID;
                }
                else
                {
                    sePackID = i.m_Unit.m_Character.m_HeroineSettingData.m_sSePackID;
                }

                //	ロードリストに入っていない場合
                if (!string.IsNullOrEmpty(sePackID) && !m_LoadSePackList.Contains(sePackID))
                {
                    m_LoadSePackList.Add(sePackID);
                }
//コンビ
                foreach (var j in (i.m_Param as CAllyParam).m_CombinationSkill)
                {
                    DSkillCombinationEffectData effect = DSkillCombinationEffect.GetData(j.m_CombinationID);
                    if (effect != null)
                    {
                        if (effect.m_sSpecialEffectID != "")
                        {
                            // The combination's effect bundle is opened synchronously, and its SE
                            // pack is collected only when a special effect ID is set.
                            CAssetBundleMgr.Open(effect.m_sSpecialEffectID + ".arc");

                            if (!string.IsNullOrEmpty(effect.m_sSePackID) && !m_LoadSePackList.Contains(effect.m_sSePackID))
                            {
                                m_LoadSePackList.Add(effect.m_sSePackID);
                            }
                        }
                    }
                }
            }

            foreach (var i in CGameWork.m_BattleData.m_Waves)
            {
                foreach (CBattleData.CGroup j in i.m_Groups)
                {
                    foreach (CBattleData.CGrid k in j.m_Grids)
                    {
                        foreach (string l in DQuestBattleEnemy.GetData(k.m_EnemyID).m_sEnemyParamID)
                        {
                            DQuestBattleEnemyParamData param = DQuestBattleEnemyParam.GetData(l);
                            if (param == null)
                            {
                                continue;
                            }

                            // Only enemy parameters with a special-skill animation name contribute
                            // a pack. Null rows, empty pack IDs and duplicates are skipped.
                            if (param.m_sSpecialSkillAnimeName == "")
                            {
                                continue;
                            }

                            // SePackID が Nullもしくは空だったら
                            if (string.IsNullOrEmpty(param.m_sSePackID))
                            {
                                continue;
                            }

                            //	すでにロードリストにある
                            if (m_LoadSePackList.Contains(param.m_sSePackID))
                            {
                                continue;
                            }

                            m_LoadSePackList.Add(param.m_sSePackID);
                        }
                    }

                    // Waiting enemies are checked the same way as placed ones, so packs for
                    // enemies that enter later are already in memory.
                    foreach (CBattleData.CGrid k in j.m_Waits)
                    {
                        foreach (string l in DQuestBattleEnemy.GetData(k.m_EnemyID).m_sEnemyParamID)
                        {
                            DQuestBattleEnemyParamData param = DQuestBattleEnemyParam.GetData(l);
                            if (param == null)
                            {
                                continue;
                            }

                            if (param.m_sSpecialSkillAnimeName == "")
                            {
                                continue;
                            }

                            // SePackID が Nullもしくは空だったら
                            if (string.IsNullOrEmpty(param.m_sSePackID))
                            {
                                continue;
                            }

                            //	すでにロードリストにある
                            if (m_LoadSePackList.Contains(param.m_sSePackID))
                            {
                                continue;
                            }

                            m_LoadSePackList.Add(param.m_sSePackID);
                        }
                    }
                }
            }

            //	取得したSEパックをすべてメモリに読み込む
            foreach (string i in m_LoadSePackList)
            {
                CSound.LoadSeMemory(i);

                //	読み込み進捗を進める
                AddLoadProgress(0.05f);
            }

            yield break;
        }

        /// <summary>
        /// SEパックの解放
        /// </summary>
        private void UnloadSePack()
        {
            // The list is cleared afterwards, so a second call unloads nothing.
            foreach (string i in m_LoadSePackList)
            {
                CSound.SeUnload(i);
            }

            m_LoadSePackList.Clear();
        }

        /// <summary>
        /// SEパックをロードリストに追加
        /// </summary>
        private void AddSePack(GameObject i_SpSkillObject)
        {
            // Adds the pack names used by a special-skill timeline to the load list, skipping any
            // already present.
            List<string> sePackName = GetSePackName(i_SpSkillObject);
            if (sePackName == null)
            {
                return;
            }

            // SEパックがロードリストにあるかどうか
            foreach (string i in sePackName)
            {
                if (m_LoadSePackList.Contains(i))
                {
                    continue;
                }

                m_LoadSePackList.Add(i);
            }
        }

        /// <summary>
        /// SEパック名の取得
        /// </summary>
        public static List<string> GetSePackName(GameObject i_SpSkillObject)
        {
            // Never returns null: a null object or a missing "timeline_root/SE" child gives an
            // empty list. Only direct children with a SignalSE are read. Empty names and repeats
            // are skipped, and the order of first appearance is kept.
            List<string> name_list = new();

            if (i_SpSkillObject == null)
            {
                return name_list;
            }

            // SEパック名を取得
            Transform se_trans = i_SpSkillObject.transform.Find("timeline_root/SE");
            if (se_trans == null)
            {
                return name_list;
            }

            for (int i = 0; i < se_trans.childCount; ++i)
            {
                SignalSE se_signal = se_trans.GetChild(i).GetComponent<SignalSE>();
                if (se_signal == null)
                {
                    continue;
                }

                string signal_sepack = se_signal.GetKindSE();
                if (signal_sepack == "")
                {
                    continue;
                }

                if (name_list.Contains(signal_sepack))
                {
                    continue;
                }

                name_list.Add(signal_sepack);
            }

            return name_list;
        }

    //今の味方で最前列のボイスを再生
    public void PlayBattleStartVoice()
    {
        // Only temporary front units that have a battle-start voice list are candidates. An empty
        // result makes _PlayVoice return without playing.
        IEnumerable<CAllyUnit> temppanelunit = CUnitManager.m_Instance.GetTmpFrontUnit().Where(x => x != null && x.m_Unit.m_BattleStartVoice != null);

        _PlayVoice(temppanelunit.ToList(),Galvarex.Game.CGameVoice.Category.battle_start);
    }

    //今の味方で最前列のボイスを再生
    public void PlayBattleEndVoice()
    {
        IEnumerable<CAllyUnit> temppanelunit = CUnitManager.m_Instance.GetTmpFrontUnit().Where(x => x != null && x.m_Unit.m_BattleEndVoice != null);

        _PlayVoice(temppanelunit.ToList(),Galvarex.Game.CGameVoice.Category.battle_end);       
    }

    //今の味方で最前列のボイスを再生
    public void PlayContinueVoice()
    {
        // Reads ally slots 0 to 2 directly, so m_AllyUnits must hold at least three entries. Null
        // slots are left out.
        List<CAllyUnit> list = new();
        List<AbstractUnit> tempUnit = CUnitManager.m_Instance.m_AllyUnits;
        for(int i=0;i<3;++i)
        {
            if(tempUnit[i]!=null)
            {
                list.Add(tempUnit[i] as CAllyUnit);
            }
        }
        
        _PlayVoice(list,Galvarex.Game.CGameVoice.Category.battle_continue);       
    }

    //特殊コンビネーション戦闘で呼んでください。ここに参戦してたキャラクター ユニットに入れて下さい。
    public void PlayCombination(List<CAllyUnit> i_Units)
    {
        _PlayVoice(i_Units,Galvarex.Game.CGameVoice.Category.fix_combination_skill);       
    }

    /// <summary>
    /// Picks one unit at random, collects that character's voice entries in the category from all
    /// its voice packs, and drops lines whose partner characters are not present and alive. One of
    /// the remaining lines is then played. Null or empty input plays nothing.
    /// </summary>
    private void _PlayVoice(List<CAllyUnit> i_Units,Galvarex.Game.CGameVoice.Category i_Category)
    {
        if(i_Units==null)
        {
            return;
        }

        if(i_Units.Count()==0) //最前になにもいなかったときはぬける
        {
            return;
        }

        // The bound passed to the random draw is Count - 1, so a single unit passes 0.
        uint RandomUnit = Galvarex.Game.CGameManager.m_BtlRand.Rand((uint)(i_Units.Count() - 1));//再生するユニットをランダムに選ぶ

        CBattleData.CUnit mUnit = i_Units.ToArray()[RandomUnit].m_Unit;

        Galvarex.Game.CCharacters.CParameter mCharacter = mUnit.m_Character;
        
        List<string> iPackList  = Galvarex.Game.CGameVoice.GetVoicePackID(mCharacter);
        
        #region ボイスカテゴリを全部打ち込む
        
        List<DCharacterVoiceData> vo_db_list = new();
        // Each entry keeps the voice row together with the pack and voice IDs it came from. The
        // same row can appear once for each pack that lists it.
        List<(DCharacterVoiceData,string,string)> vo_data_list = new();
        foreach (string vo_pack_id in iPackList)
        {
            DCharacterVoicePackData vo_pack_db = DCharacterVoicePack.GetData(vo_pack_id);
            if (vo_pack_db == null)
            {
                continue;
            }

            foreach (string vo_id in vo_pack_db.m_sVoiceID)
            {
                DCharacterVoiceData vo_db = DCharacterVoice.GetData(vo_id);
                if (vo_db == null)
                {
                    continue;
                }

                if (vo_db.m_sCategory != i_Category.ToString())
                {
                    continue;
                }
                
               vo_data_list.Add((vo_db,vo_pack_id,vo_id));
               vo_db_list.Add(vo_db);
            }
        }

        #endregion
        
        #region 再生可能なユニットが含まれていない場合、再生対象から外す
        //再生可能なユニットが含まれないセリフを再生対象から外す
            List<(DCharacterVoiceData,string,string)> deleteList = new List<(DCharacterVoiceData,string,string)>();

            foreach (var vo_db in vo_db_list)
            {
                // Builds the partner IDs a line requires. When a heroine is set, a two-entry list
                // loses its last entry before the heroine is added. Example: ["a","b"] with
                // heroine "h" gives ["a","h"], and ["a"] gives ["a","h"].
                List<string> idList = new List<string>();
                foreach (string i in vo_db.m_sCombinationCharacterId)
                {
                    if (string.IsNullOrEmpty(i)==false)
                    {
                        idList.Add(i);
                    }
                }

                if (string.IsNullOrEmpty(vo_db.m_sCombinationHeroineId) == false)
                {
                    if (idList.Count == 2)
                    {
                        idList.Remove(idList.Last());
                    }

                    idList.Add(vo_db.m_sCombinationHeroineId);
                }

                // Every required ID must match the BaseID of a unit that is neither dead nor
                // temporarily dead. For fix combination voices the search runs over the given
                // units and excludes the speaker. Otherwise it runs over the temporary front row.
                // A line with no partner IDs leaves the array empty and is kept.
                bool[] resultList = new bool[idList.Count];

                foreach (var (value, index) in idList.Select((Value, Index) => (Value, Index)))
                {
                    if (string.IsNullOrEmpty(value) == false)
                    {

                        if (i_Category == Galvarex.Game.CGameVoice.Category.fix_combination_skill)
                        {
                            foreach (CAllyUnit j in i_Units)
                            {
                                if (j != null && j.m_Param.IsDead() == false
                                              && j.m_Param.IsDeadTmp() == false
                                              && mCharacter != j.m_Unit.m_Character
                                              && value == j.m_BaseID)
                                {
                                    resultList[index] = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (CAllyUnit j in CUnitManager.m_Instance.GetTmpFrontUnit())
                            {
                                if (j != null && j.m_Param.IsDead() == false
                                              && j.m_Param.IsDeadTmp() == false
                                              && value == j.m_BaseID)
                                {
                                    resultList[index] = true;
                                    break;
                                }
                            }
                        }
                        

                    }
                }

                if (resultList.Contains(false))
                {
                    // Removes every tuple for that voice row, including copies that came from
                    // other packs.
                    deleteList.AddRange(vo_data_list.FindAll(x => x.Item1==vo_db));
                }
            }

            foreach (var d in deleteList)
            {
                vo_data_list.Remove(d);
            }

            // When no line survives the filter, nothing is played.
            if (vo_data_list.Count == 0)
            {
                return;
            }
        #endregion
        
        //--ボイスカテゴリ毎でセリフの再生分岐
        if (i_Category == Galvarex.Game.CGameVoice.Category.battle_start)
        {
            (DCharacterVoiceData vo_db,string vo_id) result = Galvarex.Game.CGameVoice.GetPlayVoiceData(vo_data_list, mUnit.m_BattleStartVoice);  
            // Start and end voices choose from the filtered lines using the unit's stored start or
            // end list. Every other category passes an empty list. Nothing plays when no line is
            // returned.
            if (result.vo_db != null)
            {
                Galvarex.Game.CGameVoice.PlayVoiceID(mCharacter, result.vo_db.m_sID);
            }
        }
        else if (i_Category == Galvarex.Game.CGameVoice.Category.battle_end)
        {
            (DCharacterVoiceData vo_db,string vo_id) result = Galvarex.Game.CGameVoice.GetPlayVoiceData(vo_data_list, mUnit.m_BattleEndVoice);  
            if (result.vo_db != null)
            {
                Galvarex.Game.CGameVoice.PlayVoiceID(mCharacter, result.vo_db.m_sID);
            }        
        }
        else 
        {
            (DCharacterVoiceData vo_db,string vo_id) result = Galvarex.Game.CGameVoice.GetPlayVoiceData(vo_data_list, new List<(string,string,bool)>());  
            if (result.vo_db != null)
            {
                Galvarex.Game.CGameVoice.PlayVoiceID(mCharacter, result.vo_db.m_sID);
            }                   
        }
    }

        /// <summary>
        /// ボイスを再生する演出はここに集約されて、ボイスの停止条件が決まる
        /// i_FadeVoiceがtrueだったら m_StopVoiceHandle に登録される
        /// </summary>
        public long PlayVoice(AbstractUnit i_Unit, Galvarex.Game.CGameVoice.Category i_Category, bool i_FadeVoice = true)
        {
            // Throttles damage voices. If the same unit had a damage voice registered within six
            // frames, measured either way, this returns -1 without playing. Example: registered at
            // frame 100, a call at frame 104 returns -1 and one at frame 107 plays. The check
            // ignores whether that earlier voice is still playing.
            if (i_Category == Galvarex.Game.CGameVoice.Category.damage)
            {
                for (int i = 0; i < m_StopVoiceHandle.Count; ++i)
                {
                    if (m_StopVoiceHandle[i].m_Category == Galvarex.Game.CGameVoice.Category.damage)
                    {
                        if (m_StopVoiceHandle[i].m_Unit != i_Unit)
                        {
                            continue;
                        }

                        if (Mathf.Abs(Time.frameCount - m_StopVoiceHandle[i].m_Frame) <= 6)
                        {
                            return -1;
                        }
                    }
                }
            }

            // Among registered voices still playing, a damage voice of the same unit is stopped at
            // once. Every non-damage voice is faded over 0.3 seconds, whatever its unit. Damage
            // voices of other units keep playing.
            List<VoiceHandle> delHandle = new();
            for (int i = 0; i < m_StopVoiceHandle.Count; ++i)
            {
                if (!Galvarex.Game.CGameVoice.IsPlaying(m_StopVoiceHandle[i].m_Handle))
                {
                    continue;
                }

                if (m_StopVoiceHandle[i].m_Category == Galvarex.Game.CGameVoice.Category.damage)
                {
                    if (m_StopVoiceHandle[i].m_Unit == i_Unit)
                    {
                        Galvarex.Game.CGameVoice.Stop(m_StopVoiceHandle[i].m_Handle);
                        delHandle.Add(m_StopVoiceHandle[i]);
                    }
                }
                else
                {
                    Galvarex.Game.CGameVoice.FadeOut(m_StopVoiceHandle[i].m_Handle, 0.3f);
                    delHandle.Add(m_StopVoiceHandle[i]);
                }
            }

            // Removal happens after the scan so the list is not changed while it is being indexed.
            foreach (VoiceHandle i in delHandle)
            {
                m_StopVoiceHandle.Remove(i);
            }

            // The new voice is registered only when i_FadeVoice is set. It can then be stopped or
            // faded by the next call, and it counts for the damage throttle.
            long handle = i_Unit.PlayVoice(i_Category);
            if (i_FadeVoice)
            {
                var vh = new VoiceHandle();
                vh.m_Unit = i_Unit;
                vh.m_Category = i_Category;
                vh.m_Handle = handle;
                vh.m_Frame = Time.frameCount;
                m_StopVoiceHandle.Add(vh);
            }

            return handle;
        }

        /// <summary>
        /// 戦闘ログを出力する
        /// </summary>
        /// <param name="i_Mes">ログ出力メッセージ</param>
        /// <param name="i_Separate">ログ分割</param>
        public static void Log(object i_Mes, bool i_Separate = false)
        {
            CNetworkLog.Write("battlelog.start", $"{i_Mes}");
        }

        public static void OpenErrorDialog(string i_Message, bool i_BattleEnd = false)
        {
        }
    }

}
