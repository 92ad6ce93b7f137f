/*
 * Runs the serial code screen, which has two tabs: an input panel where the player types a
 * 16-character code and sends it to the server, and a list of code groups whose rewards can be
 * viewed. SceneSetting queues the mode with StartNetworkRequest, which fetches the group list.
 * Start then loads the saved failure record and builds the UI under the loaded prefab, and Update
 * drives the three button controllers. Failed submissions are kept in static state: a list of
 * server-time strings plus a wait flag, saved as a JSON file. Five failures within an hour lock
 * the input until an hour after the latest failure, and a successful receive clears that record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using MiniJSON;
using Obdanor;
using Obdanor.Feature;
using SelbeDex;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using SelbeDex.Json;

namespace Galvarex.Home
{
    public class CSerialCode : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Button keys for the two tabs, indexed by (int)ETab, so Input maps to the first entry and
        /// Table to the second. _PushButton compares a pressed button's key against these.
        /// </summary>
        private readonly string[] TabBtnKey =
        {
            "TabInputInfoBtnKey",
            "TabTableInfoBtnKey",
        };

        private const string BackBtnKey = "BackBtnKey";

        [SerializeField]
        private Canvas m_DialogCanvas;

        private Transform m_RootTrans;

        // 状態
        private static ETab m_Tab = ETab.Input;

        /// <summary>
        /// Base path of the failure-record file in the save directory. SaveData, LoadData and
        /// RemoveData all append ".savedata" to it, so all three must stay in step.
        /// </summary>
        public static string SERIAL_FINE_NAME {
            get { return CGameDefine.SAVE_DATA_DIRECTORY + "/Scdata"; }
        }

        private CButtonCtr m_BtnCtr = new CButtonCtr();

        //-------------------------------------------------
        //　コードの呼び出しを入力
        //-------------------------------------------------
        // シーン設定
        public static void SceneSetting()
        {
            // Registers the serial code mode, with StartNetworkRequest as the coroutine for the
            // transition.
            CHomeMode.SetNextMode(CHomeMode.EMode.SerialCode, StartNetworkRequest);
        }

        /// <summary>
        /// Waits until no request is in flight, asks the server for the serial code group list,
        /// then waits again. The caller therefore resumes only after that request has finished.
        /// </summary>
        private static IEnumerator StartNetworkRequest(CHomeMode.CParamater i_Paramater)
        {
            // 通信中待ち
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            // シリアルコード一覧を取得
            CNetworkRequest.ReqApiSerialCodeListGet();
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
        }

        /// <summary>
        /// Order matters here. LoadData must run before InitInputField, because InitInputField
        /// calls InputCheck, which reads the loaded wait flag and failure times. The prefab root
        /// must be loaded before any Find below, and the tab buttons must be added before
        /// SetTabDetail looks them up by key.
        /// </summary>
        private void Start()
        {
            Transform t_Obj = null;

            // セーブデータ読み込み
            LoadData();

            // 優先順位
            CCanvasOrder.SetPriority(this.transform, CCanvasOrder.EPriority.Home_Party_Bg);

            // ルート
            m_RootTrans = CResource.LoadPrefabTrans("Object_Serial_Code.prefab", "Object_Serial_Code", transform, UtDefine.EAssetBundleType.UI_SerialCode);

            InitInputField();

            // Builds the code-group rows from CSerialCodeList.m_GroupList as it stands at this
            // moment.
            InitTable();

            // タブ
            m_BtnCtr.Initialize(GetComponent<RectTransform>());
            t_Obj = m_RootTrans.Find("Window_SerialCode/Base_SerialCode/Tab_List_Category/Btn_Input_SerialCode");
            m_BtnCtr.AddButton(
                TabBtnKey[(int)ETab.Input],
                t_Obj.gameObject,
                _PushButton)
                .SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);

            t_Obj = m_RootTrans.Find("Window_SerialCode/Base_SerialCode/Tab_List_Category/Btn_SerialCode_List");
            m_BtnCtr.AddButton(
                TabBtnKey[(int)ETab.Table],
                t_Obj.gameObject,
                _PushButton)
                .SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);

            // 戻るボタン
            t_Obj = m_RootTrans.Find("Btn_Back_Horizontal");
            // The back button also answers the Android back key; both paths end in CallBackKey.
            m_BtnCtr.AddButton(
                BackBtnKey,
                t_Obj.gameObject,
                _PushButton)
                .SetAndroidBackKey(() => { CallBackKey(); });

            // The screen always opens on the input tab.
            SetTabDetail(ETab.Input);
        }

        /// <summary>
        /// Each frame drives the tab and back controller, then the input screen (send button and
        /// lockout release), then the list buttons.
        /// </summary>
        private void Update()
        {
            m_BtnCtr.Update();

            InputUpdate();

            TableUpdate();
        }

        /// <summary>
        /// Shows one panel and hides the other, switching the matching tab button. Any value other
        /// than Input, including Max, selects the list view. SetTableActive only affects the
        /// empty-list notice.
        /// </summary>
        private void SetTabDetail(ETab i_Tab)
        {
            Transform t_InputTrans = m_RootTrans.Find("Window_SerialCode/Base_SerialCode/Input_SerialCode");
            Transform t_ListTrans = m_RootTrans.Find("Window_SerialCode/Base_SerialCode/SerialCode_Campaign_List");

            // ボタン
            CButton t_InputBtn = m_BtnCtr.GetButton(TabBtnKey[(int)ETab.Input]);
            CButton t_ListBtn = m_BtnCtr.GetButton(TabBtnKey[(int)ETab.Table]);

            switch (i_Tab)
            {
                case ETab.Input:
                    {
                        t_InputBtn.SetSwitch(true);
                        t_InputTrans.gameObject.SetActive(true);
                        t_ListBtn.SetSwitch(false);
                        t_ListTrans.gameObject.SetActive(false);
                        SetTableActive(false);
                        break;
                    }
                default:
                    {
                        t_InputBtn.SetSwitch(false);
                        t_InputTrans.gameObject.SetActive(false);
                        t_ListBtn.SetSwitch(true);
                        t_ListTrans.gameObject.SetActive(true);
                        SetTableActive(true);
                        break;
                    }
            }

            // m_Tab is static, so the last chosen tab outlives this component.
            m_Tab = i_Tab;
        }

        private void CallBackKey()
        {
            // Leaves for the home top screen, passing 1 as the argument.
            CHomeTop.SceneSetting(1);
        }

        /// <summary>
        /// Dispatches by key. Tab buttons switch the tab and play sound 10002; the back button
        /// leaves and plays 10001. A key matching none of the three is ignored.
        /// </summary>
        private void _PushButton(CButton i_Btn)
        {
            if (i_Btn.m_Key == TabBtnKey[(int)ETab.Input])
            {
                SetTabDetail(ETab.Input);
                CSound.PlaySE(10002);
                return;
            }
            if (i_Btn.m_Key == TabBtnKey[(int)ETab.Table])
            {
                SetTabDetail(ETab.Table);
                CSound.PlaySE(10002);
                return;
            }
            if (i_Btn.m_Key == BackBtnKey)
            {
                CallBackKey();
                CSound.PlaySE(10001);
                return;
            }
        }

        //-------------------------------------------------
        // セーブデータ
        //---------------------------------
        public enum ETab
        {
            Input,
            Table,
            Max,
        }
        // セーブする関数
        public static void SaveData()
        {
            // The failure list is stored as a string array under "input_err" and the wait flag as
            // "input_wait". LoadData reads the same keys back.
            Dictionary<string, System.Object> t_Json = new Dictionary<string, object>();

            t_Json.Add("input_err", m_InputErrorTime.ToArray());
            t_Json.Add("input_wait", m_bInputWait);

            string t_JsonString = Json.Serialize(t_Json);

            string t_FileName = SERIAL_FINE_NAME + ".savedata";
            CFile.Save(CFile.EAccessType.Persisten, t_FileName, t_JsonString);
        }
        // セーブデータ読み込み
        public static void LoadData()
        {
            // State is reset before reading, so a missing or empty file leaves no failures and no
            // lockout.
            m_InputErrorTime.Clear();
            m_bInputWait = false;

            string t_FileName = SERIAL_FINE_NAME + ".savedata";
            string t_CsvText = CFile.Load(CFile.EAccessType.Persisten, t_FileName);
            if (!String.IsNullOrEmpty(t_CsvText))
            {
                JsonNode t_JsonNode = JsonNode.Parse(t_CsvText);

                m_bInputWait = CJsonNodeCtr.GetBool(t_JsonNode, "input_wait");

                // A null result, such as when the key is absent, leaves the failure list empty.
                string[] t_Time = CJsonNodeCtr.GetStringList(t_JsonNode, "input_err");
                if (t_Time != null)
                {
                    m_InputErrorTime.AddRange(t_Time);
                }
            }
        }
        // セーブデータ削除
        public static void RemoveData()
        {
            string t_FileName = SERIAL_FINE_NAME + ".savedata";
            CFile.Remove(CFile.EAccessType.Persisten, t_FileName);
        }
        /// <summary>
        /// Records the current server time as a failure, then sets the wait flag once at least five
        /// failures fall within the past hour. Example: four failures in the last 40 minutes plus
        /// this one gives a count of 5, so input locks. If two of those four were over an hour old,
        /// the count is 3 and nothing changes.
        /// </summary>
        public static void AddInputErrorTime()
        {
            m_InputErrorTime.Add(CTime.GetDateString(CNetworkRequest.serverTime));
            if(CheckInputErrorTime() >= 5)
            {
                m_bInputWait = true;
            }
        }
        public static void InputErrorTimeClear()
        {
            m_InputErrorTime.Clear();
            m_bInputWait = false;
        }
        // 失敗時間
        public static int CheckInputErrorTime()
        {
            // The cutoff is one hour before the server time, and a failure counts only if it is
            // strictly later than that. Strings that fail to parse become DateTime.MinValue, so
            // they are never counted.
            DateTime t_CheckTime = CNetworkRequest.serverTime;
            t_CheckTime = t_CheckTime.AddHours(-1);

            int count = 0;
            foreach (string i_Time in m_InputErrorTime)
            {
                if(CTime.GetDate(i_Time, DateTime.MinValue) > t_CheckTime)
                {
                    count++;
                }
            }
            return count;
        }
        //--------------------------------------------------

        // 状態
        private static List<string> m_InputErrorTime = new List<string>();
        /// <summary>
        /// Set when the failure threshold is reached. InputCheck reads it to decide whether sending
        /// is blocked.
        /// </summary>
        private static bool m_bInputWait = false;



        //-------------------------------------------------
        //　シリアルコードの入力画面
        //-------------------------------------------------
        private const string SendBtnKey = "SendBtnKey";
        /// <summary>
        /// The allowed characters are ASCII letters, digits, '+' and '/'. The input callbacks
        /// filter typed and changed text against this set.
        /// </summary>
        private const string HankakuEisu = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789+/";
        // 使用させるテキスト
        private TMP_InputField m_InputField;
        // 使用させるテキスト
        private CInputFieldTmpCtr m_InputFieldTmpCtr;
        private Image m_InputFieldImage;
        private GameObject m_InputFieldGuide;
        private CButtonCtr m_InputBtnCtr = new CButtonCtr();
        private CButton m_SendBtn;
        private bool m_InputNg = false;

        private void InitInputField()
        {
            Transform t_Trans = null;

            /// インプットフィールドの初期化
            m_InputField = m_RootTrans.Find("Window_SerialCode/Base_SerialCode/Input_SerialCode/Base/Input_Field").gameObject.GetComponent<TMP_InputField>();
            // The two callbacks filter each added character and each whole changed value against
            // HankakuEisu. New lines are refused.
            m_InputFieldTmpCtr = new CInputFieldTmpCtr(m_InputField, "", _OnInputing, _OnInputFieldChanged);
            m_InputFieldTmpCtr.SetNewLineNg(true);
            // Stays null if the field has no "Text" child.
            m_InputFieldGuide = m_InputField.transform.Find("Text")?.gameObject;
            // クリア
            m_InputField.text = "";
            m_InputFieldImage = m_InputField.GetComponent<Image>();
            // 半角英数字に設定
            m_InputField.contentType = TMP_InputField.ContentType.Alphanumeric;

            // ボタン
            m_InputBtnCtr = new CButtonCtr();
            m_InputBtnCtr.Initialize(GetComponent<RectTransform>());
            t_Trans = m_RootTrans.Find("Window_SerialCode/Base_SerialCode/Input_SerialCode/Base/Btn_Search");
            m_SendBtn = m_InputBtnCtr.AddButton(
                SendBtnKey,
                t_Trans.gameObject,
                _InputPushButton);

            // Send starts disabled. It becomes usable only when the filtered text is exactly 16
            // characters and input is not locked.
            m_SendBtn.Interactable(false);

            // Applies a lockout restored from save data as soon as the screen opens.
            _SetInputNg(!InputCheck());
        }

        private void InputUpdate()
        {
            m_InputBtnCtr.Update();
            // 入力復帰を検知
            if (m_InputNg && InputCheck())
            {
                // Runs once the wait has expired. At that point InputCheck clears the record and
                // returns true, because an hour has passed since the last failure.
                _SetInputNg(false);
            }
        }

        //---------------------------------
        // ボタン処理
        //---------------------------------

        private bool CheckHankaku(string i_Input)
        {
            // Matches a one-character substring against the allowed set; _OnInputFieldChanged
            // calls it once per character.
            if (HankakuEisu.IndexOf(i_Input) == -1)
            {
                return false;
            }
            return true;
        }

        private bool CheckHankaku(char i_Input)
        {
            if (HankakuEisu.IndexOf(i_Input) == -1)
            {
                return false;
            }
            return true;
        }

        //---------------------------------
        // 入力チェック
        //---------------------------------
        private char _OnInputing(string i_Input, int i_CharIndex, char i_AddedChar, char i_AddChar)
        {
            // A character outside the allowed set is returned as '\0' instead of the typed one.
            if (!CheckHankaku(i_AddChar))
            {
                i_AddChar = '\0';
            }
            // 用途が特殊なら、入力文字を変更する
            return i_AddChar;
        }

        /// <summary>
        /// Rebuilds the value keeping only allowed characters, so "AB-12" becomes "AB12". It
        /// enables Send only when input is not locked and the result has exactly 16 characters.
        /// </summary>
        private string _OnInputFieldChanged(string i_Input)
        {
            var t_Array = i_Input.ToCharArray();
            string t_NewString = "";
            for (int i = 0; i < i_Input.Length; i++)
            {
                string t_Char = i_Input.Substring(i, 1);
                if (CheckHankaku(t_Char))
                {
                    t_NewString += t_Char;
                }
            }

            m_SendBtn.Interactable(!m_InputNg && t_NewString.Length == 16);

            // 半角英数字のみの文字列を返却
            return t_NewString;
        }

        // 入力停止
        private void _SetInputNg(bool i_On)
        {
            // Locking turns the field opaque black and disables editing and Send. Unlocking
            // restores white and re-enables Send only if the current text already has 16
            // characters.
            if(i_On)
            {
                m_InputNg = true;
                m_SendBtn.Interactable(false);
                m_InputFieldImage.color = new Color(0, 0, 0, 1.0f);
                m_InputField.enabled = false;
            }
            else
            {
                // 入力再開
                m_InputNg = false;
                m_SendBtn.Interactable(m_InputField.text.Length == 16);
                m_InputFieldImage.color = new Color(1, 1, 1, 1.0f);
                m_InputField.enabled = true;
            }
        }
        //---------------------------------
        // Network通信
        //---------------------------------
        private IEnumerator _NetworkCoroutine(string i_Code)
        {
            // 通信中待ち
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            // シリアルコードを送信
            CNetworkRequest.ReqApiSerialCodeReceive(i_Code);
            // Waits for any earlier request, sends the code, and waits for this request to finish
            // before reading the result.
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            // After a transport error nothing more happens here; only a completed request is
            // inspected.
            if (!CNetworkRequest.isStatusError)
            {
                // m_Status holds the "status" string from the last CSerialCodeReceive.Set. On
                // "ERROR", InputCheck decides whether this failure has brought on the lockout.
                if(CSerialCodeReceive.m_Status == "ERROR")
                {
                    // エラー
                    // 入力停止になったら告知
                    if (!InputCheck())
                    {
                        // M0025_02 is the lockout notice and comes with locking the field;
                        // M0025_03 reports an ordinary failed attempt.
                        new CDialog(CDialog.EType.OK, DSystemMessage.GetMessage("M0025_01"), DSystemMessage.GetMessage("M0025_02"));
                        _SetInputNg(true);
                    }
                    else
                    {
                        new CDialog(CDialog.EType.OK, DSystemMessage.GetMessage("M0025_01"), DSystemMessage.GetMessage("M0025_03"));
                    }
                }
                else
                {
                    // 報酬の受け取り
                    CSerialCodeReceiveDlg.SceneSetting(m_DialogCanvas.transform.Find("SafeArea/Window_Dialg_Item_Detail").GetComponent<CItemDetailWindow>());
                
                    // 入力失敗回数をリセット
                    RemoveData();
                    // Clears both the saved file and the in-memory record after a successful
                    // receive.
                    InputErrorTimeClear();
                }
            }
        }
        // 再入力チェック
        private bool InputCheck()
        {
            // 入力待機中かを調べる
            if (m_bInputWait)
            {
                // Reached only while the wait flag is set. With fewer than five stored entries the
                // lock has no basis, so the record is cleared and input is allowed.
                int t_Count = m_InputErrorTime.Count;
                if (t_Count < 5)
                {
                    RemoveData();
                    InputErrorTimeClear();
                    return true;
                }

                // 入力失敗から1時間経ったかを調べる
                DateTime t_CheckTime = CTime.GetDate(m_InputErrorTime[t_Count - 1], DateTime.MinValue);
                // The lock lasts one hour from the last stored failure. For example, a last
                // failure at 10:20 server time unlocks at 11:20 or later. An unparsable entry
                // gives MinValue plus one hour, which unlocks at once.
                t_CheckTime = t_CheckTime.AddHours(1);

                if (CNetworkRequest.serverTime >= t_CheckTime)
                {
                    RemoveData();
                    InputErrorTimeClear();
                    return true;
                }
                // 待機中
                return false;
            }
            return true;
        }

        private void _InputPushButton(CButton i_Btn)
        {
            // The lockout is checked again at press time, because it may have begun since the
            // field was last enabled. If input is locked, the notice is shown and the field is
            // locked instead of sending.
            if (i_Btn.m_Key == SendBtnKey)
            {
                // 入力ボタン
                {
                    // 入力待機中かを調べる
                    if (!InputCheck())
                    {
                        // 確認メッセージ
                        new CDialog(CDialog.EType.OK, DSystemMessage.GetMessage("M0025_01"), DSystemMessage.GetMessage("M0025_02"));
                        _SetInputNg(true);
                        return;
                    }

                    // Sends the field's current text, which has already been filtered to allowed
                    // characters.
                    StartCoroutine(_NetworkCoroutine(m_InputField.text));
                }
            }
        }

        //-------------------------------------------------
        //　シリアルコードの一覧
        //-------------------------------------------------
        private const string TableBtnKey = "TableBtnKey";
        /// <summary>
        /// One row of the list: the server-side group info, its master data, and the cloned button
        /// that shows it.
        /// </summary>
        public class CDataList
        {
            public CSerialCodeList.CGroup m_GroupInfo;
            public GameObject m_BtnObj;
            public CButton m_Button;
            public DSerialCodeGroupData m_SerialGroupData;
        }
        private List<CDataList> m_DataList = new List<CDataList>();

        private GameObject m_TableRootObj;
        private GameObject m_OriginalBtnObj;
        private CButtonCtr m_TableBtnCtr;
        private void InitTable()
        {
            m_DataList.Clear();

            m_TableRootObj = m_RootTrans.Find("Window_SerialCode/Base_SerialCode/SerialCode_Campaign_List/Scroll View/Viewport/Content").gameObject;
            m_OriginalBtnObj = m_TableRootObj.transform.Find("Btn_SerialCode_Campaign").gameObject;
            m_OriginalBtnObj.SetActive(false);
            Transform t_Obj = null;

            m_TableBtnCtr = new CButtonCtr();
            m_TableBtnCtr.Initialize(GetComponent<RectTransform>());

            // Only groups that have a master-data entry for their ID are listed; the others are
            // dropped.
            foreach (var t_SerialList in CSerialCodeList.m_GroupList)
            {
                var t_Data = DSerialCodeGroup.GetData(t_SerialList.m_ID);
                if (t_Data != null)
                {
                    CDataList t_NewData = new CDataList();
                    t_NewData.m_GroupInfo = t_SerialList;
                    t_NewData.m_SerialGroupData = t_Data;
                    m_DataList.Add(t_NewData);
                }
            }
            // 表示優先順位から並び変え
            m_DataList.Sort((a,b) =>
            {
                long t_A = 0;
                long t_B = 0;
                // Display priority is shifted left by 8 so it outweighs the tie-break of 1, and
                // lower priority values sort first. With equal priority, the row with the smaller
                // index gets the +1 and sorts later. Example: priority 2 with index 5 against
                // priority 2 with index 3 gives 512 against 513, so index 5 comes first.
                t_A += (long)a.m_SerialGroupData.m_iDispPriority << 8;
                t_B += (long)b.m_SerialGroupData.m_iDispPriority << 8;
                if (a.m_SerialGroupData.m_iIndex > b.m_SerialGroupData.m_iIndex)
                {
                    t_B += 1 << 0;
                }
                else if (b.m_SerialGroupData.m_iIndex > a.m_SerialGroupData.m_iIndex)
                {
                    t_A += 1 << 0;
                }
                // ソート時は Int なので size overflow する可能性があるため 1 つ挟む
                int t_Result = 0;
                if (t_A > t_B)
                {
                    t_Result = 1;
                }
                if (t_A < t_B)
                {
                    t_Result = -1;
                }
                return t_Result;
            }
            );

            // 並び変え後のリストを見てボタンを表示する
            foreach (var t_Data in m_DataList)
            {
                // ボタン全体
                t_Data.m_BtnObj = CGameObjCtr.Clone(m_OriginalBtnObj, m_TableRootObj.transform);
                // Clones the hidden template under the scroll content once per row, in sorted
                // order. The title is written to both the active label and the normal label.
                t_Data.m_BtnObj.SetActive(true);
                t_Obj = t_Data.m_BtnObj.transform.Find("Btn_Active/Base_Active/Text_Active");
                t_Obj.GetComponent<TextMeshProUGUI>().text = t_Data.m_SerialGroupData.m_sTitle;
                t_Obj = t_Data.m_BtnObj.transform.Find("Btn_Normal/Base_Normal/Text_Normal");
                t_Obj.GetComponent<TextMeshProUGUI>().text = t_Data.m_SerialGroupData.m_sTitle;
                // Every row shares TableBtnKey; rows are told apart by the CDataList attached as
                // the parameter object.
                t_Data.m_Button = m_TableBtnCtr.AddButton(TableBtnKey, t_Data.m_BtnObj, _TablePushButton);
                t_Data.m_Button.SetParamObject(t_Data);
            }
        }

        private void TableUpdate()
        {
            m_TableBtnCtr.Update();
        }
        
        //---------------------------------
        // ボタン処理
        //---------------------------------
        // シリアルコードが一つもなかったら、なしの表示を切り替える
        private void SetTableActive(bool i_Sw)
        {
            // The "no serial code" notice is toggled only when the list is empty; with any rows it
            // is left as it is.
            if (m_DataList.Count == 0)
            {
                m_RootTrans.Find("Window_SerialCode/Base_SerialCode/No_SerialCode").gameObject.SetActive(i_Sw);
            }
        }

        /// <summary>
        /// Recovers the row from the button's parameter object and opens the reward list for that
        /// group, passing the item detail window found under the dialog canvas.
        /// </summary>
        private void _TablePushButton(CButton i_Btn)
        {
            // 選択されたシリアルコードの報酬一覧
            CDataList t_Data = (CDataList)i_Btn.GetParamObject();
            var t_ItemDetail = m_DialogCanvas.transform.Find("SafeArea/Window_Dialg_Item_Detail").GetComponent<CItemDetailWindow>();
            CSerialCodeRewardList.SceneSetting(t_Data.m_GroupInfo, t_ItemDetail);
            
        }
    }
}
