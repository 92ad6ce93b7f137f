/*
 * Runs the continue window that offers three choices: retire, continue with an item, or continue
 * with stones. Start loads two prefabs asynchronously, builds the window, buttons and texts, then
 * starts CreateRewardUI to fill the reward list one icon per frame. Each button click opens a
 * CDialog and sets m_Seq. Update then polls that dialog every frame and, on confirm, starts
 * Retire, Continue or OpenShopBilling. Continue resets the static m_ResponseResult before its
 * request and compares it with ResultSuccess afterwards. The shop path hides the window in the
 * static m_Hidden list, so the static DelShopBilling can show it again later without an instance.
 */
using UnityEngine;
using System.Collections;
using Obdanor.Feature;
using SelbeDex;
using Galvarex.Unit;
using Galvarex.Game;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Galvarex.MD;
using Galvarex.Home;
using Galvarex.Network;
using Galvarex.Battle.UI;
using Galvarex.Battle.Skill;
using TMPro;
using UnityEngine.UI;


namespace Galvarex.Battle
{
	/// <summary>
	/// バトルコンテニュー.
	/// </summary>
	public class CBtlContinue : Galvarex.Game.CAssetBundleCollectorMonoBehaviour
	{
		/// <summary>
		/// 成功.
		/// </summary>
		public const string ResultSuccess = "success";

		/// <summary>
		/// レスポンス.
		/// </summary>
		public static string m_ResponseResult;

		/// <summary>
		/// リソース.
		/// </summary>
		private enum Resource
		{
			/// <summary>
			/// Each value is an index into the ResourceAsync array that Start fills.
			/// </summary>
			Window,			//!< ウインドウ.
			ItemIcon,		//!< アイテムアイコン.
			/// <summary>
			/// Max must stay last, because it is used as the length of that array.
			/// </summary>
			Max,			//!< リソース数.
		};

		/// <summary>
		/// SEQ.
		/// </summary>
		private enum Seq
		{
			/// <summary>
			/// While m_Seq is None, Update does nothing beyond updating the buttons.
			/// </summary>
			None,					//!< アイドル.
			/// <summary>
			/// Each of these values is set together with a new m_Dialog, so Update can read
			/// m_SelectBtn without a null check while in that state.
			/// </summary>
			DialogRetire,			//!< ダイアログ確認待ち(リタイア).
			DialogContinueItem,		//!< ダイアログ確認待ち(コンテニューアイテム).
			DialogContinueStone,	//!< ダイアログ確認待ち(コンテニューストーン).
			DialogContinueError,	//!< ダイアログ確認待ち(コンテニューエラー).
		};

		/// <summary>
		/// セーフエリアオブジェクト.
		/// </summary>
		[SerializeField]
		private GameObject m_SafeAreaObj;

		/// <summary>
		/// コンテニューウインドウオブジェクト.
		/// </summary>
		private GameObject m_ContinueWindowObj;

		/// <summary>
		/// 非表示にしたフレーム.
		/// </summary>
		private static List<GameObject> m_Hidden = new List<GameObject>();

		/// <summary>
		/// アイテムアイコン(複製元).
		/// </summary>
		private GameObject m_ItemIconSrc;

		/// <summary>
		/// アニメーション.
		/// </summary>
		private CAnimation m_Animation;

		/// <summary>
		/// ダイアログ.
		/// </summary>
		private CDialog m_Dialog;

		/// <summary>
		/// SEQ.
		/// </summary>
		private Seq m_Seq;

		/// <summary>
		/// ボタン制御.
		/// </summary>
		private CButtonCtr m_BtnCtr = new CButtonCtr();

		/// <summary>
		/// ボタン：アイテムでつづける.
		/// </summary>
		private CButton m_ItemBtn;

		/// <summary>
		/// ボタン：ストーンでつづける.
		/// </summary>
		private CButton m_StoneBtn;


		/// <summary>
		/// 開始.
		/// </summary>
		private IEnumerator Start()
		{
			// リザルト初期化
			m_ResponseResult = "";

			// リソース読み込み
			ResourceAsync[] _resource = new ResourceAsync[(int)Resource.Max];
			// Both loads are started before any waiting, so they run together.
			_resource[(int)Resource.Window] = CResource.LoadAsync( "information/Window_Dialg_Confirm_Continue.prefab", UtDefine.EAssetBundleType.UI_Battle );
			_resource[(int)Resource.ItemIcon] = CResource.LoadAsync( "Icon_Item_160x160.prefab", UtDefine.EAssetBundleType.UI_Common );
			// Keeps the coroutine suspended while any non-null load is still unfinished; a null
			// slot counts as done.
			yield return new WaitWhile( ()=>{
				foreach( ResourceAsync _res in _resource ){
					if( _res != null && !_res.IsDone() ){
						return true;
					}
				}
				return false;
			});

			// コンテニューウインドウの作成
			m_ContinueWindowObj = _resource[(int)Resource.Window].LoadPrefab( "BattleContinueWindow", m_SafeAreaObj.transform );
			// CreateRewardUI looks up this same content path again, so the icon template and all
			// its clones share one parent.
			Transform _itemcontent = m_ContinueWindowObj.transform.Find( "window/Scheduled_Get_Item/Scroll View_Item/Viewport/Content" );

			// アイテムアイコンの作成
			m_ItemIconSrc = _resource[(int)Resource.ItemIcon].LoadPrefab( "Icon_Item_160x160", _itemcontent );
			// The template stays inactive and is only used as a source; each reward icon is an
			// activated clone of it.
			m_ItemIconSrc.SetActive( false );

			// ボタン初期化
			m_BtnCtr.Initialize( GetComponent<RectTransform>() );
			// All three buttons share _OnClick, which tells them apart only by these key strings,
			// so the keys must match the checks there.
			m_BtnCtr.AddButton( "Retire", m_ContinueWindowObj.transform.Find("window/Btn/Btn_Retire").gameObject, _OnClick );
			m_ItemBtn = m_BtnCtr.AddButton( "ContinueItem", m_ContinueWindowObj.transform.Find("window/Btn/Btn_Continue_Item").gameObject, _OnClick );
			m_StoneBtn = m_BtnCtr.AddButton( "ContinueStone", m_ContinueWindowObj.transform.Find("window/Btn/Btn_Continue_Stone").gameObject, _OnClick );

			// テキスト設定
			int _stone = CGameWork.m_PlayerData.m_PaidStones + CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_GameStones;
			// The stone total is paid plus extra plus game stones; Update uses the same sum for
			// its cost check, and _OpenShopBilling uses it to refresh this text.
			m_ContinueWindowObj.transform.Find( "window/Possess_Stone/Num_Possess" ).GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( _stone );
			// Both the active and normal button faces read the same constant key that Update
			// compares against, so the shown cost and the required cost come from one source.
			m_ContinueWindowObj.transform.Find( "window/Btn/Btn_Continue_Stone/Btn_Active/Base_Active/Icon/Text_Use" ).GetComponent<TextMeshProUGUI>().text = string.Format( "ｘ{0}", DConstDef.GetInteger( "continue_stone", 10 ) );
			m_ContinueWindowObj.transform.Find( "window/Btn/Btn_Continue_Stone/Btn_Normal/Base_Normal/Icon/Text_Use" ).GetComponent<TextMeshProUGUI>().text = string.Format( "ｘ{0}", DConstDef.GetInteger( "continue_stone", 10 ) );

			// 再開時のボーナス説明文
			m_ContinueWindowObj.transform.Find( "window/Continue_Bonus/Text_Bonus" ).GetComponent<TextMeshProUGUI>().text = DSystemMessage.Format( "M0008_01", DConstDef.GetData( "continue_skill_ct_reflesh" ).m_sValue );

			// アニメーション監視準備
			m_Animation = new CAnimation( m_ContinueWindowObj.GetComponent<Animator>(), false );
			// Retire, Close and _OpenShopBilling all use the out clip registered here through
			// PlayOut.
			m_Animation.SetInOut( "com_window_dialog_act_in", "com_window_dialog_act_out" );
			m_Animation.PlayIn();

			// ウインドウ表示開始
			StartCoroutine( CreateRewardUI() );

			// 使い終わったリソースを解放する
			foreach( ResourceAsync _res in _resource ){
				// The references are released only after both prefabs are instantiated;
				// CreateRewardUI uses the instantiated template, not these loaders.
				if( _res != null ){
					_res.ClearReferences();
				}
			}
			_resource = null;
		}

		/// <summary>
		/// 更新.
		/// </summary>
		private void Update()
		{
			// Button input is processed every frame, even while a dialog is pending.
			m_BtnCtr.Update();

			// m_SelectBtn 0 means left (confirm) and 1 means right (cancel); any other value keeps
			// the same state, so polling repeats next frame.
			switch( m_Seq ){
			case Seq.DialogRetire:
				if( m_Dialog.m_SelectBtn == 0 ){ // 左ﾎﾞﾀﾝ押下
					// Touch is disabled before the retire request, so no other choice can start
					// while it runs.
					m_BtnCtr.EnableTouch( false );
					StartCoroutine( Retire() );
					m_Seq = Seq.None;
					m_Dialog = null;
				} else if( m_Dialog.m_SelectBtn == 1 ){ // 右ﾎﾞﾀﾝ押下
					m_Seq = Seq.None;
					m_Dialog = null;
				}
				break;

			case Seq.DialogContinueItem:
				if( m_Dialog.m_SelectBtn == 0 ){ // 左ﾎﾞﾀﾝ押下
					// アイテムでバトル続行
					StartCoroutine( Continue( false, true ) );
					// m_Dialog is kept here; Continue clears it on success or replaces it with an
					// error dialog.
					m_Seq = Seq.None;
				} else if( m_Dialog.m_SelectBtn == 1 ){ // 右ﾎﾞﾀﾝ押下
					m_Seq = Seq.None;
					m_Dialog = null;
				}
				break;

			case Seq.DialogContinueStone:
				if( m_Dialog.m_SelectBtn == 0 ){ // 左ﾎﾞﾀﾝ押下
					// 所持石数が足りているか
					int _stone = CGameWork.m_PlayerData.m_PaidStones + CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_GameStones;
					// With enough stones the battle continues; otherwise the dialog is dropped and
					// the shop opens instead.
					if( _stone >= DConstDef.GetInteger( "continue_stone", 10 ) ){
						// 石でバトル続行
						StartCoroutine( Continue( true, false ) );
					} else {
						// 課金ﾀﾞｲｱﾛｸﾞ生成
						m_Seq = Seq.None;
						m_Dialog = null;
						OpenShopBilling();
					}
					// Both branches leave the state at None, so this dialog is handled only once.
					m_Seq = Seq.None;
				} else if( m_Dialog.m_SelectBtn == 1 ){ // 右ﾎﾞﾀﾝ押下
					m_Seq = Seq.None;
					m_Dialog = null;
				}
				break;

			case Seq.DialogContinueError:
				// The error dialog is OK-only, so only 0 is handled; touch is restored because
				// Continue disabled it.
				if( m_Dialog.m_SelectBtn == 0 ){ // 左ﾎﾞﾀﾝ押下
					m_Seq = Seq.None;
					m_Dialog = null;
					m_BtnCtr.EnableTouch( true );
				}
				break;
			}
		}

		/// <summary>
		/// チョイスButtonを『押した時』のCallBack設定.
		/// </summary>
		/// <param name="i_Btn">ボタン.</param>
		private void _OnClick( CButton i_Btn )
		{
			// リタイアボタン押下
			if( i_Btn.m_Key == "Retire" ){
				// Setting m_Seq after creating the dialog lets Update begin polling it on the next
				// frame.
				m_Dialog = new CDialog( CDialog.EType.OkCancel, DSystemMessage.GetMessage( "M0008_03" ), DSystemMessage.GetMessage( "M0008_04" ), null, "", "", false );
				m_Seq = Seq.DialogRetire;
				return;
			}

			// アイテムボタン押下
			if( i_Btn.m_Key == "ContinueItem" ){
				// The item name shown comes from the item setting found through the
				// continue_item_id constant.
				m_Dialog = new CDialog( CDialog.EType.OkCancel, CDialog.ETitle.Confirmation, DSystemMessage.Format( "M0008_02", DItemSetting.GetData( DConstDef.GetData( "continue_item_id" ).GetString( "" ) ).m_sName ), null, "", "", false );
				m_Seq = Seq.DialogContinueItem;
				return;
			}

			// ストーンボタン押下
			if( i_Btn.m_Key == "ContinueStone" ){
				m_Dialog = new CDialog( CDialog.EType.OkCancel, CDialog.ETitle.Confirmation, DSystemMessage.Format( "M0008_02", DSystemMessage.GetMessage( "M0005_06" ) ), null, "", "", false );
				m_Seq = Seq.DialogContinueStone;
				return;
			}
		}

		/// <summary>
		/// リタイア.
		/// </summary>
		/// <returns>corutineパラメータ.</returns>
		private IEnumerator Retire()
		{
			// コンティニュー情報をクリアする。
			CGameWork.RemoveContinueData( false );

			// Sends the retire request, then waits until the connection status clears.
			CNetworkRequest.ReqApiQuestRetire();
			yield return new WaitWhile( ()=>{
				return CNetworkRequest.isStatusConnecting;
			});

			// The window closes and the failure screen shows only if the battle has its retire
			// flag set after the request; if it is not set, this coroutine ends here.
			if( CBattle.m_Instance.m_Retire ){
				m_Animation.PlayOut();
				yield return new WaitWhile( ()=>{
					return m_Animation.IsPlaying();
				});

				// BtlFailedを生成
				CScene.AddTask( "BtlFailedTask", null, false );
				// CBtlFailed deletes the task with this name once its animation stops, which ends
				// this wait.
				yield return new WaitWhile( ()=>{
					return CScene.IsExist( "BtlFailedTask" );
				});

				// 次モードの設定
				CBattle.BtlEndNextModeSetting( false, false );
			}
		}

		/// <summary>
		/// バトル続行.
		/// </summary>
		/// <param name="i_Stone">ストーン選択かどうか.</param>
		/// <param name="i_Item">アイテム選択かどうか.</param>
		/// <returns>corutineパラメータ.</returns>
		private IEnumerator Continue( bool i_Stone, bool i_Item )
		{
			// APIレスポンス初期化
			m_ResponseResult = "";

			// タップ無効化
			m_BtnCtr.EnableTouch( false );

			// アイテムでバトル続行選択
			if( i_Item ){
				// The item and stone branches differ only in the request they send; each waits
				// until connecting ends, then reads the outcome from m_ResponseResult.
				CNetworkRequest.ReqApiQuestContinueItem();
				yield return new WaitWhile( ()=>{
					return CNetworkRequest.isStatusConnecting;
				});
			}
			// ストーンでバトル続行選択
			else if( i_Stone ){
				CNetworkRequest.ReqApiQuestContinueStone();
				yield return new WaitWhile( ()=>{
					return CNetworkRequest.isStatusConnecting;
				});
			} else {
				// No request is sent here, so the result stays empty and the success branch is not
				// taken.
				m_ResponseResult = "";
			}

			if( m_ResponseResult == ResultSuccess ){
				// コンティニュー回数加算
				if( i_Item ){
					// Only one counter is raised per continue, matching whichever request was
					// sent.
					CBattle.m_Instance.m_ItemContinueNum++;
				}else if( i_Stone ){
					CBattle.m_Instance.m_StoneContinueNum++;
				}

				DConstDefData _ctDown = null;

				// 味方ユニットに対しての処理
				List<AbstractUnit> _allyUnits = CUnitManager.m_Instance.m_AllyUnits;
				// Every ally unit is revived at its maximum HP.
				for( int i = 0; i < _allyUnits.Count; i++ ){
					CAllyUnit _allyUnit = _allyUnits[i] as CAllyUnit;
					if( _allyUnit != null ){
						CAllyParam _allyPm = _allyUnit.m_Param as CAllyParam;
						_allyUnit.Resuscitation( _allyPm.GetHpMax() );

						//盤面に居るユニットに対し復活エフェクトを再生.
						if( i == 0 || i == 1 || i == 2 ){
							_allyUnit.PlayEffect( "cmn_player_revival" , "root" , new Vector3( 1.0f , 1.0f , 1.0f ) , new Vector3( 0.0f , 0.0f , 0.0f ) , CBattle.m_BtlSpeed , "BattleUnit" );
						}
					}
				}

				// 盤面と待機側に分ける
				CUnitManager.m_Instance.InitFixedFrontTopIdx();

				// 回転のロック解除
				CBattle.m_Instance.SetRotationLockOb( 0 );
				// 前のインデックス二なるようにリセット
				CBattle.m_Instance.GetBtlUiRotationPanelGroup().PanelScrollOrder( 0 );
				// The fixed split is set before the rotation reset, and the temporary index is set
				// after it.
				CUnitManager.m_Instance.InitTmpFrontTopIdx();

				// スフィア初期化
				CBattle.m_Instance.m_Sphere.ResetValue();
				// Both the live sphere value and its temporary copy are reset, so neither keeps
				// its pre-continue value.
				CBattle.m_Instance.m_Sphere.ResetValueTmp();

				// コンティニュー時のスキルCT減少量取得
				_ctDown = DConstDef.GetData( "continue_hero_ct_reflesh" );

				// ヒーロースキルCT増減.
				foreach(CHeroSkillParam _heroSkillParam in CBattle.m_Instance.m_HeroSkillParam)
				{
					// Null entries are skipped. Each hero skill CT is lowered by the parsed
					// constant; for example, a value of "3" gives AddCT(-3). int.Parse throws if
					// the text is not an integer.
					if(_heroSkillParam != null)
					{
						// マイナスで、加算する
						_heroSkillParam.AddCT( -int.Parse( _ctDown.m_sValue ) );
					}
				}
				// The null-conditional skips the marker update when no hero skill button exists.
				CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.LightingMarker();

				// The win condition is checked again now that the allies are back at full HP.
				CBattle.m_Instance.m_WinCondition.CheckBattleCondition();

                // 再開モードの設定
                CBattleResume.SaveBattle();

                //! 再開時のボイス再生.
                CBattle.m_Instance.PlayContinueVoice();

				// バトルUIを戻すための処理
				CBattleUI.m_Instance.m_BtlUiAllAttackButton.ResetButton();

				// ウインドウを閉じる
				StartCoroutine( Close() );
				// Close runs as its own coroutine, so the state is cleared while the out animation
				// is still playing.
				m_Seq = Seq.None;
				m_Dialog = null;

				// 回転演出が終わるまで待つ
				yield return new WaitWhile( ()=>{
					// Waits for both the forced panel scroll and the unit rotation to finish
					// before the phase sequence restarts.
					return CBattle.m_Instance.GetBtlUiRotationPanelGroup().m_bForceScrolling || CUnitManager.m_Instance.IsRotationUnit();
				});

				// バトル再開時にシーケンスを「プレイヤーフェイズ開始」からスタートさせる
				CBattle.m_Instance.m_PvESequence.InitializeState( new PlayerPhaseStartState() );
				
				// ウインドウを削除
				CScene.Del( gameObject.scene.name );
			} else {
				// レスポンスコード参照データ取得
				DNetworkInfoData _networkInfoData = DNetworkInfo.GetData( m_ResponseResult );
				// A response code with a known entry shows an OK error dialog that Update waits
				// on; an unknown code just re-enables touch so the player can choose again.
				if( _networkInfoData != null ){
					// エラー表示
					m_Dialog = new CDialog( CDialog.EType.OK, _networkInfoData.m_sInfoTitle, _networkInfoData.m_sInfoMessage );
					m_Seq = Seq.DialogContinueError;
				} else {
					// タップ有効化
					m_BtnCtr.EnableTouch( true );
				}
			}
		}

		/// <summary>
		/// ウインドウを効果付きで閉じる.
		/// </summary>
		/// <returns>corutineパラメータ.</returns>
		private IEnumerator Close()
		{
			// ボタン削除
			m_BtnCtr.DelButtonAll();

			// アニメーション再生
			m_Animation.PlayOut();

			// アニメーションが終わるまで待つ
			yield return new WaitWhile( ()=>{
				// Close ends only when the out animation stops; the buttons were removed first, so
				// no input reaches them meanwhile.
				return m_Animation.IsPlaying();
			});
		}

		/// <summary>
		/// 報酬UIを生成する.
		/// </summary>
		/// <returns>corutineパラメータ.</returns>
		private IEnumerator CreateRewardUI()
		{
			// i_icon and icon_num carry over between rewards; icon_num numbers the clones in
			// creation order.
			GameObject i_icon = null;
			Transform _itemcontent = m_ContinueWindowObj.transform.Find( "window/Scheduled_Get_Item/Scroll View_Item/Viewport/Content" );
			int icon_num = 0;
			foreach ( CBattleData.CReward data in CBattle.m_Instance.m_Reward.GetList() )
			{
				// TCの処理、　表記上の宝箱を作る為に必要な処理
				if ( data.m_DispType == DItemDefine.REWARD_DISP_TC )
				{
					// 失われる報酬を除いた、ドロップ数を算出
					int l_tc_loss_num = 0;
					// The ?? treats null m_Objects as empty. This counts the objects whose reward
					// data has the lose flag set.
					foreach ( CBattleData.CObject obj in data.m_Objects ?? Enumerable.Empty<CBattleData.CObject>() )
					{
						if ( DItemReward.GetData( obj.m_ID ).m_bLoseFlag == true )
						{
							l_tc_loss_num++;
						}
					}
					// ドロップしたTC数が、失われる報酬数と同じだったら、TC表記を行わない
					if ( data.m_Objects != null && data.m_Objects.Length != l_tc_loss_num )
					{
						// 報酬アイコンの作成
						i_icon = SelbeDex.CGameObjCtr.Clone( m_ItemIconSrc, _itemcontent );
						i_icon.SetActive( true );
						// Clone names are two-digit, such as RewardIcon00 and RewardIcon01.
						i_icon.name = string.Format( "RewardIcon{0:D2}", icon_num );

						// 最初はリセットの状態で作る
						Animator anim = i_icon.GetComponent<Animator>();
						// Plays the reset clip from time 0, applies it at once with Update(0),
						// then disables the Animator so the icon stays frozen in that pose.
						anim.Play( "com_icon_item_reset" , 0 , 0 );
						anim.Update( 0.0f );
						anim.enabled = false;

						Sprite wrap_img = null;
						// A set wrap image is loaded from the item bundle, which is opened first
						// if it is not already open.
						if ( data.m_WrapImage != "" )
						{
							// アッセトバンドル名から拡張子を取ったものを、アセットバンドル名とし、それが既に登録されているなら、ロードする処理
							if ( CAssetBundleMgr.IsOpen( data.m_WrapImage + ".arc" ) == false )
							{
								CAssetBundleMgr.Open( data.m_WrapImage + ".arc" );
							}
							wrap_img = SelbeDex.CResource.LoadSprite( "Item/" + data.m_WrapImage + ".png" , UtDefine.EAssetBundleType.UI_Data_Common_Icon );
						}

						// Without a wrap image, the object whose chest filename reports the
						// largest num wins; for example, 10 and 30 select the file tied to 30. If
						// no object reports more than 0, drop_03 is kept. Lost objects are also
						// included in this choice.
						if ( wrap_img == null )
						{
							// ラッピング画像データが設定されていない場合はドロップ数に応じた宝箱を採用する.
							//	ドロップ数が 1:drop_03.png 10:drop_10.png 30:drop_30.png 50:drop_50.png
							//	ドロップ数に応じた画像を採用して置き、そののち元の処理を行っていきます.
							string filename = "Item/drop_03.png";
							int wrapping_count = 0;
							foreach ( CBattleData.CObject obj in data.m_Objects ?? Enumerable.Empty<CBattleData.CObject>() )
							{
								DItemRewardData rewardData = DItemReward.GetData( obj.m_ID );
								int num = 0;
								string fn = rewardData.GetTreasureChestFilename( out num );
								if ( wrapping_count < num )
								{
									filename = fn;
									wrapping_count = num;
								}
							}

							// ファイル名から拡張子を除き、.arcを付けたものをアセットバンドル名とする
							string treasAssetBundle = Path.GetFileNameWithoutExtension( filename );
							// The bundle name is the file name without folder and extension plus
							// .arc; for example, "Item/drop_30.png" becomes "drop_30.arc".
							if ( CAssetBundleMgr.IsOpen( treasAssetBundle + ".arc" ) == false )
							{
								CAssetBundleMgr.Open( treasAssetBundle + ".arc" );
							}
							wrap_img = SelbeDex.CResource.LoadSprite( filename, UtDefine.EAssetBundleType.UI_Data_Common_Icon );
						}

						// アイテムボックス画像
						i_icon.transform.Find( "Image/ItemBox/Img_Box" ).GetComponent<Image>().sprite = wrap_img;
						// 報酬枚数分のアイコンができたら処理を終了する
						icon_num++;
						// Yielding after each icon spreads their creation over frames.
						yield return null;
					}
				}
				// ユニットの処理
				else if ( data.m_DispType == DItemDefine.REWARD_DISP_UNIT )
				{
					foreach ( CBattleData.CObject obj in data.m_Objects ?? Enumerable.Empty<CBattleData.CObject>() )
					{
						DItemRewardData itemdata = DItemReward.GetData( obj.m_ID );
						// 失われる報酬はスキップ
						if ( itemdata.m_bLoseFlag == true )
						{
							// Lost rewards produce no icon and do not advance icon_num.
							continue;
						}

						// 報酬アイコンの作成
						i_icon = null;

						// レアリティの数欄
						int rarity = obj.m_Addition > 0 ? obj.m_Addition : -1;

						// Each case clones an icon only when its data lookup succeeds; other
						// types, or a failed lookup, leave i_icon null but still advance icon_num
						// and yield.
						switch ( itemdata.m_eRewardType )
						{
							case DItemRewardData.RewardType.Item:
							{
								DItemSettingData item_data = DItemSetting.GetData( itemdata.m_sItemID );
								if ( item_data != null )
								{
									i_icon = SelbeDex.CGameObjCtr.Clone( m_ItemIconSrc, _itemcontent );
									i_icon.SetActive( true );
									OpenItemIconAssetBundle( item_data );
									CIconUtility.ChangeRewardToItem160x160( i_icon.transform , item_data , rarity , obj.m_Number );
								}
							}
							break;

							case DItemRewardData.RewardType.Character:
							{
								DCharacterData chara_data = DCharacter.GetData( itemdata.m_sCharaID );
								// A character also needs its first setting ID to resolve before an
								// icon is made.
								if ( chara_data != null && DCharacterSetting.GetData( chara_data.m_sCharaSetID[ 0 ] ) != null )
								{
									i_icon = SelbeDex.CGameObjCtr.Clone( m_ItemIconSrc, _itemcontent );
									i_icon.SetActive( true );
									OpenCharacterImageAssetBundle( chara_data, 0 );
									CIconUtility.ChangeRewardToChara160x160( i_icon.transform , chara_data , 0 , 0 , false , false , rarity , obj.m_Number );
								}
							}
							break;

							case DItemRewardData.RewardType.Fragment:
							{
								DFragmentData item_data = DFragment.GetData( itemdata.m_sFragmentID );
								if ( item_data != null )
								{
									i_icon = SelbeDex.CGameObjCtr.Clone( m_ItemIconSrc, _itemcontent );
									i_icon.SetActive( true );
									OpenFragmentImageAssetBundle( item_data );
									CIconUtility.ChangeRewardToFragment160x160( i_icon.transform , item_data , false , false , false , rarity , obj.m_Number );
								}
							}
							break;

							case DItemRewardData.RewardType.IllusionStone:
							{
								DItemIllusionStoneData icon_data = DItemIllusionStone.GetData( itemdata.m_sIllsStnID );
								if ( icon_data != null )
								{
									i_icon = SelbeDex.CGameObjCtr.Clone( m_ItemIconSrc, _itemcontent );
									i_icon.SetActive( true );
									OpenIllusionStoneAssetBundle( DItemIllusionStone.GetData( itemdata.m_sIllsStnID ) );
									CIconUtility.ChangeRewardToStone160x160( i_icon.transform , icon_data , rarity , obj.m_Number );
								}
							}
							break;
						}

						// The open clip is set to normalized time 1, its end, and then frozen, so
						// unit rewards appear already opened.
						if ( i_icon != null )
						{
							// アニメーション上で開いた状態にする
							Animator i_anim = i_icon.GetComponent<Animator>();
							i_anim.Play( "com_icon_item_open" , 0 , 1f );
							i_anim.Update( 0.0f );
							i_anim.enabled = false;
						}

						// 報酬枚数分のアイコンができたら処理を終了する
						icon_num++;
						yield return null;
					}
				}
			}
		}

		/// <summary>
		/// ショップ決済ダイアログ生成
		/// </summary>
		public void OpenShopBilling()
		{
			// The coroutine is started through CSystem.CoroutineStart, not this component's
			// StartCoroutine.
			CSystem.CoroutineStart( _OpenShopBilling() );
		}

		/// <summary>
		/// ショップ決済ダイアログ生成
		/// </summary>
		private IEnumerator _OpenShopBilling()
		{
			// フレームを非表示にする
			m_Hidden.Clear();

			// アニメーション再生
			m_Animation.PlayOut();

			// アニメーションが終わるまで待つ
			yield return new WaitWhile(()=>{
				return m_Animation.IsPlaying();
			});
			// The window is hidden only after the out animation ends, and it is recorded in the
			// static list so _DelShopBilling can reactivate it.
			m_ContinueWindowObj.SetActive( false );
			m_Hidden.Add( m_ContinueWindowObj );


			// フェードアウト
			CFade.FadeOut( new Color( 0.0f, 0.0f, 0.0f, 1.0f ), 0.5f );
			// フェード完了待ち
			yield return new WaitWhile(()=>{
				// The fade-out must finish before the shop task is added, so the switch happens on
				// a black screen.
				return!CFade.IsEnd();
			});

			// コノフレームのモードを生成
			CShopBilling.m_BtlContinue = true;
			CScene.AddTask( "ShopBilling", null, false );

			// フェードイン
			CFade.FadeIn( new Color( 0.0f, 0.0f, 0.0f, 0.0f ), 0.5f );
			// フェード完了待ち
			yield return new WaitWhile(()=>{
				return!CFade.IsEnd();
			});
			// ショップ決済フレーム削除確認待ち
			yield return new WaitWhile(()=>{
				// Waits until the ShopBilling task is gone, for example after DelShopBilling
				// removes it.
				return CScene.IsExist( "ShopBilling" );
			});

			// アイテムボタンの活性化
			bool viable = CGameWork.GetItemCount( DConstDef.GetData( "continue_item_id" ).GetString( "" ) ) >= DConstDef.GetInteger( "continue_ticket", 1 );
			m_ItemBtn.Interactable( viable );

			// テキスト設定
			int _stone = CGameWork.m_PlayerData.m_PaidStones + CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_GameStones;
			// The stone count is refreshed because the shop may have changed it.
			m_ContinueWindowObj.transform.Find( "window/Possess_Stone/Num_Possess" ).GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( _stone );
		}

		/// <summary>
		/// ショップ決済ダイアログ削除
		/// </summary>
		public static void DelShopBilling()
		{
			// Static, so it can be called without a reference to this window.
			CSystem.CoroutineStart( _DelShopBilling() );
		}
		private static IEnumerator _DelShopBilling()
		{
			// フェードアウト
			CFade.FadeOut( new Color( 0.0f, 0.0f, 0.0f, 1.0f ), 0.5f );
			// フェード完了待ち
			yield return new WaitWhile(()=>{
				return!CFade.IsEnd();
			});
			// The shop is deleted while the screen is fully black.
			CScene.Del( "ShopBilling" );

			// フェードイン
			CFade.FadeIn( new Color( 0.0f, 0.0f, 0.0f, 0.0f ), 0.5f );
			// フェード完了待ち
			yield return new WaitWhile(()=>{
				return!CFade.IsEnd();
			});
			// ショップ決済フレーム削除確認待ち
			yield return new WaitWhile(()=>{
				// Waits until the ShopBilling task no longer exists before restoring anything.
				return CScene.IsExist( "ShopBilling" );
			});

			// フレームを表示にする
			foreach( GameObject obj in m_Hidden ){
				// Reactivates what _OpenShopBilling hid, the continue window, then empties the
				// list so nothing is restored twice.
				obj.SetActive( true );
			}
			m_Hidden.Clear();
		}
	}
}
