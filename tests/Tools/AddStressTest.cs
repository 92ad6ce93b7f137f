/*
 * Checks AddStress's worker threads. Start resets the engine, adds the component with a work time,
 * runs one frame so two threads spawn, then waits until each thread's counter is above zero. The
 * tests then wait for the threads to end, either at m_workTimeSec or after Application.Quit.
 */
using System.Collections.Generic;
using System.Threading;
using Galvarex.AdvTester;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Tools
{
	/// <summary>AddStress: its worker threads start when asked and stop by themselves at the set time, or when play stops.</summary>
	[Collection("Engine")]
	public class AddStressTest
	{
		private static List<Thread> Threads(AddStress s) =>
			(List<Thread>)typeof(AddStress).GetField("m_threads", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(s);

		private static AddStress Start(int workTimeSec)
		{
			Engine.Reset();
			var s = new GameObject("Stress").AddComponent<AddStress>();
			s.m_workTimeSec = workTimeSec;
			s.m_threadCalcCnt = 1000;
			s.m_addStressOnSubThread = true;
			Engine.Frame();
			Assert.Equal(2, Threads(s).Count);
			// Polls up to 500 times at 10 ms, about five seconds, until no counter is zero.
			for (int i = 0; i < 500 && s.m_cnts.Exists(c => c == 0); i++) Thread.Sleep(10);
			Assert.True(s.m_cnts.TrueForAll(c => c > 0), "both threads work");
			return s;
		}

		private static void AssertEnded(AddStress s)
		{
			// Each thread gets five seconds to end.
			foreach (var th in Threads(s)) Assert.True(th.Join(5000), "thread " + th.Name + " ended");
		}

		[Fact]
		public void ThreadsStopAtTheSetTime()
		{
			AddStress s = Start(1);
			AssertEnded(s);
			// Reaching the work time clears the flag.
			Assert.False(s.m_addStressOnSubThread);
			Engine.Frame();
			Assert.Empty(Threads(s).FindAll(t => t.IsAlive));
		}

		[Fact]
		public void ThreadsStopWhenPlayStops()
		{
			AddStress s = Start(300);
			Application.Quit();
			AssertEnded(s);
			Engine.Reset();
		}
	}
}
