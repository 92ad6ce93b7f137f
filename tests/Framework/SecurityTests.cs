/*
 * Round-trips save text, including non-ASCII characters, through CSecurity. The encrypted form
 * starts with a version prefix and hides the plain text, and Decrypt returns null for text that is
 * too short or lacks that prefix.
 */
using SelbeDex;
using Xunit;

namespace Galvarex.Tests.Framework
{
	public class SecurityTests
	{
		[Fact]
		public void EncryptedSaveTextDecryptsBack()
		{
			string text = "{\"BgmVolume\":0.5,\"name\":\"\u52c7\u8005\"}";

			string encrypted = CSecurity.Encry( text );

			Assert.StartsWith( "002", encrypted );
			Assert.DoesNotContain( "BgmVolume", encrypted );
			Assert.Equal( text, CSecurity.Decrypt( encrypted ) );
		}

		[Fact]
		public void DecryptRefusesShortOrUnversionedText()
		{
			Assert.Null( CSecurity.Decrypt( "00" ) );
			Assert.Null( CSecurity.Decrypt( "abcdef" ) );
		}
	}
}
