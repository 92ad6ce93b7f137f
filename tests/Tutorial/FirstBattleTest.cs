using System.Linq;
using Galvarex.Battle;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.Unit;
using Galvarex.Tests.Quest;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Galvarex.Tests.Quest.QuestFixture;

namespace Galvarex.Tests.Tutorial
{
	[Collection("Engine")]
	public class FirstBattleTest
	{
		/// <summary>
		/// The tutorial's first battle (its guide done, so nothing holds the taps back): two enemies on its own grid
		/// positions, the front one marked from the start; a tap where the battle's camera draws the one at the back
		/// (m_FrontEnemyUnits.Last(), the one CBattleTutorial's 0104 waits to see marked) marks it, and one where it draws
		/// the front one marks that one again.
		/// </summary>
		[Fact]
		public void ATapMarksTheBackEnemyOrTheFrontOneWhereEachIsDrawn()
		{
			using var f = new QuestFixture();
			f.Account.Tutorials.Add("tutorial_battle01");
			Assert.True(f.Request(CNetworkRequest.ReqApiTutorialList()));
			try
			{
				var battle = f.StartBattle("qq_00_01_01", "ma_010001_01001_1");
				RunUntil(() => battle.m_PvESequence.m_State is PlayerCommandState);
				var enemies = CUnitManager.m_Instance.m_FrontEnemyUnits;
				Assert.Equal(new[] { "Slime", "Shadow Slime" }, enemies.Select(e => e.m_Param.GetName()));
				Assert.Same(enemies[0], CTarget.m_MarkingUnit);
				HostInput.Tap(enemies.Last().m_Spine, battle.m_BtlMap.GetCamera(), Engine.Frame);
				Engine.Frame();   // CSelectableSpine takes the tap in the frame after the release
				Assert.Same(enemies.Last(), CTarget.m_MarkingUnit);
				HostInput.Tap(enemies[0].m_Spine, battle.m_BtlMap.GetCamera(), Engine.Frame);
				Engine.Frame();
				Assert.Same(enemies[0], CTarget.m_MarkingUnit);   // each stands apart: the back one is not drawn over the front one
			}
			finally { CGameWork.m_TutorialProgress.Clear(); }
		}
	}
}
