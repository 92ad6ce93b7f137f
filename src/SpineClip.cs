/*
 * Makes this object mirror a Spine object under the director's "spine_root" while chosen timeline
 * clips play. AddClip registers each clip with the name of its source object. Every LateUpdate,
 * SetClipIndex finds the clip that covers the director's current time, turning the renderer and
 * SkeletonAnimation off when none does and back on when one starts. SetSpineData then copies the
 * source's transform, sorting settings and material property block. m_PlayableDirector must be set
 * before any clip is added, and a one-shot m_LateFunc runs after the copy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using System.Linq;
public class SpineClip : MonoBehaviour
{
    private struct ClipContext
    {
        public TimelineClip m_Clip;
        public string m_SrcSpineName;
    }
    private List<ClipContext> m_ClipList {get; set; } = new List<ClipContext>();
    public PlayableDirector m_PlayableDirector {get;set;} 
    /// <summary>
    /// -1 means no clip covers the current time.
    /// </summary>
    private int m_NowClipIndex = -1;
    private MeshRenderer m_Mesh;
    private MeshRenderer m_SrcMesh;
    private UnityEngine.Events.UnityAction m_LateFunc;

    private void Awake()
    {
        m_Mesh = GetComponent<MeshRenderer>();
    }
    public void LateUpdate()
    {
        SetClipIndex();
        SetSpineData();

        // The callback is cleared after running, so it fires at most once per assignment.
        m_LateFunc?.Invoke();
        m_LateFunc = null;
    }

    // Update is called once per frame
    public void Update()
    {
    }

    private void SetSpineData()
    {
        if(m_ClipList.Count == 0){
            return;
        }
        if (m_NowClipIndex < 0){
            return;
        }
        // The source is looked up by path each frame; if it is missing, the copy is skipped and
        // the current transform and sorting stay as they are.
        Transform src_obj = m_PlayableDirector.transform.Find("spine_root/" + m_ClipList[m_NowClipIndex].m_SrcSpineName);
        if(src_obj == null){
            return;
        }

        transform.localScale = src_obj.localScale;
        transform.rotation = src_obj.rotation;
        transform.position = src_obj.position;

        m_Mesh.sortingLayerName = m_SrcMesh.sortingLayerName;
        m_Mesh.sortingLayerID = m_SrcMesh.sortingLayerID;
        m_Mesh.sortingOrder = m_SrcMesh.sortingOrder;

        // A fresh MaterialPropertyBlock receives the source renderer's per-renderer overrides and
        // hands them to this renderer.
        MaterialPropertyBlock pb = new MaterialPropertyBlock();
        m_SrcMesh.GetPropertyBlock(pb);
        m_Mesh.SetPropertyBlock(pb);
    }

    public void AddClip(TimelineClip i_Clip , string i_SrcName){
        m_ClipList.Add(new ClipContext(){
            m_Clip = i_Clip,
            m_SrcSpineName = i_SrcName
        });
    }

    private void SetClipIndex(){
        if(m_NowClipIndex >= 0){
            // A clip covers the range from start up to, but not including, end. With clips A from
            // 0 to 1 and B from 1 to 2 at time 1.0, A no longer matches, the scan picks B, and B's
            // renderer becomes the new source.
            if(m_PlayableDirector.time < m_ClipList[m_NowClipIndex].m_Clip.start 
                || m_ClipList[m_NowClipIndex].m_Clip.end <= m_PlayableDirector.time ){
                m_NowClipIndex = -1;

                // The scan runs in list order, so when clips overlap the one added first wins.
                foreach(var i in m_ClipList.Select((Value, Index) => new { Value, Index })){
                    if(i.Value.m_Clip.start <= m_PlayableDirector.time && m_PlayableDirector.time < i.Value.m_Clip.end){
						m_NowClipIndex = i.Index;
						break;
                    }
                }
                if (m_NowClipIndex == -1){
                    gameObject.GetComponent<MeshRenderer>().enabled = false;
                    gameObject.GetComponent<Spine.Unity.SkeletonAnimation>().enabled = false;
                    return;
                }

                Transform src_obj = m_PlayableDirector.transform.Find("spine_root/" + m_ClipList[m_NowClipIndex].m_SrcSpineName);
                if(src_obj == null){
                    return;
                }
                // レンダラー更新
                m_SrcMesh = src_obj.GetComponent<MeshRenderer>();
		    }
        }else if(m_NowClipIndex == -1){
            foreach(var i in m_ClipList.Select((Value, Index) => new { Value, Index })){
                if(i.Value.m_Clip.start <= m_PlayableDirector.time && m_PlayableDirector.time < i.Value.m_Clip.end){
						m_NowClipIndex = i.Index;
                        // Rendering is switched back on only here, on moving from no clip to a
                        // clip; switching between two clips keeps it enabled.
                        m_Mesh.enabled = true;
                        gameObject.GetComponent<Spine.Unity.SkeletonAnimation>().enabled = true;
					    Transform src_obj = m_PlayableDirector.transform.Find("spine_root/" + m_ClipList[m_NowClipIndex].m_SrcSpineName);
                        if(src_obj == null){
                            return;
                        }
                        // レンダラー更新
                        m_SrcMesh = src_obj.GetComponent<MeshRenderer>();
						break;
                }
            }
        }
    }
}
