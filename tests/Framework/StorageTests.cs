using System.IO;
using SelbeDex;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Framework
{
	[Collection( "Engine" )]
	public class StorageTests
	{
		[Fact]
		public void SecuredSaveIsStoredEncryptedAndLoadsBack()
		{
			CFile.Save( CFile.EAccessType.Persisten, "t_option.txt", "{\"BgmVolume\":0.5}", true );

			string onDisk = File.ReadAllText( CFile.GetFilePath( CFile.EAccessType.Persisten, "t_option.txt" ) );
			Assert.DoesNotContain( "BgmVolume", onDisk );
			Assert.Equal( "{\"BgmVolume\":0.5}", CFile.Load( CFile.EAccessType.Persisten, "t_option.txt", true ) );

			CFile.Save( CFile.EAccessType.PlayerPrefs, "t_key", "plain" );
			Assert.Equal( "plain", CFile.Load( CFile.EAccessType.PlayerPrefs, "t_key" ) );
			Assert.Null( CFile.Load( CFile.EAccessType.Persisten, "t_missing.txt" ) );
		}

		static void BundleFile( string i_Name )
		{
			string dir = Path.Combine( Application.persistentDataPath, "AssetBundles" );
			Directory.CreateDirectory( dir );
			File.WriteAllBytes( Path.Combine( dir, i_Name ), new byte[] { 1 } );
		}

		[Fact]
		public void BundlesAreCountedByOpenAndCloseAndFixedOnesSurviveCloseAll()
		{
			BundleFile( "t_a.arc" );
			BundleFile( "t_fixed.arc" );

			CAssetBundle loaded = null;
			int handle = CAssetBundleMgr.Open( "t_a.arc", false, false, ab => loaded = ab );
			Assert.NotEqual( -1, handle );
			Assert.Same( CAssetBundleMgr.GetAssetBundle( handle ), loaded );
			Assert.Equal( handle, CAssetBundleMgr.Open( "t_a.arc" ) );
			Assert.True( CAssetBundleMgr.IsOpen( "t_a.arc" ) );

			CAssetBundleMgr.Close( handle );
			Assert.True( CAssetBundleMgr.IsOpen( handle ) );
			CAssetBundleMgr.Close( handle );
			Assert.False( CAssetBundleMgr.IsRegister( handle ) );

			Assert.Equal( -1, CAssetBundleMgr.Open( "t_missing.arc" ) );

			int fixedHandle = CAssetBundleMgr.Open( "t_fixed.arc", false, true );
			CAssetBundleMgr.CloseAll();
			Assert.True( CAssetBundleMgr.IsOpen( fixedHandle ) );
			CAssetBundleMgr.CloseAll( true );
			Assert.False( CAssetBundleMgr.IsOpen( fixedHandle ) );
		}

		[Fact]
		public void AsyncOpenIsLoadedByUpdate()
		{
			BundleFile( "t_async.arc" );
			CAssetBundle loaded = null;

			int handle = CAssetBundleMgr.Open( "t_async.arc", true, false, ab => loaded = ab );

			Assert.Null( loaded );
			Assert.False( CAssetBundleMgr.IsOpen( handle ) );
			CAssetBundleMgr.Update();
			Assert.NotNull( loaded );
			Assert.True( loaded.IsLoaded() );
			CAssetBundleMgr.Close( handle );
		}
	}
}
