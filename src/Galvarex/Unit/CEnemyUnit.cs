/*
 * Builds and runs one enemy combatant in a battle. Either construction or JSON restore fills the
 * unit from quest master data, and LoadSpineAsync then loads its Spine avatar, texture, idle loop,
 * constant effect and shadow. During a fight, the battle code calls the damage, critical, HP and
 * death methods. Outgoing damage runs through GetPhyDamage, GetSpeDamage or GetMultipleDamage:
 * each computes a base value and a buff coefficient and passes both to the shared GetDamage.
 * Damage taken is totalled in the nested Achievement so it can be saved and restored. SetData also
 * registers the unit in one of CUnitManager's lists.
 */
namespace Galvarex.Unit
{
    using Galvarex.Battle;
    using Galvarex.Battle.Skill;
    using Galvarex.Battle.UI;
    using Galvarex.Game;
    using Galvarex.MD;
    using Spine.Unity;
    using SelbeDex;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using UnityEngine;
using SelbeDex.Json;

    /**
	* @brief バトル中に表示する敵ユニット
	*/
    public class CEnemyUnit : AbstractUnit
    {
        /// <summary>
        /// Set from the constructor argument or from the restored JSON. It stays unassigned when
        /// the unit ID is empty.
        /// </summary>
        public string m_UniqueID { private set; get; }      // 敵ユニークID
        /// <summary>
        /// Grid position key read by GetDefaultPosition. It starts as an empty string and is filled
        /// in by outside callers or by SetData.
        /// </summary>
        public string m_PositionID { set; get; }            // 敵ポジションID
        /// <summary>
        /// Wave in which the unit appears. It comes from the constructor or from the saved
        /// "PopWaveNo" value.
        /// </summary>
        public int m_PopWaveNo { private set; get; }        // 登場Wave番号

        /// <summary>
        /// Created together with the unit, so AddHp can always add to it. It is restored from the
        /// optional "Log" JSON node.
        /// </summary>
        public Achievement m_Achievement { private set; get; } = new Achievement();     // アチーブメント

        // コンストラクタ
        public CEnemyUnit(string i_ID, string i_UniqueID, string i_ParamID, string i_Size, int i_WaveNo) : base(i_ID)
        {
            // Avatar scale and the constant effect come from master data. When the param ID has no
            // row, both keep whatever the base class gave them.
            MD.DQuestBattleEnemyParamData tData = DQuestBattleEnemyParam.GetData(i_ParamID);
            if (tData != null)
            {
                m_AvatarScale = tData.m_pAvatarScale;
                m_EffectName = tData.m_sAlwaysEffID;
            }

            // BaseID取得
            if (!string.IsNullOrEmpty(m_ID))
            {
                m_UniqueID = i_UniqueID;
                m_PositionID = "";

                // The base ID is the first two underscore-separated parts of the ID, e.g.
                // "aaa_bbbbb_c_001" gives "aaa_bbbbb". An ID with no underscore leaves m_BaseID
                // untouched.
                string[] tCut = m_ID.Split('_');
                if (2 <= tCut.Length)
                {
                    m_BaseID = tCut[0] + '_' + tCut[1];
                }
            }

            // The parameter object is built after m_BaseID is derived, so it receives that value.
            // SetSkill runs straight away, so skills exist before any battle call.
            m_Param = new CEnemyParam(this, m_ID, m_BaseID, i_ParamID, i_Size);
            (m_Param as CEnemyParam).SetSkill();
            // Holds the stat additions that the damage methods add to the unit's own attack
            // values.
            m_FragmentParam = new CFragmentParam(this);
            m_ResourceType = ResourceType.Enemy;

            m_PopWaveNo = i_WaveNo;
        }
        // デストラクタ
        ~CEnemyUnit()
        {
        }

        /**
		* @brief アバターのベースIDを取得
		* @param i_BoneID スパインID
		*/
        public static string GetAvatarBaseID(string i_BoneID)
        {
            // Returns an empty string when the name neither matches the enemy pattern nor has more
            // than three parts.
            string tBaseID = "";

            string[] tCut = i_BoneID.Split('_');
            // The pattern is three lowercase letters or digits, five more, one more, then three
            // digits, all joined by underscores. Match is unanchored, so the equality test below
            // is what forces the whole name to fit. For example, "ab1_cd2ef_g_012" counts as an
            // enemy name, but "xab1_cd2ef_g_012" does not.
            Regex tRegex = new Regex(@"[a-z0-9]{3}_[a-z0-9]{5}_[a-z0-9]_[0-9]{3}"
                                        , RegexOptions.Compiled);
            Match tMatch = tRegex.Match(i_BoneID);
            //既存のエネミーと判定できる名前の場合
            if (tMatch.ToString() == i_BoneID)
            {
                // Enemy names keep their first two parts, so "ab1_cd2ef_g_012" gives "ab1_cd2ef".
                if (tCut.Length >= 2)
                {
                    tBaseID = tCut[0] + '_' + tCut[1];
                }
            }
            //キャラクター
            else if (tCut.Length > 3)
            {
                // Other names need at least four parts and keep the first three. For example,
                // "a_b_c_d" gives "a_b_c", while "a_b_c" gives an empty string.
                tBaseID = tCut[0] + '_' + tCut[1] + '_' + tCut[2];
            }

            return tBaseID;
        }

        /**
		* @brief 復元
		* @param i_Json 変換元データ
		*/
        public void SetData(JsonNode i_Json)
        {
            // A null node leaves the unit as the constructor built it, and it joins neither the
            // front list nor the dead list.
            if (i_Json == null)
            {
                return;
            }

            //基底クラスの変数を設定する
            base.SetData(i_Json);

            //ユニークIDの設定
            m_UniqueID = i_Json["UniqueID"].GetString();

            //ポジションIDの設定
            m_PositionID = i_Json["PositionID"].GetString();

            //敵ユニット設定
            if (i_Json["IsFront"].GetBool())
            {
                // Each call adds the unit to exactly one list: the front list, or the dead list.
                CUnitManager.m_Instance.m_FrontEnemyUnits.Add(this);
            }
            else
            {
                // A unit saved as not at the front is marked dead in its parameters before it
                // joins the dead list.
                m_Param.SetDead();
                CUnitManager.m_Instance.m_DeadEnemyUnits.Add(this);
            }

            //アバター関係
            m_AvatarBoneID = i_Json["AvatarBoneID"].GetString();
            m_AvatarTexID = i_Json["AvatarTexID"].GetString();

            m_PopWaveNo = i_Json["PopWaveNo"].GetInt();

            CEnemyParam tEnemyParam = m_Param as CEnemyParam;
            // The param must be restored before the master-data lookup, because m_ParamID comes
            // from the restored "Param" node. The lookup then refreshes the scale and effect for
            // that ID.
            tEnemyParam.SetData(i_Json["Param"]);
            MD.DQuestBattleEnemyParamData tData = DQuestBattleEnemyParam.GetData(tEnemyParam.m_ParamID);
            if (tData != null)
            {
                m_AvatarScale = tData.m_pAvatarScale;
                m_EffectName = tData.m_sAlwaysEffID;
            }

            // "Log" is optional. Without it, the achievement keeps its current total.
            if (i_Json.KeyIsValid("Log"))
            {
                m_Achievement.SetData(i_Json["Log"]);
            }
        }

        // Spine読み込み完了待機
        public IEnumerator LoadSpineAsync(string i_BoneID, string i_TexID, Transform i_Parent)
        {
            // Both IDs are stored before the empty check, so they are kept even when nothing gets
            // loaded.
            m_AvatarBoneID = i_BoneID;
            m_AvatarTexID = i_TexID;

            //ボーンIDが設定されていない場合はリターン
            if (m_AvatarBoneID == "")
            {
                // With an empty bone ID the coroutine ends, and no Spine, texture, effect or
                // shadow is created.
                yield break;
            }

            //アセットバンドルの読込
            int tHandleIndex = CAssetBundleMgr.Open(m_AvatarBoneID + ".arc");
            // The bundle opened from the bone ID is kept so the shadow step can test whether it
            // holds a unit-specific shadow prefab. This happens for enemy names and character
            // names alike.
            CAssetBundle enemy_ab = CAssetBundleMgr.GetAssetBundle(tHandleIndex);

            //スパインの読込
            string tBaseID = "";
            string[] tCut = m_AvatarBoneID.Split('_');
            bool tResult = false;

            //既存のエネミーと判定できる名前の場合
            Regex tRegex = new Regex(@"[a-z0-9]{3}_[a-z0-9]{5}_[a-z0-9]_[0-9]{3}"
                                        , RegexOptions.Compiled);
            Match tMatch = tRegex.Match(m_AvatarBoneID);
            // This is the same full-match test as in GetAvatarBaseID. It decides whether the
            // avatar loads as an enemy or a character resource, which in turn sets m_ResourceType,
            // the length of the base ID and the bundle type.
            if (tMatch.ToString() == m_AvatarBoneID)
            {
                m_ResourceType = ResourceType.Enemy;
                if (2 <= tCut.Length)
                {
                    tBaseID = tCut[0] + '_' + tCut[1];
                }

                m_AvatarBaseID = tBaseID;
                // The prefab path is base/bone/bone.prefab, e.g.
                // "ab1_cd2ef/ab1_cd2ef_g_012/ab1_cd2ef_g_012.prefab".
                string tPath = m_AvatarBaseID + '/' + m_AvatarBoneID + '/' + m_AvatarBoneID + ".prefab";
                // Yielding the inner coroutine waits for the base-class load to finish. Success is
                // judged only by whether m_Spine is set afterwards.
                yield return LoadSpineAsync(tPath, i_Parent, UtDefine.EAssetBundleType.Enemies);

                tResult = m_Spine != null;
            }
            else
            {
                m_ResourceType = ResourceType.Character;
                if (3 < tCut.Length)
                {
                    // Character base IDs keep three parts. A name with three parts or fewer leaves
                    // the base ID empty, so the path starts with "/".
                    tBaseID = tCut[0] + '_' + tCut[1] + '_' + tCut[2];
                }

                m_AvatarBaseID = tBaseID;
                string tPath = m_AvatarBaseID + '/' + m_AvatarBoneID + '/' + m_AvatarBoneID + ".prefab";
                yield return LoadSpineAsync(tPath, i_Parent, UtDefine.EAssetBundleType.Character);

                tResult = m_Spine != null;

                //illust側のアセットバンドルはコストが高いのでキャラクタースパイン終了後に読み込む（タイミングに注意）
                CAssetBundleMgr.Open(m_AvatarBoneID + "_illust.arc");
                m_AssetBundleHandleCommon = CAssetBundleMgr.Open(m_AvatarBaseID + "_cmn.arc");
            }

            //テクスチャの読込
            if (tResult && m_AvatarTexID != "")
            {
                // The atlas path reuses the avatar folder with the texture ID, e.g.
                // base/bone/tex_Atlas.asset. A failed swap clears tResult and skips all of the
                // setup below.
                string tPath = m_AvatarBaseID + '/' + m_AvatarBoneID + '/' + m_AvatarTexID + "_Atlas.asset";
                tResult = ChangeTexture(tPath);
            }

            if (tResult)
            {
                // Applies the mirrored master-data scale and enables the collider again when that
                // scale is nonzero.
                SetScale(1, 1);
                // The idle loop starts at a time of Rand(0,1000)/1000, e.g. a draw of 437 gives
                // 0.437. This consumes one draw from the battle RNG for every loaded enemy.
                Play("idle_a", true, (float)CGameManager.m_BtlRand.Rand(0,1000)/1000f);

                //常時エフェクトが指定してある場合は生成
                if (m_EffectName != "")
                {
                    // The constant effect follows the "root" bone at unit scale and at the current
                    // battle speed.
                    PlayEffect(m_EffectName, "root", new Vector3(1, 1, 1),new Vector3(0,0,0), CBattle.m_BtlSpeed);
                }

                //影を表示する
                string tShadowPath = m_AvatarBaseID + '/' + m_AvatarBoneID + '/' + m_AvatarBoneID + "_shadow.prefab";
                GameObject tShadowObj = null;
                // A shadow prefab inside the opened bundle is preferred. Otherwise the shared
                // "shadow_com.prefab" from the Character_Mat bundle is loaded, and the fallback is
                // logged.
                if (enemy_ab.Contains(tShadowPath, UtDefine.EAssetBundleType.Enemies))
                {
                    tShadowObj = CResource.LoadPrefab(tShadowPath, "shadow", m_Spine.transform, UtDefine.EAssetBundleType.Enemies);
                }
                else
                {
                    CBattle.Log("Spine:" + m_AvatarBoneID + " は固有の影がないので汎用影を表示します");
                    tShadowObj = CResource.LoadPrefab("shadow_com.prefab", "shadow", m_Spine.transform, UtDefine.EAssetBundleType.Character_Mat);
                }
                if (tShadowObj != null)
                {
                    // 以前のままだとスキル発動時に消えてしまうので
                    tShadowObj.SetLayer(LayerMask.NameToLayer("BattleUnit"));
                    // A BoneFollower bound to the "root" bone keeps the shadow under the skeleton
                    // while it animates.
                    BoneFollower tBF = tShadowObj.AddComponent<BoneFollower>();
                    tBF.skeletonRenderer = m_SkeletonAnimation;
                    tBF.Initialize();
                    tBF.SetBone("root");
                }
            }
        }

        public override void SetScale(float i_X, float i_Y)
        {
            // Without a loaded skeleton nothing changes, including the collider state.
            if (m_SkeletonAnimation == null)
            {
                return;
            }
            // ScaleX is negated so the avatar is drawn mirrored. For example, i_X 1 with
            // m_AvatarScale 1.2 gives ScaleX -1.2 and ScaleY 1.2.
            m_SkeletonAnimation.skeleton.ScaleX = -(i_X * m_AvatarScale);
            m_SkeletonAnimation.skeleton.ScaleY = i_Y * m_AvatarScale;

            // A zero on either axis, whether from the input or from a zero master scale, disables
            // the collider. Any other scale enables it, so SetScale(1, 1) after SetScale(0, 0)
            // turns it back on.
            if (m_SkeletonAnimation.skeleton.ScaleX == 0 || m_SkeletonAnimation.skeleton.ScaleY == 0)
            {
                DisableCollider();
            }
            else
            {
                EnableCollider();
            }
        }

        /**
		* @brief ボイス再生
		* @param i_Category プレイしたいカテゴリ
		* @return ハンドルID
		*/
        public override long PlayVoice(CGameVoice.Category i_Category)
        {
            //引数がエネミー用以外のボイスタイプの場合はエラーハンドルを返す
            if ((i_Category != CGameVoice.Category.special_skill) &&
                (i_Category != CGameVoice.Category.normal_attack) &&
                (i_Category != CGameVoice.Category.damage) &&
                (i_Category != CGameVoice.Category.death) &&
                (i_Category != CGameVoice.Category.enemy_support_skill_1) &&
                (i_Category != CGameVoice.Category.enemy_support_skill_2) &&
                (i_Category != CGameVoice.Category.enemy_support_skill_3) &&
                (i_Category != CGameVoice.Category.enemy_support_skill_4) &&
                (i_Category != CGameVoice.Category.enemy_active_skill_1) &&
                (i_Category != CGameVoice.Category.enemy_active_skill_2) &&
                (i_Category != CGameVoice.Category.enemy_active_skill_3) &&
                (i_Category != CGameVoice.Category.enemy_active_skill_4) &&
                (i_Category != CGameVoice.Category.enemy_random_skill_1) &&
                (i_Category != CGameVoice.Category.enemy_random_skill_2) &&
                (i_Category != CGameVoice.Category.enemy_random_skill_3) &&
                (i_Category != CGameVoice.Category.enemy_random_skill_4) &&
                (i_Category != CGameVoice.Category.enemy_fast_skill) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_1_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_1_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_1_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_1_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_1_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_2_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_2_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_2_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_2_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_2_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_3_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_3_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_3_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_3_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_3_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_4_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_4_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_4_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_4_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_4_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_5_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_5_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_5_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_5_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_5_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_6_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_6_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_6_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_6_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_6_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_7_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_7_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_7_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_7_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_7_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_8_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_8_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_8_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_8_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_8_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_9_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_9_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_9_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_9_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_9_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_10_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_10_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_10_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_10_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_10_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_11_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_11_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_11_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_11_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_11_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_12_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_12_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_12_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_12_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_12_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_13_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_13_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_13_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_13_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_13_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_14_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_14_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_14_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_14_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_14_5) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_15_1) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_15_2) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_15_3) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_15_4) &&
                (i_Category != CGameVoice.Category.enemy_fix_skill_15_5) &&
                (i_Category != CGameVoice.Category.encount_direction))
            {
                // Categories outside the enemy set above return -1 before any master data or sound
                // bank is read.
                return -1;
            }

            //エネミーパラメータデータを取得
            MD.DQuestBattleEnemyParamData tEnemyData = DQuestBattleEnemyParam.GetData((m_Param as CEnemyParam).m_ParamID);
            string tBaseID = tEnemyData.m_sVoicePackID;

            //乱数に使用する変数
            uint tTotal = 0;
            //重みの入ったVoiceDataリスト
            System.Collections.Generic.List<(string, MD.DCharacterVoiceData)> tListVoiceData = new System.Collections.Generic.List<(string, MD.DCharacterVoiceData)>();
            //ボイスパックのリスト
            System.Collections.Generic.List<MD.DCharacterVoicePackData> tVoPack = new System.Collections.Generic.List<MD.DCharacterVoicePackData>();

            //追加ボイスパックでない場合はリストに追加
            if (!string.IsNullOrEmpty(tEnemyData.m_sVoicePackID))
            {
                // The main voice pack goes first, followed by the non-empty additional packs in
                // listed order. This order sets both the order of candidates and which bank is
                // tried first at playback.
                tVoPack.Add(MD.DCharacterVoicePack.GetData(tEnemyData.m_sVoicePackID));
            }

            //追加ボイスパックをリストに追加
            foreach (string id in tEnemyData.m_sAddVoPackID)
            {
                //追加ボイスパックが入っていない場合はコンテニュー
                if (string.IsNullOrEmpty(id)) continue;
                //追加ボイスパックをリストに追加
                tVoPack.Add(MD.DCharacterVoicePack.GetData(id));
            }

            //ボイスパックを全て取る
            foreach (MD.DCharacterVoicePackData vp in tVoPack)
            {
                //ボイスパックからvoiceIDを取る
                foreach (string id in vp.m_sVoiceID)
                {
                    //voiceIDからボイスデータを取る
                    MD.DCharacterVoiceData vd = MD.DCharacterVoice.GetData(id);
                    // A voice qualifies only when its category string equals the enum name, e.g.
                    // Category.damage matches "damage".
                    if (vd == null || vd.m_sCategory != i_Category.ToString()) continue;
                    //共通フラグがtrueの場合カテゴリが一招目の場合のみ重複確認
                    if (vd.m_bCommonFlag && (tListVoiceData.Where(x => x.Item2.m_sID == id).Count() > 0)) continue;

                    //ボイスデータとパック名をリストに追加
                    tListVoiceData.Add((vp.m_sID, vd));
                    // A common-flag voice already collected from an earlier pack is skipped, so it
                    // counts once. A voice without the flag is added once for every pack that
                    // lists it. The weights sum for the draw, e.g. candidates weighted 30 and 70
                    // give tTotal 100.
                    tTotal += (uint)vd.m_iWeight;
                }
            }

            //そもそもリストに一個も入っていない場合はエラーハンドルリターン
            if (tListVoiceData.Count == 0) return -1;

            //乱数取得
            uint bt_rand = CGameManager.m_BtlRand.Rand(tTotal);
            //初期化
            tTotal = 0;

            //重みの入ったVoiceDataリストからIndexを取得
            int tIndex = 0;
            // The cumulative walk picks the slot that holds the draw. With weights 30 and 70 and a
            // draw of 45, the slot [0,30) misses and tTotal becomes 30; the slot [30,100) holds
            // 45, so index 1 is chosen. If no slot holds the draw, index 0 stays.
            foreach (var x in tListVoiceData.Select((Value, Index) => new { Value, Index }))
            {
                if (tTotal <= bt_rand && bt_rand < (tTotal + x.Value.Item2.m_iWeight))
                {
                    tIndex = x.Index;
                    break;
                }
                else tTotal += (uint)x.Value.Item2.m_iWeight;
            }

            //ボイスデータを取る
            MD.DCharacterVoiceData voiceData = tListVoiceData[tIndex].Item2;

            // Only the first main-data entry is ever played, and a voice with no entries returns
            // -1.
            if (voiceData.m_MainData.Length == 0) return -1;

            //ボイスパックを全て取る
            foreach (MD.DCharacterVoicePackData vp in tVoPack)
            {
                string vp_name = vp.m_sID;
                // Common-flag voices are looked up as the pack ID followed by the file name. Other
                // voices use the file name as it is.
                string voice_id = voiceData.m_MainData[0].m_sFile;

                //共通フラグがtrueの場合はボイスパック名+ボイスファイル名をボイスID名にする
                if (voiceData.m_bCommonFlag) voice_id = vp_name + voiceData.m_MainData[0].m_sFile;

                //bank用のhandleIDを初期化
                long tBankHandle = -1;

                //指定されたボイスパックのbank読込
                if (string.IsNullOrEmpty(voiceData.m_MainData[0].m_sPackFile))
                {
                    // The bank is loaded by the pack's own ID, unless the voice names a pack file.
                    // In that case the same pack file is loaded for every pack tried.
                    tBankHandle = CSound.LoadVoice(vp_name);
                }
                //固有パックが設定されていたら読込
                else
                {
                    tBankHandle = CSound.LoadVoice(voiceData.m_MainData[0].m_sPackFile);
                }

                //音源があるか確認
                if (CSound.ExistVoice(tBankHandle, voice_id))
                {
                    // Packs are tried in list order, and the first bank that contains the voice
                    // plays it. If no tried bank has it, the method returns -1.
                    return CGameVoice.PlayFile(vp_name, voice_id, voiceData.m_MainData[0].m_sPackFile);
                }
            }

            //音源がない場合はエラーハンドルを返す
            return -1;
        }

        public override void OnDispose()
        {
        }

        /**
		* @brief テクスチャ変更
		* @param i_Path 変更するテクスチャパス
		*/
        bool ChangeTexture(string i_Path)
        {
            // Atlases are always read as Enemies-type assets, including for avatars loaded as
            // characters.
            return ChangeTexture(i_Path, UtDefine.EAssetBundleType.Enemies);
        }

        /**
		* @brief エフェクトのプレイ
		* @param i_EffName エフェクト名
		* @param i_BoneName 追従させるボーンの名前
		* @param i_Scale エフェクトの大きさ
		* @param i_Rotation エフェクトの角度
		* @param i_Speed エフェクトの速度
		* @param i_LayerName 再生するレイヤー名
        * @return effect object
		*/
        public override GameObject PlayEffect(string i_EffName, string i_BoneName, Vector3 i_Scale, Vector3 i_Rotation, float i_Speed, string i_LayerName = "BattleUnit")
        {
            string tBoneName = i_BoneName;
            // Passes everything to the base, with the layer defaulting to "BattleUnit".
            return base.PlayEffect(i_EffName, tBoneName, i_Scale, i_Rotation, i_Speed, i_LayerName);
        }

        /**
		* @brief パラメータ取得
		* @return パラメータ
		*/
        public CEnemyParam GetParam()
        {
            // The as-cast yields null when the base parameter is not a CEnemyParam.
            return base.GetParam() as CEnemyParam;
        }

        /**
		* @brief 現在HP加算
		* @param i_val 増減値
		*/
        public override void AddHp(long i_Val)
        {
            //アチーブメント情報収集
            if (i_Val < 0)
            {
                // Negative values are damage, so AddHp(-300) adds 300 to the achievement total,
                // while healing leaves the total unchanged. The parameter HP changes in both
                // cases.
                m_Achievement.m_TakenDamage += -i_Val;
            }

            m_Param.AddHp(i_Val);
        }

        /**
		* @brief HPダメージを表示する
		* @param i_Val HP変化量
		* @param i_bCritical クリティカルかどうか
		* @param i_AtkCat 攻撃カテゴリ
		* @param i_HitType ヒットタイプ
		* @param i_bSmash スマッシュ中のバースト表記か
		* @param i_Visible 表示するかどうか
		*/
        public override void ShowHpDamageUI(long i_Val, bool i_bCritical, BattleDefine.AtkCategory i_AtkCat, BattleDefine.HitType i_HitType = BattleDefine.HitType.Hit, bool i_bSmash = false, bool i_Visible = true)
        {
            //演出データ作成
            _ShowHpDamageUI(i_Val, i_bCritical, i_AtkCat, i_HitType, i_bSmash, i_Visible);

            //HPゲージ表示
            int tEnemyIndex = CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf(this);
            (m_Param as CEnemyParam).m_InfoUI.SetEnemyHpBar(true);
        }

        /**
		* @brief HP回復を表示する
		*/
        public override void ShowHpHealUI(long i_Val, bool i_bCritical = false, BattleDefine.HitType i_HitType = BattleDefine.HitType.Hit, bool i_Visible = true)
        {
            // Only the displayed HP changes here; m_Param.m_Hp, which GetHp returns, is not
            // touched. The result is clamped to 0..m_HpMaxUI, e.g. 900 + 300 with a maximum of
            // 1000 gives 1000.
            m_Param.m_HpUI += i_Val;
            if (m_Param.m_HpUI > m_Param.m_HpMaxUI)
            {
                m_Param.m_HpUI = m_Param.m_HpMaxUI;
            }

            if (m_Param.m_HpUI < 0)
            {
                m_Param.m_HpUI = 0;
            }

            if (i_Visible)
            {
                // The heal popup appears only when i_Visible is set, but the HP bar below is shown
                // either way.
                CBattleUI.m_Instance.CreateHealValueUI(this, i_Val);
            }

            //HPゲージ表示
            int tEnemyIndex = CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf(this);
            // IndexOf gives -1 for a unit that is not in the front list. The ?. operator skips the
            // call when GetEnemyUI returns null.
            CBtlUiSpine.m_Instance.GetEnemyUI(tEnemyIndex)?.SetEnemyHpBar(true);
        }

        /**
		* @brief HPを取得
		*/
        public override long GetHp()
        {
            // Returns the parameter HP, not the displayed m_HpUI value.
            return m_Param.m_Hp;
        }

        /**
		* @brief 死亡演出
		* @param i_bSmash スマッシュヒットかどうか
		*/
        public override void EntryActDead(bool i_bSmash = false)
        {
            //スキル獲得演出待ち中は死を無視
            if (m_Param.IsReserveSouvenirSkill())
            {
                // While a souvenir-skill reservation is pending, a death request is dropped rather
                // than queued.
                return;
            }

            //破壊可能ゲージが0であれば死亡演出開始
            CEnemyParam pEnemyParam = m_Param as CEnemyParam;
            // A unit with break gauge left does not die; it only sets m_bStartBreak. At zero, the
            // dead action is queued.
            if (pEnemyParam.m_BreakGauge == 0)
            {
                // m_bDeadStarted stops a second CDead entry, whether from repeated calls or after
                // an evacuation.
                if (m_bDeadStarted)
                {
                    return;
                }
                m_bDeadStarted = true;

                CBattle.m_Instance.m_Action.EntryDead(new CDead(this, i_bSmash));
            }
            else
            {
                pEnemyParam.m_bStartBreak = true;
            }
        }

        /**
		* @brief 退避
		*/
        public void EntryEvacuation()
        {
            CEnemyParam pParam = m_Param as CEnemyParam;
            if (m_bDeadStarted)
            {
                return;
            }
            // Shares m_bDeadStarted with EntryActDead, so the unit is queued only once. Unlike
            // EntryActDead, there is no break-gauge or souvenir check, and no smash flag is
            // passed.
            m_bDeadStarted = true;

            CBattle.m_Instance.m_Action.EntryDead(new CDead(this));
        }

        // 物理ダメージ
        public override long GetPhyDamage(CHitContext i_Context)
        {
            CEnemyParam pMyParam = m_Param as CEnemyParam;

            // 物理部分(物理攻撃力と物理防御力の攻防補正分ダメージの補正)
            long tPhy = 0;

            // The smash factor is fixed at 1 here, so it leaves the result unchanged and only
            // appears in the log.
            double tSmash = 1;
            // Attack is the unit's own stat plus its fragment addition. Defence is the target's
            // stat plus the target's fragment addition.
            long tAtkVal = pMyParam.m_PhyAtk + m_FragmentParam.m_PhyAtk;
            long tDefVal = i_Context.m_Target.m_Param.m_PhyDef + i_Context.m_Target.m_FragmentParam.m_PhyDef;
            string tLog = string.Format("(物攻[{0}] + 装備物攻[{1}]) / ", pMyParam.m_PhyAtk, m_FragmentParam.m_PhyAtk);
            tLog += string.Format("(物攻[{0}] + 装備物攻[{1}] + 物防[{2}] + 装備物防[{3}]) * "
                                  , pMyParam.m_PhyAtk, m_FragmentParam.m_PhyAtk, i_Context.m_Target.m_Param.m_PhyDef
                                  , i_Context.m_Target.m_FragmentParam.m_PhyDef);
            tLog += string.Format("(物攻[{0}] + 装備物攻[{1}]）* スマッシュ補正[{2:F2}]", pMyParam.m_PhyAtk, m_FragmentParam.m_PhyAtk, tSmash);

            // A zero sum would divide by zero, so the base stays 0 and only the formula is logged.
            if (tAtkVal + tDefVal == 0)
            {
                CBattle.Log(tLog);
            }
            else
            {
                // Base = atk / (atk + def) * atk. For example, atk 1000 and def 500 give
                // 1000/1500*1000 ≈ 666.7, truncated to 666.
                tPhy = (long)(tAtkVal / (double)(tAtkVal + tDefVal) * tAtkVal * tSmash);

                string tTargetParamID = i_Context.m_Target.m_Param.GetParamID();
                tLog = "行動[" + pMyParam.m_ParamID + ":" + pMyParam.GetName() + "] -> 対象[" + tTargetParamID + ":" + i_Context.m_Target.m_Param.GetName() + "]\n"
                    + string.Format("基礎ダメージ [{0}] = {1}", tPhy, tLog);
                CBattle.Log(tLog);
            }
            if (tPhy < 0)
            {
                tPhy = 0;
            }

            //攻防バフデバフ補正
            float tPhyVal = 1f;
            // The buff coefficient starts at 1 plus the unit's own physical-attack addition.
            tPhyVal += m_StatusEffectMgr.GetPhyAtkAddition();

            float tTargetPhyVal = i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition();
            // An active (Occ or Used) def_thru_1 or def_thru_3 effect removes, from the target's
            // defence addition, the part that GetPhyDefAddition(true) reports.
            bool tDefThru_1 = m_StatusEffectMgr.GetList().Count(x => (x != null) && (x.m_SkillEffect.m_SkillEffectID == "def_thru_1") && ((x.m_ActiveState == CStatusEffect.ActiveState.Occ) || (x.m_ActiveState == CStatusEffect.ActiveState.Used))) > 0;
            if ((m_StatusEffectMgr.GetList().Count(x => (x != null) && (x.m_SkillEffect.m_SkillEffectID == "def_thru_3") && ((x.m_ActiveState == CStatusEffect.ActiveState.Occ) || (x.m_ActiveState == CStatusEffect.ActiveState.Used))) > 0 || tDefThru_1))
            {
                tTargetPhyVal -= i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition(true);
            }
            // Net coefficient: for example, +0.2 attack and +0.3 defence give 0.9. Negative
            // results clamp to 0.
            tPhyVal -= tTargetPhyVal;

            if (tPhyVal < 0f)
            {
                tPhyVal = 0f;
            }

            //個性バフ補正
            float tCoef = 1.0f;
            CAllyParam pAllyParam = i_Context.m_Target.m_Param as CAllyParam;
            if (pAllyParam != null)
            {
                // Only ally targets lower this factor, by GetCou(). Enemy targets keep 1.
                tCoef -= pAllyParam.GetCou();
            }

            // GetDamage receives the base, the buff coefficient and the personal coefficient, in
            // that order.
            return GetDamage(i_Context, tPhy, tPhyVal, tCoef);
        }

        // 特殊ダメージ
        public override long GetSpeDamage(CHitContext i_Context)
        {
            long tSpe = 0;

            double tSmash = 1;
            CEnemyParam pMyParam = m_Param as CEnemyParam;
            long tAtkVal = pMyParam.m_SpeAtk + m_FragmentParam.m_SpeAtk;
            long tDefVal = i_Context.m_Target.m_Param.m_SpeDef + i_Context.m_Target.m_FragmentParam.m_SpeDef;
            string tLog = string.Format("(特攻[{0}] + 装備特攻[{1}]) / ", pMyParam.m_SpeAtk, m_FragmentParam.m_SpeAtk);
            tLog += string.Format("(特攻[{0}] + 装備特攻[{1}] + 特防[{2}] + 装備特防[{3}] ) * "
                                  , pMyParam.m_SpeAtk, m_FragmentParam.m_SpeAtk, i_Context.m_Target.m_Param.m_SpeDef
                                  , i_Context.m_Target.m_FragmentParam.m_SpeDef);
            tLog += string.Format("(特攻[{0}] + 装備特攻[{1}]）* スマッシュ補正[{2:F2}]", pMyParam.m_SpeAtk, m_FragmentParam.m_SpeAtk, tSmash);

            if (tAtkVal + tDefVal == 0)
            {
                CBattle.Log(tLog);
            }
            else
            {
                // Same formula as the physical path, using the special attack and defence stats.
                tSpe = (long)(tAtkVal / (double)(tAtkVal + tDefVal) * tAtkVal * tSmash);

                string tTargetParamID = i_Context.m_Target.m_Param.GetParamID();
                tLog = "行動[" + pMyParam.m_ParamID + ":" + pMyParam.GetName() + "] -> 対象[" + tTargetParamID + ":" + i_Context.m_Target.m_Param.GetName() + "]\n"
                    + string.Format("基礎ダメージ [{0}] = {1}", tSpe, tLog);
                CBattle.Log(tLog);
            }
            if (tSpe < 0)
            {
                tSpe = 0;
            }

            //攻防バフデバフ補正
            float tPhyVal = 1f;
            tPhyVal += m_StatusEffectMgr.GetSpeAtkAddition();

            float tTargetPhyVal = i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition();

            // The special path reacts to def_thru_2 or def_thru_3 and removes part of the
            // special-defence addition instead.
            bool tDefThru_2 = m_StatusEffectMgr.GetList().Count(x => (x != null) && (x.m_SkillEffect.m_SkillEffectID == "def_thru_2") && ((x.m_ActiveState == CStatusEffect.ActiveState.Occ) || (x.m_ActiveState == CStatusEffect.ActiveState.Used))) > 0;
            if (m_StatusEffectMgr.GetList().Count(x => (x != null) && (x.m_SkillEffect.m_SkillEffectID == "def_thru_3") && ((x.m_ActiveState == CStatusEffect.ActiveState.Occ) || (x.m_ActiveState == CStatusEffect.ActiveState.Used))) > 0
               || tDefThru_2)
            {
                tTargetPhyVal -= i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition(true);
            }
            tPhyVal -= tTargetPhyVal;

            if (tPhyVal < 0f)
            {
                tPhyVal = 0f;
            }

            //個性バフ補正
            float tCoef = 1f;
            CAllyParam pAllyParam = i_Context.m_Target.m_Param as CAllyParam;
            if (pAllyParam != null)
            {
                // Ally targets subtract GetRes(). The result is clamped at 0.
                tCoef -= pAllyParam.GetRes();
            }
            if (tCoef < 0f)
            {
                tCoef = 0f;
            }


            return GetDamage(i_Context, tSpe, tPhyVal, tCoef);
        }

        // 混合ダメージ
        public override long GetMultipleDamage(CHitContext i_Context)
        {
            //ダメージ値
            long tVal = 0;

            double tSmash = 1;
            CEnemyParam pMyParam = m_Param as CEnemyParam;
            long tAtkVal = pMyParam.m_PhyAtk + m_FragmentParam.m_PhyAtk;
            long tDefVal = i_Context.m_Target.m_Param.m_PhyDef + i_Context.m_Target.m_FragmentParam.m_PhyDef;
            long tPhy = 0;
            string tLog = string.Format("(物攻[{0}] + 装備物攻[{1}]) / ", pMyParam.m_PhyAtk, m_FragmentParam.m_PhyAtk);
            tLog += string.Format("(物攻[{0}] + 装備物攻[{1}] + 物防[{2}] + 装備物防[{3}]) * "
                                    , pMyParam.m_PhyAtk, m_FragmentParam.m_PhyAtk, i_Context.m_Target.m_Param.m_PhyDef
                                    , i_Context.m_Target.m_FragmentParam.m_PhyDef);
            //表示用は攻と防に分けて表示する
            tLog += string.Format("(物攻[{0}] + 装備物攻[{1}])", pMyParam.m_PhyAtk, m_FragmentParam.m_PhyAtk);

            if (tAtkVal + tDefVal == 0)
            {
                CBattle.Log(tLog);
            }
            else
            {
                // The mixed attack computes the physical and special bases separately, each with
                // the same formula but without smash.
                tPhy = (long)(tAtkVal / (double)(tAtkVal + tDefVal) * tAtkVal);
                tLog = string.Format("基礎物理 [{0}] = {1}", tPhy, tLog);
            }
            if (tPhy < 0)
            {
                tPhy = 0;
            }

            tAtkVal = pMyParam.m_SpeAtk + m_FragmentParam.m_SpeAtk;
            tDefVal = i_Context.m_Target.m_Param.m_SpeDef + i_Context.m_Target.m_FragmentParam.m_SpeDef;
            long tSpe = 0;
            string sLog = string.Format("(特攻[{0}] + 装備特攻[{1}]) / ", pMyParam.m_SpeAtk, m_FragmentParam.m_SpeAtk);
            sLog += string.Format("(特攻[{0}] + 装備特攻[{1}] + 特防[{2}] + 装備特防[{3}] ) * "
                                    , pMyParam.m_SpeAtk, m_FragmentParam.m_SpeAtk, i_Context.m_Target.m_Param.m_SpeDef
                                    , i_Context.m_Target.m_FragmentParam.m_SpeDef);
            sLog += string.Format("(特攻[{0}] + 装備特攻[{1}])", pMyParam.m_SpeAtk, m_FragmentParam.m_SpeAtk);

            if (tAtkVal + tDefVal == 0)
            {
                CBattle.Log(sLog);
            }
            else
            {
                tSpe = (long)(tAtkVal / (double)(tAtkVal + tDefVal) * tAtkVal);
                sLog = string.Format("基礎特殊 [{0}] = {1}", tSpe, sLog);
            }
            if (tSpe < 0)
            {
                tSpe = 0;
            }

            // The two bases are averaged and multiplied by smash, e.g. 600 and 400 give 500.
            tVal = (long)((tPhy + tSpe) * tSmash / 2f);
            if (tVal < 0)
            {
                tVal = 0;
            }

            string tTargetParamID = i_Context.m_Target.m_Param.GetParamID();
            string tInfoLog = "行動[" + pMyParam.m_ParamID + ":" + pMyParam.GetName() + "] -> 対象[" + tTargetParamID + ":" + i_Context.m_Target.m_Param.GetName() + "]\n"
                            + string.Format("((物理側[{0}] + 特殊側[{1}]) / 2 * スマッシュ補正[{2:F2}])\n", tPhy, tSpe, tSmash) + "\n" + tLog + "\n" + sLog + "\n";

            //攻防バフデバフ補正
            float tCoef = 0f;
            // The mixed buff starts at 0, adds both attack additions and then subtracts both
            // defence additions.
            tCoef += m_StatusEffectMgr.GetPhyAtkAddition();
            tCoef += m_StatusEffectMgr.GetSpeAtkAddition();
            float tTargetCoef = i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition() + i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition();

            bool tDefThru_1 = m_StatusEffectMgr.GetList().Count(x => (x != null) && (x.m_SkillEffect.m_SkillEffectID == "def_thru_1") && ((x.m_ActiveState == CStatusEffect.ActiveState.Occ) || (x.m_ActiveState == CStatusEffect.ActiveState.Used))) > 0;
            bool tDefThru_2 = m_StatusEffectMgr.GetList().Count(x => (x != null) && (x.m_SkillEffect.m_SkillEffectID == "def_thru_2") && ((x.m_ActiveState == CStatusEffect.ActiveState.Occ) || (x.m_ActiveState == CStatusEffect.ActiveState.Used))) > 0;
            bool tDefThru_3 = m_StatusEffectMgr.GetList().Count(x => (x != null) && (x.m_SkillEffect.m_SkillEffectID == "def_thru_3") && ((x.m_ActiveState == CStatusEffect.ActiveState.Occ) || (x.m_ActiveState == CStatusEffect.ActiveState.Used))) > 0;

            // def_thru_1 cuts only physical defence, def_thru_2 only special defence, and
            // def_thru_3 cuts both.
            if (tDefThru_3 || tDefThru_1)
            {
                tTargetCoef -= i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition(true);
            }
            if (tDefThru_3 || tDefThru_2)
            {
                tTargetCoef -= i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition(true);
            }
            tCoef -= tTargetCoef;

            // The net buff is scaled by the constant "atk_cat_multiple_coefficient", with 0.75 as
            // the fallback passed to GetFloat. Then 1 is added: for example, a net of 0.4 gives 1
            // + 0.4 * 0.75 = 1.3. The result is clamped at 0.
            float tAtkCatCoef = (float)DConstDef.GetFloat("atk_cat_multiple_coefficient", 0.75);
            // The log is built before scaling because it prints both the raw and the scaled value.
            string tLogPlus = tInfoLog + string.Format("混合ダメージのため攻防補正変更 1.0 + {0:F3} = 1.0 + {1:F3} * 混合攻防補正係数[{2}]", tCoef * tAtkCatCoef, tCoef, tAtkCatCoef);
            tCoef *= tAtkCatCoef;
            tCoef++;
            if (tCoef < 0f)
            {
                tCoef = 0f;
            }
            CBattle.Log(tLogPlus);

            //個性バフ補正
            float tCoefPersonal = 1.0f;
            CAllyParam pAllyParam = i_Context.m_Target.m_Param as CAllyParam;
            if (pAllyParam != null)
            {
                // Uses GetCou, the same as the physical path, even though special stats form half
                // of the base.
                tCoefPersonal -= pAllyParam.GetCou();
            }

            return GetDamage(i_Context, tVal, tCoef, tCoefPersonal);
        }

        // ダメージ取得（ベースダメージ以外共通処理）
        //攻防トータル,効果値,スキルor必殺技威力
        private long GetDamage(CHitContext i_Context, long i_BaseDamage, float i_AtkCatVal, float i_PersonalVal)
        {
            long tVal = i_BaseDamage;

            //ダメージ補正（カットイン中）
            float tCoef = 1f;
            // Damage-dealt and damage-taken additions sum on top of 1, e.g. +0.1 and +0.15 give
            // 1.25. The result is clamped at 0.
            tCoef += m_StatusEffectMgr.GetDamageDealtAddition() + i_Context.m_Target.m_StatusEffectMgr.GetDamageTakenAddition();

            if (tCoef < 0f)
            {
                tCoef = 0f;
            }

            //タイプ補正（タイプ補正+タイプ優劣CHITに軽減力UP、増加力UPが発生する場合加算）
            float tTypeCoef = 1f;

            float tCorrectTypeVal = 1f;
            // The attacker type's magnification against the target type (1 when there is no entry)
            // is multiplied by 1 + attacker attack com + type buff − target defence com − the
            // target's taken buff for the skill's type. For example, magnification 1.5 with a
            // correction of 1 + 0.1 − 0.05 gives 1.575.
            DCharacterTypeData tCharTypeData = DCharacterType.GetData(m_Param.m_TypeID);
            tCorrectTypeVal += tCharTypeData.m_pTypeAtkCom + m_StatusEffectMgr.GetCorrectCharacterTypeDealtAddition(true, i_Context.m_Target.m_Param.m_TypeID);
            if (tCharTypeData.m_MagData.ContainsKey(i_Context.m_Target.m_Param.m_TypeID))
            {
                tTypeCoef = tCharTypeData.m_MagData[i_Context.m_Target.m_Param.m_TypeID];
            }

            tCharTypeData = DCharacterType.GetData(i_Context.m_Target.m_Param.m_TypeID);
            tCorrectTypeVal -= (tCharTypeData.m_pTypeDefCom + i_Context.m_Target.m_StatusEffectMgr.GetCorrectCharacterTypeTakenAddition(true, i_Context.m_SkillEffect.m_SkillParam.m_TypeID));

            tTypeCoef *= tCorrectTypeVal;

            // クリティカル補正
            float tCriticalCoef = 1.0f;
            // A critical hit uses the constant "enemy_critical_amplification", parsed with
            // invariant culture, times 1 + the amplification addition (clamped at 0). For example,
            // 1.5 with +0.2 gives 1.8. Non-critical hits keep 1.
            if (i_Context.m_Critical)
            {
                DConstDefData tData = DConstDef.GetData("enemy_critical_amplification");
                float tNum = 1.0f;
                tNum += m_StatusEffectMgr.GetCriticalAmplificationAddition(true);
                tNum = (tNum >= 0f) ? tNum : 0f;
                tCriticalCoef = float.Parse(tData.m_sValue, System.Globalization.CultureInfo.InvariantCulture) * tNum;
            }

            // キラー補正
            float tKillerCoef = 1f + (float)i_Context.m_Killer;
            if (tKillerCoef < 0)
            {
                tKillerCoef = 0;
            }

            // スキルor必殺技威力補正
            float tSkillCoef = 1.0f;

            // 通常攻撃以外はスキル威力を考慮する
            if (m_Param.m_UsingSkillParam is CNormalAttackParam == false)
            {
                // Applies only when the current skill is not a normal attack. The effect value is
                // treated as a percent and multiplied by 1 + the special-skill buff when the skill
                // is special. For example, 150 with a buff of 0.2 gives 1.8. The floor is 0.1.
                float tVal2 = (i_Context.m_SkillEffect != null) ? i_Context.m_SkillEffect.m_EffectValue : 0f;

                float tBuffVal = 0.0f;

                // キャラの必殺技タイプは必殺技バフを作用させる
                if (m_Param.m_UsingSkillParam.m_bSpecialSkill)
                {
                    tBuffVal += m_StatusEffectMgr.GetSpecialSkillDmgDealtAddition();
                }

                tSkillCoef = tVal2 / 100.0f * (1.0f + tBuffVal);
                if (tSkillCoef < 0.1f)
                {
                    tSkillCoef = 0.1f;
                }
            }

            // 最終的なダメージ価
            long tTotalVal = (long)(i_BaseDamage * i_AtkCatVal * tCoef * i_PersonalVal * tCriticalCoef * tTypeCoef * tKillerCoef * tSkillCoef);

            tTotalVal = (tTotalVal >= 0) ? tTotalVal : 0;

            string rLog = "";
            rLog += string.Format("累計ダメージ値[{0}] = ", tTotalVal);
            rLog += string.Format("基礎ダメージ[{0}] * ", i_BaseDamage);
            rLog += string.Format("攻防補正[{0:F3}] * ", Mathf.Floor(i_AtkCatVal * 1000f) / 1000f);
            rLog += string.Format("ダメージ補正[{0:F3}] * ", Mathf.Floor(tCoef * 1000f) / 1000f);
            rLog += string.Format("個性補正[{0:F3}] * ", Mathf.Floor(i_PersonalVal * 1000f) / 1000f);
            rLog += string.Format("クリティカル補正[{0:F3}] * ", Mathf.Floor(tCriticalCoef * 1000f) / 1000f);
            rLog += string.Format("タイプ補正[{0:F3}] * ", Mathf.Floor(tTypeCoef * 1000f) / 1000f);
            rLog += string.Format("キラー補正[{0:F3}] * ", Mathf.Floor(tKillerCoef * 1000f) / 1000f);
            rLog += string.Format("スキルor必殺技威力補正[{0:F3}]\n", Mathf.Floor(tSkillCoef * 1000f) / 1000f);

            //HITダメージが上限内であるか
            if (i_Context.m_SkillEffect.m_SkillParam is CNormalAttackParam == false)
            {
                if (tTotalVal > i_Context.m_SkillEffect.m_LimitedMax)
                {
                    tTotalVal = i_Context.m_SkillEffect.m_LimitedMax;
                    rLog = string.Format("【ダメージ上限】累計ダメージ値[{0}]", tTotalVal);
                }
                if (tTotalVal < i_Context.m_SkillEffect.m_LimitedMin)
                {
                    tTotalVal = i_Context.m_SkillEffect.m_LimitedMin;
                    rLog = string.Format("【ダメージ下限】累計ダメージ値[{0}]", tTotalVal);
                }
            }

            // 小数点以下は切り捨て
            uint uiMinTeam = (uint)Mathf.FloorToInt(90);
            // The random factor is Rand(90, 105)/100, e.g. a draw of 98 gives 0.98.
            float rand = (float)CGameManager.m_BtlRand.Rand(uiMinTeam, 105) / 100f;
            // The per-hit share is indexed by m_HitNum − 1, so m_HitNum counts from 1. For
            // example, 1000 * 0.5 * 0.98 = 490.
            tVal = (long)(tTotalVal * i_Context.m_SkillEffect.m_DamageRate[i_Context.m_SkillEffect.m_HitNum - 1] * rand);

            tVal = (tVal >= 0) ? tVal : 0;
            rLog += string.Format("HITダメージ[{0}] = 累計ダメージ値[{1}] * 各ヒット箇所毎のダメージ割合[{2}] * 乱数[{3}]", tVal, tTotalVal, i_Context.m_SkillEffect.m_DamageRate[i_Context.m_SkillEffect.m_HitNum - 1], rand);

            CBattle.Log(rLog);

            return tVal;
        }

        // クリティカル発生率の計算
        public override float GetCriticalInceidence(bool i_ActOnly, out float o_Status, out float o_Passive, out float o_Personal)
        {
            // 基礎CRT率
            float tVal = m_Param.m_CriticalIncidence * 100f;

            // 変動CRT率
            o_Status = (float)m_StatusEffectMgr.GetCriticalIncidenceAddition(i_ActOnly) * 100f;

            // パッシブCRT率
            o_Passive = (float)m_StatusEffectMgr.GetCriticalIncidenceAdditionPassive(i_ActOnly) * 100f;

            // トータル
            float tVal2 = tVal + o_Status + o_Passive;

            // Rates are in percent: base 0.15, status 0.05 and passive 0.02 give 22. Negative
            // totals clamp to 0. o_Personal is fixed at 1 and is not applied to the return value.
            tVal2 = (tVal2 >= 0f) ? tVal2 : 0f;

            // 個性CRT率
            o_Personal = 1f;

            return tVal2;
        }

        // クリティカル発生判定
        public override bool CheckCritical(AbstractUnit i_Target)
        {
            string rLog = "";

            // Used only in the log line.
            float tVal = m_Param.m_CriticalIncidence * 100f;

            // バフデバフ
            float tCritBuffVal = 0f;
            float tCritObjBuffVal = 0f;
            float tCritPersonalVal = 0f;

            // クリティカル発生率
            int tTotal = (int)(GetCriticalInceidence(true, out tCritBuffVal, out tCritObjBuffVal, out tCritPersonalVal) * 100);

            // クリティカル抽選
            int tVal3 = (int)CGameManager.m_BtlRand.Rand(9999) + 1;

            // The percent is multiplied by 100 and compared with the draw Rand(9999) + 1. For
            // example, 22% becomes 2200, and a draw below 2200 is a critical hit. A rate of 0%
            // never produces a critical hit, because every draw is at least 1.
            bool tResult = tTotal > tVal3;

            rLog += "クリティカル発生判定 [" + m_Param.GetParamID() + ":" + m_Param.GetName() + "] 対象[" + i_Target.m_Param.GetParamID() + ":" + i_Target.m_Param.GetName() + "]\n";
            rLog += string.Format("クリティカル発生率 {0:F2}％ = ", tTotal * 0.01);
            rLog += string.Format("(基本CRT率[{0:F2}] + ", tVal);
            rLog += string.Format("パッシブCRT効果[{0:F2}] + ", tCritObjBuffVal);
            rLog += string.Format("CRTバフ[{0:F2}]) * ", tCritBuffVal);
            rLog += string.Format("個性補正[{0:F2}]\n", tCritPersonalVal);
            rLog += "クリティカル抽選 " + (tResult ? "成功" : "失敗") + string.Format(" -> {0:F2}(％) : {1:F2}(乱数)", tTotal * 0.01, tVal3 * 0.01);
            CBattle.Log(rLog);

            return tResult;
        }

        /**
		* @brief 初期位置を取得
		* @return ポジション
		*/
        public Vector3 GetDefaultPosition()
        {
            Vector3 tPos = new Vector3();

            // When the grid row or the param row is missing, a zero vector is returned and
            // m_FrontPos is left unchanged.
            DQuestBattleGridPositionData tGridData = DQuestBattleGridPosition.GetData(m_PositionID);
            if (tGridData == null)
            {
                return tPos;
            }

            DQuestBattleEnemyParamData tParamData = DQuestBattleEnemyParam.GetData((m_Param as CEnemyParam).m_ParamID);
            if (tParamData == null)
            {
                return tPos;
            }

            // Position is the grid axis plus the param offset, with y left at 0. For example, grid
            // X 4 with offset X −1 gives x 3.
            tPos.x = tGridData.m_iXAxis + tParamData.m_iOffsetX;
            tPos.z = tGridData.m_iZAxis + tParamData.m_iOffsetZ;

            // Also stores the result as the unit's front position.
            m_FrontPos = tPos;
            return tPos;
        }

        /**
		* @brief ノックバック再生
		*/
        protected override IEnumerator _PlayKnockback()
        {
            // The effect copies the skeleton's signed ScaleX, so it mirrors like the avatar, with
            // ScaleY made positive.
            Vector3 scale = new Vector3(m_SkeletonAnimation.skeleton.ScaleX, Mathf.Abs(m_SkeletonAnimation.skeleton.ScaleY), 1);
            Vector3 rot = new Vector3(0, 0, 0);
            PlayEffect("cmn_hit_smash", "center", scale, rot, CBattle.m_BtlSpeed);
            // "dmg_a" plays once, and "idle_a" is queued to follow it.
            Play("dmg_a", false);
            PlayAdd("idle_a", true);

            // ノックバック開始タイミング(フレーム)
            float wait = 4f / CSystem.GetFps() / CBattle.m_BtlSpeed;
            // Waits real seconds for 4 frames at battle speed, e.g. 30 fps and speed 2 give 4/30/2
            // ≈ 0.067 s. Realtime waits ignore Time.timeScale.
            yield return new WaitForSecondsRealtime(wait);

            Vector3 pos = m_Spine.transform.position;
            // The unit is pushed 3.5 units in negative x. After 6 more frames it moves back by the
            // same amount, counted from the shifted position recorded here.
            pos.x += -3.5f;
            m_Spine.transform.position = pos;

            // ノックバック終了時間(フレーム)
            wait = 6f / CSystem.GetFps() / CBattle.m_BtlSpeed;
            yield return new WaitForSecondsRealtime(wait);

            pos.x += 3.5f;
            m_Spine.transform.position = pos;
        }

        /**
		* @class アチーブメント
		*/
        public class Achievement
        {
            /// <summary>
            /// Total damage taken, accumulated by AddHp and saved under "damage_hp".
            /// </summary>
            public long m_TakenDamage;

            public void SetData(JsonNode i_Json)
            {
                // Overwrites the running total instead of adding to it.
                m_TakenDamage = i_Json["damage_hp"].Get<long>();
            }

            public Dictionary<string, object> GetData()
            {
                Dictionary<string, object> rDic = new Dictionary<string, object>();
                // Uses the same key that SetData reads, so this output can be fed back on restore.
                rDic.Add("damage_hp", m_TakenDamage);

                return rDic;
            }
        }
    }
}
