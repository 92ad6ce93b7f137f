/*
 * Builds the tutorial's story pack from fixed entries. Lines pairs each story or guide step's file
 * name with a speaker and one line. Pack turns each entry into a script holding that single
 * message followed by an exit, and bundles the scripts under the file name plus .bin. FirstLine
 * lets tests look up the text a story should show on screen.
 */
using Galvarex.Tests.Home;

namespace Galvarex.Tests.Tutorial
{
	/// <summary>The tutorial's stories as the app ships them (app/StreamingAssets/tutorial.bytes): the stories before and
	/// after its three battles (tutorial_progress's adv) and the guide's lines (tutorial's adv_file), each plain.</summary>
	internal static class TutorialPack
	{
		/// <summary>
		/// The array order is the order in the pack, not sorted by file name. File names are kept
		/// unique because FirstLine returns the first match.
		/// </summary>
		static readonly (string file, string name, string line)[] Lines =
		{
			("battle01_before", "Kai", "The old battlefield. We hold the line here, whatever comes."),
			("battle01_after", "Rena", "That was long ago. Wake up, the gate is calling."),
			("battle02_before", "Rena", "Slimes at the old field. Let's clear them out."),
			("battle02_after", "Rena", "Well fought. One more stands in our way."),
			("battle03_before", "Rena", "A big one. Time to use the hero's power."),
			("battle03_after", "Rena", "The way is open. Our journey starts now."),
			("tutorial_0101", "Guide", "Tap the first panel: its unit readies its attack."),
			("tutorial_0102", "Guide", "Now the second panel, then the third."),
			("tutorial_0104", "Guide", "The enemy's count shows when it uses its special skill."),
			("tutorial_0105", "Guide", "The marker shows the enemy your units attack."),
			("tutorial_0106", "Guide", "Tap the second panel to choose its skill."),
			("tutorial_0107", "Guide", "This is a support skill."),
			("tutorial_0108", "Guide", "The number is the turns until it can be used again."),
			("tutorial_0109", "Guide", "Choose a skill for each front unit."),
			("tutorial_0110", "Guide", "All Attack readies every front unit at once."),
			("tutorial_0111", "Guide", "Each attack fills the special gauge."),
			("tutorial_0112", "Guide", "Skills and attacks charge it too."),
			("tutorial_0113", "Guide", "A full gauge lets a unit use its special skill."),
			("tutorial_0114", "Guide", "This gauge is the special gauge."),
			("tutorial_0115", "Guide", "The front units fight; the back units wait."),
			("tutorial_0116", "Guide", "A unit's tasks show here."),
			("tutorial_0117", "Guide", "A unit moving to the front uses its rotation skill."),
			("tutorial_0118", "Guide", "Its tasks are done as it fights."),
			("tutorial_0119", "Guide", "Its gauge is full: tap its panel and choose the special skill."),
			("tutorial_0120", "Guide", "The special skill strikes."),
			("tutorial_0121", "Guide", "Finish the battle."),
			("tutorial_0122", "Guide", "Rotate the panels: bring a back unit to the front."),
			("tutorial_0201", "Rena", "Choose the stage, then the quest, then Challenge."),
			("tutorial_0301", "Guide", "Tap the hero skill button, then the skill."),
			("tutorial_0302", "Guide", "Hero skills help the whole party."),
			("tutorial_0303", "Guide", "Now win the battle your way."),
			("tutorial_0401", "Guide", "New companions wait: tap Gacha."),
			("tutorial_0402", "Guide", "Here is a summon for you. Tap the button to draw."),
			("tutorial_0403", "Guide", "New allies joined. Tap OK."),
			("tutorial_0501", "Guide", "Now set up your party: tap Party."),
			("tutorial_0502", "Guide", "This is your party. Tap the empty third slot."),
			("tutorial_0503", "Guide", "The new ally stands in the party."),
			("tutorial_0504", "Guide", "Empty slots can take more allies."),
			("tutorial_0505", "Guide", "Each ally holds a fragment: tap its slot."),
			("tutorial_0506", "Guide", "Fragments cost points; the total shows here."),
			("tutorial_0507", "Guide", "The party is ready. Go back."),
			("tutorial_0800", "Guide", "Allies grow stronger: tap Enhance."),
			("tutorial_0802", "Guide", "Choose the ally to enhance."),
			("tutorial_0803", "Guide", "Choose materials, then enhance."),
			("tutorial_0804", "Guide", "Your ally grew stronger."),
			("tutorial_0701", "Guide", "That is all. The world is yours to explore."),
			("tutorial_1001", "Guide", "Choose a support to fight with you: tap the first one."),
			("tutorial_1406", "Guide", "Units and enemies each have a type; it decides who strikes harder."),
			("tutorial_1407", "Guide", "Tap this enemy to mark it."),
			("tutorial_1408", "Guide", "The support's panel shows its type against the marked enemy."),
			("tutorial_1409", "Guide", "Now tap this enemy to mark it."),
			("tutorial_1410", "Guide", "Tap the support's panel: it readies its healing attack."),
			("tutorial_1415", "Guide", "Tap All Attack to ready the rest."),
			("tutorial_1416", "Guide", "The support's attack heals the party."),
			("tutorial_1411", "Guide", "Hold the enemy to see its status."),
			("tutorial_1412", "Guide", "This shows the enemy's attack kind. Go back."),
			("tutorial_1413", "Guide", "Hold the support's panel to see its status."),
			("tutorial_1414", "Guide", "This shows your unit's attack kind. Now win the battle."),
			// Home's search guide (CSearch)
			("tutorial_1501", "Guide", "Allies can go out on searches: tap the marked allies to send them."),
			("tutorial_1502", "Guide", "The search has begun. Come back when it ends for its rewards."),
		};

		/// <summary>The first line of each story or guide step, by its file name (without .bin).</summary>
		public static string FirstLine(string file)
		{
			// A linear scan returning the first entry with this file name, or null when none
			// matches.
			foreach (var l in Lines) if (l.file == file) return l.line;
			return null;
		}

		internal static byte[] Pack()
		{
			// Index-aligned with Lines, one packed file for each entry.
			var files = new (string, byte[])[Lines.Length];
			for (int i = 0; i < Lines.Length; i++)
				files[i] = (Lines[i].file + ".bin", new AdvScript().Mes(Lines[i].name, Lines[i].line).Exit().Build());
			// AdvScript.Pack bundles every named script into the single byte array returned.
			return AdvScript.Pack(files);
		}
	}
}
