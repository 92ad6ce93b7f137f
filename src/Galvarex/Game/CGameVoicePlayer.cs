/*
 * Plays a sequence of voice clips one after another, driven by per-frame calls. Play builds a
 * playlist of (clip name, sheet name, delay) entries and starts the first through PlayStart. The
 * caller then calls Update every frame until it returns true. Update starts the next entry once
 * the measured time passes m_NextPlayTime, and it ends the sequence when the list runs out or a
 * start fails. FadeOut ramps the latest clip's volume to zero through m_FadeVolume and then ends
 * the sequence. Destroy stops every started clip and unloads every loaded sheet.
 */
using System.Collections.Generic;

namespace Galvarex.Game;

public class CGameVoicePlayer
{
    public enum Status
    {
        None,
        Preparation,
        Playing,
        End,
    }

    /// <summary>
    /// Shared by all instances and incremented in the constructor before being copied, so the first
    /// instance's handle is 1.
    /// </summary>
    private static long m_HandleCounter = 0;

    public long m_Handle;
    public Status m_Status;

    string m_VoicePackID;

    /// <summary>
    /// Item1 is the clip name and Item2 is the sheet name; an empty sheet name is derived in
    /// PlayStart. Item3 is the delay in seconds after the previous clip's length, and the first
    /// entry's Item3 is never read.
    /// </summary>
    List<(string, string, float)> m_PlayList = new List<(string, string, float)>();
    /// <summary>
    /// Holds only handles that PlayVoice returned successfully; the last one is the current clip.
    /// </summary>
    List<long> m_PlayHandleList = new List<long>();
    /// <summary>
    /// Gets a LoadVoice handle even when the following PlayVoice fails, so Destroy still unloads
    /// that sheet.
    /// </summary>
    List<long> m_PackLoadHandleList = new List<long>();

    /// <summary>
    /// Index of the next entry to start; PlayStart advances it only on success.
    /// </summary>
    int m_Index;
    float m_NextPlayTime;
    /// <summary>
    /// App time when the current clip was first seen stopped, or -1 until then; PlayStart resets
    /// it.
    /// </summary>
    float m_StarTime;
    float m_PlayLength;
    /// <summary>
    /// Passed to every PlayVoice in the sequence, not only the first. The data overload of Play
    /// leaves it at 0.
    /// </summary>
    long m_PlayStartTime;

    SelbeDex.CPos1Move m_FadeVolume = new SelbeDex.CPos1Move();
    bool m_bFadeOut;

    /// <summary>
    /// Counts Update calls that met the time threshold. The next entry starts only on the second
    /// such call, one frame after the threshold is reached.
    /// </summary>
    int m_EndAfterTime;

    public CGameVoicePlayer()
    {
        m_HandleCounter++;
        m_Handle = m_HandleCounter;
        m_Status = Status.Preparation;
        m_FadeVolume.Init(1.0f);
    }

    /// <returns>true : 再生終了</returns>
    public bool Update()
    {
        bool bEnd = false;

        // The fade runs regardless of status. While it moves, only the latest clip's volume is
        // set, and when it stops the whole sequence ends.
        if (m_bFadeOut == true)
        {
            m_FadeVolume.Update();
            if (m_FadeVolume.IsMove() == true)
            {
                long nowHandle = GetNowPlayHandle();
                if (nowHandle != -1)
                {
                    CSound.SetVolumeVoice(nowHandle, m_FadeVolume.GetPos());
                }
            }
            else
            {
                Destroy();
                m_Status = Status.End;
                bEnd = true;
            }
        }

        if (m_Status == Status.Playing)
        {
            float curTime = 0.0f;

            // Uses the engine's play time while the clip plays. After the clip stops, time is
            // estimated as its length plus the time since the stop was noticed. Example: with a
            // 2.5 s clip and a next delay of 0.5, the threshold is 3.0, reached 0.5 s after the
            // stop.
            float playTime = CSound.GetPlayTimeVoice(GetNowPlayHandle());
            if (playTime != -1.0f && CSound.IsPlayingVoice(GetNowPlayHandle()) == true)
            {
                curTime = playTime;
            }
            else
            {
                if (m_StarTime == -1.0f)
                {
                    m_StarTime = SelbeDex.CTime.GetTimeApp();
                }

                // With no entries left, the sequence ends as soon as the clip stops, without
                // waiting for a threshold.
                if (m_Index >= m_PlayList.Count)
                {
                    Destroy();
                    m_Status = Status.End;
                    bEnd = true;
                }
                else
                {
                    curTime = m_PlayLength +
                              (SelbeDex.CTime.GetTimeApp() - m_StarTime);
                }
            }


            // A next entry can start while the current clip still plays, as long as its delay
            // keeps the threshold at or below the clip's play time.
            if (bEnd == false && curTime >= m_NextPlayTime)
            {
                m_EndAfterTime++;
                if (m_EndAfterTime > 1)
                {
                    if (m_Index >= m_PlayList.Count)
                    {
                        Destroy();
                        m_Status = Status.End;
                        bEnd = true;
                    }
                    else
                    {
                        // No new entries start during a fade, so the fade decides when the
                        // sequence ends.
                        if (m_bFadeOut == false)
                        {
                            if (PlayStart() == false)
                            {
                                Destroy();
                                m_Status = Status.End;
                                bEnd = true;
                            }
                        }
                    }
                }
            }
        }


        return bEnd;
    }

    /// <summary>
    /// The lists are not cleared, so a second call repeats the stop and unload calls on the same
    /// handles.
    /// </summary>
    public void Destroy()
    {
        foreach (long handle in m_PlayHandleList)
        {
            CSound.StopVoice(handle);
        }

        foreach (long handle in m_PackLoadHandleList)
        {
            CSound.VoiceUnload(handle);
        }
    }

    public bool Play(string i_VoicePackID, Galvarex.MD.DCharacterVoiceData i_VoiceData)
    {
        m_VoicePackID = i_VoicePackID;

        string voiceName = i_VoiceData.m_MainData[0].m_sFile;
        // With the common flag set, every name in the sequence gets the pack ID as a prefix.
        if (i_VoiceData.m_bCommonFlag == true)
        {
            voiceName = m_VoicePackID + voiceName;
        }

        m_PlayList.Add((voiceName, i_VoiceData.m_MainData[0].m_sPackFile, 0.0f));

        // Additions are appended in order until the first one with an empty ID. Any after it are
        // ignored.
        foreach (var addition in i_VoiceData.m_Addition)
        {
            if (string.IsNullOrEmpty(addition.m_sID) == true)
            {
                break;
            }

            voiceName = addition.m_sID;
            if (i_VoiceData.m_bCommonFlag == true)
            {
                voiceName = m_VoicePackID + voiceName;
            }

            m_PlayList.Add((voiceName, addition.m_sPackFile, addition.m_fTiming));
        }

        bool bRet = PlayStart();
        // Status becomes Playing whatever PlayStart returned, and the caller sees the result only
        // through the return value.
        m_Status = Status.Playing;
        return bRet;
    }

    /// <summary>
    /// ボイスの再生開始
    /// </summary>
    /// <param name="i_StartTime">-1:先頭から 0:途中から 0以上:指定時間で再生を試みる</param>
    public bool Play(string i_VoicePackID, string i_VoiceFileName, string i_VoiceCueSheetName, long i_StartTime = -1)
    {
        m_VoicePackID = i_VoicePackID;
        m_PlayList.Add((i_VoiceFileName, i_VoiceCueSheetName, 0.0f));
        m_PlayStartTime = i_StartTime;
        bool bRet = PlayStart();
        m_Status = Status.Playing;
        return bRet;
    }

    private bool PlayStart()
    {
        string name = m_PlayList[m_Index].Item1;
        string sheetName = m_PlayList[m_Index].Item2;
        if (string.IsNullOrEmpty(sheetName) == true)
        {
            // Cuts the clip name just before its fourth underscore. Example: "a_b_c_d_e" has its
            // fourth '_' at 7, giving "a_b_c_d". Each search starts after the previous hit, so a
            // name with fewer underscores gets -1, which restarts the next search from the start.
            int pos = -1;
            for (int i = 0; i < 4; i++)
            {
                pos = name.IndexOf('_', pos + 1);
            }

            sheetName = name.Substring(0, pos);
        }


        // The sheet is loaded and recorded before playing, so Destroy releases it even if the play
        // fails.
        long packHandle = CSound.LoadVoice(sheetName, false);
        m_PackLoadHandleList.Add(packHandle);

        long voiceHandle = CSound.PlayVoice(sheetName, name, m_PlayStartTime);
        // On failure the index and timings stay unchanged.
        if (voiceHandle == -1)
        {
            return false;
        }

        m_PlayHandleList.Add(voiceHandle);

        // Milliseconds to seconds, so 2500 becomes 2.5.
        m_PlayLength = CSound.GetVoiceLength(packHandle, name) / 1000.0f;
        m_NextPlayTime = m_PlayLength;

        // The last entry's threshold is its own length with no delay added.
        if (m_Index + 1 < m_PlayList.Count)
        {
            m_NextPlayTime += m_PlayList[m_Index + 1].Item3;
        }

        m_Index++;
        // Resets the stop timestamp and frame counter for the new clip.
        m_StarTime = -1;
        m_EndAfterTime = 0;
        return true;
    }

    public long GetNowPlayHandle()
    {
        int max = m_PlayHandleList.Count;
        if (max > 0)
        {
            // The most recently started clip, or -1 when none has started.
            return m_PlayHandleList[max - 1];
        }

        return -1;
    }

    public void FadeOut(float i_Time)
    {
        // A linear ramp to 0 over i_Time, which Update applies to the current clip.
        m_FadeVolume.MoveTime(0.0f, i_Time, SelbeDex.CCounter.EType.Linear);
        m_bFadeOut = true;
    }
}
