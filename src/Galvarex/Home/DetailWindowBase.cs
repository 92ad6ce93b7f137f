/*
 * A base for pop-up windows that play an in animation when opened and an out animation when
 * closed. Awake builds the animation wrapper and a button controller bound to the parent canvas,
 * then calls the virtual Init, where subclasses register their close buttons. Update runs the
 * buttons only while idle. After _OnClose it waits for the out animation to stop, then deactivates
 * the window and calls OnEnd. The two subclasses fill texts from a skill or a fragment record in
 * Open, activate themselves and play the in animation.
 */
using Galvarex.Game;
using Obdanor.Feature;
using SelbeDex;
using UnityEngine;

namespace Galvarex.Home
{
    public class DetailWindowBase : MonoBehaviour
    {
        protected CAnimation mAnimation;
        protected CButtonCtr mButtonControl;
        protected Sequence mSequence = Sequence.Idle;

        /// <summary>
        /// Unity runs Awake on first activation. When the component is added to an inactive object,
        /// this runs inside the first Open's SetActive(true), before Open uses mAnimation.
        /// </summary>
        void Awake()
        {
            mAnimation = new CAnimation(GetComponent<Animator>());
            mAnimation.SetInOut("com_window_dialog_act_in", "com_window_dialog_act_out");

            mButtonControl = new CButtonCtr();
            mButtonControl.Initialize(gameObject.GetComponentInParent<Canvas>().transform as RectTransform);

            Init();
        }

        void Update()
        {
            switch (mSequence)
            {
                // Buttons are not updated during the out animation, so presses made while closing
                // are not handled.
                case Sequence.Idle:
                    mButtonControl.Update();
                    break;
                case Sequence.Out:
                    if (mAnimation.IsPlaying() == false)
                    {
                        // The window is hidden and set back to Idle before OnEnd runs, so a
                        // subclass's OnEnd sees the window already closed.
                        gameObject.SetActive(false);
                        mSequence = Sequence.Idle;
                        OnEnd();
                    }
                    break;
            }
        }

        /// <summary>
        /// Plays SE_OPEN unless enableSe is false, then starts the out animation that Update waits
        /// on.
        /// </summary>
        protected void _OnClose(bool enableSe = true)
        {
            if (enableSe)
            {
                Game.CSound.PlaySE(CSnddef.SE_OPEN);
            }
            mAnimation.PlayOut();
            mSequence = Sequence.Out;
        }

        public virtual void Init() { }
        public virtual void OnEnd() { }

        protected enum Sequence
        {
            Idle,
            Out,
        }
    }

    public class HeroFragmentSkillDetailWindow : DetailWindowBase
    {
        public override void Init()
        {
            mButtonControl.AddButton("close", transform.Find("window/button_close").gameObject, (_) => _OnClose());
        }

        public void Open(Galvarex.MD.ISkillUISupport skill)
        {
            gameObject.SetActive(true);

            transform.Find("window/Text_Item_Details").gameObject.GetComponent<TMPro.TMP_Text>().text = skill.Info;
            transform.Find("window/Text_Title").gameObject.GetComponent<TMPro.TMP_Text>().text = skill.Name;
            Transform window = transform.Find("window");
            for (int i = 0; i < window.childCount; ++i)
            {
                Transform child = window.GetChild(i);
                // Only the first child whose name starts with "Icon_" gets the skill icon; the
                // loop stops there.
                if (child.name.StartsWith("Icon_"))
                {
                    CIconUtility.ChangeSkillIcon(child, skill, true, 208, false);
                    break;
                }
            }
            transform.Find("window/Charge_Cool_Time_Base/Text_ChargeTime/Text_ChargeTime_Num").gameObject.GetComponent<TMPro.TMP_Text>().text =
                $"{skill.ChargeTime}";
            transform.Find("window/Charge_Cool_Time_Base/Text_CoolTime/Text_CoolTime_Num").gameObject.GetComponent<TMPro.TMP_Text>().text =
                $"{skill.CoolTime}";

            // Setting Idle here means reopening during the out animation cancels the pending
            // deactivate in Update.
            mSequence = Sequence.Idle;
            mAnimation.PlayIn();
        }
    }

    public class HeroFragmentDetailWindow : DetailWindowBase
    {
        public override void Init()
        {
            mButtonControl.AddButton("close", transform.Find("window/button_close").gameObject, (_) => _OnClose());
        }

        public void Open(Galvarex.MD.DHeroFragmentData fragm)
        {
            gameObject.SetActive(true);

            transform.Find("window/Text_Title").gameObject.GetComponent<TMPro.TMP_Text>().text = fragm.m_sName;
            transform.Find("window/Scroll View/Viewport/Content/Text_Item_Details").gameObject.GetComponent<TMPro.TMP_Text>().text = fragm.m_sWorldInfo;

            // Same reset as the skill window: a reopen while closing keeps the window shown.
            mSequence = Sequence.Idle;
            mAnimation.PlayIn();
        }
    }
}
