/*
 * Refreshes passive skills at the start of the player phase, then enters command selection at
 * once.
 */
namespace Galvarex.Battle
{
	public class PlayerPhaseStartState : AbstractBattleState
    {
        public override void Initialize()
        {
            CPassiveSkill.Update();
            // スキル選択を開始
            CBattle.m_Instance.m_PvESequence.InitializeState(new PlayerCommandState());
        }
        
        public override void Update()
        {
        }
	}
}
