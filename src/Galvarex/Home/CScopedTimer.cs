/*
 * Times a scope: the constructor starts a Stopwatch and Dispose reads the elapsed time, so
 * wrapping code in a using block measures it from construction to disposal.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Obdanor.Feature;
using Galvarex.Network;
using Galvarex.MD;
using Galvarex.Game;
using SelbeDex;

namespace Galvarex.Home
{
    public class CScopedTimer : IDisposable
    {
        private Stopwatch mStopWatch;
        private string mName;

        public CScopedTimer(string name)
        {
            mName = name;
            mStopWatch = new Stopwatch();
            mStopWatch.Start();
        }

        public void Dispose()
        {
            TimeSpan time = mStopWatch.Elapsed;
        }
    }
}
