/*
 * Tests CAnimation driving a Unity Animator under the test engine. Playback state follows PlayIn,
 * PlayOut and indexed clips, and it ends when the clip runs out or when the animator's game object
 * is deactivated.
 */
using SelbeDex;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Framework
{
	/// <summary>
	/// The Engine collection keeps these tests from running in parallel with other tests that reset
	/// the engine and step its frames.
	/// </summary>
	[Collection( "Engine" )]
	public class AnimationTests
	{
		[Fact]
		public void WindowInAnimationPlaysUntilItEnds()
		{
			Engine.Reset();
			var animator = new GameObject( "Window" ).AddComponent<Animator>();
			// The in and out clips are attached by state name before anything can be played.
			var anim = new CAnimation( animator, false );
			anim.SetInOut( "com_window_dialog_act_in", "com_window_dialog_act_out" );

			Assert.False( anim.IsPlaying() );
			anim.PlayIn();
			Assert.True( anim.IsPlaying() );
			// Three frames are enough for the in clip to finish, so IsPlaying is false again
			// afterwards.
			Engine.RunFrames( 3 );
			Assert.False( anim.IsPlaying() );

			anim.PlayOut();
			Assert.True( anim.IsPlaying() );
			animator.gameObject.SetActive( false );
			Assert.False( anim.IsPlaying() );
		}

		[Fact]
		public void IndexedStatesPlayOnlyWhenSet()
		{
			Engine.Reset();
			var anim = new CAnimation( new GameObject( "Search" ).AddComponent<Animator>(), false );
			anim.SetIndex( (int)CAnimation.Anim.STAY, "search_stay" );

			// IN was never given a state name, so playing it leaves the animation idle, while STAY
			// was set and does play.
			anim.PlayIndex( (int)CAnimation.Anim.IN );
			Assert.False( anim.IsPlaying() );
			anim.PlayIndex( (int)CAnimation.Anim.STAY );
			Assert.True( anim.IsPlaying() );
			Assert.True( anim.m_Animator.GetCurrentAnimatorStateInfo( 0 ).IsName( "search_stay" ) );
		}
	}
}
