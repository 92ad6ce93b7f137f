/*
 * Keeps the fragment auto-sell choice as three rarity bits and provides the dialog that edits it.
 * The committed value lives in the static mCurrent, which GetRequestParameter turns into request
 * data and CGachaConfirmPopup reads for its button label. Open loads the prefab, attaches this
 * component and sets the close callback. Start then loads the saved file into both mSettings and
 * mCurrent and wires three rarity toggles plus cancel, reset and ok. Toggles and reset only change
 * the working copy mSettings. Ok copies it into mCurrent, cancel copies mCurrent back, and once
 * the out animation ends Update saves, calls the callback and destroys the dialog.
 */
namespace Galvarex.Home
{
    using Galvarex.Game;
    using System;
    using System.Collections.Generic;
    using Obdanor.Feature;
    using SelbeDex;
    using UnityEngine;

    public class CAutoSellSetting : MonoBehaviour
    {
        /// <summary>
        /// JSON shape written by SaveSettings and read by both loaders; target holds the Target
        /// bits as a plain int.
        /// </summary>
        [System.Serializable]
        public class SaveData
        {
            public int target = 0;
        }
        public enum Sequence
        {
            Open,
            Close,
        }
        /// <summary>
        /// Each rarity is one bit. _SetupButtons maps button index i to bit 1 &lt;&lt; i, so the
        /// bit order must match the order in which Start adds the toggles.
        /// </summary>
        [Flags]
        public enum Target
        {
            Empty = 0x0,
            Rarity1 = 0x1,
            Rarity2 = 0x2,
            Rarity3 = 0x4,
        }

        /// <summary>
        /// Committed selection shared statically across instances. Reset, LoadSettingsExt,
        /// LoadSettings and _OnDecide write it; GetRequestParameter and the confirm popup read it.
        /// </summary>
        public static Target mCurrent;
        private CButtonCtr mButtonControl;
        private CAnimation mAnimation;
        private List<CButton> mFragmentButtonGroup;
        /// <summary>
        /// Working copy edited while the dialog is open; it reaches mCurrent only through
        /// _OnDecide.
        /// </summary>
        private Target mSettings;
        /// <summary>
        /// Called from Update after the out animation, once the settings are saved.
        /// </summary>
        private Action mOnClose;
        public Sequence mSequence;

        /// <summary>
        /// リクエストパラメーターを取得
        /// </summary>
        public static List<Dictionary<string, object>> GetRequestParameter(CGachaButton button)
        {
            // The result is empty unless the purchase uses Fp and at least one bit is set;
            // otherwise it holds exactly one fragment entry.
            List<Dictionary<string, object>> autoSell = new List<Dictionary<string, object>>();
            //フラグメント固有のみ設定できる。
            if (button.mCurrencyType == CGachaButton.Currency.Fp)
            {
                if (mCurrent != CAutoSellSetting.Target.Empty)
                {
                    Dictionary<string, object> temp = new Dictionary<string, object>();
                    temp["type"] = "fragment";
                    List<string> rarityList = new List<string>();
                    // Codes are added in bit order. For example, mCurrent = Rarity1 | Rarity3
                    // (value 5) gives the first and third codes and skips the second.
                    if ((mCurrent & CAutoSellSetting.Target.Rarity1) > 0)
                    {
                        rarityList.Add("r_1001");
                    }
                    if ((mCurrent & CAutoSellSetting.Target.Rarity2) > 0)
                    {
                        rarityList.Add("r_2001");
                    }
                    if ((mCurrent & CAutoSellSetting.Target.Rarity3) > 0)
                    {
                        rarityList.Add("r_3001");
                    }
                    // Stored as a string array, not as the list itself.
                    temp["rarity"] = rarityList.ToArray();
                    autoSell.Add(temp);
                }
            }
            return autoSell;
        }

        /// <summary>
        /// リセットします。
        /// </summary>
        public static void Reset()
        {
            // Clears only the in-memory value. The save file is untouched, so a later
            // LoadSettingsExt or an opened dialog brings the saved bits back.
            mCurrent = Target.Empty;
        }

        /// <summary>
        /// 設定画面を表示します。
        /// </summary>
        public static void Open(Transform root, Action onClose = null)
        {
            // SetCallback runs in the same call as AddComponent, so mOnClose is set before Start
            // and Update run.
            GameObject prefab = CResource.LoadPrefab("Window_Dialog_Gacha_Auto_Sell.prefab", "autoSell", root, UtDefine.EAssetBundleType.UI_Gacha);
            CAutoSellSetting setting = prefab.AddComponent<CAutoSellSetting>();
            setting.SetCallback(onClose);
        }
        public void SetCallback(Action onClose)
        {
            mOnClose = onClose;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Start()
        {
            // Runs first so that _SetupButtons below shows the saved state. It also resyncs
            // mCurrent to the file.
            LoadSettings();
            mButtonControl = new CButtonCtr();
            mButtonControl.Initialize(gameObject.GetComponentInParent<Canvas>().transform as RectTransform);
            mAnimation = new CAnimation(GetComponent<Animator>());
            mAnimation.SetInOut("com_window_dialog_act_in", "com_window_dialog_act_out");
            mFragmentButtonGroup = new List<CButton>();
            // Added in Rarity1, Rarity2, Rarity3 order to match the bit mapping in _SetupButtons.
            // SetParamInt stores the bit that _OnRarity toggles.
            CButton button = mButtonControl.AddButton("Rare1", transform.Find("window/Content_Filter/Btn_Rality/Btn_Rare1").gameObject,
                                                (btn) =>
                                                {
                                                    _OnRarity(btn);
                                                });
            button.SetAnimeForm(CButton.EAnimeForm.Switch);
            button.SetParamInt((int)Target.Rarity1);
            mFragmentButtonGroup.Add(button);
            button = mButtonControl.AddButton("Rare2", transform.Find("window/Content_Filter/Btn_Rality/Btn_Rare2").gameObject,
                                                (btn) =>
                                                {
                                                    _OnRarity(btn);
                                                });
            button.SetAnimeForm(CButton.EAnimeForm.Switch);
            button.SetParamInt((int)Target.Rarity2);
            mFragmentButtonGroup.Add(button);
            button = mButtonControl.AddButton("Rare3", transform.Find("window/Content_Filter/Btn_Rality/Btn_Rare3").gameObject,
                                                (btn) =>
                                                {
                                                    _OnRarity(btn);
                                                });
            button.SetAnimeForm(CButton.EAnimeForm.Switch);
            button.SetParamInt((int)Target.Rarity3);
            mFragmentButtonGroup.Add(button);
            // Called only after all three toggles are in the list, so every one gets its initial
            // switch state.
            _SetupButtons();
            mButtonControl.AddButton("cancel", transform.Find("window/Btn_Decide/Btn_Cancel").gameObject,
                                (btn) =>
                                {
                                    _OnCancel(btn);
                                });
            mButtonControl.AddButton("reset", transform.Find("window/Btn_Decide/Btn_All_Cancel").gameObject,
                                (btn) =>
                                {
                                    _OnReset(btn);
                                });
            mButtonControl.AddButton("ok", transform.Find("window/Btn_Decide/Btn_Ok").gameObject,
                                (btn) =>
                                {
                                    _OnDecide(btn);
                                });
            mSequence = Sequence.Open;
        }

        private void Update()
        {
            mButtonControl.Update();
            switch (mSequence)
            {
                case Sequence.Close:
                    // Waits for the out animation started by ok or cancel. Saving mSettings is
                    // correct in both cases because each path has already made mSettings equal
                    // mCurrent. The callback runs before Destroy, so listeners see the updated
                    // mCurrent.
                    if (!mAnimation.IsPlaying())
                    {
                        SaveSettings();
                        if (mOnClose != null)
                        {
                            mOnClose();
                        }
                        Destroy(this.gameObject);
                    }
                    break;
            }
        }

        /// <summary>
        /// レアリティボタンが押されたら
        /// </summary>
        private void _OnRarity(CButton btn)
        {
            // Presses are ignored once closing has begun, so nothing changes during the out
            // animation.
            if (mSequence != Sequence.Open)
            {
                return;
            }
            CSound.PlaySE(CSnddef.SE_SELECT);
            CAutoSellSetting.Target target = (CAutoSellSetting.Target)btn.GetParamInt();
            // XOR flips only the pressed bit. For example, with mSettings = 1, pressing Rare2 (2)
            // gives 3, and pressing Rare1 again then gives 2.
            mSettings = (mSettings ^ target);
            _SetupButtons();
        }

        /// <summary>
        /// ボタンがおされたら
        /// </summary>
        private void _OnCancel(CButton btn)
        {
            if (mSequence != Sequence.Open)
            {
                return;
            }
            CSound.PlaySE(CSnddef.SE_CANCEL);
            // Discards edits by restoring the committed value, so the save in Update writes the
            // value unchanged.
            mSettings = mCurrent;
            _SetupButtons();
            mAnimation.PlayOut();
            mSequence = Sequence.Close;
        }

        /// <summary>
        /// ボタンがおされたら
        /// </summary>
        private void _OnDecide(CButton btn)
        {
            if (mSequence != Sequence.Open)
            {
                return;
            }
            CSound.PlaySE(CSnddef.SE_OK);
            mCurrent = mSettings;
            _SetupButtons();
            mAnimation.PlayOut();
            mSequence = Sequence.Close;
        }

        /// <summary>
        /// リセットボタン
        /// </summary>
        private void _OnReset(CButton btn)
        {
            if (mSequence != Sequence.Open)
            {
                return;
            }
            CSound.PlaySE(CSnddef.SE_SELECT);
            // Clears only the working copy. Nothing is committed until ok, and cancel restores the
            // previous selection.
            mSettings = Target.Empty;
            _SetupButtons();
        }

        /// <summary>
        /// ボタンのアニメを初期化します。
        /// </summary>
        private void _SetupButtons()
        {
            for (int i = 0; i < mFragmentButtonGroup.Count; i++)
            {
                // i = 0, 1, 2 gives Rarity1, Rarity2, Rarity3. A button count beyond three would
                // test bits that no Target defines.
                CAutoSellSetting.Target target = (CAutoSellSetting.Target)(1 << i);
                mFragmentButtonGroup[i].SetSwitch((target & mSettings) != 0);
            }
        }

        /// <summary>
        /// セーブ
        /// </summary>
        private void SaveSettings()
        {
            SaveData saveData = new SaveData();
            saveData.target = (int)mSettings;
            string json = JsonUtility.ToJson(saveData);
            // Same path that both loaders read.
            CFile.Save(CFile.EAccessType.Persisten, CGameDefine.SAVE_DATA_DIRECTORY + "/FragmentAutoSell.savedata", json, true);
        }

        /// <summary>
        /// ロードします。
        /// </summary>
        public static void LoadSettingsExt()
        {
            // Sets only the static mCurrent, for callers that have no dialog instance, such as
            // CGachaConfirmPopup.Open. A null or empty file yields Empty.
            string json = CFile.Load(CFile.EAccessType.Persisten, CGameDefine.SAVE_DATA_DIRECTORY + "/FragmentAutoSell.savedata");
            if (string.IsNullOrEmpty(json))
            {
                mCurrent = CAutoSellSetting.Target.Empty;
            }
            else
            {
                SaveData setting = JsonUtility.FromJson<CAutoSellSetting.SaveData>(json);
                mCurrent = (CAutoSellSetting.Target)setting.target;
            }
        }

        /// <summary>
        /// ロードします
        /// </summary>
        private void LoadSettings()
        {
            // Same read as LoadSettingsExt, but it fills the working copy and then copies it into
            // mCurrent so both start equal.
            string json = CFile.Load(CFile.EAccessType.Persisten, CGameDefine.SAVE_DATA_DIRECTORY + "/FragmentAutoSell.savedata");
            if (string.IsNullOrEmpty(json))
            {
                mSettings = Target.Empty;
            }
            else
            {
                SaveData setting = JsonUtility.FromJson<CAutoSellSetting.SaveData>(json);
                mSettings = (Target)setting.target;
            }
            mCurrent = mSettings;
        }
    }
}
