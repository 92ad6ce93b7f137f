/*
 * Builds and drives the battle stage: it loads a map prefab from an asset bundle, parents it under
 * a given transform and moves it onto the BattleMap layer. It then loads a camera rig and two
 * hidden unit-position prefabs under the same parent. Loading runs either synchronously through
 * the string constructor or as a coroutine through LoadMap, and it must finish before the camera,
 * position or animation methods are used. The size set with SetSize chooses which position prefab
 * supplies ally positions, while the animation methods walk fixed BattleMap and BattleUnit
 * children of the map to toggle or retime effects and timelines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SelbeDex;
using Galvarex;
using Galvarex.MD;

namespace Galvarex.Battle
{
    public class CBattleMap
    {
        /// <summary>
        /// Instantiated map; it stays null when the prefab could not be loaded, and every animation
        /// method returns early in that case.
        /// </summary>
        private   GameObject    m_MapObj;
        /// <summary>
        /// Parent for the map and also for the camera rig and position prefabs, so it is assigned
        /// before CreateCamera and CreatePosition run.
        /// </summary>
        private   Transform     m_Parent;
        public    GameObject    m_CameraObj { get; private set; }
        public    GameObject    m_PositionMLObj { get; private set; }
        public    GameObject    m_PositionLLObj { get; private set; }
        /// <summary>
        /// Not assigned until SetSize is called, so it starts as NORMAL, the enum's zero value.
        /// </summary>
        public    Size          m_Size { get; private set; }

        /// <summary>
        /// Leaves every field null; LoadMap must complete before Enable, GetCamera or
        /// GetAllyPositions, which dereference the camera or position objects.
        /// </summary>
        public CBattleMap()
        {
        }
        public CBattleMap(string i_ID, Transform i_Parent)
        {
            m_Parent = i_Parent;

            string map_arc_path = i_ID + ".prefab";
            CAssetBundleMgr.Open(i_ID + ".arc");
            // The bundle is opened under the .arc name, while the prefab is loaded under the
            // .prefab name with the bare ID as the object name.
            m_MapObj = CResource.LoadPrefab(map_arc_path, i_ID, i_Parent, UtDefine.EAssetBundleType.Bg);

            //戦闘マップはCameraで表示物を絞るため、BattleMapレイヤに変更する
            if (m_MapObj != null)
            {
                int btl_map_layer = LayerMask.NameToLayer("BattleMap");
                m_MapObj.SetLayer(btl_map_layer, true);
            }
            else
            {
                // A missing map only raises an error dialog; construction continues, so the camera
                // and positions are still created.
                CBattle.OpenErrorDialog(map_arc_path + "\nがありません");
            }

            // Enable has to follow CreateCamera, which leaves the camera off with an empty culling
            // mask.
            this.CreateCamera();
            this.Enable();
            this.CreatePosition();
        }
        ~CBattleMap()
        {
        }

        public IEnumerator LoadMap(DQuestBattleFieldData i_Data, Transform i_Parent)
        {
            // Takes the main map name and the extra bundle names from the field data and defers to
            // the string overload.
            yield return LoadMap(i_Data.m_sFieldImg, i_Data.m_sFieldAddFile, i_Parent);
        }
        public IEnumerator LoadMap(string i_Filename, string[] i_AddFilenames, Transform i_Parent)
        {
            m_Parent = i_Parent;

            // Holds only the bundles opened here; bundles that are already open are skipped so
            // they are not requested twice.
            List<CAssetBundle> asset_bundle = new List<CAssetBundle>();
            if (!CAssetBundleMgr.IsOpen(i_Filename + ".arc"))
            {
                asset_bundle.Add(CAssetBundleMgr.OpenAsync(i_Filename + ".arc"));
            }
            // The array of extra names must not be null, but null or empty entries inside it are
            // skipped.
            foreach (string addFile in i_AddFilenames)
            {
                if (!string.IsNullOrEmpty(addFile) && !CAssetBundleMgr.IsOpen(addFile + ".arc"))
                {
                    asset_bundle.Add(CAssetBundleMgr.OpenAsync(addFile + ".arc"));
                }
            }

            // Yields every frame while any requested bundle is still loading; a null handle counts
            // as finished, and an empty list ends the wait at once.
            yield return new WaitWhile(() =>
            {
                foreach (var bundle in asset_bundle)
                {
                    if (bundle != null && !bundle.IsLoaded())
                    {
                        return true;
                    }
                }
                return false;
            });
            string path = i_Filename + ".prefab";
            var resource = CResource.LoadAsync(path, UtDefine.EAssetBundleType.Bg);
            // Prefab loading starts only after all bundles report loaded, and the coroutine then
            // waits until the load handle is done.
            yield return new WaitWhile(() => !resource.IsDone());
            m_MapObj = resource.LoadPrefab(i_Filename, i_Parent);

            //戦闘マップはCameraで表示物を絞るため、BattleMapレイヤに変更する
            if (m_MapObj != null)
            {
                int btl_map_layer = LayerMask.NameToLayer("BattleMap");
                m_MapObj.SetLayer(btl_map_layer, true);
            }
            else
            {
                CBattle.OpenErrorDialog(path + "\nがありません");
            }

            // Unlike the constructor, this does not call Enable, so the camera stays disabled with
            // culling mask 0 until a caller invokes Enable.
            this.CreateCamera();
            this.CreatePosition();
        }

        private void CreateCamera()
        {
            // The ID passed to LoadPrefab is the file name without its extension, here Camera_set.
            string path = "Camera_set.prefab";
            string id = path.Replace(".prefab", "");
            m_CameraObj = CResource.LoadPrefab(path, id, m_Parent, UtDefine.EAssetBundleType.Camera);
            // GetBtlCamera later retrieves this component from the rig root.
            CBattleCamera bc = m_CameraObj.AddComponent<CBattleCamera>();

            Camera c = m_CameraObj.transform.Find("Camera/CameraOrigin").GetComponent<Camera>();
            // The camera starts disabled and culling nothing, so the rig renders nothing until
            // Enable runs.
            c.enabled = false;
            c.cullingMask = 0;
        }
        public void Enable()
        {
            //各カメラのcullingMaskにBattleUnitとBattleMapを加えてみる
            Camera c = m_CameraObj.transform.Find("Camera/CameraOrigin").GetComponent<Camera>();
            c.enabled = true;
            // Builds the mask from two layer bits; if BattleUnit were layer 8 and BattleMap layer
            // 9, the mask would be 256 | 512 = 768. The first assignment replaces any earlier mask
            // instead of adding to it.
            c.cullingMask = 1 << LayerMask.NameToLayer("BattleUnit");
            c.cullingMask = c.cullingMask | 1 << LayerMask.NameToLayer("BattleMap");
        }

        private void CreatePosition()
        {
            string path = "unit_position_normal.prefab";
            string id = path.Replace(".prefab", "");
            // Both position prefabs are deactivated at once; only the positions of their child
            // transforms are read, and these stay valid while inactive.
            m_PositionMLObj = CResource.LoadPrefab(path, id, m_Parent, UtDefine.EAssetBundleType.Bg);
            m_PositionMLObj.SetActive(false);

            path = "unit_position_LL.prefab";
            id = path.Replace(".prefab", "");
            m_PositionLLObj = CResource.LoadPrefab(path, id, m_Parent, UtDefine.EAssetBundleType.Bg);
            m_PositionLLObj.SetActive(false);
        }

        public Vector3[] GetAllyPositions()
        {
            Vector3[] ret = null;

            // NORMAL reads the ML prefab and LL reads the LL prefab; any other Size value leaves
            // the result null.
            switch (m_Size)
            {
                case Size.NORMAL:
                    // Three ally slots, read in world space from player_unit1 to player_unit3
                    // under player_unit_up; if a child is missing, Find returns null and the
                    // access throws.
                    ret = new Vector3[3]
                    {
                        m_PositionMLObj.transform.Find("player_unit_up/player_unit1").transform.position,
                        m_PositionMLObj.transform.Find("player_unit_up/player_unit2").transform.position,
                        m_PositionMLObj.transform.Find("player_unit_up/player_unit3").transform.position
                    };

                    break;
                case Size.LL:
                    ret = new Vector3[3]
                    {
                        m_PositionLLObj.transform.Find("player_unit_up/player_unit1").transform.position,
                        m_PositionLLObj.transform.Find("player_unit_up/player_unit2").transform.position,
                        m_PositionLLObj.transform.Find("player_unit_up/player_unit3").transform.position
                    };
                    break;
            }

            return ret;
        }

        public Camera GetCamera()
        {
            // Looks up the child camera on each call, using the same path as CreateCamera and
            // Enable.
            return m_CameraObj.transform.Find("Camera/CameraOrigin").GetComponent<Camera>();
        }
        public CBattleCamera GetBtlCamera()
        {
            return m_CameraObj.GetComponent<CBattleCamera>();
        }

        public void EnableAnimation()
        {
            if (m_MapObj == null)
            {
                return;
            }

            // Both top-level groups of the map are handled the same way, and a group that lacks
            // Effect or TimeLine is skipped.
            List<string> tags = new List<string>() { 
                "BattleMap",
                "BattleUnit"
            };

            foreach (var tag in tags )
            { 
                Transform search_transform = m_MapObj.transform.Find( tag + "/Effect");
                if( search_transform )
                {
                    // Activates the whole Effect node, while the loop below resumes each
                    // timeline's director and reactivates that timeline's own Effect child.
                    search_transform.gameObject.SetActive(true);
                }

                search_transform = m_MapObj.transform.Find(tag + "/TimeLine");
                if (search_transform)
                {
                    int timelineCount = search_transform.childCount;
                    for (int i = 0; i < timelineCount; i++)
                    {
                        Transform timeLine = search_transform.GetChild(i);
                        var director = timeLine.GetComponent<UnityEngine.Playables.PlayableDirector>();
                        if (director)
                        {
                            director.Resume();
                        }
                        var tlEff = timeLine.Find("Effect");
                        if (tlEff)
                        {
                            tlEff.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }

        public void SetSpeed(float i_Speed)
        {
            if (m_MapObj == null)
            {
                return;
            }

            var tags = new List<string>() {
                "BattleMap",
                "BattleUnit"
            };

            // The global UV scroll speed changes only when a map exists, because the null check
            // returns first.
            GlobalUvScroll.SetSpeed(i_Speed);

            foreach (var tag in tags)
            {
                Transform search_transform = m_MapObj.transform.Find(tag + "/Effect");
                if (search_transform)
                {
                    for (int i = 0; i < search_transform.childCount; i++)
                    {
                        // Speed is applied to each child of Effect one by one, whereas
                        // EnableAnimation and DisableAnimation toggle the Effect node itself.
                        CEffect.SetSpeed(search_transform.GetChild(i).gameObject, i_Speed);
                    }
                }

                search_transform = m_MapObj.transform.Find(tag + "/TimeLine");
                if (search_transform)
                {
                    int timelineCount = search_transform.childCount;
                    for (int i = 0; i < timelineCount; i++)
                    {
                        Transform timeLine = search_transform.GetChild(i);
                        var director = timeLine.GetComponent<UnityEngine.Playables.PlayableDirector>();
                        if (director)
                        {
                            // Each timeline's director and every child of its Effect node receive
                            // the same speed value.
                            director.SetSpeed(i_Speed);
                        }
                        var tlEff = timeLine.Find("Effect");
                        if (tlEff)
                        {
                            for (int k = 0; k < tlEff.childCount; k++)
                            {
                                CEffect.SetSpeed(tlEff.GetChild(k).gameObject, i_Speed);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors EnableAnimation step for step: Effect nodes are hidden, directors paused and
        /// timeline effects hidden, and a later EnableAnimation call reactivates and resumes them.
        /// </summary>
        public void DisableAnimation()
        {
            if (m_MapObj == null)
            {
                return;
            }

            List<string> tags = new List<string>() { 
                "BattleMap",
                "BattleUnit"
            };

            foreach(var tag in tags )
            { 
                Transform search_transform = m_MapObj.transform.Find( tag + "/Effect");
                if( search_transform )
                {
                    search_transform.gameObject.SetActive(false);
                }

                search_transform = m_MapObj.transform.Find(tag + "/TimeLine");
                if (search_transform)
                {
                    int timelineCount = search_transform.childCount;
                    for (int i = 0; i < timelineCount; i++)
                    {
                        Transform timeLine = search_transform.GetChild(i);
                        var director = timeLine.GetComponent<UnityEngine.Playables.PlayableDirector>();
                        if (director)
                        {
                            director.Pause();
                        }
                        var tlEff = timeLine.Find("Effect");
                        if (tlEff)
                        {
                            tlEff.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        public void SetSize(Size i_Size)
        {
            // The size is stored first so that GetAllyPositions reads the matching prefab, then
            // the battle camera replays its animation, which requires the camera created during
            // loading.
            m_Size = i_Size;
            GetBtlCamera().RePlayAnime();
        }

        /// <summary>
        /// NORMAL is 0 and is the default; LL selects the unit_position_LL prefab.
        /// </summary>
        public enum Size
        {
            NORMAL,
            LL,
        }
    }
}
