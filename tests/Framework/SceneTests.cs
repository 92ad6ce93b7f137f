/*
 * Drives CScene through a full mode change using registered test scenes. A mode is loaded, task
 * and manual scenes are added, one task is deleted, and then switching mode unloads the old mode
 * with its remaining task while the manual scene survives. CScene keeps static state across tests,
 * so its private lists and flags are cleared by reflection first. The callbacks given to
 * Initialize record each before-load transition and every unload notice.
 */
using System.Collections;
using System.Collections.Generic;
using SelbeDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Galvarex.Tests.Framework
{
	public class SceneTestRoot : MonoBehaviour { }
	public class SceneTestManager : MonoBehaviour { }

	[Collection( "Engine" )]
	public class SceneTests
	{
		static bool Loaded( string i_Name )
		{
			// A name counts as loaded only when it resolves to a valid scene that has finished
			// loading.
			Scene scene = SceneManager.GetSceneByName( i_Name );
			return scene.IsValid() && scene.isLoaded;
		}

		/// <summary>CScene keeps its scene list for the whole process: start from an empty one.</summary>
		static void FreshSceneList()
		{
			// The private static fields are looked up by name. If one is renamed, GetField returns
			// null and this helper throws before the test begins.
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
			( (IList)typeof( CScene ).GetField( "m_DataList", flags ).GetValue( null ) ).Clear();
			( (IList)typeof( CScene ).GetField( "m_DeleteWork", flags ).GetValue( null ) ).Clear();
			typeof( CScene ).GetField( "m_ModeChangeAddTaskNg", flags ).SetValue( null, false );
			CScene.IsModeChangePlaying = false;
		}

		[Fact]
		public void ModeChangeDropsTheModeWithItsTasksThenLoadsTheNextMode()
		{
			Engine.Reset();
			FreshSceneList();
			foreach ( string name in new[] { "TModeA", "TModeB", "TTask1", "TTask2", "TManual" } )
			{
				Engine.RegisterScene( name, typeof( SceneTestRoot ) );
			}
			var unloaded = new List<bool>();
			var before = new List<string>();
			// Before-load hook handed to Initialize. The first mode has no predecessor, so its
			// entry is logged with an empty left side, as the expected list shows.
			IEnumerator BeforeLoad( string i_Prev, string i_Next )
			{
				before.Add( i_Prev + ">" + i_Next );
				yield return null;
			}
			CScene.Initialize( stop => unloaded.Add( stop ), BeforeLoad );
			CScene.SetManager( "TManager", new GameObject( "TManager" ).AddComponent<SceneTestManager>() );

			CScene.SetMode( "TModeA" );
			Assert.True( CScene.IsModeChangePlaying );
			// Five frames cover the first mode's load; IsModeChangePlaying drops back to false
			// once it completes.
			Engine.RunFrames( 5 );
			Assert.False( CScene.IsModeChangePlaying );
			Assert.Equal( CScene.Type.Mode, CScene.GetType( "TModeA" ) );
			Assert.True( Loaded( "TModeA" ) );

			CScene.AddTask( "TTask1" );
			CScene.AddTask( "TTask2" );
			CScene.AddManual( "TManual" );
			Engine.RunFrames( 2 );
			Assert.Equal( CScene.Type.Task, CScene.GetType( "TTask1" ) );
			Assert.True( Loaded( "TTask2" ) );

			bool deleted = false;
			CScene.Del( "TTask2" );
			Engine.RunFrames( 2 );
			Assert.False( CScene.IsExist( "TTask2" ) );
			Assert.False( Loaded( "TTask2" ) );

			// The callback passed with the second mode change must not run here, as the later
			// assertion on deleted shows.
			CScene.SetMode( "TModeB", () => deleted = true );
			// Ten frames allow the old mode and its task to unload and the next mode to load.
			Engine.RunFrames( 10 );

			Assert.False( CScene.IsModeChangePlaying );
			Assert.False( CScene.IsExist( "TModeA" ) );
			Assert.False( CScene.IsExist( "TTask1" ) );
			Assert.False( Loaded( "TTask1" ) );
			Assert.Equal( CScene.Type.Mode, CScene.GetType( "TModeB" ) );
			Assert.True( Loaded( "TModeB" ) );
			// The manual scene outlives the mode change.
			Assert.Equal( CScene.Type.Manual, CScene.GetType( "TManual" ) );
			Assert.Equal( new[] { ">TModeA", "TModeA>TModeB" }, before );
			// Called once, when the last scene of the mode change has gone.
			Assert.Equal( new[] { true }, unloaded );
			Assert.False( deleted );

			CScene.DelManual( "TManual" );
			Engine.RunFrames( 2 );
			Assert.False( Loaded( "TManual" ) );
		}
	}
}
