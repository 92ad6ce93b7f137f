/*
 * Maps an access type to a storage location and offers save, load, delete, existence and directory
 * helpers over it. PlayerPrefs uses the name as a key and stores a string, either Base64 or
 * CSecurity text. Persisten and Cache write files under Unity's persistent and temporary cache
 * paths, as raw bytes or as CSecurity text. Loading must use the same security flag as saving,
 * since the two forms are stored differently. The class also holds a shared load priority, strips
 * extensions and reports free disk space in megabytes.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace SelbeDex
{
    /// <summary>
    /// All members are static; the only state is m_LoadPritory.
    /// </summary>
    class CFile
    {
        //ファイルアクセスの種類
        public enum EAccessType : int
        {
            /// <summary>
            /// Each value selects a branch in GetFilePath, Save, LoadBin, Remove_FullPath and
            /// IsExistFullPath.
            /// </summary>
            PlayerPrefs = 0,        //Prefsファイル
            Persisten,              //永続データの格納層
            Cache,                  //キャッシュ層
            StreamingAssets,        //endよりアクセスController系
            External,               //Unity権限外
        }


        public enum LoadPriority : int
        {
            LocalOnly = 0,
            Local,
            Download,
            Build,      // アプリに組み込んだデータ（StreamingAssets）のみ
            Remote1,    // リモート設定
        }

        /// <summary>
        /// Shared by all callers and starting at LocalOnly, the enum's zero value; this class only
        /// stores and returns it.
        /// </summary>
        private static LoadPriority m_LoadPritory;
        public static LoadPriority GetLoadPriority()
        {
            return m_LoadPritory;
        }
        public static void SetLoadPriority(LoadPriority i_LoadPriority)
        {
            m_LoadPritory = i_LoadPriority;
        }

        /// <summary>
        /// ファイルパスの取得.
        /// </summary>
        /// <param name="_access">アクセスの種類</param>
        /// <param name="_file_name">保存したいファイル名</param>
        public static string GetFilePath(EAccessType i_AccessType, string i_FileName)
        {
            string l_Path = "";

            if (EAccessType.PlayerPrefs == i_AccessType)
            {
                // PlayerPrefs needs no directory, so the name itself is the key used by Save,
                // LoadBin and Remove_FullPath.
                l_Path = i_FileName;
            }
            else if (EAccessType.Persisten == i_AccessType)
            {
                l_Path = Path.Combine(Application.persistentDataPath, i_FileName);
            }
            else if (EAccessType.Cache == i_AccessType)
            {
                l_Path = Path.Combine(Application.temporaryCachePath, i_FileName);
            }
            else if (EAccessType.StreamingAssets == i_AccessType)
            {
                return Path.Combine(Application.streamingAssetsPath, i_FileName);
            }
            else if (EAccessType.External == i_AccessType)
            {
                // External files sit in an External folder beside the application data folder,
                // joined with "/" rather than Path.Combine.
                l_Path = Application.dataPath + "/../External/" + i_FileName;
            }
            return l_Path;
        }

        /// <summary>
        /// テキストファイルのセーブ.
        /// </summary>
        /// <param name="_access">アクセスの種類</param>
        /// <param name="_file_name">保存したいファイル名</param>
        /// <param name="_save_data">保存したいデータ</param>
        /// <param name="_security">暗号化の使用</param>
        /// <returns>なし</returns>
        public static void Save(EAccessType i_AccessType, string i_FileName, string i_SaveData, bool i_bSecurity = false, bool i_bIosNoBackUp = true)
        {
            // CString turns the text into bytes and the byte overload applies the same storage
            // rules.
            Save(i_AccessType, i_FileName, CString.EncodeUtf8ToByte(i_SaveData), i_bSecurity, i_bIosNoBackUp);
        }

        public static void Save(EAccessType i_AccessType, string i_FileName, byte[] i_SaveData, bool i_bSecurity = false, bool i_bIosNoBackUp = true)
        {
            string l_Path = GetFilePath(i_AccessType, i_FileName);

            // PlayerPreファイルの場合
            if (EAccessType.PlayerPrefs == i_AccessType)
            {
                // If Encry returns null, nothing is written and no error is raised, because each
                // branch returns only after writing.
                if (i_bSecurity == true)
                {
                    string encrySaveData = CSecurity.Encry(i_SaveData);
                    if (encrySaveData != null)
                    {
                        // 暗号化
                        PlayerPrefs.SetString(l_Path, encrySaveData);
                        PlayerPrefs.Save();
                        return;
                    }
                }
                else
                {
                    // PlayerPrefs holds strings, so unencrypted data is stored as Base64 text that
                    // LoadBin decodes back.
                    PlayerPrefs.SetString(l_Path, CString.EncodeBase64(i_SaveData));
                    PlayerPrefs.Save();
                    return;
                }
            }
            // 永続ファイルの場合のセーブ処理
            else if (EAccessType.Persisten == i_AccessType)
            {
                // Secured files hold CSecurity text written with WriteAllText, while plain ones
                // hold the raw bytes.
                if (i_bSecurity == true)
                {
                    string l_EncrySaveData = CSecurity.Encry(i_SaveData);
                    if (l_EncrySaveData != null)
                    {
                        // 暗号化
                        File.WriteAllText(l_Path, l_EncrySaveData);
                        return;
                    }
                }
                else
                {
                    File.WriteAllBytes(l_Path, i_SaveData);
                    return;
                }
            }
            // キャッシュの場合のセーブ処理
            else if (EAccessType.Cache == i_AccessType)
            {
                // Same rules as Persisten, in the temporary cache folder. StreamingAssets and
                // External have no branch, so they are not written.
                if (i_bSecurity == true)
                {
                    string l_EncrySaveData = CSecurity.Encry(i_SaveData);
                    if (l_EncrySaveData != null)
                    {
                        // 暗号化
                        File.WriteAllText(l_Path, l_EncrySaveData);
                        return;
                    }
                }
                else
                {
                    File.WriteAllBytes(l_Path, i_SaveData);
                    return;
                }
            }
        }

        /// <summary>
        /// セーブデータのロード.
        /// </summary>
        /// <param name="_access">アクセスの種類</param>
        /// <param name="_file_name">ファイル名</param>
        /// <param name="_security">暗号化されていたかどうか</param>
        /// <returns>読んだ値</returns>
        public static string Load(EAccessType i_AccessType, string i_FileName, bool i_bSecurity = false)
        {
            // null from LoadBin, for a missing entry or failed decryption, stays null instead of
            // becoming text.
            var l_LoadData = LoadBin(i_AccessType, i_FileName, i_bSecurity);
            return (l_LoadData != null) ? CString.EncodeByteToUtf8(l_LoadData) : null;
        }


        public static byte[] LoadBin(EAccessType i_AccessType, string i_FileName, bool i_bSecurity = false)
        {
            string l_Path = GetFilePath(i_AccessType, i_FileName);

            // プレイヤープリファレンスデータの場合_ファイルパスではなく格納形式にのっとったデータのみを読み込む
            if (EAccessType.PlayerPrefs == i_AccessType)
            {
                // A missing key leads to null rather than an empty array.
                if (PlayerPrefs.HasKey(l_Path))
                {
                    string l_Encry_LoadData = PlayerPrefs.GetString(l_Path);
                    // A null result from DecryptBin leads to the final null, not to the stored
                    // text.
                    if (i_bSecurity == true)
                    {
                        if (l_Encry_LoadData != null)
                        {
                            // 解読化
                            var l_DecryLoadData = CSecurity.DecryptBin(l_Encry_LoadData);
                            if (l_DecryLoadData != null)
                            {
                                return l_DecryLoadData;
                            }
                        }
                    }
                    else
                    {
                        // Save stores unencrypted PlayerPrefs data as Base64.
                        return CString.DecodeBase64(l_Encry_LoadData);
                    }
                }
            }
            // 永続ファイルのロード処理
            else if (EAccessType.Persisten == i_AccessType)
            {
                if (IsExistFullPath(i_AccessType, l_Path))
                {
                    if (i_bSecurity == true)
                    {
                        // Secured files are read as text because Save writes CSecurity output with
                        // WriteAllText.
                        string l_Encry_LoadData = File.ReadAllText(l_Path);
                        if (l_Encry_LoadData != null)
                        {
                            // 解読化
                            var l_DecryLoadData = CSecurity.DecryptBin(l_Encry_LoadData);
                            if (l_DecryLoadData != null)
                            {
                                return l_DecryLoadData;
                            }
                        }
                    }
                    else
                    {
                        return File.ReadAllBytes(l_Path);
                    }
                }
            }
            // キャッシュファイルのロード処理
            else if (EAccessType.Cache == i_AccessType)
            {
                if (IsExistFullPath(i_AccessType, l_Path))
                {
                    if (i_bSecurity == true)
                    {
                        string l_Encry_LoadData = File.ReadAllText(l_Path);
                        if (l_Encry_LoadData != null)
                        {
                            // 解読化
                            var l_DecryLoadData = CSecurity.DecryptBin(l_Encry_LoadData);
                            if (l_DecryLoadData != null)
                            {
                                return l_DecryLoadData;
                            }
                        }
                    }
                    else
                    {
                        return File.ReadAllBytes(l_Path);
                    }
                }
            }
            // StreamingAssetsファイルのロード処理
            else if (EAccessType.StreamingAssets == i_AccessType)
            {
                // The existence check takes the bare file name, while the read uses the full
                // streaming-assets path from GetFilePath.
                if (CStreamingAsset.IsExist(i_FileName))
                {
                    return File.ReadAllBytes(l_Path);
                }
            }
            return null;
        }

        /// <summary>
        /// セーブデータの削除.
        /// </summary>
        /// <param name="access">アクセスの種類</param>
        /// <param name="file_name">ファイル名</param>
        /// <returns>なし</returns>
        public static void Remove(EAccessType i_AccessType, string i_FileName)
        {
            string l_Path = GetFilePath(i_AccessType, i_FileName);

            // Remove builds the full path first, whereas Remove_FullPath expects one already
            // built.
            Remove_FullPath(i_AccessType, l_Path);
        }

        /// <summary>
        /// セーブデータの削除.
        /// </summary>
        /// <param name="access">アクセスの種類</param>
        /// <param name="file_name">ファイル名</param>
        /// <returns>なし</returns>
        public static void Remove_FullPath(EAccessType i_AccessType, string i_FullPath)
        {
            // プレイヤープリファレンスデータの場合_ファイルパスではなく格納形式にのっとったデータのみを読み込む
            if (EAccessType.PlayerPrefs == i_AccessType)
            {
                if (PlayerPrefs.HasKey(i_FullPath))
                {
                    PlayerPrefs.DeleteKey(i_FullPath);
                }
            }
            // 永続ファイルのロード処理
            else if (EAccessType.Persisten == i_AccessType || EAccessType.Cache == i_AccessType || EAccessType.External == i_AccessType)
            {
                // The file is deleted only when IsExistFullPath reports it present.
                if (IsExistFullPath(i_AccessType, i_FullPath))
                {
                    File.Delete(i_FullPath);
                }
            }
        }

        /// <summary>
        /// すべてのPrefsファイルを削除.
        /// </summary>
        public static void RemovePrefsAll()
        {
            // Clears every PlayerPrefs key, not only those written by this class.
            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// セーブデータが存在しているかチェックする.
        /// </summary>
        /// <param name="access">アクセスの種類</param>
        /// <param name="file_name">ファイル名</param>
        /// /// <param name="file_name">ファイル名</param>
        /// <returns>利用可能か!!</returns>
        public static bool IsExist(EAccessType i_AccessType, string i_FileName)
        {
            // For StreamingAssets the bare name is passed on, the same form LoadBin gives to
            // CStreamingAsset.IsExist.
            var l_Path = (i_AccessType == EAccessType.StreamingAssets) ? i_FileName : GetFilePath(i_AccessType, i_FileName);
            return IsExistFullPath(i_AccessType, l_Path);
        }

        /// <summary>
        /// ファイルが存在しているかチェックする.
        /// </summary>
        /// <param name="i_Path"></param>
        /// <returns></returns>
        public static bool IsExistFullPath(EAccessType i_AccessType, string i_Path)
        {
            if (EAccessType.PlayerPrefs == i_AccessType)
            {
                return PlayerPrefs.HasKey(i_Path);
            }
            else if (EAccessType.Persisten == i_AccessType)
            {
                return File.Exists(i_Path);
            }
            else if (EAccessType.Cache == i_AccessType)
            {
                return File.Exists(i_Path);
            }
            else if (EAccessType.StreamingAssets == i_AccessType)
            {
                return CStreamingAsset.IsExist(i_Path);
            }

            // Any other access type, External included, reports false.
            return false;
        }

        /// <summary>
        /// ディレクトリ作成.
        /// </summary>
        /// <param name="access">アクセスの種類</param>
        /// <param name="directory">ディレクトリ</param>
        /// <returns>なし</returns>
        public static void MakeDirectory(EAccessType i_AccessType, string i_Directory)
        {
            // StreamingAssets gets no directory; the call returns without doing anything.
            if (EAccessType.StreamingAssets == i_AccessType)
            {
                return;
            }

            string l_Path = GetFilePath(i_AccessType, i_Directory);
            // Existing directories are left alone; CreateDirectory also creates missing parent
            // folders.
            if (Directory.Exists(l_Path) == false)
            {
                Directory.CreateDirectory(l_Path);
            }
        }

        /// <summary>
        /// セーブデータが存在するファイル一覧を取得.
        /// </summary>
        /// <param name="access">アクセスの種類</param>
        /// <param name="directory">ディレクトリ</param>
        /// <returns>なし</returns>
        public static string[] GetFileList(EAccessType i_AccessType, string i_Directory, string i_SerachPattern)
        {
            string l_Path = GetFilePath(i_AccessType, i_Directory);
            // Returns null, not an empty array, when the directory does not exist.
            if (Directory.Exists(l_Path) == false)
            {
                //ディレクトリが無い
                return null;
            }

            // Searches every subfolder and returns full paths; the pattern "*.json" matches files
            // at any depth below the directory.
            return Directory.GetFiles(l_Path, i_SerachPattern, SearchOption.AllDirectories);
        }

        /// <summary>
        /// 拡張子を抜く.
        /// </summary>
        /// <param name="_path">パス</param>
        /// <returns>返す</returns>
        public static string PathWithoutExtension(string i_Path)
        {
            // GetExtension includes the dot, such as ".png" for "ui/a.png", and is empty when
            // there is none, in which case the path comes back unchanged.
            string l_Ext = Path.GetExtension(i_Path);
            if (string.IsNullOrEmpty(l_Ext))
            {
                return i_Path;
            }
            // String.Replace removes every occurrence of the extension text; for "ui/a.png" the
            // result is "ui/a".
            return i_Path.Replace(l_Ext, string.Empty);
        }

        public static string GetPathFileName(string i_Path)
        {
            return Path.GetFileName(i_Path);
        }

        /// <summary>
        /// アプリケーションパスデータの空容量を返す [MB].
        /// </summary>
        /// <returns></returns>
        public static long GetFreeDiscSpaceMB()
        {
            return GetAvailableStorageByteMB();
        }

        /// <summary>
        /// アプリケーションパスのドライブの空容量を返す [MB].
        /// </summary>
        /// <returns></returns>
        private static long GetAvailableStorageByteMB()
        {
            var kiloByte = 1024L;
            var megaByte = 1024L * 1024L;
            // The drive is named by the first character of the full persistent data path.
            var drive = new DriveInfo(Path.GetFullPath(Application.persistentDataPath).Substring(0, 1));
            var availableStorage = drive.TotalFreeSpace;
            // Adds 1023 bytes and then divides by 1,048,576. 5,242,880 free bytes gives 5, and
            // 1,048,575 bytes gives (1,048,575 + 1,023) / 1,048,576 = 1.
            return (availableStorage + kiloByte - 1) / megaByte;
        }

    }
}
