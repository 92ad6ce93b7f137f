/*
 * Static loading front end that always tries CAssetBundleMgr first, then falls back to Resources
 * for objects, or to persistent, cache and StreamingAssets files for text and binary data. A
 * ".png" request for a texture, a sprite or LoadAsync is redirected to an encrypted WebP ".bytes"
 * asset when the bundle holds one. That asset is decrypted and decoded into a Texture2D. Prefab
 * loaders instantiate the loaded asset, name the copy and raise the scroll sensitivity of
 * ScrollRects in its hierarchy. Initialize must run before coroutine unloading or atlas loading,
 * because both use the stored MonoBehaviour, as coroutine host and as parent of the
 * CResAtlasLoader object that loads a SpriteAtlas and then destroys itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelbeDex
{
//==============================================================================================
//
//		リソース管理
//
//==============================================================================================
    internal class CResource
    {

        /// <summary>
        /// Shared by all static methods and null until Initialize runs, so UnloadUnuseAssets(true)
        /// and LoadSpriteAtlas depend on Initialize having been called.
        /// </summary>
        static MonoBehaviour m_MonoBehaviour; //コルーチンを起動するためのMonoビヘイビア.

        /*-------------------------------------------------------
                初期化.
        */
        public static void Initialize(MonoBehaviour i_MgrMonoBehaviour)
        {
            m_MonoBehaviour = i_MgrMonoBehaviour;
        }

        /*-------------------------------------------------------
                未使用アセット破棄.
        */
        public static void UnloadUnuseAssets(bool i_bCoroutine)
        {
            if (i_bCoroutine == true)
            {
                // The coroutine runs on the stored MonoBehaviour, so it stops if that component's
                // GameObject is disabled or destroyed.
                m_MonoBehaviour.StartCoroutine(UnloadAssets());
            }
            else
            {
                // The returned AsyncOperation is dropped here, so callers of this branch cannot
                // tell when unloading has finished.
                Resources.UnloadUnusedAssets();
            }
        }
        /// <summary>
        /// Waits one frame, then yields on the unload operation, so a caller running this coroutine
        /// resumes only after unloading is complete.
        /// </summary>
        public static IEnumerator UnloadAssets()
        {
            yield return null;
            yield return Resources.UnloadUnusedAssets();
        }

        /*-------------------------------------------------------
                AssetBundleのロードリクエストを取得する.
        */
        public static AssetBundleRequest GetAssetBundleRequest()
        {
            return CAssetBundleMgr.GetRequestClass();
        }

        /*-------------------------------------------------------
                リソースロード.
        */
        private static T _Load<T>(string i_FilePath, UtDefine.EAssetBundleType i_AbType, bool i_Async) where T : Object
        {
            //通常ロード.
            T obj = CAssetBundleMgr.Load<T>(i_FilePath, i_AbType, i_Async);

            // UnityEngine.Object's bool conversion treats both null and destroyed objects as
            // missing, so either case falls through to Resources.
            if (obj)
            {
                return obj;
            }

            //存在しないので拡張子抜きで検索.
            obj = Resources.Load<T>(CFile.PathWithoutExtension(i_FilePath));

            // Resources.Load needs a path without extension, which is why the path was stripped;
            // null here means neither the bundle nor Resources holds the asset.
            return obj;           //Resourcesにもない.
        }

        /// <summary>
        /// Synchronous entry; with the default type None, the bundle lookup is left to
        /// CAssetBundleMgr's handling of None.
        /// </summary>
        public static T Load<T>(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None) where T : Object
        {
            return _Load<T>(i_FilePath, i_AbType, false);
        }

        public static ResourceAsync LoadAsync(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None, string i_HintAssetBundleName = "")
        {
            ResourceAsync resourceAsync = CAssetBundleMgr.LoadAsync(_CheckEncryptedWebp(i_FilePath, i_AbType, i_HintAssetBundleName), i_AbType);
            // The key comes from the requested path, not the redirected one: "ui/icon.png" gives
            // "icon.png". It is set even when no redirect took place.
            resourceAsync.m_DecryptKey = System.IO.Path.GetFileName(i_FilePath);
            return resourceAsync;
            
        }

        //暗号化された webp を優先する
        private static string _CheckEncryptedWebp(string i_FilePath, UtDefine.EAssetBundleType i_AbType, string i_HintAssetBundleName)
        {
            // png じゃないならそのまま返す
            if (!i_FilePath.EndsWith(".png"))
            {
                // Only a case-sensitive ".png" suffix triggers the lookup, so "a.PNG" or "a.jpg"
                // is returned unchanged.
                return i_FilePath;
            }

            // 暗号化された webp はこういう名前のファイルパス
            string encryptedWebpFilePath = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(i_FilePath),
                Obdanor.EncryptWebp.GetFileName(
                    System.IO.Path.GetFileName(i_FilePath)) + ".bytes");

            // アセットバンドル名(リソースのパス)が渡されていないなら一つずつ検索
            if (string.IsNullOrEmpty(i_HintAssetBundleName))
            {
                // With no hint, CAssetBundleMgr.Contains searches for the path under the given
                // bundle type.
                if (CAssetBundleMgr.Contains(encryptedWebpFilePath, i_AbType))
                {
                    return encryptedWebpFilePath;
                }
            }
            // アセットバンドル名(リソースのパス)が渡されたなら早い
            else
            {
                // With a hint, the exact name stored in that bundle is built instead: the type's
                // prefix plus the encrypted path, lowercased, because bundle asset names are
                // matched in lowercase.
                string targetPath = (UtDefine.AssetBundlePrefixPath[(int)i_AbType] + encryptedWebpFilePath).ToLower();
                if (CAssetBundleMgr.GetAssetBundle(i_HintAssetBundleName).m_AssetBundleData.Contains(targetPath))
                {
                    return encryptedWebpFilePath;
                }
            }

            // Callers detect "no encrypted variant" by comparing this result with their own path,
            // so it must be the identical string.
            return i_FilePath;
        }

        public static string LoadText(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            //テキストはアセットにせずにTextAssetとしてロードする.
            //LoadやResourcesだとはまらない.

            var txt_asset = CAssetBundleMgr.Load<TextAsset>(i_FilePath, i_AbType, false);
            // Bundle text is preferred; the file and Resources fallbacks below run only when the
            // bundle has no such TextAsset.
            if(txt_asset)
            {
                return txt_asset.text;
            }


            //persitent -> Cache -> resource

            string textData = null;
            // Persistent storage is checked before the cache, so a persistent copy wins when both
            // hold the file.
            if ( CFile.IsExist(CFile.EAccessType.Persisten, i_FilePath) )
            {
                textData = CFile.Load(CFile.EAccessType.Persisten, i_FilePath, false);
            }

            // A file that exists but yields null also falls through to the next source.
            if (textData != null)
            {
                return textData;
            }


            if ( CFile.IsExist(CFile.EAccessType.Cache, i_FilePath) )
            {
                textData = CFile.Load( CFile.EAccessType.Cache, i_FilePath, false );
            }

            if (textData != null)
            {
                return textData;
            }

            // Resources is the last source and again needs the path without its extension.
            txt_asset = Resources.Load<TextAsset>(CFile.PathWithoutExtension(i_FilePath));
            
            if(txt_asset)
            {
                return txt_asset.text;
            }

            // Null means the text was found in none of the four sources.
            return null;
        }

        public static string LoadTextAsync(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            // This returns a string at once and consults only the bundle and Resources, not
            // persistent or cache files; the .text access needs the asset to exist.
            return _Load<TextAsset>(i_FilePath, i_AbType, true).text;
        }


        /// <summary>
        /// Sources are tried in order: bundle, persistent, cache, StreamingAssets. i_Async reaches
        /// only the bundle step; every file read passes false.
        /// </summary>
        private static byte[] _LoadBin(string i_FilePath, UtDefine.EAssetBundleType i_AbType, bool i_Async)
        {
            byte[] binData = null;

            //Assetから読むものを一番最初にチェック.
            //性善説では diskIOは遅いからできるだけアクセスしない.
            binData = CAssetBundleMgr.LoadBin(i_FilePath, i_AbType, i_Async);

            // Bundle data returns before any disk check, so a bundled copy shadows a file of the
            // same path.
            if (binData != null)
            {
                return binData;
            }


            if(CFile.IsExist( CFile.EAccessType.Persisten, i_FilePath ))
            {
                binData = CFile.LoadBin(CFile.EAccessType.Persisten, i_FilePath, false);
            }


            if(binData != null)
            {
                return binData;
            }


            if(CFile.IsExist(CFile.EAccessType.Cache, i_FilePath))
            {
                binData = CFile.LoadBin(CFile.EAccessType.Cache, i_FilePath, false);
            }


            if (binData != null)
            {
                return binData;
            }



            // StreamingAssets is read without an existence check; a null result falls through to
            // the final null.
            binData = CFile.LoadBin(CFile.EAccessType.StreamingAssets, i_FilePath, false);

            if (binData != null)
            {
                return binData;
            }



            return null;
        } 


        public static byte[] LoadBin(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {

            return _LoadBin(i_FilePath, i_AbType, false);
        }

        public static byte[] LoadBinAsync(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            // Returns the bytes directly like LoadBin; the flag changes only how CAssetBundleMgr
            // loads from the bundle.
            return _LoadBin(i_FilePath, i_AbType, true);
        }


        /*-------------------------------------
                2Dテクスチャ.
        */
        public static Texture2D LoadTexture2D(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None, string i_HintAssetBundleName = "")
        {
            // 暗号化された webp を優先する
            string checkedFilePath = _CheckEncryptedWebp(i_FilePath, i_AbType, i_HintAssetBundleName);
            // Same string back means no encrypted variant, so the PNG is loaded as an ordinary
            // Texture2D from the bundle or Resources.
            if (checkedFilePath == i_FilePath)
            {
                return _Load<Texture2D>(i_FilePath, i_AbType, false);
            }

            // 暗号化された webp (.png.bytes)
            var textureAsset = _Load<TextAsset>(checkedFilePath, i_AbType, false);
            // No null check: the encrypted path was chosen only because the bundle reported
            // containing it.
            var bytesFromWebp = textureAsset.bytes;
            // Decrypt's return value is not used, so the decoding below relies on the array being
            // rewritten in place; the key is the full requested path.
            Obdanor.EncryptWebp.Decrypt(bytesFromWebp, i_FilePath);
            WebP.Error webpError;
            var tex = WebP.Texture2DExt.CreateTexture2DFromWebP(
                bytesFromWebp, false, false, out webpError);
            // The name is set only on success, so a failed decode does not get the path as its
            // name.
            if (webpError == WebP.Error.Success)
            {
                tex.name = i_FilePath;
            }
            // The TextAsset is unloaded once its bytes are decoded, since only the texture is
            // returned.
            Resources.UnloadAsset(textureAsset);
            return tex;
        }

        /// <summary>
        /// Marked as an error, so any call to it fails to compile.
        /// </summary>
        [System.Obsolete("use LoadAsync", true)]
        public static Texture2D LoadTexture2DAsync(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            return _Load<Texture2D>(i_FilePath, i_AbType, true);
        }



        /*-------------------------------------
                スプライトに変換.
        */
        public static Sprite LoadSprite(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None, string i_HintAssetBundleName = "")
        {
            // 暗号化された webp を優先する
            string checkedFilePath = _CheckEncryptedWebp(i_FilePath, i_AbType, i_HintAssetBundleName);
            if (checkedFilePath == i_FilePath)
            {
                // The unencrypted path loads a Sprite asset directly rather than building one from
                // a texture.
                return _Load<Sprite>(i_FilePath, i_AbType, false);
            }

            // 暗号化された webp (.png.bytes)
            var textureAsset = _Load<TextAsset>(checkedFilePath, i_AbType, false);
            var bytesFromWebp = textureAsset.bytes;
            // The same in-place decryption as LoadTexture2D, keyed by the full requested path.
            Obdanor.EncryptWebp.Decrypt(bytesFromWebp, i_FilePath);

            WebP.Error webpError;
            var tex = WebP.Texture2DExt.CreateTexture2DFromWebP(
                bytesFromWebp, false, false, out webpError);
            if (webpError == WebP.Error.Success)
            {
                tex.name = i_FilePath;
            }
            Resources.UnloadAsset(textureAsset);

            if (tex != null)
            {
                // The sprite covers the whole texture, is centred and uses 1 pixel per unit: a
                // 256x128 texture gives a sprite 256 by 128 units.
                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), 1);
            }
            else
            {
                return null;
            }
        }

        [System.Obsolete("use LoadAsync", true)]
        private static Sprite LoadSpriteAsync(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            return _Load<Sprite>(i_FilePath, i_AbType, true);
        }

        private static Sprite _LoadSpriteCreate(string i_FilePath, UtDefine.EAssetBundleType i_AbType, float i_PivotX, float i_PivotY, float i_PixelsPerUnit, bool i_Async)
        {
            Texture2D texture = null;
            if (!i_Async)
            {
                // No hint is passed, so the encrypted WebP check searches with
                // CAssetBundleMgr.Contains.
                texture = LoadTexture2D(i_FilePath, i_AbType);
            }

            if (texture == null)
            {
                return null;
            }

            // The pivot is a fraction of the size: (0,0) puts the origin at the bottom-left corner
            // and (0.5,0.5) at the centre.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(i_PivotX, i_PivotY), i_PixelsPerUnit);
        }

        public static Sprite LoadSpriteCreate(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None, float i_PivotX = 0.5f, float i_PivotY = 0.5f, float i_PixelsPerUnit = 1.0f)
        {
            return _LoadSpriteCreate(i_FilePath, i_AbType, i_PivotX, i_PivotY, i_PixelsPerUnit, false);
        }

        [System.Obsolete("use LoadAsync", true)]
        public static Sprite LoadSpriteAsyncCreate(string i_FilePath, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None, float i_PivotX = 0.5f, float i_PivotY = 0.5f, float i_PixelsPerUnit = 1.0f)
        {
            return _LoadSpriteCreate(i_FilePath, i_AbType, i_PivotX, i_PivotY, i_PixelsPerUnit, true);
        }

        /*-------------------------------------
                プレファブ
        */
        private static GameObject _LoadPrefab(string i_FilePath, UtDefine.EAssetBundleType i_AbType, bool i_Async)
        {
            // This is the prefab asset itself, not an instance; callers instantiate it.
            var obj = _Load<GameObject>(i_FilePath, i_AbType, i_Async);

            if (obj == null)
            {
                return null;
            }

            return obj;
        }

        /*
         *	Prefab読み込み.
         *	名前指定版.
        */
        public static GameObject LoadPrefab(string i_FilePath, string i_ObjName, Transform i_Parent = null, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            GameObject obj = _LoadPrefab(i_FilePath, i_AbType, false);
            if (obj == null)
                return null;

            GameObject newObj = null;

            // Instantiate with a parent keeps the prefab's local transform relative to that
            // parent.
            if (i_Parent != null)
            {
                newObj = Object.Instantiate(obj, i_Parent);
            }
            else
            {
                newObj = Object.Instantiate(obj);
            }

            newObj.name = i_ObjName;
            // Forces the copy active even if the prefab was saved inactive; LoadPrefabAsync and
            // the position overloads do not.
            newObj.SetActive(true);

            // 直下にある ScrollRect の Scroll 感度を強化
            _SetScrollSensitivity(newObj.transform); 
            return newObj;
        }

        public static Transform LoadPrefabTrans(string i_FilePath, string i_ObjName, Transform i_Parent = null, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            // LoadPrefab has already adjusted scroll sensitivity, so the call below sets the same
            // value again and leaves the result unchanged.
            GameObject obj = LoadPrefab(i_FilePath, i_ObjName, i_Parent, i_AbType);
            if (obj)
            {
                // 直下にある ScrollRect の Scroll 感度を強化
                _SetScrollSensitivity(obj.transform); 
                return obj.transform;
            }
            return null;
        }

        public static GameObject LoadPrefabAsync(string i_FilePath, string i_ObjName, Transform i_Parent = null, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            // The async flag reaches only the bundle load; the instance is still created and
            // returned within this call.
            GameObject obj = _LoadPrefab(i_FilePath, i_AbType, true);
            if (obj == null)
                return null;

            GameObject newObj = null;

            if (i_Parent != null)
            {
                newObj = Object.Instantiate(obj, i_Parent);
            }
            else
            {
                newObj = Object.Instantiate(obj);
            }

            newObj.name = i_ObjName;
            // 直下にある ScrollRect の Scroll 感度を強化
            _SetScrollSensitivity(newObj.transform);            
            
            return newObj;
        }
        public static Transform LoadPrefabTransAsync(string i_FilePath, string i_ObjName, Transform i_Parent = null, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            GameObject obj = LoadPrefabAsync(i_FilePath, i_ObjName, i_Parent, i_AbType);
            if (obj)
            {
                // 直下にある ScrollRect の Scroll 感度を強化
                _SetScrollSensitivity(obj.transform); 
                return obj.transform;
            }
            return null;
        }

        /*
         *	Prefab読み込み.
         *	座標、回転も指定版.
        */
        public static GameObject LoadPrefab(string i_FilePath, string i_ObjName, Vector3 i_Position, Vector3 i_Rotation, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            GameObject obj = _LoadPrefab(i_FilePath, i_AbType, false);
            if (obj == null)
                return null;

            GameObject newObj = null;
            // The position is in world space and the rotation is Euler degrees: (0,90,0) turns the
            // copy 90 degrees about Y.
            newObj = Object.Instantiate(obj, i_Position, Quaternion.Euler(i_Rotation.x, i_Rotation.y, i_Rotation.z));

            newObj.name = i_ObjName;

            // 直下にある ScrollRect の Scroll 感度を強化
            _SetScrollSensitivity(newObj.transform);            

            return newObj;
        }

        public static Transform LoadPrefabTrans(string i_FilePath, string i_ObjName, Vector3 i_Position, Vector3 i_Rotation, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            GameObject obj = LoadPrefab(i_FilePath, i_ObjName, i_Position, i_Rotation, i_AbType);
            if (obj)
            {
                // 直下にある ScrollRect の Scroll 感度を強化
                _SetScrollSensitivity(obj.transform); 
                return obj.transform;
            }
            return null;
        }
        public static GameObject LoadPrefabAsync(string i_FilePath, string i_ObjName, Vector3 i_Position, Vector3 i_Rotation, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            GameObject obj = _LoadPrefab(i_FilePath, i_AbType, true);
            if (obj == null)
                return null;

            GameObject newObj = null;
            // Same placement as the synchronous overload, but the copy keeps the prefab's saved
            // active state.
            newObj = Object.Instantiate(obj, i_Position, Quaternion.Euler(i_Rotation.x, i_Rotation.y, i_Rotation.z));

            newObj.name = i_ObjName;
            // 直下にある ScrollRect の Scroll 感度を強化
            _SetScrollSensitivity(newObj.transform);            

            return newObj;
        }
        ///@note Asyncが曖昧なのを対策
        public static Transform LoadPrefabTransAsync(string i_FilePath, string i_ObjName, Vector3 i_Position, Vector3 i_Rotation, UtDefine.EAssetBundleType i_AbType = UtDefine.EAssetBundleType.None)
        {
            GameObject obj = LoadPrefabAsync(i_FilePath, i_ObjName, i_Position, i_Rotation, i_AbType);
            if (obj)
            {
                // 直下にある ScrollRect の Scroll 感度を強化
                _SetScrollSensitivity(obj.transform); 
                return obj.transform;
            }
            return null;
        }

        /*-------------------------------------
                スプライトアトラス
        */
        public static void LoadSpriteAtlas(string i_FilePath, UtDefine.EAssetBundleType i_AbType, System.Action<UnityEngine.U2D.SpriteAtlas> i_LoadEndCallback)
        {
            string fileName = "";
            // GetAssetBundle fills fileName by reference with the asset name to load from the
            // bundle.
            var bundle = CAssetBundleMgr.GetAssetBundle(i_FilePath, ref fileName, i_AbType);
            // If the bundle is missing or not loaded, nothing happens and the callback is never
            // invoked.
            if (bundle != null && bundle.IsLoaded())
            {
                var transObj = new GameObject("AtlasLoader");
                // Parenting under the Initialize MonoBehaviour requires Initialize to have run
                // first.
                transObj.transform.SetParent(m_MonoBehaviour.transform);
                var atalsLoader = transObj.AddComponent<CResAtlasLoader>();
                atalsLoader.Requested(bundle.m_AssetBundleData, fileName, i_LoadEndCallback);
            }
        }

        public static Texture2D PngBinaryToTexture2D(byte[] i_PngBin)
        {
            // A PNG's IHDR chunk stores width at bytes 16-19 and height at 20-23, big-endian:
            // bytes 00 00 01 00 give 256. The input needs at least 24 bytes.
            int width = (int)( ( i_PngBin[16] << 24 ) | ( i_PngBin[17] << 16 ) | ( i_PngBin[18] << 8 ) | i_PngBin[19] );
            int height = (int)( ( i_PngBin[20] << 24 ) | ( i_PngBin[21] << 16 ) | ( i_PngBin[22] << 8 ) | i_PngBin[23] );
            var tex = new Texture2D(width, height);
            // LoadImage resizes the texture to the decoded image, so the header size only sets its
            // starting size.
            tex.LoadImage(i_PngBin);

            return tex;
        }

        public static Sprite PngBinaryToSprite(byte[] i_PngBin, float i_PivotX = 0.5f, float i_PivotY = 0.5f)
        {
            var texture = PngBinaryToTexture2D(i_PngBin);
            if (texture)
            {
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(i_PivotX, i_PivotY), 1);
            }

            return null;
        }

        //--------------------------------------------------------------------
        // ScrollRect の Scroll 感度を強化する
        //--------------------------------------------------------------------
        public static void _SetScrollSensitivity(Transform t)
        {
            var scrollRect = t.gameObject.GetComponent<UnityEngine.UI.ScrollRect>();
            if (scrollRect != null)
            {
                // Only horizontal-only ScrollRects are skipped: vertical, both or neither pass,
                // since !horizontal or vertical is true for them.
                if (!scrollRect.horizontal || scrollRect.vertical)
                {
                    // Overwrites whatever sensitivity the prefab was saved with.
                    scrollRect.scrollSensitivity = 64;
                }
            }
            // Recursion visits every descendant, not only direct children.
            foreach (Transform childTransform in t)
            {
                _SetScrollSensitivity(childTransform);
            }
        }
    } //CResource

//==============================================================================================
//
//		スプライトアトラス読み込み
//
//==============================================================================================
    internal class CResAtlasLoader : MonoBehaviour
    {
        /// <summary>
        /// Static, so a second Requested call replaces the bundle and object used by atlas requests
        /// made after it.
        /// </summary>
        static AssetBundle m_AssetBundle;    //読み込み元のアセットバンドル.
        /// <summary>
        /// Each request captures the current value into a local, so a later Requested call does not
        /// change which object an earlier request destroys.
        /// </summary>
        static GameObject m_GameObject;      //読み込み完了時に破棄するオブジェクト.

        void OnEnable()
        {
            // AddComponent on an active object runs OnEnable at once, so the handler is registered
            // before Requested is called.
            UnityEngine.U2D.SpriteAtlasManager.atlasRequested += AtlasRequested;
        }

        void OnDisable()
        {
            // Destroying the loader disables it, which removes this handler; the subscription
            // lasts until its own load completes.
            UnityEngine.U2D.SpriteAtlasManager.atlasRequested -= AtlasRequested;
        }

        public void Requested(AssetBundle i_AssetBundle, string i_FileName, System.Action<UnityEngine.U2D.SpriteAtlas> i_AtlasCallback)
        {
            m_AssetBundle = i_AssetBundle;
            m_GameObject = gameObject;
            // Calls the handler directly for the requested atlas rather than waiting for
            // SpriteAtlasManager to ask.
            AtlasRequested(i_FileName, i_AtlasCallback);
        }

        static void AtlasRequested(string i_FileName, System.Action<UnityEngine.U2D.SpriteAtlas> i_AtlasCallback)
        {
            // Loads from the static bundle, that is, the bundle of the latest Requested call.
            AssetBundleRequest request = m_AssetBundle.LoadAssetAsync<UnityEngine.U2D.SpriteAtlas>(i_FileName);
            GameObject loaderObject = m_GameObject;
            request.completed += (AsyncOperation operation) =>
            {
                // request.asset is null if the bundle has no SpriteAtlas with that name, and the
                // callback then gets null.
                i_AtlasCallback((UnityEngine.U2D.SpriteAtlas)request.asset);
                Object.Destroy(loaderObject);
            };
        }
    } //CResAtlasLoader
}     //SelbeDex
