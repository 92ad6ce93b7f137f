/*
 * Battle state that starts each wave. On a fresh start it records the wave and looks up the wave's
 * master data. It switches the BGM when it differs from the previous wave's, resets per-wave
 * action counts and loads the wave's win condition. It then runs _Update for the boss encounter
 * and the battle-start voice before TurnStartState. On a resumed battle it only reloads the win
 * condition and goes straight to TurnStartState, so no BGM change, count reset, boss direction or
 * start voice happens.
 */
using System.Collections;
using UnityEngine;
using Galvarex.Battle.UI;

// ウェーブの開始
namespace Galvarex.Battle
{
    public class WaveStartState : AbstractBattleState
    {
        
        public override void Initialize()
        {
            // ウェーブ開始したてのフラグセット
            CBattleHistory.m_Instance.m_bWaveStartJustNow = true;

            if (!CBattle.m_Instance.m_bContinueInit){

                // ウェーブ情報の追加
                CBattle.m_Instance.AddWave();
                string wave_id = "";

                // Wave IDs come from CGameWork.m_BattleData when it has waves, otherwise from the
                // quest battle master data. m_WaveNow counts from 1, so wave 1 reads index 0.
                if (Game.CGameWork.m_BattleData == null || Game.CGameWork.m_BattleData.m_Waves == null){
                    // ウェーブ情報取得
                    wave_id = MD.DQuestBattle.GetData(CBattle.m_Instance.m_BattleID).m_sWaveID[CBattle.m_Instance.m_WaveNow - 1];
                }
                else{
                    wave_id = Game.CGameWork.m_BattleData.m_Waves[CBattle.m_Instance.m_WaveNow -1].m_ID;
                }

                MD.DQuestBattleWaveData wave_data = MD.DQuestBattleWave.GetData(wave_id);
                // ウェーブ移行時にBGMの変更がある場合はBGM切り替え
                if(CBattle.m_Instance.m_WaveNow > 1)
                {
                    // The previous wave sits at index m_WaveNow - 2 and is read from the same
                    // source as the current wave; wave 1 has no predecessor and leaves the BGM as
                    // it is.
                    string pre_wave_id = "";
                    if (Game.CGameWork.m_BattleData == null || Game.CGameWork.m_BattleData.m_Waves == null){
                        // ウェーブ情報取得
                        pre_wave_id = MD.DQuestBattle.GetData(CBattle.m_Instance.m_BattleID).m_sWaveID[CBattle.m_Instance.m_WaveNow - 2];
                    }
                    else{
                        pre_wave_id = Game.CGameWork.m_BattleData.m_Waves[CBattle.m_Instance.m_WaveNow -2].m_ID;
                    }
                    MD.DQuestBattleWaveData pre_wave_data = MD.DQuestBattleWave.GetData(pre_wave_id);
                    // BGM changes only when the two waves name different tracks, so consecutive
                    // waves with the same track leave the music untouched. An empty name for the
                    // new wave stops the BGM instead of playing one.
                    if (pre_wave_data.m_sBgm != wave_data.m_sBgm){
                        if(wave_data.m_sBgm == "")
                        {
                            Game.CSound.StopBGM(0, 100);
                        }
                        else
                        {
                            Game.CSound.PlayBGM(0, wave_data.m_sBgm, 100, true, false);
                        }
                    }
                }

                // Null slots are skipped; every ally and front enemy starts the wave with
                // m_WaveActNum 0.
                foreach(var ally_unit in Unit.CUnitManager.m_Instance.m_AllyUnits){
                    if(ally_unit != null){
                        // ウェーブ開始時に行動回数を初期化
                        ally_unit.m_Param.m_WaveActNum = 0;
                    }
                }

                foreach (var enemy_unit in Unit.CUnitManager.m_Instance.m_FrontEnemyUnits){
                    if (enemy_unit != null){
                        // ウェーブ開始時に行動回数を初期化
                        enemy_unit.m_Param.m_WaveActNum = 0;
                    }
                }

                // 終了条件を初期化
                CBattle.m_Instance.m_WinCondition.Initialize(wave_data.m_sWinCondID);
                            
                // _Update moves on to TurnStartState itself, so this branch does not call
                // InitializeState directly.
                CBattle.m_Instance.StartCoroutine(_Update());
            }else{
                string wave_id = "";

                if (Game.CGameWork.m_BattleData == null || Game.CGameWork.m_BattleData.m_Waves == null){
                    // ウェーブ情報取得
                    wave_id = MD.DQuestBattle.GetData(CBattle.m_Instance.m_BattleID).m_sWaveID[CBattle.m_Instance.m_WaveNow - 1];
                }
                else{
                    wave_id = Game.CGameWork.m_BattleData.m_Waves[CBattle.m_Instance.m_WaveNow -1].m_ID;
                }

                MD.DQuestBattleWaveData wave_data = MD.DQuestBattleWave.GetData(wave_id);
                CBattle.m_Instance.m_WinCondition.Initialize(wave_data.m_sWinCondID);

                CBattle.m_Instance.m_PvESequence.InitializeState(new TurnStartState());
            }

        }

        public override void Update()
        {
            // 何もしない
        }

        //--------------------------------------------------
        // ボス演出の再生
        //--------------------------------------------------
        private IEnumerator BossDirection(Unit.CEnemyUnit i_Target)
        {
            // 相手ステータス部分を非表示
            foreach (var enemy_unit in Unit.CUnitManager.m_Instance.m_FrontEnemyUnits){
                // Null slots are skipped; the cast assumes every enemy's param is a CEnemyParam
                // with an m_InfoUI.
                if (enemy_unit == null) continue;
                var param = enemy_unit.m_Param as Unit.CEnemyParam;
                param.m_InfoUI.HiddenEnemyInfo();
            }

            // ターゲットマーカー非表示
            CBattleUI.m_Instance.HiddenTargetMarker();

            // カメラのズーム
            var btl_cam = CBattle.m_Instance.m_BtlMap.GetBtlCamera();
            // The camera plays "start_ev" and moves onto the boss's Spine position; voice_handle
            // lets the wait below also cover the encounter voice.
            btl_cam.PlayAnime("start_ev");
            btl_cam.Move(i_Target.m_Spine.transform.position, 0,new Vector3(),SelbeDex.CCounter.EType.Linear);
            // ボイスの再生
            long voice_handle = CBattle.m_Instance.PlayVoice(i_Target, Game.CGameVoice.Category.encount_direction);

            // カメラのアニメか音声が終わるまで待機
            yield return new WaitWhile(()=>{
                    // The wait lasts until both the camera animation and the voice have stopped,
                    // whichever runs longer.
                    return btl_cam.m_Animation.IsPlaying() ||
                           Game.CGameVoice.IsPlaying(voice_handle);
                });

            // The camera returns to the "default" animation and the origin before enemy info and
            // the target marker are shown again.
            btl_cam.PlayAnime("default");
            btl_cam.Move(new Vector3(0.0f, 0.0f, 0.0f), 0, new Vector3(), SelbeDex.CCounter.EType.Linear);

            // 相手ステータス部分を表示
            foreach (var enemy_unit in Unit.CUnitManager.m_Instance.m_FrontEnemyUnits)
            {
                if (enemy_unit == null) continue;
                var param = enemy_unit.m_Param as Unit.CEnemyParam;
                param.m_InfoUI.ShowEnemyInfo();
            }

            // ターゲットマーカー表示
            CBattleUI.m_Instance.ShowTargetMarker();
        }

        //--------------------------------------------------
        // 論理更新
        //--------------------------------------------------
        private IEnumerator _Update()
        {
            // ボスが出現するときは遭遇演出をいれる
            Unit.CEnemyUnit boss = null;
            // Enemy action counts are reset again here. When several enemies are marked "boss" in
            // master data, only the first one found gets the direction.
            foreach (var enemy_unit in Unit.CUnitManager.m_Instance.m_FrontEnemyUnits)
            {
                if (enemy_unit != null){
                    // ウェーブ開始時に行動回数を初期化
                    enemy_unit.m_Param.m_WaveActNum = 0;
                    if (boss == null && 
                        MD.DQuestBattleEnemyParam.GetData((enemy_unit.m_Param as Unit.CEnemyParam).m_ParamID).m_sBossFlag == "boss") { boss = enemy_unit; }
                }
            }
            if(boss != null){
                yield return BossDirection(boss);
            }

            // Plays only while m_TurnTotal is still 0.
            if(CBattle.m_Instance.m_TurnTotal==0){
                // 戦闘開始ボイスの再生
                CBattle.m_Instance.PlayBattleStartVoice();
            }

            CBattle.m_Instance.m_PvESequence.InitializeState(new TurnStartState());
        }
    }
}
