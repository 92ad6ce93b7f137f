/*
 * Timeline signal receiver that plays a voice file named in the inspector. PlayVoice needs a
 * TLVoicePack on a parent and stops the voice held by any parent SpecialSkillTimeline. It then
 * picks the voice pack: the TLVoicePack's ID when no battle instance exists, or m_PackID assigned
 * from outside during battle. The returned handle is registered with that SpecialSkillTimeline.
 */
using UnityEngine;
using Galvarex.Game;
using UnityEngine.Timeline;

namespace Galvarex.Battle.Timeline
{
    public class SignalVoice : MonoBehaviour
    {
        [SerializeField] private string m_FileName = "";
        public string m_PackID { private get; set; }

        void Awake()
        {
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public void PlayVoice()
        {
            TLVoicePack tlvoice = GetComponentInParent<TLVoicePack>();
            if(tlvoice == null){
                return;
            }

            long handle = -1;

            var special_skill_timeline = GetComponentInParent<SpecialSkillTimeline>();
            // The stop happens before the empty-name checks below, so a signal with no file still
            // silences the previous voice.
            special_skill_timeline?.StopVoice();

            if(CBattle.m_Instance == null){
                string voice_pack_id = tlvoice.GetVoicePackID();            
                if (string.IsNullOrEmpty(m_FileName) || string.IsNullOrEmpty(voice_pack_id)){
                    return;
                }

                // 直接ファイル名を記載
                handle = Game.CGameVoice.PlayFile(voice_pack_id, m_FileName);
            }else{
                if(string.IsNullOrEmpty(m_PackID) || string.IsNullOrEmpty(m_FileName)){
                    return;
                }
                // 直接ファイル名を記載
                handle = Game.CGameVoice.PlayFile(m_PackID, m_FileName);
            }

            special_skill_timeline?.AddVoiceHnadle(handle);
        }

        public bool IsGenre(string i_Genre){
            // Plain substring test on the file name, case-sensitive.
            return m_FileName.Contains(i_Genre);
        }

        public string GetFileName(){
            return m_FileName;
        }
    }
}
