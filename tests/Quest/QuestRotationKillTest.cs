using System.Linq;
using System.Text.Json.Nodes;
using Galvarex.Battle;
using Galvarex.Battle.UI;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.Unit;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Galvarex.Tests.Quest.QuestFixture;

namespace Galvarex.Tests.Quest
{
	[Collection("Engine")]
	public class QuestRotationKillTest
	{
		/// <summary>
		/// The heroine in a back slot (panel 4): turn 1's all-attack leaves the marked slime low; in turn 2 panel 4 dragged onto
		/// panel 3 brings her to the front, and her rotation skill (timing rst_1, before the party acts; the battle's rolls seeded
		/// so its single-enemy hit picks the marked slime) kills it. The all-attack then turns on the other slime and the turn ends.
		/// </summary>
		[Fact]
		public void ARotationSkillKillingAllAttacksTargetLeavesTheAttackToTheOtherSlime()
		{
			using var f = new QuestFixture();
			foreach (var c in f.Account.Characters.Values) c["current_phy_atk"] = 150;   // turn 1 leaves the marked slime alive
			var heroine = f.Account.Characters.Values.Single(c => c["heroine"] != null);
			var kai = (JsonObject)f.Account.Characters.Values.First(c => (string)c["character_id"] == "chr_kai").DeepClone();
			kai["possession_id"] = f.Account.NewPossessionId();   // a fourth unit: three or fewer don't rotate
			f.Account.Characters[(string)kai["possession_id"]] = kai;
			var formation = (JsonArray)f.Account.Parties["0"]["formation"];
			formation[5]["chr_poss_id"] = (string)heroine["possession_id"];
			formation[0]["chr_poss_id"] = (string)kai["possession_id"];
			Assert.True(f.Request(CNetworkRequest.ReqApiPlayerGets()));
			Assert.True(f.Request(CNetworkRequest.ReqApiPartyGets()));
			var battle = f.StartBattle(BattleQuest, "qb_01_01_01");
			RunUntil(() => battle.m_PvESequence.m_State is PlayerCommandState);
			CGameManager.m_BtlRand.SetSeed(1);
			var marked = CTarget.m_MarkingUnit;
			var other = CUnitManager.m_Instance.m_FrontEnemyUnits.Single(e => e != marked);

			Assert.True(HostInput.Click(CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject));
			RunUntil(() => !(battle.m_PvESequence.m_State is PlayerCommandState));
			RunUntil(() => battle.m_PvESequence.m_State is PlayerCommandState);
			Assert.InRange(marked.m_Param.m_Hp, 1, 199);
			Assert.Equal(200, other.m_Param.m_Hp);
			for (int i = 0; i < 10; i++) Engine.Frame();
			string panels = "Battle/m_CanvasObj/m_BtlUiRotationPanelGroup/RotationPanel";
			Assert.True(HostInput.Drag(Program.Find(panels + "4/Button"), Program.Find(panels + "3/Button"), 20, Engine.Frame));
			for (int i = 0; i < 60; i++) Engine.Frame();
			Assert.True(HostInput.Click(CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject));
			RunUntil(() => battle.m_PvESequence.m_State is PlayerActionState);
			Assert.Equal(0, marked.m_Param.m_Hp);   // the rotation pass
			Assert.Equal(200, other.m_Param.m_Hp);
			RunUntil(() => battle.m_PvESequence.m_State is PlayerCommandState || f.Log.Any(l => l.Contains("CNormalAttack")));
			Assert.DoesNotContain(f.Log, l => l.Contains("CNormalAttack"));
			Assert.InRange(other.m_Param.m_Hp, 1, 199);
		}
	}
}
