/*
 * Plays a combination skill shared by a list of allied units as one command. The constructor makes
 * the first unit the root and wraps each other unit in a child command that reports hits through
 * the root's Hit handler. Initialize copies the root's hit data into the children and starts one
 * asset-loading coroutine per command. Process waits for every load, merges hit counts, hides
 * front units, then plays camera, cut-in and personal effects. It then steps the root's Update and
 * each child's Update in turn, while Spine events routed through InitEvent drive timers and
 * per-frame listeners.
 */
namespace Galvarex.Battle
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Galvarex.Battle.Skill;
    using Galvarex.Battle.UI;
    using Galvarex.Game;
    using Galvarex.MD;
    using Galvarex.Unit;
    using Spine.Unity;
    using SelbeDex;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class CCombinationSkillSimple : CSkillCommand
    {
        /// <summary>
        /// Starts true and is cleared only at the end of Update, so Process can tell when this
        /// unit's attack has finished before it steps the next one.
        /// </summary>
        public bool m_bCombinationWait { get; set; } = true;

        //------------------------------------------------------------
        private enum Resource
        {
            /// <summary>
            /// The three members are used only through ToString() as keys in m_Resource, next to
            /// the "skill_anime_x_y" keys for per-target effects.
            /// </summary>
            SelfEffect,
            ActEffect,
            TargetEffect,
        }

        /// <summary>
        /// The root points this at its own Hit, and each child receives the root's Hit in the
        /// private constructor, so a Hit event from any unit is reported through the root.
        /// </summary>
        public UnityAction m_HitEvent { get; private set; }

        // 投射モーション中の演出終了
        bool m_bOrderLast;

        // ロード中かどうか
        public bool m_bLoading { get; private set; } = false;

        // リソース.
        private Dictionary<string, ResourceAsync> m_Resource = new Dictionary<string, ResourceAsync>();

        // 連携スキル演出データ.
        public CCombinationSkillSimple(CCombinationSkillParam i_SkillPrm, List<CAllyUnit> i_Units)
            : base(i_SkillPrm, i_Units[0])
        {
            // 続きにコマンド生成
            m_HitEvent = Hit;

            // Index 0 already became the root through the base constructor, so children start at
            // 1; with three units, the children are units 1 and 2, and only unit 2 gets
            // m_bOrderLast set.
            for (int i = 1; i < i_Units.Count; i++)
            {
                var child = new CCombinationSkillSimple(i_SkillPrm, i_Units[i], Hit);
                m_Child.Add(child);
                child.m_bOrderLast = i == i_Units.Count - 1;
            }
        }

        /// <summary>
        /// Used only for children, which keep the Hit callback handed down by the root instead of
        /// their own.
        /// </summary>
        private CCombinationSkillSimple(CCombinationSkillParam i_SkillPrm, AbstractUnit i_Unit, UnityAction i_HitEvent)
            : base(i_SkillPrm, i_Unit)
        {
            m_HitEvent = i_HitEvent;
        }

        /// <summary>
        /// Must run before Process, which relies on m_bLoading having been raised by the loading
        /// coroutines started here.
        /// </summary>
        public override void Initialize()
        {
            // 初期化
            base.Initialize();

            // 処理を先にすることで他キャラの読み込み完了前に処理が通るのを防ぐ
            CBattle.m_Instance.StartCoroutine(LoadAsyncEffectTimeline(true));

            // Each child shares the root's hit maximum and action result and links back to it as
            // parent, before its own position and effects are prepared.
            foreach (var child in m_Child)
            {
                child.m_HpDmgHitMax = m_HpDmgHitMax;
                child.m_Parent = this;
                child.m_ActResult = m_ActResult;
                // Each child loads with false, so it fetches only its own self, act and target
                // timelines; the per-target skill effects are loaded by the root alone.
                child.GenerateSP(null);

                child.SetCenterPos();
                child.m_Pos = child.m_ActUnit.m_Spine.transform.position;

                // エフェクト読み込み開始
                CBattle.m_Instance.StartCoroutine(child.LoadAsyncEffectTimeline(false));

                // 演出のHt数を足していく
                m_ResourceHitMax += child.m_ResourceHitMax;
                // Setting a child's hit count to its own maximum makes the m_HitNum >=
                // m_AllEffHitMax test in that child's Update true from the start, so only the root
                // waits for hits to land.
                child.m_HitNum = child.m_AllEffHitMax;
            }
        }

        public override IEnumerator Process()
        {
            // StartCoroutine runs a loader up to its first yield at once, so any command that
            // loads assets already has m_bLoading set when this check first runs; this waits until
            // the root and every child have finished.
            yield return new WaitWhile(() =>
            {
                if (m_bLoading)
                {
                    return true;
                }

                foreach (var child in m_Child)
                {
                    if (child.m_bLoading)
                    {
                        return true;
                    }
                }

                return false;
            });

            // ロードが完了したのでHit数を補正する.
            if (m_ResourceHitMax == 0)
            {
                // A zero total is raised to 1 so that later hit logic always has at least one hit
                // to count.
                m_ResourceHitMax = 1;
            }

            // Adds each child's count on top of the value already built up in Initialize, counting
            // 1 for a child with none; for example 1 from the root plus children with 2 and 0
            // gives 1 + 2 + 1 = 4.
            foreach (var child in m_Child)
            {
                if (child.m_ResourceHitMax == 0)
                {
                    m_ResourceHitMax += 1;
                }
                else
                {
                    m_ResourceHitMax += child.m_ResourceHitMax;
                }
            }

            // Every child then holds the same combined total as the root.
            foreach (var child in m_Child)
            {
                child.m_ResourceHitMax = m_ResourceHitMax;
            }

            //演出時間ある?
            // エフェクト指定してたら時間ある.
            bool act_flag = false;
            // The skill has something to show only if at least one effect picked up a target.
            foreach (AbstractSkillParam.EffectContext effect in m_SkillParam.m_Effects)
            {
                if (effect.m_SkillEffect.GetTargets().Count > 0)
                {
                    act_flag = true;
                    break;
                }
            }
            // With no action result or no targets, all wait flags are cleared and the command ends
            // without any animation, use count or camera work.
            if (m_ActResult == null || !act_flag)
            {
                m_bWait = false;
                foreach (var child in m_Child)
                {
                    child.m_bWait = false;
                }

                yield break;
            }

            // Every participant is marked as using the root's skill parameter, not its own.
            m_ActUnit.m_Param.m_UsingSkillParam = m_SkillParam;
            foreach (CCombinationSkillSimple child in m_Child)
            {
                child.m_ActUnit.m_Param.m_UsingSkillParam = m_SkillParam;
            }

            CBattle.m_Instance.m_Action.m_SmashTrigger.Initialize();

            // ターン終了スキル発動カウント増やす.
            m_SkillParam.AddUsedCount();
            // The cast assumes the root parameter is a CCombinationSkillParam; every partner
            // skill's use count goes up along with the root's.
            var parent_param = (m_SkillParam as CCombinationSkillParam);
            foreach (var skill in parent_param.m_PartnerSkillParam)
            {
                skill.AddUsedCount();
            }

            // カメラ取得
            CBattle.m_Instance.m_BtlMap.GetBtlCamera();

            // ディレイを挟む
            if (!m_bAttackStartEnd)
            {
                // The short delay is skipped when m_bAttackStartEnd is already set.
                yield return new WaitForSeconds(0.1f);
            }

            // モーションが始まりそうなキャラの正面にいるキャラを引く
            if (m_ActUnit is CAllyUnit)
            {
                // プレイヤーサイドが発動側
                foreach (var enemy in CUnitManager.m_Instance.m_FrontEnemyUnits)
                {
                    // 敵は一番手前しか非表示にしない
                    if (false == CBattle.m_Instance.m_Action.m_HiddenSpines.Contains(enemy))
                    {
                        // Only units not yet in m_HiddenSpines are hidden, and each one is added
                        // to it, so a unit is never hidden or recorded twice.
                        enemy.Hidden();
                        CBattle.m_Instance.m_Action.m_HiddenSpines.Add(enemy);
                        (enemy.m_Param as CEnemyParam)?.m_InfoUI.HiddenEnemyInfo();
                    }
                }
            }
            else if (m_ActUnit is CEnemyUnit)
            {
                // 敵サイドが発動時
                foreach (var ally in CUnitManager.m_Instance.GetTmpFrontUnit())
                {
                    // The ally front list can contain null slots, which are skipped.
                    if (ally != null && !CBattle.m_Instance.m_Action.m_HiddenSpines.Contains(ally))
                    {
                        ally.Hidden();
                        CBattle.m_Instance.m_Action.m_HiddenSpines.Add(ally);
                    }
                }
            }

            CBattle.Log("[direction start] " + m_SkillParam.GetLogName());

            //---------------------

            var combination_units = GetUnitList().ToList();

            // The list holds the root's unit first, then each child's unit in order.
            CBattle.m_Instance.PlayCombination(combination_units);

            // 発動演出.
            yield return StartActivateEffect();

            // カットイン.
            yield return StartCutIn();


            // スキル発動全体に掛けてるエフェクト
            if (CGameWork.m_OptionData.m_bGraphicBtlBgAnime)
            {
                // Indexed like combination_units, so the wait below can poll every personal effect
                // that was started.
                GameObject[] act_effect = new GameObject[combination_units.Count];

                foreach (var i in combination_units.Select((Value, Index) => new { Value, Index }))
                {
                    GameObject obj = null;
                    var effect_name = "cmn_personal";

                    Vector3 size = new Vector3(1, 1, 1);

                    // The effect takes the skeleton's X scale, so it faces the same way as the
                    // unit, and the absolute Y scale, so a flipped skeleton does not flip it
                    // upside down; without a skeleton it stays at 1.
                    if (i.Value.m_SkeletonAnimation != null)
                    {
                        size = new Vector3(
                                    i.Value.m_SkeletonAnimation.skeleton.ScaleX,
                                    Mathf.Abs(i.Value.m_SkeletonAnimation.skeleton.ScaleY),
                                    1
                                    );
                        // 2.5倍したらくっつきそうなくらい大きくなるので均等になるようにしてみる

                        if (i.Value.m_Param.m_Size == BattleDefine.UnitSize.LL)
                        {
                            // LL units scale the effect by 2.5, so a skeleton scale of 1 gives an
                            // effect of 2.5 on each axis.
                            size *= 2.5f;
                        }
                    }

                    obj = i.Value.PlayEffect(effect_name, "center", size, new Vector3(0f, 0f, 0f), CBattle.m_BtlSpeed, "BattleUnit");

                    // Also stored in m_EffectObjs, which the wait in Update checks before a unit
                    // may finish.
                    m_EffectObjs.Add(obj);
                    act_effect[i.Index] = obj;
                }

                CSound.PlaySE(30009);

                // 終了通知.
                yield return new WaitWhile(() =>
                {
                    // Blocks until every personal effect has stopped, which holds the sequence
                    // until the longest one ends.
                    foreach (var v in act_effect)
                    {
                        if (CEffect.IsPlay(v))
                        {
                            return true;
                        }
                    }
                    return false;
                });
            }

            // 演出前の状態異常アニメ
            yield return BeforeStatusEffect();

            // One enumerator per child, filled below in the same order as m_Child.
            var child_ienums = new System.Collections.IEnumerator[m_Child.Count];

            //親の演出開始
            var main_ienum = this.Update();

            //子の演出開始
            m_bNextAttack = m_Child.Count > 0;
            // Only the last child gets false here; Update sets the same flag again from
            // m_bOrderLast on its first step.
            foreach (var child in m_Child.Select((Value, Index) => new { Value, Index }))
            {
                child.Value.m_bNextAttack = !(child.Value == m_Child.Last());
                child_ienums[child.Index] = child.Value.Update();
            }

            // Steps the root once per frame and returns early while it still waits, so no child
            // starts until the root's Update has ended. Children are then stepped in order, and
            // each pending child stops the loop, so child 2 only starts after child 1 has cleared
            // its flag. The wait ends when no flag blocks and no enumerator moved.
            yield return new WaitWhile(() =>
            {
                // Once the root has ended, this MoveNext returns false and adds nothing.
                bool is_sum =
                    main_ienum.MoveNext();

                if (m_bCombinationWait)
                {
                    return true;
                }

                foreach (var i in child_ienums.Select((Value, Index) => new { Value, Index }))
                {
                    is_sum |= i.Value.MoveNext();

                    if (m_Child[i.Index].m_bCombinationWait)
                    {
                        return true;
                    }
                }

                // True while any enumerator still advanced in this frame.
                return is_sum;
            });

            //---------------------
            CBattle.Log("[direction end] " + m_SkillParam.GetLogName());

            // Ranged units had their spine layer changed during the attack; it is set back to
            // BattleUnit for the root here and for each child below.
            if (m_bRanged)
            {
                GameObjectExt.SetLayer(m_ActUnit.m_Spine, LayerMask.NameToLayer("BattleUnit"));
            }

            // 複数演出の時は子のレイヤーを戻す
            foreach (var child in m_Child)
            {
                if (child.m_bRanged)
                {
                    GameObjectExt.SetLayer(child.m_ActUnit.m_Spine, LayerMask.NameToLayer("BattleUnit"));
                }
            }


            // カメラ戻し
            RevertCamera();

            // BGフィルタを非表示
            foreach (var child in m_Child)
            {
                // Children without a background filter object are skipped; the others move to the
                // Default layer and have their timeline stopped.
                if (child.m_BgFillterObj == null)
                {
                    continue;
                }

                GameObjectExt.SetLayer(child.m_BgFillterObj, LayerMask.NameToLayer("Default"));

                // timeline
                child.m_BgFillterObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>().Stop();
            }

            // 総ダメージ表示.
            if (1 < m_DamageCount)
            {
                // The total is shown only when more than one damage instance was counted.
                CBattleUI.m_Instance.ShowTotalDamage(m_TotalDamage);
            }

            // Removes the InitEvent handler that the root's Update added to the root's own
            // skeleton.
            DelInitEvent();

            // 演出後の状態異常アニメ
            yield return AfterStatusEffect();

            // timeline 終了処理.
            DestroyEffect();
            // Each child tears down its own timeline effects as well.
            foreach (var child in m_Child)
            {
                child.DestroyEffect();
            }

            // Root unit first, then each child's unit, as used for the SP sync and AfterProcess.
            var list = new List<AbstractUnit>();
            list.Add(m_ActUnit);
            foreach (var child in m_Child)
            {
                list.Add(child.m_ActUnit);
            }
            // SP加算同期
            foreach (var unit in list)
            {
                if (null != unit)
                {
                    // A non-ally unit casts to null here.
                    var ally = unit as CAllyUnit;
                    if (ally.m_RotationPanel != null)
                    {
                        // Syncs the rotation panel's SP bar, then sets the UI SP value to the
                        // actual SP so the two match.
                        ally.m_RotationPanel.ApplySpBarSync(0);
                        var ally_param = ally.m_Param as CAllyParam;
                        ally_param.m_SpUI = ally_param.m_Sp;
                    }
                }
            }

            // 諸々後処理.
            yield return AfterProcess(list);
            // Children are dropped after post-processing, so the list no longer holds them once
            // Process returns.
            m_Child.Clear();
        }

        /// <summary>
        /// 演出開始.
        /// </summary>
        private IEnumerator StartActivateEffect()
        {
            // Support and rotation skills skip the activation camera.
            if (m_SkillParam is CSupportSkillParam || m_SkillParam is CRotationSkillParam)
            {
                yield break;
            }

            // カメラ取得
            var camera = CBattle.m_Instance.m_BtlMap.GetBtlCamera();

            // カメラ移動 カットイン中に動き始める.
            if (m_ActUnit is CAllyUnit)
            {
                camera.PlayAnime("buff_player");
                // Pans the camera to the acting group's centre while keeping its current z, so
                // only x and y change.
                camera.Move(m_ActGroupCenterPos, 0, new Vector3 { z = camera.gameObject.transform.position.z }, SelbeDex.CCounter.EType.Linear);
            }
            else if (m_ActUnit is CEnemyUnit)
            {
                camera.PlayAnime("buff_enemy");
                camera.Move(m_ActGroupCenterPos, 0, new Vector3 { z = camera.gameObject.transform.position.z }, SelbeDex.CCounter.EType.Linear);
            }
            else
            {
                yield break;
            }
            yield break;
        }

        /// <summary>
        /// 非同期ロード.
        /// </summary>
        private IEnumerator LoadAsyncEffectTimeline(bool i_Parent)
        {
            // All loaded timeline objects are placed on the BattleUnit layer to render with the
            // units.
            int layer = LayerMask.NameToLayer("BattleUnit");

            //--- リソースロード.
            string filename = "";
            string key = "";

            // Without direction data for this unit, every effect name is empty, the unit counts as
            // melee and the motion falls back to "atk_a".
            DSkillCombinationEffectData.CAct data = (m_SkillParam as CCombinationSkillParam).GetDirectionData(m_ActUnit as CAllyUnit);

            var self_effect_name = data == null ? "" : data.m_sSelfAni;
            var act_effect_name = data == null ? "" : data.m_sHitAni;
            var tgt_effect_name = data == null ? "" : data.m_sTgtAni;

            if (data != null)
            {
                if (data.m_sAtkRange == DCharacterDefine.ATK_RANGE_LONG
                    || data.m_sAtkRange == DCharacterDefine.ATK_RANGE_FLY_LONG)
                {
                    // Both long and flying-long ranges count as ranged, which changes the layer
                    // reset, jump and timer paths later.
                    m_bRanged = true;
                }
            }

            m_CharacterAnimeName = (data == null ? "atk_a" : data.m_sMotion);

            // With the background animation option off, nothing loads and m_bLoading is never
            // raised, so Process does not wait on this command.
            if (false == CGameWork.m_OptionData.m_bGraphicBtlBgAnime)
            {
                yield break;
            }

            {
                // Set before the first yield so Process sees the load as pending.
                m_bLoading = true;

                // 演出に登録されてるエフェクト読み込み
                // 先にマネージャを取る.
                var mgr = SelbeDex.CAssetBundleMgr.GetAssetBundle("common_effects.arc");

                // 自身のエフェクトL
                filename = self_effect_name;
                if (filename != "")
                {
                    // All effect prefabs are looked up as "AssetData_skill/<name>.prefab" in the
                    // common effects bundle.
                    key = "AssetData_skill/" + filename + ".prefab";

                    // A name missing from the bundle is never queued, so its key stays out of
                    // m_Resource and no timeline is created for it below.
                    if ((mgr.Contains(key, SelbeDex.UtDefine.EAssetBundleType.Effect)))
                    {
                        // アセットの読み込みは時間かかるので、カウンタで待つ.
                        m_Resource.Add(Resource.SelfEffect.ToString(), SelbeDex.CResource.LoadAsync(key, SelbeDex.UtDefine.EAssetBundleType.Effect));
                    }
                }

                // 影響受けるエフェクト
                filename = act_effect_name;
                if (filename != "")
                {
                    key = "AssetData_skill/" + filename + ".prefab";

                    if ((mgr.Contains(key, SelbeDex.UtDefine.EAssetBundleType.Effect)))
                    {
                        // アセットの読み込みは時間かかるので、カウンタで待つ.
                        m_Resource.Add(Resource.ActEffect.ToString(), SelbeDex.CResource.LoadAsync(key, SelbeDex.UtDefine.EAssetBundleType.Effect));
                    }
                }

                // ターゲット演出
                filename = tgt_effect_name;
                if (filename != "")
                {
                    key = "AssetData_skill/" + filename + ".prefab";

                    if ((mgr.Contains(key, SelbeDex.UtDefine.EAssetBundleType.Effect)))
                    {
                        // アセットの読み込みは時間かかるので、カウンタで待つ.
                        m_Resource.Add(Resource.TargetEffect.ToString(), SelbeDex.CResource.LoadAsync(key, SelbeDex.UtDefine.EAssetBundleType.Effect));
                    }
                }

                // 執行キャラのみ
                if (i_Parent)
                {
                    GetTarget();
                    // エフェクト情報.
                    foreach (var effect in m_SkillParam.m_Effects.Select((Value, Index) => new { Value, Index }))
                    {
                        //--- リソースロード.
                        filename = effect.Value.m_EffectName;

                        if (filename == "")
                        {
                            continue;
                        }

                        key = "AssetData_skill/" + filename + ".prefab";

                        if (false == mgr.Contains(key, SelbeDex.UtDefine.EAssetBundleType.Effect))
                        {
                            continue;
                        }

                        // 着弾位置エフェクト.
                        var skill_effect = effect.Value.m_SkillEffect;
                        // Walks the effect's m_Child chain and queues one load per link under
                        // "skill_anime_{effect}_{link}", so effect 1 with two links gives
                        // skill_anime_1_0 and skill_anime_1_1 for the same prefab key.
                        int idx = 0;
                        while (skill_effect != null)
                        {
                            var load_key = string.Format("skill_anime_{0}_{1}", effect.Index, idx);
                            m_Resource.Add(load_key, SelbeDex.CResource.LoadAsync(key, SelbeDex.UtDefine.EAssetBundleType.Effect));

                            skill_effect = skill_effect.m_Child;
                            ++idx;
                        }
                    }
                }

                // Waits until every non-null loader reports done; a null entry is treated as
                // finished.
                yield return new WaitWhile(() =>
                {
                    foreach (var asyn in m_Resource)
                    {
                        if (asyn.Value != null && !asyn.Value.IsDone())
                        {
                            return true;
                        }
                    }

                    return false;
                });

                // 演出ロードされてたらタイムライン演出生成.
                if (m_Resource.ContainsKey(Resource.SelfEffect.ToString()))
                {
                    filename = self_effect_name;
                    // The self effect is parented under the unit's spine, so it follows the unit.
                    m_SelfEffectTimelineObj = m_Resource[Resource.SelfEffect.ToString()].LoadPrefab(filename, m_ActUnit.m_Spine.transform);
                    // spineのレイヤーにあわせて
                    if (null != m_SelfEffectTimelineObj)
                    {
                        AttachSpineEffect(m_SelfEffectTimelineObj, m_ActUnit);
                        GameObjectExt.SetLayer(m_SelfEffectTimelineObj, layer);
                    }
                }

                if (m_Resource.ContainsKey(Resource.ActEffect.ToString()))
                {
                    filename = act_effect_name;
                    // The act effect goes into the shared VFX pool and is placed at the acting
                    // group's centre.
                    m_ActEffectTimelineObj = m_Resource[Resource.ActEffect.ToString()].LoadPrefab(filename, CBattle.m_Instance.GetSkillVFXPool());
                    if (null != m_ActEffectTimelineObj)
                    {
                        AttachSpineEffect(m_ActEffectTimelineObj, m_ActUnit);
                        GameObjectExt.SetLayer(m_ActEffectTimelineObj, layer);

                        m_ActEffectTimelineObj.transform.position = m_ActGroupCenterPos;

                        // Effectコールバック
                        if (AttachHitCallbackEffectTimeline(m_ActEffectTimelineObj))
                        {
                            m_bPrecedenceSignalDamage = true;
                        }
                    }
                }

                if (m_Resource.ContainsKey(Resource.TargetEffect.ToString()))
                {
                    filename = tgt_effect_name;
                    m_TgtEffectTimelineObj = m_Resource[Resource.TargetEffect.ToString()].LoadPrefab(filename, CBattle.m_Instance.GetSkillVFXPool());
                    if (null != m_TgtEffectTimelineObj)
                    {
                        AttachSpineEffect(m_TgtEffectTimelineObj, m_ActUnit);
                        GameObjectExt.SetLayer(m_TgtEffectTimelineObj, layer);

                        // The target effect sits at the targets' group centre, not on the unit.
                        m_TgtEffectTimelineObj.transform.position = m_TgtGroupCenterPos;
                        // Effectコールバック
                        if (AttachHitCallbackEffectTimeline(m_TgtEffectTimelineObj))
                        {
                            m_bPrecedenceSignalDamage = true;
                        }
                    }
                }

                if (i_Parent)
                {
                    // This pass repeats the bundle-contains check that the first pass made. A name
                    // that was skipped there has no load_key entry, so it is skipped here as
                    // well.
                    var dic = GetTarget();
                    // 執行キャラ
                    foreach (var effect in m_SkillParam.m_Effects.Select((Value, Index) => new { Value, Index }))
                    {
                        //--- リソースロード.
                        filename = effect.Value.m_EffectName;

                        if (filename == "")
                        {
                            continue;
                        }

                        key = "AssetData_skill/" + filename + ".prefab";

                        if (false == mgr.Contains(key, SelbeDex.UtDefine.EAssetBundleType.Effect))
                        {
                            continue;
                        }

                        // Shared across all links of this effect, so a unit targeted by several
                        // links gets only one timeline for it.
                        var list = new List<AbstractUnit>();

                        // エフェクト生成.
                        var skill_effect = effect.Value.m_SkillEffect;
                        int idx = 0;
                        while (skill_effect != null)
                        {
                            var load_key = string.Format("skill_anime_{0}_{1}", effect.Index, idx);

                            // The target dictionary is indexed by the skill effect link, and the
                            // prefab comes from the loader queued for the same effect and link
                            // index.
                            foreach (var unit in dic[skill_effect])
                            {
                                if (unit == null)
                                {
                                    continue;
                                }

                                if (list.Contains(unit))
                                {
                                    // ターゲットいっぱい取るので重複を避ける.
                                    continue;
                                }

                                list.Add(unit);
                                // アセットの読み込みは時間かかるので、カウンタで待つ.
                                LoadTargetEffectTimeline(m_Resource[load_key].LoadPrefab(filename, CBattle.m_Instance.GetSkillVFXPool()), unit, effect.Index);
                            }

                            skill_effect = skill_effect.m_Child;
                            ++idx;
                        }
                    }
                }
                // ローダーの資源解放.
                foreach (var info in m_Resource)
                {
                    if (info.Value != null)
                    {
                        // Loader references are released and the dictionary is emptied, so the
                        // next load starts with no keys; clearing m_bLoading then frees the wait
                        // in Process.
                        info.Value.ClearReferences();
                    }
                }

                m_Resource.Clear();
                m_bLoading = false;
            }

            yield break;
        }

        /// <summary>
        /// 初期化イベント追加.
        /// </summary>
        private void AddInitEvent()
        {
            // Paired with DelInitEvent, so a second call without removal would make InitEvent run
            // twice per event.
            m_ActUnit.m_SkeletonAnimation.AnimationState.Event += InitEvent;
        }

        /// <summary>
        /// 初期化イベント削除.
        /// </summary>
        protected override void DelInitEvent()
        {
            m_ActUnit.m_SkeletonAnimation.AnimationState.Event -= InitEvent;
        }

        private void InitEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            // Events fired by the idle loop are ignored.
            if (trackEntry.Animation.Name == "idle_a")
            {
                return;
            }

            // Set on Attack_start while m_bAttackStartEnd is false, which drops every later event
            // from this unit.
            if (m_bIgnoreEvent)
            {
                return;
            }

            // m_EventName keeps the latest non-empty event name; the wait in Update checks it for
            // "Motion_end".
            if (e.ToString() != "")
            {
                m_EventName = e.ToString();
            }

            // The counter rises on every Hit, but the code below runs only on the first Hit while
            // the continuation is closed.
            if (e.ToString() == "Hit")
            {
                // 硬直無視して動作有効.
                ++m_HitEventCount;
                // 反撃されてるかどうか連携スキルの時ずれないかチェック
                if (CBattle.m_Instance.m_Action.m_bContinuationClosed && m_HitEventCount == 1)
                {
                    // 上書きされてたら規定する
                    {
                        if (m_SkillParam is CRotationSkillParam)
                        {
                            // 実行者が自キャラなら発動中の反撃コマンドを解除して連携を流す
                            List<AbstractCommand> list = CBattle.m_Instance.m_Action.GetActNextSkillCommands();
                            // When the next queued command is a CRotationSkill, this unit stops
                            // waiting and the continuation is reopened.
                            if (list.Count > 0 && list[0] is CRotationSkill)
                            {
                                m_bWait = false;
                                CBattle.m_Instance.m_Action.m_bContinuationClosed = false;
                            }
                        }
                    }

                    // Effectコールバックを使っている場合はそちらのみ
                    if (false == m_bPrecedenceSignalDamage)
                    {
                        // m_HitEvent is reached only inside this block, so a Hit outside the
                        // first-hit, continuation-closed case is counted but not reported.
                        m_HitEvent?.Invoke();
                    }
                }
                return;
            }

            if (e.ToString() == "Motion_start")
            {
                float duration = 0.0f;

                if (false == m_bRanged)
                {
                    // Melee units run the jump timer from 0 to 1 over 0.1 s scaled by battle
                    // speed; at speed 2 that is 0.05 s, and ranged units keep duration 0.
                    m_JumpTimer.Set(0.0f);
                    duration = 0.1f / CBattle.m_BtlSpeed;
                    m_JumpTimer.MoveTime(1.0f, duration, SelbeDex.CCounter.EType.Linear);
                }

                // 回復の場合.
                if ((m_SkillParam is CSupportSkillParam) || (m_SkillParam is CRotationSkillParam))
                {
                    // Support and rotation skills only add the motion listener and skip the camera
                    // and event timer.
                    m_Event.AddListener(UpdateMotionStart);
                    return;
                }

                // 投射モーションに移還.
                if (this == null ||
                    (this != null && m_bNextAttack == false)
                    )
                {
                    // Only the last unit in the chain moves the camera timer, using the jump
                    // duration computed above, which is 0 for ranged units.
                    m_CameraTimer.Set(0.0f);
                    m_CameraTimer.MoveTime(1.0f, duration, SelbeDex.CCounter.EType.Linear);
                }
                if (false == m_bAttackStartEnd)
                {
                    var camera = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
                    if (m_ActUnit is CAllyUnit)
                    {
                        camera.PlayAnime("atk_player1");
                    }
                    else
                    {
                        camera.PlayAnime("atk_enemy1");
                    }

                    m_EventTimer.Set(0.0f);
                    // 投擲モーションの開始から攻撃開始までを考慮.
                    if (m_bRanged)
                    {
                        // The ranged lead-in is 25 frames at 30 per second, about 0.83 s, and
                        // melee uses 15 frames, 0.5 s; both are divided by battle speed, so speed
                        // 2 halves them.
                        duration = (25f / 30f) / CBattle.m_BtlSpeed;
                        m_EventTimer.MoveTime(1.0f, duration, SelbeDex.CCounter.EType.Linear);
                    }
                    else
                    {
                        duration = (15f / 30f) / CBattle.m_BtlSpeed;
                        m_EventTimer.MoveTime(1.0f, duration, SelbeDex.CCounter.EType.Linear);
                    }


                    // 仮対応
                    CBattle.m_Instance.m_Action.AddContinuationAtk(this);

                    // 呼び出し直後の攻撃アニメから処理するために後で呼び出します
                    m_Event.AddListener(UpdateMotionStart);
                }
            }
            else if (e.ToString() == "Motion_end")
            {
                // Motion_end puts the unit back into a looping idle.
                m_ActUnit.Play("idle_a", true);
            }
            else if (e.ToString() == "Attack_start")
            {
                if (false == m_bAttackStartEnd)
                {
                    // 攻撃前のイベントは無視予約.
                    m_bIgnoreEvent = true;

                    // Melee units freeze on Attack_start while waiting; ranged units keep moving.
                    if (false == m_bRanged)
                    {
                        // 近接コマンドは止める
                        m_ActUnit.Pause();
                    }
                }
                // SE読み込んで止めないと本来なるタイミングでならない
                else
                {
                    // Re-aligns the self effect's sorting order with the spine mesh, since the
                    // unit's sorting order may have changed since Update set it.
                    if (m_SelfEffectTimelineObj)
                    {
                        // エフェクトのレイヤー変わってるかも調整
                        m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>().SetEffectOrderInLayer(m_ActUnit.m_Spine.transform.GetComponent<MeshRenderer>().sortingOrder);
                    }
                }
            }
            else if (e.ToString() == "Attack_end")
            {
                // Melee units run a 0.05 s jump, scaled by battle speed, and wait for it to end;
                // ranged units go straight to the move step.
                float duration = 0.0f;
                if (false == m_bRanged)
                {
                    m_JumpTimer.Set(0.0f);
                    duration = 0.05f / CBattle.m_BtlSpeed;
                    m_JumpTimer.MoveTime(1.0f, duration, SelbeDex.CCounter.EType.Linear);

                    //ジャンプ終了まで待つ
                    m_SeqAttackEnd = SeqAttackEnd.WaitJump;
                }
                else
                {
                    //演出終了
                    m_SeqAttackEnd = SeqAttackEnd.Move;
                }

                // UpdateAttackEnd then runs every frame through m_Event until it is removed
                // elsewhere.
                m_Event.AddListener(UpdateAttackEnd);
            }
        }

        /// <summary>
        /// 更新.
        /// </summary>
        private IEnumerator Update()
        {
            // Runs on the first MoveNext, after Process has set the flag, so the value from
            // m_bOrderLast is the one that holds.
            m_bNextAttack = !m_bOrderLast;
            SetMoveOffset();
            // A unit lacking the named animation plays the shared fallback animation instead.
            if (m_ActUnit.IsExistAnime(m_CharacterAnimeName) == false)
            {
                m_CharacterAnimeName = AbstractUnit.EXCEPTION_ANIME_NAME;
            }
            m_ActUnit.Play(m_CharacterAnimeName, false);

            if (m_SelfEffectTimelineObj != null)
            {
                //自身エフェクト再生.
                var tm = m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>();
                // タイムラインをバトルキャラのオーダー合わせ
                tm.SetEffectOrderInLayer(m_ActUnit.m_Spine.transform.GetComponent<MeshRenderer>().sortingOrder);
                // The self timeline is sorted to the unit's mesh order before it plays, so it
                // draws at the unit's depth.
                tm.Play();
            }

            // 初期化イベント追加.
            AddInitEvent();

            // The wait holds until the last event is Motion_end, the attack has ended, and no
            // self, hit or personal effect is playing. It also needs either no action result or
            // all hits counted; after that it lasts only while m_PosRate is still moving.
            var wait = new WaitWhile(() =>
            {
                // ヒットエフェクト終了待ち.
                bool is_play_hit = false;
                foreach (var hit_faect in m_HitEffects)
                {
                    if (null == hit_faect.m_TimelineObj)
                    {
                        continue;
                    }

                    if (hit_faect.m_TimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>().IsPlayEffect())
                    {
                        is_play_hit = true;
                        break;
                    }
                }

                bool is_play_act = false;
                foreach (var obj in m_EffectObjs)
                {
                    if (obj == null)
                    {
                        continue;
                    }

                    if (CEffect.IsPlay(obj))
                    {
                        is_play_act = true;
                        break;
                    }
                }

                bool is_play_self = (m_SelfEffectTimelineObj != null) && m_SelfEffectTimelineObj.transform.Find("timeline_root").GetComponent<PlayableDirectorExtensions>().IsPlayEffect();

                //削除待ち.
                if ((m_EventName == "Motion_end" && m_bAttackEnd) && false == (is_play_self) && false == (is_play_hit) && false == (is_play_act))
                {
                    // ダメージを与えていない
                    if (m_ActResult == null || m_HitNum >= m_AllEffHitMax)
                    {
                        return m_PosRate.IsMove();
                    }
                }

                return true;
            });

            // The wait is stepped by hand so that m_Event listeners run once per frame; since
            // Process steps this enumerator once per frame, each loop pass takes one frame.
            while (wait.MoveNext())
            {
                m_Event?.Invoke();
                yield return null;
            }

            // Snaps the spine back to the stored m_Pos once the attack has finished.
            m_ActUnit.m_Spine.transform.position = m_Pos;

            // 終了フラグが立つ
            m_bCombinationWait = false;
        }

        /// <summary>
        /// カットイン開始.
        /// </summary>
        private IEnumerator StartCutIn()
        {
            // SafearaキャンバスにInstantiateしないとカメラが変わったときに消えちゃうので"SafeArea"に。"Canvas"にするとエラー。
            Transform traParent = CBattleUI.m_CanvasRectTransform.Find("SafeArea");

            // コンボカットイン読み込み
            GameObject obj =
                CResource.LoadPrefab("CutIn/Cmbskl_Cutin.prefab", "Cmbskl_Cutin", traParent, SelbeDex.UtDefine.EAssetBundleType.UI_Battle);

            Animator animator = obj.GetComponent<Animator>();

            // キャラIDは人数で見比べるしかなさそう.
            var unit_list = new List<CAllyUnit>();
            // Starts from the skill's own unit and adds the acting unit and each child's unit only
            // if not yet present, so each unit appears once.
            unit_list.Add(m_SkillParam.m_Unit as CAllyUnit);
            if (false == unit_list.Contains(m_ActUnit))
            {
                unit_list.Add(m_ActUnit as CAllyUnit);
            }
            foreach (var child in m_Child)
            {
                if (false == unit_list.Contains(child.m_ActUnit))
                {
                    unit_list.Add(child.m_ActUnit as CAllyUnit);
                }
            }
            // Exactly two units use the Twin layout; every other count uses Triple, which reads
            // index 2 and so needs three units.
            if (unit_list.Count == 2)
            {
                // Twin
                // 発動キャラ
                var sprite = CResource.LoadSpriteCreate(
                    CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Details, unit_list[0].m_Unit.m_Character),
                    SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon);
                obj.transform.Find("Twin/1st/Img_Mask/Img_Chara").GetComponent<Image>().sprite = sprite;
                obj.transform.Find("Twin/1st/Img_Mask/Img_Chara_Add").GetComponent<Image>().sprite = sprite;

                // 連携キャラ
                sprite = CResource.LoadSpriteCreate(
                    CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Details, unit_list[1].m_Unit.m_Character),
                    SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon);
                obj.transform.Find("Twin/2nd/Img_Mask/Img_Chara").GetComponent<Image>().sprite = sprite;
                obj.transform.Find("Twin/2nd/Img_Mask/Img_Chara_Add").GetComponent<Image>().sprite = sprite;
            }
            else
            {
                // Triple
                // 発動キャラ
                var sprite = CResource.LoadSpriteCreate(
                    CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Details, unit_list[0].m_Unit.m_Character),
                    SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon);
                obj.transform.Find("Triple/1st/Img_Mask/Img_Chara").GetComponent<Image>().sprite = sprite;
                obj.transform.Find("Triple/1st/Img_Mask/Img_Chara_Add").GetComponent<Image>().sprite = sprite;

                // 連携キャラ
                sprite = CResource.LoadSpriteCreate(
                    CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Details, unit_list[1].m_Unit.m_Character),
                    SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon);
                obj.transform.Find("Triple/2nd/Img_Mask/Img_Chara").GetComponent<Image>().sprite = sprite;
                obj.transform.Find("Triple/2nd/Img_Mask/Img_Chara_Add").GetComponent<Image>().sprite = sprite;

                // 連携キャラ2
                sprite = CResource.LoadSpriteCreate(
                    CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Details, unit_list[2].m_Unit.m_Character),
                    SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon);
                obj.transform.Find("Triple/3rd/Img_Mask/Img_Chara").GetComponent<Image>().sprite = sprite;
                obj.transform.Find("Triple/3rd/Img_Mask/Img_Chara_Add").GetComponent<Image>().sprite = sprite;
            }

            // The animation choice counts GetUnitList, the root and its children, rather than the
            // list built above.
            if (GetUnitList().Count == 2)
            {
                animator.Play("btl_cmbskl_twin_in", 0, 0);
            }
            else
            {
                animator.Play("btl_cmbskl_triple_in", 0, 0);
            }
            // Updating with zero time applies the first frame at once.
            animator.Update(0.0f);

            // スキル名を表示するバー生成
            GameObject skill_name_belt = CResource.LoadPrefab("information/ActionInfoCombSkl_Var.prefab", "ActionInfoCombSkl_Var", traParent, SelbeDex.UtDefine.EAssetBundleType.UI_Battle);
            skill_name_belt.GetComponent<CBtlUiActionInfoBar>().SetName(m_SkillParam.m_Name, m_SkillParam.m_NameRuby);

            CSound.PlaySE(20003);

            // 終了通知.
            yield return new WaitWhile(() =>
            {
                // Holds while the animator is still in one of the two intro states and before
                // normalized time 1; leaving the state also ends the wait, after which both UI
                // objects are destroyed.
                var state = animator.GetCurrentAnimatorStateInfo(0);
                return (state.IsName("btl_cmbskl_twin_in") || state.IsName("btl_cmbskl_triple_in")) && state.normalizedTime < 1.0f;
            });

            UnityEngine.Object.Destroy(obj);
            UnityEngine.Object.Destroy(skill_name_belt);
        }

        /// <summary>
        /// The root's unit comes first, followed by each child's unit; a unit that is not a
        /// CAllyUnit becomes a null entry.
        /// </summary>
        public IReadOnlyList<CAllyUnit> GetUnitList()
        {
            List<CAllyUnit> ret = new List<CAllyUnit>();

            ret.Add(m_ActUnit as CAllyUnit);

            foreach (var child in m_Child)
            {
                ret.Add(child.m_ActUnit as CAllyUnit);
            }

            return ret;
        }

        /// <summary>
        /// Starts from Hit and checks the target for two status effects, each resolved against
        /// every acting unit. An unused exc_60 on the target is always consumed. It is then
        /// cancelled only if every acting unit has an unused exc_61; otherwise the result becomes
        /// Avoidance. An unused exc_62 is checked only if the result is still Hit, is consumed the
        /// same way, and gives Invincible unless every acting unit has an unused exc_63.
        /// </summary>
        protected override BattleDefine.HitType CheckHitDamage(AbstractUnit i_Target)
        {
            List<AbstractUnit> unit = new List<AbstractUnit>();
            unit.Add(m_ActUnit);
            foreach (var child in m_Child)
            {
                unit.Add(child.m_ActUnit);
            }

            BattleDefine.HitType hittype = BattleDefine.HitType.Hit;

            // Only the first unused match on the target is consumed.
            CStatusEffect[] effects = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_60").Where(x => x.m_ActiveState != CStatusEffect.ActiveState.Used).ToArray();

            if (effects.Length != 0)
            {
                // 回避結果を操作.
                effects[0].m_ActiveState = CStatusEffect.ActiveState.Used;

                bool bExist = false;
                // The loop stops at the first acting unit with no unused exc_61; if the root has
                // one but a child does not, bExist ends false and the result is Avoidance.
                foreach (var act_unit in unit)
                {
                    effects = act_unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_61").Where(x => x.m_ActiveState != CStatusEffect.ActiveState.Used).ToArray();
                    bExist = (effects.Length != 0);
                    if (bExist == false)
                        break;
                }


                // When bExist is true, effects holds the last acting unit's matches, so only that
                // unit's first exc_61 is marked used.
                if (bExist)
                {
                    // ノーデバフ
                    effects[0].m_ActiveState = CStatusEffect.ActiveState.Used;
                }
                else
                {
                    hittype = BattleDefine.HitType.Avoidance;
                }
            }

            effects = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_62").Where(x => x.m_ActiveState != CStatusEffect.ActiveState.Used).ToArray();
            if (hittype == BattleDefine.HitType.Hit && 0 < effects.Count())
            {
                //  処理するスキルエフェクトを使用済みに変更
                effects[0].m_ActiveState = CStatusEffect.ActiveState.Used;

                bool is_exist = false;
                // Same rule as the exc_61 check: every acting unit must hold an unused exc_63, and
                // only the last unit's first match is consumed.
                foreach (var act_unit in unit)
                {
                    effects = act_unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_63").Where(x => x.m_ActiveState != CStatusEffect.ActiveState.Used).ToArray();
                    is_exist = (effects.Length != 0);
                    if (is_exist == false)
                        break;
                }

                if (is_exist)
                {
                    //  連携スキル対象者の-deffがかからない
                    effects[0].m_ActiveState = CStatusEffect.ActiveState.Used;
                }
                else
                {
                    // 「-DEF連携者に攻撃が入った」
                    hittype = BattleDefine.HitType.Invincible;
                }
            }

            return hittype;
        }
    }
}
