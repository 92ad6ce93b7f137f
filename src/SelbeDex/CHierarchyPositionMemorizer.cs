/*
 * Records where a Transform sits in the hierarchy, namely its parent, sibling position, local
 * position, rotation, scale and layer, and later puts it back there. Save must run before Restore,
 * since Restore uses the stored Transform and values.
 */
using UnityEngine;

namespace SelbeDex
{
    /// <summary>
    /// 階層構造保存、復元クラス
    /// </summary>
    public class CHierarchyPositionMemorizer
    {
        private int m_SiblingIndex;
        private Transform m_Parent;
        private Transform m_TargetTransform;

        // 変更が加わるパラメータ
        private Vector3 m_LocalPosition;
        private Vector3 m_LocalEulerAngles;
        private Vector3 m_LocalScale;
        private int m_Layer;

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="transform"></param>
        public void Save(Transform transform)
        {
            m_TargetTransform = transform;

            m_Parent = transform.parent;
            m_LocalPosition = transform.localPosition;
            m_LocalEulerAngles = transform.localEulerAngles;
            m_LocalScale = transform.localScale;

            m_SiblingIndex = m_TargetTransform.GetSiblingIndex();
            m_Layer = m_TargetTransform.gameObject.layer;
        }

        /// <summary>
        /// 復帰
        /// </summary>
        public void Restore()
        {
            // Reparents with worldPositionStays false and only then restores the sibling index.
            // SetParent moves the object to the end of the new parent's children, so the index has
            // to be set after it.
            m_TargetTransform.SetParent(m_Parent,false);
            m_TargetTransform.SetSiblingIndex(m_SiblingIndex);

            m_TargetTransform.localPosition = m_LocalPosition;
            m_TargetTransform.localEulerAngles = m_LocalEulerAngles;
            m_TargetTransform.localScale = m_LocalScale;

            m_TargetTransform.gameObject.SetLayer(m_Layer, true);
        }
    }
}
