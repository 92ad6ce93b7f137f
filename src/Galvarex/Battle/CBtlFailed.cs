using UnityEngine;
using SelbeDex;


namespace Galvarex.Battle
{
	/// <summary>
	/// バトル失敗.
	/// </summary>
	public class CBtlFailed : MonoBehaviour
	{
		/// <summary>
		/// BtlFailedオブジェクト.
		/// </summary>
		private GameObject m_BtlFailedObj;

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
			// BtlFailedオブジェクトの作成
			m_BtlFailedObj = CResource.LoadPrefab( "Transition/BattleFailed.prefab", "BattleFailed", transform, UtDefine.EAssetBundleType.UI_Battle );
			Transform _transform = m_BtlFailedObj.transform;
			m_Animation = new CAnimation( _transform.GetComponent<Animator>(), false );

			Galvarex.Game.CSound.PlaySE( 20009 );
		}

		/// <summary>
		/// 更新. 
		/// </summary>
		private void Update()
		{
			// アニメーションが終了したら
			// BtlFailedを終了する
			if( !m_Animation.IsPlaying() ){
				CScene.Del( "BtlFailedTask" );
			}
		}
	}
}
