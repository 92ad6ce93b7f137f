/*
 * A month and day picker dialog. Init binds the button controller to a canvas and finds the two
 * dropdowns. Open shows the dialog with a given date, and Update rebuilds the day choices whenever
 * the selected month changes. The cancel and change buttons both hide the object and set the close
 * flag, but only change sets the changed flag, so a caller polls IsClose, then IsChanged, then
 * reads GetMonth and GetDay. Init must run before Open, because Open writes to the dropdowns that
 * Init looks up.
 */
using Obdanor.Feature;
using SelbeDex;
using System;
using System.Collections.Generic;
using UnityEngine;

using Galvarex.Game;

namespace Galvarex.Home
{
    public class CBirthdayInput : MonoBehaviour
    {
        //----------骨格----------//
        //ボタンコントローラ
        CButtonCtr m_BtnCtr = new CButtonCtr();

        //ボタンのキー値
        string m_strCancelBtn = "button_cancel";
        string m_strChangeBtn = "button_change";

        //各月の最大の日
        List<int> m_lstDays = new List<int> { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

        //プルダウンメニューオブジェクト
        TMPro.TMP_Dropdown m_tmpDropdownMonth;
        TMPro.TMP_Dropdown m_tmpDropdownDay;

        //選択中の月
        int m_MonthOld;

        //戻る判定
        bool m_bClose;

        //変更判定
        bool m_bChanged;



        //----------関数----------//
        //パブリック関数

        //月ゲッター
        public int GetMonth() { return (m_tmpDropdownMonth.value + 1); }

        //日ゲッター
        public int GetDay() { return (m_tmpDropdownDay.value + 1); }


        //戻る判定ゲッター
        public bool IsClose() { return m_bClose; }


        //変更判定ゲッター
        public bool IsChanged() { return m_bChanged; }


        //初期化
        public void Init(Transform canvas)
        {
            //ボタンコントローラ初期化
            m_BtnCtr.Initialize(canvas.gameObject.GetComponent<RectTransform>());

            //オブジェクト
            m_tmpDropdownMonth = transform.Find("window/Dropdown_Month").gameObject.GetComponent<TMPro.TMP_Dropdown>();
            m_tmpDropdownDay = transform.Find("window/Dropdown_Day").gameObject.GetComponent<TMPro.TMP_Dropdown>();
        }


        //開始
        public void Open(DateTime date)
        {
            gameObject.SetActive(true);

            //初期化
            m_bClose = false;
            m_bChanged = false;

            //月日をプルダウンメニューにセットする
            m_tmpDropdownMonth.value = (date.Month - 1);
            // SetDays runs after the month is set and before the day, so the day options match the
            // month. For 31 March the month value becomes 2, 31 options are built, then index 30
            // is selected.
            SetDays();
            m_tmpDropdownDay.value = (date.Day - 1);
            // Recording the month here keeps the next Update from building the day list a second
            // time.
            m_MonthOld = m_tmpDropdownMonth.value;

            //SE
            CSound.PlaySE(CSnddef.SE_OPEN);
        }



        //プライベート関数
        void Start()
        {
            //ボタン登録
            m_BtnCtr.AddButton(m_strCancelBtn, transform.Find("window/Btn/button_cancel").gameObject, _PushButton);
            m_BtnCtr.AddButton(m_strChangeBtn, transform.Find("window/Btn/button_change").gameObject, _PushButton);
        }


        void Update()
        {
            //選択中の月が変わったら日の選択肢も変える
            if (m_MonthOld != m_tmpDropdownMonth.value)
            {
                // Switching from January to February shrinks the option list from 31 entries to
                // 29.
                SetDays();
                m_MonthOld = m_tmpDropdownMonth.value;
            }

            //ボタンコントローラ更新
            m_BtnCtr.Update();
        }


        //ボタン押下時処理
        void _PushButton(CButton i_Btn)
        {
            //ボタン別
            switch (i_Btn.m_Key)
            {
                // Both cases hide the dialog; a caller tells them apart only through IsChanged.
                case "button_cancel":
                    CSound.PlaySE(CSnddef.SE_CLOSE);
                    m_bClose = true;
                    gameObject.SetActive(false);
                    break;

                case "button_change":
                    CSound.PlaySE(CSnddef.SE_OPEN);
                    m_bClose = true;
                    m_bChanged = true;
                    gameObject.SetActive(false);
                    break;
            }
        }


        //月に応じて新規に日を追加
        void SetDays()
        {
            //新規の最大値にする
            int Max = m_lstDays[m_tmpDropdownMonth.value];

            //リストの作成
            List<TMPro.TMP_Dropdown.OptionData> lstData = new List<TMPro.TMP_Dropdown.OptionData>();

            //選択肢追加
            for (int i = 0; i < Max; i++)
            {
                // Labels are 1-based ("1" to "31"), matching the +1 that GetDay adds to the
                // zero-based index.
                lstData.Add(new TMPro.TMP_Dropdown.OptionData((1 + i).ToString()));
            }

            //プルダウンメニューにセット
            m_tmpDropdownDay.ClearOptions();
            m_tmpDropdownDay.options = lstData;
        }


    }
}
