/*
 * Drives the opening of a battle or wave as a coroutine that Update advances one step per call. It
 * picks the wave's BGM and waits for units, UI, the rotation panel, the tutorial and the battle to
 * report initialization. It then closes the loading screen and plays the start task. Next it
 * arranges ally visuals and slides the living front allies in from the right, playing their
 * landing effect. Finally it moves the sequence to BattleEndState on a loss, WaveEndState on a
 * win, or WaveStartState otherwise.
 */
using System.Collections;
using System.Linq;
using Galvarex.Unit;
using Galvarex.Game;
using SelbeDex;
using UnityEngine;
using Galvarex.Battle.UI;
using Galvarex.MD;

namespace Galvarex.Battle
{
    public class BattleStartState : AbstractBattleState
    {
        /// <summary>
        /// This field is created in Initialize and Update calls MoveNext on it, so an Update before
        /// Initialize would throw on a null reference.
        /// </summary>
        System.Collections.IEnumerator m_IEnumerator;

        //? 初期化
        public override void Initialize()
        {
            m_IEnumerator = _Update();
        }

        //? 更新
        public override void Update()
        {
            // The MoveNext result is ignored, so once the coroutine has finished, later calls do
            // nothing.
            m_IEnumerator.MoveNext();
        }

        /// <summary>
        /// 更新コルーチン
        /// </summary>
        private IEnumerator _Update()
        {
            //? BGM再生
            int wave_num = (CBattle.m_Instance.m_WaveNow == 0) ? 1 : CBattle.m_Instance.m_WaveNow;
            string wave_data_id = "";
            var battle_data = CGameWork.m_BattleData;
            // When no battle data or wave list is held, the wave ID comes from the quest battle
            // master data instead.
            if (battle_data == null || battle_data.m_Waves == null) wave_data_id = DQuestBattle.GetData(CBattle.m_Instance.m_BattleID).m_sWaveID[wave_num - 1];
            else wave_data_id = battle_data.m_Waves[wave_num - 1].m_ID;
            var wave_data = DQuestBattleWave.GetData(wave_data_id);

            // An empty BGM name stops the current BGM instead of playing one.
            if (wave_data.m_sBgm == "") CSound.StopBGM(0, 100);
            else CSound.PlayBGM(0, wave_data.m_sBgm);

            // Each WaitWhile is stepped by hand with MoveNext instead of being yielded. Each pass
            // yields null, so the check runs again on the next Update call.
            var wait = new WaitWhile(() => {
                //UI初期化 演出の為画面外にいたユニットが正規の位置に来るのを待つ
                if (!CUnitManager.m_Instance.m_bInitializeEnd) return true;
                if (!CBattleUI.m_Instance.m_bInitializeEnd) return true;
                if (!CBattle.m_Instance.GetBtlUiRotationPanelGroup().m_bInitializeEnd) return true;
                if (!CBattleTutorial.m_Instance.m_bInitializeEnd) return true;
                if (!CBattle.m_Instance.m_bInitializeEnd) return true;
                return false;
            });
            while(wait.MoveNext()) yield return null;

            CBattle.m_Instance.m_BtlMap.Enable();

            //読み込み画面消し
            CNowLoading.Close();

            CScene.AddTask("BtlStartTask");
            wait = new WaitWhile(() => CScene.IsExist("BtlStartTask"));
            while (wait.MoveNext()) yield return null;


            //? 登場演出
            var front_unit = CUnitManager.m_Instance.GetTmpFrontUnit();
            foreach (AbstractUnit unit in CUnitManager.m_Instance.m_AllyUnits) {
                if (unit != null) {
                    // Allies that are outside the front list, or dead, are shown but have their
                    // Spine object deactivated. Living front allies are handled in the slide-in
                    // below.
                    if (!front_unit.Contains(unit) || unit.m_Param.IsDead()) {
                        unit.Show();
                        unit.m_Spine.SetActive(false);
                    }
                }
            }
            //UI 地面の状態によって名前ウィンドウ位置調整
            foreach (var unit in CUnitManager.m_Instance.m_FrontEnemyUnits) {
                var enemy_param = unit.m_Param as CEnemyParam;
                enemy_param.m_InfoUI.SetAdjustPos();
            }

            // 1F待つ（アイコンの非表示可能なものはStart時に非表示になっているので、表示タイミングを揃えるため）
            yield return null;
            // 1F待つが、この時間でキャラが見える位置に到着中で自動拡大が走る
            //? 死亡
            var winCondition = CBattle.m_Instance.m_WinCondition.m_NowCondition;
            // A loss skips the entry motion entirely.
            if (winCondition == CWinCondition.BattleCondition.Lose) {
                CBattle.m_Instance.m_PvESequence.InitializeState(new BattleEndState());
            } else {
                //ユニット移動
                var pos_rate = new SelbeDex.CPos1Move();
                pos_rate.Set(1.0f);
                pos_rate.Move(0, 10, SelbeDex.CCounter.EType.Linear);
                var def_pos = CBattle.m_Instance.m_BtlMap.GetAllyPositions();
                for (int count = 0; count < front_unit.Count; count++) {
                    var unit = front_unit[count];
                    if (unit != null && !unit.m_Param.IsDead()) {
                        // front_unit and the ally slot positions are paired by index.
                        var set_pos = def_pos[count];
                        set_pos.x = def_pos[count].x + 10.0f;
                        unit.m_Spine.transform.position = set_pos;
                        // m_FrontPos keeps the final slot, not the offset starting point.
                        unit.m_FrontPos = def_pos[count];
                        unit.Show();
                        unit.Play("step_a");
                        unit.PlayAdd("idle_a");
                    }
                }

                yield return null;

                //待ち
                wait = new WaitWhile(() => {
                    pos_rate.Update();
                    for (int count = 0; count < front_unit.Count; count++) {
                        var unit = front_unit[count];
                        if (unit != null && !unit.m_Param.IsDead()) {
                            var set_pos = unit.m_Spine.transform.position;
                            set_pos.x = def_pos[count].x + (pos_rate.GetPos() * 10.0f);
                            unit.m_Spine.transform.position = set_pos;
                        }
                    }
                    // The wait ends when pos_rate stops moving, and on each pass every living
                    // front ally's x is its slot x plus GetPos() times 10.
                    return pos_rate.IsMove();
                });
                while(wait.MoveNext()) yield return null;

                for (int count = 0; count < front_unit.Count; count++) {
                    var unit = front_unit[count];
                    if (unit != null && !unit.m_Param.IsDead()) {
                        unit.PlayStepLandingEffect(CBattle.m_BtlSpeed);
                    }
                }

                //? クリア
                if (winCondition == CWinCondition.BattleCondition.Win) {
                    // On a win the continue-init flag is cleared before the sequence goes to
                    // WaveEndState.
                    CBattle.m_Instance.DelContinueInit();
                    CBattle.m_Instance.m_PvESequence.InitializeState(new WaveEndState());
                } else {
                    CBattle.m_Instance.m_PvESequence.InitializeState(new WaveStartState());
                }
            }
        }
    }
}
