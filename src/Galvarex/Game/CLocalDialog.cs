/*
 * Wraps an existing dialog object and its button objects, turning a press on any button into a
 * callback that carries that button's position in the array. The owner must call Update each frame
 * so the button controller processes input.
 */
using SelbeDex;
using System;
using Obdanor.Feature;
using UnityEngine;

namespace Galvarex.Game
{
    public class CLocalDialog
    {
        GameObject i_DialogObj;
        CButtonCtr m_BtnCtr;
        Action<int> m_BtnPushCallBack;

        /// <summary>コンストラクタ</summary>
        public CLocalDialog(GameObject i_Object, GameObject[] i_BtnObj, Action<int> i_BtnPushCallBack)
        {
            i_DialogObj = i_Object;
            //Check
            if (!i_DialogObj.activeSelf)
                i_DialogObj.SetActive(true);

            //Buttons initialize
            m_BtnCtr = new CButtonCtr();
            m_BtnCtr.Initialize(CGameObjCtr.GetParentCanvasRectTransform(i_Object, true));
            if (i_BtnObj != null)
            {
                for (int Cnt = 0; Cnt < i_BtnObj.Length; Cnt++)
                {
                    CButton Btn = m_BtnCtr.AddButton($"btn{Cnt}", i_BtnObj[Cnt], _PushButton);
                    // The array index becomes the button's parameter, so the first button reports
                    // 0, the second 1, and so on.
                    Btn.SetParamInt(Cnt);
                }
            }

            // コールバック登録
            this.m_BtnPushCallBack = i_BtnPushCallBack;
        }

        /// <summary> 更新 </summary>
        public void Update()
        {
            m_BtnCtr.Update();
        }

        void _PushButton(CButton i_Btn)
        {
            int Num = i_Btn.GetParamInt();
            // コールバックが設定してあれば呼出し
            m_BtnPushCallBack?.Invoke(Num);
        }
    }
}
