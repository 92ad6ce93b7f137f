using System.Linq;
using Galvarex.Unit;
using Xunit;
using static Galvarex.Tests.Quest.QuestFixture;

namespace Galvarex.Tests.Quest
{
	[Collection("Engine")]
	public class QuestRebuildTest
	{
		/// <summary>
		/// A character rebuilt to its last (fourth) rebuild stands in the battle: its rotation and special skill
		/// take their range and motion from their skill_atk_range_table entry at its rebuild count (AbstractSkillParam).
		/// </summary>
		[Fact]
		public void ARebuiltAllyLoadsItsRotationAndSpecialSkillAtItsRebuild()
		{
			const int Rebuild = 4;
			using var f = new QuestFixture();
			// Kai's record stands for chr_gc03a, whose rows hold a setting per rebuild
			foreach (var c in f.Account.Characters.Values.Where(c => (string)c["character_id"] == "chr_kai"))
			{
				c["character_id"] = "chr_gc03a";
				c["rebuild"] = Rebuild;
				c["rs"] = GameServer.Growth.NewSkill("rot_gc_common", "rot_gc_common_lv01");
				c["ss"] = GameServer.Growth.NewSkill("spe_gc_common", "spe_gc_common_lv01");
			}
			f.StartBattle(BattleQuest, "qb_01_01_01");
			var kai = CUnitManager.m_Instance.m_AllyUnits.Select(u => u?.m_Param as CAllyParam).Single(p => p != null && p.m_Rebuild == Rebuild);
			Assert.Equal("atk_a", kai.m_RotationSkill.m_AnimationName);
			Assert.Equal("atk_a", kai.m_SpecialSkill.m_AnimationName);
		}
	}
}
