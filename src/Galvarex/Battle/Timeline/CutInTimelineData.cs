/*
 * Holds what one cut-in playback needs: its director, the texture, and the start and stop
 * callbacks. SetData fills these in, and the cut-in binder under this object reads them later.
 * SetData also looks two levels above the director for a "CutinVoice" object. When that object
 * exists, MainEffectTimelineData.ChoiceVoicePattern picks the pack and pattern for the given units
 * on that voice director.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Playables;
using Galvarex.Unit;
using Galvarex.MD;

namespace Galvarex.Battle.Timeline
{
    // CutIn再生データ
    public class CutInTimelineData : MonoBehaviour 
    {

        public PlayableDirector m_PlayableDirector { get; set; } = null;

        //CutIn用のヴォイスを持ったタイムラインデータ
        public PlayableDirector m_VoicePlayableDirector { get; set; } = null;

        public Texture m_CutinTexture { get; private set; } = null;	// CutInテクスチャ
        public Action m_PlayedEvent { get; private set; } = null;	// CutIn再生開始時に呼ばれます
        public Action<PlayableDirector> m_StopedEvent { get; private set; } = null; // CutIn終了時に呼ばれます
        private List<AbstractUnit> m_Units = null; // 誰のCutInか判定するために必要

        public void SetData( PlayableDirector i_PlayableDirector, List<AbstractUnit> i_Units, Action i_PlayedEvent, Action<PlayableDirector> i_StopedEvent, Texture i_CutinTexture )
        {
            m_PlayableDirector = i_PlayableDirector;
            m_Units = i_Units;
            m_PlayedEvent = i_PlayedEvent;
            m_StopedEvent = i_StopedEvent;
            // The director must sit at least two levels deep, because the voice lookup below reads
            // its transform's parent's parent.
            m_CutinTexture = i_CutinTexture;

            //カットインボイス系
            var cut_in_voice_obj = m_PlayableDirector.transform.parent.parent.Find("CutinVoice");
            if( cut_in_voice_obj != null )
            {
                m_VoicePlayableDirector = cut_in_voice_obj.GetComponent<PlayableDirector>();
                //プレイヤー＆エネミーのボイスパターン変更
                MainEffectTimelineData.ChoiceVoicePattern(m_VoicePlayableDirector, i_Units);
            }

        }

        // 終了したか判定
        public bool IsEnd()
        {
            // Counts as ended only once time is strictly past the duration, so a director sitting
            // exactly at its duration still counts as playing.
            return ( m_PlayableDirector.time > m_PlayableDirector.duration );
        }
    }
}
