using System.Linq;
using Galvarex.Battle;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.Unit;
using Galvarex.Tests.Quest;
using Xunit;
using static Galvarex.Tests.Quest.QuestFixture;

namespace Galvarex.Tests.Tutorial
{
	[Collection("Engine")]
	public class HeroSkillTest
	{
		/// <summary>
		/// The hero fragment sign-up grants (gfr_001, the one the tutorial's third battle equips) set in the party: in battle
		/// its hero skill, tapped on the hero skill button's panel, takes its 200 from every front enemy. The hero has no attack
		/// (CHeroUnit.GetPhyDamage is 0), so the damage is the effect's own fixed value (dir_dmg_2).
		/// </summary>
		[Fact]
		public void TheSignUpFragmentsHeroSkillTakesItsFixedDamageFromEveryEnemy()
		{
			using var f = new QuestFixture();
			Assert.True(f.Request(CNetworkRequest.ReqApiPartySetHeroFragment(CGameWork.m_PartyNo, f.Account.HeroFragments.Keys.Single())));
			var battle = f.StartBattle(BattleQuest, "qb_01_01_01");
			RunUntil(() => battle.m_PvESequence.m_State is PlayerCommandState);
			var enemies = CUnitManager.m_Instance.m_FrontEnemyUnits.Where(e => e != null).ToList();
			var hp = enemies.Select(e => e.m_Param.m_Hp).ToList();

			f.Tap("m_HeroSkillButtonGroup/HeroSkillButton/object/Button");
			f.Tap("SlideWindow/Img_Panel/Icons/Icon_01/SkillIcon/Icon_He_208x208");
			RunUntil(() => CBattle.m_Instance.m_HeroSkillParam[0].m_UsedCount > 0);
			Assert.Equal(hp.Select(h => System.Math.Max(0, h - 200)), enemies.Select(e => e.m_Param.m_Hp));
		}
	}
}
