// Stand-in for the SmartBeat SDK (crash reporting with log breadcrumbs): not available here, so the game's scripts run on this plain version.
// No crash report is ever sent, so the breadcrumb lines are only kept in memory (the latest 100).
using System.Collections.Generic;

namespace SmartBeat
{
    public static class SmartBeat
    {
        private const int MaxLines = 100;
        private static readonly Queue<string> s_Lines = new Queue<string>();

        public static IEnumerable<string> Lines { get { return s_Lines; } }

        public static void log(string message)
        {
            s_Lines.Enqueue(message);
            while (s_Lines.Count > MaxLines) s_Lines.Dequeue();
        }
    }
}
