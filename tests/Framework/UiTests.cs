/*
 * Checks two UI helpers: AddChildCanvas with false as its third argument gives a canvas at the
 * given sorting order without a GraphicRaycaster, and ReplaceNotExistChar on a string replaces
 * each character as the char overload does but keeps "\n".
 */
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Galvarex.Tests.Framework
{
	[Collection( "Engine" )]
	public class UiTests
	{
		[Fact]
		public void ChildCanvasWithoutRaycasterTakesNoPointerInput()
		{
			Engine.Reset();
			var go = new GameObject( "Icon" );

			Canvas canvas = CGameObjCtr.AddChildCanvas( go, 100, false );

			Assert.Equal( 100, canvas.sortingOrder );
			Assert.Null( go.GetComponent<GraphicRaycaster>() );
		}

		[Fact]
		public void ReplacingUnknownCharsKeepsLineBreaks()
		{
			string expected = CFontCharacter.ReplaceNotExistChar( 'a' ) + "\n" + CFontCharacter.ReplaceNotExistChar( 'b' );

			Assert.Equal( expected, CFontCharacter.ReplaceNotExistChar( "a\nb" ) );
		}
	}
}
