/*
 * Prepares a download in static state. DownloadInfoGetting fetches the server's master file list,
 * compares it with the locally recorded hashes to fill m_MasterUpdateList, and asks the asset
 * downloader for asset sizes. DownloadStartSeqCoroutine then checks free disk space and asks the
 * user to confirm. It reports through m_StartSeqResult and m_bStartSeqPlayEnd, which callers poll
 * after PlayDownloadStartSeq. As each master file arrives, UpdateMaster records its hash in the
 * persisted MasterFileList JSON and reloads the data on a worker task. RemoveAll and RemoveAsset
 * delete downloaded content from persistent storage.
 */
using SelbeDex;
using System.Collections;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using System.IO;
using SelbeDex.Json;

namespace Galvarex.DL
{
    public class CDownloadData
    {
        /// <summary>
        /// One master file. m_Hash is the server's value, and m_CheckHash is computed from the
        /// contents actually saved. m_FormatSize is m_DataSize rounded up to a 4096-byte multiple
        /// and is the figure used in size totals.
        /// </summary>
        public class CMasterInfo {
            public string m_FileName;
            public string m_Hash;
            public string m_CheckHash;      //DLしたファイルのセーブする時に生成できる
            public int m_DataSize;
            public int m_FormatSize;
            public CAssetDownloader.DOWNLOAD m_DL;
        }
        /// <summary>
        /// Local record, kept in sync with MasterData/MasterFileList by Load/SaveMasterFileList.
        /// </summary>
        static public List<CMasterInfo> m_MasterFileList = new List<CMasterInfo>();
        /// <summary>
        /// Server entries from the fetched list, excluding names starting with "debug_".
        /// </summary>
        static public List<CMasterInfo> m_MasterServerList = new List<CMasterInfo>();
        /// <summary>
        /// Server entries still needing download; UpdateMaster removes each one as it completes,
        /// and CDownload reads it for progress.
        /// </summary>
        static public List<CMasterInfo> m_MasterUpdateList = new List<CMasterInfo>();
        /// <summary>
        /// Sum of m_FormatSize over the update list.
        /// </summary>
        static public long m_MasterDownloadSize = 0;
        /// <summary>
        /// Set only when DownloadInfoGetting runs to its end; a cancel in the retry dialog leaves
        /// it false.
        /// </summary>
        static public bool m_bInfoGetEnd = false;
        static public long m_AssetDownloadSize = 0;
        static public long m_AssetFreeSpaceCheckSize = 0;
        /// <summary>
        /// Polled by callers; true once the start sequence has finished, whether it was accepted,
        /// cancelled or had nothing to do.
        /// </summary>
        static public bool m_bStartSeqPlayEnd = false;

        private static CAssetDownloader m_AssetDownloader;

        public static StartSeqResult m_StartSeqResult;

        /// <summary>
        /// NONE while running, OK when the user accepts, CANCEL from any of the three dialogs, and
        /// SIZE_ZERO when nothing needs downloading.
        /// </summary>
        public enum StartSeqResult
        {
            NONE,
            OK,
            CANCEL,
            SIZE_ZERO,
        }

        //ダウンロードしたマスターファイルを保存する
        public static void SaveMasterFile(string i_FileName, string i_Contents, string i_Hash)
        {
            // Saves the contents, hashes exactly what was saved, records both hashes under the
            // file name and rewrites the whole list file.
            string filePath = "MasterData/" + i_FileName;

            CFile.Save(CFile.EAccessType.Persisten, filePath, i_Contents, false, true);
            string hash = CSecurity.EncodeMD5(i_Contents);

            AddMasterFileList(i_FileName, i_Hash, hash);
            SaveMasterFileList("MasterFileList");
        }

        //ダウンロード済みのファイルからマスターデータを作って生成完了したかのtrueを返す
        public static bool UpdateMaster(CAssetDownloader.DOWNLOAD dl)
        {
            // Matches by DOWNLOAD reference and removes the entry, so a second call with the same
            // download returns false and does nothing.
            CMasterInfo info = null;
            for (int i = 0; i < m_MasterUpdateList.Count; i++)  {
                if (m_MasterUpdateList[i].m_DL == dl) {
                    info = m_MasterUpdateList[i];
                    m_MasterUpdateList.RemoveAt(i);
                    break;
                }
            }
            if (info == null)
            {
                return false;
            }

            // The hash is taken from the file as read back from dl.m_SavePath, not from the
            // server's value.
            string contents = System.IO.File.ReadAllText(dl.m_SavePath);
            //ハッシュ値を生成したら、そのままメモリ上にのせる。
            string hash = CSecurity.EncodeMD5(contents);           //ハッシュ生成
            AddMasterFileList(info.m_FileName, info.m_Hash, hash);
            SaveMasterFileList("MasterFileList");

            //マスターデータの読み込み
            dl.m_TaskMaster = Task.Run(() => { CMasterData.ReLoad(info.m_FileName, contents); return; });

            return true;
        }

        public static CMasterInfo SearchMasterInfo(List<CMasterInfo> m_List, string i_FileName)
        {
            // First entry with that name, or null.
            return m_List.Find(m => m.m_FileName == i_FileName);
        }

        /// <summary>
        /// Writes {"master_data":[{"name","hash","check_hash"},...]} from the whole of
        /// m_MasterFileList, replacing the previous file.
        /// </summary>
        public static void SaveMasterFileList(string i_FileName)
        {
            string filePath = "MasterData/" + i_FileName;
            Dictionary<string, object> root = new Dictionary<string, object>();
            List<object> master_data = new List<object>();
            foreach (var master in m_MasterFileList)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();
                item.Add("name", master.m_FileName);
                item.Add("hash", master.m_Hash);
                item.Add("check_hash", master.m_CheckHash);
                master_data.Add(item);
            }
            root.Add("master_data", master_data);

            string json = MiniJSON.Json.Serialize(root);

            CFile.Save(CFile.EAccessType.Persisten, filePath, json, true, true);
        }

        public static void LoadMasterFileList(string i_FileName)
        {
            // Cleared first, so a missing or unreadable file leaves an empty record.
            // CreateMasterUpdateList then queues every server file.
            m_MasterFileList.Clear();

            string json = null;
            if (json == null)
            {
                string filePath = "MasterData/" + i_FileName;
                if (CFile.IsExist(CFile.EAccessType.Persisten, filePath))
                {
                    json = CFile.Load(CFile.EAccessType.Persisten, filePath, true);
                    if (json == null)
                    {
                        // A file that exists but loads as null is deleted, so the next load starts
                        // from empty as well.
                        CFile.Remove(CFile.EAccessType.Persisten, filePath);
                    }
                }
            }

            if (json != null)
            {
                JsonNode rootNode = JsonNode.Parse(json);
                // JSON without "master_data" also leaves the record empty.
                if (rootNode != null && rootNode.KeyIsValid("master_data"))
                {
                    JsonNode List = rootNode["master_data"];
                    int count = List.GetListCount();
                    for (int i = 0; i < count; i++)
                    {
                        CMasterInfo info = new CMasterInfo();
                        info.m_FileName = CJsonNodeCtr.GetString(List[i], "name");
                        info.m_Hash = CJsonNodeCtr.GetString(List[i], "hash");
                        info.m_CheckHash = CJsonNodeCtr.GetString(List[i], "check_hash");
                        m_MasterFileList.Add(info);
                    }
                }
            }
        }

        /// <summary>
        /// Upsert by file name: an existing entry gets both hashes replaced and no duplicate is
        /// added.
        /// </summary>
        public static void AddMasterFileList(string i_FileName, string i_Hash, string i_CheckHash)
        {
            CMasterInfo info = SearchMasterInfo(m_MasterFileList, i_FileName);
            if (info != null)
            {
                info.m_Hash = i_Hash;
                info.m_CheckHash = i_CheckHash;
                return;
            }

            info = new CMasterInfo();
            info.m_FileName = i_FileName;
            info.m_Hash = i_Hash;
            info.m_CheckHash = i_CheckHash;
            m_MasterFileList.Add(info);
        }

        /// <summary>
        /// Returns an empty string when the name is not recorded.
        /// </summary>
        public static string GetMasterFileHash(string i_FileName)
        {
            var info = m_MasterFileList.Find(a => a.m_FileName == i_FileName);
            if (info != null)
            {
                return info.m_Hash;
            }
            return "";
        }

        /// <summary>
        /// Returns an empty string when the name is not recorded.
        /// </summary>
        public static string GetMasterFileCheckHash(string i_FileName)
        {
            var info = m_MasterFileList.Find(a => a.m_FileName == i_FileName);
            if (info != null)
            {
                return info.m_CheckHash;
            }
            return "";
        }

        public static bool IsMasterUpdate()
        {
            return m_MasterUpdateList.Count != 0;
        }

        /// <summary>
        /// A server entry is queued when its local file is missing, when it has no record, or when
        /// its server hash differs from the recorded one; check_hash is not compared here. The
        /// queued objects are the server list's own instances.
        /// </summary>
        public static void CreateMasterUpdateList()
        {
            m_MasterUpdateList.Clear();
            foreach (CMasterInfo server in m_MasterServerList)
            {
                string filePath = "MasterData/" + server.m_FileName;
                if (!CFile.IsExist(CFile.EAccessType.Persisten, filePath))
                {
                    m_MasterUpdateList.Add(server);
                    continue;
                }
                CMasterInfo list = SearchMasterInfo(m_MasterFileList, server.m_FileName);
                if (list == null)
                {
                    m_MasterUpdateList.Add(server);
                    continue;
                }
                if (server.m_Hash != list.m_Hash)
                {
                    m_MasterUpdateList.Add(server);
                }
            }
        }

        //ダウンロード開始時のシーケンス
        //コルーチンを開始して実行結果はフラグ式
        public static void PlayDownloadStartSeq(bool i_bMasterData, bool i_bAssetData)
        {
            // Flags are reset before the coroutine starts, and taps are blocked until one of its
            // exits calls CBtnTapNg.Set(false).
            m_bStartSeqPlayEnd = false;
            CBtnTapNg.Set(true);
            m_StartSeqResult = StartSeqResult.NONE;
            CSystem.CoroutineStart(DownloadStartSeqCoroutine(i_bMasterData, i_bAssetData));
        }

        //ダウンロード開始時のシーケンスコルーチン
        public static IEnumerator DownloadStartSeqCoroutine(bool i_bMasterData, bool i_bAssetData)
        {
            //情報取得
            yield return DownloadInfoGetting(i_bMasterData, i_bAssetData);
            // A cancel during information fetching skips the space check and the confirmation.
            if (m_StartSeqResult == StartSeqResult.CANCEL)
            {
                CBtnTapNg.Set(false);
                m_bStartSeqPlayEnd = true;
                yield break;
            }

            if (GetDownloadSize() != 0)
            {
                //容量チェック
                long checkSize = GetFreeSpaceCheckSize();
                // Bytes to MB; anything under 10 KB counts as 0.01 MB, so the dialog never shows
                // zero. Example: 5,000 bytes gives about 0.0048, which is raised to 0.01.
                double check_size_mb = (double)checkSize / 1024.0 / 1024.0;
                if (checkSize < 10 * 1024) {
                    check_size_mb = 0.01;
                }
                // Free space is read again each time OK is pressed. The loop only ends when enough
                // space is free or the user cancels; button 0 rechecks and button 1 cancels.
                while (true)
                {
                    double free_size_mb = CFile.GetFreeDiscSpaceMB();
                    if (free_size_mb < check_size_mb)
                    {
                        CDialog dlg = CAssetDownloader.CreateNotFreeSpaceDialog(CDialog.EType.OkCancel, check_size_mb, free_size_mb);
                        while (true)
                        {
                            if (dlg.m_SelectBtn == 0) { break; }
                            if (dlg.m_SelectBtn == 1)
                            {
                                m_StartSeqResult = StartSeqResult.CANCEL;
                                break;
                            }
                            yield return null;
                        }

                        //キャンセルされたら終了。
                        if (m_StartSeqResult == StartSeqResult.CANCEL)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                //容量チェック後は、ダウンロードしていいか聞く。
                if (m_StartSeqResult != StartSeqResult.CANCEL) {
                    // The confirmation text receives check_size_mb, the same figure used in the
                    // space check.
                    CDialog dlg = new CDialog(CDialog.EType.OkCancel, DSystemMessage.GetMessage("M0017_01"), string.Format(DSystemMessage.GetMessage("M0017_02"), check_size_mb), null);
                    yield return new WaitWhile(() =>
                    {
                        if (dlg.m_SelectBtn == 0) {
                            // Tells CDownload.Start whether to queue master files, based on
                            // whether the update list is non-empty.
                            if ( IsMasterUpdate() ) {
                                CDownload.m_DownloadMaster = true;
                            }else {
                                CDownload.m_DownloadMaster = false;
                            }
                            m_StartSeqResult = StartSeqResult.OK;
                            return false;
                        }
                        else if (dlg.m_SelectBtn == 1) {
                            m_StartSeqResult = StartSeqResult.CANCEL;
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    });
                }
            }
            else
            {
                //アセットバンドルの更新が必要なければ、
                //バージョンも保存して、シーンを移動する

                CNetworkRequest.SaveDownloadVersion(false);
                // Reported as SIZE_ZERO so callers can skip the download screen.
                m_StartSeqResult = StartSeqResult.SIZE_ZERO;
            }


            //終了
            CBtnTapNg.Set(false);
            // Set last, after the tap block is lifted, so pollers see a final m_StartSeqResult.
            m_bStartSeqPlayEnd = true;
        }

        //ダウンロードして良いかの確認通信のコルーチン
        private static IEnumerator DownloadInfoGetting(bool i_bMasterData, bool i_bAssetData)
        {
            // Totals and the update list are reset each run. m_MasterServerList is only replaced
            // when the fetched list parses to JSON.
            m_bInfoGetEnd = false;
            m_MasterDownloadSize = 0;
            m_MasterUpdateList.Clear();
            m_AssetDownloader = CAssetDownloader.Instance;
            m_AssetDownloadSize = 0;

            if (i_bMasterData)
            {
                string path = CAssetDownloader.GetNetworkPath(CAssetDownloader.DOWNLOAD.TYPE.MASTERDATA);
                // SetJsonParse makes the downloader fill dl.m_Json from the fetched file.
                CAssetDownloader.DOWNLOAD dl = new CAssetDownloader.DOWNLOAD(path + "s3.json", true);
                dl.SetJsonParse();
                m_AssetDownloader.StartDownload(dl);
                // Waits for the fetch. On error a retry dialog appears: cancel ends the whole
                // coroutine with CANCEL, and OK restarts the fetch and waits again.
                while (true)
                {
                    yield return new WaitWhile(() => { return !m_AssetDownloader.IsDone(); });
                    if (!m_AssetDownloader.IsError())
                    {
                        break;
                    }
                    //エラーの場合
                    CDialog dialog = new CDialog(CDialog.EType.OkCancel, CDialog.ETitle.Error, "ダウンロードに失敗しました。\n\nリトライしますか？", null);
                    while (true)
                    {
                        if (dialog.m_SelectBtn == 1)
                        {
                            m_StartSeqResult = StartSeqResult.CANCEL;
                            yield break;
                        }
                        else if (dialog.m_SelectBtn == 0)
                        {
                            break;
                        }
                        yield return null;
                    }
                    //リトライ開始
                    m_AssetDownloader.RetryDownload();
                }

                if (dl.m_Json != null)
                {
                    m_MasterServerList.Clear();
                    for (int i = 0; i < dl.m_Json.Count; i++)
                    {
                        // Entries whose file name begins with "debug_" are skipped.
                        if (!CJsonNodeCtr.GetString(dl.m_Json[i], "file").StartsWith("debug_"))
                        {
                            CMasterInfo info = new CMasterInfo();
                            info.m_FileName = CJsonNodeCtr.GetString(dl.m_Json[i], "file");
                            info.m_Hash = CJsonNodeCtr.GetString(dl.m_Json[i], "md5");
                            info.m_DataSize = CJsonNodeCtr.GetInt(dl.m_Json[i], "data_length");
                            // Rounds up to 4096 bytes: a data_length of 5000 gives (5000 + 4095) /
                            // 4096 = 2 blocks, that is 8192; 4096 stays 4096; 0 stays 0.
                            info.m_FormatSize = (info.m_DataSize + 4096 - 1) / 4096 * 4096;
                            m_MasterServerList.Add(info);
                        }
                    }
                    CreateMasterUpdateList();
                    if (m_MasterUpdateList.Count > 0)
                    {
                        foreach (var info in m_MasterUpdateList)
                        {
                            // Each pending file gets its own DOWNLOAD, which UpdateMaster later
                            // uses to find the entry.
                            info.m_DL = new CAssetDownloader.DOWNLOAD(info);
                            m_MasterDownloadSize += info.m_FormatSize;
                        }
                    }
                    else
                    {
                        // Master data is already current, so its download version is saved now.
                        CNetworkRequest.SaveDownloadVersion(true);
                    }
                }
            }

            if (i_bAssetData)
            {
                // The local content check fills progress from 0 to 0.95, and the file-list fetch
                // fills the last 0.05. Example: a check at 50% shows 0.475.
                CNowLoading.OpenSimple();

                //checkContentsNoReturnが始まっていなければ開始する
                if( !m_AssetDownloader.IsCheckLocalContants() )
                {
                    m_AssetDownloader.StartCheckLocalContants();
                }
                // Waits for the local content check, whether started here or earlier.
                yield return new WaitWhile(() =>
                {
                    CNowLoading.SetProgress(0.95f * CAssetDownloader.m_ContentsCheckPercent);
                    return !m_AssetDownloader.IsDone();
                });
                CNowLoading.SetProgress(0.95f);

                //ファイルリストのjsonファイルをダウンロードする。
                List<string> jsonList = new List<string>();
                string backgroundpath = CAssetDownloader.GetNetworkPath(CAssetDownloader.DOWNLOAD.TYPE.ASSETBUNDLE);
                // Four list files: two under the asset bundle path, one under sound and one under
                // movie.
                jsonList.Add(backgroundpath + "!Galvarex.txt");
                jsonList.Add(backgroundpath + "!GalvarexExr.txt");
                jsonList.Add(CAssetDownloader.GetNetworkPath(CAssetDownloader.DOWNLOAD.TYPE.SOUND) + "!GalvarexSound.txt");
                jsonList.Add(CAssetDownloader.GetNetworkPath(CAssetDownloader.DOWNLOAD.TYPE.MOVIE) + "!GalvarexMovie.txt");
                m_AssetDownloader.StartDownloadJsonFileName(jsonList);

                yield return new WaitWhile(() =>
                {
                    CNowLoading.SetProgress(0.95f + 0.05f * CAssetDownloader.m_DownloadPercent);
                    return !m_AssetDownloader.IsDone();
                });
                CNowLoading.SetProgress(1.00f);

                yield return null;

                m_AssetDownloadSize = 0;
                m_AssetFreeSpaceCheckSize = 0;

                //マスターの生成できてない場合(引き継ぎなしアプリの再インストール時など）があるので、全てAssetbundlの全ファイルリストをダウンロード
                m_AssetDownloader.StartCheckDownloadAll();
                // This phase drives progress from m_DownloadPercent alone, so the bar restarts
                // from that value.
                yield return new WaitWhile(() =>
                {
                    CNowLoading.SetProgress(CAssetDownloader.m_DownloadPercent);
                    return !m_AssetDownloader.IsDone();
                });
                // Both sizes are read only after the full check is done; the free-space figure can
                // differ from the download size.
                m_AssetDownloadSize = m_AssetDownloader.GetDownloadSize();
                m_AssetFreeSpaceCheckSize = m_AssetDownloader.GetFreeSpaceCheckSize();

                CNowLoading.Close();
            }
            m_bInfoGetEnd = true;
        }

        public static long GetDownloadSize()
        {
            // Total bytes to download: master rounded sizes plus asset size.
            return m_MasterDownloadSize + m_AssetDownloadSize;
        }

        public static long GetFreeSpaceCheckSize()
        {
            // Bytes needed on disk: master rounded sizes plus the asset downloader's own
            // free-space figure.
            return m_MasterDownloadSize + m_AssetFreeSpaceCheckSize;
        }

        public static void RemoveAll()
        {
            // Clears master data and downloaded assets, then the stored download version, so the
            // next start sees everything as missing.
            CMasterData.RemoveAll();
            RemoveAsset();
            CNetworkRequest.RemoveDownloadVersion("all");
        }

        public static void RemoveAsset()
        {
            //サウンドのファイル削除
            string[] files = CFile.GetFileList(CFile.EAccessType.Persisten, "Sound/", "*");
            // A null file list is skipped. Backslashes become forward slashes before each path is
            // removed; the same is done for Movie/ and AssetBundles/ below.
            if (files != null) {
                foreach (string tmp in files) {
                    string path = tmp.Replace("\\", "/");
                    CFile.Remove_FullPath(CFile.EAccessType.Persisten, path);
                }
            }
            //ムービーのファイル削除
            files = CFile.GetFileList(CFile.EAccessType.Persisten, "Movie/", "*");
            if (files != null) {
                foreach (string tmp in files) {
                    string path = tmp.Replace("\\", "/");
                    CFile.Remove_FullPath(CFile.EAccessType.Persisten, path);
                }
            }
            //アセットバンドルのファイル削除
            files = CFile.GetFileList(CFile.EAccessType.Persisten, "AssetBundles/", "*");
            if (files != null) {
                foreach (string tmp in files) {
                    string path = tmp.Replace("\\", "/");
                    CFile.Remove_FullPath(CFile.EAccessType.Persisten, path);
                }
            }
        }
    }
}
