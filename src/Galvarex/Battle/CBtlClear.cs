using UnityEngine;
using SelbeDex;


namespace Galvarex.Battle
{
	/// <summary>
	/// バトルクリア.
	/// </summary>
	public class CBtlClear : MonoBehaviour
	{
		/// <summary>
		/// セーフエリアオブジェクト.
		/// </summary>
		[SerializeField]
		private GameObject m_SafeAreaObj;


		/// <summary>
		/// BtlClearオブジェクト.
		/// </summary>
		private GameObject m_BtlClearObj;

		/// <summary>
		/// アニメーション制御.
		/// </summary>
		private CAnimation m_Animation;


		/// <summary>
		/// 起動設定.
		/// </summary>
		private void Awake()
		{
		}

		/// <summary>
		/// 開始.
		/// </summary>
		private void Start()
		{
			// BtlClearオブジェクトの作成
			m_BtlClearObj = CResource.LoadPrefab( "Transition/BattleClear.prefab", "BattleClear", m_SafeAreaObj.transform, UtDefine.EAssetBundleType.UI_Battle );
			// The clear animation is driven by the Animator on the loaded prefab root, so the
			// prefab must carry one there.
			Transform _transform = m_BtlClearObj.transform;
			m_Animation = new CAnimation( _transform.GetComponent<Animator>(), false );

			// 音楽再生
			Galvarex.Game.CSound.PlayBGM( 0, "BGM_000026" );
			// Sound effect plays alongside the victory music started just above.
			Galvarex.Game.CSound.PlaySE( 20008 );
		}

		/// <summary>
		/// 更新. 
		/// </summary>
		private void Update()
		{
			// アニメーションが終了したら
			// BtlClearを終了する
			if( !m_Animation.IsPlaying() ){
				// Runs every frame once the animation stops; deleting the task is what ends the
				// clear screen and lets the battle flow move on.
				CScene.Del( "BtlClearTask" );
			}
		}
	}
}
