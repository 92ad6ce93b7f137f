/*
 * Keeps the account password in "RegistrationInfo.savedata" under the save data directory with
 * persistent access. Save wraps the string in Data and writes it as JSON using JsonUtility, Load
 * parses it back, and Delete removes the file only if it exists. The registration and recovery
 * flows call Save once a password has been accepted.
 */
using UnityEngine;

namespace Galvarex.Home
{
    public class CUserRegistrationInfo
    {
        // データ構造
        [System.Serializable]
        public struct Data
        {
            public string passwd;
        }

        public static void Save(string passwd)
        {
            Data data = new Data
            {
                passwd = passwd
            };

            string json = JsonUtility.ToJson(data);

            SelbeDex.CFile.Save(
                SelbeDex.CFile.EAccessType.Persisten,
                Game.CGameDefine.SAVE_DATA_DIRECTORY + "/RegistrationInfo.savedata",
                json,
                true,
                true
            );
        }

        // ロード
        public static void Load(out string passwd)
        {
            string json = SelbeDex.CFile.Load(
                SelbeDex.CFile.EAccessType.Persisten,
                Game.CGameDefine.SAVE_DATA_DIRECTORY + "/RegistrationInfo.savedata",
                true
            );

            // Null or empty content returns "" without parsing, so callers get an empty password.
            if (string.IsNullOrEmpty(json))
            {
                passwd = "";
                return;
            }

            Data data = JsonUtility.FromJson<Data>(json);
            passwd = data.passwd;
        }

        // データ削除
        public static void Delete()
        {
            string path = Game.CGameDefine.SAVE_DATA_DIRECTORY + "/RegistrationInfo.savedata";
            if (SelbeDex.CFile.IsExist(SelbeDex.CFile.EAccessType.Persisten, path))
            {
                SelbeDex.CFile.Remove(SelbeDex.CFile.EAccessType.Persisten, path);
            }
        }
    }
}
