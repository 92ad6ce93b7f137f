/*
 * Wraps one asynchronous asset load, either from a CAssetBundle or from Resources. For a bundle,
 * Start creates the request once the bundle is loaded; for Resources, the one-argument constructor
 * starts Resources.LoadAsync at once. IsDone follows whichever request applies, and the getters
 * read the finished asset through GetObject, then cast it, instantiate it, or build a texture or
 * sprite. Files ending in .bytes are passed through Obdanor.EncryptWebp.Decrypt with m_DecryptKey
 * and decoded as WebP.
 */
using System;
using UnityEngine;

namespace SelbeDex
{
    public class ResourceAsync
    {
        /// <summary>
        /// Non-null marks a bundle-backed request; IsAssetBundle and IsDone branch on it, and the
        /// manager compares it when reusing requests.
        /// </summary>
        public CAssetBundle m_CAssetBundle;
        /// <summary>
        /// Also decides the .bytes handling in GetTexture2D and GetSprite, and names sprites made
        /// by CreateSprite.
        /// </summary>
        public string m_FileName;
        AssetBundleRequest m_AReq;
        ResourceRequest m_RReq;
        /// <summary>
        /// Becomes the decoded texture's name when WebP decoding succeeds.
        /// </summary>
        public string m_DecryptKey;
        /// <summary>
        /// Both requests are forgotten, after which GetObject and every getter built on it return
        /// null.
        /// </summary>
        public void ClearReferences()
        {
            m_AReq = null;
            m_RReq = null;
        }
        public bool IsAssetBundle()
        {
            return m_CAssetBundle != null;
        }

        public ResourceAsync(CAssetBundle cassetbundle, string filename)
        {
            m_CAssetBundle = cassetbundle;
            m_FileName = filename;
        }

        public ResourceAsync(string filename)
        {
            m_FileName = filename;
            // The Resources load starts here, so IsDone can be polled right away.
            m_RReq = Resources.LoadAsync(filename);
        }

        /// <summary>
        /// Returns false until the bundle is loaded, so the caller retries later; m_CAssetBundle is
        /// set only by the two-argument constructor.
        /// </summary>
        public bool Start()
        {
            if (!m_CAssetBundle.IsLoaded())
            {
                return false;
            }
            m_AReq = m_CAssetBundle.m_AssetBundleData.LoadAssetAsync(m_FileName);
            return true;
        }

        /// <summary>
        /// m_AReq exists only after Start has returned true.
        /// </summary>
        public void SetAllowSceneActivation(bool a)
        {
            m_AReq.allowSceneActivation = a;
        }

        /// <summary>
        /// A bundle-backed request reports false until the bundle is loaded and Start has created
        /// m_AReq.
        /// </summary>
        public bool IsDone()
        {
            if (m_CAssetBundle != null)
            {
                if (!m_CAssetBundle.IsLoaded())
                {
                    return false;
                }
                if (m_AReq == null)
                {
                    return false;
                }
                return m_AReq.isDone;
            }
            else
            {
                return m_RReq.isDone;
            }
        }
        /// <summary>
        /// Prefers the bundle request's asset, then the Resources one, and returns null when
        /// neither has one. Reading asset from an unfinished request makes Unity complete it on the
        /// spot.
        /// </summary>
        private UnityEngine.Object GetObject()
        {
            IsDone();
            if (m_AReq != null)
            {
                if (m_AReq.asset != null)
                    return m_AReq.asset;
            }
            if (m_RReq != null)
            {
                if (m_RReq.asset != null)
                    return m_RReq.asset;
            }
            return null;
        }
        private GameObject GetPrefab(Transform parent = null)
        {
            GameObject obj = null;
            var asset = GetObject();
            if (asset != null)
            {
                // Instantiates a copy, under the parent when one is given.
                obj = parent == null ? GameObject.Instantiate(asset as GameObject) :
                    @GameObject.Instantiate(asset as GameObject, parent);
            }
            return obj;
        }
        private GameObject GetPrefab(Vector3 i_Position, Vector3 i_Rotation)
        {
            GameObject obj = null;
            var asset = GetObject();
            if (asset != null)
            {
                // i_Rotation holds Euler angles in degrees.
                obj = GameObject.Instantiate(asset as GameObject, i_Position, Quaternion.Euler(i_Rotation.x, i_Rotation.y, i_Rotation.z));
            }
            return obj;
        }

        // LoadPrefab
        public GameObject LoadPrefab(string i_ObjName, Transform i_Parent = null)
        {
            var l_GameObject = GetPrefab(i_Parent);
            if (l_GameObject != null)
            {
                // Replaces the default clone name with the caller's name.
                l_GameObject.name = i_ObjName;
                CResource._SetScrollSensitivity(l_GameObject.transform);
            }
            return l_GameObject;
        }
        public GameObject LoadPrefab(string i_ObjName, Vector3 i_Position, Vector3 i_Rotation)
        {
            var l_GameObject = GetPrefab(i_Position, i_Rotation);
            if (l_GameObject != null)
            {
                l_GameObject.name = i_ObjName;
                CResource._SetScrollSensitivity(l_GameObject.transform);
            }
            return l_GameObject;
        }

        public Transform LoadPrefabTrans(string i_ObjName, Transform i_Parent = null)
        {
            var l_GameObject = LoadPrefab(i_ObjName, i_Parent);
            return (l_GameObject != null) ? l_GameObject.transform : null;
        }

        public Transform LoadPrefabTrans(string i_ObjName, Vector3 i_Position, Vector3 i_Rotation)
        {
            var l_GameObject = LoadPrefab(i_ObjName, i_Position, i_Rotation);
            return (l_GameObject != null) ? l_GameObject.transform : null;
        }

        // GetFileString
        public string GetString()
        {
            var obj = GetObject();
            return obj == null ? null : (obj as TextAsset).ToString();
        }
        public byte[] GetBinary()
        {
            var obj = GetObject();
            // .bytes data arrive as a TextAsset, so bytes gives the raw file contents.
            return obj == null ? null : (obj as TextAsset).bytes;
        }
        public Texture GetTexture()
        {
            var obj = GetObject();
            return (obj != null) ? obj as Texture : null;
        }
        public Texture2D GetTexture2D()
        {
            if (m_FileName.EndsWith(".bytes"))
            {
                byte[] b = GetBinary();
                Obdanor.EncryptWebp.Decrypt(b, m_DecryptKey);
                WebP.Error webperror;
                // Decodes b after Decrypt has run on it; webperror reports the outcome.
                Texture2D script_texture = WebP.Texture2DExt.CreateTexture2DFromWebP(b, false, false, out webperror);
                if (webperror == WebP.Error.Success)
                {
                    script_texture.name = m_DecryptKey;
                }
                // UnityEngine.Object converts to false when null or destroyed; the source asset is
                // then unloaded, leaving only the decoded texture.
                if (m_AReq?.asset)
                {
                    Resources.UnloadAsset(m_AReq.asset);
                }
                if (m_RReq?.asset)
                {
                    Resources.UnloadAsset(m_RReq.asset);
                }
                return script_texture;
            }
            else
            {
                var obj = GetObject();
                return (obj != null) ? obj as Texture2D : null;
            }
        }
        public Sprite GetSprite()
        {
            // byte配列として取得されているのでSpriteとして作成する
            if (m_FileName.EndsWith(".bytes"))
            {
                // .bytes data become a sprite through CreateSprite; other assets are cast, giving
                // null for another type.
                return CreateSprite();
            }
            else
            {
                var obj = GetObject();
                return (obj != null) ? obj as Sprite : null;
            }
        }

        public Sprite CreateSprite()
        {
            Texture2D l_Texture = GetTexture2D();
            if (l_Texture == null)
            {
                // Falls back to Unity's built-in white texture, so a sprite is always created.
                l_Texture = Texture2D.whiteTexture;
            }
            // Covers the whole texture with the pivot at its centre; a 256×128 texture gives
            // Rect(0, 0, 256, 128).
            Sprite l_Sprite = Sprite.Create(l_Texture, new Rect(0, 0, l_Texture.width, l_Texture.height), new Vector2(0.5f, 0.5f));
            l_Sprite.name = m_FileName;
            return l_Sprite;
        }
        /// <summary>
        /// Like the other typed getters, returns null when the asset is missing or of another type.
        /// </summary>
        public Spine.Unity.AtlasAssetBase GetAtlasAssetBase()
        {
            var obj = GetObject();
            return (obj != null) ? obj as Spine.Unity.AtlasAssetBase : null;
        }
        public Material GetMaterial()
        {
            var obj = GetObject();
            return (obj != null) ? obj as Material : null;
        }
        public Spine.Unity.SkeletonDataAsset GetSkeletonDataAsset()
        {
            var obj = GetObject();
            return (obj != null) ? obj as Spine.Unity.SkeletonDataAsset : null;
        }
    }//class ResourceAsync
}//namespace SelbeDex
