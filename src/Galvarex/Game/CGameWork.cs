/*
 * Holds the game's process-wide state in static fields and provides lookups and file persistence
 * around that state. Sprite atlases are searched by name across three arrays, and the parts found
 * are cached per atlas so repeated lookups skip the atlas. Character bundle names, illustration
 * paths and animation IDs are resolved in two steps: FillSettingIndex turns a character's setting
 * and skin lists into per-slot level codes, and the string overloads turn one code into
 * master-data records and a final string. Continue data and option data are serialized to JSON
 * files in persistent storage, but only while CNetworkRequest.nowServerAuthKeySuffix is non-empty.
 * Initialize must run before the party array is read.
 */
using Galvarex.Battle.Result;
using Galvarex.MD;
using Galvarex.Network;
using MiniJSON;
using SelbeDex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using SelbeDex.Json;

namespace Galvarex.Game
{
    /// <summary>
    /// ゲームワーククラス
    /// </summary>
    public class CGameWork
    {
        // UIのスプライトアトラスリスト
        public static SpriteAtlas[] m_UiSpriteAtulas;
        // 共通化したUI用スプライトアトラスリスト
        public static SpriteAtlas[] m_UiCommonSpriteAtulas;
        // Boot用UIスプライトアトラス
        public static SpriteAtlas[] m_UiBootSpriteAtulas;


        // 個人データ
        public static CPlayerData m_PlayerData = new CPlayerData();
        // パーティデータ
        public static CPartyData[] m_PartyData = new CPartyData[10];
        // ワールドマップ情報
        public static CWorldMapData m_WorldMapData = new CWorldMapData();
        // バトル情報
        public static CBattleData m_BattleData = new CBattleData();
        // クエストセレクト情報(前回のクエストIDを保持する必要があるので永続)
        public static CQuestSelectListData m_QuestSelectListData = new CQuestSelectListData();

        // オプション
        public static CGameOption m_OptionData = new CGameOption();

        // セーブデータ（継続）
        public static CContinueData m_SaveData { get; private set; } = new CContinueData();

        // ヒロインの欠片
        public static List<CHeroFragment> m_HeroFragments = new List<CHeroFragment>();
        // ヒロインの欠片強化情報
        public static CFragmentReinforce m_FragmentReinforce = new CFragmentReinforce();

        // 所持しているアイテム（コインとフレンドポイントは独自管理）
        public static List<CPossessionItem> m_PossessionItems = new List<CPossessionItem>();


        // アドベンチャーパック名
        public static CPack m_AdvScriptPack;
        // アドベンチャースクリプトファイル名
        public static string m_AdvScriptFileName;
        // アドベンチャー終了後の遷移先
        public static EAdvNextMode m_AdvNextMode;
        /// <summary>
        /// Destination taken after an adventure script ends. Initialize resets m_AdvNextMode to
        /// None.
        /// </summary>
        public enum EAdvNextMode
        {
            None,
            Battle,     // バトルへ
            BtlResult,  // バトルリザルトへ
            Library,    // シナリオを見る、図鑑へ戻る
            Home,       // ホームへ
            Remove,     // 継続せず終了
            RemoveShort,// 継続せず終了
            Test,       // テスト用(遷移処理が特殊)
        }
        // アドベンチャーパック
        public static int m_AdvPriority = 0;//0が通常優先度

        // 選択クエストステージデータ
        public static DQuestStageData m_SelectBattleStageData;
        // 出陣で編成したプレイヤー側部隊情報
        public static int m_PartyNo;


        // バッテリープレゼント用のボンタくんパラメータ
        public static CCharacters.CParameter m_BontaKunParam;


        // シェーダーバリアント集(保存しとく為に)
        public static ShaderVariantCollection m_FontShaderVariants;
        public static ShaderVariantCollection m_ExrSpine;
        public static ShaderVariantCollection m_ExrEffect;
        public static ShaderVariantCollection m_UiBoot;


        // 条件SP関連のキャッシュデータ( key:CSVID value:条件を満たしているか)
        //  キャラ所持情報取得時にここに内容を設定
        public static List<(string, bool)> m_CondSpRel = new List<(string, bool)>();

        // チュートリアルクリア情報
        public static List<string> m_TutorialProgress = new List<string>();


        // スプライトリスト
        //  パーツごとのスプライトを保存しておく(FirstKey:キャラID SecondKey:パーツ名)
        private static Dictionary<string, Dictionary<string, Sprite>> m_SpriteCache = new Dictionary<string, Dictionary<string, Sprite>>();


        /// <summary>
        /// 継続ファイル
        /// </summary>
        public static string CONTINUE_FINE_NAME
        {
            // Resolves to SAVE_DATA_DIRECTORY plus "/ContinueFile". Every continue-data helper
            // appends ".savedata", so the file on disk is ContinueFile.savedata in that directory.
            get { return CGameDefine.SAVE_DATA_DIRECTORY + "/ContinueFile"; }
        }
        /// <summary>
        /// オプションファイル
        /// </summary>
        public static string OPTION_FINE_NAME
        {
            // Same pattern as the continue file. Save, load and existence checks all append
            // ".savedata" to this path.
            get { return CGameDefine.SAVE_DATA_DIRECTORY + "/OptionFile"; }
        }


        //-----------------------------------------------------------------------------------------

        /// <summary>
        /// ゲームワーク初期化
        /// </summary>
        public static void Initialize()
        {
            // パーティ情報初期化
            for (int i = 0; i < 10; i++)
            {
                // The array slots are null from the field initializer until this loop runs, so
                // m_PartyData must not be read before Initialize. Each slot gets a fresh
                // CPartyData whose m_Index equals its position, 0 to 9.
                m_PartyData[i] = new CPartyData();
                m_PartyData[i].m_Index = i;
                m_PartyData[i].m_Name = "";
            }
            // アドベンチャー関連
            m_AdvNextMode = EAdvNextMode.None;


            // オプション情報
            m_OptionData.Initialize();
        }


        // チュートリアル完了したか確認
        public static bool IsTutorialClear(string i_TutorialID)
        {
            // Exact, case-sensitive match against the stored IDs. An ID stored twice still just
            // yields true.
            return (m_TutorialProgress.Exists((a) => { return a == i_TutorialID; }));
        }


        /// <summary>
        /// スプライトアトラスの要素を取得
        /// </summary>
        public static SpriteAtlas GetSpriteAtlas(string i_FileName)
        {
            // アトラス検索
            if (m_UiSpriteAtulas != null)
            {
                // The search order is m_UiSpriteAtulas, then m_UiCommonSpriteAtulas, then
                // m_UiBootSpriteAtulas. The first atlas whose name equals i_FileName wins, so a
                // same-named atlas in a later array is never returned. An array that is still null
                // is skipped.
                foreach (var data in m_UiSpriteAtulas)
                {
                    if (data.name == i_FileName)
                        return data;
                }
            }

            // アトラス検索
            if (m_UiCommonSpriteAtulas != null)
            {
                foreach (var data in m_UiCommonSpriteAtulas)
                {
                    if (data.name == i_FileName)
                        return data;
                }
            }

            // アトラス検索
            if (m_UiBootSpriteAtulas != null)
            {
                foreach (var data in m_UiBootSpriteAtulas)
                {
                    if (data.name == i_FileName)
                        return data;
                }
            }

            // Reached when no array holds a match, or when all three arrays are null.
            // GetSpriteAtlasParts then returns null without touching its cache.
            return null;
        }
        /// <summary>
        /// スプライトアトラスのパーツを取得(毎フレーム取得時の負荷が大きすぎたのでキャッシュを作る)
        /// </summary>
        public static Sprite GetSpriteAtlasParts(string i_FileName, string i_PartsName)
        {
            // Checked before the cache so that a name with no loaded atlas is never cached. Once
            // that atlas is loaded, the next call builds its cache entry normally.
            if (GetSpriteAtlas(i_FileName) == null)
                return null;

            // The cache is keyed by atlas name and then by part name. Nothing in this class
            // removes entries, so a cached sprite keeps being returned even if the atlas arrays
            // are later replaced with a same-named atlas.
            if (m_SpriteCache.ContainsKey(i_FileName))
            {
                // このパック情報はロード済み
                Dictionary<string, Sprite> tPack = m_SpriteCache[i_FileName];
                if (tPack.ContainsKey(i_PartsName))
                {
                    // パーツ見つかった
                    return tPack[i_PartsName];
                }
                else
                {
                    // パーツ見つからないから取得して入れておく
                    Sprite tSprite = _GetSpriteAtlasParts(i_FileName, i_PartsName);
                    // A null result is stored as well. A part missing from the atlas is therefore
                    // looked up once and afterwards answered from the cache as null. The
                    // ContainsKey check above is what separates "cached as null" from "not yet
                    // looked up".
                    tPack[i_PartsName] = tSprite;
                    return tSprite;
                }
            }
            else
            {
                // このパック情報は初めてアクセスされた
                // 後で確実にアクセスされる処理をしたいので辞書登録しておく
                //  → 取得できなかったら辞書登録しておかないと、毎フレームデータ取得しようとして負荷になる
                Dictionary<string, Sprite> tNewPack = new Dictionary<string, Sprite>();
                // The inner dictionary is created with the first requested part already in it,
                // whether that sprite is null or not. Later parts of the same atlas go through the
                // branch above.
                Sprite tSprite = _GetSpriteAtlasParts(i_FileName, i_PartsName);
                tNewPack[i_PartsName] = tSprite;
                m_SpriteCache[i_FileName] = tNewPack;
                return tSprite;
            }
        }
        /// <summary>
        /// スプライトアトラスのパーツを取得
        /// </summary>
        public static Sprite _GetSpriteAtlasParts(string i_FileName, string i_PartsName)
        {
            // Repeats the atlas search independently of the caller, so this method works without
            // the cache. Each call scans the arrays and asks the atlas for the sprite again.
            SpriteAtlas tSpriteAtlas = GetSpriteAtlas(i_FileName);
            if (tSpriteAtlas == null)
            {
                return null;
            }

            // あれば返す
            Sprite tSprite = tSpriteAtlas.GetSprite(i_PartsName);
            // Both exits return the GetSprite result, so a part absent from the atlas yields null.
            if (tSprite != null)
            {
                return tSprite;
            }

            return null;
        }


        /// <summary>
        /// アドベンチャーデータの、所有しているパック名を取得
        /// </summary>
        public static string GetAdvPackName(string i_AdvPath)
        {
            // アドベンチャーキーから、パック名を取得
            int tIndex = i_AdvPath.IndexOf('-');

            // The key is split at its first '-'. A key without one returns an empty string and
            // gets no extension. Example: "ch01-sc02" gives "ch01.bytes".
            if (tIndex == -1)
            {
                return "";
            }

            return i_AdvPath.Substring(0, tIndex) + ".bytes";
        }
        public static string GetAdvFileName(string i_AdvPath)
        {
            // アドベンチャーキーから、ファイル名を取得
            int tIndex = i_AdvPath.IndexOf('-');

            if (tIndex == -1)
            {
                return "";
            }

            // Steps past the '-' itself and keeps everything after the first one. For "a-b-c" this
            // method returns "b-c.bin", while GetAdvPackName returns "a.bytes".
            int tMoveIndex = tIndex + 1;
            return i_AdvPath.Substring(tMoveIndex, i_AdvPath.Length - tMoveIndex) + ".bin";
        }





        /// <summary>
        /// キャラ情報から、利用アセットパスを取得
        /// </summary>
        public static void FillSettingIndex(CCharacters.CParameter i_Chr, ref int[] battle_panel, ref int[] illust)
        {
            // Both arrays are zeroed before the size check below. A caller passing arrays of the
            // wrong length therefore gets all zeros, which the string overloads read as level 0,
            // the first setting ID.
            for (int i = 0; i < battle_panel.Length; i++)
            {
                battle_panel[i] = 0;
            }
            for (int i = 0; i < illust.Length; i++)
            {
                illust[i] = 0;
            }

            // Only arrays of exactly 10 slots are filled. Every wrapper in this class allocates
            // two arrays of 10.
            if (battle_panel.Length != 10 || illust.Length != 10)
                return;

            // Each entry pairs a setting's image name with a level code that the string overloads
            // understand. Codes 0 to 4 index m_sCharaSetID or m_sHeroineSetID directly; codes 5
            // and above index m_sSkin at code minus 5.
            List<(string, int)> setting_list = new();

            // 味方アセットチェック
            if (i_Chr.m_Heroine == 0)
            {
                // キャラ側
                for (int i = 0; i < i_Chr.m_Data.m_sCharaSetID.Length; i++)
                {
                    // An m_Heroine of 0 takes this branch and reads DCharacterSetting. Any other
                    // value takes the heroine branch below.
                    var csdata = DCharacterSetting.GetData(i_Chr.m_Data.m_sCharaSetID[i]);
                    // A setting whose image name is already in the list is dropped. When two
                    // setting IDs share one image, only the lower index is kept.
                    if (setting_list.FindIndex((a) => { return a.Item1 == csdata.m_sCharaImg; }) == -1)
                    {
                        setting_list.Add((csdata.m_sCharaImg, i));
                    }
                }
                // 着せ替え側
                for (int i = 0; i < i_Chr.m_Data.m_sSkin.Length; i++)
                {
                    // (チュートリアルで着せ替えないから)
                    if (!string.IsNullOrEmpty(i_Chr.m_Data.m_sSkin[i]))
                    {
                        // Empty skin slots are skipped. A skin whose item record is missing, or
                        // whose item has no m_sSkinSetID, adds nothing. Unlike the setting loop,
                        // skin entries are appended without the duplicate-image check.
                        var item_data = DItemSetting.GetData(i_Chr.m_Data.m_sSkin[i]);
                        if (item_data != null)
                        {
                            // (クエスト後章のテストで強引に着替えてたりするから)
                            if (!string.IsNullOrEmpty(item_data.m_sSkinSetID))
                            {
                                var csdata = DCharacterSetting.GetData(item_data.m_sSkinSetID);
                                // Offset by 5 so the code later selects m_sSkin[i] rather than a
                                // setting ID.
                                setting_list.Add((csdata.m_sCharaImg, i + 5));
                            }
                        }
                    }
                }
            }
            // 相棒ヒロインアセットチェック
            else
            {
                // キャラ側
                for (int i = 0; i < i_Chr.m_HeroineData.m_sHeroineSetID.Length; i++)
                {
                    // Same rules as the character branch, reading m_HeroineData and
                    // DHeroineSetting instead, including the 5 offset for skins.
                    var hsdata = DHeroineSetting.GetData(i_Chr.m_HeroineData.m_sHeroineSetID[i]);
                    if (setting_list.FindIndex((a) => { return a.Item1 == hsdata.m_sCharaImg; }) == -1)
                    {
                        setting_list.Add((hsdata.m_sCharaImg, i));
                    }
                }
                // 着せ替え側
                for (int i = 0; i < i_Chr.m_HeroineData.m_sSkin.Length; i++)
                {
                    // (チュートリアルで着せ替えないから)
                    if (!string.IsNullOrEmpty(i_Chr.m_HeroineData.m_sSkin[i]))
                    {
                        var item_data = DItemSetting.GetData(i_Chr.m_HeroineData.m_sSkin[i]);
                        if (item_data != null)
                        {
                            // (クエスト後章のテストで強引に着替えてたりするから)
                            if (!string.IsNullOrEmpty(item_data.m_sSkinSetID))
                            {
                                var hsdata = DHeroineSetting.GetData(item_data.m_sSkinSetID);
                                setting_list.Add((hsdata.m_sCharaImg, i + 5));
                            }
                        }
                    }
                }
            }


            // 素材リスト作成完了
            int write_index = 0;
            // Example: settings 0 to 2 with images "x", "y", "x", plus skin 1 whose image is "zg",
            // build the list ("x",0), ("y",1), ("zg",6). battle_panel becomes 0, 1, then zeros,
            // because "zg" ends with "g" and is skipped. illust becomes 0, 1, 6, then zeros. The
            // same slot number can therefore name different entries in the two arrays.
            for (int i = 0; i < battle_panel.Length; i++)
            {
                if (setting_list.Count <= i)
                    break;

                // 末尾が「g」で終わる場合はガーリー専用姿なのでスルーする
                if (!setting_list[i].Item1.EndsWith("g"))
                {
                    // write_index packs accepted entries to the front, so the slots after the last
                    // kept entry stay 0.
                    battle_panel[write_index++] = setting_list[i].Item2;
                }
            }

            for (int i = 0; i < illust.Length; i++)
            {
                if (setting_list.Count <= i)
                    break;

                // illust keeps every entry at its list position, including image names that end
                // with "g".
                illust[i] = setting_list[i].Item2;
            }
        }



        /// <summary>
        /// キャラ情報から、バンドルファイル名を取得
        /// </summary>
        public static string GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle i_AssetBundleType, CCharacters.CParameter i_Chr)
        {
            // The slot tables are rebuilt from master data on every call; nothing here caches
            // them.
            int[] battle_panel = new int[10];
            int[] illust = new int[10];
            FillSettingIndex(i_Chr, ref battle_panel, ref illust);



            // Battle reads battle_panel at m_BattleCharacter, Panel reads battle_panel at
            // m_CharacterPanel, and Illust reads illust at m_CharacterThumbnail. Any other enum
            // value returns an empty string rather than null.
            switch (i_AssetBundleType)
            {
                case CGameDefine.ECharaAssetBundle.Battle:
                    return GetCharaAssetBundleName(i_AssetBundleType, i_Chr.m_strID, battle_panel[i_Chr.m_BattleCharacter]);
                case CGameDefine.ECharaAssetBundle.Panel:
                    return GetCharaAssetBundleName(i_AssetBundleType, i_Chr.m_strID, battle_panel[i_Chr.m_CharacterPanel]);
                case CGameDefine.ECharaAssetBundle.Illust:
                    return GetCharaAssetBundleName(i_AssetBundleType, i_Chr.m_strID, illust[i_Chr.m_CharacterThumbnail]);
            }

            return "";
        }
        /// <summary>
        /// キャラ情報から、バンドルファイル名を取得
        /// </summary>
        public static string GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle i_AssetBundleType, string i_ChrID, int i_RebuildLv = 0)
        {
            string chara_set_strID = "";

            // パラメータがキャラクターのパラメータの場合
            var chr_data = DCharacter.GetData(i_ChrID);
            // DCharacter is tried first. Only when it has no record for i_ChrID is the ID looked
            // up as a heroine, so an ID present in both tables always resolves as a character. An
            // ID absent from both returns null through the heroine lookup.
            if (chr_data != null)
            {
                // Codes below 5 pick a setting ID directly. Codes of 5 and above pick skin
                // i_RebuildLv - 5 and follow its item's m_sSkinSetID to a setting. A missing
                // setting record returns null.
                if (i_RebuildLv < 5)
                {
                    // キャラクターのスキンは5種類以下
                    var chara_setting_data = DCharacterSetting.GetData(chr_data.m_sCharaSetID[i_RebuildLv]);
                    if (chara_setting_data == null)
                    {
                        return null;
                    }
                    chara_set_strID = chara_setting_data.m_sCharaImg;
                }
                else
                {
                    // スキンは5種類以上あることがある
                    var item_setting_data = DItemSetting.GetData(chr_data.m_sSkin[i_RebuildLv - 5]);
                    var chara_setting_data = DCharacterSetting.GetData(item_setting_data.m_sSkinSetID);
                    if (chara_setting_data == null)
                    {
                        return null;
                    }
                    chara_set_strID = chara_setting_data.m_sCharaImg;
                }

            }
            // パラメータが相棒ヒロインのパラメータの場合
            else
            {
                // The heroine branch repeats the same level split with DHeroine and
                // DHeroineSetting. Only the image name is kept: Battle appends ".arc" and every
                // other bundle type appends "_illust.arc". For image "ab" that gives "ab.arc" or
                // "ab_illust.arc".
                if (i_RebuildLv < 5)
                {
                    // キャラクターのスキンは5種類以下
                    var heroine_data = DHeroine.GetData(i_ChrID);
                    if (heroine_data == null)
                    {
                        return null;
                    }
                    var heroine_setting_data = DHeroineSetting.GetData(heroine_data.m_sHeroineSetID[i_RebuildLv]);
                    if (heroine_setting_data == null)
                    {
                        return null;
                    }
                    chara_set_strID = heroine_setting_data.m_sCharaImg;
                }
                else
                {
                    // スキンは5種類以上あることがある
                    var heroine_data = DHeroine.GetData(i_ChrID);
                    if (heroine_data == null)
                    {
                        return null;
                    }
                    var item_setting_data = DItemSetting.GetData(heroine_data.m_sSkin[i_RebuildLv - 5]);
                    var heroine_setting_data = DHeroineSetting.GetData(item_setting_data.m_sSkinSetID);
                    if (heroine_setting_data == null)
                    {
                        return null;
                    }
                    chara_set_strID = heroine_setting_data.m_sCharaImg;
                }
            }



            //---------------------------------
            if (i_AssetBundleType == CGameDefine.ECharaAssetBundle.Battle)
            {
                // バトルアセット
                return chara_set_strID + ".arc";
            }
            else
            {
                // イラスト類
                return chara_set_strID + "_illust.arc";
            }
        }



        /// <summary>
        /// キャラ情報から、利用アセットパスを取得
        /// </summary>
        public static string GetCharaIllustFileName(CGameDefine.EIllust i_IllustType, CCharacters.CParameter i_Chr, int i_BustNo = 0)
        {
            int[] battle_panel = new int[10];
            int[] illust = new int[10];
            FillSettingIndex(i_Chr, ref battle_panel, ref illust);

            // システムボイス担当はキャラを使わない不具合が発生したので例外に変更
            if (i_IllustType == CGameDefine.EIllust.Icon || i_IllustType == CGameDefine.EIllust.Result)
            {
                // Icon and Result use the illust table at m_CharacterThumbnail and force the bust
                // number to 0. Bust_Thumbnail uses the same slot but passes i_BustNo through.
                return GetCharaIllustFileName(i_IllustType, i_Chr.m_strID, illust[i_Chr.m_CharacterThumbnail], 0);
            }
            else if (i_IllustType == CGameDefine.EIllust.Bust_Thumbnail)
            {
                //ガチャ演出&ガチャ新規キャラ演出用
                return GetCharaIllustFileName(i_IllustType, i_Chr.m_strID, illust[i_Chr.m_CharacterThumbnail], i_BustNo);
            }
            // Every other illustration type falls through to battle_panel at m_CharacterPanel, the
            // slot the Panel bundle uses.
            return GetCharaIllustFileName(i_IllustType, i_Chr.m_strID, battle_panel[i_Chr.m_CharacterPanel], i_BustNo);
        }
        /// <summary>
        /// キャラ情報から、利用アセットパスを取得
        /// </summary>
        public static string GetCharaIllustFileName(CGameDefine.EIllust i_IllustType, string i_ChrID, int i_RebuildLv = 0, int i_BustNo = 0)
        {
            string chara_set_strID = "";
            // Records whether the image name ended with "g". It changes only the SceneIllust
            // suffix.
            bool gurlie = false;

            // パラメータがキャラクターのパラメータの場合
            var chr_data = DCharacter.GetData(i_ChrID);
            // Records are resolved exactly as in GetCharaAssetBundleName's string overload, with
            // the same null returns. Only the path building below differs.
            if (chr_data != null)
            {
                if (i_RebuildLv < 5)
                {
                    // キャラクターのスキンは5種類以下
                    var chara_setting_data = DCharacterSetting.GetData(chr_data.m_sCharaSetID[i_RebuildLv]);
                    if (chara_setting_data == null)
                    {
                        return null;
                    }
                    chara_set_strID = chara_setting_data.m_sCharaImg;
                }
                else
                {
                    // スキンは5種類以上あることがある
                    var item_setting_data = DItemSetting.GetData(chr_data.m_sSkin[i_RebuildLv - 5]);
                    var chara_setting_data = DCharacterSetting.GetData(item_setting_data.m_sSkinSetID);
                    if (chara_setting_data == null)
                    {
                        return null;
                    }
                    chara_set_strID = chara_setting_data.m_sCharaImg;
                }
            }
            // パラメータが相棒ヒロインのパラメータの場合
            else
            {
                if (i_RebuildLv < 5)
                {
                    // キャラクターのスキンは5種類以下
                    var heroine_data = DHeroine.GetData(i_ChrID);
                    if (heroine_data == null)
                    {
                        return null;
                    }
                    var heroine_setting_data = DHeroineSetting.GetData(heroine_data.m_sHeroineSetID[i_RebuildLv]);
                    if (heroine_setting_data == null)
                    {
                        return null;
                    }
                    chara_set_strID = heroine_setting_data.m_sCharaImg;
                }
                else
                {
                    // スキンは5種類以上あることがある
                    var heroine_data = DHeroine.GetData(i_ChrID);
                    if (heroine_data == null)
                    {
                        return null;
                    }
                    var item_setting_data = DItemSetting.GetData(heroine_data.m_sSkin[i_RebuildLv - 5]);
                    var heroine_setting_data = DHeroineSetting.GetData(item_setting_data.m_sSkinSetID);
                    if (heroine_setting_data == null)
                    {
                        return null;
                    }
                    chara_set_strID = heroine_setting_data.m_sCharaImg;
                }
            }

            // ---------------------------------

            string ret;

            // 基本IDが"g"(アイリスだけ)で終わるなら、ガーリー専用の画像なので
            if (chara_set_strID.EndsWith("g"))
            {
                // ガーリーの専用の画像になる
                if (i_IllustType == CGameDefine.EIllust.Icon || i_IllustType == CGameDefine.EIllust.Result
                    || i_IllustType == CGameDefine.EIllust.SceneIllust)
                {
                    // "g"がついてる形式
                    ret = chara_set_strID + "/" + chara_set_strID;
                }
                else
                {
                    // "g"がついてない形式
                    string gurlie_without = chara_set_strID.Substring(0, chara_set_strID.Length - 1);
                    // For a name ending in "g", every type except Icon, Result and SceneIllust
                    // builds its folder and stem from the name without its last character.
                    // Example: "abg" with Bustup becomes "ab/ab", and with Icon stays "abg/abg".
                    ret = gurlie_without + "/" + gurlie_without;
                }
                // Set only on the "g" branch; read by the SceneIllust case below.
                gurlie = true;
            }
            else
            {
                // 普通に同名のフォルダの中にある
                ret = chara_set_strID + "/" + chara_set_strID;
            }

            // The suffix is chosen by type. A type not listed here gets no suffix and returns only
            // the folder and stem pair, such as "ab/ab".
            if (i_IllustType == CGameDefine.EIllust.Icon)
            {
                ret += "_icon.png";
            }
            else if (i_IllustType == CGameDefine.EIllust.Result)
            {
                ret += "_result.png";
            }
            else if (i_IllustType == CGameDefine.EIllust.Rotaition)
            {
                ret += "_rotation.png";
            }
            else if (i_IllustType == CGameDefine.EIllust.Combination)
            {
                ret += "_combination.png";
            }
            else if (i_IllustType == CGameDefine.EIllust.Bustup ||
                     i_IllustType == CGameDefine.EIllust.Bust_Thumbnail)
            {
                // {0:00} pads the number to at least two digits: bust 3 gives "_bustup03.png" and
                // bust 12 gives "_bustup12.png".
                ret += string.Format("_bustup{0:00}.png", i_BustNo);
            }
            else if (i_IllustType == CGameDefine.EIllust.Details)
            {
                ret += "_details.png";
            }
            else if (i_IllustType == CGameDefine.EIllust.All)
            {
                ret += "_all.png";
            }
            else if (i_IllustType == CGameDefine.EIllust.SceneIllust)
            {
                // シーンイラストは、ガーリーならギフトになる
                if (gurlie)
                {
                    // Example: image "abg" gives "abg/abg_gift.png", while image "ab" gives
                    // "ab/ab_all.png".
                    ret += "_gift.png";
                }
                else
                {
                    ret += "_all.png";
                }
            }

            return ret;
        }



        /// <summary>
        /// キャラ情報から、基本攻撃アニメーションIDを取得
        /// </summary>
        public static string GetCharaNormalAttackID(CCharacters.CParameter i_Chr)
        {
            int[] battle_panel = new int[10];
            int[] illust = new int[10];
            FillSettingIndex(i_Chr, ref battle_panel, ref illust);

            // Uses battle_panel at m_BattleCharacter, the same slot the Battle bundle name uses,
            // so both resolve to the same setting record.
            return GetCharaNormalAttackID(i_Chr.m_strID, battle_panel[i_Chr.m_BattleCharacter]);
        }
        /// <summary>
        /// キャラ情報から、基本攻撃アニメーションIDを取得
        /// </summary>
        public static string GetCharaNormalAttackID(string i_ChrID, int i_RebuildLv = 0)
        {
            // Resolves the record the same way as the bundle-name overload and returns its
            // m_sNorAtkID. The result is null when a record is missing; otherwise it is whatever
            // the record holds.
            string normal_attack_id = "";

            // パラメータがキャラクターのパラメータの場合
            var chr_data = DCharacter.GetData(i_ChrID);
            if (chr_data != null)
            {
                if (i_RebuildLv < 5)
                {
                    // キャラクターのスキンは5種類以下
                    var chara_setting_data = DCharacterSetting.GetData(chr_data.m_sCharaSetID[i_RebuildLv]);
                    if (chara_setting_data == null)
                    {
                        return null;
                    }
                    normal_attack_id = chara_setting_data.m_sNorAtkID;
                }
                else
                {
                    // スキンは5種類以上あることがある
                    var item_setting_data = DItemSetting.GetData(chr_data.m_sSkin[i_RebuildLv - 5]);
                    var chara_setting_data = DCharacterSetting.GetData(item_setting_data.m_sSkinSetID);
                    if (chara_setting_data == null)
                    {
                        return null;
                    }
                    normal_attack_id = chara_setting_data.m_sNorAtkID;
                }

            }
            // パラメータが相棒ヒロインのパラメータの場合
            else
            {
                if (i_RebuildLv < 5)
                {
                    // キャラクターのスキンは5種類以下
                    var heroine_data = DHeroine.GetData(i_ChrID);
                    if (heroine_data == null)
                    {
                        return null;
                    }
                    var heroine_setting_data = DHeroineSetting.GetData(heroine_data.m_sHeroineSetID[i_RebuildLv]);
                    if (heroine_setting_data == null)
                    {
                        return null;
                    }
                    normal_attack_id = heroine_setting_data.m_sNorAtkID;
                }
                else
                {
                    // スキンは5種類以上あることがある
                    var heroine_data = DHeroine.GetData(i_ChrID);
                    if (heroine_data == null)
                    {
                        return null;
                    }
                    var item_setting_data = DItemSetting.GetData(heroine_data.m_sSkin[i_RebuildLv - 5]);
                    var heroine_setting_data = DHeroineSetting.GetData(item_setting_data.m_sSkinSetID);
                    if (heroine_setting_data == null)
                    {
                        return null;
                    }
                    normal_attack_id = heroine_setting_data.m_sNorAtkID;
                }
            }

            return normal_attack_id;
        }



        /// <summary>
        /// キャラ情報から、スペシャルスキルアニメーションIDを取得
        /// </summary>
        public static string GetCharaSpecialSkillAnimeID(CCharacters.CParameter i_Chr)
        {
            int[] battle_panel = new int[10];
            int[] illust = new int[10];
            FillSettingIndex(i_Chr, ref battle_panel, ref illust);

            // Uses the same battle slot as GetCharaNormalAttackID and the Battle bundle.
            return GetCharaSpecialSkillAnimeID(i_Chr.m_strID, battle_panel[i_Chr.m_BattleCharacter]);
        }
        /// <summary>
        /// キャラ情報から、スペシャルスキルアニメーションIDを取得
        /// </summary>
        public static string GetCharaSpecialSkillAnimeID(string i_ChrID, int i_RebuildLv = 0)
        {
            // Same resolution as GetCharaNormalAttackID, but returns m_sSsAniID. Null again means
            // a missing character, heroine or setting record.
            string ss_ani_id = "";

            // パラメータがキャラクターのパラメータの場合
            var chr_data = DCharacter.GetData(i_ChrID);
            if (chr_data != null)
            {
                if (i_RebuildLv < 5)
                {
                    // キャラクターのスキンは5種類以下
                    var chara_setting_data = DCharacterSetting.GetData(chr_data.m_sCharaSetID[i_RebuildLv]);
                    if (chara_setting_data == null)
                    {
                        return null;
                    }
                    ss_ani_id = chara_setting_data.m_sSsAniID;
                }
                else
                {
                    // スキンは5種類以上あることがある
                    var item_setting_data = DItemSetting.GetData(chr_data.m_sSkin[i_RebuildLv - 5]);
                    var chara_setting_data = DCharacterSetting.GetData(item_setting_data.m_sSkinSetID);
                    if (chara_setting_data == null)
                    {
                        return null;
                    }
                    ss_ani_id = chara_setting_data.m_sSsAniID;
                }

            }
            // パラメータが相棒ヒロインのパラメータの場合
            else
            {
                if (i_RebuildLv < 5)
                {
                    // キャラクターのスキンは5種類以下
                    var heroine_data = DHeroine.GetData(i_ChrID);
                    if (heroine_data == null)
                    {
                        return null;
                    }
                    var heroine_setting_data = DHeroineSetting.GetData(heroine_data.m_sHeroineSetID[i_RebuildLv]);
                    if (heroine_setting_data == null)
                    {
                        return null;
                    }
                    ss_ani_id = heroine_setting_data.m_sSsAniID;
                }
                else
                {
                    // スキンは5種類以上あることがある
                    var heroine_data = DHeroine.GetData(i_ChrID);
                    if (heroine_data == null)
                    {
                        return null;
                    }
                    var item_setting_data = DItemSetting.GetData(heroine_data.m_sSkin[i_RebuildLv - 5]);
                    var heroine_setting_data = DHeroineSetting.GetData(item_setting_data.m_sSkinSetID);
                    if (heroine_setting_data == null)
                    {
                        return null;
                    }
                    ss_ani_id = heroine_setting_data.m_sSsAniID;
                }
            }

            return ss_ani_id;
        }

        // デバッグ用（ステージ情報から使用AP算出）
        public static int GetBattleUseAp(DQuestData i_QuestData, DQuestBattleData i_BattleData)
        {
            // The product is cast to int, so a fractional result is truncated toward zero: 15 AP
            // at a rate of 0.5 gives 7.5 and returns 7.
            return (int)(i_BattleData.m_iCsmAP * CCampaign.GetCampaignUseApPer(i_QuestData.m_sID));
        }


        /// <summary>
        /// 継続データを保存
        /// </summary>
        static void _SaveContinueData(string i_SaveString, bool i_BattleTest = false)
        {
            // Each continue-file helper does nothing, returns an empty string, or returns false
            // while nowServerAuthKeySuffix is empty, so no save file is touched in that state.
            if (CNetworkRequest.nowServerAuthKeySuffix != "")
            {
                string tFileName = CONTINUE_FINE_NAME + ".savedata";
                CFile.Save(CFile.EAccessType.Persisten, tFileName, i_SaveString, true, true);
            }
        }
        /// <summary>
        /// 継続データを取得
        /// </summary>
        static string _LoadContinueData(bool i_BattleTest = false)
        {
            // LoadContinueData calls this only after IsContinueDataExist has returned true under
            // the same suffix check.
            if (CNetworkRequest.nowServerAuthKeySuffix != "")
            {
                string tFileName = CONTINUE_FINE_NAME + ".savedata";
                return CFile.Load(CFile.EAccessType.Persisten, tFileName, true);
            }
            return "";
        }
        /// <summary>
        /// 継続データが存在するか
        /// </summary>
        public static bool IsContinueDataExist(bool i_BattleTest = false)
        {
            // Used by LoadContinueData as its gate, so a missing file leaves all in-memory state
            // unchanged.
            if (CNetworkRequest.nowServerAuthKeySuffix != "")
            {
                string tFileName = CONTINUE_FINE_NAME + ".savedata";
                return CFile.IsExist(CFile.EAccessType.Persisten, tFileName);
            }
            return false;
        }
        /// <summary>
        /// 継続データを削除
        /// </summary>
        static void _RemoveContinueData(bool i_BattleTest = false)
        {
            if (CNetworkRequest.nowServerAuthKeySuffix != "")
            {
                string tFileName = CONTINUE_FINE_NAME + ".savedata";
                CFile.Remove(CFile.EAccessType.Persisten, tFileName);
            }
        }



        /// <summary>
        /// ゲーム継続データクリエイト
        /// </summary>
        public static void CreateContinueData()
        {
            // Replaces the header and resets the per-run fields, but leaves m_ContinueData alone.
            // LoadContinueData relies on this, because it calls this method after parsing into
            // that field.
            m_SaveData.m_Header = new CContinueData.Header();
            m_SaveData.m_Header.m_AppVersion = CSystem.GetAppVersion();
            m_SaveData.m_Header.m_Position = CContinueData.ContinuePosition.None;
            // Starts as a snapshot of the current battle work from GetSaveDictionary.
            // LoadContinueData overwrites it with the stored dictionary.
            m_SaveData.m_GameWorkBattleData = m_BattleData.GetSaveDictionary();

            m_SaveData.m_AdvData = new Dictionary<string, object>();
            m_SaveData.m_BattleData = new Dictionary<string, object>();
            m_SaveData.m_ResponseQuestStart = "";

            // Freshly created data starts both flags at false. A loaded file that lacks either key
            // sets that flag to true instead.
            m_SaveData.m_bConditionCharacter = false;
            m_SaveData.m_bQuestSure = false;
        }
        /// <summary>
        /// セーブポジションを変更
        /// </summary>
        public static void SetHeaderType(CContinueData.ContinuePosition i_Type)
        {
            if (m_SaveData == null)
                CreateContinueData();
            // Only the position changes. Nothing reaches disk until SaveContinueData runs.
            m_SaveData.m_Header.m_Position = i_Type;
        }
        /// <summary>
        /// ゲーム継続データを保存
        /// </summary>
        public static void SaveContinueData(bool i_BattleTest = false)
        {
            //---------------------------
            var rootData = new Dictionary<string, object>();
            // The header is written as a nested object. The reader looks its fields up as m_Header
            // then m_AppVersion or m_Position, so these key names must stay in step with
            // LoadContinueData.
            var headerData = new Dictionary<string, object>();

            headerData.Add("m_AppVersion", m_SaveData.m_Header.m_AppVersion);
            // The position goes in as the enum value and is read back with Enum.TryParse on its
            // string form. A value that fails to parse comes back as None.
            headerData.Add("m_Position", m_SaveData.m_Header.m_Position);
            rootData.Add("m_Header", headerData);


            rootData.Add("m_GameWorkBattleData", m_SaveData.m_GameWorkBattleData);
            rootData.Add("m_AdvData", m_SaveData.m_AdvData);
            rootData.Add("m_BattleData", m_SaveData.m_BattleData);
            rootData.Add("m_ResponseQuestStart", m_SaveData.m_ResponseQuestStart);

            // The key reads m_bCharacterCondition while the field is m_bConditionCharacter. The
            // loader uses the same key, so renaming either one means changing both places.
            rootData.Add("m_bCharacterCondition", m_SaveData.m_bConditionCharacter);
            rootData.Add("m_bQuestSure", m_SaveData.m_bQuestSure);

            // Player sex travels with the continue data. LoadContinueData writes it back into
            // m_PlayerData, overwriting the current value.
            rootData.Add("m_PlayerSex", m_PlayerData.m_Sex);

            // The JSON is always built, but _SaveContinueData writes it only while the auth key
            // suffix is non-empty.
            _SaveContinueData(Json.Serialize(rootData), i_BattleTest);
        }
        /// <summary>
        /// ゲーム継続データを取得
        /// </summary>
        public static bool LoadContinueData(bool i_BattleTest = false)
        {
            if (CGameWork.IsContinueDataExist(i_BattleTest))
            {
                string tSaveData = CGameWork._LoadContinueData(i_BattleTest);
                // The parsed node is kept in m_ContinueData, both for the field reads below and
                // for m_BattleData.CreateData.
                m_SaveData.m_ContinueData = JsonNode.Parse(tSaveData, false);

                // Must follow the parse. It resets the header and the fields to defaults, which
                // the stored values then replace, and it keeps m_ContinueData.
                CreateContinueData();
                m_SaveData.m_Header.m_AppVersion = m_SaveData.m_ContinueData["m_Header"]["m_AppVersion"].GetString();
                if (!System.Enum.TryParse(m_SaveData.m_ContinueData["m_Header"]["m_Position"].GetString(), out m_SaveData.m_Header.m_Position))
                {
                    m_SaveData.m_Header.m_Position = CContinueData.ContinuePosition.None;
                }
                // The stored dictionaries replace the defaults as whole objects, so nothing from
                // the current run is merged in.
                m_SaveData.m_GameWorkBattleData = m_SaveData.m_ContinueData["m_GameWorkBattleData"].Get<Dictionary<string, object>>();
                m_SaveData.m_AdvData = m_SaveData.m_ContinueData["m_AdvData"].Get<Dictionary<string, object>>();
                m_SaveData.m_BattleData = m_SaveData.m_ContinueData["m_BattleData"].Get<Dictionary<string, object>>();
                m_SaveData.m_ResponseQuestStart = m_SaveData.m_ContinueData["m_ResponseQuestStart"].GetString();

                // m_bCharacterCondition and m_bQuestSure are optional keys. When a key is absent,
                // its flag becomes true.
                if (m_SaveData.m_ContinueData.KeyIsValid("m_bCharacterCondition"))
                {
                    m_SaveData.m_bConditionCharacter = m_SaveData.m_ContinueData["m_bCharacterCondition"].GetBool();
                }
                else
                {
                    m_SaveData.m_bConditionCharacter = true;
                }
                if (m_SaveData.m_ContinueData.KeyIsValid("m_bQuestSure"))
                {
                    m_SaveData.m_bQuestSure = m_SaveData.m_ContinueData["m_bQuestSure"].GetBool();
                }
                else
                {
                    m_SaveData.m_bQuestSure = true;
                }
                m_PlayerData.m_Sex = m_SaveData.m_ContinueData["m_PlayerSex"].GetInt();

                // Battle work is rebuilt from the stored node itself, not from the dictionary
                // copied into m_GameWorkBattleData above.
                m_BattleData.CreateData(m_SaveData.m_ContinueData["m_GameWorkBattleData"]);

                return true;
            }

            return false;
        }
        /// <summary>
        /// ゲーム継続データを削除
        /// </summary>
        public static void RemoveContinueData(bool i_BattleTest = false)
        {
            // The in-memory node is cleared first. Even when the suffix is empty and no file is
            // deleted, a previously loaded snapshot is dropped.
            m_SaveData.m_ContinueData = null;
            CGameWork._RemoveContinueData(i_BattleTest);

            // The battle-result save file is removed too, except in battle-test mode, where only
            // the continue file is touched.
            if (!i_BattleTest)
            {
                BattleResult.SaveFileRemove();
            }
        }



        /// <summary>
        /// オプション情報を保存
        /// </summary>
        public static void SaveOptionData(bool i_BattleTest = false)
        {
            // Same suffix gate as the continue file. With an empty suffix, nothing is written.
            if (CNetworkRequest.nowServerAuthKeySuffix != "")
            {
                string tFileName = OPTION_FINE_NAME + ".savedata";

                var rootData = new Dictionary<string, object>();

                rootData.Add("BgmVolume", m_OptionData.m_BgmVolume);
                rootData.Add("SeVolume", m_OptionData.m_SeVolume);
                rootData.Add("VoiceVolume", m_OptionData.m_VoiceVolume);

                rootData.Add("GraphicRebuild", m_OptionData.m_bGraphicRebuild);
                rootData.Add("GraphicBtlBgAnime", m_OptionData.m_bGraphicBtlBgAnime);
                rootData.Add("GraphicCharaRand", m_OptionData.m_bGraphicCharaRand);
                rootData.Add("GraphicCharacter", m_OptionData.m_GraphicCharacterPossID);

                rootData.Add("TextSpeed", m_OptionData.m_TextSpeed);
                rootData.Add("AutoSpeed", m_OptionData.m_AutoSpeed);
                rootData.Add("AutoWait", m_OptionData.m_AutoWait);

                // Stored as an int and cast back to CGameOption.EFragLock on load, so the enum's
                // numeric values must stay stable for files already written.
                rootData.Add("FragmentAutoLock", (int)m_OptionData.m_FragmentAutoLock);
                rootData.Add("FirstFragmentLock", m_OptionData.m_bFirstFragmentLock);

                rootData.Add("NotifApRecover", m_OptionData.m_bNotifApRecover);
                rootData.Add("NotifExpendition", m_OptionData.m_bNotifExpendition);
                rootData.Add("NotifAdmini", m_OptionData.m_bNotifAdmini);
                rootData.Add("NotifLateNight", m_OptionData.m_bNotifLateNight);

                rootData.Add("SkillChoiceConfirm", m_OptionData.m_bSkillChoiceConfirm);
                rootData.Add("BattleSpeedUp", m_OptionData.m_bBattleSpeedUp);
                rootData.Add("AllAttackConfirm", m_OptionData.m_bAllAttackConfirm);
                rootData.Add("SkillShortcut", m_OptionData.m_bSkillShortcut);

                string tSaveString = Json.Serialize(rootData);
                CFile.Save(CFile.EAccessType.Persisten, tFileName, tSaveString, true, true);
            }
        }
        /// <summary>
        /// オプション情報を取得
        /// </summary>
        public static void LoadOptionData(bool i_BattleTest = false)
        {

            if (CNetworkRequest.nowServerAuthKeySuffix != "")
            {
                string tFileName = OPTION_FINE_NAME + ".savedata";
                string tSaveData = null;

                // Existence is not checked first. A null load result returns before parsing and
                // leaves m_OptionData and the sound volumes unchanged.
                tSaveData = CFile.Load(CFile.EAccessType.Persisten, tFileName, true);

                if(tSaveData == null)
                {
                    return;
                }
                
                // Every value is read by key through CJsonNodeCtr, so these names must match the
                // ones SaveOptionData writes.
                JsonNode tRoot = JsonNode.Parse(tSaveData, false);

                m_OptionData.m_BgmVolume                = CJsonNodeCtr.GetFloat(tRoot, "BgmVolume");
                m_OptionData.m_SeVolume                 = CJsonNodeCtr.GetFloat(tRoot, "SeVolume");
                m_OptionData.m_VoiceVolume              = CJsonNodeCtr.GetFloat(tRoot, "VoiceVolume");

                // The volumes are pushed to CSound right after reading, so loading options also
                // changes the live volume. The other options only update m_OptionData.
                CSound.SetOptionVolumeBGM(m_OptionData.m_BgmVolume);
                CSound.SetOptionVolumeSE(m_OptionData.m_SeVolume);
                CSound.SetOptionVolumeVoice(m_OptionData.m_VoiceVolume);

                m_OptionData.m_TextSpeed                = CJsonNodeCtr.GetInt(tRoot, "TextSpeed");
                m_OptionData.m_AutoSpeed                = CJsonNodeCtr.GetInt(tRoot, "AutoSpeed");
                m_OptionData.m_AutoWait                 = CJsonNodeCtr.GetInt(tRoot, "AutoWait");

                m_OptionData.m_bGraphicRebuild          = CJsonNodeCtr.GetBool(tRoot, "GraphicRebuild");
                m_OptionData.m_bGraphicBtlBgAnime       = CJsonNodeCtr.GetBool(tRoot, "GraphicBtlBgAnime");
                m_OptionData.m_bGraphicCharaRand        = CJsonNodeCtr.GetBool(tRoot, "GraphicCharaRand");
                m_OptionData.m_GraphicCharacterPossID   = CJsonNodeCtr.GetString(tRoot, "GraphicCharacter");

                m_OptionData.m_FragmentAutoLock         = (CGameOption.EFragLock)CJsonNodeCtr.GetInt(tRoot, "FragmentAutoLock");
                m_OptionData.m_bFirstFragmentLock       = CJsonNodeCtr.GetBool(tRoot, "FirstFragmentLock");

                m_OptionData.m_bNotifApRecover          = CJsonNodeCtr.GetBool(tRoot, "NotifApRecover");
                m_OptionData.m_bNotifExpendition        = CJsonNodeCtr.GetBool(tRoot, "NotifExpendition");
                m_OptionData.m_bNotifAdmini             = CJsonNodeCtr.GetBool(tRoot, "NotifAdmini");
                m_OptionData.m_bNotifLateNight          = CJsonNodeCtr.GetBool(tRoot, "NotifLateNight");

                m_OptionData.m_bSkillChoiceConfirm      = CJsonNodeCtr.GetBool(tRoot, "SkillChoiceConfirm");
                m_OptionData.m_bBattleSpeedUp           = CJsonNodeCtr.GetBool(tRoot, "BattleSpeedUp");
                m_OptionData.m_bAllAttackConfirm        = CJsonNodeCtr.GetBool(tRoot, "AllAttackConfirm");
                m_OptionData.m_bSkillShortcut           = CJsonNodeCtr.GetBool(tRoot, "SkillShortcut");
            }
        }
        /// <summary>
        /// オプション情報があるか
        /// </summary>
        public static bool IsOptionDataExist(bool i_BattleTest = false)
        {
            // Uses the same path and suffix gate as SaveOptionData and LoadOptionData.
            if (CNetworkRequest.nowServerAuthKeySuffix != "")
            {
                string tFileName = OPTION_FINE_NAME + ".savedata";
                return CFile.IsExist(CFile.EAccessType.Persisten, tFileName);
            }
            return false;
        }

        // アイテム数取得
        public static long GetItemCount(string itemsetting_id)
        {
            // Coins and friend points are matched against IDs from DConstDef and read from
            // m_PlayerData. Only other IDs search m_PossessionItems.
            if (itemsetting_id == DConstDef.GetString("op_id", ""))
            {
                return CGameWork.m_PlayerData.m_Coins;
            }
            else if (itemsetting_id == DConstDef.GetString("friendpoint_id", ""))
            {
                return CGameWork.m_PlayerData.m_FriendPoints;
            }
            else
            {
                // The first possession whose m_Data.m_sID matches is used. An item not held
                // returns 0.
                var item = CGameWork.m_PossessionItems.Find((i) => i.m_Data.m_sID == itemsetting_id);
                if (item != null)
                {
                    return item.m_Count;
                }
            }
            return 0;
        }

        public static bool GetItemExpirationDate(string itemsetting_id, out System.DateTime expiration_date)
        {
            // Set before the search, so an item not held returns false with DateTime.MaxValue.
            expiration_date = System.DateTime.MaxValue;

            var item = CGameWork.m_PossessionItems.Find((i) => i.m_Data.m_sID == itemsetting_id);
            if (item == null)
            {
                return false;
            }
            // For a held item, m_ExpirationDate is copied out whether or not m_HasExpirationDate
            // is set. Callers must check the return value before using the date.
            var result = item.m_HasExpirationDate;
            expiration_date = item.m_ExpirationDate;
            return result;
        }
    }
}
