/*
 * Counts how many times in a row the same enemy is reported through Add and turns that streak into
 * a damage multiplier. Add keeps the last target and the run length. IsSuccess compares the run
 * length with the master-data constant "smash_character_num". GetSmashBonus returns the constant
 * "smash_amplification" on success and 1.0 otherwise. Initialize should run before the first Add
 * so both fields start empty.
 */
using Galvarex.MD;
using Galvarex.Unit;

namespace Galvarex.Battle
{
	public class CSmashTrigger
	{
        //--------------------------------------------------
        // プロパティ
        //--------------------------------------------------
        public int      m_Count     { get; set; }   
        public CEnemyUnit m_PreTarget { get; set; }

		//--------------------------------------------------
		// コンストラクタ
		//--------------------------------------------------
		public CSmashTrigger()
		{
        }

		//--------------------------------------------------
		// 初期化処理
		//--------------------------------------------------
		public void Initialize()
        {
            m_Count     = 0;
            m_PreTarget = null;
        }
        //--------------------------------------------------
        // 撃破ターゲットを通知
        //--------------------------------------------------
        public void Add(CEnemyUnit i_Target)
        {
            // A null target ends the streak, so the next non-null Add starts again at one.
            if(i_Target == null){
                m_Count = 0;
                m_PreTarget = null;
                return;
            }

            // With a threshold of 3, Add(A), Add(A), Add(A) gives a count of 3 and success; a
            // following Add(B) resets the count to 1.
            if(m_PreTarget != null && m_PreTarget == i_Target){
                m_Count++;
            }else{
                m_Count = 1;
                m_PreTarget = i_Target;
            }
        }
        //--------------------------------------------------
        // 撃破ボーナス取得
        //--------------------------------------------------
        public double GetSmashBonus()
        {
            if(IsSuccess()){
                return MD.DConstDef.GetFloat("smash_amplification");
            }

            return 1.0;
        }
        //--------------------------------------------------
        // 条件を満たしているか
        //--------------------------------------------------
        public bool IsSuccess()
        {
            long num = MD.DConstDef.GetInteger("smash_character_num");
            return m_Count >= num ? true : false;
        }
    }
}
