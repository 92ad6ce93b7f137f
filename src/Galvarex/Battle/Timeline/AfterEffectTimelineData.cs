using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

namespace Galvarex.Battle.Timeline
{
	/// <summary>
	/// Holds the callbacks and targets a timed after-effect needs; SetData must be called before
	/// the effect reads them.
	/// </summary>
	public class AfterEffectTimelineData : MonoBehaviour
	{
		/// <summary>エフェクト終了時に呼び出しする処理</summary>
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public System.Action PlayedEvent { get; private set; } = null;
		/// <summary>ダメージ数値のアニメーションを開始する処理</summary>
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public System.Action ViewDamageEvent { get; private set; } = null;
		/// <summary>エフェクトの座標を設定する際に参照するTransform情報</summary>
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public List<Transform> TargetTransform { get; private set; } = null;
		/// <summary>CameraPathTrackを有効にしているカメラのBrain(基本はメインカメラ)</summary>
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		public CinemachineBrain CinemachineBrain { get; private set; } = null;

		/// <summary>エフェクト演出で使用する情報を設定</summary>
		/// <param name="playedEvent">エフェクト終了時に呼び出す演出</param>
		/// <param name="viewDamageEvent">ダメージ表示を開始する演出</param>
		/// <param name="targetTransform">エフェクトの座標を設定する際に参照するオブジェクトの位置情報</param>
		public void SetData(
			System.Action playedEvent,
			System.Action viewDamageEvent,
			List<Transform> targetTransform,
			CinemachineBrain cinemachineBrain)
		{
			// References are stored as given, and null callbacks or lists are kept as null.
			this.PlayedEvent = playedEvent;
			this.ViewDamageEvent = viewDamageEvent;
			this.TargetTransform = targetTransform;
			this.CinemachineBrain = cinemachineBrain;
		}
	}
}
