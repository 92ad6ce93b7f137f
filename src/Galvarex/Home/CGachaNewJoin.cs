/*
 * Plays the join event for a newly obtained character. Create makes an empty GameObject named
 * after the character id, puts it under the given root when one is passed, attaches this component
 * and passes the id and priority to Init, which asks CAdv to set up the joining scene. Callers
 * then poll IsEnd to learn when playback has finished.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Obdanor;
using Obdanor.Feature;
using SelbeDex;
using Galvarex.Battle;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using Galvarex.Adv;
using Debug = UnityEngine.Debug;

namespace Galvarex.Home
{
    /// <summary>
    /// ガチャ新規獲得シーン
    /// </summary>
    public class CGachaNewJoin : MonoBehaviour
    {
		/// <summary>
		/// 新規獲得演出生成処理
		/// </summary>
		public static void Create(Transform root,string chr_id, int priority = 0 )
		{
            var parent = new GameObject("CGachaNewJoin[" + chr_id + "]");
            if( root != null )
            {
                parent.transform.SetParent(root);
            }
            var instance       = parent.AddComponent<CGachaNewJoin>();
			instance.Init( chr_id, priority );
			return;
		}

		/// <summary>
		/// イベント再生が終了しているか
		/// </summary>
		public static bool IsEnd()
        {
            // Only asks whether CAdv is playing anything, so it also returns true before any event
            // has started.
            return CAdv.IsPlaying() == false;
        }

		private void Init(string chr_id, int priority )
		{
			DCharacterSetting.GetData(DCharacter.GetData(chr_id).m_sCharaSetID[0]);
            //状況説明イベント
            CAdv.SceneSettingCharaJoining(priority, chr_id, null);
		}

    }
}
