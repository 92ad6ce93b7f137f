/*
 * Opens one Unity AssetBundle from the AssetBundles folder, either directly with LoadFromFile or
 * through an AssetBundleCreateRequest. A successful Open gives it a new positive handle and an
 * open count of 1. IsLoaded stays false until SetLoaded runs, and for an async open that is where
 * the bundle is taken out of the request. Asset requests are ResourceAsync objects:
 * CreateResourceAsync starts one at once if the bundle is loaded, and StartLoadAsync later starts
 * every entry of CAssetBundleMgr.m_ResourceAsync that points at this bundle.
 */
using System;
using UnityEngine;

namespace SelbeDex
{
	/// <summary>
	/// 開いている AssetBundle 1 つ分。CAssetBundleMgr がハンドルと参照数で管理する。
	/// ファイルは "AssetBundles/" + 名前 で、ダウンロード先（Persisten）を StreamingAssets より優先する。
	/// </summary>
	public class CAssetBundle
	{
		const string FOLDER = "AssetBundles/";

		/// <summary>
		/// Shared by every instance and never reset, so handles only grow: the first successful
		/// Open returns 1, the next 2, and -1 stays free to mean failure.
		/// </summary>
		static int m_HandleCounter = 0;

		public string m_Name;
		public int m_Handle = -1;
		public bool m_bFixed;
		public bool m_bAsync;
		public int m_OpenCount;
		public AssetBundle m_AssetBundleData;
		public AssetBundleCreateRequest m_ResultAssetBundle;
		public Action<CAssetBundle> m_LoadedCallBack;

		/// <summary>
		/// Only Open, SetLoaded and Close write this. IsLoaded also needs m_AssetBundleData, so
		/// even a synchronous open reads as not loaded until SetLoaded is called.
		/// </summary>
		bool m_bLoaded;

		/// <summary>
		/// AssetBundle を開く。ファイルが無ければ -1。
		/// </summary>
		public int Open( string i_Name, bool i_bAsync, bool i_bFixed, Action<CAssetBundle> i_LoadedCallBack = null )
		{
			string l_Path = _GetFilePath( i_Name );
			if ( l_Path == null )
			{
				Debug.LogWarning( "CAssetBundle.Open: not found " + i_Name );
				return -1;
			}

			// On the async path m_AssetBundleData is left as it was; the bundle only arrives when
			// SetLoaded or Close reads the request.
			if ( i_bAsync )
			{
				m_ResultAssetBundle = AssetBundle.LoadFromFileAsync( l_Path );
				if ( m_ResultAssetBundle == null )
				{
					return -1;
				}
			}
			else
			{
				m_AssetBundleData = AssetBundle.LoadFromFile( l_Path );
				if ( m_AssetBundleData == null )
				{
					Debug.LogWarning( "CAssetBundle.Open: load failed " + i_Name );
					return -1;
				}
			}

			// Name, flags, count and handle are written only after a load succeeded, so a -1
			// return leaves the previous ones in place.
			m_Name = i_Name;
			m_bAsync = i_bAsync;
			m_bFixed = i_bFixed;
			m_LoadedCallBack = i_LoadedCallBack;
			m_OpenCount = 1;
			m_bLoaded = false;
			m_Handle = ++m_HandleCounter;
			return m_Handle;
		}

		static string _GetFilePath( string i_Name )
		{
			string l_File = FOLDER + i_Name;
			if ( CFile.IsExist( CFile.EAccessType.Persisten, l_File ) )
			{
				return CFile.GetFilePath( CFile.EAccessType.Persisten, l_File );
			}
			if ( CFile.IsExist( CFile.EAccessType.StreamingAssets, l_File ) )
			{
				return CFile.GetFilePath( CFile.EAccessType.StreamingAssets, l_File );
			}
			return null;
		}

		/// <summary>
		/// 読み込み完了にする。非同期なら結果の AssetBundle を受け取る。
		/// </summary>
		public void SetLoaded()
		{
			if ( m_bAsync && m_ResultAssetBundle != null )
			{
				m_AssetBundleData = m_ResultAssetBundle.assetBundle;
			}
			m_bLoaded = true;
		}

		public bool IsLoaded()
		{
			return m_bLoaded && m_AssetBundleData != null;
		}

		/// <summary>
		/// 読み込み中に要求されていたこのバンドルのアセット読み込みを開始する。
		/// </summary>
		public void StartLoadAsync()
		{
			foreach ( ResourceAsync l_Ra in CAssetBundleMgr.m_ResourceAsync )
			{
				if ( l_Ra.m_CAssetBundle == this )
				{
					l_Ra.Start();
				}
			}
		}

		public ResourceAsync CreateResourceAsync( string i_FullPath )
		{
			var l_Ra = new ResourceAsync( this, i_FullPath );
			if ( IsLoaded() )
			{
				l_Ra.Start();
			}
			return l_Ra;
		}

		/// <summary>
		/// このバンドルが指定タイプのフォルダのパスを持っているか
		/// </summary>
		public bool Contains( string i_Path, UtDefine.EAssetBundleType i_AbType )
		{
			if ( m_AssetBundleData == null )
			{
				return false;
			}
			// The folder prefix for the type is put in front and the whole path, prefix included,
			// is lowercased before the lookup; before the bundle is available this gives false.
			return m_AssetBundleData.Contains( ( UtDefine.AssetBundlePrefixPath[(int)i_AbType] + i_Path ).ToLower() );
		}

		public string[] GetAllPathList()
		{
			return m_AssetBundleData != null ? m_AssetBundleData.GetAllAssetNames() : new string[0];
		}

		/// <summary>
		/// 閉じる。i_bAllLoaderFree ならロード済みのアセットも開放する。
		/// </summary>
		public void Close( bool i_bAllLoaderFree = false )
		{
			// An async request that has finished but never went through SetLoaded still holds a
			// bundle; fetching it here lets Unload release it.
			if ( m_AssetBundleData == null && m_ResultAssetBundle != null && m_ResultAssetBundle.isDone )
			{
				m_AssetBundleData = m_ResultAssetBundle.assetBundle;
			}
			if ( m_AssetBundleData != null )
			{
				// With true, assets already loaded from the bundle are destroyed too; with false
				// they stay alive. Handle and m_OpenCount are not touched.
				m_AssetBundleData.Unload( i_bAllLoaderFree );
			}
			m_AssetBundleData = null;
			m_ResultAssetBundle = null;
			m_bLoaded = false;
		}
	}
}
