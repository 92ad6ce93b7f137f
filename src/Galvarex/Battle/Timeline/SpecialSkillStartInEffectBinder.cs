/*
 * Binds a Spine transform into this timeline clip while the clip is active and puts it back when
 * the clip stops. The Spine and a target position come from a StartInTimelineData found on a
 * parent.
 */
using Galvarex.Unit;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Galvarex.Battle.Timeline
{
    /// <summary>
    /// 必殺技のバインド周りの関連付けクラス
    /// </summary>
    public class SpecialSkillStartInEffectBinder : MonoBehaviour, ITimeControl
    {
        [SerializeField] private Transform bindParent;

        /// <summary>
        /// Set by BindSpine and read by ReleaseBind to restore the Spine.
        /// </summary>
        private Transform beforeParent;
        private Vector3 beforePosition;
        /// <summary>
        /// Looked up from parents once, on first bind, then reused.
        /// </summary>
        private StartInTimelineData startInTimeControl;

        public void OnControlTimeStart()
        {
            BindSpine();
        }

        public void OnControlTimeStop()
        {
            ReleaseBind();
        }

        /// <summary>
        /// No per-frame work; the binding changes only at clip start and stop.
        /// </summary>
        public void SetTime(double time)
        {
        }

        private void BindSpine()
        {
            if (startInTimeControl == null)
            {
                startInTimeControl = GetComponentInParent<StartInTimelineData>();
            }

            if (startInTimeControl != null)
            {
                Transform spine = startInTimeControl.spine;
                if (spine != null)
                {
                    Vector3 pos = startInTimeControl.position;
                    beforeParent = spine.parent;
                    // Stores the data's position, not the Spine's old local position, so on
                    // release the Spine lands at that stored position.
                    beforePosition = pos;
                    spine.SetParent(bindParent);
                    // The Spine takes bindParent's own local position as its local offset, and
                    // this object moves to the stored position.
                    spine.localPosition = bindParent.localPosition;
                    transform.localPosition = pos;
                }
            }
        }

        private void ReleaseBind()
        {
            // Nothing to restore when no data or Spine was found.
            if (startInTimeControl == null || startInTimeControl.spine == null)
            {
                return;
            }

            Transform spine = startInTimeControl.spine;
            spine.SetParent(beforeParent);
            spine.localPosition = beforePosition;
        }
    }
}
