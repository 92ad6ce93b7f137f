/*
 * Plain data holder for one scene: its name, its CScene.Type, a CScene.DeleteCallBack for deletion
 * and the AsyncOperation of its asynchronous work.
 */
using System;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelbeDex
{
    //CSceneData : シーンの情報
    public class CSceneData
    {
        public string                           m_Name;             // シーン名
        public CScene.Type                 m_Type;             // シーン種別
        public CScene.DeleteCallBack       m_DelCallBack;      // 削除時コールバック
        public AsyncOperation                   m_AsyncOperation;   //非同期情報
    }
} //SelbeDex
