/*
 * Plays particle effect prefabs and tracks each one in a static list, together with the
 * sorting-order offset it was given. Playing by name searches the common_effects.arc bundle under
 * two folders, loads the first match, sets its layer and hands it to the GameObject overload. That
 * overload registers the effect and starts the ParticleSystem on its child named "root". The
 * static Update must be called regularly; it destroys and unregisters effects that are gone or
 * whose root particles have finished. The stored offset lets later sorting-order changes be
 * applied as a difference instead of piling up.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeDex;
using UnityEngine;
using Random = UnityEngine.Random;

// 효과 재생기
public class CEffect
{
    private class Context
    {
        public GameObject m_EffectObj;
        public int        m_LayerOffset;
    };

    /// <summary>
    /// Playing the same object twice adds a second entry, so lookups collect every match.
    /// </summary>
    static List<Context> m_List = new List<Context>();

    /// <summary>
    /// 효과 재생
    /// </summary>
    public static GameObject Play(string i_EffName, Transform i_Parent, int i_AddSortingOrder, float i_Speed = 1.0f,
        string i_LayerName = "")
    {
        if (string.IsNullOrEmpty(i_EffName))
            return null;

        // Folders are searched in this order; a listed prefab that fails to load falls through to
        // the next folder.
        string[] folders = { "AssetData_common", "AssetData_skill" };
        var      assetbundle = CAssetBundleMgr.GetAssetBundle("common_effects.arc");
        GameObject effect = null;
        var        assetName = "";
        foreach (var folder in folders)
        {
            assetName = folder + "/" + i_EffName + ".prefab";
            if (assetbundle.Contains(assetName, UtDefine.EAssetBundleType.Effect))
            {
                effect = CResource.LoadPrefab(assetName, i_EffName, i_Parent, UtDefine.EAssetBundleType.Effect);
                if (effect != null)
                {
                    var effectLayer = LayerMask.NameToLayer(i_LayerName);
                    effect.SetLayer(effectLayer, true);

                    return Play(effect, i_AddSortingOrder, i_Speed);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// 효과 재생
    /// </summary>
    public static GameObject Play(GameObject i_GameObject, int i_AddSortingOrder, float i_Speed = 1.0f)
    {
        {
            var ctx = new Context();
            // Unity's bool conversion also rejects destroyed objects, which are then neither
            // registered nor played.
            if (i_GameObject)
            {
                ctx.m_EffectObj   = i_GameObject;
                ctx.m_LayerOffset = i_AddSortingOrder;
                m_List.Add(ctx);
            }
            else
            {
                return null;
            }
        }

        {
            var root = i_GameObject.transform.Find("root");
            // Effects without a "root" child stay registered, but Update only removes them once
            // they are destroyed or stopped.
            if (root)
            {
                var particle = root.GetComponent<ParticleSystem>();
                SetParticleSystemInfo(particle, i_AddSortingOrder, i_Speed);
                particle.Play();
            }
        }

        return i_GameObject;
    }

    /// <summary>
    /// 이펙트가 재생중인지
    /// </summary>
    public static bool IsPlay(GameObject i_Obj)
    {
        if (i_Obj == null)
            return false;

        return m_List.Where(x => x.m_EffectObj == i_Obj).Count() > 0;
    }

    /// <summary>
    /// 이펙트 업데이트
    /// </summary>
    public static void Update()
    {
        // Removals are collected first because removing from m_List while enumerating it would
        // throw.
        List<Context> list = new List<Context>();
        foreach (var ctx in m_List)
        {
            // This is also true for objects destroyed elsewhere, so their stale entries are
            // dropped.
            if (ctx.m_EffectObj == null)
            {
                list.Add(ctx);
            }
            else
            {
                var root = ctx.m_EffectObj.transform.Find("root");
                if (root)
                {
                    var particle = root.GetComponent<ParticleSystem>();
                    // Inactive effects are kept even if their particles have finished.
                    if (particle.gameObject.activeInHierarchy)
                    {
                        if (particle.gameObject.activeSelf)
                        {
                            // Passing true includes child systems, so the effect ends only when
                            // every one of them is done.
                            if (particle.IsAlive(true) == false)
                            {
                                list.Add(ctx);
                            }
                        }
                    }
                }
            }
        }

        foreach (var ctx in list)
        {
            GameObject.Destroy(ctx.m_EffectObj);
            m_List.Remove(ctx);
        }
    }

    /// <summary>
    /// 파티클 정보 셋팅
    /// </summary>
    public static void SetParticleSystemInfo(ParticleSystem i_ParticleSystem, int i_Add, float i_Speed)
    {
        if (i_ParticleSystem == null)
            return;

        var renderer = i_ParticleSystem.GetComponent<Renderer>();
        // Additive: applying the same value twice doubles the shift, which is why the GameObject
        // overload passes only a difference.
        renderer.sortingOrder += i_Add;
        var main = i_ParticleSystem.main;
        main.simulationSpeed = i_Speed;

        // Recurses through the hierarchy, but children without a ParticleSystem stop the
        // recursion, so their descendants are skipped.
        foreach (Transform child in i_ParticleSystem.transform)
        {
            SetParticleSystemInfo(child.GetComponent<ParticleSystem>(), i_Add, i_Speed);
        }
    }

    /// <summary>
    /// 이팩트 정보 셋팅
    /// </summary>
    public static void SetParticleSystemInfo(GameObject i_EffectObj, int i_Add, float i_Speed)
    {
        if (i_EffectObj == null)
            return;

        List<Context> list = m_List.Where(x => x.m_EffectObj == i_EffectObj).ToList();
        if (list.Count == 0)
            return;

        // E.g. an effect played with offset 5 that is now set to 8 shifts its sorting orders by 3.
        var add = i_Add - list[0].m_LayerOffset;

        var root = list[0].m_EffectObj.transform.Find("root");
        if (root)
        {
            var particle = root.GetComponent<ParticleSystem>();
            SetParticleSystemInfo(particle, add, i_Speed);
        }

        // Every duplicate entry gets the new offset so that later differences stay consistent.
        foreach (var ctx in list)
        {
            ctx.m_LayerOffset = i_Add;
        }
    }

    public static void SetSpeed(GameObject i_EffectObj, float i_Speed)
    {
        if (i_EffectObj == null)
            return;

        List<Context> list = m_List.Where(x => x.m_EffectObj == i_EffectObj).ToList();
        if (list.Count == 0)
            return;

        var root = list[0].m_EffectObj.transform.Find("root");
        if (root)
        {
            var particle = root.GetComponent<ParticleSystem>();
            // An offset of 0 leaves sorting orders unchanged and only sets the speed.
            SetParticleSystemInfo(particle, 0, i_Speed);
        }
    }

    public static void Stop(GameObject i_DelObj)
    {
        if (i_DelObj == null)
            return;

        // Destroys the object even if it was never registered.
        GameObject.Destroy(i_DelObj);

        List<Context> list = m_List.Where(x => x.m_EffectObj == i_DelObj).ToList();
        foreach (var ctx in list)
        {
            m_List.Remove(ctx);
        }
    }

    public static void Stop(string i_Name)
    {
        if (string.IsNullOrEmpty(i_Name))
            return;

        // Matches on GameObject name, so every tracked effect with that name is destroyed.
        List<Context> list = m_List.Where(x => x.m_EffectObj.name == i_Name).ToList();
        foreach (var ctx in list)
        {
            GameObject.Destroy(ctx.m_EffectObj);
            m_List.Remove(ctx);
        }
    }

    /// <summary>
    /// Copies only the recorded offset and leaves the destination's renderers untouched, so later
    /// SetParticleSystemInfo calls on the destination compute their difference from the copied
    /// value.
    /// </summary>
    public static void CopyLayerOffset(GameObject i_Source, GameObject i_Destination)
    {
        if (i_Source == null)
            return;

        if (i_Destination == null)
            return;

        var sourceList = m_List.Where(x => x.m_EffectObj == i_Source);
        if (sourceList.Count() == 0)
            return;

        var root = i_Destination.transform.Find("root");
        if (root == null)
            return;

        // Only destinations with a ParticleSystem on "root" are registered or updated.
        if (root.GetComponent<ParticleSystem>() == null)
            return;

        var destinationList = m_List.Where(x => x.m_EffectObj == i_Destination);
        if (destinationList.Count() == 0)
        {
            var target = new Context();
            target.m_EffectObj   = i_Destination;
            // When the source has several entries, the first one supplies the offset.
            target.m_LayerOffset = sourceList.First().m_LayerOffset;
            m_List.Add(target);
        }
        else
        {
            foreach (var ctx in destinationList)
            {
                ctx.m_LayerOffset = sourceList.First().m_LayerOffset;
            }
        }
    }
}
