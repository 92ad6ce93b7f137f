using System.Linq;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.MD;
using Galvarex.Network;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Gacha
{
	/// <summary>An event's screen (CEventMain with its box gacha and exchange, CEventBoxGacha) against the server stand-in.</summary>
	[Collection( "Engine" )]
	public class EventTests
	{
		private static T Field<T>( object i_Object, string i_Name )
		{
			var field = i_Object.GetType().GetField( i_Name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance );
			Assert.True( field != null, i_Object.GetType() + " " + i_Name );
			return (T)field.GetValue( i_Object );
		}

		// The EventMain mode's root, from its (blank) prefab, as the home mode loads it, with the event
		// CEventMain.SceneSetting names before the home mode switches (no home runs here); frames until its box is read.
		static GameObject OpenEventBox()
		{
			typeof( CEventMain ).GetField( "mEventID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static ).SetValue( null, "ev_box01" );
			var root = Object.Instantiate( Resources.Load<GameObject>( "EventMain" ) );
			var main = root.GetComponent<CEventMain>();
			for( int i = 0; i < 600 && ( !( main.mEventMenu is CEventBoxGacha ) || Field<CBoxGachaContent>( main.mEventMenu, "mBoxGacha" ) == null || CNetworkRequest.isStatusConnecting ); i++ )
			{
				Engine.Frame();
				System.Threading.Thread.Sleep( 1 );
			}
			return root;
		}

		[Fact]
		public void EventMainShowsItsBoxAndExchangeAndItsPointsAreExchanged()
		{
			using var f = new StoreFixture();
			f.Account.AddItem( "itm_ev_point", 4 );
			var root = OpenEventBox();
			var main = root.GetComponent<CEventMain>();
			Assert.True( main.mEventMenu is CEventBoxGacha, string.Join( "\n", f.Log ) );
			// Its box: the event's gacha group at its first box, full.
			var box = Field<CBoxGachaContent>( main.mEventMenu, "mBoxGacha" );
			Assert.Equal( ("gg_event_box", "gb_box1", 20), (box.mGachaGroupID, box.mGachaData.m_sID, box.mBoxRemain) );
			// Its exchange: the event's shop only.
			var exchange = Field<CEventExchangeItemList>( main.mEventMenu, "mExchange" );
			Assert.Equal( "sh_event", exchange.mShopSettingData.m_sID );
			Assert.Equal( "itm_ev_point", exchange.mCurrencies.Single().m_sID );

			// Points for the event's exchange, up to what is held.
			f.Run( CNetworkRequest.ReqApiShopExecForEvent( "sh_event", "sp_ev_gem", 2 ) );
			Assert.Equal( 2, CShops.m_ExecResponse.m_lstGoods.Single().m_Number );
			Assert.Equal( 0, f.Account.Item( "itm_ev_point" ) );
			string message;
			Assert.Equal( "SHO_402", f.Refused( CNetworkRequest.ReqApiShopExecForEvent( "sh_event", "sp_ev_gem", 1 ), out message ) );
			Object.Destroy( root );
		}

		[Fact]
		public void ATenDrawListsWhatWasDrawnAndFetchesEveryTabAgain()
		{
			using var f = new StoreFixture();
			f.Account.AddItem( "itm_ev_box_tix", 10 );
			// the box's character already held: no join story here (JoinStoryTest plays one)
			f.Account.Characters["held"] = new System.Text.Json.Nodes.JsonObject { ["possession_id"] = "held", ["character_id"] = "chr_gc04", ["exp"] = 0, ["rebuild"] = 0, ["ex_lv"] = 0, ["obtain"] = 1 };
			var root = OpenEventBox();
			var main = root.GetComponent<CEventMain>();
			var menu = (CEventBoxGacha)main.mEventMenu;
			Assert.False( Field<CEventExchangeItemList>( menu, "mExchange" ).mItems.Single().mBuyable );   // no points yet

			menu.StartCoroutine( menu._ExecBoxGacha( 10, "gb_box1" ) );
			for( int i = 0; i < 600 && !CDialogMgr.IsOpen(); i++ )
			{
				Engine.Frame();
				System.Threading.Thread.Sleep( 1 );
			}
			Assert.True( CDialogMgr.IsOpen(), string.Join( "\n", f.Log ) );
			// each prize once with the pieces drawn (the game's dialog), as many as the points the draw gave
			long points = f.Account.Item( "itm_ev_point" );
			string text = Program.Find( "GameManager/Dialog/Dialog/window/Scroll View/Viewport/Content/Text_details" ).GetComponent<TMPro.TextMeshProUGUI>().text;
			Assert.Contains( "イベントポイント ×" + points, text );
			Assert.Equal( 10, Field<CBoxGachaContent>( menu, "mBoxGacha" ).mBoxRemain );
			// the exchange tab fetched again: its price (2 points) is now held
			Assert.True( points >= 2 );
			Assert.True( Field<CEventExchangeItemList>( menu, "mExchange" ).mItems.Single().mBuyable );
			Object.Destroy( root );
		}

		[Fact]
		public void TheShopListHoldsTheEventShopWhoseBannerNamesTheEvent()
		{
			using var f = new StoreFixture();
			f.Run( CNetworkRequest.ReqApiShopList() );
			// The exchange's event tab lists the event shops of the shop list, and its banner opens the event its
			// shop_event_id names through the event's mother row (CShopExchange._PushEventBanner).
			Assert.Equal( new[] { "sh_event" }, CShops.GetEventShopID().ToArray() );
			Assert.Equal( "ev_box01", DEventMother.GetData( CShops.GetData( "sh_event" ).m_SettingData.m_sEventID ).m_sEventID );
		}
	}
}
