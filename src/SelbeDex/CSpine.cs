/*
 * Builds a Spine skeleton object over several frames as a coroutine. m_Object is assigned at the
 * start, so callers can see it before setup ends, and it is parented only at the last step.
 */
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelbeDex {

	/// <summary>
	/// スパインユーティリティクラス
	/// </summary>
	public class CSpine {

		/// <summary>
		/// スパインモデルのオブジェクト
		/// </summary>
		public GameObject m_Object {
			// Only CreateObject assigns this.
			get;
			private set;
		}

		/// <summary>
		/// スパインモデルのオブジェクトを作成
		/// </summary>
		/// <param name="i_Parent"></param>
		/// <param name="i_Material"></param>
		/// <param name="i_Atlas"></param>
		/// <returns></returns>
		public IEnumerator CreateObject(Transform i_Parent, Material i_Material, SkeletonDataAsset i_Atlas) {
			
			// オブジェクト作成
			this.m_Object = new GameObject("SpineObject");

			// SkeletonAnimationコンポーネント追加
			SkeletonAnimation skeletonAnimation = this.m_Object.AddComponent<SkeletonAnimation>();

			// The frame waits give the component time to set up before its renderer and data are
			// configured.
			yield return null;
			// This relies on the MeshRenderer that comes with SkeletonAnimation.
			var meshRenderer = this.m_Object.GetComponent<MeshRenderer>();
			meshRenderer.sortingLayerName = "Default";
			meshRenderer.sortingOrder = 0;
			
			// atlasをnullにするとGeometry Buffer Overflow のログが出る
			skeletonAnimation.skeletonDataAsset = i_Atlas;
			skeletonAnimation.initialSkinName = "default";
			
			yield return null;
			// Initialize(true) rebuilds the skeleton from the data asset assigned above.
			skeletonAnimation.Initialize(true);

			yield return null;
			skeletonAnimation.loop = true;
			// "idle_a" must exist in the assigned skeleton data for playback to start.
			skeletonAnimation.AnimationName = "idle_a";

			// 親を設定
			this.m_Object.transform.SetParent(i_Parent);
		}
	}
}
