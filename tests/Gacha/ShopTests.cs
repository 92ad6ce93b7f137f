using System.Linq;
using Galvarex.Home;
using Galvarex.Network;
using Purchase;
using PurchaseModule.Enum;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Gacha
{
	/// <summary>The shop's exchange and the platform store's purchase against the server stand-in, read by the game's
	/// own shop (CShops) and purchase (CShopBilling, CDMMManager) classes.</summary>
	[Collection( "Engine" )]
	public class ShopTests
	{
		private static CShops.CData.CProduct Product( string i_Shop, string i_Product )
		{
			return CShops.GetData( i_Shop ).GetProduct( i_Product );
		}

		[Fact]
		public void ExchangeTakesThePriceAndCountsTheStockDownUntilRefused()
		{
			using var f = new StoreFixture();
			f.Account.Coins = 3000;
			f.Run( CNetworkRequest.ReqApiShopList() );
			Assert.Equal( 2, Product( "nsh_exchange", "sp_gacha_tix" ).m_RemainCount );

			f.Run( CNetworkRequest.ReqApiShopExec( "nsh_exchange", "sp_gacha_tix", 2 ) );
			var goods = CShops.m_ExecResponse.m_lstGoods.Single();
			Assert.Equal( ("itm_gacha_tix", 2, "item"), (goods.m_strID, goods.m_Number, goods.m_strType) );
			Assert.Equal( 1000, f.Account.Coins );
			Assert.Equal( 2, f.Account.Item( "itm_gacha_tix" ) );

			f.Run( CNetworkRequest.ReqApiShopList() );
			Assert.True( Product( "nsh_exchange", "sp_gacha_tix" ).m_bSoldOut );
			string message;
			Assert.Equal( "SHO_401", f.Refused( CNetworkRequest.ReqApiShopExec( "nsh_exchange", "sp_gacha_tix", 1 ), out message ) );
			Assert.Equal( "購入制限数を超えています。", message );
			Assert.Equal( 1000, f.Account.Coins );
		}

		[Fact]
		public void ExchangeWithTooFewCoinsIsRefusedAndTakesNothing()
		{
			using var f = new StoreFixture();
			f.Account.Coins = 400;
			string message;
			Assert.Equal( "SHO_402", f.Refused( CNetworkRequest.ReqApiShopExec( "nsh_exchange", "sp_box_tix", 1 ), out message ) );
			Assert.Equal( 400, f.Account.Coins );
			Assert.Empty( f.Account.Items );
			Assert.Empty( f.Account.ShopBought );
		}

		[Fact]
		public void StorePurchaseEndsUnpaidAndGrantsNothingUnlessATestMarksItPaid()
		{
			using var f = new StoreFixture();
			if( CDMMManager.Instance == null )
			{
				new GameObject( "DMM" ).AddComponent<CDMMManager>();
			}
			// The billing screen's start: the store's products from the master data.
			CShopBilling.PurchaseInit();
			f.Run( CNetworkRequest.ReqApiShopList() );
			Assert.Equal( "ストーン100個", Product( "fsh_stone", "bp_stone_s" ).m_Name );
			f.Run( CNetworkRequest.ReqApiShopCheck( "fsh_stone", "bp_stone_s" ) );
			Assert.True( CShops.m_bReponseShopCheck );

			CDMMManager.Instance.Purchase( "gx_stone_100" );
			for( int i = 0; i < 2000 && !CDMMManager.Instance.IsDone(); i++ )
			{
				Engine.Frame();
				System.Threading.Thread.Sleep( 1 );
			}
			// The payment waits for ever: no platform took any money.
			Assert.True( CDMMManager.Instance.IsDone() );
			Assert.False( CDMMManager.Instance.IsPurchaseSuccess() );
			Assert.Equal( PurchaseResultCode.ServerVerificationFailed, CDMMManager.Instance.GetResultCode() );
			Assert.Equal( "waiting", f.Account.StorePayments.Single().Status );
			Assert.Equal( 0, f.Account.PaidStones );
			Assert.Empty( f.Account.Items );
			// Neither the shop nor a phone store's receipt grants the product.
			string message;
			Assert.Equal( "SHO_400", f.Refused( CNetworkRequest.ReqApiShopExec( "fsh_stone", "bp_stone_s", 1 ), out message ) );
			Assert.Equal( "PAS_400", f.Refused( CNetworkRequest.ReqApiTORVATRAGameStorePurchaseFulFill( f.Account.StorePayments[0].Id ), out message ) );

			// Only the test's own call marks it paid; the game's resume then fulfils it and the shop grants it once.
			f.Server.StoreSetPaid( f.Account.StorePayments[0].Id );
			PurchaseModule.Platform.PurchaseModuleManager.ResumeIntervalSecond = 0;
			CDMMManager.Instance.Resume();
			for( int i = 0; i < 2000 && !CDMMManager.Instance.IsDone(); i++ )
			{
				Engine.Frame();
				System.Threading.Thread.Sleep( 1 );
			}
			PurchaseModule.Platform.PurchaseModuleManager.ResumeIntervalSecond = 60;
			Assert.True( CDMMManager.Instance.IsPurchaseSuccess() );
			Assert.Equal( 100, f.Account.PaidStones );
			Assert.Equal( 1, f.Account.Item( "itm_gacha_tix" ) );
			Assert.True( f.Account.StorePayments[0].Consumed );
		}

		/// <summary>A minor's purchase cap (under 16: 5,000 a month) less the month's paid payments, as the shop list
		/// answers it to CShopBilling's check (a second birth date refused); the store refuses a payment past it, and an adult
		/// has none.</summary>
		[Fact]
		public void AMinorsCapIsLessWhatWasPaidThisMonthAndAPaymentPastItIsRefused()
		{
			using var f = new StoreFixture();
			if( CDMMManager.Instance == null )
			{
				new GameObject( "DMM" ).AddComponent<CDMMManager>();
			}
			CShopBilling.PurchaseInit();
			void Purchase( string i_Product )
			{
				CDMMManager.Instance.Purchase( i_Product );
				for( int i = 0; i < 2000 && !CDMMManager.Instance.IsDone(); i++ )
				{
					Engine.Frame();
					System.Threading.Thread.Sleep( 1 );
				}
			}
			System.DateTime born = f.Server.Now().AddYears( -14 );
			f.Run( CNetworkRequest.ReqApiBirthdateRegister( born.Year, born.Month, born.Day ) );
			Assert.Equal( "GHR.BIRTHDATE.EXISTS", f.Refused( CNetworkRequest.ReqApiBirthdateRegister( born.Year - 6, born.Month, born.Day ), out _ ) );
			f.Run( CNetworkRequest.ReqApiShopList() );
			Assert.Equal( 5000, CShops.m_ChargeablePrice );

			Purchase( "gx_stone_100" );
			f.Server.StoreSetPaid( f.Account.StorePayments.Single().Id );   // the test's own call: 120 paid
			f.Run( CNetworkRequest.ReqApiShopList() );
			Assert.Equal( 5000 - 120, CShops.m_ChargeablePrice );

			Purchase( "gx_stone_10000" );
			Assert.False( CDMMManager.Instance.IsPurchaseSuccess() );
			Assert.Single( f.Account.StorePayments );
			Assert.True( Galvarex.Game.CDialogMgr.IsOpen() );   // the game's error dialog (PAS_400), closed as a player does
			UnityEngine.EventSystems.HostInput.Click( Program.Find( "GameManager/Dialog/Dialog/window/Btn/button_ok" ) );

			f.Account.PaymentBirthday = f.Server.Now().AddYears( -20 ).ToString( "yyyy-MM-dd" );
			f.Run( CNetworkRequest.ReqApiShopList() );
			Assert.Equal( -1, CShops.m_ChargeablePrice );
		}

		[Fact]
		public void PhoneStoreReceiptsAreRefused()
		{
			using var f = new StoreFixture();
			Manager.SystemManager.AppSettings.ServerUrl = f.Server.Url;
			var receipt = new PurchaseModule.Platform.PurchaseResponse();
			receipt.Receipts.Add( new PurchaseModule.Platform.PurchaseResponse.Receipt { ProductId = "gx_stone_100", OrderId = "o-1", GooglePlay = new PurchaseModule.Platform.PurchaseResponse.GooglePlayReceipt { Signature = "s", SignedData = "d" } } );
			bool? paid = null;
			var send = global::Network.NetworkHelper.SendRequest<global::Network.API.PAS.FulfillResponse>( new global::Network.API.PAS.GooglePlayFulfill( "dev", receipt ), r => paid = true, () => paid = false );
			CoroutineHandler.StartStaticCoroutine( send );
			for( int i = 0; i < 2000 && paid == null; i++ )
			{
				Engine.Frame();
				System.Threading.Thread.Sleep( 1 );
			}
			Assert.False( paid );
			Assert.Equal( 0, f.Account.PaidStones );
		}
	}
}
