/*
 * Animates and moves the battle camera. Start builds the animation wrapper, waits for the battle
 * map when a battle exists, then selects the normal framing and plays the default clip. PlayAnime
 * picks the clip prefix and playback speed from the battle state and the map size. Moves tween the
 * camera root one axis at a time in coroutines that share three axis movers and a counter, so a
 * new move ends the previous one; shakes fire Cinemachine impulses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SelbeDex;

using Cinemachine;

namespace Galvarex.Battle
{
    public class CBattleCamera : MonoBehaviour
    {
        public enum Shake
        {
            Normal, // ノーマルシェイク
            Smash,  // 大ダメージ
        }

        public CAnimation m_Animation { get; private set; }

        private CPos1Move m_PosX;
        private CPos1Move m_PosY;
        private CPos1Move m_PosZ;
        /// <summary>
        /// Each move increments this, and a running move compares the value it captured against it
        /// to tell whether it has been replaced.
        /// </summary>
        private int m_MoveId;


        private void Awake()
        {
            m_PosX = new CPos1Move();
            m_PosY = new CPos1Move();
            m_PosZ = new CPos1Move();
        }

        IEnumerator Start()
        {
            // アニメ設定
            m_Animation = new CAnimation( transform.Find("Camera").GetComponent<Animator>(), false );
            // バトルマップが生成されていない場合は待ち
            if(CBattle.m_Instance != null){
                // The predicate is polled until the map exists; with no battle instance the wait
                // is skipped and the default clip plays at once.
                yield return new WaitWhile( ()=>{
                    return CBattle.m_Instance.m_BtlMap == null;
                });
            }
            // マップサイズに依存した初期値設定
            ChangeNormalCamera();
            PlayAnime("default");
        }

        void Update()
        {
        }

        public void RePlayAnime()
        {
            PlayAnime(m_NowAnimeName);
        }

        public void PlayAnime(string i_Name)
        {
            // Calls made before Start has created the wrapper are dropped, and the name is not
            // stored.
            if(m_Animation == null) return;
 
            m_NowAnimeName = i_Name;
            Animator animator = transform.Find("Camera").GetComponent<Animator>();
            string name = "";
            float  speed = 1.0f;
            // バトルメインが存在しない場合
            if( CBattle.m_Instance == null ){
                name = "camera_normal_" + i_Name;
            }
            // バトルマップが生成されていない場合
            else if( CBattle.m_Instance.m_BtlMap == null ){
                speed = CBattle.m_BtlSpeed;
                name = "camera_normal_" + i_Name;
            }
            // マップサイズでの分岐登録
            else if( CBattle.m_Instance.m_BtlMap.m_Size == CBattleMap.Size.LL ){
                speed = CBattle.m_BtlSpeed;
                // On LL maps every clip uses the ll prefix except the two special-skill player
                // in/out clips, e.g. "default" becomes "camera_ll_default" but "spskl_player_in"
                // stays "camera_normal_spskl_player_in".
                if(i_Name == "spskl_player_in" || i_Name == "spskl_player_out"){
                    name = "camera_normal_" + i_Name;
                }else{
                    name = "camera_ll_" + i_Name;
                }
            }
            else{
                speed = CBattle.m_BtlSpeed;
                name = "camera_normal_" + i_Name;
            }
            m_Animation.m_Animator.speed = speed;
            m_Animation.Play( name, 0, 0.0f );
            // Evaluating the Animator with a zero delta applies the clip's first pose immediately
            // instead of on the next frame.
            m_Animation.m_Animator.Update(0.0f);
        }

        public void Move(GameObject i_Obj,int i_Time,Vector3 i_OffsetPos=new Vector3(),CCounter.EType i_MoveType=CCounter.EType.Linear)
        {
            CSystem.CoroutineStart(this, _Move(i_Obj, i_Time, i_OffsetPos, i_MoveType));
        }
        public void Move(Vector3 i_Pos, int i_Time, Vector3 i_OffsetPos = new Vector3(), CCounter.EType i_MoveType = CCounter.EType.Linear)
        {
            CSystem.CoroutineStart(this, _Move(i_Pos, i_Time, i_OffsetPos, i_MoveType));
        }
        public bool IsMove()
        {
            return m_PosX.IsMove() ||
                   m_PosY.IsMove() ||
                   m_PosZ.IsMove();
        }
        private IEnumerator _Move(GameObject i_Obj,int i_Time,Vector3 i_OffsetPos,CCounter.EType i_MoveType)
        {
            // The target is read once from the object's position, so later movement of the object
            // is not followed.
            yield return _Move(i_Obj.transform.position,i_Time,i_OffsetPos,i_MoveType);
        }
        private IEnumerator _Move(Vector3 i_Pos, int i_Time, Vector3 i_OffsetPos,CCounter.EType i_MoveType)
        {
            int time = i_Time;
            // 高速化を考慮
            if( (bool)CBattle.m_Instance ){
                // Duration is divided by battle speed and truncated, e.g. 45 at speed 2 gives 22.
                time = (int)(i_Time / CBattle.m_BtlSpeed);
            }

            m_PosX.Set( transform.position.x );
            m_PosY.Set( transform.position.y );
            m_PosZ.Set( transform.position.z );
            m_PosX.Move( i_Pos.x+i_OffsetPos.x , time, i_MoveType);
            m_PosY.Move( i_Pos.y+i_OffsetPos.y , time, i_MoveType);
            m_PosZ.Move( i_Pos.z+i_OffsetPos.z , time, i_MoveType);
            int id = ++m_MoveId;
            WaitWhile wait = new WaitWhile(()=>{
                // Returning false ends this wait once a newer move has started, leaving the
                // position to that move.
                if(id != m_MoveId) return false;
                m_PosX.Update();
                m_PosY.Update();
                m_PosZ.Update();
                transform.position = new Vector3( m_PosX.GetPos(),m_PosY.GetPos(),m_PosZ.GetPos() );
                // Stepping happens inside the predicate, so the camera advances once per poll
                // until all three axes stop.
                return IsMove();
            });
            yield return wait;
        }

        public void PlayShake(Shake i_Type){

            CinemachineImpulseSource obj = null;
            switch(i_Type){
                case Shake.Smash:
                    obj = gameObject.transform.Find("Camera/CinemachineImpulseSource_smash").GetComponent<CinemachineImpulseSource>();
                    break;

                case Shake.Normal:
                default:
                    obj = gameObject.transform.Find("Camera/CinemachineImpulseSource").GetComponent<CinemachineImpulseSource>();
                    break;
            }
            obj.GenerateImpulse();
        }

        public void ChangeNormalCamera()
        {
            // Disabling the offset component gives the standard framing; Start always begins in
            // this mode, and ChangeLLCamera enables it again.
            gameObject.transform.Find("Camera/CM vcam1").GetComponent<CinemachineCameraOffset>().enabled = false;
        }

        public void ChangeLLCamera()
        {
            gameObject.transform.Find("Camera/CM vcam1").GetComponent<CinemachineCameraOffset>().enabled = true;
        }

        /// <summary>
        /// Keeps the unprefixed name, so RePlayAnime recomputes the prefix and speed from the
        /// current battle state.
        /// </summary>
        private string m_NowAnimeName = "";
    }
}
