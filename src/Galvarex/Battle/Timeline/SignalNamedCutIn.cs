using UnityEngine;

namespace Galvarex.Battle.Timeline
{
    public class SignalNamedCutIn : MonoBehaviour
    {
        public UnityEngine.Events.UnityAction m_StartNamedCutIn { get; set; }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// TL用開始処理
        /// 一区間のみ再生されるようになっています(時間経過してもEndしない)
        /// </summary>
        public void StartNamedCutIn()
        {
            // Timeline signal that starts the named cut-in once; nothing happens if no callback
            // was set.
            m_StartNamedCutIn?.Invoke();
        }

        // 各種データのセット
        public void SetData(UnityEngine.Events.UnityAction i_Start)
        {
            m_StartNamedCutIn = i_Start;
        }
    }

}
