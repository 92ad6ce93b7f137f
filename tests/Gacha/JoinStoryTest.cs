using System.IO;
using Galvarex.Adv;
using Galvarex.Home;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Gacha
{
	/// <summary>The join story a draw of a new character plays before the result (CGachaSequence, CGachaNewJoin).</summary>
	[Collection( "Engine" )]
	public class JoinStoryTest
	{
		/// <summary>The join story the app ships (app/StreamingAssets/chara_join.bytes): one script that only ends.</summary>
		internal static byte[] JoinPack()
		{
			return Galvarex.Tests.Home.AdvScript.Pack( "join.bin", new Galvarex.Tests.Home.AdvScript().Exit().Build() );
		}

		[Fact]
		public void ANewCharactersJoinStoryPlaysFromTheAppsPackAndEnds()
		{
			string root = Path.Combine( Path.GetTempPath(), "gx-join-" + System.Guid.NewGuid().ToString( "N" ) );
			string oldRoot = System.Environment.GetEnvironmentVariable( "GALVAREX_DATA" );
			System.Environment.SetEnvironmentVariable( "GALVAREX_DATA", root );
			try
			{
				// The app installed on a fresh data root, as host/ does, before the boot reads its file list.
				Program.InstallApp();
				Assert.Equal( JoinPack(), File.ReadAllBytes( Path.Combine( Application.streamingAssetsPath, "chara_join.bytes" ) ) );
				// CScene keeps its scene list for the whole process (a Unity player starts once): begin from an empty one.
				var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
				( (System.Collections.IList)typeof( SelbeDex.CScene ).GetField( "m_DataList", flags ).GetValue( null ) ).Clear();
				using var f = new StoreFixture();
				Engine.RegisterScene( "Adv", typeof( CAdv ) );

				// As CGachaSequence does for a new character among the prizes: the join story, then it waits for its end.
				CGachaNewJoin.Create( null, "chr_gc05", 100 );
				bool played = false;
				for( int frame = 0; frame < 600 && !( played && CGachaNewJoin.IsEnd() ); frame++ )
				{
					Engine.Frame();
					played |= CAdv.IsPlaying();
				}
				Assert.True( played, string.Join( "\n", f.Log ) );
				Assert.True( CGachaNewJoin.IsEnd() );
				Assert.True( f.Log.Count == 0, string.Join( "\n", f.Log ) );
			}
			finally
			{
				System.Environment.SetEnvironmentVariable( "GALVAREX_DATA", oldRoot );
			}
		}
	}
}
