/*
 * Shared battle model for allies and enemies. It holds parameters, IDs and a status-effect
 * manager, and wraps a Spine skeleton object with helpers for animation, effects, bone positions,
 * sorting order and layer changes. The Spine object is loaded either at once or in a coroutine.
 * Both paths attach a selectable collider, name the object, cache its SkeletonAnimation and
 * MeshRenderer, and move it to the BattleUnit layer. Each constructor starts a popup coroutine on
 * the battle instance, when one exists, which shows queued status effects one at a time. SetData
 * and SetStatusEffect restore saved state, and subclasses supply HP, damage, critical, knockback,
 * voice and scale logic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galvarex.Battle;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using Spine;
using Spine.Unity;
using static SelbeDex.UtDefine;
using UnityEngine;
using UnityEngine.Events;
using SelbeDex.Json;
using static Galvarex.Battle.UI.CBtlUiValue;
using EventType = Spine.EventType;
using FontType = Galvarex.Battle.UI.CBtlUiValue.FontType;

// キャラクター、敵共通キャラクターモデル。
namespace Galvarex.Unit
{
    /// <summary>
    /// Subclasses named in this file are CAllyUnit, CEnemyUnit and CHeroUnit. Each must implement
    /// the abstract HP, damage, critical, voice, knockback and SetScale members.
    /// </summary>
    public abstract class AbstractUnit
    {
        /// <summary>
        /// Nothing in this class assigns m_LoadState, so it stays None unless a subclass sets it
        /// through the protected setter.
        /// </summary>
        public enum LoadState
        {
            None,
            Loading,
            Success,
            Failed,
        };

        public enum ResourceType
        {
            Character,
            Enemy
        };

        /// <summary>
        /// Play falls back to this animation when the requested name is not in the skeleton data.
        /// For binary skeletons IsExistAnime always answers true, so the fallback never fires for
        /// them.
        /// </summary>
        public static readonly string EXCEPTION_ANIME_NAME = "atk_a";

        /// <summary>
        /// SetStatusEffect casts this to CAllyParam or CEnemyParam to reach skill lists. The step
        /// effects and status popups read m_Size from it, and _ShowHpDamageUI lowers its m_HpUI.
        /// </summary>
        public CCommonParam m_Param; //	パラメータ

        /// <summary>
        /// SetStatusEffect reads m_PassiveSkill from this for saved entries keyed "CFragmentSkill".
        /// </summary>
        public CFragmentParam m_FragmentParam; //	未送風符パラメータ

        /// <summary>
        /// LoadSpine and LoadSpineAsync also use this value as the spawned GameObject's name and
        /// pass it to the resource loader.
        /// </summary>
        public string m_ID { get; protected set; } = ""; // ユニークID (キャラクター、敵のインスタンスで一意になるように)

        public string m_BaseID { get; protected set; } = ""; // キャラクター、敵の種類のID ( CharacterID、EnemyID )

        public string m_AvatarBaseID { get; protected set; } = ""; // アバターのBaseID

        public string m_AvatarBoneID { get; protected set; } = ""; // アバターの差し替え先となるボーンID

        public string m_AvatarTexID { get; protected set; } = ""; // アバターのスプライトパックデータのID

        /// <summary>
        /// ChangeTexture divides the skeleton scale by this value when it restores scale, so it
        /// must not be zero.
        /// </summary>
        public float m_AvatarScale { get; protected set; } = 1.0f; // アバターの拡大率（アバターの差し替え用）

        public string m_EffectName { get; protected set; } = ""; // エフェクト名

        // アセットバンドルを使用した場合に、どのバンドルを使用したのかを記録する変数
        public int m_AssetBundleHandleCommon { get; protected set; } = -1;
        public LoadState m_LoadState { get; protected set; }

        public ResourceType m_ResourceType { get; protected set; }
        public Vector3 m_FrontPos { get; set; } //	入れ替え時の移動先

        public List<AbstractCommand> m_ReserveCmds { get; protected set; } // このキャラクターが実行する予約コマンド（時間経過とともに減少）

        /// <summary>
        /// The manager is created with this unit as its owner. IsActImpossible and
        /// IsActUnselectable query it for blocking states.
        /// </summary>
        public CStatusEffectManager m_StatusEffectMgr { get; private set; }

        /// <summary>
        /// Queue drained by UpdatePopupStatus. It always shows index 0 and removes that entry only
        /// after its display and wait have finished.
        /// </summary>
        private List<CStatusEffect> m_StatusEffectPopupList { get; set; } = new List<CStatusEffect>(); // ポップアップ表示対象の状態異常リスト

        public bool m_bDeadStarted { get; protected set; } //	死んだかどうか

        /// <summary>
        /// Null until a load succeeds or the second constructor supplies it. Dispose destroys it.
        /// </summary>
        public GameObject m_Spine { get; private set; } // Unityのオブジェクト

        public SkeletonAnimation m_SkeletonAnimation { get; private set; }

        public MeshRenderer m_MeshRenderer { get; private set; }

        /// <summary>
        /// Only AttachSelectable assigns this, and only while a battle instance exists, so it can
        /// stay null. Play, PlayAdd, Selectable and UnSelectable check it before use.
        /// </summary>
        public CSelectableSpine m_Selectable { get; private set; }

        public List<CSkillCommand.ActionResult> m_TakenActionResult = new(); // どのスキルを何回食らうか

        /// <summary>
        /// Takes only the ID. The Spine object comes later through LoadSpine or LoadSpineAsync. The
        /// popup coroutine starts only if CBattle.m_Instance exists, and it ends once that instance
        /// is gone.
        /// </summary>
        public AbstractUnit(string i_ID)
        {
            m_ReserveCmds = new List<AbstractCommand>();
            m_ID = i_ID;
            m_StatusEffectMgr = new CStatusEffectManager(this);

            CBattle.m_Instance?.StartCoroutine(UpdatePopupStatus());
        }

        /// <summary>
        /// Wraps an object that has already been created and caches its components.
        /// AttachSelectable is not called here, so no MeshCollider or CSelectableSpine is added and
        /// m_Selectable stays null.
        /// </summary>
        public AbstractUnit(string i_ID, GameObject i_Spine)
        {
            m_ID = i_ID;
            m_BaseID = "";
            m_Spine = i_Spine;
            m_SkeletonAnimation = m_Spine.GetComponent<SkeletonAnimation>();
            m_MeshRenderer = m_Spine.GetComponent<MeshRenderer>();
            m_StatusEffectMgr = new CStatusEffectManager(this);

            CBattle.m_Instance?.StartCoroutine(UpdatePopupStatus());
        }

        ~AbstractUnit()
        {
        }

        // JSONファイルからデータを設定
        public void SetData(JsonNode i_Json)
        {
            m_ID = i_Json["ID"].GetString();

            // An empty ID ends the method before BaseID is read. m_BaseID then keeps whatever
            // value it had, for example "" from construction.
            if (m_ID == "")
            {
                return;
            }

            m_BaseID = i_Json["BaseID"].GetString();
        }

        // JSONファイルから状態異常を設定
        public void SetStatusEffect(JsonNode i_Json)
        {
            // Each node holds one saved status effect. It names the unit that owns the causing
            // skill, the skill slot, the effect index, the child depth, an attach flag and the
            // saved context values. The effect is re-granted to this unit and then overwritten
            // with those values.
            foreach (JsonNode node in i_Json)
            {
                AbstractUnit unit = null;

                // 状態異常を与えるスキルを所持しているユニットを取得

                if (node.KeyIsValid("CAllyUnit"))
                {
                    // Allies are found by index into m_AllyUnits. The "as" cast yields null when
                    // that slot holds something other than a CAllyUnit.
                    int idx = node["CAllyUnit"].GetInt();
                    unit = CUnitManager.m_Instance.m_AllyUnits[idx] as CAllyUnit;
                }
                else if (node.KeyIsValid("CEnemyUnit"))
                {
                    // Enemies are found by their unique ID rather than by index.
                    string id = node["CEnemyUnit"].GetString();
                    unit = CUnitManager.m_Instance.GetEnemyUnit(id);
                }

                AbstractSkillParam skill_param = null;

                if (node.KeyIsValid("CActiveSkill"))
                {
                    int idx = node["CActiveSkill"].GetInt();

                    // Ally params store active skills directly. Enemy params wrap each skill in an
                    // entry whose m_SkillParam holds it, so the two branches read the lists
                    // differently.
                    if (unit.m_Param is CAllyParam)
                    {
                        skill_param = (unit.m_Param as CAllyParam)!.m_ActiveSkill[idx];
                    }
                    else if (unit.m_Param is CEnemyParam)
                    {
                        skill_param = (unit.m_Param as CEnemyParam)!.m_ActiveSkill[idx].m_SkillParam;
                    }
                }
                else if (node.KeyIsValid("CSupportSkill"))
                {
                    int idx = node["CSupportSkill"].GetInt();

                    if (unit.m_Param is CAllyParam)
                    {
                        skill_param = (unit.m_Param as CAllyParam)!.m_SupportSkill[idx];
                    }
                    else if (unit.m_Param is CEnemyParam)
                    {
                        skill_param = (unit.m_Param as CEnemyParam)!.m_SupportSkill[idx].m_SkillParam;
                    }
                }
                else if (node.KeyIsValid("CSpecialSkill"))
                {
                    // The special skill is a single field rather than a list, so this key needs no
                    // index.
                    CAllyParam ally = unit.m_Param as CAllyParam;
                    CEnemyParam enemy = unit.m_Param as CEnemyParam;
                    if (ally != null)
                    {
                        skill_param = ally!.m_SpecialSkill;
                    }
                    else if (enemy != null)
                    {
                        skill_param = enemy!.m_SpecialSkill;
                    }
                }
                else if (node.KeyIsValid("CCombinationSkill"))
                {
                }
                else if (node.KeyIsValid("CRotationSkill"))
                {
                    // Rotation skills are read only through CAllyParam.
                    skill_param = (unit.m_Param as CAllyParam)!.m_RotationSkill;
                }
                else if (node.KeyIsValid("CPassiveSkill"))
                {
                    int idx = node["CPassiveSkill"].GetInt();
                    // Passive skills sit on the common param, so this works for both allies and
                    // enemies.
                    skill_param = unit.m_Param.m_PassiveSkill[idx];
                }
                else if (node.KeyIsValid("CFragmentSkill"))
                {
                    int idx = node["CFragmentSkill"].GetInt();
                    skill_param = unit.m_FragmentParam.m_PassiveSkill[idx];
                }
                else if (node.KeyIsValid("PopSkill"))
                {
                    skill_param = (unit.m_Param as CEnemyParam)!.m_PopSkill.m_Skill;
                }
                else if (node.KeyIsValid("SouvenirSkill"))
                {
                    skill_param = (unit.m_Param as CEnemyParam)!.m_SouvenirSkill;
                }
                else if (node.KeyIsValid("CHeroSkill"))
                {
                    int idx = node["CHeroSkill"].GetInt();
                    // Hero skills are read from the battle instance, not from the owning unit
                    // found above.
                    skill_param = Galvarex.Battle.CBattle.m_Instance.m_HeroSkillParam[idx];
                }

                // 状態異常を生成するスキルエフェクトを取得
                if (skill_param != null)
                {
                    CSkillEffect skill_effect = null;

                    int effect_idx = node["CSkillEffect"].GetInt();
                    int child_idx = node["CSkillEffectChildIdx"].GetInt();
                    bool attach_effect = node["AttachEffect"].GetBool();

                    // The effect is reached by taking m_Effects[effect_idx] and following m_Child
                    // child_idx times. For example, child_idx 2 yields
                    // m_Effects[i].m_SkillEffect.m_Child.m_Child, and child_idx 0 uses the top
                    // effect itself.
                    skill_effect = skill_param.m_Effects[effect_idx].m_SkillEffect;
                    for (int i = 0; i < child_idx; ++i)
                    {
                        skill_effect = skill_effect.m_Child;
                    }

                    if (attach_effect)
                    {
                        // The attach flag applies after the child walk, so it picks the attached
                        // effect of the child that was reached.
                        skill_effect = skill_effect.m_AttachSkillEffect;
                    }

                    List<CStatusEffect> status_eff_list = new List<CStatusEffect>();
                    // Grants a new status effect to this unit with AddParam.ForceGrant and returns
                    // it through status_eff. The values that follow overwrite what the grant
                    // produced.
                    skill_effect.ApplySkillEffect(out CStatusEffect status_eff, status_eff_list, false, this, CSkillEffect.AddParam.ForceGrant, true);

                    // 保存したパラメータを再セット
                    status_eff.SetValue(node["ContextValue"].GetDouble());
                    // ContextRate is optional and is applied only when present. ContextValue,
                    // ContextActNum, ContextTime and ActiveState are read unconditionally.
                    if (node.KeyIsValid("ContextRate"))
                    {
                        status_eff.SetRate(node["ContextRate"].GetDouble());
                    }

                    status_eff.SetActNum(node["ContextActNum"].GetInt());
                    status_eff.SetTime(node["ContextTime"].GetInt());
                    // The state is parsed by enum name. If parsing fails, the state set during
                    // ApplySkillEffect stays.
                    if (CStatusEffect.ActiveState.TryParse(node["ActiveState"].GetString(), out CStatusEffect.ActiveState state))
                    {
                        status_eff.m_ActiveState = state;
                    }
                }
            }
        }

        private void AttachSelectable()
        {
            // With no battle instance, nothing is attached and m_Selectable stays null, so the
            // unit cannot be selected.
            if (CBattle.m_Instance == null)
            {
                return;
            }

            // The MeshCollider is added before CSelectableSpine. EnableCollider and
            // DisableCollider later look up this collider.
            m_Spine.AddComponent<MeshCollider>();
            m_Selectable = m_Spine.AddComponent<CSelectableSpine>();
            m_Selectable.SetData(this, CBattle.m_Instance.m_BtlMap.GetCamera());
            m_Selectable.AddOnLongPress(new UnityAction(() =>
            {
                // Long press and click share the same guard list. Input counts only in the player
                // command state, with neither the info task nor the option task running and no
                // skill or hero-skill confirm window open.
                if (CBattle.m_Instance.m_PvESequence.m_State is not PlayerCommandState)
                    return; // プレイヤーのコマンド入力状態のみ

                if (SelbeDex.CScene.IsExist("BtlPlayerInfoTask"))
                    return; // 既に別キャラクターのプレイヤー情報が表示中

                if (SelbeDex.CScene.IsExist("BtlOptionTask"))
                    return; // オプションが開かれている

                if (CBattleUI.m_Instance.m_SkillChoiceWindow != null)
                    return; // ウインドウ表示時

                if (CBattleUI.m_Instance.m_SkillConfirmWindow != null)
                    return; // ウインドウ表示時

                if (CBattleUI.m_Instance.m_BtlUiHeroSkillButton != null && CBattleUI.m_Instance.m_BtlUiHeroSkillButton.IsOpenConfirmWindow())
                    return; // ウインドウ表示時

                // Builds the unit list for the info screen in rotation, starting at this unit and
                // wrapping around. With 4 allies and this one at index 2, the order is 2, 3, 0, 1,
                // and slots that are not CAllyUnit are skipped.
                CBtlPlayerInfo.SetUnit func = delegate
                {
                    List<AbstractUnit> list = new List<AbstractUnit>();

                    switch (this)
                    {
                        case CAllyUnit:
                            {
                                var list1 = CUnitManager.m_Instance.m_AllyUnits;
                                int list1_num = list1.Count;
                                int start_idx = list1.IndexOf(this as CAllyUnit);
                                for (int i = 0; i < list1_num; ++i)
                                {
                                    if (list1[start_idx] is CAllyUnit)
                                    {
                                        list.Add(list1[start_idx]);
                                    }

                                    start_idx += 1;
                                    start_idx %= list1_num;
                                }

                                break;
                            }
                        case CEnemyUnit:
                            {
                                // Enemies rotate through the front enemy list the same way, and
                                // null slots are skipped.
                                var list1 = CUnitManager.m_Instance.m_FrontEnemyUnits;
                                int list1_num = list1.Count;
                                int start_idx = list1.IndexOf(this as CEnemyUnit);
                                for (int i = 0; i < list1_num; ++i)
                                {
                                    if (list1[start_idx] != null)
                                    {
                                        list.Add(list1[start_idx]);
                                    }

                                    start_idx += 1;
                                    start_idx %= list1_num;
                                }

                                break;
                            }
                    }

                    return list;
                };

                CSound.PlaySE(10004);
                // Opens the player info task and hands over the list builder through the static
                // m_SetUnitCallBack.
                SelbeDex.CScene.AddTask("BtlPlayerInfoTask");
                CBtlPlayerInfo.m_SetUnitCallBack = func;
            }));
            m_Selectable.AddOnClick(new UnityAction(() =>
            {
                if (CBattle.m_Instance.m_PvESequence.m_State is not PlayerCommandState)
                    return; // プレイヤーのコマンド入力状態のみ

                if (SelbeDex.CScene.IsExist("BtlPlayerInfoTask"))
                    return; // 既に別キャラクターのプレイヤー情報が表示中

                if (SelbeDex.CScene.IsExist("BtlOptionTask"))
                    return; // オプションが開かれている

                if (CBattleUI.m_Instance.m_SkillChoiceWindow != null)
                    return; // ウインドウ表示時

                if (CBattleUI.m_Instance.m_SkillConfirmWindow != null)
                    return; // ウインドウ表示時

                if (CBattleUI.m_Instance.m_BtlUiHeroSkillButton != null && CBattleUI.m_Instance.m_BtlUiHeroSkillButton.IsOpenConfirmWindow())
                    return; // ウインドウ表示時

                // The target marker moves to this unit on every accepted click, whether or not the
                // target select window is open.
                CTarget.SetTargetMarker(this);

                if (CBattleUI.m_Instance.m_TargetSelectWindow)
                {
                    // When the window is open, the unit becomes the target only if
                    // ShowSelectNgFixedTarget returns false and the selection mode is
                    // SingleEnemyFront or SingleAllyAndEnemy. Only then does the confirm sound
                    // play.
                    if (!CBtlUiTargetSelect.m_Instance.ShowSelectNgFixedTarget(this))
                    {
                        if (CBtlUiTargetSelect.m_Instance.GetNowSelectMode() == CBtlUiTargetSelect.SelectMode.SingleEnemyFront || CBtlUiTargetSelect.m_Instance.GetNowSelectMode() == CBtlUiTargetSelect.SelectMode.SingleAllyAndEnemy)
                        {
                            CBtlUiTargetSelect.m_Instance.SetTarget(this);
                            CSound.PlaySE(10002);
                        }
                    }
                }

                // The tutorial click callback fires once and is then cleared, so later clicks do
                // not trigger it.
                CBattleTutorial.m_Instance.m_SpineClickCB?.Invoke();
                CBattleTutorial.m_Instance.m_SpineClickCB = null;
            }));
        }

        /// <summary>
        /// Returns false, with m_Spine null, if the prefab fails to load. On success the object is
        /// set up the same way as in LoadSpineAsync, and the method returns true.
        /// </summary>
        protected bool LoadSpine(string i_Path, Transform i_Parent, EAssetBundleType i_Type = EAssetBundleType.Character)
        {
            m_Spine = SelbeDex.CResource.LoadPrefab(i_Path, m_ID, i_Parent, i_Type);
            if (m_Spine == null)
            {
                return false;
            }
            AttachSelectable();

            m_Spine.name = m_ID;

            m_SkeletonAnimation = m_Spine.GetComponent<SkeletonAnimation>();
            m_MeshRenderer = m_Spine.GetComponent<MeshRenderer>();

            // バイナリかJSONか識別
            if (string.IsNullOrEmpty(m_SkeletonAnimation.SkeletonDataAsset.skeletonJSON.text))
            {
                CBattle.Log($"[Spineフォーマット]バイナリ {i_Path}");
            }
            else
            {
                CBattle.Log($"[Spineフォーマット]Json {i_Path}");
            }

            // BattleUnitレイヤーに割り当てる
            int layer = LayerMask.NameToLayer("BattleUnit");
            // Hidden and Show switch between the Default and BattleUnit layers. UpdatePopupStatus
            // shows popups only while the object is on BattleUnit or SpecialSkill.
            m_Spine.SetLayer(layer);

            GameObject sphere_root = new GameObject { name = "SphereRoot" };
            sphere_root.transform.SetParent(m_Spine.transform);
            return true;
        }

        /// <summary>
        /// Polls IsDone every frame until the load finishes. There is no return value, so callers
        /// must check m_Spine afterwards. A failed load ends the coroutine with m_Spine null and no
        /// selectable attached.
        /// </summary>
        protected IEnumerator LoadSpineAsync(string i_Path, Transform i_Parent, EAssetBundleType i_Type = EAssetBundleType.Character)
        {
            var resource = SelbeDex.CResource.LoadAsync(i_Path, i_Type, "");

            // ロード待機
            yield return new WaitWhile(() => !resource.IsDone());

            // ロードしたプレハブを取得
            m_Spine = resource.LoadPrefab(m_ID, i_Parent);
            if (m_Spine == null)
            {
                yield break;
            }
            AttachSelectable();

            m_Spine.name = m_ID;

            m_SkeletonAnimation = m_Spine.GetComponent<SkeletonAnimation>();
            m_MeshRenderer = m_Spine.GetComponent<MeshRenderer>();

            // バイナリかJSONか識別
            if (string.IsNullOrEmpty(m_SkeletonAnimation.SkeletonDataAsset.skeletonJSON.text))
            {
                CBattle.Log($"[Spineフォーマット]バイナリ {i_Path}");
            }
            else
            {
                CBattle.Log($"[Spineフォーマット]Json {i_Path}");
            }

            // BattleUnitレイヤーに割り当てる
            int layer = LayerMask.NameToLayer("BattleUnit");
            m_Spine.SetLayer(layer);

            GameObject sphere_root = new GameObject { name = "SphereRoot" };
            sphere_root.transform.SetParent(m_Spine.transform);
        }

        /// <summary>
        /// Finds the "shadow/root" child and sets the _ColorInterpolation1 alpha of each of its
        /// children to half the input. For example, 1.0 gives 0.5 and 0.4 gives 0.2. Units without
        /// that child are left unchanged.
        /// </summary>
        public virtual void SetShadowAlpha(float i_Alpha)
        {
            Transform shadow_trans = m_Spine.transform.Find("shadow/root");
            if (shadow_trans == null)
            {
                return;
            }

            for (int i = 0; i < shadow_trans.childCount; ++i)
            {
                MeshRenderer renderer = shadow_trans.GetChild(i).GetComponent<MeshRenderer>();
                Color col = renderer.material.GetColor("_ColorInterpolation1");
                col.a = i_Alpha * 0.5f;
                renderer.material.SetColor("_ColorInterpolation1", col);
            }
        }

        public void PlayKnockback()
        {
            // Runs the subclass coroutine on the battle instance, so a battle must exist when this
            // is called.
            CBattle.m_Instance.StartCoroutine(_PlayKnockback());
        }

        protected abstract IEnumerator _PlayKnockback();

        public abstract long PlayVoice(CGameVoice.Category i_Category);

        public abstract void AddHp(long i_Val);

        public abstract long GetHp();

        public abstract void ShowHpDamageUI(long i_Val, bool i_bCritical, BattleDefine.AtkCategory i_AtkCat, BattleDefine.HitType i_HitType = BattleDefine.HitType.Hit, bool i_bSmash = false, bool i_Visible = true);

        public abstract void ShowHpHealUI(long i_Val, bool i_bCritical = false, BattleDefine.HitType i_HitType = BattleDefine.HitType.Hit, bool i_Visible = true);

        public abstract void EntryActDead(bool i_bSmash = false);

        public abstract long GetPhyDamage(CHitContext i_Context);

        public abstract long GetSpeDamage(CHitContext i_Context);

        public abstract long GetMultipleDamage(CHitContext i_Context);

        public abstract float GetCriticalInceidence(bool i_ActOnly, out float o_Status, out float o_Passive, out float o_Personal);

        public abstract bool CheckCritical(AbstractUnit i_Target);

        /// <summary>
        /// Replaces whatever is playing on track 0. The start time is a fraction of the animation's
        /// end, so i_StartTime 0.5 with AnimationEnd 2.0 gives a TrackTime of 1.0. Names the
        /// skeleton lacks are swapped for EXCEPTION_ANIME_NAME.
        /// </summary>
        public void Play(string i_Name, bool i_Loop = true, float i_StartTime = 0.0f) // アニメーション再生
        {
            if (m_SkeletonAnimation == null)
                return;

            if (!IsExistAnime(i_Name))
            {
                i_Name = EXCEPTION_ANIME_NAME;
            }

            if (m_SkeletonAnimation.state == null)
                return;
            TrackEntry track_entry = m_SkeletonAnimation.state.SetAnimation(0, i_Name, i_Loop);
            track_entry.TrackTime = i_StartTime * track_entry.AnimationEnd;

            // Starting idle_a tells the selectable component to refresh its collider, so the hit
            // shape follows the idle pose.
            if (i_Name is "idle_a") // 選択用の当たり判定更新を有効に
            {
                if (m_Selectable != null)
                {
                    m_Selectable.m_UpdateCollider = true;
                }
            }
        }

        public void PlayAdd(string i_Name, bool i_Loop = true) // アニメーション再生
        {
            if (m_SkeletonAnimation == null)
                return;
            if (m_SkeletonAnimation.state == null)
                return;
            // Queues the animation after the current entry on track 0 with no delay. Unlike Play,
            // it does no fallback for unknown names.
            TrackEntry track_entry = m_SkeletonAnimation.state.AddAnimation(0, i_Name, i_Loop, 0.0f);

            if (i_Name is "idle_a") // 選択用の当たり判定更新を有効に
            {
                // The collider refresh is deferred to the entry's Start event, so it happens when
                // idle_a actually begins rather than when it is queued.
                track_entry.Start += entry =>
                {
                    if (m_Selectable != null)
                    {
                        m_Selectable.m_UpdateCollider = true;
                    }
                };
            }
        }

        public bool IsPlay(string i_Name)
        {
            if (m_SkeletonAnimation == null)
                return false;

            if (m_SkeletonAnimation.state == null)
                return false;

            // Compares each track entry's string form with the name. The first match decides the
            // result: true while that entry has not completed. If nothing matches, the result is
            // false.
            foreach (TrackEntry track_entry in m_SkeletonAnimation.state.Tracks)
            {
                if (track_entry.ToString() == i_Name)
                {
                    return !track_entry.IsComplete;
                }
            }

            return false;
        }

        public void Pause()
        {
            if (m_SkeletonAnimation == null)
                return;

            // Pausing means a time scale of 0, which is the exact value IsPause tests for.
            SetSpeed(0.0f);
        }

        public bool IsPause()
        {
            if (m_SkeletonAnimation == null)
                return false;

            return m_SkeletonAnimation.timeScale == 0.0f;
        }

        public void Resume()
        {
            if (m_SkeletonAnimation == null)
                return;

            if (!IsPause())
                return;
            // Resume restores the global battle speed, not the speed the unit had before pausing.
            // For example, SetSpeed(0.5) then Pause then Resume leaves the speed at
            // CBattle.m_BtlSpeed.
            SetSpeed(CBattle.m_BtlSpeed);
        }

        public void SetSpeed(float i_Speed)
        {
            if (m_SkeletonAnimation == null)
                return;

            m_SkeletonAnimation.timeScale = i_Speed;
        }

        public bool IsExistAnime(string i_Name)
        {
            if (m_SkeletonAnimation == null)
                return false;

            // Binary skeletons skip the lookup and report every name as present.
            if (string.IsNullOrEmpty(m_SkeletonAnimation.SkeletonDataAsset.skeletonJSON.text))
            {
                return true;
            }

            return m_SkeletonAnimation.SkeletonDataAsset.GetSkeletonData(false).FindAnimation(i_Name) != null;
        }

        public Spine.Event[] GetAnimationEvent(string i_AnimeName)
        {
            if (string.IsNullOrEmpty(i_AnimeName))
            {
                return Array.Empty<Spine.Event>();
            }

            // Returns the events of the first EventTimeline found in the animation, or an empty
            // array if there is none or the name is empty.
            foreach (var timeline in m_SkeletonAnimation.SkeletonDataAsset.GetSkeletonData(false).FindAnimation(i_AnimeName).Timelines)
            {
                if (timeline is EventTimeline eventTimeLine)
                {
                    return eventTimeLine.Events;
                }
            }

            return Array.Empty<Spine.Event>();
        }

        public int GetAnimationEventCount(string i_AnimeName, string i_EventName)
        {
            if (string.IsNullOrEmpty(i_AnimeName))
            {
                return 0;
            }

            if (string.IsNullOrEmpty(i_EventName))
            {
                return 0;
            }

            int count = 0;
            // Counts events across all event timelines whose data name equals i_EventName. For
            // example, an animation with three "Hit" events and one other event returns 3.
            foreach (var timeline in m_SkeletonAnimation.SkeletonDataAsset.GetSkeletonData(false).FindAnimation(i_AnimeName).Timelines)
            {
                if (timeline is EventTimeline eventTimeLine)
                {
                    foreach (var animation_event in eventTimeLine.Events)
                    {
                        if (animation_event.Data.Name != i_EventName)
                        {
                            continue;
                        }

                        count++;
                    }
                }
            }

            return count;
        }

        public bool CheckHitEvent(string i_AnimationName)
        {
            // Binary skeletons are treated as having a hit event without checking their data.
            if (string.IsNullOrEmpty(m_SkeletonAnimation.SkeletonDataAsset.skeletonJSON.text))
            {
                return true;
            }

            return GetAnimationEventCount(i_AnimationName, "Hit") > 0;
        }

        public void Dispose()
        {
            if (m_Spine != null)
            {
                // Unity's Destroy removes the object at the end of the frame. The m_Spine field
                // still holds the reference afterwards. OnDispose is a hook for subclasses and
                // runs after the destroy request.
                GameObject.Destroy(m_Spine);
            }

            OnDispose();
        }

        public virtual void OnDispose()
        {
        }

        /// <summary>
        /// Returns false, with nothing changed, when there is no skeleton or the atlas fails to
        /// load. Otherwise it records the current animation, loop flag, time scale and skeleton
        /// scale before rebuilding, because the rebuild resets them.
        /// </summary>
        protected bool ChangeTexture(string i_Path, EAssetBundleType i_Type)
        {
            if (m_SkeletonAnimation == null)
            {
                return false;
            }

            AtlasAssetBase newAtlas = SelbeDex.CResource.Load<AtlasAssetBase>(i_Path, i_Type);
            if (newAtlas == null)
            {
                return false;
            }

            string cur_anim_name = m_SkeletonAnimation.AnimationName;
            bool loop = m_SkeletonAnimation.loop;
            float time_scale = m_SkeletonAnimation.state.TimeScale;
            Vector2 skel_scale = new Vector2(m_SkeletonAnimation.skeleton.ScaleX, m_SkeletonAnimation.skeleton.ScaleY);

            // The old atlases and skeleton data are cleared and rebuilt before the asset itself is
            // replaced.
            foreach (var atlas in m_SkeletonAnimation.skeletonDataAsset.atlasAssets)
            {
                atlas.Clear();
            }

            m_SkeletonAnimation.skeletonDataAsset.Clear();
            m_SkeletonAnimation.skeletonDataAsset.GetSkeletonData(true);
            m_SkeletonAnimation.Initialize(true);

            newAtlas.Clear();
            newAtlas.GetAtlas();

            // SkeletonDataAssetのアトラスを新しいアトラスに差し替え
            m_SkeletonAnimation.skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(m_SkeletonAnimation.skeletonDataAsset.skeletonJSON, newAtlas, true, 0.01f);
            m_SkeletonAnimation.Initialize(true);

            // アニメーション状態を復元
            if (!string.IsNullOrEmpty(cur_anim_name))
            {
                // The animation restarts from its beginning, because Play is called with no start
                // time.
                Play(cur_anim_name, loop);
                m_SkeletonAnimation.state.TimeScale = time_scale;
            }

            // スケールを復元
            SetScale(skel_scale.x / m_AvatarScale, skel_scale.y / m_AvatarScale);
            return true;
        }

        public abstract void SetScale(float i_X, float i_Y);

        /// <summary>
        /// Spawns the named effect under the Spine object with the same sorting order, on the given
        /// layer, with the given scale and rotation. It returns the effect only when the bone name
        /// is found, and null in every other case.
        /// </summary>
        public virtual GameObject PlayEffect(string i_EffName, string i_BoneName, Vector3 i_Scale, Vector3 i_Rotation, float i_Speed, string i_LayerName = "BattleUnit")
        {
            if (m_SkeletonAnimation == null)
            {
                return null;
            }

            if (i_EffName == "")
            {
                return null;
            }

            MeshRenderer mesh_rendrer = m_Spine.GetComponent<MeshRenderer>();
            GameObject effect = CEffect.Play(i_EffName, m_Spine.transform, mesh_rendrer.sortingOrder, i_Speed, i_LayerName);

            if (effect == null)
            {
                return null;
            }

            int layer = LayerMask.NameToLayer(i_LayerName);
            effect.SetLayer(layer);
            effect.transform.localScale = i_Scale;
            effect.transform.rotation = Quaternion.Euler(i_Rotation);

            // The offset uses the bone's setup-pose X and Y times the skeleton scale, so it
            // ignores the current animation pose. For example, bone X 0.5 with ScaleX -1 shifts x
            // by -0.5.
            foreach (BoneData bone in m_SkeletonAnimation.skeletonDataAsset.GetSkeletonData(false).Bones)
            {
                if (bone.Name == i_BoneName)
                {
                    Vector3 pos = effect.transform.position;
                    pos.x += bone.X * m_SkeletonAnimation.skeleton.ScaleX;
                    pos.y += bone.Y * m_SkeletonAnimation.skeleton.ScaleY;
                    effect.transform.position = pos;
                    return effect;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the spine root position plus the bone's setup offset times the skeleton scale.
        /// With no skeleton or no bone of that name, it returns false and a zero vector.
        /// </summary>
        public virtual bool GetBonePosition(string i_BoneName, out Vector3 o_Position)
        {
            o_Position = new Vector3();
            if (m_SkeletonAnimation == null)
            {
                return false;
            }

            foreach (BoneData bone in m_SkeletonAnimation.skeletonDataAsset.GetSkeletonData(false).Bones)
            {
                if (bone.Name == i_BoneName)
                {
                    o_Position = m_Spine.transform.position;
                    o_Position.x += bone.X * m_SkeletonAnimation.skeleton.ScaleX;
                    o_Position.y += bone.Y * m_SkeletonAnimation.skeleton.ScaleY;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Static form for a bare SkeletonAnimation. It returns a zero vector both when the
        /// animation is null and when the bone is missing, so the two cases look the same to the
        /// caller.
        /// </summary>
        public static Vector3 GetBonePosition(SkeletonAnimation i_SkeletonAnimation, string i_BoneName)
        {
            if (i_SkeletonAnimation == null)
            {
                return new Vector3();
            }

            Vector3 pos = new Vector3();
            foreach (BoneData bone in i_SkeletonAnimation.skeletonDataAsset.GetSkeletonData(false).Bones)
            {
                if (bone.Name == i_BoneName)
                {
                    pos = i_SkeletonAnimation.transform.position;
                    pos.x += bone.X * i_SkeletonAnimation.skeleton.ScaleX;
                    pos.y += bone.Y * i_SkeletonAnimation.skeleton.ScaleY;
                    return pos;
                }
            }
            return pos;
        }

        public CCommonParam GetParam()
        {
            return m_Param;
        }

        // HPの数值描画
        protected void _ShowHpDamageUI(long i_Val, bool i_bCritical, BattleDefine.AtkCategory i_AtkCat, BattleDefine.HitType i_HitType = BattleDefine.HitType.Hit, bool i_bSmash = false, bool i_Visible = true)
        {
            long value = i_Val;
            NumType type = NumType.Physical;
            FontType font_type = FontType.None;
            string special_text = "";
            switch (i_AtkCat)
            {
                case BattleDefine.AtkCategory.Physical:
                    type = NumType.Physical;
                    break;
                case BattleDefine.AtkCategory.Special:
                    type = NumType.Special;
                    break;
                case BattleDefine.AtkCategory.Multiple:
                    type = NumType.Multiple;
                    break;
            }

            switch (i_HitType)
            {
                case BattleDefine.HitType.Weak:
                    special_text = DSystemMessage.GetMessage("M0008_12");
                    font_type = FontType.Weak;
                    break;
                case BattleDefine.HitType.Resist:
                    special_text = DSystemMessage.GetMessage("M0008_13");
                    font_type = FontType.DeBuff;
                    break;
                case BattleDefine.HitType.Miss:
                    type = NumType.None;
                    special_text = DSystemMessage.GetMessage("M0008_08");
                    font_type = FontType.Resist;
                    break;
                case BattleDefine.HitType.Avoidance:
                    type = NumType.None;
                    special_text = DSystemMessage.GetMessage("M0008_14");
                    font_type = FontType.Resist;
                    break;
                case BattleDefine.HitType.Invincible:
                    type = NumType.None;
                    special_text = DSystemMessage.GetMessage("M0008_15");
                    font_type = FontType.Resist;
                    break;
            }

            // The display HP drops by the value passed even when i_Visible is false, and it is
            // clamped at zero. For example, m_HpUI 100 with value 150 becomes 0.
            m_Param.m_HpUI -= value;

            if (m_Param.m_HpUI < 0)
            {
                m_Param.m_HpUI = 0;
            }

            if (i_Visible)
            {
                CBattleUI.m_Instance.CreateDamageValueUI(this, value, type, special_text, font_type, i_bCritical, i_bSmash);
            }
        }

        /// <summary>
        /// Sets the renderer's sorting order and passes the same order and the battle speed to each
        /// direct child through CEffect.SetParticleSystemInfo, so attached effects keep drawing
        /// above or below the body consistently.
        /// </summary>
        public void SetSortingOrder(int i_Order)
        {
            if (m_Spine == null)
            {
                return;
            }

            MeshRenderer mesh_rendrer = m_Spine.GetComponent<MeshRenderer>();
            mesh_rendrer.sortingOrder = i_Order;

            for (int j = 0; j < m_Spine.transform.childCount; ++j)
            {
                CEffect.SetParticleSystemInfo(m_Spine.transform.GetChild(j).gameObject, i_Order, CBattle.m_BtlSpeed);
            }
        }

        /// <summary>
        /// Same as the instance method, but for any object, and it also returns early when the
        /// object has no MeshRenderer.
        /// </summary>
        public static void SetSortingOrder(GameObject i_SpineObj, int i_Order)
        {
            if (i_SpineObj == null)
            {
                return;
            }

            MeshRenderer mesh_rendrer = i_SpineObj.GetComponent<MeshRenderer>();
            if (mesh_rendrer == null)
            {
                return;
            }

            mesh_rendrer.sortingOrder = i_Order;

            for (int j = 0; j < i_SpineObj.transform.childCount; ++j)
            {
                CEffect.SetParticleSystemInfo(i_SpineObj.transform.GetChild(j).gameObject, i_Order, CBattle.m_BtlSpeed);
            }
        }

        /// <summary>
        /// Plays no effect when the Spine object is missing or inactive, or when the unit is size
        /// LL. Size L gets a 1.2 times scale. The effect goes into the VFX pool when a battle
        /// exists and has no parent otherwise. It is placed at the spine position and plays a
        /// sound.
        /// </summary>
        public GameObject PlayStepJumpEffect(float i_Speed)
        {
            if (m_Spine == null)
            {
                return null;
            }

            if (!m_Spine.gameObject.activeInHierarchy || !m_Spine.activeSelf)
            {
                return null;
            }
            if (m_Param.m_Size == BattleDefine.UnitSize.LL) return null;

            Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
            if (m_Param.m_Size == BattleDefine.UnitSize.L)
            {
                scale *= 1.2f;
            }

            Transform parent = null;
            if (CBattle.m_Instance)
            {
                parent = CBattle.m_Instance.GetVFXPool();
            }
            GameObject effect = CEffect.Play("com_step_smoke01", parent, m_Spine.GetComponent<MeshRenderer>().sortingOrder, i_Speed, "BattleUnit");
            effect.transform.position = m_Spine.transform.position;
            effect.transform.localScale = Vector3.Scale(effect.transform.localScale, scale);

            CSound.PlaySE(20010);

            return effect;
        }

        /// <summary>
        /// Same rules as PlayStepJumpEffect with the landing smoke effect, and no sound.
        /// </summary>
        public GameObject PlayStepLandingEffect(float i_Speed)
        {
            if (m_Spine == null)
            {
                return null;
            }

            if (!m_Spine.gameObject.activeInHierarchy || !m_Spine.activeSelf)
            {
                return null;
            }
            if (m_Param.m_Size == BattleDefine.UnitSize.LL) return null;

            Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
            if (m_Param.m_Size == BattleDefine.UnitSize.L)
            {
                scale *= 1.2f;
            }

            Transform parent = null;
            if (CBattle.m_Instance)
            {
                parent = CBattle.m_Instance.GetVFXPool();
            }
            GameObject effect = CEffect.Play("com_step_smoke02", parent, m_Spine.GetComponent<MeshRenderer>().sortingOrder, i_Speed, "BattleUnit");
            effect.transform.position = m_Spine.transform.position;
            effect.transform.localScale = Vector3.Scale(effect.transform.localScale, scale);

            return effect;
        }

        /// <summary>
        /// Runs every frame until the battle instance is gone. A camera must exist before anything
        /// is shown. The map camera is the default, and a running special skill's camera overrides
        /// it. If that camera is null, the code falls back to the map camera.
        /// </summary>
        protected virtual IEnumerator UpdatePopupStatus()
        {
            int layer_btl_unit = LayerMask.NameToLayer("BattleUnit");
            int layer_spskl = LayerMask.NameToLayer("SpecialSkill");

            List<GameObject> eff_objs = new List<GameObject>();

            while (true)
            {
                if (CBattle.m_Instance == null) yield break;

                Camera camera = null;

                if (CBattle.m_Instance.m_BtlMap != null)
                {
                    camera = CBattle.m_Instance.m_BtlMap.GetCamera();
                }

                CSpecialSkill special_skill = CBattle.m_Instance.m_Action.GetNowAction() as CSpecialSkill;
                if (special_skill != null)
                {
                    camera = special_skill.GetCamera();
                }

                if (camera == null)
                {
                    if (CBattle.m_Instance.m_BtlMap != null)
                    {
                        camera = CBattle.m_Instance.m_BtlMap.GetCamera();
                    }
                }

                if ((camera != null) && (m_Spine != null) && (m_StatusEffectPopupList.Count > 0))
                {
                    CStatusEffect status_eff = m_StatusEffectPopupList[0];
                    GameObject obj = null;
                    string layer_name = LayerMask.LayerToName(m_Spine.layer);

                    // If the object sits on neither BattleUnit nor SpecialSkill, for example after
                    // Hidden moved it to Default, the head entry is dropped. The loop continues
                    // without yielding, so a whole queue can be discarded in one frame.
                    if ((m_Spine.layer != layer_btl_unit) && (m_Spine.layer != layer_spskl))
                    {
                        m_StatusEffectPopupList.Remove(status_eff);
                        continue;
                    }
                    else
                    {
                        // 付与結果
                        if (status_eff.m_AddResult == CSkillEffect.AddResult.NoEffect)
                        {
                            obj = CBattleUI.m_Instance.CreateAddStatusEffectUI(this, DSystemMessage.GetMessage("M0008_09"), FontType.Resist, null);
                        }
                        else if (status_eff.m_AddResult == CSkillEffect.AddResult.Miss)
                        {
                            obj = CBattleUI.m_Instance.CreateAddStatusEffectUI(this, DSystemMessage.GetMessage("M0008_08"), FontType.Resist, null);
                        }
                        else if (status_eff.m_AddResult == CSkillEffect.AddResult.Resist)
                        {
                            obj = CBattleUI.m_Instance.CreateAddStatusEffectUI(this, DSystemMessage.GetMessage("M0008_10"), FontType.Resist, null);
                        }
                        else
                        {
                            // カテゴリに合わせて色を変更
                            FontType type = FontType.Resist;
                            // The "abn" category takes priority over buff and debuff, and anything
                            // matching none of them keeps the Resist font.
                            if (status_eff.GetCategory().IsCategory("abn"))
                            {
                                type = FontType.Condition;
                            }
                            else if (status_eff.GetCategory().IsBuff())
                            {
                                type = FontType.Buff;
                            }
                            else if (status_eff.GetCategory().IsDebuff())
                            {
                                type = FontType.DeBuff;
                            }

                            // 状態異常テキストのパラメータを置き換え
                            string text = status_eff.GetPopupText();
                            // For Attach-genre effects, the popup text is a format string whose
                            // {0} is filled with the display text of the attached effect.
                            if (status_eff.m_SkillEffect.m_SkillEffectGenre == CSkillEffect.SkillEffectGenre.Attach)
                            {
                                var data = DSkillEffectDetailList.GetData(status_eff.m_SkillEffect.m_AttachSkillEffect.m_SkillEffectID);
                                text = string.Format(text, data.m_sDispText);
                            }

                            // ポップアップ表示
                            obj = CBattleUI.m_Instance.CreateAddStatusEffectUI(this, text, type, status_eff.m_PopupIconSprite);
                            status_eff.PopupCB();

                            // IDが設定されている場合はエフェクト再生
                            Vector3 scale = new Vector3(m_SkeletonAnimation.skeleton.ScaleX, Mathf.Abs(m_SkeletonAnimation.skeleton.ScaleY), 1.0f);
                            if (m_Param.m_Size == BattleDefine.UnitSize.LL) scale *= 2.5f;
                            Vector3 rot = new Vector3(0, 0, 0);
                            GameObject eff = null;
                            // The effect plays only when the graphics option is on. Every spawned
                            // effect is kept in eff_objs until the queue's last entry finishes
                            // waiting.
                            if (CGameWork.m_OptionData.m_bGraphicBtlBgAnime)
                            {
                                eff = PlayEffect(status_eff.m_SkillEffect.m_EffectName, "root", scale, rot,
                                    CBattle.m_BtlSpeed, layer_name);
                                eff_objs.Add(eff);
                            }

                            // SEの再生
                            if (status_eff.m_SkillEffect.m_SeName != "")
                            {
                                CSound.PlaySE(status_eff.m_SkillEffect.m_SeName);
                            }
                        }
                    }

                    // Pause between popups in real time, shortened by the battle speed. For
                    // example, speed 2 gives 0.1 seconds.
                    float wait = 0.2f / CBattle.m_BtlSpeed;
                    yield return new WaitForSecondsRealtime(wait);

                    // ポップアップ、アニメ終了待機
                    if (m_StatusEffectPopupList.Count == 1)
                    {
                        yield return new WaitWhile(() =>
                        {
                            if (obj != null) return true;

                            foreach (var eff in eff_objs)
                            {
                                bool is_play = CEffect.IsPlay(eff);
                                if (is_play && eff.activeInHierarchy && eff.activeSelf)
                                {
                                    return true;
                                }

                                if (is_play)
                                {
                                    CEffect.Stop(eff);
                                }
                            }

                            eff_objs.Clear();
                            return false;
                        });
                    }

                    m_StatusEffectPopupList.Remove(status_eff);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Allies outside the temporary front unit list get no popups, and null entries are
        /// skipped. Unlike the single-effect overload, this one does not exclude CHeroUnit.
        /// </summary>
        public virtual void AddStatusEffectPopup(List<CStatusEffect> i_StatusEffect)
        {
            if ((this as CAllyUnit) != null)
            {
                if (!CUnitManager.m_Instance.GetTmpFrontUnit().Contains(this as CAllyUnit))
                {
                    return;
                }
            }

            foreach (CStatusEffect status_eff in i_StatusEffect)
            {
                if (status_eff != null)
                {
                    m_StatusEffectPopupList.Add(status_eff);
                }
            }
        }

        /// <summary>
        /// Hero units, null effects and allies outside the temporary front list are all ignored.
        /// </summary>
        public virtual void AddStatusEffectPopup(CStatusEffect i_StatusEffect)
        {
            if ((this as CHeroUnit) != null)
            {
                return;
            }

            if (i_StatusEffect == null)
                return;

            if ((this as CAllyUnit) != null)
            {
                if (!CUnitManager.m_Instance.GetTmpFrontUnit().Contains(this as CAllyUnit))
                {
                    return;
                }
            }

            m_StatusEffectPopupList.Add(i_StatusEffect);
        }

        /// <summary>
        /// True while any popup is queued or still being shown, because the head entry is removed
        /// only after its wait.
        /// </summary>
        public bool IsStatusEffectPopup()
        {
            return m_StatusEffectPopupList.Count > 0;
        }

        /// <summary>
        /// The four states checked here are a subset of the five in IsActUnselectable. So any unit
        /// for which this returns true also returns true there.
        /// </summary>
        public bool IsActImpossible() // 行動不可能な状態異常になっているか？
        {
            return m_StatusEffectMgr.IsActInterceptState("abnml_43") || m_StatusEffectMgr.IsActInterceptState("abnml_64") || m_StatusEffectMgr.IsActInterceptState("abnml_85") || m_StatusEffectMgr.IsActInterceptState("abnml_78");
        }

        public bool IsActUnselectable() // 行動をとれない、自ら味方の攻撃を受ける、など行動できない状態異常になっているか？(行動不可の状態異常のほとんど内包)
        {
            return m_StatusEffectMgr.IsActInterceptState("abnml_43") || m_StatusEffectMgr.IsActInterceptState("abnml_85") || m_StatusEffectMgr.IsActInterceptState("abnml_78") || m_StatusEffectMgr.IsActInterceptState("abnml_57") || m_StatusEffectMgr.IsActInterceptState("abnml_64");
        }

        /// <summary>
        /// The base version always reports true. Subclasses override it to check their own state
        /// during combination skills.
        /// </summary>
        public virtual bool IsActImpossibleCombinationSkill() // 合体スキル中の行動禁止状態をチェック
        {
            return true;
        }

        /// <summary>
        /// Uses only the first touch and checks whether it lies within 50 screen pixels of the
        /// "center" bone as projected by the battle map camera. For example, a touch at (130, 100)
        /// with the center at (100, 60) is 50 away, which is not under 50, so the result is false.
        /// </summary>
        public bool IsTouchDown()
        {
            if (Input.touchCount == 0)
            {
                return false;
            }

            Vector3 touchpos = Input.touches[0].position;
            Vector3 pos;
            (this as AbstractUnit)!.GetBonePosition("center", out pos);
            pos = CBattle.m_Instance.m_BtlMap.GetCamera().WorldToScreenPoint(pos);

            float diffX = touchpos.x - pos.x;
            float diffY = touchpos.y - pos.y;

            if (Mathf.Abs(Mathf.Sqrt(diffX * diffX + diffY * diffY)) < 50.0f)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The MeshCollider is the one AttachSelectable adds. m_Spine must exist, but a missing
        /// collider is tolerated.
        /// </summary>
        public void EnableCollider()
        {
            MeshCollider collider = m_Spine.GetComponent<MeshCollider>();
            if (collider != null)
            {
                collider.enabled = true;
            }
        }

        public void DisableCollider()
        {
            MeshCollider collider = m_Spine.GetComponent<MeshCollider>();
            if (collider != null)
            {
                collider.enabled = false;
            }
        }

        /// <summary>
        /// Selectable and UnSelectable only toggle the component's enabled flag. Both are skipped
        /// when no selectable was attached.
        /// </summary>
        public void Selectable()
        {
            if (m_Selectable)
            {
                m_Selectable.enabled = true;
            }
        }

        public void UnSelectable()
        {
            if (m_Selectable)
            {
                m_Selectable.enabled = false;
            }
        }

        /// <summary>
        /// Moving the object to Default also makes UpdatePopupStatus discard queued popups until
        /// Show returns it to BattleUnit.
        /// </summary>
        public void Hidden()
        {
            if (m_Spine == null)
            {
                return;
            }
            int layer = LayerMask.NameToLayer("Default");
            m_Spine.SetLayer(layer);
        }

        public void Show()
        {
            if (m_Spine == null)
            {
                return;
            }
            int layer = LayerMask.NameToLayer("BattleUnit");
            m_Spine.SetLayer(layer);
        }
    };
}
