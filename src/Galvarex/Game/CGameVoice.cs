//--------------------------------------
// ゲーム中のボイス管理クラス.
// ゲームシーンで常に有効
//--------------------------------------
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Galvarex.MD;
using SelbeDex;
using CCharacters = Galvarex.Game.CCharacters;

namespace Galvarex.Game
{
    /// <summary>
    /// ゲーム中のボイス管理クラス
    /// </summary>
    public class CGameVoice : MonoBehaviour
    {
        // 独自で生成したインスタンス参照.
        private static CGameVoice m_Instance = null;

        // 再生プレイヤー.
        private List<CGameVoicePlayer> m_Player = new List<CGameVoicePlayer>();
        /// <summary>
        /// Caps how many voice players exist at once; CreatePlayer evicts the oldest registered
        /// player when the list already holds this many, so a fourth request stops the first one
        /// instead of being refused.
        /// </summary>
        private const int PLAY_MAX = 3;

        /// <summary>
        /// 無効なハンドル: every entry point returns it when nothing can be played.
        /// </summary>
        public const long INVALID_HANDLE = -1;

        /// <summary>
        /// 初回呼ばれる.
        /// </summary>
        private void Awake()
        {
            // Only the first instance to wake becomes the shared one used by every static entry
            // point; later copies must not replace it.
            if (m_Instance != null)
            {
                // Destroy(this) removes only this duplicate component, not its GameObject, and the
                // return keeps it from overwriting m_Instance.
                Destroy(this);
                return;
            }
            // From here on the static Play/Stop/status methods route to this component; until then
            // they return -1, false or Status.None.
            m_Instance = this;
        }

        /// <summary>
        /// インスタンスがあれば破棄.
        /// </summary>
        private void OnDestroy()
        {
            // The identity check stops a destroyed duplicate from clearing the reference to the
            // live instance.
            if (m_Instance == this) m_Instance = null;
        }

        /// <summary>
        /// 毎フレーム呼ばれる.
        /// </summary>
        void Update()
        {
            // フラグが立っているデータを消す
            List<CGameVoicePlayer> list = new List<CGameVoicePlayer>();

            // Players are collected first and removed afterwards because removing from m_Player
            // inside this foreach would throw an InvalidOperationException.
            foreach (var data in m_Player)
            {
                // A player whose Update returns true is dropped from the list; one returning false
                // stays registered and keeps its handle valid for IsPlaying, Stop and FadeOut.
                if (data.Update() == false) continue;
                list.Add(data);
            }

            foreach (var data in list)
            {
                // Removal only unregisters the player here; unlike Stop and RemovePlayer, Destroy
                // is not called on it.
                m_Player.Remove(data);
            }
        }


        /// <summary>
        /// プレイヤーの作成
        /// </summary>
        /// <returns></returns>
        CGameVoicePlayer CreatePlayer()
        {
            //　追い出し実装はここ
            if (m_Player.Count == PLAY_MAX)
            {
                // 一番最初に再生されたデータを消す...
                Stop(m_Player[0].m_Handle);
            }

            // The new player is always appended, so index 0 is the oldest surviving entry and is
            // the one evicted above once the list reaches PLAY_MAX.
            var player = new CGameVoicePlayer();
            m_Player.Add(player);
            return player;
        }

        /// <summary>
        /// 削除
        /// </summary>
        void RemovePlayer(CGameVoicePlayer i_RemoveData)
        {
            // Destroy is called before unregistering so the player can release its playback; the
            // same pairing is used by _Stop.
            i_RemoveData.Destroy();
            m_Player.Remove(i_RemoveData);
        }

        #region 再生系

        /// <summary>
        /// 再生
        /// </summary>
        /// <returns></returns>
        public static long Play(CCharacters.CParameter i_Character, Category i_Category, bool i_CondCheck = true, System.Action<long> i_CallBack = null, List<(string,string,bool)> i_ConditionData = null)
        {
            // -1 matches INVALID_HANDLE; callers compare the returned handle against it to detect
            // that nothing was queued.
            if (m_Instance == null) return -1;
            return m_Instance._Play(i_Character, i_Category,i_CondCheck, i_CallBack, i_ConditionData);
        }

        /// <summary>
        /// Play
        /// </summary>
        public long _Play(CCharacters.CParameter i_Character, Category i_Category ,bool i_CondCheck, System.Action<long> i_CallBack ,List<(string,string, bool)> i_ConditionData)
        {
            // CharacterSetDataから再生する.
            List<string> setIdList = GetVoicePackID(i_Character);
            // The character's pack ID list comes from GetVoicePackID, so an empty list there
            // yields no candidates and a -1 result.
            return _Play(i_Character.m_strID, setIdList, i_Category, i_CondCheck, i_CallBack, i_ConditionData);
        }


        /// <summary>
        /// SE再生
        /// </summary>
        /// <param name="i_CharaID">キャラクターのID</param>
        /// <param name="i_VoicePackID">ボイスセットリストID</param>
        /// <param name="i_Category">ボイスカテゴリ</param>
        public static long Play(string i_CharaID, List<string> i_VoicePackID, Category i_Category, bool i_CondCheck, System.Action<long> i_CallBack = null, List<(string,string,bool)> i_ConditionData = null)
        {
            if (m_Instance == null) return -1;
            return m_Instance._Play(i_CharaID, i_VoicePackID, i_Category, i_CondCheck, i_CallBack, i_ConditionData);
        }
        /// <summary>
        /// Returns the new player's handle right away while selection and playback finish in
        /// PlayCoroutine; the callback receives the same handle only if a voice actually starts.
        /// </summary>
        public long _Play(string i_CharaID, List<string> i_VoicePackID, Category i_Category ,bool i_CondCheck , System.Action<long> i_CallBack, List<(string,string, bool)> i_ConditionData)
        {
            // Each entry holds the voice data, the pack it was found in and the voice ID; the pack
            // ID is what player.Play later receives.
            List<(DCharacterVoiceData,string ,string)> PlayList = new List<(DCharacterVoiceData,string, string)>();

            // 条件リスト.
            var cond_id_list = new List<string>();
            // Categories are matched by the enum member's name against the data's m_sCategory
            // string, so the names of Category members must match the data exactly.
            string category_name = i_Category.ToString();
            // サウンドリストから指定SEがあったら再生
            foreach (string pack_id in i_VoicePackID)
            {
                // Unlike _PlayVoiceID, a single unknown pack ID aborts the whole request with -1
                // rather than being skipped.
                DCharacterVoicePackData pack_data = DCharacterVoicePack.GetData(pack_id);
                if (pack_data == null) return -1;

                // Packs are scanned in list order and a voice ID already collected is skipped, so
                // the first pack containing it wins. Example: packs A{v1,v2} and B{v2,v3} give
                // v1/A, v2/A, v3/B.
                foreach (var voice_id in pack_data.m_sVoiceID)
                {
                    // 重複は削除
                    if (PlayList.Exists(a => voice_id == a.Item3)) continue;

                    // ボイスデータを引き出す.
                    DCharacterVoiceData data = DCharacterVoice.GetData(voice_id);
                    if (data == null) continue;
                    if (category_name != data.m_sCategory) continue;
                    // A voice whose first main-data entry has an empty file name is never queued.
                    if (string.IsNullOrEmpty(data.m_MainData[0].m_sFile)) continue;
                    
                    PlayList.Add((data,pack_id,voice_id));
                    // cond_id_list gathers the IDs of exactly the voices kept above, so the
                    // condition request covers only playable candidates.
                    cond_id_list.Add(voice_id);
                }
            }

            // データがなかった場合、処理中断
            if (PlayList.Count == 0) return -1;


            // プレイヤー生成.
            var player = CreatePlayer();
            // An empty cond_list together with null condition data sends PlayCoroutine down its
            // immediate path with no server request.
            List<string> cond_list = null;

            // With checking on, all release conditions of the candidate voices for this category
            // are collected, empty entries excluded.
            if (i_CondCheck)
            {
                // 条件付きボイスのサーバーリクエストリスト作成.
                cond_list = GetCondList(i_Category, cond_id_list.ToArray());
            }
            else
            {
                // 条件にかかわらずすべて再生
                cond_list = new List<string>();
            }

            // 条件状態をControllerから取得した場合はそのリストを作る
            List<(string,string,bool)> cond_info = null;
            // Condition data supplied by the caller replaces the server request in PlayCoroutine;
            // only entries for this character are kept, so an empty filtered list is still
            // non-null and still skips the request.
            if (i_ConditionData != null)
            {
                cond_info = new List<(string,string, bool)>();
                foreach (var (chara_id, cond_id, flag) in i_ConditionData)
                {
                    if (chara_id != i_CharaID) continue;
                    cond_info.Add((chara_id,cond_id, flag));
                }
            }

            // The player already sits in m_Player while the coroutine runs, so it counts toward
            // PLAY_MAX and can be evicted or stopped before any sound starts.
            StartCoroutine(PlayCoroutine(player, i_CharaID, PlayList, cond_list, i_CallBack, cond_info));

            return player.m_Handle;
        }

        /// <summary>
        /// ボイスIDを指定して再生
        /// </summary>
        /// <param name="i_Character">再生するキャラクタ</param>
        /// <param name="i_VoiceID">再生するボイスのID</param>
        /// <param name="i_CondCheck">条件をチェックするか</param>
        public static long PlayVoiceID(CCharacters.CParameter i_Character ,string i_VoiceID, bool i_CondCheck = true, System.Action<long> i_CallBack = null, List<(string,string,bool)> i_ConditionData = null)
        {
            if (m_Instance == null) return -1;
            return m_Instance._PlayVoiceID(i_Character,i_VoiceID, i_CondCheck, i_CallBack, i_ConditionData);
        }
        public long _PlayVoiceID(CCharacters.CParameter i_Character, string i_VoiceID, bool i_CondCheck, System.Action<long> i_CallBack, List<(string,string, bool)> i_ConditionData)
        {
            // A null character returns -1 here, whereas _Play above dereferences its character
            // without this check.
            if (i_Character == null) return -1;
            // CharacterSetDataから再生する.
            List<string> setIdList = GetVoicePackID(i_Character);
            // Same pack lookup as _Play, but the request then targets one voice ID instead of a
            // category.
            return _PlayVoiceID(i_Character.m_strID, setIdList, i_VoiceID, i_CondCheck, i_CallBack, i_ConditionData);
        }


        /// <summary>
        /// SE再生
        /// </summary>
        public static long PlayVoiceID(string i_CharaID, List<string> i_VoicePackID, string i_VoiceID, bool i_CondCheck, System.Action<long> i_CallBack = null, List<(string,string,bool)> i_ConditionData = null)
        {
            if (m_Instance == null) return -1;
            return m_Instance._PlayVoiceID(i_CharaID, i_VoicePackID, i_VoiceID, i_CondCheck, i_CallBack, i_ConditionData);
        }
        public long _PlayVoiceID(string i_CharaID, List<string> i_VoicePackID, string i_VoiceID, bool i_CondCheck , System.Action<long> i_CallBack, List<(string,string ,bool)> i_ConditionData)
        {
            // At most one entry is ever added, since the pack loop below breaks on the first pack
            // that lists the voice.
            List<(DCharacterVoiceData, string, string)> PlayList = new List<(DCharacterVoiceData,string, string)>();

            // ボイスデータを引き出す.
            DCharacterVoiceData voice_data = DCharacterVoice.GetData(i_VoiceID);
            // The voice must exist in the voice table before any pack is searched; an unknown ID
            // returns -1.
            if (voice_data == null) return -1;

            // サウンドリストから指定SEがあったら再生
            foreach (string pack_id in i_VoicePackID)
            {
                DCharacterVoicePackData pack_data = DCharacterVoicePack.GetData(pack_id);
                // Unknown packs are skipped here rather than aborting, unlike the category path.
                if (pack_data == null) continue;
                bool find = System.Array.Exists(pack_data.m_sVoiceID, a => a == i_VoiceID);
                if (find == false) continue;
                // The pack ID recorded is the first pack in list order whose voice list contains
                // the requested ID.
                PlayList.Add((voice_data,pack_id,i_VoiceID));
                break;
            }

            // データがなかった場合、処理中断
            if (PlayList == null || PlayList.Count == 0) return -1;


            // プレイヤー生成.
            var player = CreatePlayer();
            // Only this voice's own release conditions are requested; with checking off the list
            // stays empty and the coroutine plays it without asking the server.
            List<string> cond_list = new List<string>();

            // 条件付きボイスのサーバーリクエストリスト作成.
            if (i_CondCheck)
            {
                foreach (var cond_id in voice_data.m_sReleaseCond)
                {
                    // Empty condition slots in m_sReleaseCond are padding and are not sent.
                    if (string.IsNullOrEmpty(cond_id)) continue;
                    cond_list.Add(cond_id);
                }
            }

            // 条件状態をControllerから取得した場合はそのリストを作る
            List<(string, string, bool)> cond_info = null;
            // Filtering keeps only the condition entries whose character ID equals i_CharaID, as
            // in _Play.
            if (i_ConditionData != null)
            {
                cond_info = new List<(string, string, bool)>();
                foreach (var (chara_id, cond_id, flag) in i_ConditionData)
                {
                    if (chara_id != i_CharaID) continue;
                    cond_info.Add((chara_id,cond_id, flag));
                }
            }

            // With a single candidate the coroutine's pick is fixed; conditions only decide
            // whether it plays at all.
            StartCoroutine(PlayCoroutine(player, i_CharaID,PlayList, cond_list, i_CallBack, cond_info));

            return player.m_Handle;
        }

        /// <summary>
        /// ボイスIDを指定して直で再生
        /// </summary>
        /// <param name="i_VoicePackID">ボイスセットID</param>
        /// <param name="i_VoiceID">再生するボイスのID</param>
        public static long PlayVoiceID_Direct(List<string> i_VoicePackID,string i_VoiceID)
        {
            if (m_Instance == null) return -1;
            return m_Instance._PlayVoiceID_Direct(i_VoicePackID, i_VoiceID);
        }
        public long _PlayVoiceID_Direct(List<string> i_VoicePackID,string i_VoiceID)
        {
            // The player is created before any lookup, so every failure path below must call
            // RemovePlayer to avoid leaving a silent entry that still counts toward PLAY_MAX.
            var player = CreatePlayer();

            // ボイスデータを引き出す.
            DCharacterVoiceData voice_data = DCharacterVoice.GetData(i_VoiceID);


            // サウンドリストから指定SEがあったら再生
            string pack_id = "";
            // Finds the first pack in list order that lists the voice ID; no condition check or
            // weighting is applied on this path.
            foreach (string s_id in i_VoicePackID)
            {
                DCharacterVoicePackData pack_data = DCharacterVoicePack.GetData(s_id);
                if (pack_data == null) continue;
                bool find = System.Array.Exists(pack_data.m_sVoiceID, a => a == i_VoiceID);
                if (find == false) continue;
                pack_id = s_id;
                break;
            }

            // An empty pack_id means no listed pack contains the voice.
            if (pack_id == "")
            {
                RemovePlayer(player);
                return -1;
            }

            // Playback starts synchronously here, so the handle returned is already playing or the
            // call has failed with -1.
            if (player.Play(pack_id, voice_data) == false)
            {
                RemovePlayer(player);
                return -1;
            }

            // Recording the ID lets the random pickers avoid repeating this voice when they have
            // two or more equal-weight candidates.
            m_PrevVoiceID = i_VoiceID;

            return player.m_Handle;
        }

        /// <summary>
        /// 指定したファイル名のキーを再生
        /// </summary>
        /// <param name="i_VoicePackID"></param>
        /// <param name="i_FileName"></param>
        /// <param name="i_CueSheetName"></param>
        /// <returns></returns>
        public static long PlayFile(string i_VoicePackID,string i_FileName,string i_CueSheetName = "")
        {
            if (m_Instance == null) return -1;
            return m_Instance._PlayFile(i_VoicePackID, i_FileName, i_CueSheetName);
        }
        public long _PlayFile(string i_VoicePackID, string i_FileName, string i_CueSheetName)
        {
            // Plays a file key inside a pack directly, bypassing voice data, categories,
            // conditions and m_PrevVoiceID.
            var player = CreatePlayer();

            // A false result from Play unregisters and destroys the player so the failed request
            // frees its slot.
            if (player.Play(i_VoicePackID, i_FileName, i_CueSheetName) == false)
            {
                RemovePlayer(player);
                return -1;
            }

            return player.m_Handle;
        }

        /// <summary>
        /// 指定したファイル名のキーを再生.
        /// 開始時間を指定してその時間から再生します
        /// </summary>
        /// <param name="i_VoicePackID"></param>
        /// <param name="i_FileName"></param>
        /// <param name="i_CueSheetName"></param>
        /// <param name="i_StartTime"></param>
        /// <returns></returns>
        public static long PlayFile(string i_VoicePackID,string i_FileName,string i_CueSheetName,long i_StartTime)
        {
            if (m_Instance == null) return -1;
            return m_Instance._PlayFile(i_VoicePackID, i_FileName, i_CueSheetName, i_StartTime);
        }
        public long _PlayFile(string i_VoicePackID, string i_FileName, string i_CueSheetName, long i_StartTime)
        {
            // Same as the overload above, but passes the start time through to the player so
            // playback begins from that offset.
            var player = CreatePlayer();

            if (player.Play(i_VoicePackID, i_FileName, i_CueSheetName,i_StartTime) == false)
            {
                RemovePlayer(player);
                return -1;
            }

            // The handle stays valid until Update drops the player or Stop, StopAll or an eviction
            // removes it.
            return player.m_Handle;
        }

        /// <summary>
        /// コルーチン
        /// </summary>
        /// <param name="i_Player"></param>        
        /// <param name="i_ListData"></param>
        IEnumerator PlayCoroutine(CGameVoicePlayer i_Player, string i_CharaID ,List<(DCharacterVoiceData, string, string)> i_ListData, List<string> i_CondList, System.Action<long> i_CallBack, List<(string,string, bool)> i_ConditionData)
        {
            // 条件データが１もない場合サーバーリクエストあえて乗り越えて再生する.
            if (i_ConditionData == null && i_CondList.Count == 0)
            {
                // 重みをみて再生する曲を決定.
                i_ListData.Sort((a, b) => b.Item1.m_iWeight - a.Item1.m_iWeight);

                // Candidates are the entries tied for the highest weight after the descending
                // sort. Example: weights 5, 5, 3 give two candidates of weight 5.
                List<(DCharacterVoiceData, string)> candidate = new List<(DCharacterVoiceData,string)>();

                // The starting floor lets the first sorted entry in as long as its weight is at
                // least -9999; after that, high_prio holds the top weight and the first lower
                // weight ends the scan.
                int high_prio = -9999;
                for (int i = 0; i < i_ListData.Count; i++)
                {
                    if (i_ListData[i].Item1.m_iWeight < high_prio) break;
                    high_prio = i_ListData[i].Item1.m_iWeight;
                    candidate.Add((i_ListData[i].Item1,i_ListData[i].Item2));
                }
                // 候補が二つ以上あるときは直前に鳴ったものを削除
                if (candidate.Count >= 2)
                {
                    // Removing from the list being iterated is only done together with the break
                    // below, so enumeration never continues after the change.
                    foreach (var data in candidate)
                    {
                        // Only one entry matching the last played voice is dropped, so with two
                        // candidates one remains and the same line is not heard twice in a row.
                        if (data.Item1.m_sID == m_PrevVoiceID)
                        {
                            // 重複除外する
                            candidate.Remove(data);
                            break;
                        }
                    }
                }
                
                // The shared random generator picks uniformly by modulo. Example: Rand() returning
                // 7 with 2 candidates gives index 1.
                uint randNo = m_Random.Rand();
                int play_no = (int)(randNo % candidate.Count);

                // On failure the player is unregistered and the callback is never invoked, so
                // callers cannot rely on it firing.
                if(i_Player.Play(candidate[play_no].Item2, candidate[play_no].Item1) == false)
                {
                    RemovePlayer(i_Player);
                    yield break;
                }
                // Updated only after a successful Play, so a failed attempt does not affect the
                // next repeat check.
                m_PrevVoiceID = candidate[play_no].Item1.m_sID;

                // コールバック.
                i_CallBack?.Invoke(i_Player.m_Handle);
                yield break;
            }


            // 必要な解禁条件をまとめて取得リストを作る.
            List<(string,string, bool)> cond_result = new List<(string,string, bool)>();
            // Stays false on the controller-data path; only the server path can set it.
            bool err = false;
            // ControllerからCondition情報を取得済みの場合はサーバーリクエストをスキップする(ゲーム外で使用).
            if (i_ConditionData == null)
            {
                // Each condition is paired with the character ID, the same shape the
                // GetCondReqestList helpers produce.
                List<(string, string)> cond_req = new List<(string, string)>();
                foreach (var id in i_CondList)
                {
                    cond_req.Add((i_CharaID, id));
                }


                // リクエスト（CH状態を取得）.
                yield return new WaitWhile(() => Network.CNetworkRequest.isStatusConnecting);
                // The first wait lets any request already in flight finish, since
                // isStatusConnecting is a single shared flag; the request then fills cond_result
                // with (character, condition, unlocked) triples.
                Network.CNetworkRequest.ReqApiConditionCharacter(cond_req, cond_result);
                // Waiting again covers the whole round trip; cond_result is read only after the
                // connection flag clears.
                yield return new WaitWhile(() => Network.CNetworkRequest.isStatusConnecting);


                // 処理途中でなくなってたら抜ける.
                if (m_Player.IndexOf(i_Player) == -1)
                {
                    // The player was evicted or stopped while the request ran, so the chosen voice
                    // is discarded instead of playing on an unregistered player.
                    RemovePlayer(i_Player);
                    yield break;
                }

                // エラー時は再生せず、エラーを吐く
                    err = Network.CNetworkRequest.isStatusError;
            }
            else
            {
                // Caller-provided states are used as-is; a condition they do not mention is
                // treated as not blocking in GetPlayVoiceData.
                cond_result = i_ConditionData;
                err = false;
            }
            // エラーでなかった場合
            if (!err)
            {
                // 条件をみて再生する曲を決定.
                var result = GetPlayVoiceData(i_ListData, cond_result);
                // Filtering, weighting and the random pick happen in the static GetPlayVoiceData,
                // which also removes the blocked entries from i_ListData and sorts it.
                if (i_Player.Play(result.Item2, result.Item1) == false)
                {
                    RemovePlayer(i_Player);
                    yield break;
                }
                // Only set after Play succeeds, as on the immediate path.
                m_PrevVoiceID = result.Item1.m_sID;
                // コールバック.
                i_CallBack?.Invoke(i_Player.m_Handle);
            }
            // 条件確認時にエラーが出た場合
            else
            {
                // A failed condition request plays nothing and frees the slot; the callback is not
                // called.
                RemovePlayer(i_Player);
                yield break;
            }
        }

        /// <summary>
        /// 再生するデータを取得
        /// </summary>
        /// <param name="i_Category">再生するボイスのカテゴリ</param>
        /// <param name="i_VoicePackID">再生するキャラのボイスパックのリスト</param>
        /// <param name="i_ConditionData">解禁情報</param>
        /// <returns></returns>
        public static (DCharacterVoiceData,string) GetPlayVoiceData(Category i_Category,List<string> i_VoicePackID,List<(string,string, bool)> i_ConditionData)
        {
            // Builds the same candidate list as _Play, for callers that already hold condition
            // data and only need to know which voice would be picked.
            List<(DCharacterVoiceData, string,string)> dataList = new List<(DCharacterVoiceData, string, string)>();
            // 条件リスト.
            string category_name = i_Category.ToString();

            // サウンドリストから指定SEがあったら再生
            foreach (string pack_id in i_VoicePackID)
            {
                DCharacterVoicePackData pack_data = DCharacterVoicePack.GetData(pack_id);
                // Any unknown pack gives (null, ""), the same result as finding no candidate at
                // all.
                if (pack_data == null) { 
                    return (null,"");
                }

                // Duplicate voice IDs across packs are skipped so the first pack listing a voice
                // is the one returned with it.
                foreach (var voice_id in pack_data.m_sVoiceID)
                {
                    // 重複は削除
                    if (dataList.Exists(a => voice_id == a.Item3)) continue;

                    // ボイスデータを引き出す.
                    DCharacterVoiceData data = DCharacterVoice.GetData(voice_id);
                    if (data == null) continue;
                    if (category_name != data.m_sCategory) continue;
                    if (string.IsNullOrEmpty(data.m_MainData[0].m_sFile)) continue;
                    
                    // Unlike _Play, no condition ID list is built here; the conditions are judged
                    // directly from i_ConditionData.
                    dataList.Add((data,pack_id,voice_id));
                }
            }

            // 集めたデータから再生要素を決める
            return GetPlayVoiceData(dataList, i_ConditionData);
        }

        /// <summary>
        /// 再生するデータを取得
        /// </summary>
        /// <param name="i_ListData">再生するボイスのリスト</param>
        /// <param name="i_ConditionData">解禁情報</param>
        /// <returns></returns>
        public static (DCharacterVoiceData, string) GetPlayVoiceData(List<(DCharacterVoiceData, string, string)> i_ListData, List<(string,string, bool)> i_ConditionData)
        {
            // 条件判定され、再生しないボイス
            List<(DCharacterVoiceData, string, string)> DeleteCondData = new List<(DCharacterVoiceData, string, string)>();

            //専用の解禁条件があれば満たしているか確認
            foreach (var (data, pack_id, voice_id) in i_ListData)
            {


                // A voice is excluded if any of its release conditions appears in i_ConditionData
                // with a false flag; conditions absent from that list do not exclude it.
                foreach (var exclusive_cond in data.m_sReleaseCond)
                {
                    //解禁条件が無いものは処理送り
                    if (string.IsNullOrEmpty(exclusive_cond)) break;

                    //ControllerからCondition情報を取得済みの場合は一致するIDを検索
                    bool get_cond_flag = false;
                    // Only the condition ID and flag are compared here; the character ID in each
                    // triple is not, so callers pass entries already filtered to one character.
                    foreach (var cond_info in i_ConditionData)
                    {
                        //IDが違う場合は送り
                        //解禁条件が満たしている場合は送り
                        if (cond_info.Item2 != exclusive_cond || cond_info.Item3) continue;
                        
                        // Adding once and breaking out of both loops keeps a voice with several
                        // unmet conditions from being queued for removal more than once.
                        DeleteCondData.Add((data, pack_id, voice_id));

                        //複数の解禁条件があるので一つみつかった時点で終了
                        get_cond_flag = true;
                        break;
                    }
                    
                    //解禁条件が１つみつかっている場合はループ終了
                    if (get_cond_flag) break;
                }
            }
            //解禁条件未達成のものを省く
            foreach (var delcond in DeleteCondData)
            {
                // Removal edits the caller's list in place, and the sort below reorders it as
                // well.
                i_ListData.Remove(delcond);
            }

            // 重みをみて再生する曲を決定.
            i_ListData.Sort((a, b) => b.Item1.m_iWeight - a.Item1.m_iWeight);

            // Same tie-at-top-weight rule as the immediate path in PlayCoroutine. Example: after
            // filtering, weights 8, 4, 4 leave a single candidate of weight 8.
            List<(DCharacterVoiceData, string)> candidate = new List<(DCharacterVoiceData,string)>();

            int high_prio = -9999;
            for (int i = 0; i < i_ListData.Count; i++)
            {
                // The list is sorted descending, so the first weight below the current top ends
                // the candidate scan.
                if (i_ListData[i].Item1.m_iWeight < high_prio) break;
                high_prio = i_ListData[i].Item1.m_iWeight;
                candidate.Add((i_ListData[i].Item1,i_ListData[i].Item2));
            }
            // 候補が二つ以上あるときは直前に鳴った物を削除
            if (candidate.Count >= 2)
            {
                // The last played voice is dropped only when two or more candidates exist, so a
                // sole candidate can still repeat.
                foreach (var data in candidate)
                {
                    if (data.Item1.m_sID == m_PrevVoiceID)
                    {
                        // 重複除外する
                        candidate.Remove(data);
                        break;
                    }
                }
            }

            // When every voice was filtered out, (null, "") is returned.
            if (candidate.Count == 0)
                return (null, "");
            // Uses the same static generator as PlayCoroutine, so calling this without playing
            // still advances the random sequence.
            uint randNo = m_Random.Rand();
            int play_no = (int)(randNo % candidate.Count);
            // Returns the voice data and the pack it came from.
            return candidate[play_no];
        }

        /// <summary>
        /// 再生するキャラクターのボイスパックIDのリストを取得する
        /// </summary>
        /// <param name="i_Character">取得するキャラクター</param>
        /// <returns></returns>
        public static List<string> GetVoicePackID(CCharacters.CParameter i_Character)
        {
            // 取得したキャラのSetIDから再生がリストを取ってくる.
            int battle_chara = i_Character.m_BattleCharacter;        // バトルキャラかどうか
            // Stays empty when no setting matches, which makes the Play paths return -1.
            var id_list = new List<string>();

            // 男性キャラクター.
            if (i_Character.m_Heroine == 0)
            {
                // Settings are checked in m_sCharaSetID order and only the first matching one
                // contributes packs.
                foreach (var set_id in i_Character.m_Data.m_sCharaSetID)
                {
                    var data = DCharacterSetting.GetData(set_id);
                    if (data == null) continue;

                    // The image name's suffix selects the setting: one ending in "01" is used when
                    // m_BattleCharacter is 0, one ending in "02" or "02g" when it is 1; any other
                    // value matches nothing.
                    string img = data.m_sCharaImg;
                    if (img.EndsWith("01") && battle_chara == 0)
                    {
                        id_list.Add(data.m_sVoPackID);
                        id_list.AddRange(new List<string>(data.m_sAddVoPackID));
                        break;
                    }
                    else if (img.EndsWith("02") && battle_chara == 1)
                    {
                        // The main pack comes first, so during the pack scans its voices take
                        // precedence over duplicates in the additional packs.
                        id_list.Add(data.m_sVoPackID);
                        id_list.AddRange(new List<string>(data.m_sAddVoPackID));
                        break;
                    }
                    else if (img.EndsWith("02g") && battle_chara == 1)
                    {
                        // A name ending in "02g" does not end in "02", so this separate branch is
                        // needed for those settings.
                        id_list.Add(data.m_sVoPackID);
                        id_list.AddRange(new List<string>(data.m_sAddVoPackID));
                        break;
                    }
                }
            }
            // ヒロイン.
            else
            {
                // Same selection as the non-heroine branch, but over heroine setting IDs and the
                // heroine setting table.
                foreach (var set_id in i_Character.m_HeroineData.m_sHeroineSetID)
                {
                    var data = DHeroineSetting.GetData(set_id);
                    if (data == null) continue;

                    string img = data.m_sCharaImg;
                    if (img.EndsWith("01") && battle_chara == 0)
                    {
                        id_list.Add(data.m_sVoPackID);
                        id_list.AddRange(new List<string>(data.m_sAddVoPackID));
                        break;
                    }
                    else if (img.EndsWith("02") && battle_chara == 1)
                    {
                        id_list.Add(data.m_sVoPackID);
                        id_list.AddRange(new List<string>(data.m_sAddVoPackID));
                        break;
                    }
                    else if (img.EndsWith("02g") && battle_chara == 1)
                    {
                        id_list.Add(data.m_sVoPackID);
                        id_list.AddRange(new List<string>(data.m_sAddVoPackID));
                        break;
                    }
                }
            }
            return id_list;
        }
        #endregion

        #region 停止系

        /// <summary>
        /// 停止
        /// </summary>
        public static void Stop(long i_Handle)
        {
            // Does nothing when there is no instance.
            m_Instance?._Stop(i_Handle);
        }
        public void _Stop(long i_Handle)
        {
            // Handles are looked up linearly; an unknown or already removed handle is ignored.
            var player = m_Player.Find(a => a.m_Handle == i_Handle);
            if (player == null) return;

            // Destroying before removal mirrors RemovePlayer; a coroutine still waiting on this
            // player sees it missing from m_Player and exits without playing.
            player.Destroy();
            m_Player.Remove(player);
        }


        /// <summary>
        /// 停止
        /// </summary>
        public static void StopAll()
        {
            m_Instance?._StopAll();
        }
        public void _StopAll()
        {
            // Every registered player is destroyed, including ones still waiting on a condition
            // request, before the list is cleared in one step.
            foreach (var player in m_Player)
            {
                player.Destroy();
            }

            m_Player.Clear();
        }

        #endregion

        /// <summary>
        /// フェードアウトさせる.
        /// </summary>
        public static void FadeOut(long i_Handle, float i_Time)
        {
            // Does nothing when there is no instance.
            m_Instance?._FadeOut(i_Handle, i_Time);
        }
        public void _FadeOut(long i_Handle, float i_Time)
        {
            // Only starts the fade on the player; unregistering is left to Update or to an
            // explicit Stop.
            var player = m_Player.Find(a => a.m_Handle == i_Handle);
            if (player == null) return;
            player.FadeOut(i_Time);
        }

        #region ステータス系

        /// <summary>
        /// 再生しているかどうか.
        /// </summary>
        /// <param name="i_Handle"></param>
        /// <returns></returns>
        public static bool IsPlaying(long i_Handle)
        {
            return (m_Instance == null) ? false : m_Instance._IsPlaying(i_Handle);
        }
        public bool _IsPlaying(long i_Handle)
        {
            // True whenever the handle is still registered, which also covers a player whose
            // coroutine is still waiting for the server.
            return m_Player.Find(a => a.m_Handle == i_Handle) != null;
        }


        /// <summary>
        /// ステータス.
        /// </summary>
        /// <param name="i_Handle"></param>
        /// <returns></returns>
        public static CGameVoicePlayer.Status GetStatus(long i_Handle)
        {
            // None is also returned when the handle is unknown, so callers cannot tell a missing
            // instance from a finished player.
            return (m_Instance == null) ? CGameVoicePlayer.Status.None : m_Instance._GetStatus(i_Handle);
        }
        public CGameVoicePlayer.Status _GetStatus(long i_Handle)
        {
            var player = m_Player.Find(a => a.m_Handle == i_Handle);
            if (player == null) return CGameVoicePlayer.Status.None;

            // Returns the player's own status field.
            return player.m_Status;
        }

        #endregion

        /// <summary>
        /// 指定したキャラクターで解禁条件リストを多重構造リストで返る
        /// </summary>
        /// <param name="i_Character">キャラクター</param>
        /// <param name="i_Category">ボイスカテゴリ</param>
        /// <returns>ID：キャラクターID,CH解禁条件の配列</returns>
        public static List<(string, string)> GetCondReqestList(CCharacters.CParameter i_Character, Category i_Category)
        {
            var flatList = new List<(string, string)>();
            // Each condition is paired with the character ID, giving the (character, condition)
            // request shape PlayCoroutine sends.
            foreach (string s in GetCondList(i_Character, i_Category))
            {
                flatList.Add((i_Character.m_strID, s));
            }
            return flatList;
            
        }

        /// <summary>
        /// 指定したキャラクターで解禁条件リストを多重構造リストで返る
        /// </summary>
        /// <param name="i_Category">ボイスカテゴリ</param>
        /// <param name="i_VoicePackID">ボイスセットリストID</param>
        /// <param name="i_CharaID">キャラクター</param>
        /// <returns>ID：キャラクターID,CH解禁条件の配列</returns>
        public static List<(string, string)> GetCondReqestList(Category i_Category,List<string> i_VoicePackID, string i_CharaID)
        {
            // Same pairing for callers that already hold the pack list and character ID, such as
            // the condition-data path of _Play.
            var flatList = new List<(string, string)>();
            foreach (string s in GetCondList(i_Category, i_VoicePackID))
            {
                flatList.Add((i_CharaID, s));
            }
            return flatList;
            
        }


        /// <summary>
        /// 指定したキャラクターとVOICEIDから解禁条件リストを多重構造リストで返る
        /// </summary>
        /// <param name="i_Character">キャラクター</param>
        /// <param name="i_VoiceID">検索用ボイスID</param>
        /// <returns>ID：キャラクターID,CH解禁条件の配列</returns>
        public static List<(string, string)> GetCondReqestList(CCharacters.CParameter i_Character, string i_VoiceID)
        {
            //解禁条件をすべて取得
            var condList = DCharacterVoice.GetData(i_VoiceID);
            // An unknown voice ID returns null rather than an empty list, so callers must check
            // for it.
            if (condList == null) return null;
            var flatList = new List<(string, string)>();
            foreach (var list in condList.m_sReleaseCond)
            {
                // Empty condition slots are skipped, as in _PlayVoiceID.
                if(string.IsNullOrEmpty(list))  continue;
                flatList.Add((i_Character.m_strID, list));
            }
            return flatList;
        }


        /// <summary>
        /// キャラクターと再生するシステム種類から解禁条件リストを多重構造リストで返る
        /// </summary>
        /// <param name="i_Character">取得キャラクター</param>
        /// <param name="i_Category">ボイスカテゴリ</param>
        /// <returns></returns>
        public static List<string> GetCondList(CCharacters.CParameter i_Character, CGameVoice.Category i_Category)
        {
            //解禁条件をすべて取得
            List<string> voicePackList = GetVoicePackID(i_Character);

            //解禁条件をキャラ、種類から絞って返す
            return GetCondList(i_Category, voicePackList);
        }

        /// <summary>
        /// キャラクターと再生するシステム種類から解禁条件リストを多重構造リストで返る
        /// </summary>
        /// <param name="i_VoicePackID">ボイスセットリスト</param>
        /// <param name="i_Category">ボイスカテゴリ</param>
        /// <returns></returns>
        public static List<string> GetCondList(Category i_Category, List<string> i_VoicePackID)
        {
            //全解禁条件を取得.
            List<string> voice_IdList = new List<string>();
            // Conditions are not de-duplicated, so a voice listed in two packs or a condition
            // shared by voices appears more than once.
            foreach (var pack_id in i_VoicePackID)
            {
                DCharacterVoicePackData pack_data = DCharacterVoicePack.GetData(pack_id);
                // A single unknown pack yields an empty list, which makes _Play play without a
                // server request.
                if (pack_data == null) return new List<string>();
                voice_IdList.AddRange(pack_data.m_sVoiceID);
            }

            // No voice IDs means there are no conditions to request.
            if (voice_IdList.Count == 0) return new List<string>();

            //解禁条件をキャラ、種類から絞って返す
            return GetCondList(i_Category, voice_IdList.ToArray());
        }

        /// <summary>
        /// 指定されたカテゴリで解禁条件リストを多重構造リストで返る
        /// </summary>
        /// <param name="i_Category">ボイスカテゴリ</param>
        /// <param name="i_VoiceIdList"></param>
        /// <returns></returns>
        public static List<string> GetCondList(Category i_Category, string[] i_VoiceIdList)
        {
            // Category is matched by name here as well, so only voices of the requested category
            // contribute conditions.
            string category_name = i_Category.ToString();

            List<string> output = new List<string>();
            // 条件リスト.
            foreach (string s in i_VoiceIdList)
            {
                // ボイスデータを引き出す.
                DCharacterVoiceData data = DCharacterVoice.GetData(s);

                // Unknown voice IDs and voices of other categories are skipped without error.
                if (data == null || data.m_sCategory != category_name) continue;
                foreach (string c in data.m_sReleaseCond)
                {
                    // Every non-empty condition is kept, in pack and voice order.
                    if(string.IsNullOrEmpty(c)) continue;
                    output.Add(c);
                }
            }
            return output;
        }

        //再生終了後に顔を戻すコールバック

        /// <summary>
        /// カテゴリ指定で顔を戻す
        /// </summary>
        /// <param name="i_Category">カテゴリ</param>
        /// <param name="i_FaceNo">顔</param>
        public static void SetCharaFace(Category i_Category,int i_FaceNo)
        {
            // Only the categories listed below have a face-reset target; any other category leaves
            // the face unchanged.
            switch (i_Category)
            {

                // Each case forwards the face number to the screen that shows that category's
                // character.
                case Category.home:
                    Home.CHome.SetCharaImage(i_FaceNo);
                    break;
                case Category.heroine_rebuild_at_result:
                    Galvarex.Battle.Result.HeroineRebuild.SetCharaImage(i_FaceNo);
                    break;

            }
        }

        /// <summary>
        /// ボイスカテゴリ.
        /// </summary>
        public enum Category
        {
            /// <summary>
            /// Member names are compared as strings with the voice data's category field, so
            /// renaming a member stops its voices from being found.
            /// </summary>
            joining ,
            home,
            chara_level_up,
            chara_level_max,
            skill_level_up,
            rebuild,
            ex_rebuild,
            intimacy,
            reinforcement,
            battle_start,
            normal_attack,
            smash,
            rotation_skill,
            active_skill_1,
            active_skill_2,
            active_skill_3,
            general_combination_skill,
            fix_combination_skill,
            special_skill,
            damage,
            death,
            battle_continue,
            battle_end,
            login_greeting,
            login_reward,
            login_notice,
            shop,
            panel_mission,
            mission_complete,
            search_start,
            search_end,
            event_top,
            event_gacha,
            event_gacha_action,
            event_gacha_result,
            event_exchange,
            event_mission,
            event_mission_give,
            event_total_reward,
            provisional_joining,
            valentine,

            enemy_support_skill_1,
            enemy_support_skill_2,
            enemy_support_skill_3,
            enemy_support_skill_4,

            enemy_active_skill_1,
            enemy_active_skill_2,
            enemy_active_skill_3,
            enemy_active_skill_4,

            enemy_random_skill_1,
            enemy_random_skill_2,
            enemy_random_skill_3,
            enemy_random_skill_4,

            enemy_fast_skill,
            enemy_death_skill,

            //F.B_11_01
            enemy_fix_skill_1_1,
            enemy_fix_skill_1_2,
            enemy_fix_skill_1_3,
            enemy_fix_skill_1_4,
            enemy_fix_skill_1_5,

            //F.B_13_01
            enemy_fix_skill_2_1,
            enemy_fix_skill_2_2,
            enemy_fix_skill_2_3,
            enemy_fix_skill_2_4,
            enemy_fix_skill_2_5,

            //F.B_14_01
            enemy_fix_skill_3_1,
            enemy_fix_skill_3_2,
            enemy_fix_skill_3_3,
            enemy_fix_skill_3_4,
            enemy_fix_skill_3_5,

            //F.B_14_03
            enemy_fix_skill_4_1,
            enemy_fix_skill_4_2,
            enemy_fix_skill_4_3,
            enemy_fix_skill_4_4,
            enemy_fix_skill_4_5,

            //F.E_02_01
            enemy_fix_skill_5_1,
            enemy_fix_skill_5_2,
            enemy_fix_skill_5_3,
            enemy_fix_skill_5_4,
            enemy_fix_skill_5_5,

            //V.A_01_01
            enemy_fix_skill_6_1,
            enemy_fix_skill_6_2,
            enemy_fix_skill_6_3,
            enemy_fix_skill_6_4,
            enemy_fix_skill_6_5,

            //V.B_03_03
            enemy_fix_skill_7_1,
            enemy_fix_skill_7_2,
            enemy_fix_skill_7_3,
            enemy_fix_skill_7_4,
            enemy_fix_skill_7_5,

            //V.B_03_03_2
            enemy_fix_skill_8_1,
            enemy_fix_skill_8_2,
            enemy_fix_skill_8_3,
            enemy_fix_skill_8_4,
            enemy_fix_skill_8_5,

            //V.B_10_01
            enemy_fix_skill_9_1,
            enemy_fix_skill_9_2,
            enemy_fix_skill_9_3,
            enemy_fix_skill_9_4,
            enemy_fix_skill_9_5,

            //V.E_07_01
            enemy_fix_skill_10_1,
            enemy_fix_skill_10_2,
            enemy_fix_skill_10_3,
            enemy_fix_skill_10_4,
            enemy_fix_skill_10_5,

            //V.F_08_01
            enemy_fix_skill_11_1,
            enemy_fix_skill_11_2,
            enemy_fix_skill_11_3,
            enemy_fix_skill_11_4,
            enemy_fix_skill_11_5,

            //V.F_08_04
            enemy_fix_skill_12_1,
            enemy_fix_skill_12_2,
            enemy_fix_skill_12_3,
            enemy_fix_skill_12_4,
            enemy_fix_skill_12_5,

            //V.F_10_01
            enemy_fix_skill_13_1,
            enemy_fix_skill_13_2,
            enemy_fix_skill_13_3,
            enemy_fix_skill_13_4,
            enemy_fix_skill_13_5,

            //V.F_10_03
            enemy_fix_skill_14_1,
            enemy_fix_skill_14_2,
            enemy_fix_skill_14_3,
            enemy_fix_skill_14_4,
            enemy_fix_skill_14_5,

            // F.D_06武魂雀のスキル固定
            enemy_fix_skill_15_1,
            enemy_fix_skill_15_2,
            enemy_fix_skill_15_3,
            enemy_fix_skill_15_4,
            enemy_fix_skill_15_5,

            /// <summary>
            /// Voices for this category are found the same way, by name match against m_sCategory.
            /// </summary>
            encount_direction,

            // リビルド時の結果の時だけ再生する
            heroine_rebuild_at_result,
        
            /// <summary>
            /// Passed like any other category, these names still need voices whose m_sCategory
            /// equals the text to play anything.
            /// </summary>
            etc,
            none,
        }

        /// <summary>
        /// One generator is shared by the playback coroutine and the static GetPlayVoiceData, so
        /// every pick advances the same sequence.
        /// </summary>
        static SelbeDex.CRandom m_Random = new SelbeDex.CRandom();
        /// <summary>
        /// Holds the last successfully played voice ID across all players; the pickers use it to
        /// avoid an immediate repeat, and the direct path also updates it.
        /// </summary>
        static string m_PrevVoiceID = "";
    }

}
