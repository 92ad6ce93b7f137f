/*
 * On Start, finds the cut-in's director under "timeline_root" and the CutInTimelineData above it,
 * then fires the data's played callback. It then shows the cut-in character with the data's
 * texture, or hides the character when there is none. SetData must have filled the data before
 * this component starts.
 */
using UnityEngine;
using UnityEngine.Playables;
using Galvarex.Battle.Timeline;

namespace Galvarex.Battle.Timeline
{
    //CutIn用の紐づけ
    public class SpecialSkillCutInEffectBinder : MonoBehaviour
    {

        private PlayableDirector m_PlayableDirector = null;    //PlayableDirector

        private CutInTimelineData m_CutInTimelineData = null;      //親のタイムラインを制御するクラス

        public void Start()
        {

            var player_chara = transform.Find("timeline_root");
            m_PlayableDirector = player_chara.GetComponent<PlayableDirector>();

            m_CutInTimelineData = GetComponentInParent<CutInTimelineData>();
            if (m_CutInTimelineData == null) return;    //nullだったらおしまい

            m_CutInTimelineData.m_PlayedEvent?.Invoke();

            Transform chara = gameObject.transform.Find("timeline_root/chara_root/chara");    //CutIn用のキャラプレハブ
            MeshRenderer mesh_render = chara.GetComponent<MeshRenderer>();

            if (m_CutInTimelineData.m_CutinTexture == null)
            {
                chara.gameObject.SetActive(false);
                return;
            }

            //CutIn専用のテクスチャに置き換える
            mesh_render.material.SetTexture("_MainTex", m_CutInTimelineData.m_CutinTexture);
        }

    }
}
