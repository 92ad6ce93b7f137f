/*
 * Entry state of the battle sequence; it hands control straight to BattleStartState when
 * initialized.
 */
namespace Galvarex.Battle
{
	public class InitializationState : AbstractBattleState
	{
		public override void Initialize()
		{
			// 状態を遷移
			CBattle.m_Instance.m_PvESequence.InitializeState(new BattleStartState());
		}
		
		public override void Update()
		{
		}
	}
}
