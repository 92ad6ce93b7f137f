using System.Linq;
using System.Text.Json.Nodes;
using Galvarex.Battle;
using Galvarex.Battle.UI;
using Galvarex.Unit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using static Galvarex.Tests.Quest.QuestFixture;

namespace Galvarex.Tests.Quest
{
	[Collection("Engine")]
	public class QuestSkillTest
	{
		/// <summary>
		/// A unit's active skill played by taps, through the battle scene's wiring: a tap on its rotation panel opens its
		/// skill choice, the skill tapped there is reserved, and in the turn all-attack starts it hits every front enemy
		/// (the normal attacks all take one); afterwards it stands at its cool time.
		/// </summary>
		[Fact]
		public void AnActiveSkillChosenOnItsPanelHitsEveryEnemyInTheTurn()
		{
			using var f = new QuestFixture();
			// Kai holds the all-enemy skill as a new character's record holds its row's (chr_gc03b's) skills
			foreach (var c in f.Account.Characters.Values.Where(c => (string)c["character_id"] == "chr_kai"))
				c["as"] = new JsonArray(new JsonObject { ["skill_group_id"] = "as_gc03b", ["lv"] = 1, ["enh"] = new JsonArray(0),
					["skill_candidate"] = new JsonArray("as_gc03b_lv01"), ["released"] = true });
			var battle = f.StartBattle(BattleQuest, "qb_01_01_01");
			RunUntil(() => battle.m_PvESequence.m_State is PlayerCommandState);
			var unit = CUnitManager.m_Instance.GetTmpFrontUnit().First(u => u != null && (u.m_Param as CAllyParam).m_ActiveSkill.Count > 0);
			var skill = (unit.m_Param as CAllyParam).m_ActiveSkill[0];

			Assert.True(HostInput.Click(unit.m_RotationPanel.transform.Find("Button").gameObject));
			RunUntil(() => CBattleUI.m_Instance.m_SkillChoiceWindow != null);
			for (int i = 0; i < 5; i++) Engine.Frame();
			Assert.True(HostInput.Click(CBattleUI.m_Instance.m_SkillChoiceWindow.transform.Find("CharaSkill/Window/Skill_01/On/SkillIcon/Icon_Ac_200x200").gameObject));
			RunUntil(() => unit.m_ReserveCmds.OfType<CActiveSkill>().Any());
			Assert.True(unit.m_ReserveCmds.OfType<CActiveSkill>().Any(), f.Log.FirstOrDefault());

			var enemies = CUnitManager.m_Instance.m_FrontEnemyUnits.Where(e => e != null).ToList();
			Assert.True(HostInput.Click(CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject));
			RunUntil(() => !(battle.m_PvESequence.m_State is PlayerCommandState));
			RunUntil(() => battle.m_PvESequence.m_State is PlayerCommandState || battle.m_PvESequence.m_State is BattleEndState);
			Assert.Equal(2, enemies.Count);
			Assert.All(enemies, e => Assert.True(e.m_Param.m_Hp < 200, f.Log.FirstOrDefault()));
			Assert.Equal(3, skill.GetCoolTime());
			Assert.DoesNotContain(f.Log, l => l.Contains("RotationPanelGroup._OnClick") || l.Contains("CBtlUiSkillChoice") || l.Contains("CBtlUiTargetSelect") || l.Contains("CSkillCommand"));
		}

		/// <summary>
		/// A tap on an enemy as the player makes it, where the battle's camera draws its skeleton: the units' selection
		/// (CSelectableSpine, a ray from that camera through the touch onto the unit's mesh collider, the unit drawn in
		/// front first: the two slimes stand on one spot here) takes it and the unit's tap runs, marking it; a tap above
		/// it hits no unit.
		/// </summary>
		[Fact]
		public void ATapWhereTheCameraDrawsAnEnemyMarksIt()
		{
			using var f = new QuestFixture();
			var battle = f.StartBattle(BattleQuest, "qb_01_01_01");
			RunUntil(() => battle.m_PvESequence.m_State is PlayerCommandState);
			var enemies = CUnitManager.m_Instance.m_FrontEnemyUnits.OrderByDescending(e => e.m_MeshRenderer.sortingOrder).ToList();
			CTarget.SetTargetMarker(enemies[1]);
			int taps = 0;
			CBattleTutorial.m_Instance.m_SpineClickCB = () => taps++;   // the hook every unit's tap runs
			var above = new GameObject();
			above.transform.position = enemies[0].m_Spine.transform.position + new Vector3(0, 3, 0);
			HostInput.Tap(above, battle.m_BtlMap.GetCamera(), Engine.Frame);
			Engine.Frame();   // CSelectableSpine takes the tap in the frame after the release
			Assert.Equal(0, taps);
			HostInput.Tap(enemies[0].m_Spine, battle.m_BtlMap.GetCamera(), Engine.Frame);
			Engine.Frame();
			Assert.Equal(1, taps);
			Assert.Same(enemies[0], CTarget.m_MarkingUnit);
		}
	}
}
