using System;
using System.Collections.Generic;
using GameServer;
using Galvarex.Network;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using JsonNode = SelbeDex.Json.JsonNode;

namespace Galvarex.Tests.Gacha
{
	/// <summary>
	/// The game's network request queue (CNetworkRequest) against a StandInServer, with one signed-in account and the
	/// client's tables read from the stand-in's own master data, as after the start's download.
	/// </summary>
	internal sealed class StoreFixture : IDisposable
	{
		public readonly StandInServer Server = new StandInServer();
		public readonly Account Account;
		private readonly string m_OldServer = Environment.GetEnvironmentVariable( "GALVAREX_SERVER" );

		private static readonly string[] Tables =
		{
			"gacha_group.json", "gacha_common.json", "gacha_common_item.json", "gacha_step_up.json", "gacha_box.json",
			"gacha_box_item.json", "item_setting.json", "item_rarity.json", "item_reward.json", "item_reward_group.json",
			"shop_setting.json", "shop_product_group.json", "shop_buy_product_group.json", "shop_fifo_coin_product.json",
			"shop_detail.json", "character.json", "character_setting.json", "character_rarity.json", "fragment.json",
			"fragment_rarity.json", "character_exp.json", "character_growth_curve.json", "fragment_exp.json", "event.json", "event_mother.json", "network_info.json", "environment_parameter.json", "item_illusion_stone.json",
		};

		/// <summary>Errors and exceptions logged while the fixture lives.</summary>
		public readonly List<string> Log = new List<string>();
		private void OnLogged( LogType i_Type, string i_Text )
		{
			if( i_Type == LogType.Error || i_Type == LogType.Exception ) Log.Add( i_Text );
		}

		public StoreFixture()
		{
			Engine.Reset();
			Engine.Logged += OnLogged;
			Environment.SetEnvironmentVariable( "GALVAREX_SERVER", Server.Url );
			foreach( string table in Tables )
			{
				Galvarex.MD.CMasterData.ReLoad( table, SelbeDex.CSecurity.Encry( Server.Master.Text( table ) ) );
			}
			Account = SignIn( Server );
			WebRequest.ResetDateline();
			WebRequest.mAccessToken = Account.AccessToken;
			WebRequest.mExpiredTime = DateTime.MaxValue;
			// The game's resident managers, as at boot: the request queue, dialogs, fades, the tap guard.
			Engine.RegisterScene( "GameManager", typeof( Galvarex.Game.CGameManager ) );
			Scenes.RegisterParts();   // the objects the scenes hold under their roots (host/Scenes.cs Parts), as host registers them
			UnityEngine.SceneManagement.SceneManager.LoadScene( "GameManager" );
			Engine.Frame();
		}

		/// <summary>A new account with its access token, made as the stand-in's device register and token paths make them.</summary>
		private static Account SignIn( StandInServer i_Server )
		{
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			var account = (Account)typeof( StandInServer ).GetMethod( "NewAccount", flags ).Invoke( i_Server, null );
			typeof( StandInServer ).GetMethod( "NewToken", flags ).Invoke( i_Server, new object[] { account } );
			return account;
		}

		/// <summary>Runs frames until the request queue is idle (a request and any dialog it raised are done).</summary>
		public CNetworkRequest.STACK_WEBREQ Run( CNetworkRequest.STACK_WEBREQ i_Request )
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while( ( i_Request.isStatusConnecting || CNetworkRequest.isStatusConnecting ) && watch.ElapsedMilliseconds < 10000 )
			{
				Engine.Frame();
				System.Threading.Thread.Sleep( 1 );
			}
			Assert.False( i_Request.isStatusConnecting, "timed out\n" + string.Join( "\n", Log ) );
			return i_Request;
		}

		/// <summary>Runs a refused request: its error dialog (the game's own, from the network_info table) is closed
		/// with its button, as a player does; the error code is returned.</summary>
		public string Refused( CNetworkRequest.STACK_WEBREQ i_Request, out string o_Message )
		{
			o_Message = null;
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while( i_Request.isStatusConnecting && watch.ElapsedMilliseconds < 10000 )
			{
				Engine.Frame();
				System.Threading.Thread.Sleep( 1 );
				var ok = Program.Find( "GameManager/Dialog/Dialog/window/Btn/button_ok" );
				if( ok != null && Galvarex.Game.CDialogMgr.IsOpen() )
				{
					o_Message = Program.Find( "GameManager/Dialog/Dialog/window/Scroll View/Viewport/Content/Text_details" ).GetComponent<TMPro.TextMeshProUGUI>().text;
					HostInput.Click( ok );
				}
			}
			Assert.True( i_Request.isStatusError );
			return i_Request.errorCode;
		}

		public void Dispose()
		{
			Engine.Logged -= OnLogged;
			Server.Dispose();
			Environment.SetEnvironmentVariable( "GALVAREX_SERVER", m_OldServer );
			Engine.Reset();
			// Bundles the managers opened are closed, as a later test expects none open.
			SelbeDex.CAssetBundleMgr.CloseAll( true, true );
		}
	}
}
