/*
 * Drives the battle info panel: the option and speed buttons, the enemy name, the wave and turn
 * counters, the treasure-box drop count and the sphere count. Start looks up child transforms by
 * fixed path and registers both buttons with a CButtonCtr, which Update ticks each frame. It then
 * seeds every readout from CBattle.m_Instance, restoring saved progress when the battle is a
 * continued one. The count setters either write a number straight into both the Number and
 * Eff_Number texts or run a count-up coroutine from the displayed value to the target. The
 * displayed text is itself the running state, so later calls read back what earlier ones wrote.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;
using UnityEngine.UI;

using Obdanor.Feature;
using Galvarex.Game;

namespace Galvarex.Battle.UI
{
    public class CBtlUiInfoPanel : MonoBehaviour
    {
        // Buttons
        private CButtonCtr m_BtnCtr;
        /// <summary>
        /// Keys under which the two buttons are registered in m_BtnCtr; _PushButtonBattleUI
        /// switches on the same strings to tell them apart.
        /// </summary>
        private const string OptionBtnKey = "OptionBtnKey";
        private const string SpeedBtnKey = "SpeedBtnKey";
        /// <summary>
        /// Kept from registration so the switch state and animations can be set without a lookup by
        /// key.
        /// </summary>
        private CButton m_SpeedBtn { get; set; }

        // transform
        public Transform m_SphereTrans { get; private set; }
        private Transform m_EnemyNameTrans;
        private Transform m_WaveNumberTrans;
        private Transform m_TurnsTrans;
        private Transform m_ItemBoxTrans;
        
        // ItemIcon.
        private Image m_DropItemIcon;

        #region MonoBehaviour methods

        /// <summary>
        /// Resets the sphere bonus animation each time the panel is enabled. On the first enable
        /// this runs before Start, while m_SphereTrans is still null, so the stop call returns
        /// early.
        /// </summary>
        private void OnEnable()
        {
            StopSphereBonusAnimation();
        }

        private void Start()
        {
            // OPTION.
            m_BtnCtr = new CButtonCtr();
            // The controller is bound to the parent canvas RectTransform before any button is
            // added to it.
            m_BtnCtr.Initialize(SelbeDex.CGameObjCtr.GetParentCanvasRectTransform(this.gameObject, true));

            // Every lookup below uses a fixed child path under objct; if a child is renamed or
            // moved, Find returns null and the later GetComponent or setter calls on it throw.
            m_DropItemIcon = this.transform.Find("objct/IconItemBoxInfo").GetComponent<Image>();
            m_EnemyNameTrans = this.transform.Find("objct/EnemyName/NameText");
            m_WaveNumberTrans = this.transform.Find("objct/WaveText/WaveNumber");
            m_TurnsTrans = this.transform.Find("objct/TurnsText/TurnsNumber");
            m_ItemBoxTrans = this.transform.Find("objct/ItemBoxInfo");
            m_SphereTrans = this.transform.Find("objct/SphereInfo");

            Transform button;
            RectTransform rectRoot;

            // オプションボタン.
            button = transform.Find("objct/OptionButton");
            m_BtnCtr.AddButton(OptionBtnKey, button.gameObject, _PushButtonBattleUI);

            // スピードアップボタン
            button = transform.Find("objct/SpeedButton");
            // AddButton returns the created CButton; the speed one is kept and set to switch form
            // so it can show an on/off state.
            m_SpeedBtn = m_BtnCtr.AddButton(SpeedBtnKey, button.gameObject, _PushButtonBattleUI);
            m_SpeedBtn.SetAnimeForm(CButton.EAnimeForm.Switch);

            #region INFOPANEL DATA SET

            // The stored sphere value is floored for display, e.g. 12.7 shows as 12, and no
            // count-up plays at startup.
            SetSphere(Mathf.FloorToInt(CBattle.m_Instance.m_Sphere.m_Value), false);
            // Must come after the speed button is created above, since it writes to m_SpeedBtn.
            ApplySpeedButton();

            if (CTarget.m_MarkingUnit == null)
            {
                SetEnemyName("");
            }
            else
            {
                SetEnemyName(CTarget.m_MarkingUnit.m_Param.GetName());
            }

            // A continued battle restores the turn, wave and reward count from the battle;
            // otherwise the panel starts at turn 1, wave 1 of the maximum and zero boxes.
            if (CBattle.m_Instance.m_bContinueInit)
            {
                SetTurn(CBattle.m_Instance.m_TurnTotal);
                SetWave(CBattle.m_Instance.m_WaveNow, CBattle.m_Instance.m_WaveMax);
                SetItemBox(CBattle.m_Instance.m_Reward.GetCount(), false);
            }
            else
            {
                SetTurn(1);
                SetWave(1, CBattle.m_Instance.m_WaveMax);
                // If the text already reads 0, SetItemBox returns before it loads the box icon.
                SetItemBox(0, false);
            }

            #endregion
            
            // The false argument deactivates each button's GameObject rather than only blocking
            // input, so both stay hidden until EnableSpeedBtn and EnableOptionBtn show them.
            this.DisableSpeedBtn(false);
            this.DisableOptionBtn(false);

            this.HiddenEnemyName();
        }

        private void Update()
        {
            // Ticks the button controller each frame so presses reach _PushButtonBattleUI.
            m_BtnCtr.Update();
        }

        #endregion

        #region EnemyName

        /// <summary>
        /// 指差しされた敵の名前を表示する
        /// </summary>
        public void SetEnemyName(String i_Name)
        {
            TMPro.TextMeshProUGUI lTextMeshProUGUI = m_EnemyNameTrans.GetComponent<TMPro.TextMeshProUGUI>();
            lTextMeshProUGUI.text = i_Name;
        }

        #endregion

        #region WaveText

        /// <summary>
        /// ウェーブ情報をセットする
        /// </summary>
        public void SetWave(int i_NextWave, int i_MaxWave)
        {
            TMPro.TextMeshProUGUI lTextMeshProUGUI = m_WaveNumberTrans.GetComponent<TMPro.TextMeshProUGUI>();
            // Shows next/max, e.g. SetWave(2, 5) displays 2/5.
            lTextMeshProUGUI.text = String.Format(@"{0}/{1}", i_NextWave, i_MaxWave);
        }

        #endregion

        #region TurnsText

        /// <summary>
        /// 経過ターン数をセットする
        /// </summary>
        public void SetTurn(int i_Turn)
        {
            TMPro.TextMeshProUGUI numberTMPro = m_TurnsTrans.GetComponent<TMPro.TextMeshProUGUI>();
            numberTMPro.text = String.Format(@"{0}", i_Turn);
        }

        #endregion

        #region ItemBoxInfo

        /// <summary>
        /// ドロップ個数情報(ドロップ予定の宝箱の数)をセットする
        /// </summary>
        public void SetItemBox(int i_Num, bool i_bCntupAnime = true)
        {
            TMPro.TextMeshProUGUI lTextMeshProUGUI = m_ItemBoxTrans.Find("Number").GetComponent<TMPro.TextMeshProUGUI>();

            int una = 0;
            // The displayed text doubles as the current count: when it already equals i_Num,
            // nothing is reloaded or animated. Text that does not parse as an integer never
            // matches.
            if (int.TryParse(lTextMeshProUGUI.text, out una) == true && una == i_Num)
            {
                return;
            }

            string resource_name = CBattle.m_Instance.m_Reward.GetMiniTresureboxName();
            string bin_name = System.IO.Path.GetFileNameWithoutExtension(resource_name);
            // The icon is reloaded only when the sprite is missing or its texture name differs
            // from the resource name without its extension, e.g. a path icons/x.png is matched
            // against a texture named x.
            if (this.m_DropItemIcon.sprite == null || this.m_DropItemIcon.sprite.texture.name != bin_name)
            {
                // The asset bundle named after the resource, with .arc appended, is opened first
                // when needed, so the sprite load below can find the sprite.
                if (SelbeDex.CAssetBundleMgr.IsOpen(bin_name + ".arc") == false)
                {
                    SelbeDex.CAssetBundleMgr.Open(bin_name + ".arc");
                }
                this.m_DropItemIcon.sprite = SelbeDex.CResource.LoadSpriteCreate(resource_name, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
            }

            if (i_bCntupAnime)
            {
                // This count-up runs on this component, so Unity stops it if the panel object is
                // deactivated.
                StartCoroutine(SetItemBoxCountup(i_Num));
            }
            else
            {
                lTextMeshProUGUI.text = String.Format(@"{0}", i_Num);

                // Both the plain and the effect text get the same value so the two layers stay in
                // step.
                lTextMeshProUGUI = m_ItemBoxTrans.Find("Eff_Number").GetComponent<TMPro.TextMeshProUGUI>();
                lTextMeshProUGUI.text = String.Format(@"{0}", i_Num);
            }
        }

        /// <summary>
        /// Animates the box count from the displayed number to i_Num; it is started only from
        /// SetItemBox.
        /// </summary>
        IEnumerator SetItemBoxCountup(int i_Num)
        {
            TMPro.TextMeshProUGUI lTextMeshProUGUI = m_ItemBoxTrans.Find("Number").GetComponent<TMPro.TextMeshProUGUI>();

            Animator anim = m_ItemBoxTrans.GetComponent<Animator>();
            anim.Play("btl_info_num_up", 0, 0.0f);

            // int.Parse expects the text to be a plain integer, which is how every writer in this
            // class leaves it.
            int nowit = int.Parse(lTextMeshProUGUI.text);

            uint DiffAbs = (uint)Mathf.Abs(i_Num - nowit);
            uint Vpos = DiffAbs;
            uint Second = 1;
            // Duration is 0.03 s per unit of difference, capped at five units. A change of 3 lasts
            // 0.09 s, and any change above 5, say 40, lasts 0.15 s. A difference of exactly 5
            // takes the else branch and also gives 0.15 s.
            if (Vpos * 0.03f > 0.15f)
            {
                Vpos = 5;
                Second = (uint)(DiffAbs / (Vpos + 0.0000005f));
            }
            else
            {
                Vpos = DiffAbs / Second;
            }

            SelbeDex.CPos1Move countup = new SelbeDex.CPos1Move();
            countup.Init(nowit);
            countup.MoveTime(i_Num, Vpos * 0.03f, SelbeDex.CCounter.EType.Linear);
            // Each frame the lambda advances the counter and writes its truncated position into
            // both texts. The coroutine keeps waiting while the counter is still moving.
            yield return new WaitWhile(() =>
            {
                countup.Update();

                lTextMeshProUGUI = m_ItemBoxTrans.Find("Number").GetComponent<TMPro.TextMeshProUGUI>();
                lTextMeshProUGUI.text = string.Format("{0}", (int)countup.GetPos());

                lTextMeshProUGUI = m_ItemBoxTrans.Find("Eff_Number").GetComponent<TMPro.TextMeshProUGUI>();
                lTextMeshProUGUI.text = string.Format("{0}", (int)countup.GetPos());

                return (countup.IsMove() == true);
            });
        }
        #endregion ItemBoxInfo

        #region SphereInfo

        /// <summary>
        /// 魂の数情報(龍帝の魂)をセットする
        /// </summary>
        public void SetSphere(int i_Num, bool i_bCntupAnime = true)
        {
            if( i_bCntupAnime )
            {
                // Unlike the item box count-up, this one runs on the battle object, so it keeps
                // going even if this panel is deactivated mid-animation.
                CBattle.m_Instance.StartCoroutine(SetSphereCountup(i_Num));
            }
            else
            {
                TMPro.TextMeshProUGUI lTextMeshProUGUI = m_SphereTrans.Find("Number").GetComponent<TMPro.TextMeshProUGUI>();
                lTextMeshProUGUI.text = String.Format(@"{0}", i_Num);

                lTextMeshProUGUI = m_SphereTrans.Find("Eff_Number").GetComponent<TMPro.TextMeshProUGUI>();
                lTextMeshProUGUI.text = String.Format(@"{0}", i_Num);
            }
        }

        /// <summary>
        /// 魂の数情報(龍帝の魂)をセットする
        /// </summary>
        public void AddSphere(int i_Num, bool i_bCntupAnime = true)
        {
            // A zero change returns early, so no count-up animation replays.
            if( i_Num == 0 )
            {
                return;
            }

            TMPro.TextMeshProUGUI lTextMeshProUGUI = m_SphereTrans.Find("Number").GetComponent<TMPro.TextMeshProUGUI>();

            int dispNum = 0;
            // The base is the number currently shown, read with TryParse so unparsable text counts
            // as 0; during a running count-up that is the intermediate value.
            int.TryParse(lTextMeshProUGUI.text, out dispNum);

            // For example, showing 8 and adding 3 targets 11.
            dispNum += i_Num;

            if (i_bCntupAnime)
            {
                CBattle.m_Instance.StartCoroutine(SetSphereCountup(dispNum));
            }
            else
            {
                lTextMeshProUGUI.text = String.Format(@"{0}", dispNum);

                lTextMeshProUGUI = m_SphereTrans.Find("Eff_Number").GetComponent<TMPro.TextMeshProUGUI>();
                lTextMeshProUGUI.text = String.Format(@"{0}", dispNum);
            }
        }

        /// <summary> 龍帝の魂 数値上昇演出コルーチン </summary>
        IEnumerator SetSphereCountup(int i_Num)
        {
            TMPro.TextMeshProUGUI lTextMeshProUGUI = m_SphereTrans.Find("Number").GetComponent<TMPro.TextMeshProUGUI>();

            Animator anim = m_SphereTrans.GetComponent<Animator>();
            anim.Play("btl_info_num_up", 0, 0.0f);

            int nowit = int.Parse(lTextMeshProUGUI.text);

            uint DiffAbs = (uint)Mathf.Abs(i_Num - nowit);
            uint Vpos = DiffAbs;
            uint Second = 1;
            // Same timing as the item box count-up: 0.03 s per unit of difference, at most 0.15 s.
            if (Vpos * 0.03f > 0.15f)
            {
                Vpos = 5;
                Second = (uint)(DiffAbs / (Vpos + 0.0000005f));
            }
            else
            {
                Vpos = DiffAbs / Second;
            }

            SelbeDex.CPos1Move countup = new SelbeDex.CPos1Move();
            countup.Init(nowit);
            countup.MoveTime(i_Num, Vpos * 0.03f, SelbeDex.CCounter.EType.Linear);
            yield return new WaitWhile(() =>
            {
                countup.Update();

                lTextMeshProUGUI = m_SphereTrans.Find("Number").GetComponent<TMPro.TextMeshProUGUI>();
                lTextMeshProUGUI.text = string.Format("{0}", (int)countup.GetPos());

                lTextMeshProUGUI = m_SphereTrans.Find("Eff_Number").GetComponent<TMPro.TextMeshProUGUI>();
                lTextMeshProUGUI.text = string.Format("{0}", (int)countup.GetPos());

                return (countup.IsMove() == true);
            });
        }

        /// <summary>
        /// 龍帝の魂 ボーナス演出
        /// </summary>
        public void PlaySphereBonusAnimation()
        {
             var anim = m_SphereTrans.Find("Bonus").GetComponent<Animator>();
             anim.enabled = true;
             anim.Play("btl_info_sphere_bonus", 0, 0.0f);
             // Update(0) applies the first frame at once instead of waiting for the animator's
             // next tick.
             anim.Update(0.0f);

            // The coroutine freezes and disables the animator once the clip has played through.
            this.StartCoroutine(this.AutoStopSphereBonusAnimation());
        }

        /// <summary>
        /// 龍帝の魂 ボーナス演出を停止する
        /// </summary>
        public void StopSphereBonusAnimation()
        {
            if( m_SphereTrans == null )
            {
                return;
            }

            var anim = m_SphereTrans.Find("Bonus").GetComponent<Animator>();
            // Jumping to normalized time 1 and evaluating once leaves the Bonus object in the
            // clip's end pose, which it holds after the animator is switched off.
            anim.Play("btl_info_sphere_bonus", 0, 1.0f);
            anim.Update(0.0f);
            anim.enabled = false;
        }

        /// <summary>
        /// 終了時に一定間隔で演出を停止する。
        /// 現在StateがsphereBonusの場合は、終了時にStateを初期化する。
        /// </summary>
        /// <returns></returns>
        IEnumerator AutoStopSphereBonusAnimation()
        {
            var animator = m_SphereTrans.Find("Bonus").GetComponent<Animator>();

            // 該当演出が終わるまで待機.
            yield return new WaitWhile(() =>
            {
                // Ends the wait early if OnEnable or a direct StopSphereBonusAnimation call has
                // already disabled the animator.
                if (animator.enabled == false)
                {
                    return false;
                }

                float normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                return normalizedTime < 1.0f;
            });

            // Nothing is left to reset when the animator was already stopped elsewhere.
            if( animator.enabled == false )
            {
                yield break;
            }

            // 初期化.
            this.StopSphereBonusAnimation();
        }

        #endregion SphereInfo

        #region private methods

        private void _PushButtonBattleUI(CButton i_Btn)
        {
            // Both branches first require SkipHeroSkillEffect to return true; when it returns
            // false, the press is dropped with no sound and no state change.
            switch (i_Btn.m_Key)
            {
                case OptionBtnKey:
                    {
						//アクション中なら押せない
						if( !CBattle.m_Instance.m_Action.SkipHeroSkillEffect() )
						{
							return ;
						}

                        // Queues the options screen as a scene task before the cleanup steps
                        // below, which the speed branch repeats.
                        SelbeDex.CScene.AddTask("BtlOptionTask", null);
                        
						//スキップ側でオプションボタンを埋めているので多分ダメ...
						CBattle.m_Instance.m_Action.SkipSupportSkillEffect();

						//スキル選択画面や同盟スキルボタンは閉じて上げる
						CBattleUI.m_Instance.RemoveSkillChoiceWindow();
						CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();

						//SEは流して上げる
						Game.CSound.PlaySE(10002);
                    }
                    break;
                case SpeedBtnKey:
                    {
						//アクション中なら押せない
						if( !CBattle.m_Instance.m_Action.SkipHeroSkillEffect() )
						{
							return ;
						}

                        // Flips the saved speed-up flag, applies it to the battle and then saves
                        // the option data; ApplySpeedButton and EnableSpeedBtn read the same flag.
                        bool lbNext = !CGameWork.m_OptionData.m_bBattleSpeedUp;
                        CBattle.m_Instance.SetBattleSpeed(lbNext);

                        CGameWork.SaveOptionData();
                        
						//戦闘速度変更ボタンを押したので念のためスキル演出・魂量変化演出を中断する
						CBattle.m_Instance.m_Action.SkipSupportSkillEffect();

						//スキル選択画面や同盟スキルボタンは閉じて上げる
						CBattleUI.m_Instance.RemoveSkillChoiceWindow();
						CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();

						//SEは流して上げる
						Game.CSound.PlaySE(10002);
                    }
                    break;
            }
        }

        public void ApplySpeedButton()
        {
            // Sets the switch display to match the saved speed-up option.
            m_SpeedBtn.SetSwitch(CGameWork.m_OptionData.m_bBattleSpeedUp);
        }

        #endregion

        #region select target method

        /// <summary>
        /// Reverses either form of DisableSpeedBtn: it reactivates the object if hidden, enables
        /// input, then plays Selected or Normal to match the saved speed flag.
        /// </summary>
        public void EnableSpeedBtn()
        {
            GameObject speedBtnObj = m_BtnCtr.GetButton(SpeedBtnKey).m_GameObj;
            if (speedBtnObj.activeSelf == false)
            {
                speedBtnObj.SetActive(true);
            }

            m_BtnCtr.Enable(SpeedBtnKey, true);

            if (CGameWork.m_OptionData.m_bBattleSpeedUp)
            {
                m_SpeedBtn.PlayAnime(CBtnAnimeData.EAnimeType.Selected);
            }
            else
            {
                m_SpeedBtn.PlayAnime(CBtnAnimeData.EAnimeType.Normal);
            }
        }

        /// <summary> 情報パネルのスピードボタンを押せないようにする </summary>
        public void DisableSpeedBtn(bool i_Visible = true)
        {
            // true leaves the button visible but unpressable; false hides its GameObject and
            // leaves the enabled state as it was.
            if (i_Visible)
            {
                m_BtnCtr.Enable(SpeedBtnKey, false);
            }
            else
            {
                m_BtnCtr.GetButton(SpeedBtnKey).m_GameObj.SetActive(false);
            }
        }

        /// <summary>
        /// Same as EnableSpeedBtn, without the animation step.
        /// </summary>
        public void EnableOptionBtn()
        {
            GameObject optionBtnObj = m_BtnCtr.GetButton(OptionBtnKey).m_GameObj;
            if (optionBtnObj.activeSelf == false)
            {
                optionBtnObj.SetActive(true);
            }

            m_BtnCtr.Enable(OptionBtnKey, true);
        }

        /// <summary> 情報パネルのオプションボタンを押せないようにする </summary>
        /// <param name="i_Visible"></param>
        public void DisableOptionBtn(bool i_Visible = true)
        {
            if (i_Visible)
            {
                m_BtnCtr.Enable(OptionBtnKey, false);
            }
            else
            {
                m_BtnCtr.GetButton(OptionBtnKey).m_GameObj.SetActive(false);
            }
        }

        #endregion select target method

        public void ShowEnemyName()
        {
            // The icon and the name block are toggled together; SetEnemyName changes only the
            // text, not visibility.
            this.transform.Find("objct/Icon_EnemyName").gameObject.SetActive(true);
            this.transform.Find("objct/EnemyName").gameObject.SetActive(true);
        }

        public void HiddenEnemyName()
        {
            this.transform.Find("objct/Icon_EnemyName").gameObject.SetActive(false);
            this.transform.Find("objct/EnemyName").gameObject.SetActive(false);
        }

        public GameObject[] GetSphereInfo()
        {
            // Returns the sphere icon first and the sphere info object second.
            var list = new System.Collections.Generic.List<GameObject>();
            list.Add(this.transform.Find("objct/Icon_SphereInfo").gameObject);
            list.Add(m_SphereTrans.gameObject);
            return list.ToArray();
        }
    }
}
