using Galvarex.Battle.Skill;
using static Galvarex.Game.CCharacters.CParameter;
using Galvarex.Unit;

namespace Galvarex.Battle.Skill
{
	/// <summary>
	/// サポートスキルパラメータ
	/// </summary>
	public class CSupportSkillParam : AbstractSkillParam
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="i_Skill">スキルデータ</param>
		/// <param name="i_Unit">ユニット</param>
		/// <param name="i_VoiceCategory">ボイスカテゴリ</param>
		public CSupportSkillParam(Galvarex.Game.CCharacters.CParameter.CActiveSkill i_Skill, AbstractUnit i_Unit, Galvarex.Game.CGameVoice.Category i_VoiceCategory) :
			this(i_Skill.m_SkillCandidates, i_Skill.m_strSkillID, i_Unit, i_Skill.m_Lv, i_Skill.m_Enh, i_VoiceCategory)
		{
			// Runs after the chained constructor, so it clears enhancement on candidates the skill
			// does not overwrite, setting them to -1; overwritten candidates keep theirs.
			for (int i = 0; i < this.m_Candidate.Length; i++)
			{
				if (!i_Skill.IsOverWrite(i))
				{
					this.m_Candidate[i].m_Enhanced = -1;
				}
			}
		}
		/// <summary>
		/// オーバーコンストラクタ
		/// </summary>
		/// <param name="i_ID"></param>
		/// <param name="i_GroupID">グループID</param>
		/// <param name="i_Unit"></param>
		/// <param name="i_Level"></param>
		/// <param name="i_Enhanced"></param>
		/// <param name="i_VoiceCategory"></param>
		public CSupportSkillParam(string[] i_ID, string i_GroupID, AbstractUnit i_Unit, int i_Level, int[] i_Enhanced, Galvarex.Game.CGameVoice.Category i_VoiceCategory)
			: base(i_ID, i_GroupID, i_Unit, i_Level, i_Enhanced, i_VoiceCategory, false)
		{
			// 残り使用制限
			this.m_UsedLimit = 0;
			// サポートスキルパラメータに設定
			this.SetSupportSkillParam();
		}

		/// <summary>
		/// ログ名取得
		/// </summary>
		/// <returns></returns>
		public override string GetLogName()
		{
			// The tag depends on m_bSpecialSkill, so a support skill flagged as special logs under
			// the same 必殺技 tag as a special attack.
			string strParamID = this.m_Unit.m_Param.GetParamID();
			return "【"+(this.m_bSpecialSkill? "必殺技" : "Sスキル")+"】[" + strParamID + ":" + this.m_Unit.m_Param.GetName() + ":" + this.m_Name + "]";
		}

		/// <summary>
		/// 発動ログ取得
		/// </summary>
		/// <returns></returns>
		public override string GetLogActivation()
		{
			// Same label as GetLogName with " 開始" appended; the tag follows m_bSpecialSkill in the
			// same way.
			string strParamID = this.m_Unit.m_Param.GetParamID();
			return "【" + (this.m_bSpecialSkill ? "必殺技" : "Sスキル") + "】[" + strParamID + ":" + this.m_Unit.m_Param.GetName() + ":" + this.m_Name + "] 開始";
		}

		/// <summary>
		/// チャージタイム設定
		/// </summary>
		public override void SetChargeTime()
		{
			// Charge restarts from the full maximum, not from any time left over.
			this.m_ChargeTime = this.m_ChargeTimeMax;
		}
		/// <summary>
		/// チャージタイムの更新
		/// </summary>
		public void UpdateChargeTime()
		{
			// 味方
			if (this.m_Unit is CAllyUnit)
			{
				// フロントユニットでなければ
				if (!CUnitManager.m_Instance.GetTmpFrontUnit().Contains(this.m_Unit as CAllyUnit))
				{
					// なにもしない
					return;
				}
				// スキルチャージタイム更新
				base.UpdateChargeTime();
			}
			// 敵
			else if (this.m_Unit is CEnemyUnit)
			{
				// スキルチャージタイム更新
				base.UpdateChargeTime();

			}
		}

		/// <summary>
		/// クールタイム設定
		/// </summary>
		public override void SetCoolTime()
		{
			// Cool-down restarts from the full maximum each time it is set.
			this.m_CoolTime = this.m_CoolTimeMax;
		}
		/// <summary>
		/// クールタイムの更新
		/// </summary>
		public void UpdateCoolTime()
		{
			// 味方
			if (this.m_Unit is CAllyUnit)
			{
				// ユニットが死んでいれば
				if (this.m_Unit.m_Param.IsDead())
				{
					// なにもしない
					return;
				}
				// フロントユニットでなければ
				if (!CUnitManager.m_Instance.GetTmpFrontUnit().Contains(this.m_Unit as CAllyUnit))
				{
					// なにもしない
					return;
				}
				// スキルクールタイム更新
				base.UpdateCoolTime();
			}
			// 敵
			else if (this.m_Unit is CEnemyUnit)
			{
				// スキルクールタイム更新
				base.UpdateCoolTime();

			}
		}
	}
}
