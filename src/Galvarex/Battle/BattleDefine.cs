using UnityEngine;
using UnityEngine.SceneManagement;

//-----------------------------------------
// バトル系クラスの定義など
//-----------------------------------------
namespace Galvarex.Battle
{
	/// <summary>
	/// Shared enums for battle code. Their integer values start at zero and follow declaration
	/// order, so any stored numbers depend on that order.
	/// </summary>
	public class BattleDefine
	{
		public enum AtkCategory
		{
			Dependence = 0,		// 依存
			Physical,			// 物理
			Special,			// 特殊
			Multiple,			// 多属性
			Heresy,				// 異端
			None				// なし
		}

		public enum SkillGenre
		{
			Normal = 0, // 通常スキル
			Rotation,   // ローテーションスキル
			Passive,    // パッシブスキル
			Active,     // アクティブスキル
			Combination,// 合体スキル
			Special,	// 特殊スキル
			Hero,		// ヒーロースキル
		};

		public enum HitType
		{
			Hit = 0,	// 通常
			Weak,		// 弱点
			Resist,		// 耐性
			/// <summary>
			/// Miss and NoEffect differ in whether the attack itself landed; when it did, NoEffect
			/// takes priority.
			/// </summary>
			Miss,		// ミス(攻撃だけ当たっている（味方の場合いはこっち)
			Invincible,	// 無敵
			Avoidance,	// 回避
			NoEffect		// 効果なし(攻撃が当たっている場合にはこっちが優先される(味方の場合はこっち)
		}

		public enum UnitSize
		{
			S = 0,
			M,
			L,
			LL,
		}
	}
}
