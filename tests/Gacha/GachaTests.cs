using System.Linq;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.Network;
using Xunit;

namespace Galvarex.Tests.Gacha
{
	/// <summary>The gacha menu's requests against the server stand-in, read by the game's own gacha classes.</summary>
	[Collection( "Engine" )]
	public class GachaTests
	{
		[Fact]
		public void ListOddsAndDrawsOfOneAndTenSpendStonesAndAddThePrizes()
		{
			using var f = new StoreFixture();
			f.Account.GameStones = 350;
			f.Run( CNetworkRequest.ReqApiGachaList() );
			// The normal gacha with its two buttons, and the step-up at its first step; the event's box is not listed here.
			// (Two contents are listed twice over: the menu doubles a pair for its carousel.)
			Assert.Equal( new[] { "gc_normal", "gc_step1" }, CGachaMenu.mGachaContents.Select( c => c.mGachaID ).Distinct().ToArray() );
			Assert.Equal( new[] { 1, 10 }, CGachaMenu.mGachaContents[0].mButtons.Select( b => b.mData.m_iCount ).ToArray() );

			CGachaProbability.mGachaCommonID = "gc_normal";   // as its dialog sets it before asking
			f.Run( CNetworkRequest.ReqApiGachaOdd( "gc_normal", "gg_normal" ) );
			// The pickup ★5 at its category's 3%, the ★3 pair sharing 30%.
			Assert.Equal( "3.000%", CGachaProbability.mCommon.mPickupCharacters.Single().mRatio );
			Assert.Equal( new[] { "15.000%", "15.000%" }, CGachaProbability.mCommon.mCharacters.Where( u => u.mRarity == 3 ).Select( u => u.mRatio ).ToArray() );

			Assert.False( f.Run( CNetworkRequest.ReqApiGachaExec( "gg_normal", "gc_normal", 0, null ) ).isStatusError );
			Assert.Single( CGachaSequence.mPrizes );
			Assert.Equal( 300, f.Account.GameStones );

			Assert.False( f.Run( CNetworkRequest.ReqApiGachaExec( "gg_normal", "gc_normal", 1, null ) ).isStatusError );
			Assert.Equal( 10, CGachaSequence.mPrizes.Count );
			Assert.Equal( 50, f.Account.GameStones );
			// The tenth draw is from the confirmed categories: a ★4 or ★5 character.
			Assert.Contains( CGachaSequence.mPrizes[9].mRarity, new[] { "cr4", "cr5" } );
			// Every character drawn is held, once per character (a repeat raises its obtain count).
			var drawn = CGachaSequence.mPrizes.Where( p => p.mType == CGachaPrize.Type.Chara ).Select( p => p.mPossessionID ).Distinct();
			Assert.All( drawn, id => Assert.True( f.Account.Characters.ContainsKey( id ) ) );
			// A repeat's special skill is one level up, to 5, in the records the game reads after a draw (CGachaSequence asks
			// /api/player/gets): each character's at the level the result shows last for it.
			f.Run( CNetworkRequest.ReqApiPlayerGets( true ) );
			var levels = CGachaSequence.mPrizes.Where( p => p.mType == CGachaPrize.Type.Chara ).GroupBy( p => p.mPossessionID ).ToDictionary( g => g.Key, g => g.Last().mSpecialLevel );
			Assert.Contains( levels.Values, lv => lv > 1 );
			Assert.All( levels, e => Assert.Equal( e.Value, CCharacters.Get_ByPossID( e.Key ).m_SSkill.m_Lv ) );
		}

		[Fact]
		public void DrawWithTooFewStonesIsRefusedAndTakesNothing()
		{
			using var f = new StoreFixture();
			f.Account.GameStones = 40;
			f.Run( CNetworkRequest.ReqApiGachaList() );
			CGameWork.m_PlayerData.m_GameStones = 40;
			// The menu's own check: not enough, so its confirm offers the shop.
			Assert.False( CGachaMenu.mGachaContents[0].mButtons[0].IsEnough() );
			Assert.True( CGachaMenu.mGachaContents[0].mButtons[0].IsNeedShop() );

			string message;
			Assert.Equal( "GAC_401", f.Refused( CNetworkRequest.ReqApiGachaExec( "gg_normal", "gc_normal", 0, null ), out message ) );
			Assert.Equal( "所持数が足りません。", message );
			Assert.Equal( 40, f.Account.GameStones );
			Assert.Empty( f.Account.Characters );
		}

		[Fact]
		public void StepUpAdvancesAStepPerDrawAndLoopsBack()
		{
			using var f = new StoreFixture();
			f.Account.GameStones = 100;
			f.Run( CNetworkRequest.ReqApiGachaStepupCommon( "gg_stepup", "gs_stepup", 0 ) );
			f.Run( CNetworkRequest.ReqApiGachaList() );
			var step = CGachaMenu.mGachaContents.First( c => c.mIsStepupCommon );
			Assert.Equal( 1, step.mStepupIndex );
			Assert.Equal( "gc_step2", step.mGachaID );
			Assert.Equal( 100, f.Account.GameStones );   // its first step is free

			// A draw of a step that is not the current one is refused.
			string message;
			Assert.Equal( "GAC_402", f.Refused( CNetworkRequest.ReqApiGachaStepupCommon( "gg_stepup", "gs_stepup", 0 ), out message ) );

			f.Run( CNetworkRequest.ReqApiGachaStepupCommon( "gg_stepup", "gs_stepup", 1 ) );
			f.Run( CNetworkRequest.ReqApiGachaList() );
			Assert.Equal( 0, CGachaMenu.mGachaContents.First( c => c.mIsStepupCommon ).mStepupIndex );
			Assert.Equal( 50, f.Account.GameStones );
		}

		[Fact]
		public void BoxEmptiesAndAResetRefillsItAsTheNextBox()
		{
			using var f = new StoreFixture();
			f.Account.AddItem( "itm_ev_box_tix", 21 );
			CBoxGachaContent box = null;
			System.Action<SelbeDex.Json.JsonNode> read = json => {
				var step = json["gachas"][0]["gacha_step_up"][0];
				box = new CBoxGachaContent( step["id"].GetString(), step["index"].GetInt() );
				box.mCurrentBoxMainItems = CBoxGachaContent.CreateItems( step["main_items"] );
				box.mCurrentBoxCommonItems = CBoxGachaContent.CreateItems( step["common_items"] );
			};
			f.Run( CNetworkRequest.ReqApiGachaListForEvent( read ) );
			Assert.Equal( 20, box.mBoxRemain );
			Assert.False( box.mIsResetable );

			// Not resettable while its main prize is in it.
			string message;
			Assert.Equal( "GAC_405", f.Refused( CNetworkRequest.ReqApiGachaStepupReset( "gg_event_box", "gs_box", 0 ), out message ) );

			f.Run( CNetworkRequest.ReqApiGachaStepupBox( "gg_event_box", "gs_box", 0, 20, null ) );
			f.Run( CNetworkRequest.ReqApiGachaListForEvent( read ) );
			Assert.Equal( 0, box.mBoxRemain );
			Assert.True( box.mIsResetable );
			Assert.Equal( 1, f.Account.Item( "itm_ev_box_tix" ) );
			Assert.Equal( 19, f.Account.Item( "itm_ev_point" ) );

			// An empty box draws nothing.
			Assert.Equal( "GAC_403", f.Refused( CNetworkRequest.ReqApiGachaStepupBox( "gg_event_box", "gs_box", 0, 1, null ), out message ) );

			f.Run( CNetworkRequest.ReqApiGachaStepupReset( "gg_event_box", "gs_box", 0 ) );
			f.Run( CNetworkRequest.ReqApiGachaListForEvent( read ) );
			Assert.Equal( 1, box.mCurrentProgress );
			Assert.Equal( "gb_box2", box.mGachaData.m_sID );
			Assert.Equal( 20, box.mBoxRemain );
		}
	}
}
