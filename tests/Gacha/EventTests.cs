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

		[Fact]
		public void EventMainShowsItsBoxAndExchangeAndItsPointsAreExchanged()
		{
			using var f = new StoreFixture();
			f.Account.AddItem( "itm_ev_point", 4 );
			// The event CEventMain.SceneSetting names before the home mode switches (no home runs here).
			typeof( CEventMain ).GetField( "mEventID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static ).SetValue( null, "ev_box01" );
			// The EventMain mode's root, from its (blank) prefab, as the home mode loads it.
			var root = Object.Instantiate( Resources.Load<GameObject>( "EventMain" ) );
			var main = root.GetComponent<CEventMain>();
			for( int i = 0; i < 600 && ( !( main.mEventMenu is CEventBoxGacha ) || Field<CBoxGachaContent>( main.mEventMenu, "mBoxGacha" ) == null || CNetworkRequest.isStatusConnecting ); i++ )
			{
				Engine.Frame();
				System.Threading.Thread.Sleep( 1 );
			}
			Assert.True( main.mEventMenu is CEventBoxGacha, string.Join( "\n", f.Log ) );
			// Its box: the event's gacha group at its first box, full.
			var box = Field<CBoxGachaContent>( main.mEventMenu, "mBoxGacha" );
			Assert.Equal( ("gg_event_box", "gb_box1", 3), (box.mGachaGroupID, box.mGachaData.m_sID, box.mBoxRemain) );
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
