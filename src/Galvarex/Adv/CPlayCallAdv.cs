/*
 * Prepares ADV scenes for the start of a battle, the end of a battle and a character's entry, and
 * returns whether a scene was set up. Each method opens the script archives it needs when they are
 * not already open and builds a CPack into CGameWork.m_AdvScriptPack. When the file is missing
 * from the named pack it falls back to "tutorial.bytes". On success it sets the script file name
 * and next mode in CGameWork and calls the CAdv scene setup. Archives this call opened are closed
 * at the end.
 */
using Galvarex.Game;
using Galvarex.MD;
using SelbeDex;

namespace Galvarex.Adv
{
    /// ADVを再生する
    public class CPlayCallAdv
    {
        /// 戦闘開始直前のADVを再生する
        public static bool BattleStart(string i_BattleID)
        {
            bool bRet = false;

            // The battle record is used without a null check, so the ID must exist.
            DQuestBattleData qBattleData = DQuestBattle.GetData(i_BattleID);
            string pack_name = CGameWork.GetAdvPackName(qBattleData.m_sBtlStartAdv);
            string file_name = CGameWork.GetAdvFileName(qBattleData.m_sBtlStartAdv);
            // Both names must be non-empty for anything to happen; otherwise false is returned
            // without opening archives.
            if (pack_name != "" && file_name != "")
            {
                // Open ids record only archives this call opened; -1 marks one that was already
                // open.
                int open_id_main = -1;
                int open_id_tutorial = -1;
                if (!CAssetBundleMgr.IsOpen("adv_script.arc"))
                {
                    open_id_main = CAssetBundleMgr.Open("adv_script.arc", false, false);
                }
                if (!CAssetBundleMgr.IsOpen("adv_tutorial.arc"))
                {
                    open_id_tutorial = CAssetBundleMgr.Open("adv_tutorial.arc", false, false);
                }
                // The shared pack is replaced even when this method ends up returning false.
                CGameWork.m_AdvScriptPack = new CPack(pack_name, UtDefine.EAssetBundleType.AdvScript);

                if (CGameWork.m_AdvScriptPack != null)
                {
                    if (!CGameWork.m_AdvScriptPack.IsFileExist(file_name)) // ファイルがないかチェック、なかったならTutorialを再生
                    {
                        // The tutorial archive is opened again here before switching to the
                        // tutorial pack, and that open id is not kept.
                        CAssetBundleMgr.Open("adv_tutorial.arc", false, false);
                        CGameWork.m_AdvScriptPack = new CPack("tutorial.bytes", UtDefine.EAssetBundleType.AdvScript);
                    }
                    // The file is checked again in whichever pack is now current; missing in both
                    // leaves the result false.
                    if (CGameWork.m_AdvScriptPack.IsFileExist(file_name))
                    {
                        CGameWork.m_AdvScriptFileName = file_name;
                        // A quest entry with a battle proceeds to the battle, otherwise straight
                        // to the result.
                        if (qBattleData.IsBattleExist())
                        {
                            CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.Battle;
                        }
                        else
                        {
                            CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.BtlResult;
                        }
                        CAdv.SceneSetting(0, false);
                        // The continue position is recorded as the battle-start ADV and saved
                        // after the scene is set.
                        CGameWork.SetHeaderType(CContinueData.ContinuePosition.BtlStartAdv);
                        CGameWork.SaveContinueData();
                        bRet = true;
                    }
                }
                CAssetBundleMgr.Close(open_id_main, false, false, false);
                CAssetBundleMgr.Close(open_id_tutorial, false, false, false);
            }

            return bRet;
        }

        /// 戦闘終了直後のADVを再生する
        public static bool BattleEnd(string i_BattleID, bool i_TutorialLoad = false)
        {
            bool bRet = false;

            DQuestBattleData qBattleData = DQuestBattle.GetData(i_BattleID);
            string pack_name = CGameWork.GetAdvPackName(qBattleData.m_sBtlEndAdv);
            string file_name = CGameWork.GetAdvFileName(qBattleData.m_sBtlEndAdv);
            // Here null as well as empty names are rejected.
            if (!string.IsNullOrEmpty(pack_name) && !string.IsNullOrEmpty(file_name))
            {
                int open_id_main = -1;
                int open_id_tutorial = -1;
                if (!CAssetBundleMgr.IsOpen("adv_script.arc"))
                {
                    open_id_main = CAssetBundleMgr.Open("adv_script.arc", false, false);
                }
                if (!CAssetBundleMgr.IsOpen("adv_tutorial.arc"))
                {
                    open_id_tutorial = CAssetBundleMgr.Open("adv_tutorial.arc", false, false);
                }
                CGameWork.m_AdvScriptPack = new CPack(pack_name, UtDefine.EAssetBundleType.AdvScript);

                if (CGameWork.m_AdvScriptPack != null)
                {
                    if (!CGameWork.m_AdvScriptPack.IsFileExist(file_name))
                    {
                        // Unlike BattleStart, the fallback does not reopen the tutorial archive.
                        CGameWork.m_AdvScriptPack = new CPack("tutorial.bytes", UtDefine.EAssetBundleType.AdvScript);
                    }
                    if (CGameWork.m_AdvScriptPack.IsFileExist(file_name))
                    {
                        CGameWork.m_AdvScriptFileName = file_name;
                        CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.BtlResult;
                        // A tutorial load skips recording and saving the continue position but
                        // still sets up the scene.
                        if (!i_TutorialLoad)
                        {
                            CGameWork.SetHeaderType(CContinueData.ContinuePosition.BtlEndAdv);
                            CGameWork.SaveContinueData();
                        }
                        CAdv.SceneSetting(0, false);
                        bRet = true;
                    }
                }
                // 読み開き終了
                CAssetBundleMgr.Close(open_id_main, false, false, false);
                CAssetBundleMgr.Close(open_id_tutorial, false, false, false);
            }

            return bRet;
        }

        /// 主人公の入室ADVを再生する
        public static bool CharaPlay(int i_Priority, CCharacters.CParameter i_Character, CGameVoice.Category i_Category, System.Collections.Generic.List<(string, string, bool)> i_ConditionData)
        {
            // The character's voice pack IDs select the entry script in the overload below.
            var i_VoicePackID = CGameVoice.GetVoicePackID(i_Character);

            return CharaPlay(i_Priority,i_Character.m_strID, i_VoicePackID, i_Category, i_ConditionData);
        }

        public static bool CharaPlay(int i_Priority, string i_CharaID, System.Collections.Generic.List<string> i_VoicePackID, CGameVoice.Category i_Category, System.Collections.Generic.List<(string, string, bool)> i_ConditionData)
        {
            // The result starts true and each failure path sets it to false.
            bool bRet = true;

            // While the Adv scene is loading asynchronously the request is refused and nothing is
            // opened.
            if (!SelbeDex.CScene.IsAysncLoading("Adv"))
            {
                string _packName = "chara.bytes";
                // The script name comes from the first voice pack ID, so the list must not be
                // empty; for example "v001" gives "v001.bin".
                string _fileName = i_VoicePackID[0] + ".bin"; // ADV用の名称に統一(VoicePack内に書いてある名前のVoiceはADVState用)
                int open_id_main = -1;
                int open_id_tutorial = -1;
                if (!CAssetBundleMgr.IsOpen("adv_chara.arc"))
                {
                    open_id_main = CAssetBundleMgr.Open("adv_chara.arc", false, false);
                }
                if (!CAssetBundleMgr.IsOpen("adv_tutorial.arc"))
                {
                    open_id_tutorial = CAssetBundleMgr.Open("adv_tutorial.arc", false, false);
                }
                CGameWork.m_AdvScriptPack = new CPack(_packName, UtDefine.EAssetBundleType.AdvScript);
                // Here the fallback to the tutorial pack happens before the null check.
                if (!CGameWork.m_AdvScriptPack.IsFileExist(_fileName))
                {
                    CGameWork.m_AdvScriptPack = new CPack("tutorial.bytes", UtDefine.EAssetBundleType.AdvScript);
                }
                if (CGameWork.m_AdvScriptPack != null)
                {
                    if (CGameWork.m_AdvScriptPack.IsFileExist(_fileName))
                    {
                        CGameWork.m_AdvScriptFileName = _fileName;
                        // The next mode Remove is set before the scene is configured with the
                        // character data.
                        CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.Remove;
                        CAdv.SceneSettingCharaPlay(i_Priority, i_CharaID, 0, i_VoicePackID, i_Category, i_ConditionData);
                    }
                    else
                        bRet = false;
                }
                else
                    bRet = false;
                // Only archives opened by this call are closed, whether or not the scene was set.
                CAssetBundleMgr.Close(open_id_main, false, false, false);
                CAssetBundleMgr.Close(open_id_tutorial, false, false, false);
            }
            else
            {
                bRet = false;
            }
            return bRet;
        }
    }
} // namespace Galvarex.Adv
