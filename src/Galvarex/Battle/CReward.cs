/*
 * Collects the reward entries won in a battle, counts how many of them show on screen, plays the
 * animations of drop icons falling out of a unit and later fading away, and picks the small chest
 * image for the highest chest level. CReward keeps this state in its lists. StartRewardDropEffect
 * registers each unit's icons in m_DropObjs. StartRewardDisappearEffect moves them to
 * m_DirectionObjs while they fade, and Delete stops the last stored coroutine and destroys what is
 * still fading. CStatusEffectCategory wraps an effect-class ID and answers group tests such as "is
 * any buff". CStatusEffect holds one applied effect: amount, rate, use count with its limit,
 * turns, order, text and icons. Once its use limit is reached, its amount and rate read as 0.
 */
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using SelbeDex;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.Battle
{
    /// <summary>
    /// Holds the battle's reward entries and the icon objects of their drop and disappear
    /// animations. It is not a MonoBehaviour, so every coroutine runs on CBattle.m_Instance.
    /// </summary>
    public class CReward
    {
        /// <summary>
        /// Reward entries in the order they arrived. SetData replaces the whole list and
        /// AddDropList appends to it. GetCount, GetList and GetMiniTresureboxName read it.
        /// </summary>
        List<CBattleData.CReward> m_DropList;

        /// <summary>
        /// Icons spawned by the drop effect, keyed by the unit they fell from, until
        /// StartRewardDisappearEffect takes them. Dictionary.Add throws on a duplicate key, so a
        /// unit may drop again only after that method has cleared this map.
        /// </summary>
        Dictionary<AbstractUnit, List<GameObject>> m_DropObjs;
        /// <summary>
        /// Icons whose disappear coroutine is running. Each coroutine removes its own icon after
        /// destroying it, and Delete destroys any that remain.
        /// </summary>
        List<GameObject> m_DirectionObjs;
        /// <summary>
        /// The most recently started coroutine, from either effect. Each start overwrites it, and
        /// Delete stops the one held here.
        /// </summary>
        IEnumerator m_IEnum;
        // 内部データ
        //------------------------------------------
        //------------------------------------------

        public CReward()
        {
            // Everything starts empty, so the loops need no null checks, and a null m_IEnum tells
            // Delete there is no coroutine to stop.
            m_DropList = new List<CBattleData.CReward>();
            m_DropObjs = new Dictionary<AbstractUnit, List<GameObject>>();
            m_DirectionObjs = new List<GameObject>();
            m_IEnum = null;
        }

        // デストラクタ
        ~CReward()
        {
            
        }


        // リワードリストセット
        public void SetData(JsonNode i_JsonNode)
        {
            // Clearing first makes SetData a full replacement rather than an append.
            m_DropList.Clear();
            // Each child node is one entry. DispType and WrapImage are read without a key check,
            // while Objects is optional.
            foreach (JsonNode json_data in i_JsonNode)
            {
                CBattleData.CReward reward = new CBattleData.CReward();
                reward.m_DispType = json_data["DispType"].GetString();
                reward.m_WrapImage = json_data["WrapImage"].GetString();
                // A missing Objects key leaves the array null. The counting and drawing code reads
                // a null array as an empty one through ?? Enumerable.Empty.
                reward.m_Objects = null;
                if (json_data.KeyIsValid("Objects"))
                {
                    // The array is sized from the JSON count and filled by the index that Select
                    // pairs with each value, so object order matches the JSON order.
                    reward.m_Objects = new CBattleData.CObject[json_data["Objects"].Count];
                    foreach (var data in json_data["Objects"].Select((Value, Index) => new { Value, Index }))
                    {
                        reward.m_Objects[data.Index] = new CBattleData.CObject();
                        reward.m_Objects[data.Index].m_ID = data.Value["ID"].GetString();
                        reward.m_Objects[data.Index].m_Number = data.Value["Number"].GetInt();
                        reward.m_Objects[data.Index].m_Addition = data.Value["Addition"].GetInt();
                    }
                }
                m_DropList.Add(reward);
            }
        }


        // リワードリストセット
        public void AddDropList(CBattleData.CReward i_Item)
        {
            // The item box is refreshed with GetCount, which counts icons rather than entries. A
            // unit-type entry with three obtainable objects therefore raises the shown number by
            // three.
            m_DropList.Add(i_Item);
            // アイテム表示
            CBattleUI.m_Instance.m_BtlUiInfoPanel.SetItemBox(GetCount(), true);
        }

        /// <summary>
        /// Wraps the same list instance, so callers see later SetData or AddDropList changes, but
        /// they cannot modify the list through this type.
        /// </summary>
        public IReadOnlyList<CBattleData.CReward> GetList()
        {
            return m_DropList;
        }


        // 数を取得します
        public int GetCount()
        {
            // A chest-type entry counts as one if at least one of its objects lacks the lose flag.
            // A unit-type entry counts once per object without it, and any other DispType counts
            // nothing. Example: a chest entry with [lose, lose] adds 0, a chest entry with [lose,
            // keep] adds 1, and a unit entry with [keep, keep, lose] adds 2, for a total of 3.
            int num = 0;
            foreach (CBattleData.CReward reward in m_DropList)
            {
                if (reward.m_DispType == DItemDefine.REWARD_DISP_TC)
                {
                    // Loseフラグを除外する
                    int cnt = 0;
                    // Counts only the lose-flagged objects; a null array gives 0 here.
                    foreach (CBattleData.CObject obj in reward.m_Objects ?? Enumerable.Empty<CBattleData.CObject>())
                    {
                        if (DItemReward.GetData(obj.m_ID).m_bLoseFlag)
                        {
                            ++cnt;
                        }
                    }
                    // 空白でない
                    if (reward.m_Objects != null && reward.m_Objects.Length != cnt)
                    {
                        ++num;
                    }
                }
                else if (reward.m_DispType == DItemDefine.REWARD_DISP_UNIT)
                {
                    // Unit entries draw one icon per obtainable object, so each object is counted
                    // on its own.
                    foreach (CBattleData.CObject obj in reward.m_Objects ?? Enumerable.Empty<CBattleData.CObject>())
                    {
                        if (!DItemReward.GetData(obj.m_ID).m_bLoseFlag)
                        {
                            ++num;
                        }
                    }
                }
            }
            return num;
        }

        // リワードドロップのエフェクト開始
        public void StartRewardDropEffect(AbstractUnit i_Unit, CBattleData.CReward[] i_Reward)
        {
            // The enumerator is kept so that Delete can stop it. CBattle hosts the coroutine
            // because CReward cannot start one itself.
            m_IEnum = _StartRewardDropEffect(i_Unit, i_Reward);
            CBattle.m_Instance.StartCoroutine(m_IEnum);
        }

        // リワードドロップのエフェクト開始
        IEnumerator _StartRewardDropEffect(AbstractUnit i_Unit, CBattleData.CReward[] i_Reward)
        {
            // Scratch vector that the WaitWhile predicate below fills on every evaluation.
            Vector3 pos = default;
            // With a null or empty array the coroutine ends before the sound plays and before
            // anything is registered in m_DropObjs.
            if (i_Reward == null)
            {
                yield break;
            }
            if(i_Reward.Length == 0)
            {
                yield break;
            }

            // Landing offsets from the unit's spine position, picked by each icon's overall order.
            // There are 20 entries, and the index wraps with modulo, so the 21st icon reuses the
            // first offset. Every y is 0, so an offset moves the landing point only in x and z.
            Vector3[] init_offset = new Vector3[]
            {
                new Vector3(  0.0f,0.0f,-2.0f),
                new Vector3( -4.0f,0.0f,-2.0f), new Vector3( -2.0f,0.0f,-3.5f), new Vector3(  2.0f,0.0f, -3.5f), new Vector3(  4.0f,0.0f,-2.0f), new Vector3( 5.0f, 0.0f,-1.0f), new Vector3( 6.0f, 0.0f, -3.5f),
                new Vector3( -5.5f,0.0f,-3.5f), new Vector3(  8.0f,0.0f,-3.5f), new Vector3( -7.5f,0.0f,-4.0f), new Vector3( -9.5f,0.0f,-1.0f), new Vector3( 9.5f, 0.0f,-1.0f), new Vector3(-0.5f, 0.0f,-4.0f), new Vector3( 1.0f,0.0f,-5.0f), 
                new Vector3( -3.6f,0.0f,-5.0f), new Vector3( 3.6f,0.0f,-5.0f), new Vector3(-6.8f,0.0f,-1.0f), new Vector3( 6.8f,0.0f,-1.0f), new Vector3(11.0f,0.0f,-1.0f), new Vector3(-12.0f,0.0f,-1.0f) 
            };
            // フレーム数 ドロップして止まるまで
            //          ドロップして減速して止まるまで
            //          減速してターゲットまで移動終了まで
            int[] frame = new int[] { 10, 4, 4 };
            // all sums the three phases: 10 + 4 + 4 = 18. The x tween gets this unscaled total,
            // while each y phase gets its own count multiplied by CBattle.m_BtlSpeed.
            int all = 0;
            foreach (int num in frame)
            {
                all += num;
            }

            // The sound plays once per call, before any icon exists.
            CSound.PlaySE(20017, false);

            // These four lists and drop_objs run in parallel. Index i in each refers to the same
            // icon, and later loops index them all by i, so every add must happen in step.
            List<CPos1Move> pos_y = new List<CPos1Move>();
            List<CPos1Move> pos_x = new List<CPos1Move>();
            List<Vector3> start_pos = new List<Vector3>();
            List<Vector3> goal_pos = new List<Vector3>();

            // ドロップから止まるまで
            int frames = (int)(frame[0] * CBattle.m_BtlSpeed);

            List<GameObject> drop_objs = new List<GameObject>();
            // Numbers the icon names across all entries of this call (reward00, reward01, …). D2
            // pads to two digits, and 100 or more gives three.
            int drop_index = 0;
            foreach (CBattleData.CReward reward in i_Reward)
            {
                List<GameObject> objs = new List<GameObject>();
                // A chest-type entry draws a single icon however many objects it holds.
                if (reward.m_DispType == DItemDefine.REWARD_DISP_TC)
                {
                    // Loseフラグを除外する
                    int cnt = 0;
                    foreach (CBattleData.CObject obj in reward.m_Objects ?? Enumerable.Empty<CBattleData.CObject>())
                    {
                        if (DItemReward.GetData(obj.m_ID).m_bLoseFlag)
                        {
                            ++cnt;
                        }
                    }
                    // 空白でなければ
                    if (reward.m_Objects == null || reward.m_Objects.Length == cnt)
                    {
                        continue;
                    }

                    // ビジュアルが指定されていれば設定
                    Sprite drop_sprite = null;
                    // With a wrap image named, its bundle is opened if needed and its sprite
                    // loaded. An empty name, or a sprite that fails to load, leaves drop_sprite
                    // null and falls through to the chest lookup.
                    if(reward.m_WrapImage != "")
                    {
                        string path_to_dir = "Item/" + reward.m_WrapImage + ".png";
                        if (CAssetBundleMgr.IsOpen(reward.m_WrapImage + ".arc") == false)
                        {
                            CAssetBundleMgr.Open(reward.m_WrapImage + ".arc", false, false, null);
                        }
                        drop_sprite = CResource.LoadSprite(path_to_dir, UtDefine.EAssetBundleType.UI_Data_Common_Icon, "");
                    }

                    // Picks the chest image of the highest level among the entry's objects. maxLv
                    // starts at 0, so only a level above 0 replaces the default, and on ties the
                    // first object wins. Example: levels 1, 3, 3 give the first level-3 image.
                    if (drop_sprite == null)
                    {
                        // 宝箱の画像情報を取得する
                        string imgToUse = "Item/drop_03.png";
                        var maxLv = 0;
                        foreach (var obj in reward.m_Objects ?? Enumerable.Empty<CBattleData.CObject>())
                        {
                            var item = DItemReward.GetData(obj.m_ID);

                            var lv = 0;
                            var img = item.GetTreasureChestFilename(out lv);
                            if (maxLv < lv)
                            {
                                maxLv = lv;
                                imgToUse = img;
                            }
                        }
                        // The bundle name is the image's file name without folder or extension, so
                        // the default "Item/drop_03.png" opens "drop_03.arc".
                        var name = Path.GetFileNameWithoutExtension(imgToUse);
                        if (CAssetBundleMgr.IsOpen(name + ".arc") == false)
                        {
                            CAssetBundleMgr.Open(name + ".arc", false, false, null);
                        }
                        drop_sprite = CResource.LoadSprite(imgToUse, UtDefine.EAssetBundleType.UI_Data_Common_Icon, "");
                    }

                    objs.Add(CreateDropIcon(string.Format("reward{0:D2}", drop_index),i_Unit, drop_sprite));
                    ++drop_index;
                }
                else if (reward.m_DispType == DItemDefine.REWARD_DISP_UNIT)
                {
                    // A unit-type entry draws one icon per object that has a reward row, lacks the
                    // lose flag, has a setting row and has a non-empty icon name. Skipped objects
                    // do not use up a drop_index.
                    foreach (CBattleData.CObject obj in reward.m_Objects ?? Enumerable.Empty<CBattleData.CObject>())
                    {
                        DItemRewardData reward_data = DItemReward.GetData(obj.m_ID);
                        if (reward_data == null)
                        {
                            continue;
                        }
                        if(reward_data.m_bLoseFlag == true)
                        {
                            continue;
                        }
                        DItemSettingData data = DItemSetting.GetData(reward_data.m_sItemID);
                        if (data == null)
                        {
                            continue;
                        }
                        // The path is built before the emptiness check but is used only when the
                        // icon name is non-empty.
                        string path = "Item/" + data.m_sIcon + ".png";
                        if (string.IsNullOrEmpty(data.m_sIcon) == false)
                        {
                            if (CAssetBundleMgr.IsOpen(data.m_sIcon + ".arc") == false)
                            {
                                CAssetBundleMgr.Open(data.m_sIcon + ".arc", false, false, null);
                            }
                            objs.Add(CreateDropIcon(string.Format("reward{0:D2}", drop_index), i_Unit,CResource.LoadSprite(path, UtDefine.EAssetBundleType.UI_Data_Common_Icon, "")));
                            ++drop_index;
                        }
                    }
                }
                // Sets up each icon of this entry: it starts at the unit's "center" bone and aims
                // at the spine position plus an offset. drop_objs.Count - 1 selects the offset, so
                // offsets keep counting across entries instead of restarting per entry.
                foreach (var obj in objs.Select((Value, Index) => new { Value, Index }))
                {
                    drop_objs.Add(obj.Value);
                    // 初期位置取得
                    Vector3 tmp_pos = default;
                    i_Unit.GetBonePosition("center", out tmp_pos);
                    start_pos.Add(tmp_pos);
                    // The icon appears at the start point at once, before the first tween update.
                    obj.Value.transform.position = start_pos[start_pos.Count - 1];
                    // ゴール位置
                    goal_pos.Add(i_Unit.m_Spine.transform.position);
                    // Example: the third icon overall uses index 2 and lands at the spine position
                    // plus (-2, 0, -3.5).
                    goal_pos[goal_pos.Count - 1] += init_offset[(drop_objs.Count - 1)%init_offset.Length];
                    pos_y.Add(new CPos1Move());
                    pos_y[pos_y.Count - 1].Set(start_pos[start_pos.Count - 1].y);
                    // y accelerates down to the landing height over the first phase, while x moves
                    // linearly over the whole unscaled total.
                    pos_y[pos_y.Count - 1].Move(goal_pos[goal_pos.Count - 1].y, frames, CCounter.EType.Accele);
                    pos_x.Add(new CPos1Move());
                    pos_x[pos_x.Count - 1].Set(start_pos[start_pos.Count - 1].x);
                    pos_x[pos_x.Count - 1].Move(goal_pos[goal_pos.Count - 1].x, all, CCounter.EType.Linear);
                }
            }
            // Registered under the unit so that StartRewardDisappearEffect can find these icons.
            m_DropObjs.Add(i_Unit, drop_objs);
            // WaitWhile evaluates this predicate every frame, so the predicate itself advances the
            // tweens and places the icons. It keeps waiting while any y tween is moving, and x is
            // not checked. z is held at the goal z the whole time.
            WaitWhile wait = new WaitWhile(() =>
            {
                bool is_going = false;
                for (int i = 0; i < pos_y.Count; ++i)
                {
                    pos_y[i].Update();
                    pos_x[i].Update();
                    pos.x = pos_x[i].GetPos();
                    pos.y = pos_y[i].GetPos();
                    pos.z = goal_pos[i].z;
                    drop_objs[i].transform.position = pos;
                    if (pos_y[i].IsMove())
                    {
                        is_going = true;
                    }
                }
                return is_going;
            });
            // After this wait every icon sits at its landing height.
            yield return wait;

            // 減速のタイミング
            frames = (int)(frame[1] * CBattle.m_BtlSpeed);
            for (int i = 0; i < drop_objs.Count; ++i)
            {
                // The bounce rises by 60% of the fall height. Example: start y 2 and goal y 0 give
                // height 2, so the icon decelerates up to y 1.2 over 4 × speed frames.
                float height = start_pos[i].y - goal_pos[i].y;
                pos_y[i].Set(drop_objs[i].transform.position.y);
                pos_y[i].Move(drop_objs[i].transform.position.y + (height*0.60f), frames, CCounter.EType.Decele);
            }
            wait.Reset();
            // The same predicate is waited on again; it now follows the bounce targets just set in
            // pos_y.
            yield return wait;

            // 減速して目的地へタイミング
            frames = (int)(frame[2] * CBattle.m_BtlSpeed);
            // The last phase accelerates each icon from its bounce height back to its goal y,
            // ending the drop where the first phase landed.
            for (int i = 0; i < drop_objs.Count; ++i)
            {
                pos_y[i].Set(drop_objs[i].transform.position.y);
                pos_y[i].Move(goal_pos[i].y, frames, CCounter.EType.Accele);
            }
            wait.Reset();
            yield return wait;
        }

        // ドロップアイコンGameObject作成
        GameObject CreateDropIcon(string i_Name, AbstractUnit i_Unit, Sprite i_Sprite)
        {
            // Instantiates the drop prefab under the "Sphere" child of the enemy spine parent and
            // moves it to the BattleUnit layer. The prefab must contain "root/sphere" with a
            // SpriteRenderer.
            GameObject drop_object = CResource.LoadPrefab("item_drp.prefab", i_Name, CUnitManager.m_Instance.m_EnemySpinesParent.Find("Sphere"), UtDefine.EAssetBundleType.EnemyDrop);
            int layer = LayerMask.NameToLayer("BattleUnit");
            drop_object.SetLayer(layer, true);

            var renderer = drop_object.transform.Find("root/sphere").GetComponent<SpriteRenderer>();
            renderer.sprite = i_Sprite;
            // The +99 draws the icon above the unit it came from. Example: a spine sorting order
            // of 10 gives 109.
            renderer.sortingOrder = i_Unit.m_Spine.GetComponent<MeshRenderer>().sortingOrder + 99;


            return drop_object;
        }

        // ドロップ消滅エフェクト開始
        public void StartRewardDisappearEffect()
        {
            // Nothing is pending, for example on a second call with no drop in between, so the
            // call returns.
            if(m_DropObjs.Count == 0)
            {
                return;
            }
            CBattle battle = CBattle.m_Instance;
            // One disappear coroutine starts per icon, and m_IEnum ends up holding the last one.
            foreach (var drop_objs in m_DropObjs)
            {
                foreach (GameObject drop_obj in drop_objs.Value)
                {
                    m_IEnum = _StartRewardDisappearEffect(drop_obj);
                    battle.StartCoroutine(m_IEnum);
                }
                // The icons move to m_DirectionObjs so that Delete can still destroy the ones that
                // have not finished fading.
                m_DirectionObjs.AddRange(drop_objs.Value);
            }
            // Clearing lets each unit drop again and makes a repeated call a no-op.
            m_DropObjs.Clear();
        }

        // ドロップ消滅エフェクト開始
        IEnumerator _StartRewardDisappearEffect(GameObject i_DropObj)
        {
            // A random wait staggers the icons. The delay equals rand frames scaled by battle
            // speed. Example: rand 4, speed 1 and 30 fps wait 4 / 30 ≈ 0.13 s.
            uint rand = CGameManager.m_BtlRand.Rand(0U, 10U);
            yield return new WaitForSeconds((rand * CBattle.m_BtlSpeed) / CSystem.GetFps());

            WaitWhile wait = null;

            CSound.PlaySE(20018, false);

            // The burst effect is spawned in the VFX pool at the icon's position, with the icon's
            // sorting order and the BattleUnit layer.
            Transform vfx_dir = CBattle.m_Instance.GetVFXPool();
            // エフェクト再生
            GameObject eff_object_1 = CEffect.Play("ui_item_dropout", vfx_dir, i_DropObj.transform.Find("root/sphere").GetComponent<SpriteRenderer>().sortingOrder, CBattle.m_BtlSpeed, "BattleUnit");
            eff_object_1.transform.position = i_DropObj.transform.position;
            // 白く追加フェードエフェクト
            CPos1Move change_color_time = new CPos1Move();
            int frames = 7;
            frames = (int)(frames * CBattle.m_BtlSpeed);
            change_color_time.Set(0f);
            change_color_time.Move(1.0f, frames, CCounter.EType.Linear);
            Color color = new Color(1f, 1f, 1f, 0f);
            wait = new WaitWhile(() =>
            {
                change_color_time.Update();
                color.a = change_color_time.GetPos();
                i_DropObj.transform.Find("root/sphere").GetComponent<SpriteRenderer>().material.SetColor("_OverlayColor", color);
                return change_color_time.IsMove();
            });
            yield return wait;

            // スフィア吸い込みエフェクト
            // 加速度的に移動
            CPos1Move move_time = new CPos1Move();
            frames = 7;
            frames = (int)(frames * CBattle.m_BtlSpeed);
            move_time.Set(0f);
            move_time.Move(1f, frames, CCounter.EType.Accele);
            // 白く消滅フェード
            frames = 6;
            frames = (int)(frames * CBattle.m_BtlSpeed);
            change_color_time.Set(0f);
            change_color_time.Move(1.0f, frames, CCounter.EType.Linear);
            color = new Color(1f, 1f, 1f, 1f);
            float base_y = i_DropObj.transform.position.y;
            wait = new WaitWhile(() =>
            {
                change_color_time.Update();
                move_time.Update();
                color.a = 1f - change_color_time.GetPos();
                i_DropObj.transform.Find("root/sphere").GetComponent<SpriteRenderer>().color = color;
                Vector3 pos = i_DropObj.transform.position;
                pos.y = base_y + 3f * move_time.GetPos();
                return change_color_time.IsMove() || move_time.IsMove();
            });
            yield return wait;

            // The icon is destroyed and then removed from the list, so Delete never meets an icon
            // this coroutine already destroyed.
            Object.Destroy(i_DropObj);
            m_DirectionObjs.Remove(i_DropObj);
        }

        // ドロップ削除
        public void Delete(AbstractUnit i_Unit)
        {
            // Only the coroutine held in m_IEnum is stopped, and the icons still in
            // m_DirectionObjs are then destroyed.
            if (m_IEnum != null)
            {
                // コルーチン中断
                CBattle.m_Instance.StopCoroutine(m_IEnum);
            }
            foreach (GameObject obj in m_DirectionObjs)
            {
                Object.Destroy(obj);
            }
            m_DirectionObjs.Clear();
        }

        // ミニ宝箱を取得します
        // 一番段階の高い宝箱のファイル名を返す
        public string GetMiniTresureboxName()
        {
            // Finds the highest-level chest among the chest-type entries that have an obtainable
            // object and among the unit-type objects without the lose flag. It then returns that
            // image's small variant.
            var maxLv = 0;
            var imgToUse = "Item/drop_03.png";
            foreach (var reward in GetList())
            {
                if (reward.m_DispType == DItemDefine.REWARD_DISP_TC)
                {
                    // Loseフラグを除外する
                    int cnt = 0;
                    foreach (CBattleData.CObject obj in reward.m_Objects ?? Enumerable.Empty<CBattleData.CObject>())
                    {
                        if (DItemReward.GetData(obj.m_ID).m_bLoseFlag)
                        {
                            ++cnt;
                        }
                    }

                    // 空白でない
                    if (reward.m_Objects != null && reward.m_Objects.Length != cnt)
                    {
                        foreach (var obj in reward.m_Objects ?? Enumerable.Empty<CBattleData.CObject>())
                        {
                            var item = DItemReward.GetData(obj.m_ID);

                            // 宝箱の画像情報を取得する
                            // 一番段階の高い宝箱の画像を設定する
                            var lv = 0;
                            var img = item.GetTreasureChestFilename(out lv);
                            if (maxLv < lv)
                            {
                                maxLv = lv;
                                imgToUse = img;
                            }
                        }
                    }
                }
                else if (reward.m_DispType == DItemDefine.REWARD_DISP_UNIT)
                {
                    // 後から獲得可能なもののみ対象
                    foreach (var obj in reward.m_Objects ?? Enumerable.Empty<CBattleData.CObject>())
                    {
                        var item = DItemReward.GetData(obj.m_ID);
                        if (item.m_bLoseFlag)
                        {
                            continue;   // 取得できないものはスキップ
                        }

                        // 宝箱の画像情報を取得する
                        // 一番段階の高い宝箱の画像を設定する
                        var lv = 0;
                        var img = item.GetTreasureChestFilename(out lv);
                        if (maxLv < lv)
                        {
                            maxLv = lv;
                            imgToUse = img;
                        }
                    }
                }
            }

            // ミニアイコンの画像を作る
            int index = imgToUse.IndexOf(".png");
            // "_s" goes right before ".png", so "Item/drop_03.png" becomes "Item/drop_03_s.png". A
            // name without ".png" falls back to that small default.
            if(index >= 0)
            {
                imgToUse = imgToUse.Insert(index, "_s");
            }
            else
            {
                imgToUse = "Item/drop_03_s.png";
            }
            return imgToUse;
        }
    }

    /// <summary>
    /// ステータスバフのカテゴリー
    /// </summary>
    public class CStatusEffectCategory
    {
        /// <summary>
        /// The raw class string, set only by the constructor. CStatusEffect uses "" for an effect
        /// without a detail row, which makes every Is test false.
        /// </summary>
        public string m_ID { get; private set; }


        // カテゴリーID
        public const string ID_NONE = "none";
        public const string ID_BUFF = "rfc";
        public const string ID_BUFF_ATK = "atk_rfc";
        public const string ID_BUFF_DEF = "def_rfc";
        public const string ID_DEBUFF = "wea";
        public const string ID_CONDITION = "abn";
        public const string ID_INST_DEATH = "inst_death";
        private static readonly string[] IDList =
        {
            ID_NONE, ID_BUFF, ID_BUFF_ATK, ID_BUFF_DEF, ID_DEBUFF, ID_CONDITION, ID_INST_DEATH
        };

        public CStatusEffectCategory(string i_ID)
        {
            this.m_ID = i_ID;
        }

        /// <summary>
        /// 指定のバフカテゴリーか
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns></returns>
        public bool IsCategory(string i_ID)
        {
            // ID_BUFF and ID_DEBUFF are treated as group queries, and any other ID needs an exact
            // match. Example: with m_ID "atk_rfc", IsCategory(ID_BUFF) and IsCategory(ID_BUFF_ATK)
            // are true and IsCategory(ID_BUFF_DEF) is false.
            if (i_ID == ID_BUFF)
            {
                return IsBuff();
            }
            else if (i_ID == ID_DEBUFF)
            {
                return IsDebuff();
            }
            return (this.m_ID == i_ID);
        }

        /// <summary>
        /// バフか
        /// </summary>
        /// <returns></returns>
        public bool IsBuff()
        {
            // Counts the plain, attack and defence buff IDs as buffs.
            return m_ID == ID_BUFF || m_ID == ID_BUFF_ATK || m_ID == ID_BUFF_DEF;
        }

        /// <summary>
        /// 攻性回復バフか
        /// </summary>
        /// <returns></returns>
        public bool IsAtkBuff()
        {
            return m_ID == ID_BUFF_ATK;
        }

        /// <summary>
        /// 防性回復バフか
        /// </summary>
        /// <returns></returns>
        public bool IsDefBuff()
        {
            return m_ID == ID_BUFF_DEF;
        }

        /// <summary>
        /// デバフか
        /// </summary>
        /// <returns></returns>
        public bool IsDebuff()
        {
            return m_ID == ID_DEBUFF;
        }

        /// <summary>
        /// 状態異常か
        /// </summary>
        /// <returns></returns>
        public bool IsCondition()
        {
            return m_ID == ID_CONDITION;
        }

        /// <summary>
        /// 指定のスキルIDからバフかどうかを判定する
        /// </summary>
        /// <param name="i_SkillID"></param>
        /// <returns>バフならtrue、違えばfalse</returns>
        public static bool IsBuff(string i_SkillID)
        {
            // The static helpers look up the detail row of a skill effect and test its class
            // string. A missing row gives false.
            var skillData = DSkillEffectDetailList.GetData(i_SkillID);
            if (skillData == null)
            {
                return false;
            }

            var cat = new CStatusEffectCategory(skillData.m_sEffClass);
            return cat.IsBuff();
        }

        /// <summary>
        /// 指定のスキルIDからデバフかどうかを判定する
        /// </summary>
        /// <param name="i_SkillID"></param>
        /// <returns>デバフならtrue、違えばfalse</returns>
        public static bool IsDebuff(string i_SkillID)
        {
            var skillData = DSkillEffectDetailList.GetData(i_SkillID);
            if (skillData == null)
            {
                return false;
            }

            var cat = new CStatusEffectCategory(skillData.m_sEffClass);
            return cat.IsDebuff();
        }
        /// <summary>
        /// 指定のスキルIDから状態異常かを判定する
        /// </summary>
        /// <param name="i_SkillID"></param>
        /// <returns>状態異常ならtrue、違えばfalse</returns>
        public static bool IsCondition(string i_SkillID)
        {
            var skillData = DSkillEffectDetailList.GetData(i_SkillID);
            if (skillData == null)
            {
                return false;
            }

            var cat = new CStatusEffectCategory(skillData.m_sEffClass);
            return cat.IsCondition();
        }

        /// <summary>
        /// 指定のスキルIDから即死効果かを判定する
        /// </summary>
        /// <param name="i_SkillID"></param>
        /// <returns>即死効果ならtrue、違えばfalse</returns>
        public static bool IsInstantDeath(string i_SkillID)
        {
            var skillData = DSkillEffectDetailList.GetData(i_SkillID);
            if (skillData == null)
            {
                return false;
            }

            var cat = new CStatusEffectCategory(skillData.m_sEffClass);
            // An exact match, since ID_INST_DEATH is not one of the group IDs.
            return cat.IsCategory(ID_INST_DEATH);
        }
    }


    // 発動中のバフのデータクラス
    public class CStatusEffect
    {
        /// <summary>
        /// Names the event that should add to the use count. This class only stores it and returns
        /// it through GetCountUpTiming.
        /// </summary>
        public enum CountUpTiming
        {
            None,
            NAtkDamageDealt,        // 与ダメージ時
            AllDamageDealt,         // 与ダメージ時    単発
            AllDamageTaken,         // 被ダメージ時    単発
            PhyDamageDealt,         // 物理与ダメージ時
            PhyDamageTaken,         // 物理被ダメージ時
            SpeDamageDealt,         // 特殊与ダメージ時
            SpeDamageTaken,         // 特殊被ダメージ時
            SpecialSkill,           // 奥義使用時
            Smash,
            HealDealt,              // 与回復時        単発
            HealTaken,              // 被回復時        単発
            BackHeal,
            SpHealDealt,
        }

        /// <summary>
        /// 発動状態
        /// </summary>
        public enum ActiveState
        {
            None,   // 未判定
            Occ,    // 発動要求済
            Used,   // 発動済
        }

        /// <summary>
        /// 発動タイミング
        /// </summary>
        public enum ActiveTiming
        {
            ActStart,       // 行動開始時
            DamageTaken,    // 被ダメージ・回復直後
            TurnStart,      // ターン開始(GN)
            ChangedSelfHP,  // 自身のHP増減時

            // 使用することはない
            Default,        // 通常
        }

        /// <summary>
        /// A value type kept in the m_Context field. The field is not a property, so assignments
        /// such as m_Context.m_Value = … change the stored copy in place.
        /// </summary>
        public struct Data
        {
            public string m_Name;        // バフ名
            public string m_Explain;     // バフの説明文
            public string m_PopupText;      // ポップアップテキスト
            public double m_Value;           // バフ量
            public double m_Rate;    // バフ率
            public CountUpTiming m_CountUpTiming;       // バフ用カウントの上昇タイミング
            public int m_ActCount;       // バフ用カウント
            public int m_ActMax;        // バフカウントの上限
            public CStatusEffectCategory m_Category;       // バフ効果
            public int m_Time;       // バフの継続時間
            public int m_Order;         // 効果計算順
        }

        // 内部データ
        //------------------------------------------
        public AbstractUnit m_Unit { get; private set; }
        /// <summary>
        /// All numbers and text of the effect. m_ActMax of 0 or less means unlimited uses, as
        /// GetValue, GetRate and GetRemainNum read it.
        /// </summary>
        protected Data m_Context;
        public CSkillEffect m_SkillEffect { get; private set; }     // スキル効果のクラス参照
        public CSkillEffect.AddResult m_AddResult { get; set; }
        List<string> PanelIconList;
        /// <summary>
        /// Set from outside but readable only inside; Execute invokes it.
        /// </summary>
        public UnityEngine.Events.UnityAction m_Process { private get; set; }
        public UnityEngine.Events.UnityAction m_DeleteFunc { get; set; }
        /// <summary>
        /// Invoked by PopupCB when set.
        /// </summary>
        public UnityEngine.Events.UnityAction m_HitCB { private get; set; }     // ヒットタイミングコールバック
        public ActiveState m_ActiveState { get; set; }      // 発動状態
        public bool m_bShowIcon { get; set; }
        public bool m_bProvisional { get; set; }            // 仮発動状態
        /// <summary>
        /// Replaced when a killer trigger is set. m_PanelIconSprite keeps the sprite from the
        /// constructor, while m_PopupIconSprite follows the last SetKillerTrigger call.
        /// </summary>
        public Sprite m_IconSprite { get; private set; }
        public Sprite m_PanelIconSprite { get; private set; }
        public Sprite m_PopupIconSprite { get; private set; }
        public CKillerTrigger m_KillerTrigger { get; private set; }     // 専用キラー効果
        public string m_AttachID { get; set; }              // バフが乗っているID（キラー効果で使用）
        public ActiveTiming m_ActiveTiming { get; set; }    // 発動タイミング

        //=========================================================
        /// <summary>
        /// 各バフの取得を行います。
        /// </summary>
        //=========================================================
        public string GetName()
        {
            return m_Context.m_Name;
        }

        //=========================================================
        /// <summary>
        /// 各バフの取得を行います。
        /// </summary>
        //=========================================================
        public string GetExplain()
        {
            return m_Context.m_Explain;
        }

        //=========================================================
        /// <summary>
        /// 各バフの取得を行います。
        /// </summary>
        //=========================================================
        public string GetPopupText()
        {
            return m_Context.m_PopupText;
        }

        //=========================================================
        /// <summary>
        /// 各バフの取得を行います。
        /// </summary>
        //=========================================================
        public float GetValue()
        {
            // カウント回数制限の効果で上限に達しているなら効果は無し
            if (m_Context.m_ActMax > 0
                && m_Context.m_ActCount >= m_Context.m_ActMax)
            {
                return 0;
            }

            // The double is narrowed to float here, as in GetRate.
            return (float)m_Context.m_Value;
        }

        //=========================================================
        /// <summary>
        /// 各バフの取得を行います。
        /// </summary>
        //=========================================================
        public float GetRate()
        {
            // カウント回数制限の効果で上限に達しているなら効果は無し
            if (m_Context.m_ActMax > 0
                && m_Context.m_ActCount >= m_Context.m_ActMax)
            {
                return 0;
            }

            return (float)m_Context.m_Rate;
        }

        //=========================================================
        /// <summary>
        /// 各バフの取得を行います。
        /// </summary>
        //=========================================================
        public CStatusEffectCategory GetCategory()
        {
            return m_Context.m_Category;
        }

        //=========================================================
        /// <summary>
        /// 各カウントアップタイミングの取得を行います。
        /// </summary>
        //=========================================================
        public CountUpTiming GetCountUpTiming()
        {
            return m_Context.m_CountUpTiming;
        }

        /// <summary>
        /// バフレベルの計算に使用する効果回数の取得
        /// </summary>
        public long GetActCount()
        {
            // Widened from the stored int.
            return m_Context.m_ActCount;
        }

        //=========================================================
        /// <summary>
        /// 各バフの取得を行います。
        /// </summary>
        //=========================================================
        public int GetTime()
        {
            return m_Context.m_Time;
        }

        //=========================================================
        /// <summary>
        /// バフの効果の計算順の取得を行います。
        /// </summary>
        //=========================================================
        public int GetOrder()
        {
            return m_Context.m_Order;
        }


        //=========================================================
        /// <summary>
        /// 各バフの設定を行います。
        /// </summary>
        //=========================================================
        public void SetValue(double i_Value)
        {
            m_Context.m_Value = i_Value;
        }

        //=========================================================
        /// <summary>
        /// 各バフの設定を行います。
        /// </summary>
        //=========================================================
        public void SetRate(double i_Value)
        {
            m_Context.m_Rate = i_Value;
        }

        //=========================================================
        /// <summary>
        /// 各カウントアップタイミングの設定を行います。
        /// </summary>
        //=========================================================
        public void SetCountUpTiming(CountUpTiming i_Timing)
        {
            m_Context.m_CountUpTiming = i_Timing;
        }

        /// <summary>
        /// バフレベルの計算に使用する効果回数をセット
        /// </summary>
        public void SetActNum(int i_Num)
        {
            // Clamps to the limit only when one exists. Example: a limit of 3 with SetActNum(5)
            // stores 3, while a limit of 0 stores 5. Negative input is stored as given.
            if ((m_Context.m_ActMax > 0)
                && (i_Num > m_Context.m_ActMax))
            {
                // 最大値が設定されている
                m_Context.m_ActCount = m_Context.m_ActMax;
            }
            else
            {
                m_Context.m_ActCount = i_Num;
            }
        }

        //=========================================================
        /// <summary>
        /// バフの効果時間をセット
        /// </summary>
        //=========================================================
        public void SetTime(int i_Time)
        {
            m_Context.m_Time = i_Time;
        }

        /// <summary>
        /// 付与結果だけを持つ生成（付与できなかった時のポップアップ用）
        /// </summary>
        public CStatusEffect(CSkillEffect.AddResult i_Result)
        {
            // Only m_AddResult is set, and every other member keeps its default. GetCategory
            // returns null, and GetRemainNum returns -1 because m_ActMax is 0.
            m_AddResult = i_Result;
        }

        /// <summary>
        /// 付与時の生成
        /// The turns (-1 for no limit) and the use count come from the skill effect as rolled for
        /// this application. Name, category and icon come
        /// from the effect's detail row. An effect granted by a mode (i_bModeEffect) has no skill
        /// of its own, so its icon is shown whenever the row has one.
        /// </summary>
        public CStatusEffect(AbstractUnit i_Unit, CSkillEffect i_SkillEffect, CountUpTiming i_CountUpTiming, bool i_Provisional, int i_Order, bool i_bModeEffect = false, CKillerTrigger i_KillerTrigger = null)
        {
            m_Unit = i_Unit;
            m_SkillEffect = i_SkillEffect;
            m_AddResult = CSkillEffect.AddResult.Success;
            m_ActiveState = ActiveState.None;
            m_ActiveTiming = ActiveTiming.Default;
            m_bProvisional = i_Provisional;
            m_AttachID = "";

            // The amount and the rate start at 0: each kind of effect sets them itself once it is
            // added (SetValue/SetRate), or adds to them as it works.
            m_Context.m_Value = 0;
            m_Context.m_Rate = 0;
            m_Context.m_CountUpTiming = i_CountUpTiming;
            m_Context.m_ActCount = 0;
            // The use limit and the turns come from the skill effect as rolled for this
            // application. A limit of 0 or less means unlimited.
            m_Context.m_ActMax = i_SkillEffect.m_ActCount;
            m_Context.m_Time = i_SkillEffect.m_EffectTurn;
            m_Context.m_Order = i_Order;
            m_Context.m_Name = "";
            m_Context.m_Explain = "";
            m_Context.m_PopupText = "";
            // An empty category keeps GetCategory non-null even when no detail row exists.
            m_Context.m_Category = new CStatusEffectCategory("");

            var db = DSkillEffectDetailList.GetData(i_SkillEffect.m_SkillEffectID);
            if (db != null)
            {
                m_Context.m_Name = db.m_sDispText;
                m_Context.m_Explain = db.m_sEffInfo;
                m_Context.m_PopupText = db.m_sDispText;
                m_Context.m_Category = new CStatusEffectCategory(db.m_sEffClass);
                if (!string.IsNullOrEmpty(db.m_sIconImg))
                {
                    m_IconSprite = CResource.LoadSpriteCreate("Buff/" + db.m_sIconImg + ".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f);
                    // A mode effect shows its icon whenever the row has one. Any other effect
                    // starts at false here, and the candidate check below decides for it.
                    m_bShowIcon = i_bModeEffect;
                }
            }
            // The panel icon is captured before SetKillerTrigger can replace m_IconSprite.
            m_PanelIconSprite = m_IconSprite;

            // アイコン表示するかどうかの判定
            if (!i_bModeEffect && i_SkillEffect.m_SkillParam != null && i_SkillEffect.m_SkillParam.m_Candidate != null && i_SkillEffect.m_SkillParam.m_Candidate.Length > 0)
            {
                var skillSettingData = DSkillSetting.GetData(i_SkillEffect.m_SkillParam.m_Candidate[0].m_ID);
                if (skillSettingData != null)
                {
                    m_bShowIcon = skillSettingData.m_bIconDispFlag && m_IconSprite != null;
                }
            }

            // Applied last, so a trigger overrides the text, category and icon taken from the
            // detail row.
            SetKillerTrigger(i_KillerTrigger);
        }

        // デストラクタ
        ~CStatusEffect()
        {
        }

        //=========================================================
        /// <summary>
        /// 更新処理を行います。
        /// 効果時間があるバフの時間切れ判定はおこなわないのでスキルエフェクト側で判定が必要
        /// </summary>
        //=========================================================
        public void Update()
        {
            // Counts down to 0 and stops there, while values of 0 or less stay as they are, so -1
            // stays unlimited. Example: 2 → 1 → 0 → 0.
            if(m_Context.m_Time > 0)
            {
                m_Context.m_Time--;
            }
        }

        //=========================================================
        /// <summary>
        /// 発動関数呼び出し
        /// </summary>
        //=========================================================
        public void Execute()
        {
            // Does nothing when no process was assigned.
            m_Process?.Invoke();
        }

        /// <summary>
        /// バフレベルの計算に使用する効果回数の加算
        /// </summary>
        //=========================================================
        public void AddActCount()
        {
            // Stops at the limit; SetActNum would clamp anyway, but this return also skips the
            // record below.
            if (m_Context.m_ActMax > 0
                && m_Context.m_ActCount >= m_Context.m_ActMax)
            {
                // 最大値が設定されていて、すでに最大値に到達
                return;
            }

            this.SetActNum(m_Context.m_ActCount + 1);

            // 根性発動回数の記録
            if (m_SkillEffect.m_SkillEffectID == "exc_45")
            {
                // Each accepted increment of an effect with this ID also adds one to the battle's
                // m_GutsHeal counter.
                CBattle.m_Instance.m_Achievement.m_GutsHeal++;
            }
        }

        /// <summary>
        /// 効果の計算に使用する値を0にする
        /// </summary>
        //=========================================================
        public void ResetEffect()
        {
            // Only the amount, the rate and the count reset; the limit and the turns stay as they
            // are.
            m_Context.m_Value = 0;
            m_Context.m_Rate = 0;
            m_Context.m_ActCount = 0;
        }

        /// <summary>
        /// 残効果回数を取得
        /// −1＝無制限
        /// </summary>
        /// <returns></returns>
        public long GetRemainNum()
        {
            if (m_Context.m_ActMax <= 0)
            {
                return -1;   // 効果回数無限
            }

            // Example: a limit of 3 with a count of 1 leaves 2.
            return m_Context.m_ActMax - m_Context.m_ActCount;
        }

        // キラー効果の特殊処理用
        public void SetKillerTrigger(CKillerTrigger i_Trigger)
        {
            // A non-null trigger replaces the text, category and icon with the killer row, resets
            // the count to 0 and restores the limit and turns from the skill effect. This needs a
            // killer row for the ID and at least one candidate on the skill.
            m_KillerTrigger = i_Trigger;
            if (m_KillerTrigger != null)
            {
                // DB情報を当てはめて再計算する
                var db = DSkillKillerEffectSetting.GetData(m_KillerTrigger.m_ID);
                m_Context.m_Explain = db.m_sDispText;
                m_Context.m_Name = db.m_sDispText;
                m_Context.m_PopupText = db.m_sDispText;
                m_Context.m_ActMax = m_SkillEffect.m_ActCount;
                m_Context.m_ActCount = 0;
                m_Context.m_Time = m_SkillEffect.m_EffectTurn;
                m_Context.m_Category = new CStatusEffectCategory(db.m_sEffClass);
                m_IconSprite = CResource.LoadSpriteCreate("Buff/" + db.m_sIconImg + ".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f);
                // アイコン表示するかどうかの判定
                var skillSettingData = DSkillSetting.GetData(m_SkillEffect.m_SkillParam.m_Candidate[0].m_ID);
                if (skillSettingData != null)
                {
                    // Unlike the constructor, this does not also require a loaded icon.
                    m_bShowIcon = skillSettingData.m_bIconDispFlag;
                }
            }

            // ポップアップに使用するだけなのでコピーで別物にしている
            m_PopupIconSprite = m_IconSprite;
        }

        /// <summary>
        /// Invokes the hit callback when one is set. Derived classes can override it.
        /// </summary>
        virtual public void PopupCB()
        {
            if (m_HitCB != null)
            {
                m_HitCB();
            }
        }
    }
}
