/*
 * A yes/no dialog whose prefab is picked by idx, and which stores the player's answer in mResult
 * for a waiting coroutine. Open loads "Window_Dialg_Cooperation_{idx}.prefab" (idx 2 gives
 * ..._2.prefab) and attaches this component. Start registers Cancel and OK, with the back key
 * mapped to Cancel, plays the in animation and moves mSequence from Setup to Idle. The first
 * button handled sets mResult, moves to Out and plays the out animation. Exec waits for that, for
 * the animation and for a non-None result, then hides the window; the caller reads mResult and
 * calls Destroy.
 */
using System.Collections;
using UnityEngine;
using Galvarex.Game;

namespace Galvarex.Home
{
    public class CConfirmRegisterDevice : MonoBehaviour
    {
		public enum Result
		{
			None,		// なし.未確定は値を入れないのでnull判定はしない.
			Ok,			// Yes.
			Cancel,		// No.
		}
		/// <summary>
		/// シーケンス.
		/// </summary>
		private enum Sequence
		{
			Setup,		// 表示前セットアップ.
			Idle,		// 入力待ち.
			Out,		// 終了中.
		}

		/// <summary>
		/// Public so the caller can read it after Exec finishes; stays None until a button is
		/// handled.
		/// </summary>
		public Result mResult;
		private Obdanor.Feature.CButtonCtr mButtonControl;
		private SelbeDex.CAnimation mAnimation;
		/// <summary>
		/// Setup until Start ends, Idle while input is accepted, Out after the first choice.
		/// </summary>
		private Sequence mSequence;

        public static CConfirmRegisterDevice Open(Transform root, int idx)
        {
            var src = SelbeDex.CResource.LoadPrefab(string.Format("Window_Dialg_Cooperation_{0}.prefab", idx), "Window_Dialg_Cooperation", root, SelbeDex.UtDefine.EAssetBundleType.UI_Title);
            var window = src.AddComponent<CConfirmRegisterDevice>();
			window.Init(idx);
			return window;
        }

		private void Init( int type )
		{
		}

        private void Start()
        {
			mSequence = Sequence.Setup;
			mResult = Result.None;
            var window = transform.Find("window");

            // ボタン登録
			mButtonControl = new Obdanor.Feature.CButtonCtr();
            mButtonControl.Initialize(GetComponentInParent<Canvas>().transform as RectTransform);
            mButtonControl.AddButton("cancel", window.Find("Btn/button_cancel").gameObject, _OnCancel).SetAndroidBackKey( () => { _OnCancel(null); } );
            mButtonControl.AddButton("ok", window.Find("Btn/button_ok").gameObject, _OnOk);

			mAnimation = new SelbeDex.CAnimation(GetComponent<Animator>());
			mAnimation.SetInOut("com_window_submenu_in", "com_window_submenu_out");
			mAnimation.PlayIn();
			mSequence = Sequence.Idle;
        }

        private void Update()
        {
            mButtonControl.Update();
        }

        private void _OnOk(Obdanor.Feature.CButton b)
        {
			// Only Idle accepts input, so presses before Start finishes or after a first choice
			// are ignored.
			if( mSequence != Sequence.Idle )
			{
				return;
			}
			CSound.PlaySE(10000, false);
			mResult = Result.Ok;
			mSequence = Sequence.Out;
            mAnimation.PlayOut();
        }

        private void _OnCancel(Obdanor.Feature.CButton b)
        {
			if( mSequence != Sequence.Idle )
			{
				return;
			}
			CSound.PlaySE(10001, false);
			mResult = Result.Cancel;
			mSequence = Sequence.Out;
			mAnimation.PlayOut();
        }

		/// <summary>
		/// 終了する.
		/// </summary>
		public IEnumerator Exec()
		{
			// 入力待ち.
			yield return new WaitUntil( () => mSequence != Sequence.Idle );
			// 終了アニメ待ち.
			yield return new WaitWhile( () => mAnimation.IsPlaying() );
			// 返答待ち.
			yield return new WaitWhile( () => mResult == Result.None );
			// 1フレーム待つ.
			yield return null;
			// 待ち.
			yield return new WaitWhile( () => mAnimation.IsPlaying() );
			// Hides without destroying, so mResult is still readable.
			gameObject.SetActive(false);
		}
		
		/// <summary>
		/// 破棄する.
		/// </summary>
		public void Destroy()
		{
			Object.Destroy( gameObject );
		}
	}
}
