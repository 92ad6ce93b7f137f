/*
 * Timeline asset that adds sorting-order offsets to listed particle effects while its clip plays
 * and subtracts them afterwards. CreatePlayable hands this asset to a PlayableBehaviourLayer. That
 * behaviour's play and pause callbacks call OnBehaviourPlay and OnBehaviour. The m_bOrderInLayer
 * flag pairs each addition with a single subtraction.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[System.Serializable]
public class PlayableAssetLayer : PlayableAsset
{
    [System.Serializable]
    public struct Data
    {
        public ExposedReference<ParticleSystem> m_EffectRoot;
        public int m_OrderInLayer;
    }

    /// <summary>
    /// Each entry names an effect root, resolved through the graph, and the amount added to the
    /// sortingOrder of that root. The same amount goes to every descendant reached through children
    /// that have a ParticleSystem.
    /// </summary>
    public Data[] m_Data;

    GameObject m_GameObject;
    PlayableGraph m_PlayableGraph;
    bool m_bOrderInLayer;
    IExposedPropertyTable m_Resolver;

    public override Playable CreatePlayable(UnityEngine.Playables.PlayableGraph graph, GameObject go)
    {
        m_PlayableGraph = graph;
        m_GameObject = go;

        PlayableBehaviourLayer behaviourLayer = new PlayableBehaviourLayer();
        behaviourLayer.m_GameObject = go;
        behaviourLayer.m_PlayableAssetLayer = this;
        ScriptPlayable<PlayableBehaviourLayer> scriptPlayable = ScriptPlayable<PlayableBehaviourLayer>.Create(graph, behaviourLayer, 0);

        // The flag is reset here so that a pause before any play does not subtract offsets that
        // were never added.
        m_bOrderInLayer = false;

        return scriptPlayable;
    }

    public void OnBehaviourPlay()
    {
        // Skipped outside play mode, so Timeline preview in the editor leaves sorting orders
        // unchanged.
        if (!Application.isPlaying)
        {
            return;
        }
        if (m_Resolver == null)
        {
            // The resolver comes from the graph stored in CreatePlayable. OnBehaviour reuses it to
            // resolve the same effect roots.
            m_Resolver = m_PlayableGraph.GetResolver();
        }

        foreach (Data data in m_Data)
        {
            ParticleSystem particleSystem = data.m_EffectRoot.Resolve(m_Resolver);
            SetLayerInOrder(particleSystem, data.m_OrderInLayer);
        }
        m_bOrderInLayer = true;
    }

    public void OnBehaviour()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (!m_bOrderInLayer)
        {
            return;
        }

        foreach (Data data in m_Data)
        {
            ParticleSystem particleSystem = data.m_EffectRoot.Resolve(m_Resolver);
            // Subtracts the same amounts. For example, order 10 with entry 5 is 15 during the clip
            // and returns to 10 here.
            SetLayerInOrder(particleSystem, -data.m_OrderInLayer);
        }
        m_bOrderInLayer = false;
    }

    private void SetLayerInOrder(ParticleSystem i_ParticleSystem, int i_Add)
    {
        if (i_ParticleSystem == null)
        {
            return;
        }

        Renderer renderer = i_ParticleSystem.GetComponent<Renderer>();
        renderer.sortingOrder += i_Add;

        // Recursion follows only children that carry a ParticleSystem. A child without one passes
        // null and ends that branch, so its own children are not visited.
        foreach (Transform transformChild in i_ParticleSystem.transform)
        {
            var childParticleSystem = transformChild.GetComponent<ParticleSystem>();
            SetLayerInOrder(childParticleSystem, i_Add);
        }
    }
}
