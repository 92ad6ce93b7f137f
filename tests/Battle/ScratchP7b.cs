using Galvarex.Battle;
using Galvarex.Battle.UI;
using Galvarex.Unit;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
namespace Galvarex.Tests.Battle
{
	[Collection("Engine")]
	public class ScratchP7b
	{
		private readonly ITestOutputHelper o;
		public ScratchP7b(ITestOutputHelper o) { this.o = o; }
		[Fact]
		public void Probe()
		{
			BattleFixture.Start();
			var root = CBattle.m_Instance.transform;
			var w = new System.IO.StreamWriter("/tmp/p7b/trace.txt") { AutoFlush = true };
			var which = System.Environment.GetEnvironmentVariable("P7B_WHICH") ?? "";
			w.WriteLine("which " + which);
			if (which.Contains("U")) root.Find("BattleUI").GetComponent<CBattleUI>();
			w.WriteLine("ui made");
			if (which.Contains("S")) root.Find("BtlUiSpine").GetComponent<CBtlUiSpine>();
			if (which.Contains("P")) {
				var g = root.Find("BtlUiSpine").gameObject;
				for (int i = 0; i < 8; i++)
				{
					var c = g.GetComponentInParent<Canvas>();
					w.WriteLine($"{i}: asked {g.name} active={g.activeInHierarchy} -> {(c == null ? "null" : c.gameObject.name + " parent=" + (c.transform.parent == null ? "null" : c.transform.parent.name))}");
					if (c == null || c.transform.parent == null) break;
					g = c.transform.parent.gameObject;
				}
			}
			w.WriteLine("spine made");
			if (which.Contains("T")) root.Find("Tutorial").GetComponent<CBattleTutorial>();
			w.WriteLine("tut made");
			string last = "";
			for (int i = 0; i < 1500; i++)
			{
				UnityEngine.Engine.Frame();
				var s = CBattle.m_Instance == null ? "no battle" : CBattle.m_Instance.m_PvESequence.m_State?.GetType().Name;
				w.WriteLine("f" + i + " " + s);
				if (s != last) { o.WriteLine($"frame {i}: {s}"); last = s; }
			}
			foreach (var l in BattleFixture.Log) o.WriteLine(l.Length > 600 ? l.Substring(0, 600) : l);
		}
	}
}
