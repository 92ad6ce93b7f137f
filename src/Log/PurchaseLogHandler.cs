/*
 * Collects Unity log messages from any thread into a shared list that keeps only the 100 most
 * recent entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Log {
    public static class LogHandler {
        private const int MaxLogs = 100;
        private static readonly object LockObject = new object();
        private static readonly List<LogItem> Logs = new List<LogItem>();

        public static void Initialize() {
            Application.logMessageReceivedThreaded += (condition, trace, type) => {
                lock (LockObject) {
                    Logs.Add(new LogItem { Condition = condition, Trace = trace, Type = type });
                    // The oldest entries are removed first, so the 101st message pushes out the
                    // first.
                    while (Logs.Count > MaxLogs) {
                        Logs.RemoveAt(0);
                    }
                }
            };
        }

        public static IEnumerable<LogItem> GetLogs() {
            // The lock stays held while the caller enumerates, so new messages wait until the
            // iteration ends or the enumerator is disposed.
            lock (LockObject) {
                foreach (var item in Logs) {
                    yield return item;
                }
            }
        }
    }

    public class LogItem {
        public string Condition { get; set; }
        public string Trace { get; set; }
        public LogType Type { get; set; }
    }
}
