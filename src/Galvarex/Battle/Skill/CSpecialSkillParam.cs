using Galvarex.Battle.Skill;
using static Galvarex.Game.CCharacters.CParameter;
using Galvarex.Unit;

namespace Galvarex.Battle.Skill
{
	/// <summary>
	/// スペシャルスキルパラメーター
	/// </summary>
	public class CSpecialSkillParam : AbstractSkillParam
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="i_Skill">スキルデータ</param>
		/// <param name="i_Unit">ユニット</param>
		public CSpecialSkillParam(Galvarex.Game.CCharacters.CParameter.CSpecialSkill i_Skill, AbstractUnit i_Unit) :
			this(i_Skill.m_SkillCandidates, i_Skill.m_strSkillID, i_Unit, i_Skill.m_Lv, i_Skill.m_Enh, false)
		{
			// Runs after the chained constructor, so it sees candidates already built from the
			// skill data and can only clear their enhancement, not stop it being loaded.
			for (int i = 0; i < this.m_Candidate.Length; i++)
			{
				// A candidate the skill does not overwrite is marked with -1 so it keeps no
				// enhancement; overwritten candidates keep the loaded value.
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
		/// <param name="i_Dummy"></param>
		public CSpecialSkillParam(string[] i_ID, string i_GroupID, AbstractUnit i_Unit, int i_Level, int[] i_Enhanced, bool i_Dummy)
			: base(i_ID, i_GroupID, i_Unit, i_Level, i_Enhanced, Galvarex.Game.CGameVoice.Category.special_skill, true)
		{
			// 残り使用制限
			this.m_UsedLimit = 0;
			// スペシャルスキルパラメータに設定
			this.SetSpecialSkillParam(i_Dummy);
		}

		/// <summary>
		/// ログ名取得
		/// </summary>
		/// <returns></returns>
		public override string GetLogName()
		{
			// The label includes the parameter ID, unit name and skill name, for example
			// 【必殺技】[ID:Name:Skill], so log entries from different units can be told apart.
			string strParamID = this.m_Unit.m_Param.GetParamID();
			return "【必殺技】[" + strParamID + ":" + this.m_Unit.m_Param.GetName() + ":" + this.m_Name + "]";
		}

		/// <summary>
		/// 発動ログ取得
		/// </summary>
		/// <returns></returns>
		public override string GetLogActivation()
		{
			// Same label as GetLogName with " 開始" appended, so an activation line matches its
			// skill's other log entries.
			string strParamID = this.m_Unit.m_Param.GetParamID();
			return "【必殺技】[" + strParamID + ":" + this.m_Unit.m_Param.GetName() + ":" + this.m_Name + "] 開始";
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
				// 必殺技チャージタイム更新
				base.UpdateChargeTime();
			}
			// 敵
			else if (this.m_Unit is CEnemyUnit)
			{
				// 必殺技チャージタイム更新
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
				// 必殺技クールタイム更新
				base.UpdateCoolTime();
			}
			// 敵
			else if (this.m_Unit is CEnemyUnit)
			{
				// 必殺技クールタイム更新
				base.UpdateCoolTime();

			}
		}
	}
}
