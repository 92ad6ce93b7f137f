/*
 * Timeline asset that, while its clip plays, shows a copy of a unit object under a resolved parent
 * and starts a Spine animation on it. SetUnitObj must supply the source object, and optionally the
 * unit whose sorting order to match, before play. CreatePlayable links a
 * PlayableBehaviourSpineAttach, whose play and pause callbacks call OnBehaviourPlay to create the
 * copy and OnBehaviour to destroy it.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using Spine.Unity;
using Galvarex.Unit;

[System.Serializable]
public class PlayableAssetSpineAttach : PlayableAsset
{
    #region Member variables.

    [SerializeField]
    public ExposedReference<GameObject> m_Parent;

    /// <summary>
    /// Name of the Spine animation set on track 0 of the copy. m_Loop decides whether that
    /// animation repeats.
    /// </summary>
    [SerializeField]
    public string m_AniamtionName;

    [SerializeField]
    public bool m_Loop;

    GameObject m_GameObject;
    private GameObject m_UnitSrc { get; set; }

    private Galvarex.Unit.AbstractUnit m_Target;

    PlayableGraph m_PlayableGraph;
    IExposedPropertyTable m_Resolver;

    private GameObject m_UnitCopy = null;

    #endregion


    /// <summary>
    /// 表示するObjを設定.
    /// </summary>
    public void SetUnitObj(GameObject i_Obj, Galvarex.Unit.AbstractUnit i_Target)
    {
        m_UnitSrc = i_Obj;
        m_Target  = i_Target;

        return;
    }


    private PlayableAssetSpineAttach() { }


    /// <summary>
    /// 本設定でアセットを作った
    /// </summary>
    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        // Clearing the cached resolver makes OnBehaviourPlay fetch it again from the newly stored
        // graph.
        m_Resolver = null;
        m_PlayableGraph = graph;
        m_GameObject = go;

        PlayableBehaviourSpineAttach behaviourSpineAttach = new PlayableBehaviourSpineAttach();
        behaviourSpineAttach.m_GameObject = go;
        behaviourSpineAttach.m_PlayableAssetSpineAttach = this;
        ScriptPlayable<PlayableBehaviourSpineAttach> scriptPlayable = ScriptPlayable<PlayableBehaviourSpineAttach>.Create(graph, behaviourSpineAttach, 0);
        return scriptPlayable;
    }


    /// <summary>
    /// 描画開始
    /// </summary>
    public void OnBehaviourPlay()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        if (m_Resolver == null)
        {
            m_Resolver = m_PlayableGraph.GetResolver();
        }

        GameObject parent = m_Parent.Resolve(m_Resolver);
        if (parent == null)
        {
            return;
        }

        // Nothing is shown unless SetUnitObj provided a source and the parent reference resolved.
        if (m_UnitSrc != null)
        {
            m_UnitCopy = GameObject.Instantiate<GameObject>(m_UnitSrc);
            int layer = LayerMask.NameToLayer("BattleUnit");
            m_UnitCopy.SetLayer(layer, true);
            m_UnitCopy.transform.SetParent(parent.transform);
            // The local transform is reset so the copy sits at the parent's origin with unit scale
            // and no rotation.
            m_UnitCopy.transform.localPosition = new Vector3(0, 0, 0);
            m_UnitCopy.transform.localScale = new Vector3(1, 1, 1);
            m_UnitCopy.transform.localRotation = Quaternion.identity;
            // The copy's root object must carry a SkeletonAnimation component.
            m_UnitCopy.GetComponent<SkeletonAnimation>().state.SetAnimation(0, m_AniamtionName, m_Loop);

            if (m_Target != null)
            {
                // The copy's mesh takes the target's current sortingOrder. Each direct child is
                // then passed that same order and the battle speed through
                // CEffect.SetParticleSystemInfo, so the copy draws in step with the target.
                int copy_unit_order_in_layer = m_Target.m_MeshRenderer.sortingOrder;
                m_UnitCopy.GetComponent<MeshRenderer>().sortingOrder = copy_unit_order_in_layer;

                //  オーダーの反映(パーティクルSystemにインスペクターから指定したものを足す)
                for (int i = 0; i < m_UnitCopy.transform.childCount; i++)
                {
                    CEffect.SetParticleSystemInfo(m_UnitCopy.transform.GetChild(i).gameObject, copy_unit_order_in_layer, Galvarex.Battle.CBattle.m_BtlSpeed);
                }
            }
        }
    }


    /// <summary>
    /// 描画終了
    /// </summary>
    public void OnBehaviour()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        // Removes the copy made by the last OnBehaviourPlay. The Unity null check keeps this from
        // running once the copy is gone.
        if (m_UnitCopy != null) {
            GameObject.Destroy(m_UnitCopy);
        }
    }
}
