/*
 * Loads the resident asset bundles and sound banks. Load is a coroutine that runs AssetLoad to
 * completion and then calls LoadSound. AssetLoad opens only bundles that are not already open and
 * whose file exists, one at a time across frames, and exposes progress through two static
 * counters. AssetLoadMoment does the same work synchronously in one call. Both hand the loaded
 * sprite atlases and shader variant collections to CGameWork by bundle name and warm the shaders
 * up.
 */
using System.Collections;
using System.Collections.Generic;
using SelbeDex;
using UnityEngine;
using UnityEngine.U2D;

namespace Galvarex.Game
{
    /// <summary>
    /// 常駐
    /// </summary>
    public class CResident
    {
        /// <summary>
        /// アセットバンドル名
        /// </summary>
        public static readonly string[] AssetBundleName =
        {
            "font.arc",                     // 共通フォント
            "ui_boot.arc",                  // ブート用画像
            "ui.arc",                       // 共通UI画像
            "common_ui.arc",                // ゲーム用共通UI画像
            "common_icon.arc",              // 共通アイコン
            "common_effects.arc",           // 共通エフェクト
            "tutorial.arc",                 // チュートリアル用スプライト
            "camera.arc",                   // カメラプレビュー用
        };

        /// 読み込み動作の最大数
        private const int LOAD_ACTION_MAX = 1;
        /// 読み込むアセットバンドルの数
        public static int m_AssetBundleLoadMax = 0;
        /// 読み込み終了のアセットバンドル数
        public static int m_AssetBundleLoadedCount = 0;
        
        /// <summary>
        /// ロード
        /// </summary>
        public static IEnumerator Load()
        {
            // アセットロード
            yield return AssetLoad();
            // サウンドロード
            LoadSound();
        }

        /// <summary>
        /// アセットロード
        /// </summary>
        public static IEnumerator AssetLoad()
        {
            // Reset so that progress starts from zero on each run; m_AssetBundleLoadMax is set
            // once the list of bundles to load is known.
            m_AssetBundleLoadedCount = 0;

            // アセットバンドルのコールバック処理からこちらの外側の変数をいじってしまい他バンドル読み込み終了時に誤作動が発生してしまうので
            // ローカル変数でリストを作る
            // ロードが必要なアセットバンドルのみあつめる
            var async_list = new List<(string, CAssetBundle)>();
            // リスト作成
            foreach (string ab_name in AssetBundleName)
            {
                // ロードされていない
                if (CAssetBundleMgr.IsOpen(ab_name) == false)
                {
                    // ファイルの存在を確認
                    string file_path = "AssetBundles/" + ab_name;
                    // 常駐より優先
                    if (CFile.IsExist(CFile.EAccessType.StreamingAssets, file_path) ||
                       CFile.IsExist(CFile.EAccessType.Persisten, file_path))
                    {
                        // A null handle marks a bundle that has not started; it is replaced by the
                        // manager's instance once Open succeeds. Bundles already open, or with no
                        // file in either location, are never added or counted.
                        var list_data = (ab_name, (CAssetBundle)null);
                        // リストに追加
                        async_list.Add(list_data);
                    }
                }
            }
            // 読み込み数をセット
            m_AssetBundleLoadMax = async_list.Count;

            // ロード開始
            while (async_list.Count > 0)
            {
                // ロード中が0のリスト数を数える
                int idle_count = 0;
                // Each frame, every entry falls into exactly one of three states: not started
                // (null handle), loading, or loaded.
                int loaded_count = 0;
                int load_count = 0;
                foreach (var list in async_list)
                {
                    if (list.Item2 == null)
                    {
                        idle_count++;
                        continue;
                    }

                    if (list.Item2.IsLoaded())
                        loaded_count++;
                    else
                        load_count++;
                }

                // Updated every frame, so together with m_AssetBundleLoadMax it forms a
                // loaded/total pair.
                m_AssetBundleLoadedCount = loaded_count;

                // Ends the coroutine once every remaining entry reports loaded. An empty list
                // skips the loop altogether.
                if (loaded_count >= async_list.Count)
                    break;

                // With LOAD_ACTION_MAX at 1, at most one bundle is in flight. For three bundles,
                // the first frame starts bundle 0 and later frames wait while it loads. The first
                // frame that sees it loaded starts bundle 1, and so on until all three are loaded.
                if (load_count < LOAD_ACTION_MAX)
                {
                    int load_idle_count = load_count;
                    // ロード開始
                    for (int i = 0; i < async_list.Count; i++)
                    {
                        // load_idle_count starts at the number already loading, so the cap counts
                        // in-flight and newly started bundles together.
                        if (load_idle_count == LOAD_ACTION_MAX)
                            break;

                        if (async_list[i].Item2 == null)
                        {
                            // アセットバンドルロード時のコールバック処理
                            System.Action<CAssetBundle> func = null;

                            // The callback is chosen by bundle name; names without a case here,
                            // such as common_icon.arc and camera.arc, are opened with a null
                            // callback.
                            if (async_list[i].Item1 == "ui.arc")
                                func = assetbundle => { CGameWork.m_UiSpriteAtulas = assetbundle.m_AssetBundleData.LoadAllAssets<SpriteAtlas>(); };
                            else if (async_list[i].Item1 == "common_ui.arc")
                                func = assetbundle => { CGameWork.m_UiCommonSpriteAtulas = assetbundle.m_AssetBundleData.LoadAllAssets<SpriteAtlas>(); };
                            else if (async_list[i].Item1 == "ui_boot.arc")
                                func = assetbundle =>
                                {
                                    CGameWork.m_UiBootSpriteAtulas = assetbundle.m_AssetBundleData.LoadAllAssets<SpriteAtlas>();

                                    // The shader variant collection is loaded by asset path; the
                                    // null-conditional skips WarmUp when the bundle does not
                                    // contain that asset.
                                    CGameWork.m_UiBoot = assetbundle.m_AssetBundleData.LoadAsset<ShaderVariantCollection>("Assets/Galvarex/Shaders/ui-boot.shadervariants");
                                    CGameWork.m_UiBoot?.WarmUp();
                                };
                            else if (async_list[i].Item1 == "font.arc")
                                func = assetbundle =>
                                {
                                    CGameWork.m_FontShaderVariants = assetbundle.m_AssetBundleData.LoadAsset<ShaderVariantCollection>("Assets/Galvarex/Shaders/TMPSDF.shadervariants");
                                    CGameWork.m_FontShaderVariants?.WarmUp();
                                };
                            else if (async_list[i].Item1 == "common_effects.arc")
                                func = assetbundle =>
                                {
                                    CGameWork.m_ExrEffect = assetbundle.m_AssetBundleData.LoadAsset<ShaderVariantCollection>("Assets/Galvarex/Shaders/exr_effects.shadervariants");
                                    CGameWork.m_ExrEffect?.WarmUp();
                                };
                            else if (async_list[i].Item1 == "tutorial.arc")
                                func = assetbundle =>
                                {
                                    CGameWork.m_ExrSpine = assetbundle.m_AssetBundleData.LoadAsset<ShaderVariantCollection>("Assets/Galvarex/Shaders/GalvarexSpineUnlit.shadervariants");
                                    CGameWork.m_ExrSpine?.WarmUp();
                                };

                            // ロード開始
                            int ret = CAssetBundleMgr.Open(async_list[i].Item1, i_bAsync: true, i_bFixed: true, i_LoadedCallBack: func);
                            // Open returns -1 on failure. Otherwise the returned ID fetches the
                            // managed bundle, whose IsLoaded state is polled on later frames.
                            if (ret != -1)
                            {
                                // 管理クラスのインスタンスIDをもたせておく
                                var assetbundle = CAssetBundleMgr.GetAssetBundle(ret);
                                async_list[i] = (async_list[i].Item1, assetbundle);

                                // 新規ロードの数をインクリメント
                                load_idle_count++;
                            }
                            else
                            {
                                // リストから消す
                                async_list.RemoveAt(i);
                                // 消しているのでロードしたアセットバンドル数から減らす
                                m_AssetBundleLoadMax--;
                                // A failed bundle is dropped and the expected total lowered, so
                                // the loaded/total pair can still meet. The loop breaks because
                                // RemoveAt shifts later entries down and continuing would skip
                                // one. Any remaining idle entries are tried on the next frame.
                                break;
                            }
                        }
                    }
                }

                // Waits one frame before recounting states, which lets the asynchronous load
                // progress.
                yield return null;
            }
        }

        /// <summary>
        /// アセットロード
        /// </summary>
        public static void AssetLoadMoment()
        {
            // The synchronous counterpart of AssetLoad selects the same bundles, but opens each
            // with i_bAsync false and reads its contents right after Open returns. The progress
            // counters are not touched.
            foreach (string ab_name in AssetBundleName)
            {
                // ロードされていない
                if (CAssetBundleMgr.IsOpen(ab_name) == false)
                {
                    // ファイルの存在を確認
                    string file_path = "AssetBundles/" + ab_name;
                    // 常駐より優先
                    if (CFile.IsExist(CFile.EAccessType.StreamingAssets, file_path) ||
                        CFile.IsExist(CFile.EAccessType.Persisten, file_path))
                    {
                        // ロード開始
                        var ret = CAssetBundleMgr.Open(ab_name, i_bAsync: false, i_bFixed: true, i_LoadedCallBack: null);
                        // A failed open (-1) is skipped without notice, and the loop moves on to
                        // the next bundle.
                        if (ret != -1)
                        {
                            // 管理クラスのインスタンスIDをもたせておく
                            var assetbundle = CAssetBundleMgr.GetAssetBundle(ret);

                            // The same name-to-asset mapping as the callbacks in AssetLoad; both
                            // places must change together when a bundle is added.
                            if (ab_name == "ui.arc")
                                CGameWork.m_UiSpriteAtulas = assetbundle.m_AssetBundleData.LoadAllAssets<SpriteAtlas>();
                            else if (ab_name == "common_ui.arc")
                                CGameWork.m_UiCommonSpriteAtulas = assetbundle.m_AssetBundleData.LoadAllAssets<SpriteAtlas>();
                            else if (ab_name == "ui_boot.arc")
                            {
                                CGameWork.m_UiBootSpriteAtulas = assetbundle.m_AssetBundleData.LoadAllAssets<SpriteAtlas>();

                                CGameWork.m_UiBoot = assetbundle.m_AssetBundleData.LoadAsset<ShaderVariantCollection>("Assets/Galvarex/Shaders/ui-boot.shadervariants");
                                CGameWork.m_UiBoot?.WarmUp();
                            }
                            else if (ab_name == "font.arc")
                            {
                                CGameWork.m_FontShaderVariants = assetbundle.m_AssetBundleData.LoadAsset<ShaderVariantCollection>("Assets/Galvarex/Shaders/TMPSDF.shadervariants");
                                CGameWork.m_FontShaderVariants?.WarmUp();
                            }
                            else if (ab_name == "common_effects.arc")
                            {
                                CGameWork.m_ExrEffect = assetbundle.m_AssetBundleData.LoadAsset<ShaderVariantCollection>("Assets/Galvarex/Shaders/exr_effects.shadervariants");
                                CGameWork.m_ExrEffect?.WarmUp();
                            }
                            else if (ab_name == "tutorial.arc")
                            {
                                CGameWork.m_ExrSpine = assetbundle.m_AssetBundleData.LoadAsset<ShaderVariantCollection>("Assets/Galvarex/Shaders/GalvarexSpineUnlit.shadervariants");
                                CGameWork.m_ExrSpine?.WarmUp();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// サウンドロード
        /// </summary>
        public static void LoadSound()
        {
            // Each sound bank is loaded only when its file exists and it is not already loaded, so
            // a second call does not reload anything. i_bFixed is passed as true for all of them.
            string filename = "BGM";
            if (CSound.IsFileExistBGM(filename) && CSound.IsBgmLoad(filename) == false)
                CSound.LoadBgm(filename, i_bFixed: true);
            filename = "BGM_Boot";
            if (CSound.IsFileExistBGM(filename) && CSound.IsBgmLoad(filename) == false)
                CSound.LoadBgm(filename, i_bFixed: true);
            // SE
            filename = "SE";
            if (CSound.IsFileExistSe(filename) && CSound.IsSeLoad(filename) == false)
                CSound.LoadSe(filename, i_bFixed: true);
            // 起動中でも使用するメモリに展開する SE
            filename = "SE_Boot";
            // SE_Boot and SE_Tutorial_Mem use the memory variants for both the existence check and
            // the load, while the other SE banks use the regular ones. The already-loaded check is
            // IsSeLoad for both kinds.
            if (CSound.IsFileExistSeMemory(filename) && CSound.IsSeLoad(filename) == false)
                CSound.LoadSeMemory(filename, i_bFixed: true);
            filename = "SE_Tutorial";
            if (CSound.IsFileExistSe(filename) && CSound.IsSeLoad(filename) == false)
                CSound.LoadSe(filename, i_bFixed: true);
            // チュートリアルでも使用するメモリに展開する SE
            filename = "SE_Tutorial_Mem";
            if (CSound.IsFileExistSeMemory(filename) && CSound.IsSeLoad(filename) == false)
                CSound.LoadSeMemory("SE_Tutorial_Mem", i_bFixed: true);
        }
    }
}
