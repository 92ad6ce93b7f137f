/*
 * Timeline signal receiver that plays a sound effect chosen in the inspector either by number or
 * by name, and turns that choice into a six-digit "SE_" kind key. PlaySE sends m_SENo or m_SEName
 * to Game.CSound depending on m_SeType. GetKindSE derives the key without playing anything.
 */
using Galvarex.MD;
using UnityEngine;

namespace Galvarex.Battle.Timeline
{
    public class SignalSE : MonoBehaviour
    {
        // 参照する情報の種類　数値・ファイル名
        public enum InputType
        {
            Number,
            Name,
        }

        [HideInInspector]
        public InputType m_SeType;
        [HideInInspector]
        public int m_SENo;
        [HideInInspector]
        public string m_SEName;

        void Awake()
        {
        }

        // Use this for initialization
        void Start()
        {

        }


        void OnDestroy()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        // この関数をよぶことで再生開始されるようにする
        public void PlaySE()
        {
            switch (m_SeType)
            {
                case InputType.Number:
                    // 番号から再生
                    Game.CSound.PlaySE(m_SENo);
                    break;
                case InputType.Name:
                    // ファイル名を検索して再生
                    Game.CSound.PlaySE(m_SEName);
                    break;
                default:
                    break;

            }
        }

        public string GetKindSE()
        {
            // The name is checked first for both input types, so a Number entry with no m_SEName
            // also yields an empty key.
            if(string.IsNullOrEmpty(m_SEName)){
                return "";
            }
            switch (m_SeType)
            {
                case InputType.Number:
                    // 番号から再生
                    return string.Format("SE_{0:D6}" , m_SENo);
                case InputType.Name:
                    // SE_SkillHit1
                    string[] split = m_SEName.Split('_');
                    if(split.Length>=2)
                    {
                        int no = 0;
                        if(!int.TryParse(split[1] , out no)){
                            return "";
                        }
                        return string.Format("SE_{0:D6}", no);
                    }
                    break;
                default:
                    break;
            }
            return "";
        }
    }

}
