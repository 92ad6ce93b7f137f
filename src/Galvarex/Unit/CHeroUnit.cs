/*
 * Represents the player as a battle unit with no visible body and no combat numbers. It is built
 * under the Hero key, and every override either does nothing or returns a neutral value: zero HP,
 * zero damage, a 0% critical rate, no critical hits and no voice. Battle code can therefore call
 * the shared AbstractUnit interface on the hero without special cases.
 */
using Galvarex.Battle;
using Galvarex.Battle.Skill;
using Galvarex.Game;
using System.Collections;
using System.Collections.Generic;

namespace Galvarex.Unit
{
    /// <summary>
    /// プレイヤーキャラクター
    /// </summary>
    public class CHeroUnit : AbstractUnit
    {
        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CHeroUnit() : base("Hero")
        {
            // Both name arguments are Hero, matching the key passed to the base constructor.
            m_Param = new CCommonParam(this, "Hero", "Hero");
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~CHeroUnit()
        {
        }

        public override void SetScale(float i_X, float i_Y)
        {
        }
        public override long PlayVoice(CGameVoice.Category i_Category)
        {
            // Returns -1 for every category and plays no voice.
            return -1;
        }

        public override void AddHp(long i_Val)
        {
        }

        /// <summary>
        /// クリティカル発生率（%）を求める
        /// </summary>
        /// <returns></returns>
        public override float GetCriticalInceidence(bool i_ActOnly,
            out float o_Status, out float o_Passive, out float o_Personal)
        {
            // All three breakdown outputs are zero and the returned rate is 0%, so the hero never
            // lands a critical hit; CheckCritical below also always returns false.
            o_Status = o_Passive = o_Personal = 0.0f;
            o_Status = 0;
            return 0;
        }

        public override bool CheckCritical(AbstractUnit i_Target)
        {
            return false;
        }

        /// <summary>
        /// 退場　文字のみのプレイヤは存在しない
        /// </summary>
        public override void EntryActDead(bool i_bSmash = false)
        {
        }

        /// <summary>
        /// 体力を取得する
        /// </summary>
        public override long GetHp()
        {
            // Always returns 0, and AddHp ignores its input, so the hero's HP never changes.
            return 0;
        }

        /// <summary>
        /// All three damage calculations return 0, so hits computed for this unit deal no damage.
        /// </summary>
        public override long GetPhyDamage(CHitContext i_Context) { return 0; }
        public override long GetSpeDamage(CHitContext i_Context) { return 0; }
        public override long GetMultipleDamage(CHitContext i_Context) { return 0; }

        /// <summary>
        /// Damage and heal popups are ignored here, and so are the status effect popups further
        /// down.
        /// </summary>
        public override void ShowHpDamageUI(long i_Val, bool i_bCritical, BattleDefine.AtkCategory i_AtkCat, BattleDefine.HitType i_HitType = BattleDefine.HitType.Hit, bool i_Smash = false, bool i_Visible = true)
        {

        }
        public override void ShowHpHealUI(long i_Val, bool i_bCritical = false, BattleDefine.HitType i_HitType = BattleDefine.HitType.Hit, bool i_Visible = true)
        {

        }

        protected override IEnumerator _PlayKnockback()
        {
            // Waits one frame and then ends, so a caller that yields on the knockback resumes on
            // the next frame.
            yield return null;
            yield break;
        }

        protected override IEnumerator UpdatePopupStatus()
        {
            // Ends immediately without yielding even one frame.
            yield break;
        }

        public override void AddStatusEffectPopup(List<CStatusEffect> i_StatusEffect)
        {
        }
        public override void AddStatusEffectPopup(CStatusEffect i_StatusEffect)
        {
        }
        #endregion

    }
}
