// Stand-in for CRI ADX2 / CriWare Atom (sound cue sheets and players): not available here, so the game's scripts run on this plain version.
// Nothing is heard. ACB files can't be read here, so a cue sheet is blank: every cue name or ID exists and is 0 ms long,
// unless a JSON list sits beside the ACB file ("<acb path>.json": {"cues":[{"name":"bgm01","id":0,"length":120000}]}, length in ms).
// A relative ACB path is read under Application.streamingAssetsPath, as the plug-in reads it.
// Playbacks run on game time (Engine.Ticking): Prep, then Playing, then ended after the cue's length; a looping cue plays until stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public class CriFsBinder : IDisposable
{
    public void Dispose() { }
}

public static class CriAtom
{
    private static readonly Dictionary<string, CriAtomCueSheet> s_CueSheets = new Dictionary<string, CriAtomCueSheet>();

    public static CriAtomCueSheet AddCueSheet(string name, string acbFile, string awbFile, CriFsBinder binder = null)
    {
        var sheet = new CriAtomCueSheet(name, acbFile, awbFile);
        sheet.acb = CriAtomExAcb.LoadAcbFile(binder, acbFile, awbFile);
        s_CueSheets[name ?? ""] = sheet;
        return sheet;
    }

    /// <summary>The sheet is loading until the next frame; its acb is null until then.</summary>
    public static CriAtomCueSheet AddCueSheetAsync(string name, string acbFile, string awbFile, CriFsBinder binder = null, bool loadAwbOnMemory = false)
    {
        var sheet = new CriAtomCueSheet(name, acbFile, awbFile);
        sheet.IsLoading = true;
        s_CueSheets[name ?? ""] = sheet;
        Action load = null;
        load = () =>
        {
            Engine.Ticking -= load;
            sheet.acb = CriAtomExAcb.LoadAcbFile(binder, acbFile, awbFile);
            sheet.IsLoading = false;
        };
        Engine.Ticking += load;
        return sheet;
    }

    public static CriAtomCueSheet GetCueSheet(string name)
    {
        CriAtomCueSheet sheet;
        s_CueSheets.TryGetValue(name ?? "", out sheet);
        return sheet;
    }

    public static void RemoveCueSheet(string name)
    {
        CriAtomCueSheet sheet;
        if (s_CueSheets.TryGetValue(name ?? "", out sheet))
        {
            s_CueSheets.Remove(name ?? "");
            if (sheet.acb != null)
            {
                sheet.acb.Dispose();
            }
        }
    }
}

public class CriAtomCueSheet
{
    public string name;
    public string acbFile;
    public string awbFile;
    public CriAtomExAcb acb;

    public bool IsLoading { get; internal set; }
    /// <summary>
    /// Always false in this stub, even when no cue list was found; in the plug-in it turns true
    /// when the ACB fails to load.
    /// </summary>
    public bool IsError { get { return false; } }

    public CriAtomCueSheet(string name, string acbFile, string awbFile)
    {
        this.name = name;
        this.acbFile = acbFile;
        this.awbFile = awbFile;
    }
}

public static class CriAtomEx
{
    public enum ResumeMode
    {
        AllPlayback = 0,
        PausedPlayback = 1,
        PreparedPlayback = 2,
    }

    public enum CueType
    {
        Polyphonic = 0,
        Sequential,
        Shuffle,
        Random,
        RandomNoRepeat,
        SwitchGameVariable,
        ComboSequential,
        SwitchSelector,
        TrackTransitionBySelector,
    }

    public struct CueInfo
    {
        public int id;
        public CueType type;
        public string name;
        public string userData;
        /// <summary>Length in milliseconds.</summary>
        public long length;
        public ushort[] categories;
        public short numLimits;
        public ushort numBlocks;
        public byte priority;
    }

    public struct FormatInfo
    {
        public int format;
        public int samplingRate;
        public long numSamples;
        public long loopOffset;
        public long loopLength;
        public int numChannels;
        public uint reserved;
    }

    /// <summary>Sampling rate the stand-in reports for every playback.</summary>
    internal const int SamplingRate = 48000;
}

public class CriAtomExAcb : IDisposable
{
    private readonly List<CriAtomEx.CueInfo> m_Cues = new List<CriAtomEx.CueInfo>();
    private readonly bool m_Blank = true;

    private CriAtomExAcb(string acbPath)
    {
        if (!string.IsNullOrEmpty(acbPath) && !Path.IsPathRooted(acbPath))
        {
            acbPath = Path.Combine(Application.streamingAssetsPath, acbPath);
        }
        string listPath = acbPath + ".json";
        if (string.IsNullOrEmpty(acbPath) || !File.Exists(listPath))
        {
            return;
        }
        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(listPath)))
        {
            JsonElement cues;
            if (!doc.RootElement.TryGetProperty("cues", out cues))
            {
                return;
            }
            foreach (JsonElement c in cues.EnumerateArray())
            {
                JsonElement v;
                var info = new CriAtomEx.CueInfo();
                info.name = c.TryGetProperty("name", out v) ? v.GetString() : "";
                info.id = c.TryGetProperty("id", out v) ? v.GetInt32() : m_Cues.Count;
                info.length = c.TryGetProperty("length", out v) ? v.GetInt64() : 0;
                info.userData = "";
                m_Cues.Add(info);
            }
            m_Blank = false;
        }
    }

    public static CriAtomExAcb LoadAcbFile(CriFsBinder binder, string acbPath, string awbPath)
    {
        return new CriAtomExAcb(acbPath);
    }

    public bool Exists(string cueName)
    {
        CriAtomEx.CueInfo info;
        return GetCueInfo(cueName, out info);
    }

    public bool Exists(int cueId)
    {
        CriAtomEx.CueInfo info;
        return GetCueInfo(cueId, out info);
    }

    public bool GetCueInfo(string cueName, out CriAtomEx.CueInfo info)
    {
        if (m_Blank)
        {
            info = new CriAtomEx.CueInfo { name = cueName, userData = "" };
            return true;
        }
        int index = m_Cues.FindIndex(c => c.name == cueName);
        info = index >= 0 ? m_Cues[index] : default(CriAtomEx.CueInfo);
        return index >= 0;
    }

    public bool GetCueInfo(int cueId, out CriAtomEx.CueInfo info)
    {
        if (m_Blank)
        {
            info = new CriAtomEx.CueInfo { id = cueId, name = "", userData = "" };
            return true;
        }
        int index = m_Cues.FindIndex(c => c.id == cueId);
        info = index >= 0 ? m_Cues[index] : default(CriAtomEx.CueInfo);
        return index >= 0;
    }

    public CriAtomEx.CueInfo[] GetCueInfoList()
    {
        return m_Cues.ToArray();
    }

    public void Dispose() { }
}

public abstract class CriAtomExVoicePool : IDisposable
{
    public uint identifier { get; protected set; }

    public void AttachDspTimeStretch() { }
    public void AttachDspPitchShifter() { }
    public void DetachDsp() { }
    public void Dispose() { }
}

public class CriAtomExStandardVoicePool : CriAtomExVoicePool
{
    /// <summary>
    /// The sizes are ignored and nothing limits how many voices play at once; in the plug-in a pool
    /// holds at most numVoices sounds at a time.
    /// </summary>
    public CriAtomExStandardVoicePool(int numVoices, int maxChannels, int maxSamplingRate, bool streamingFlag, uint identifier = 0)
    {
        this.identifier = identifier;
    }
}

/// <summary>One started sound: Prep on the frame it starts, Playing from the next frame, Removed once it has ended or been stopped.</summary>
public struct CriAtomExPlayback
{
    public enum Status
    {
        Prep = 0,
        Playing,
        Removed,
    }

    internal CriAtomExPlayer.Voice voice;

    internal CriAtomExPlayback(CriAtomExPlayer.Voice voice)
    {
        this.voice = voice;
    }

    public uint id { get { return voice == null ? uint.MaxValue : voice.id; } }

    public Status status
    {
        get
        {
            if (voice == null || voice.removed) return Status.Removed;
            return voice.started ? Status.Playing : Status.Prep;
        }
    }

    public Status GetStatus() { return status; }

    public bool GetNumPlayedSamples(out long numSamples, out int samplingRate)
    {
        if (voice == null || voice.removed)
        {
            numSamples = -1;
            samplingRate = -1;
            return false;
        }
        numSamples = (long)(voice.time * CriAtomEx.SamplingRate);
        samplingRate = CriAtomEx.SamplingRate;
        return true;
    }

    public long GetTime()
    {
        return voice == null || voice.removed ? -1 : (long)(voice.time * 1000.0);
    }

    public bool GetFormatInfo(out CriAtomEx.FormatInfo info)
    {
        info = default(CriAtomEx.FormatInfo);
        if (voice == null || voice.removed)
        {
            return false;
        }
        info.samplingRate = CriAtomEx.SamplingRate;
        info.numChannels = 2;
        // Always stereo at 48000 Hz, with the sample count taken from the cue length, and format
        // stays 0; the plug-in reports the data's real format.
        info.numSamples = voice.lengthMs * CriAtomEx.SamplingRate / 1000;
        return true;
    }

    public void Stop() { Stop(false); }

    /// <summary>
    /// ignoresReleaseTime is ignored and the voice ends at once; in the plug-in, false lets the
    /// release envelope play out before the sound is removed.
    /// </summary>
    public void Stop(bool ignoresReleaseTime)
    {
        if (voice != null) voice.Remove();
    }

    public void Pause() { if (voice != null) voice.paused = true; }

    /// <summary>
    /// The mode is ignored here; in the plug-in, PausedPlayback resumes only sounds paused with
    /// Pause, and PreparedPlayback only those started paused.
    /// </summary>
    public void Resume(CriAtomEx.ResumeMode mode) { if (voice != null) voice.paused = false; }

    public bool IsPaused() { return voice != null && voice.paused; }
}

public class CriAtomExPlayer : IDisposable
{
    public enum Status
    {
        Stop = 0,
        Prep,
        Playing,
        PlayEnd,
        Error,
    }

    private static uint s_NextId;

    /// <summary>Stand-in only, for host/ (what would be heard): each started cue's name, length in ms and volume.</summary>
    public static event Action<string, long, float> Started;

    internal class Voice
    {
        public uint id;
        public long lengthMs;
        public bool loop;
        public double time;
        public bool started;
        public bool paused;
        public bool removed;
        public CriAtomExPlayer owner;

        public void Remove()
        {
            if (removed) return;
            removed = true;
            Engine.Ticking -= Tick;
            owner.m_Voices.Remove(this);
        }

        public void Tick()
        {
            if (removed) return;
            if (!started)
            {
                started = true;
                return;
            }
            if (paused || owner.m_Paused) return;
            float ratio = owner.m_TimeStretchRatio > 0f ? owner.m_TimeStretchRatio : 1f;
            time += Time.deltaTime / ratio;
            if (!loop && time * 1000.0 >= lengthMs)
            {
                owner.m_Ended = true;
                Remove();
            }
        }
    }

    private readonly List<Voice> m_Voices = new List<Voice>();
    private CriAtomExAcb m_Acb;
    private string m_CueName;
    private int m_CueId = -1;
    private bool m_Loop;
    private long m_StartTimeMs;
    private bool m_Paused;
    private bool m_Ended;
    private bool m_HasStarted;
    private float m_TimeStretchRatio = 1f;

    public float volume { get; private set; } = 1f;
    public float pitch { get; private set; }
    public uint voicePoolIdentifier { get; private set; }
    public int fadeInTime { get; private set; }
    public int fadeOutTime { get; private set; }

    public CriAtomExPlayer() { }

    public CriAtomExPlayer(int maxPath, int maxPathStrings) { }

    public void SetCue(CriAtomExAcb acb, string name)
    {
        m_Acb = acb;
        m_CueName = name;
        m_CueId = -1;
    }

    public void SetCue(CriAtomExAcb acb, int id)
    {
        m_Acb = acb;
        m_CueName = null;
        m_CueId = id;
    }

    public void SetVolume(float v) { volume = v; }
    public void SetPitch(float p) { pitch = p; }
    public void Loop(bool sw) { m_Loop = sw; }
    public void SetStartTime(long startTimeMs) { m_StartTimeMs = startTimeMs; }
    public void SetVoicePoolIdentifier(uint identifier) { voicePoolIdentifier = identifier; }
    public void SetDspTimeStretchRatio(float ratio) { m_TimeStretchRatio = ratio; }
    public void AttachFader() { }
    public void DetachFader() { }
    public void SetFadeInTime(int ms) { fadeInTime = ms; }
    public void SetFadeOutTime(int ms) { fadeOutTime = ms; }
    /// <summary>
    /// Both do nothing in this stub. In the plug-in they apply settings changed since Start, such
    /// as volume and pitch, to sounds already playing; here a later SetVolume is never reported.
    /// </summary>
    public void Update(CriAtomExPlayback playback) { }
    public void UpdateAll() { }

    public CriAtomExPlayback Start()
    {
        CriAtomEx.CueInfo info = default(CriAtomEx.CueInfo);
        bool found = m_Acb != null && (m_CueName != null ? m_Acb.GetCueInfo(m_CueName, out info) : m_Acb.GetCueInfo(m_CueId, out info));
        if (!found)
        {
            return new CriAtomExPlayback(null);
        }
        var voice = new Voice
        {
            id = ++s_NextId,
            lengthMs = info.length,
            loop = m_Loop,
            time = m_StartTimeMs / 1000.0,
            owner = this,
        };
        m_Voices.Add(voice);
        m_HasStarted = true;
        m_Ended = false;
        m_Paused = false;
        Engine.Ticking += voice.Tick;
        Started?.Invoke(info.name ?? m_CueName, info.length, volume);
        return new CriAtomExPlayback(voice);
    }

    public void Stop() { Stop(false); }

    /// <summary>
    /// Here too the flag is ignored and every voice ends at once, with none of the plug-in's
    /// release phase.
    /// </summary>
    public void Stop(bool ignoresReleaseTime)
    {
        foreach (Voice v in m_Voices.ToArray())
        {
            v.Remove();
        }
        m_HasStarted = false;
    }

    public void StopWithoutReleaseTime() { Stop(true); }

    public void Pause() { m_Paused = true; }

    public void Pause(bool sw) { m_Paused = sw; }

    public void Resume(CriAtomEx.ResumeMode mode) { m_Paused = false; }

    public bool IsPaused() { return m_Paused; }

    public Status GetStatus()
    {
        if (m_Voices.Count > 0)
        {
            foreach (Voice v in m_Voices)
            {
                if (v.started) return Status.Playing;
            }
            return Status.Prep;
        }
        if (m_HasStarted && m_Ended) return Status.PlayEnd;
        return Status.Stop;
    }

    public void Dispose()
    {
        Stop(true);
    }
}
