/*
 * Static helpers for building and adjusting Unity GameObjects, mostly UI elements under a Canvas.
 * The creation methods make a named object, parent it, reset its local scale and set its layer;
 * the Canvas, Image and parent-size helpers build on CreateUI. Most RectTransform setters come in
 * overload sets. The RectTransform overload does the write, a Transform overload forwards to the
 * GameObject one, and the GameObject overload looks up the RectTransform and does nothing when
 * there is none. The canvas-search methods all start from SearchParentCanvas, and the size helpers
 * read the found Canvas's sizeDelta.
 */
using System;
using static SelbeDex.UtDefine;
using UnityEngine;
using UnityEngine.UI;

namespace SelbeDex
{
    /// <summary>
    /// GameObjectコントロールクラス
    /// </summary>
    static class CGameObjCtr
    {
        /// <summary>
        /// Makes a plain GameObject with only a Transform. SetParent keeps its default of
        /// preserving world position, then localScale is forced to one so the object is not shrunk
        /// or grown by the parent's scale. The ELayer value is cast straight to Unity's layer
        /// index.
        /// </summary>
        public static GameObject Create(Transform i_Parent, string i_Name, ELayer i_Layer = ELayer.Default)
        {
            GameObject tmpGameObj = new GameObject(i_Name);
            tmpGameObj.transform.SetParent(i_Parent);
            tmpGameObj.transform.localScale = Vector3.one;
            tmpGameObj.layer = (int)i_Layer;

            return tmpGameObj;
        }

        /// ====================================================================================================
        /// <summary>
        /// UIのGameObjectを生成
        /// </summary>
        /// <param name="i_Parent"></param>
        /// <param name="i_Name"></param>
        /// <param name="i_Layer"></param>
        /// <returns></returns>
        public static GameObject CreateUI(Transform i_Parent, string i_Name, ELayer i_Layer = ELayer.UI)
        {
            // Passing typeof(RectTransform) to the constructor makes the object a UI element from
            // the start. Otherwise it matches Create, except that its layer defaults to ELayer.UI.
            GameObject tmpGameObj = new GameObject(i_Name, typeof(RectTransform));
            tmpGameObj.transform.SetParent(i_Parent);
            tmpGameObj.transform.localScale = Vector3.one;
            tmpGameObj.layer = (int)i_Layer;

            return tmpGameObj;
        }

        /// ====================================================================================================
        /// <summary>
        /// 親と同じサイズのUIのGameObjectを生成
        /// </summary>
        /// <param name="i_Parent"></param>
        /// <param name="i_Name"></param>
        /// <param name="i_Layer"></param>
        /// <returns></returns>
        public static GameObject CreateParantSize(Transform i_Parent, string i_Name, ELayer i_Layer = ELayer.Default)
        {
            // The layer defaults to ELayer.Default here, not ELayer.UI as in CreateUI.
            GameObject tmpGameUI = CreateUI(i_Parent, i_Name, i_Layer);

            RectTransform tmpRT = tmpGameUI.GetComponent<RectTransform>();
            if (tmpRT)
            {
                // Anchors from (0,0) to (1,1), with zero sizeDelta and zero anchored position,
                // make the rect cover the parent's rect exactly. For example, under an 800x600
                // parent the new rect is also 800x600 and follows the parent when it resizes.
                CGameObjCtr.SetRectTransform(tmpGameUI,
                    new Vector3(0.0f, 0.0f, 0.0f)
                    , new Vector2(0.0f, 0.0f)
                    , new Vector2(0.0f, 0.0f)
                    , new Vector2(1.0f, 1.0f)
                    , new Vector2(0.5f, 0.5f)
                    , new Vector3(0.0f, 0.0f, 0.0f)
                    , new Vector3(1.0f, 1.0f, 1.0f));
            }

            return tmpGameUI;
        }

        /// ====================================================================================================
        /// <summary>
        /// GameObjにCanvasを追加
        /// </summary>
        /// <param name="i_SetGameObject"></param>
        /// <param name="i_SortOrder"></param>
        /// <param name="i_bGrahicsRaycaster"></param>
        /// <returns></returns>
        public static Canvas AddChildCanvas(GameObject i_SetGameObject, int i_SortOrder, bool i_bGrahicsRaycaster = true)
        {
            // An existing Canvas is returned as it is, and its overrideSorting and sortingOrder
            // are left untouched. So i_SortOrder only takes effect on a newly added Canvas.
            Canvas tmpCanvas = i_SetGameObject.GetComponent<Canvas>();
            if (tmpCanvas == null)
            {
                tmpCanvas = i_SetGameObject.AddComponent<Canvas>();
                // overrideSorting lets this nested Canvas use its own sortingOrder instead of the
                // parent Canvas's order.
                tmpCanvas.overrideSorting = true;
                tmpCanvas.sortingOrder = i_SortOrder;
            }

            // A GraphicRaycaster is added only when i_bGrahicsRaycaster is true and none exists.
            if (i_bGrahicsRaycaster && i_SetGameObject.GetComponent<GraphicRaycaster>() == null)
            {
                i_SetGameObject.AddComponent<GraphicRaycaster>();
            }

            return tmpCanvas;
        }

        /// ====================================================================================================
        /// <summary>
        /// Canvasに画像を配置
        /// </summary>
        /// <param name="i_Parent"></param>
        /// <param name="i_Name"></param>
        /// <param name="i_Sprite"></param>
        /// <returns></returns>
        public static GameObject CreateCanvasImage(Transform i_Parent, string i_Name, Sprite i_Sprite = null)
        {
            GameObject tmpGameObj = CreateUI(i_Parent, i_Name, ELayer.UI);

            // Image
            Image tmpImage = tmpGameObj.AddComponent<Image>();
            // With a null sprite, the Image keeps its default sizeDelta. With a sprite, the rect
            // is sized to the sprite's rect, so a 64x32 sprite gives sizeDelta (64,32).
            tmpImage.sprite = i_Sprite;

            if (i_Sprite)
            {
                tmpImage.rectTransform.sizeDelta = new Vector2(i_Sprite.rect.width, i_Sprite.rect.height);
            }

            return tmpGameObj;
        }

        /// ====================================================================================================
        /// <summary>
        /// GameObjectの複製
        /// </summary>
        /// <param name="i_GameObj"></param>
        /// <param name="i_Parent"></param>
        /// <returns></returns>
        public static GameObject Clone(GameObject i_GameObj, Transform i_Parent)
        {
            // With no parent nothing is instantiated and null is returned, so callers need to
            // check the result.
            if (i_Parent != null)
            {
                return GameObject.Instantiate(i_GameObj, i_Parent);
            }

            return null;
        }


        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="i_GameObj"></param>
        /// <param name="i_Delay"></param>
        public static void Destory(UnityEngine.Object i_GameObj, float i_Delay = 0.0f)
        {
            // Forwards to Destroy; with i_Delay above zero, the object is removed after that many
            // seconds.
            GameObject.Destroy(i_GameObj, i_Delay);
        }

        /// ====================================================================================================
        /// <summary>
        /// GameObjectの絶対パスを取得
        /// </summary>
        /// <param name="i_TargetGameObj"></param>
        /// <returns></returns>
        public static string GetGameObjectPath(GameObject i_TargetGameObj)
        {

            string tmpPath = "";
            // Walks from the object up to the scene root and prepends each name, so the result
            // runs root first and ends with '/'. For example, Canvas > Panel > Button gives
            // "Canvas/Panel/Button/".
            for (Transform tmpTransform = i_TargetGameObj.transform; tmpTransform != null; tmpTransform = tmpTransform.parent)
            {
                tmpPath = tmpTransform.name + "/" + tmpPath;
            }
            return tmpPath;
        }

        /// ====================================================================================================
        /// <summary>
        /// Position,Rot,Scale 設定
        /// </summary>
        /// <param name="i_RectTransform"></param>
        /// <param name="i_Position"></param>
        /// <param name="i_SizeDelta"></param>
        /// <param name="i_AncMin"></param>
        /// <param name="i_AncMax"></param>
        /// <param name="i_Pivot"></param>
        /// <param name="i_Rotation"></param>
        /// <param name="i_Scale"></param>
        public static void SetRectTransform(
            RectTransform i_RectTransform
            , Vector3 i_Position
            , Vector2 i_SizeDelta
            , Vector2 i_AncMin
            , Vector2 i_AncMax
            , Vector2 i_Pivot
            , Vector3 i_Rotation
            , Vector3 i_Scale)
        {
            SetRectTransformPosition(i_RectTransform, i_Position);
            SetRectTransformSize(i_RectTransform, i_SizeDelta);
            SetRectTransformAnchor(i_RectTransform, i_AncMin, i_AncMax);
            SetRectTransformPivot(i_RectTransform, i_Pivot);
            SetRectTransformRotation(i_RectTransform, i_Rotation);
            SetRectTransformScale(i_RectTransform, i_Scale);
        }
        public static void SetRectTransform(
            Transform i_Trans
            , Vector3 i_Position
            , Vector2 i_SizeDelta
            , Vector2 i_AncMin
            , Vector2 i_AncMax
            , Vector2 i_Pivot
            , Vector3 i_Rotation
            , Vector3 i_Scale)
        {
            // Transform input is routed to the GameObject overload, which skips objects without a
            // RectTransform.
            SetRectTransform(i_Trans.gameObject, i_Position, i_SizeDelta, i_AncMin, i_AncMax, i_Pivot, i_Rotation, i_Scale);
        }
        public static void SetRectTransform(
            GameObject i_GameObj
            , Vector3 i_Position
            , Vector2 i_SizeDelta
            , Vector2 i_AncMin
            , Vector2 i_AncMax
            , Vector2 i_Pivot
            , Vector3 i_Rotation
            , Vector3 i_Scale)
        {
            // When GetComponent finds no RectTransform, the whole call does nothing and raises no
            // error.
            RectTransform tmpRTrans = i_GameObj.GetComponent<RectTransform>();
            if (tmpRTrans)
            {
                SetRectTransform(tmpRTrans, i_Position, i_SizeDelta, i_AncMin, i_AncMax, i_Pivot, i_Rotation, i_Scale);
            }
        }

        /// ====================================================================================================
        /// <summary>
        /// Position 設定
        /// </summary>
        /// <param name="i_RectTransform"></param>
        /// <param name="i_Position"></param>
        public static void SetRectTransformPosition(RectTransform i_RectTransform, Vector3 i_Position)
        {
            // anchoredPosition3D is the pivot's offset from the anchor reference point, with z as
            // local depth.
            i_RectTransform.anchoredPosition3D = i_Position;
        }
        public static void SetRectTransformPosition(Transform i_Trans, Vector3 i_Position)
        {
            CGameObjCtr.SetRectTransformPosition(i_Trans.gameObject, i_Position);
        }
        public static void SetRectTransformPosition(GameObject i_GameObj, Vector3 i_Position)
        {
            RectTransform tmpRTrans = i_GameObj.GetComponent<RectTransform>();
            if (tmpRTrans)
            {
                SetRectTransformPosition(tmpRTrans, i_Position);
            }
        }

        public static void SetRectTransformPosX(RectTransform i_RectTransform, float i_PosX)
        {
            // Only x is replaced; y and z are read back from the current anchoredPosition3D so
            // they stay as they were. For example, (10,20,5) with i_PosX 40 becomes (40,20,5).
            i_RectTransform.anchoredPosition3D = new Vector3(i_PosX, i_RectTransform.anchoredPosition3D.y, i_RectTransform.anchoredPosition3D.z);
        }
        public static void SetRectTransformPosX(Transform i_Trans, float i_PosX)
        {
            CGameObjCtr.SetRectTransformPosX(i_Trans.gameObject, i_PosX);
        }
        public static void SetRectTransformPosX(GameObject i_GameObj, float i_PosX)
        {
            RectTransform tmpRTrans = i_GameObj.GetComponent<RectTransform>();
            if (tmpRTrans)
            {
                SetRectTransformPosX(tmpRTrans, i_PosX);
            }
        }

        public static void SetRectTransformPosY(RectTransform i_RectTransform, float i_PosY)
        {
            // Follows the same pattern as the X setter, so only y changes.
            i_RectTransform.anchoredPosition3D = new Vector3(i_RectTransform.anchoredPosition3D.x, i_PosY, i_RectTransform.anchoredPosition3D.z);
        }
        public static void SetRectTransformPosY(Transform i_Trans, float i_PosY)
        {
            CGameObjCtr.SetRectTransformPosY(i_Trans.gameObject, i_PosY);
        }
        public static void SetRectTransformPosY(GameObject i_GameObj, float i_PosY)
        {
            RectTransform tmpRTrans = i_GameObj.GetComponent<RectTransform>();
            if (tmpRTrans)
            {
                SetRectTransformPosY(tmpRTrans, i_PosY);
            }
        }

        public static void SetRectTransformPosXY(RectTransform i_RectTransform, Vector2 i_Pos)
        {
            // x and y come from i_Pos while z keeps its current value, since a Vector2 carries no
            // depth.
            i_RectTransform.anchoredPosition3D = new Vector3(i_Pos.x, i_Pos.y, i_RectTransform.anchoredPosition3D.z);
        }
        public static void SetRectTransformPosXY(Transform i_Trans, Vector2 i_Pos)
        {
            CGameObjCtr.SetRectTransformPosXY(i_Trans.gameObject, i_Pos);
        }
        public static void SetRectTransformPosXY(GameObject i_GameObj, Vector2 i_Pos)
        {
            RectTransform tmpRTrans = i_GameObj.GetComponent<RectTransform>();
            if (tmpRTrans)
            {
                SetRectTransformPosXY(tmpRTrans, i_Pos);
            }
        }

        /// ====================================================================================================
        /// <summary>
        /// Rect Size 設定
        /// </summary>
        /// <param name="i_RectTransform"></param>
        /// <param name="i_Size"></param>
        public static void SetRectTransformSize(RectTransform i_RectTransform, Vector2 i_Size)
        {
            // sizeDelta is the size relative to the anchors, so it equals the full width and
            // height only when anchorMin equals anchorMax.
            i_RectTransform.sizeDelta = i_Size;
        }
        public static void SetRectTransformSize(Transform i_Trans, Vector2 i_Size)
        {
            CGameObjCtr.SetRectTransformSize(i_Trans.gameObject, i_Size);
        }
        public static void SetRectTransformSize(GameObject i_GameObj, Vector2 i_Size)
        {
            RectTransform tmpRTrans = i_GameObj.GetComponent<RectTransform>();
            if (tmpRTrans)
            {
                SetRectTransformSize(tmpRTrans, i_Size);
            }
        }

        /// ====================================================================================================
        /// <summary>
        /// Anchor 設定
        /// </summary>
        /// <param name="i_RectTransform"></param>
        /// <param name="i_AncMin"></param>
        /// <param name="i_AncMax"></param>
        public static void SetRectTransformAnchor(RectTransform i_RectTransform, Vector2 i_AncMin, Vector2 i_AncMax)
        {
            // Anchors are normalized to the parent rect, from (0,0) at the bottom-left to (1,1) at
            // the top-right.
            i_RectTransform.anchorMin = i_AncMin;
            i_RectTransform.anchorMax = i_AncMax;
        }
        public static void SetRectTransformAnchor(Transform i_Trans, Vector2 i_AncMin, Vector2 i_AncMax)
        {
            CGameObjCtr.SetRectTransformAnchor(i_Trans.gameObject, i_AncMin, i_AncMax);
        }
        public static void SetRectTransformAnchor(GameObject i_GameObj, Vector2 i_AncMin, Vector2 i_AncMax)
        {
            RectTransform tmpRTrans = i_GameObj.GetComponent<RectTransform>();
            if (tmpRTrans)
            {
                SetRectTransformAnchor(tmpRTrans, i_AncMin, i_AncMax);
            }
        }

        /// ====================================================================================================
        /// <summary>
        /// Pivot 設定
        /// </summary>
        /// <param name="i_RectTransform"></param>
        /// <param name="i_Pivot"></param>
        public static void SetRectTransformPivot(RectTransform i_RectTransform, Vector2 i_Pivot)
        {
            // The pivot is normalized within the rect itself: (0,0) is the bottom-left and
            // (0.5,0.5) is the centre.
            i_RectTransform.pivot = i_Pivot;
        }
        public static void SetRectTransformPivot(GameObject gameObj, Vector2 i_Pivot)
        {
            RectTransform tmpRTrans = gameObj.GetComponent<RectTransform>();
            if (tmpRTrans)
            {
                SetRectTransformPivot(tmpRTrans, i_Pivot);
            }
        }

        /// ====================================================================================================
        /// <summary>
        /// Rotation 設定
        /// </summary>
        /// <param name="i_RectTransform"></param>
        /// <param name="i_Rotation"></param>
        public static void SetRectTransformRotation(RectTransform i_RectTransform, Vector3 i_Rotation)
        {
            // Writes world rotation, not localRotation, so the given angles are absolute
            // regardless of any parent's rotation.
            i_RectTransform.rotation = Quaternion.Euler(i_Rotation.x, i_Rotation.y, i_Rotation.z);
        }
        public static void SetRectTransformRotation(GameObject i_GameObj, Vector3 i_Rotation)
        {
            RectTransform tmpRTrans = i_GameObj.GetComponent<RectTransform>();
            if (tmpRTrans)
            {
                SetRectTransformRotation(tmpRTrans, i_Rotation);
            }
        }

        /// ====================================================================================================
        /// <summary>
        /// Scale 設定
        /// </summary>
        /// <param name="i_RectTransform"></param>
        /// <param name="i_Scale"></param>
        public static void SetRectTransformScale(RectTransform i_RectTransform, Vector3 i_Scale)
        {
            // This is localScale, so the final size on screen is still multiplied by every
            // parent's scale.
            i_RectTransform.localScale = i_Scale;
        }
        public static void SetRectTransformScale(GameObject i_GameObj, Vector3 i_Scale)
        {
            RectTransform tmpRTrans = i_GameObj.GetComponent<RectTransform>();
            if (tmpRTrans)
            {
                SetRectTransformScale(tmpRTrans, i_Scale);
            }
        }

        /// ====================================================================================================
        /// <summary>
        /// SizeをSpriteから取得
        /// </summary>
        /// <param name="i_GameObj"></param>
        /// <param name="i_Sprite"></param>
        public static void SetRectSize(GameObject i_GameObj, Sprite i_Sprite)
        {
            RectTransform tmpRTrans = i_GameObj.GetComponent<RectTransform>();
            // Both a RectTransform and a non-null sprite are required; otherwise the size stays as
            // it was.
            if (tmpRTrans && i_Sprite != null)
            {
                tmpRTrans.sizeDelta = new Vector2(i_Sprite.rect.width, i_Sprite.rect.height);
            }
        }

        
        /// ====================================================================================================
        /// <summary>
        /// 親のCanvasを検索 
        /// </summary>
        /// <param name="i_GameObj"></param>
        /// <param name="i_bRoot">検索するCanvas i_bRootがtrueの時、1番セットされているCanvasのRectTransform情報から設定を行う</param>
        /// <returns></returns>
        public static GameObject SearchParentCanvas(this GameObject i_GameObj, bool i_bRoot = true)
        {
            // Walks up canvas by canvas. GetComponentInParent looks at the object itself and its
            // ancestors, so the first hit may be on i_GameObj. With i_bRoot false, the nearest
            // Canvas is returned. With i_bRoot true, the search restarts above each Canvas it
            // finds and ends at the outermost one. For example, for Root(Canvas) > Panel >
            // Sub(Canvas) > Button, it finds Sub, then Root, and since Root has no parent, Root is
            // returned.
            GameObject tmpGameObj = i_GameObj;
            Canvas tmpCanvas = null;

            while (true)
            {
                Canvas tmpParentCanvas = tmpGameObj.GetComponentInParent<Canvas>();

                // Uses Unity's object-to-bool conversion, so this is true when no Canvas was found
                // at or above the current object.
                if (tmpParentCanvas == false)
                {
                    break;
                }

                if (i_bRoot == false)
                {
                    return tmpParentCanvas.gameObject;
                }

                // 親の親になにもない
                if (tmpParentCanvas.transform.parent == null)
                {
                    return tmpParentCanvas.gameObject;
                }

                // Remembers this Canvas as the outermost so far before moving above it, so it is
                // returned when nothing further up has a Canvas.
                tmpCanvas = tmpParentCanvas;

                tmpGameObj = tmpParentCanvas.transform.parent.gameObject;
            }

            // Rootキャンバスが存在しない
            if (tmpCanvas == null)
            {
                // Reached only when the very first lookup found no Canvas.
                return null;
            }

            // Rootキャンバス
            return tmpCanvas.gameObject;
        }

        /// ====================================================================================================
        /// <summary>
        /// 親のCanvasを検索 し、検索したCanvasのRectTransformを取得
        /// </summary>
        /// <param name="i_GameObj"></param>
        /// <param name="i_bRoot">検索するCanvas i_bRootがtrueの時、1番セットされているCanvasのRectTransform情報から設定を行う</param>
        /// <returns></returns>
        public static RectTransform GetParentCanvasRectTransform(this GameObject i_GameObj, bool i_bRoot = true)
        {
            GameObject tmpGameObj = SearchParentCanvas(i_GameObj, i_bRoot);

            if (tmpGameObj)
            {
                return tmpGameObj.GetComponent<RectTransform>();
            }

            return null;
        }

        /// ====================================================================================================
        /// <summary>
        /// 親のCanvasを検索 し、検索したCanvasのSizeを取得
        /// </summary>
        /// <param name="i_GameObj"></param>
        /// <param name="i_bRoot">検索するCanvas i_bRootがtrueの時、1番セットされているCanvasのRectTransform情報から設定を行う</param>
        /// <returns></returns>
        public static Vector2 GetParentCanvasSize(GameObject i_GameObj, bool i_bRoot = true)
        {
            RectTransform tmpRTransform = GetParentCanvasRectTransform(i_GameObj, i_bRoot);

            if (tmpRTransform)
            {
                return tmpRTransform.sizeDelta;
            }

            // Vector2.zero also stands for "no Canvas found", so callers cannot tell that case
            // apart from a zero-size Canvas.
            return Vector2.zero;
        }

        /// ====================================================================================================
        /// <summary>
        /// 親のCanvas情報を基に、選択中GameObjectのサイズの補正
        /// </summary>
        /// <param name="i_GameObj"></param>
        /// <param name="i_bRoot">検索するCanvas i_bRootがtrueの時、1番セットされているCanvasのRectTransform情報から設定を行う</param>
        /// <returns></returns>
        public static void SetParentCanvasSizeMatch(GameObject i_GameObj, bool i_bRoot = true)
        {
            RectTransform tmpRTransformParent = GetParentCanvasRectTransform(i_GameObj, i_bRoot);

            if (tmpRTransformParent)
            {
                RectTransform tmpRTransform = i_GameObj.GetComponent<RectTransform>();

                if (tmpRTransform)
                {
                    // Resets scale to one, puts the pivot at the bottom-left corner and centres
                    // the anchors. With equal anchors, sizeDelta is the full width and height, and
                    // the rect grows up and right from the pivot.
                    tmpRTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    tmpRTransform.pivot = new Vector2(0.0f, 0.0f);
                    tmpRTransform.anchorMin = new Vector2(0.5f, 0.5f);
                    tmpRTransform.anchorMax = new Vector2(0.5f, 0.5f);
                    // Writes world position, not anchoredPosition, so with the (0,0) pivot the
                    // bottom-left corner lands at the world origin.
                    tmpRTransform.position = new Vector3(0.0f, 0.0f, 0.0f);

                    // For example, a found Canvas with sizeDelta (1920,1080) gives this object
                    // sizeDelta (1920,1080), which with centred anchors is its actual size.
                    tmpRTransform.sizeDelta = tmpRTransformParent.sizeDelta;
                }
            }
        }

        /// ====================================================================================================
        /// <summary>
        /// 親のCanvasサイズに、選択中GameObjectのサイズの補正
        /// </summary>
        /// <param name="i_GameObj"></param>
        /// <param name="i_bRoot">検索するCanvas i_bRootがtrueの時、1番セットされているCanvasのRectTransform情報から設定を行う</param>
        /// <returns></returns>
        public static void SetRectSizeToParentCanvasSize(GameObject i_GameObj, bool i_bRoot = true)
        {
            RectTransform tmpRTransformParent = CGameObjCtr.GetParentCanvasRectTransform(i_GameObj, i_bRoot);

            if (tmpRTransformParent)
            {
                RectTransform tmpRTransform = i_GameObj.GetComponent<RectTransform>();

                if (tmpRTransform)
                {
                    // Only the size is copied; scale, pivot, anchors and position stay as they
                    // are. The result matches the Canvas size only when this rect's anchorMin
                    // equals anchorMax.
                    tmpRTransform.sizeDelta = tmpRTransformParent.sizeDelta;
                }
            }
        }

        /// ====================================================================================================
        /// <summary>
        /// レイヤー設定( 子は再帰処理 )
        /// </summary>
        /// <param name="i_LayerNo">ELayer のいずれかを設定</param>
        /// <param name="i_GameObj"></param>
        public static void SetLayerRecursively(ELayer i_LayerNo, GameObject i_GameObj)
        {
            // Sets this object first, then recurses depth first into every child. Iterating a
            // Transform yields all direct children, inactive ones included.
            i_GameObj.layer = (int)i_LayerNo;
            foreach (Transform tmpCt in i_GameObj.transform)
            {
                CGameObjCtr.SetLayerRecursively(i_LayerNo, tmpCt.gameObject);
            }
        }

        /// ====================================================================================================
        /// <summary>
        /// GameObject配下のImageColorを取得して色を設定(子は再帰処理)
        /// </summary>
        /// <param name="i_Color">RGB値</param>
        /// <param name="i_GameObj"></param>
        public static void SetImageRGBRecursively(Color i_Color, GameObject i_GameObj)
        {
            Image tmpImg = i_GameObj.GetComponent<Image>();

            if (tmpImg)
            {
                // Only RGB is replaced, so each Image keeps its own alpha. For example, i_Color
                // (1,0,0,0.2) on an Image with alpha 0.7 gives (1,0,0,0.7). Objects without an
                // Image are still recursed into.
                tmpImg.color = new Color(i_Color.r, i_Color.g, i_Color.b, tmpImg.color.a);
            }

            foreach (Transform tmpCT in i_GameObj.transform)
            {
                CGameObjCtr.SetImageRGBRecursively(i_Color, tmpCT.gameObject);
            }
        }

        /// <summary>
        /// 指定座標 RectTransoform内に入ってるか
        /// </summary>
        /// <param name="i_TargetGameObj"></param>
        /// <param name="i_ScreenPoint"></param>
        /// <returns></returns>
        public static bool CheckRectTransformOverlap(GameObject i_TargetGameObj, Vector2 i_ScreenPoint)
        {
            return CGameObjCtr.CheckRectTransformOverlap(i_TargetGameObj.GetComponent<RectTransform>(), i_ScreenPoint);
        }

        /// <summary>
        /// 指定座標 RectTransoform内に入ってるか
        /// </summary>
        /// <param name="i_TargetGameRT"></param>
        /// <param name="i_ScreenPoint"></param>
        /// <returns></returns>
        public static bool CheckRectTransformOverlap(RectTransform i_TargetGameRT, Vector2 i_ScreenPoint)
        {

            Rect overRect = new Rect();
            // Builds an axis-aligned box from the world position plus the local rect scaled by
            // lossyScale, so rotation plays no part. For example, position.x 100, rect xMin -50
            // and xMax 50, and lossyScale.x 2 give x from 0 to 200. The point is compared directly
            // against these values.
            overRect.xMin = i_TargetGameRT.position.x + i_TargetGameRT.rect.xMin * i_TargetGameRT.lossyScale.x;
            overRect.xMax = i_TargetGameRT.position.x + i_TargetGameRT.rect.xMax * i_TargetGameRT.lossyScale.x;
            overRect.yMin = i_TargetGameRT.position.y + i_TargetGameRT.rect.yMin * i_TargetGameRT.lossyScale.y;
            overRect.yMax = i_TargetGameRT.position.y + i_TargetGameRT.rect.yMax * i_TargetGameRT.lossyScale.y;

            // Min edges are inclusive and max edges exclusive, so a point exactly on the right or
            // top edge is outside. For example, x 200 fails for the 0-to-200 box above.
            if (overRect.xMin <= i_ScreenPoint.x && i_ScreenPoint.x < overRect.xMax && overRect.yMin <= i_ScreenPoint.y && i_ScreenPoint.y < overRect.yMax)
            {
                return true;
            }

            return false;
        }
    }
}
