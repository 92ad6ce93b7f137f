/*
 * Shows a one-button completion window and lets a caller's coroutine wait until the player
 * dismisses it. Open and OpenComplete differ only in the prefab they load under root; each
 * attaches this component, and Unity then runs Start, which wires the OK button and plays the in
 * animation. Exec waits until _OnOk clears mIsRunning, then waits for the out animation and hides
 * the object. Destroy is a separate call that removes it.
 */
using System.Collections;
using UnityEngine;
using Galvarex.Game;

namespace Galvarex.Home
{
    public class CConfirmFinalNotice : MonoBehaviour
    {
        /// <summary>
        /// Starts true so Exec blocks, and only _OnOk sets it false, once.
        /// </summary>
        private bool mIsRunning = true;
        private Obdanor.Feature.CButtonCtr mButtonControl;
        private SelbeDex.CAnimation mAnimation;
        private Obdanor.Feature.CButton mRegisterButton;

        public static CConfirmFinalNotice Open(Transform root)
        {
            var src = SelbeDex.CResource.LoadPrefab("Window_CoopPassword_Complete.prefab", "Window_CoopPassword_Complete", root, SelbeDex.UtDefine.EAssetBundleType.UI_Title);
            return src.AddComponent<CConfirmFinalNotice>();
        }

        public static CConfirmFinalNotice OpenComplete(Transform root)
        {
            var src = SelbeDex.CResource.LoadPrefab("Window_Cooperation_Complete.prefab", "Window_Cooperation_Complete", root, SelbeDex.UtDefine.EAssetBundleType.UI_Title);
            return src.AddComponent<CConfirmFinalNotice>();
        }

        private void Start()
        {
            mIsRunning = true;

            var window = transform.Find("window");
            mButtonControl = new Obdanor.Feature.CButtonCtr();
            // A Canvas must exist among the parents, or GetComponentInParent returns null and
            // .transform throws.
            mButtonControl.Initialize(GetComponentInParent<Canvas>().transform as RectTransform);
            // The Android back key runs the same handler as OK.
            mButtonControl.AddButton("ok", window.Find("Btn/button_ok").gameObject, _OnOk).SetAndroidBackKey(() => { _OnOk(null); });

            mAnimation = new SelbeDex.CAnimation(GetComponent<Animator>());
            mAnimation.SetInOut("com_window_submenu_in", "com_window_submenu_out");
            mAnimation.PlayIn();
        }

        private void Update()
        {
            mButtonControl.Update();
        }

        /// <summary>
        /// 破棄する
        /// </summary>
        public void Destroy()
        {
            Object.Destroy(gameObject);
        }

        private void _OnOk(Obdanor.Feature.CButton button)
        {
            // Later taps or back-key presses do nothing, so the sound and out animation start only
            // once.
            if( mIsRunning == false )
            {
                return;
            }
            CSound.PlaySE( 10000, false );
            mAnimation.PlayOut();
            mIsRunning = false;
        }

        public IEnumerator Exec()
        {
            // 終了を待つ
            yield return new WaitWhile(() => { return mIsRunning; });
            // One frame passes after PlayOut before IsPlaying is polled.
            yield return null;
            // アニメ終了を待つ
            yield return new WaitWhile(() => { return 	mAnimation.IsPlaying(); });
            // Only hidden; the caller still calls Destroy to free it.
            gameObject.SetActive(false);
        }
    }
}
