/*
 * Timeline signal receiver for damage. DamageEnemy fires whatever callback was assigned to
 * m_Action, and GetCount reports how many signal markers one track of the parent's timeline holds.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Galvarex.Battle.Timeline
{
    public class SignalDamage : MonoBehaviour
    {

        public UnityEngine.Events.UnityAction m_Action { private get; set; }

        private void Awake()
        {
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        // 敵にダメージ
        public void DamageEnemy()
        {
            m_Action?.Invoke();
        }

        // シグナルの個数を取得
        // DamageEnemyを呼ばれる回数が一つずつだと使える方法
        public int GetCount()
        {
            // ビューポートに登録されているシグナルの個数を取得する
            PlayableDirector director = transform.parent.GetComponent<PlayableDirector>();
            // Requires the parent object to carry a PlayableDirector whose playable asset is a
            // TimelineAsset.
            var playable_asset = director.playableAsset as TimelineAsset;
            foreach (var output in playable_asset.outputs)
            {
                // Only the first output on the "ViewDamage" stream whose source is an
                // ActivationTrack is counted; its marker count is returned and later outputs are
                // not examined.
                if (output.streamName != "ViewDamage")
                {
                    continue;
                }

                var track = output.sourceObject as ActivationTrack;
                if (track == null)
                {
                    continue;	// なければ次のトラックへ
                }

                return track.GetMarkerCount();
            }

            return 0;   // 取得できなかったらとりあえず0を返しておく
        }

    }

}
