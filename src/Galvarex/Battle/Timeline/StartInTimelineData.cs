/*
 * Holds a Spine transform and target position, set together by SetData, for the start-in binder to
 * read.
 */
using UnityEngine;

namespace Galvarex.Battle.Timeline
{
    public class StartInTimelineData : MonoBehaviour
    {
        public Transform spine { get; private set; }
        public Vector3 position { get; private set; }

        public void SetData(Transform spine, Vector3 position)
        {
            this.spine = spine;
            this.position = position;
        }
    }
}
