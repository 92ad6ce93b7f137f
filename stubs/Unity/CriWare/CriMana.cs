// Stand-in for CRI Sofdec2 / CriMana (movie playback): not available here, so the game's scripts run on this plain version.
// Nothing is shown. A movie file can't be decoded here, so every movie is blank (0 long): after Start it is Prep,
// Playing from the next frame (Engine.Ticking), then PlayEnd; a looping movie plays until stopped.
using System;
using UnityEngine;

namespace CriMana
{
    public class Player : IDisposable
    {
        public enum Status
        {
            Stop,
            Dechead,
            WaitPrep,
            Prep,
            Ready,
            Playing,
            PlayEnd,
            Error,
            StopProcessing,
            ReadyForRendering,
        }

        public enum SetMode
        {
            New,
            Append,
            AppendRepeatedly,
        }

        public delegate void StatusChangeCallback(Status status);

        public StatusChangeCallback statusChangeCallback;

        private Status m_Status = Status.Stop;
        private bool m_Subscribed;
        private bool m_StartAsked;
        private double m_Time;

        public string moviePath { get; private set; }
        public float volume { get; private set; } = 1f;
        public bool loop { get; private set; }
        public bool isPaused { get; private set; }
        /// <summary>Length in seconds; blank movies are 0 long.</summary>
        public float length { get; set; }

        public Status status { get { return m_Status; } }

        /// <summary>
        /// This stub only stores the path and returns true, ignoring the binder and the set mode,
        /// unlike CriMana, where Append queues the file to play on after the current movie.
        /// </summary>
        public bool SetFile(CriFsBinder binder, string moviePath, SetMode setMode = SetMode.New)
        {
            this.moviePath = moviePath;
            return true;
        }

        public float speed { get; private set; } = 1f;

        public void SetVolume(float volume) { this.volume = volume; }

        /// <summary>Playback rate: 1 is normal speed.</summary>
        public void SetSpeed(float speed) { this.speed = speed; }
        public void Loop(bool sw) { loop = sw; }
        public void Pause(bool sw) { isPaused = sw; }
        public bool IsPaused() { return isPaused; }

        /// <summary>Time played, in microseconds.</summary>
        public long GetTime() { return (long)(m_Time * 1000000.0); }

        public void Prepare()
        {
            if (m_Status == Status.Stop || m_Status == Status.PlayEnd)
            {
                SetStatus(Status.Prep);
                Subscribe(true);
            }
        }

        public void Start()
        {
            m_Time = 0;
            isPaused = false;
            SetStatus(Status.Prep);
            Subscribe(true);
            m_StartAsked = true;
        }

        public void Stop()
        {
            Subscribe(false);
            m_StartAsked = false;
            SetStatus(Status.Stop);
        }

        public void Dispose()
        {
            Subscribe(false);
        }

        private void Subscribe(bool on)
        {
            if (on == m_Subscribed) return;
            m_Subscribed = on;
            if (on) Engine.Ticking += Tick;
            else Engine.Ticking -= Tick;
        }

        private void SetStatus(Status s)
        {
            if (m_Status == s) return;
            m_Status = s;
            statusChangeCallback?.Invoke(s);
        }

        private void Tick()
        {
            if (m_Status == Status.Prep)
            {
                SetStatus(m_StartAsked ? Status.Playing : Status.Ready);
                return;
            }
            if (m_Status == Status.Ready && m_StartAsked)
            {
                SetStatus(Status.Playing);
                return;
            }
            if (m_Status != Status.Playing || isPaused) return;
            m_Time += Time.deltaTime * speed;
            if (!loop && m_Time >= length)
            {
                Subscribe(false);
                m_StartAsked = false;
                SetStatus(Status.PlayEnd);
            }
        }
    }
}

/// <summary>A movie on a renderer; Play, Stop and Pause go to its player.</summary>
public class CriManaMovieController : MonoBehaviour
{
    public string moviePath;
    public bool loop;
    public bool playOnStart;
    public bool additiveMode;
    public Material material;

    private CriMana.Player m_Player;

    public CriMana.Player player
    {
        get
        {
            if (m_Player == null) m_Player = new CriMana.Player();
            return m_Player;
        }
    }

    protected virtual void Start()
    {
        if (playOnStart) Play();
    }

    public void Play()
    {
        player.SetFile(null, moviePath);
        player.Loop(loop);
        player.Start();
    }

    public void Stop() { player.Stop(); }

    public void Pause(bool sw) { player.Pause(sw); }

    protected virtual void OnDestroy()
    {
        if (m_Player != null) m_Player.Dispose();
    }
}

/// <summary>A movie on a UI Graphic.</summary>
public class CriManaMovieControllerForUI : CriManaMovieController
{
}
