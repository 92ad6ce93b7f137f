using System.Text;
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

		[Fact]
		public void ZlibRoundTrip()
		{
			byte[] data = Encoding.UTF8.GetBytes( new string( 'a', 1000 ) + "end" );

			byte[] packed = CZlib.Encode( data );

			Assert.True( packed.Length < data.Length );
			Assert.Equal( data, CZlib.Decode( packed ) );
			Assert.Equal( data, CZlib.Decode( new CBinaryData { m_Data = Concat( new byte[] { 9, 9 }, packed ), m_Offset = 2, m_Size = (uint)packed.Length } ) );
		}

		static byte[] Concat( byte[] a, byte[] b )
		{
			byte[] r = new byte[a.Length + b.Length];
			a.CopyTo( r, 0 );
			b.CopyTo( r, a.Length );
			return r;
		}

		[Fact]
		public void Md5IsLowerHex()
		{
			Assert.Equal( "900150983cd24fb0d6963f7d28e17f72", CSecurity.EncodeMD5( "abc" ) );
		}
	}
}
