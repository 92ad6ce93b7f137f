/*
 * Saves and loads through CFile using two storage kinds. A secured file under the persistent path
 * is stored encrypted yet loads back as the original text. A PlayerPrefs key round-trips as plain
 * text, and loading a persistent file that does not exist gives null.
 */
using System.IO;
using SelbeDex;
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
	}
}
