/*
 * Keeps a static registry of open CAssetBundle objects. Each one can be found by handle or by name
 * and is reference-counted through m_OpenCount. Open and OpenAsync reuse a registered bundle or
 * create a new one. Asynchronous opens also go on m_AsyncList, which Update must be called
 * repeatedly to drain: it marks each finished bundle loaded and fires its callback. Load, LoadBin
 * and LoadAsync turn a relative path and bundle type into a prefixed asset path, look for the
 * bundle holding it first in a small most-recently-used cache and then in the registry, and load
 * from it. LoadAsync also queues ResourceAsync requests in m_ResourceAsync, which Update removes
 * once they report done.
 */
using System;
using System.Collections.Generic;
using Galvarex.DL;
using UnityEngine;
using System.IO;

namespace SelbeDex
{
    public class CAssetBundleMgr
    {
        private const int CACHE_MAX = 3; // キャッシュ最大個数
        // キャッシュリスト
        static List<CAssetBundle> m_AssetBundleList = new List<CAssetBundle>();
        /// <summary>
        /// Most recently used bundles come first, capped by CACHE_MAX through _SetCacheData;
        /// _AssetSearch checks this list before scanning m_AssetBundleList.
        /// </summary>
        static List<CAssetBundle> m_CacheList = new List<CAssetBundle>();
        /// <summary>
        /// Bundles opened asynchronously whose load Update has not yet seen finish;
        /// _AssetSearchAsync also searches it by name so LoadAsync can attach to a bundle still
        /// opening.
        /// </summary>
        static List<CAssetBundle> m_AsyncList = new List<CAssetBundle>();
        /// <summary>
        /// The request started by the most recent asynchronous Load or LoadBin; each such call
        /// overwrites it, and GetRequestClass hands it out.
        /// </summary>
        static AssetBundleRequest m_Request = null;
        /// <summary>
        /// Pending requests created by LoadAsync; Update removes each one whose IsDone is true, and
        /// LoadAsync returns an existing entry instead of queuing a duplicate.
        /// </summary>
        public static List<ResourceAsync> m_ResourceAsync = new List<ResourceAsync>();
        /// <summary>
        /// 更新.スレッド処理
        /// </summary>
        public static void Update()
        {
            // 非同期処理を監視する
            for (int i = 0; i < m_AsyncList.Count;)
            {
                // 非同期処理をされていない場合削除リストに
                if (m_AsyncList[i].m_bAsync == false)
                {
                    // An entry whose m_bAsync has gone false is dropped without SetLoaded or the
                    // callback; i is not advanced because RemoveAt shifts the next entry into slot
                    // i.
                    m_AsyncList.RemoveAt(i);
                    continue;
                }

                // Only when the bundle creation request reports isDone is the entry finished;
                // otherwise it stays queued for the next Update.
                if (m_AsyncList[i].m_ResultAssetBundle.isDone)
                {
                    // SetLoaded runs before the callback, the same order as the synchronous branch
                    // of Open, so both paths hand the callback a bundle in the same state.
                    m_AsyncList[i].SetLoaded();
                    if (m_AsyncList[i].m_LoadedCallBack != null)
                    {
                        m_AsyncList[i].m_LoadedCallBack(m_AsyncList[i]);
                    }
                    // 非同期での呼び出し時にリソースが存在した場合などのAssetBundleロードキャンセル
                    m_AsyncList[i].StartLoadAsync();
                    m_AsyncList.RemoveAt(i);
                    continue;
                }
                // Only an entry that stays in the list advances i; with three entries where the
                // first finishes, it is removed and the old second entry is checked next at the
                // same i.
                i++;
            }

            // Same remove-or-advance pattern for resource requests; a bundle-backed ResourceAsync
            // reports done only after its bundle is loaded and its asset request exists, so it can
            // stay here across many calls.
            for (int i = 0; i < m_ResourceAsync.Count;)
            {
                var _ra = m_ResourceAsync[i];
                if (_ra.IsDone())
                {
                    m_ResourceAsync.RemoveAt(i);
                    continue;
                }
                i++;
            }
        }

        /// <summary>
        /// AssetBundle開く.
        /// </summary>
        /// <param name="_name">開くAssetBundle名</param>
        /// <param name="_async">非同期オープンの有効</param>
        /// <param name="_fixed">永続データ</param>
        /// <param name="_loadedCallBack">非同期オープンの場合のロード終了コールバック</param>
        /// <returns>返り値ハンドル（閉じるときに使用する）</returns>
        public static int Open(string i_Name, bool i_bAsync = false, bool i_bFixed = false, System.Action<CAssetBundle> i_LoadedCallBack = null)
        {
            int l_Handle = -1;

            // 既に開かれていればそのハンドルを返す
            l_Handle = GetHandle(i_Name);
            if (l_Handle != -1)
            {
                // Reuse path: the bundle gains one reference and its handle is returned. i_bAsync,
                // i_bFixed and i_LoadedCallBack are not applied and the callback is not called,
                // even if the bundle is still loading.
                CAssetBundle l_AssetBundle = GetAssetBundle(l_Handle);
                if (l_AssetBundle != null)
                {
                    l_AssetBundle.m_OpenCount++;
                    return l_Handle;
                }
            }

            // First open of this name: the new CAssetBundle chooses the handle, and -1 from it
            // means nothing is registered or queued.
            var l_NewAssetBundle = new CAssetBundle();
            l_Handle = l_NewAssetBundle.Open(i_Name, i_bAsync, i_bFixed, i_LoadedCallBack);

            if (l_Handle != -1)
            {
                m_AssetBundleList.Add(l_NewAssetBundle);

                // The branch reads m_bAsync from the bundle after Open rather than i_bAsync, so
                // the bundle's own state decides which path is taken.
                if (l_NewAssetBundle.m_bAsync == false)
                {
                    l_NewAssetBundle.SetLoaded();
                    if (l_NewAssetBundle.m_LoadedCallBack != null)
                    {
                        l_NewAssetBundle.m_LoadedCallBack(l_NewAssetBundle);
                    }
                }
                else
                {
                    // The callback for an asynchronous open stays on the bundle and is fired later
                    // by Update when the load finishes.
                    m_AsyncList.Add(l_NewAssetBundle);
                }
            }
            return l_Handle;
        }

        /// <summary>
        /// AssetBundle非同期開く.
        /// 非同期格納後は引数を取らない参照される値は保障される.
        /// </summary>
        /// <param name="i_Name">開くAssetBundle名</param>
        /// <param name="i_bFixed">永続データ</param>
        /// <returns>開いたアセットストアのインスタンス</returns>
        public static CAssetBundle OpenAsync(string i_Name, bool i_bFixed = false)
        {
            int l_Handle = -1;

            // 既に開かれていればそのハンドルを返す
            l_Handle = GetHandle(i_Name);
            if (l_Handle != -1)
            {
                CAssetBundle l_AssetBundle = GetAssetBundle(l_Handle);
                if (l_AssetBundle != null)
                {
                    // Same reuse rule as Open: the count rises and the existing instance comes
                    // back whether or not it has finished loading, so IsOpen is needed to tell
                    // whether it is usable.
                    l_AssetBundle.m_OpenCount++;
                    return l_AssetBundle;
                }
            }

            var l_AssetBundle_Holder = new CAssetBundle();
            // Always asynchronous and without a callback; completion is learned by polling the
            // returned instance.
            l_Handle = l_AssetBundle_Holder.Open(i_Name, true, i_bFixed);

            if (l_Handle != -1)
            {
                m_AssetBundleList.Add(l_AssetBundle_Holder);
                // The bundle is registered for lookup and also queued, so Update will call
                // SetLoaded on it once the request finishes.
                m_AsyncList.Add(l_AssetBundle_Holder);
                return l_AssetBundle_Holder;
            }

            // null means CAssetBundle.Open returned -1; nothing was added to either list.
            return null;
        }

        /// <summary>
        /// AssetBundle閉じる.
        /// </summary>
        /// <param name="i_Handle">閉じるAssetBundleハンドル</param>
        /// <param name="i_bAllClose">強制全て閉じる</param>
        /// <param name="i_bFixedClose">永続データを閉じる</param>
        /// <param name="i_bAllLoaderFree">閉じるアセットバンドルにあるロードプログラムが参照しているデータを全て開放</param>
        public static void Close(int i_Handle, bool i_bAllClose = false, bool i_bFixedClose = false, bool i_bAllLoaderFree = false)
        {
            var l_AssetBundle = _AssetSearch(i_Handle);
            if (l_AssetBundle != null)
            {
                // 永続データの場合
                if (l_AssetBundle.m_bFixed && i_bFixedClose == false)
                {
                    // A fixed bundle is left untouched, count included, unless i_bFixedClose is
                    // set.
                    return;
                }

                // カウントを減算し、強制的に閉じない場合は0以下になっていたら閉じる
                l_AssetBundle.m_OpenCount--;
                // Open's reuse path adds one to the count and each Close removes one. The bundle
                // is released only once the count is zero or less; i_bAllClose skips that check
                // and releases it at once.
                if (i_bAllClose == false)
                {
                    if (l_AssetBundle.m_OpenCount > 0)
                    {
                        return;
                    }
                }

                // The cache entry is dropped first so _GetCacheData can never return a bundle that
                // has been closed.
                _CacheDataRemove(l_AssetBundle);
                l_AssetBundle.Close(i_bAllLoaderFree);

                // 開いているリストから削除
                m_AssetBundleList.Remove(l_AssetBundle);
                // The count is reset after release, so a forced close leaves no leftover or
                // negative count on the object.
                l_AssetBundle.m_OpenCount = 0;
            }
        }

        /// <summary>
        /// AssetBundle閉じる.
        /// </summary>
        /// <param name="_file_name">閉じるファイル名</param>
        /// <param name="_allclose">強制全て閉じる</param>
        /// <param name="_fixed">永続データ</param>
        public static void Close(string i_FileName, bool i_bAllClose = false, bool i_bFixedClose = false, bool i_bAllLoaderFree = false)
        {
            int l_Handle = GetHandle(i_FileName);
            if (l_Handle != -1)
            {
                // The name lookup is exact and takes the first registered match, then defers to
                // the handle overload with the same flags.
                Close(l_Handle, i_bAllClose, i_bFixedClose, i_bAllLoaderFree);
            }
        }

        /// <summary>
        /// AssetBundleの全開放.
        /// </summary>
        /// <param name="_FixedClose">caution true! 永続データも破棄する</param>
        public static void CloseAll(bool i_bFixedClose = false, bool i_bAllLoaderFree = false)
        {
            // Set whenever a pass closes a bundle, so the outer loop repeats until a pass finds
            // nothing left to close.
            bool l_bCloseCheck;

            do
            {
                l_bCloseCheck = false;
                // The foreach is left after each Close because Close removes the bundle from
                // m_AssetBundleList, and changing a List during foreach throws
                // InvalidOperationException; the scan restarts instead.
                foreach (var e in m_AssetBundleList)
                {
                    // Without i_bFixedClose, fixed bundles are skipped, so they stay registered
                    // after CloseAll.
                    if (!i_bFixedClose && e.m_bFixed)
                    {
                        continue;
                    }
                    // i_bAllClose is true, so the bundle is released however many times it was
                    // opened; a bundle opened three times goes in one call.
                    Close(e.m_Handle, true, i_bFixedClose, i_bAllLoaderFree);
                    l_bCloseCheck = true;
                    break;
                }
            } while (l_bCloseCheck);
        }


        /// <summary>
        /// 開いているかチェック.
        /// </summary>
        /// <param name="_Handle">対象ハンドル</param>
        /// <returns>オープン有無</returns>
        public static bool IsOpen(int i_Handle)
        {
            return IsOpen(GetAssetBundle(i_Handle));
        }

        /// <summary>
        /// 開いているかチェック.
        /// </summary>
        /// <param name="_name">対象AssetBundle名</param>
        /// <returns>オープン有無</returns>
        public static bool IsOpen(string i_Name)
        {
            return IsOpen(GetAssetBundle(i_Name));
        }

        /// <summary>
        /// 開いているかチェック.
        /// </summary>
        /// <param name="_AssetBundle">対象AssetBundleクラス</param>
        /// <returns></returns>
        public static bool IsOpen(CAssetBundle i_AssetBundle)
        {
            // 見つからなかったならIsOpenは確認しない。確認するならMgrを介さなくてもいいので
            if (i_AssetBundle == null)
            {
                return false;
            }
            // True only when the bundle is registered and IsLoaded reports it loaded; a bundle
            // still opening asynchronously is registered but may report false here.
            return i_AssetBundle.IsLoaded();
        }

        /// <summary>
        /// 登録しているかチェック.
        /// </summary>
        /// <param name="_Handle">対象ハンドル</param>
        /// <returns>Open扱いされてるなら（開かれているわけでないの注意）true</returns>
        public static bool IsRegister(int i_Handle)
        {
            return IsRegister(GetAssetBundle(i_Handle));
        }

        /// <summary>
        /// 登録しているかチェック.
        /// </summary>
        /// <param name="_name">対象AssetBundle名</param>
        /// <returns>Open扱いされてるなら（開かれているわけでないの注意）true</returns>
        public static bool IsRegister(string i_Name)
        {
            return IsRegister(GetAssetBundle(i_Name));
        }

        /// <summary>
        /// 登録しているかチェック
        /// </summary>
        /// <param name="_handle">対象AssetBundleクラス</param>
        /// <returns>Open扱いされてるなら（開かれているわけでないの注意）true</returns>
        public static bool IsRegister(CAssetBundle i_AssetBundle)
        {
            // Registered means present in m_AssetBundleList, which holds a bundle from the moment
            // Open or OpenAsync succeeds, before any asynchronous load has finished.
            return i_AssetBundle != null;
        }

        /// <summary>
        /// ハンドル取得.
        /// </summary>
        /// <param name="_name">対象AssetBundle名</param>
        /// <returns>ハンドル</returns>
        public static int GetHandle(string i_Name)
        {
            // -1 when no bundle of that name is registered; Open and OpenAsync use this to decide
            // whether to reuse.
            return GetHandle(GetAssetBundle(i_Name));
        }

        /// <summary>
        /// ハンドル取得.
        /// </summary>
        /// <param name="_handle">対象AssetBundleクラス</param>
        /// <returns>ハンドル</returns>
        public static int GetHandle(CAssetBundle i_AssetBundle)
        {
            if (i_AssetBundle == null)
            {
                return -1;
            }

            return i_AssetBundle.m_Handle;
        }


        /// <summary>
        /// アセットバンドルの返す.
        /// </summary>
        /// <param name="_path"></param>
        /// <param name="_outFullPath"></param>
        /// <param name="_AbType"></param>
        /// <returns></returns>
        public static CAssetBundle GetAssetBundle(string i_Path, ref string i_OutFullPath, UtDefine.EAssetBundleType i_AbType)
        {
            // i_OutFullPath receives the prefixed path even when null is returned.
            return _AssetSearch(i_Path, ref i_OutFullPath, i_AbType);
        }


        /// <summary>
        /// アセットバンドルの返す.
        /// 警告！！
        /// 指定したアセットバンドルを返す。もしオープンされてないなら同姓もある注意かくにん
        /// </summary>
        /// <param name="i_Name"></param>
        /// <returns>指定アセットバンドル</returns>
        public static CAssetBundle GetAssetBundle(string i_Name)
        {
            foreach (CAssetBundle e in m_AssetBundleList)
            {
                // String == compares ordinally and case-sensitively, and the first registered
                // bundle with the name wins if more than one shares it.
                if (e.m_Name == i_Name)
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// アセットバンドルの返す.
        /// </summary>
        /// <param name="i_Handle">ハンドル</param>
        /// <returns>指定アセットバンドル</returns>
        public static CAssetBundle GetAssetBundle(int i_Handle)
        {
            foreach (CAssetBundle e in m_AssetBundleList)
            {
                if (e.m_Handle == i_Handle)
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// 所有リソースリストの取得
        /// </summary>
        /// <param name="i_Name">指定アセットバンドル名</param>
        /// <returns>リソースリスト</returns>
        public static string[] GetPathList(string i_Name)
        {
            var l_AssetBundle = GetAssetBundle(i_Name);
            if (l_AssetBundle != null)
            {
                return l_AssetBundle.GetAllPathList();
            }
            return null;
        }

        /// <summary>
        /// 所有リソースリストの取得
        /// </summary>
        /// <param name="_hanbdle">指定ハンドル</param>
        /// <returns>リソースリスト</returns>
        public static string[] GetPathList(int i_Handle)
        {
            // アセットバンドルの取得
            var l_AssetBundle = GetAssetBundle(i_Handle);
            if (l_AssetBundle != null)
            {
                return l_AssetBundle.GetAllPathList();
            }

            return null;
        }

        /// <summary>
        /// null until an asynchronous Load or LoadBin has run.
        /// </summary>
        public static AssetBundleRequest GetRequestClass()
        {
            return m_Request;
        }

        /// <summary>
        /// アセットファイルのロード.
        /// </summary>
        /// <param name="i_Path">ロードするファイル</param>
        /// <param name="i_AbType">アセットバンドルのタイプ</param>
        /// <param name="i_Async">非同期設定true:非同期ロード）</param>
        /// <returns>ロードしたリソース</returns>
        public static T Load<T>(string i_Path, UtDefine.EAssetBundleType i_AbType, bool i_Async) where T : UnityEngine.Object
        {
            // ロードするアセットを探す
            string l_FullPath = "";
            // Builds the prefixed path into l_FullPath and finds the bundle holding it; for
            // reference types default(T) is null.
            var l_AssetBundle = _AssetSearch(i_Path, ref l_FullPath, i_AbType);
            if (l_AssetBundle == null)
                return default(T);

            var l_AssetBundleData = l_AssetBundle.m_AssetBundleData;
            if (l_AssetBundleData == null)
                return default(T);

            T l_Asset = null;

            // ロード
            if (i_Async)
            {
                // Reading asset straight after LoadAssetAsync makes Unity finish the request
                // before returning, so this branch also returns the asset within this call, with
                // the request kept in m_Request.
                m_Request = l_AssetBundleData.LoadAssetAsync<T>(l_FullPath);
                l_Asset = m_Request.asset as T;
            }
            else
            {
                l_Asset = l_AssetBundleData.LoadAsset<T>(l_FullPath);
            }

            // The bundle moves to the front of the cache even when the asset came back null, since
            // the bundle search itself succeeded.
            _SetCacheData(l_AssetBundle);

            return l_Asset;
        }

        /// <summary>
        /// Returns one shared request per asset. It is bundle-backed when a registered or
        /// still-opening bundle holds the path, and otherwise based on Resources.LoadAsync. Either
        /// way it is queued in m_ResourceAsync for Update.
        /// </summary>
        public static ResourceAsync LoadAsync(string i_Path, UtDefine.EAssetBundleType i_AbType)
        {
            ResourceAsync ra = null;
            string l_FullPath = "";
            // Unlike _AssetSearch, this also finds a bundle still in m_AsyncList, matched by name
            // through CAssetDownloader.
            var l_AssetBundle = _AssetSearchAsync(i_Path, ref l_FullPath, i_AbType);
            if (l_AssetBundle != null)
            {
                // Only a loaded bundle is promoted in the cache; one still opening is left out.
                if (l_AssetBundle.IsLoaded())
                {
                    _SetCacheData(l_AssetBundle);
                }
                // An existing queued request for the same bundle and prefixed path is returned, so
                // two callers asking for one asset share one request.
                for (int i = 0; i < m_ResourceAsync.Count; i++)
                {
                    if (m_ResourceAsync[i].IsAssetBundle() == true && m_ResourceAsync[i].m_CAssetBundle == l_AssetBundle && m_ResourceAsync[i].m_FileName == l_FullPath)
                    {
                        return m_ResourceAsync[i];
                    }
                }
                // A null result from CreateResourceAsync is not queued and is returned as null.
                ra = l_AssetBundle.CreateResourceAsync(l_FullPath);
            }
            else
            {
                // Fallback to Resources: the directory part of i_Path is dropped, and the
                // extension is removed below, so "ui/icon.png" becomes "icon".
                var l_name = Path.GetFileName(i_Path);
                for (int i = 0; i < m_ResourceAsync.Count; i++)
                {
                    if (m_ResourceAsync[i].IsAssetBundle() == false && m_ResourceAsync[i].m_FileName == l_name)
                    {
                        return m_ResourceAsync[i];
                    }
                }
                ra = new ResourceAsync(CFile.PathWithoutExtension(l_name));
            }
            if (ra != null)
            {
                m_ResourceAsync.Add(ra);
            }
            return ra;
        }

        /// <summary>
        /// アセットファイルのロード.
        /// </summary>
        /// <param name="i_Path">ロードするファイル</param>
        /// <param name="i_AbType">アセットバンドルのタイプ</param>
        /// <param name="i_Async">非同期設定true:非同期ロード）</param>
        /// <returns>ロードしたリソース</returns>
        public static byte[] LoadBin(string i_Path, UtDefine.EAssetBundleType i_AbType, bool i_Async)
        {
            // ロードするアセットを探す
            string l_FullPath = "";
            // Same search as Load<T>, but the asset is read as a TextAsset and its raw bytes are
            // returned.
            var l_AssetBundle = _AssetSearch(i_Path, ref l_FullPath, i_AbType);
            if (l_AssetBundle == null)
                return null;

            var l_AssetBundleData = l_AssetBundle.m_AssetBundleData;
            if (l_AssetBundleData == null)
                return null;

            TextAsset l_Result;

            // ロード
            if (i_Async)
            {
                m_Request = l_AssetBundleData.LoadAssetAsync<TextAsset>(l_FullPath);
                l_Result = m_Request.asset as TextAsset;
            }
            else
            {
                l_Result = l_AssetBundleData.LoadAsset<TextAsset>(l_FullPath);
            }

            _SetCacheData(l_AssetBundle);

            return l_Result.bytes;
        }

        /// <summary>
        /// アセットバンドルのサーチ.
        /// </summary>
        /// <param name="i_Handle">検索したアセットバンドル</param>
        /// <returns>検索した結果の参照</returns>
        private static CAssetBundle _AssetSearch(int i_Handle)
        {
            // ハンドルでアセットデータを探す
            foreach (CAssetBundle e in m_AssetBundleList)
            {
                if (e.m_Handle == i_Handle)
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// Joins the prefix and path before lowercasing, then asks every registered bundle with
        /// data whether it holds the result; the cache is neither consulted nor updated.
        /// </summary>
        public static bool Contains(string i_Path, UtDefine.EAssetBundleType i_AbType)
        {
            // 探すアセットバンドル
            string l_SlashAssetPath = (UtDefine.AssetBundlePrefixPath[(int)i_AbType] + i_Path).ToLower();
            // ファイルパスでアセットデータの検索
            foreach (CAssetBundle e in m_AssetBundleList)
            {
                if (e == null || e.m_AssetBundleData == null)
                    continue;

                if (e.m_AssetBundleData.Contains(l_SlashAssetPath))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// アセットバンドルのサーチ.
        /// </summary>
        /// <param name="_path">検索するファイルパス</param>
        /// <returns>検索した結果の参照</returns>
        private static CAssetBundle _AssetSearch(string i_Path, ref string i_OutFullPath, UtDefine.EAssetBundleType i_AbType)
        {
            // 探すアセットバンドル
            i_OutFullPath = UtDefine.AssetBundlePrefixPath[(int)i_AbType] + i_Path;

            // キャッシュで探す
            CAssetBundle l_CacheData = _GetCacheData(i_OutFullPath);
            // A cache hit returns at once and skips the scan below; the cache lookup uses the
            // prefixed path with its casing unchanged.
            if (l_CacheData != null)
            {
                return l_CacheData;
            }

            // The registry scan compares a lowercased path and returns the first bundle in
            // registration order whose data contains it.
            string l_SlashAssetPath = i_OutFullPath.ToLower();
            // ファイルパスでアセットデータの検索
            foreach (CAssetBundle e in m_AssetBundleList)
            {
                if (e.m_AssetBundleData == null)
                    continue;
                if (e.m_AssetBundleData.Contains(l_SlashAssetPath))
                {
                    return e;
                }
            }

            return null;
        }

        private static CAssetBundle _AssetSearchAsync(string i_Path, ref string i_OutFullPath, UtDefine.EAssetBundleType i_AbType)
        {
            // A loaded, registered bundle is preferred; only if none holds the path is a
            // still-opening bundle looked for.
            var l_AssetBundle = _AssetSearch(i_Path, ref i_OutFullPath, i_AbType);

            if (l_AssetBundle != null)
                return l_AssetBundle;

            // 取得する個所
            // 仮でアセットバンドルで解決が必須
            var l_Name = CAssetDownloader.GetNameToAssetBundle(i_Path);

            // 探すアセットバンドルはアセットバンドルのみ
            if (l_Name == null)
            {
                // null from CAssetDownloader ends the search, and LoadAsync then falls back to
                // Resources.
                return null;
            }

            // ファイルパスでアセットデータの検索
            foreach (CAssetBundle e in m_AsyncList)
            {
                // Only the first name from CAssetDownloader is compared, and only against bundles
                // still in m_AsyncList.
                if (e.m_Name == l_Name[0])
                {
                    return e;
                }
            }

            return null;
        }

        /// <summary>
        /// キャッシュリストの取得.
        /// </summary>
        /// <returns></returns>
        public static List<CAssetBundle> GetCacheList()
        {
            // Returns the live list itself, so changes made by the caller alter the cache.
            return m_CacheList;
        }

        /// <summary>
        /// キャッシュに登録する.
        /// </summary>
        /// <param name="i_AssetBundle"></param>
        private static void _SetCacheData(CAssetBundle i_AssetBundle)
        {
            // すでに格納されぇるか確認.されている場合はその場所から外す
            int _index = m_CacheList.IndexOf(i_AssetBundle);
            // Removing an existing entry first keeps each bundle in the cache at most once.
            if (_index >= 0)
            {
                m_CacheList.RemoveAt(_index);
            }
            // Inserting at index 0 keeps the most recently used bundle first, the same order
            // _GetCacheData searches in.
            m_CacheList.Insert(0, i_AssetBundle);

            if (m_CacheList.Count >= CACHE_MAX)
            {
                // Trims the oldest entries from the end. With CACHE_MAX 3, loading from D turns
                // [A,B,C] into [D,A,B,C]; l_SubCount is then 1 and C is removed, leaving [D,A,B].
                // When the count is exactly 3, l_SubCount is 0 and nothing is removed.
                int l_SubCount = m_CacheList.Count - CACHE_MAX;
                m_CacheList.RemoveRange(m_CacheList.Count - l_SubCount, l_SubCount);
            }
        }

        /// <summary>
        /// キャッシュされたデータを取得する.
        /// </summary>
        /// <param name="_assetBundle"></param>
        private static CAssetBundle _GetCacheData(string i_FilePath)
        {
            // リストから検索
            foreach (var e in m_CacheList)
            {
                // Checks at most CACHE_MAX bundles, newest first, and returns the first whose data
                // contains the path.
                if (e.m_AssetBundleData.Contains(i_FilePath))
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// キャッシュデータ削除
        /// </summary>
        /// <param name="i_AssetBundle"></param>
        private static void _CacheDataRemove(CAssetBundle i_AssetBundle)
        {
            int l_Index = m_CacheList.IndexOf(i_AssetBundle);
            if (l_Index >= 0)
            {
                m_CacheList.RemoveAt(l_Index);
            }
        }

        /// <summary>
        /// Empties only the cache; bundles stay registered and open, and later searches fall back
        /// to scanning m_AssetBundleList.
        /// </summary>
        public static void CacheClear()
        {
            m_CacheList.Clear();
        }
    };//class CAssetBundleMgr
}//namespace SelbeDex
