/*
 * Loads a home map prefab under a parent transform and places it. Open first opens the map's
 * background archive, then loads the prefab of the same name with parent i_ParentMapTrans, keeps
 * the camera and sets the map's local position. The sequence enum and the remaining fields are not
 * set by Open.
 */
namespace Galvarex.Home
{
	using Galvarex.Adv;
	using Galvarex.Game;
	using Galvarex.Network;
	using SelbeDex;
	using static SelbeDex.UtDefine;
	using Obdanor.Feature;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// ホームのマップ管理シーン起動
	/// </summary>
	public class CHomeMap
	{
		enum ESeq
		{
			Main,
			Close
		}

		private GameObject m_MapObj;
		private Transform  m_ParentTrans;
		private Transform  m_MapTrans;
		private Camera     m_Camera;
		private Vector3    m_Position;

		public int  m_RenderIndex { get; private set; }
		public bool m_bDelete { get; private set; }
		public bool m_bClosing { get; private set; }

		ESeq m_Seq;

		public void Open(Transform i_ParentMapTrans, Camera i_Camera, string i_MapName, Vector3 i_Pos)
		{
			// マップのアセットバンドル名
			CAdvAssetBundle.OpenBgArc(i_MapName + ".arc");

			// The prefab is loaded after its archive has been opened on the line above.
			m_MapObj = CResource.LoadPrefab(i_MapName + ".prefab", "Map", i_ParentMapTrans, EAssetBundleType.Bg);
			m_Camera = i_Camera;

			// The position is local, so it is relative to the parent passed in.
			m_MapObj.transform.localPosition = i_Pos;
		}
	}
}
