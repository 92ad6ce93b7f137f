/*
 * Finishes web API requests for this component, shows and acts on network error dialogs, keeps a
 * persistent record of downloaded data versions, and builds and reads several player API calls.
 * QuestSureConnectComplete checks a finished request. Transport errors, HTTP errors and timeouts
 * either mark the STACK_WEBREQ as Error or go through ErrorDialog, where the chosen button leads
 * to a title return, a retry, a store page or a recorded behaviour. A successful body is parsed,
 * applied by _CommonHeaderResponse, handed to the request's callbacks, and then marked Done.
 * _CommonHeaderResponse refreshes m_CommonInfo and the asset download paths, and DownloadCheck
 * compares those values with the version record written by _SaveDownloadVersion.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System;
using Galvarex.MD;
using Galvarex.DL;
using SelbeDex;
using Galvarex.Game;
using Galvarex.Home;
using Purchase;
using SelbeDex.Json;

namespace Galvarex.Network
{
	public partial class CNetworkRequest : MonoBehaviour
	{
		/// <summary>
		/// Coroutine run when a request finishes. sWebReq may be null, so every write to it is
		/// guarded. Each failure path leaves early with yield break, so only a parsed or empty
		/// response reaches the callbacks and the Done status.
		/// </summary>
		private IEnumerator	QuestSureConnectComplete(STACK_WEBREQ sWebReq, WebRequestHandler i_RequestHandler, WebRequest.CompleteParam i_CompParam)
		{
			// ネットーワークエラー
			if( i_RequestHandler.isNetworkError || i_RequestHandler.isHttpError || i_CompParam.mTimeOut)
			{
				// A response with no usable status shows a dialog here; a 5xx or 4xx reply marks
				// the request as an error without parsing the body.
				if(i_RequestHandler.isHttpError && (i_RequestHandler.responseCode/100) == 5)
				{
					// 5xx系のエラーはメンテナンス中
				}
				else if(i_RequestHandler.isHttpError && (i_RequestHandler.responseCode/100) == 4)
				{
					// 4xx系のエラー api.mstの変更漏れ
				}
				else
				{
					//レスポンスが取れなかったのでエラー文言は現状準備できない
					//サーバーからのエラーコードは無いためローカルで作成する
					string errorCode = "";

					// The response text comes from the raw data bytes through _GetResponseBinary,
					// and falls back to downloadHandler.text only when data is null.
					var responseText = "";
					var byteArray = i_RequestHandler.Request.downloadHandler.data;
					if (byteArray == null)
					{
						responseText = i_RequestHandler.Request.downloadHandler.text;
					}
					else
					{
						responseText = _GetResponseBinary(byteArray);
					}

					try
					{
						JsonNode.Parse(responseText);
					}
					catch(Exception e)
					{
						//JSON 以外のレスポンスが帰ってきた場合は通信エラー
					}

					var errorMessage = "";
					// All three message cases below share this title; only the message, level and
					// buttons differ.
					var errorTitle = DSystemMessage.GetMessage("M0001_08");
					int informationLevel = -1;

					ENetworkErrorBahaviour button1 = ENetworkErrorBahaviour.None;
					ENetworkErrorBahaviour button2 = ENetworkErrorBahaviour.None;
					// A timeout is checked first, so a timed-out call to the purchase path still
					// gets the Retry and Title buttons rather than the purchase message.
					if (i_CompParam.mTimeOut)
					{
						errorMessage = DSystemMessage.GetMessage("M0001_10");
						informationLevel = (int)CDialog.EInformationType.Notice;
						button1 = ENetworkErrorBahaviour.Retry;
						button2 = ENetworkErrorBahaviour.Title;
					}
					else if(i_RequestHandler.url.IndexOf("/pas/dmmgamesstore/v1/") >= 0)
					{
						// The level here comes from PurchaseDialog.EType, not
						// CDialog.EInformationType. ErrorDialog reads it only as an int in its Ok,
						// Close and Store branch, so the numeric values of both enums decide which
						// case runs there.
						informationLevel = (int)Purchase.PurchaseDialog.EType.Normal;
						errorMessage =  PurchaseManager._GetResultMessage(PurchaseModule.Enum.PurchaseResultCode.ITEM_ALREADY_OWNED);
						button1 = ENetworkErrorBahaviour.Ok;
					}
					else
					{
						// Other failures show the generic message with one button: Back when the
						// request was flagged with m_bTitleSceneErrDialogBackBtn, and Title
						// otherwise.
						errorMessage = DSystemMessage.GetMessage("M0001");
						informationLevel = (int)CDialog.EInformationType.ErrorMsg;
						//Apiで結果の表示設定が行われているかどうか
						if (sWebReq != null && sWebReq.m_bTitleSceneErrDialogBackBtn)
						{
							//Apiからのレスポンスがエラーの場合　TitleSceneのみMode移動しないようにする
							button1 = ENetworkErrorBahaviour.Back;
						}
						else
						{
							button1 = ENetworkErrorBahaviour.Title;
						}
					}

					// The response code and error code are copied onto the request before any
					// dialog, so the caller can read them once the status turns Error.
					if( sWebReq != null )
					{
						sWebReq.responseCode = i_RequestHandler.responseCode;
						sWebReq.errorCode = errorCode;
					}

					//タイトルへ強制戻しは場合によるので、MD側で管理
					if(informationLevel == (int)CDialog.EInformationType.None)
					{
						// ダイアログを表示しない場合
						if(sWebReq != null)
						{
							sWebReq.SetStatus(ENetStatus.Error);
						}
						// Resets the shared status before leaving, because no dialog will run to
						// change it.
						m_NetStatus	= ENetStatus.None;
						yield break;
					}

					// エラーコードを保持
					m_ErrorCode = errorCode;

					// Waits for the whole dialog flow, including any fade, scene change or retry
					// it starts, before the request is marked Error.
					yield return ErrorDialog(i_CompParam, errorMessage, errorTitle, informationLevel, errorCode, button1, button2, "");

					// Unlike the no-dialog paths, m_NetStatus is not reset here; it keeps whatever
					// ErrorDialog last set.
					if( sWebReq == null )
					{
						yield break;
					}

					sWebReq.SetStatus(ENetStatus.Error);
					yield break;
				}
				// 5xx and 4xx replies arrive here: the body is not read, no dialog is shown, and
				// only the response code and Error status are recorded.
				if(sWebReq != null)
				{
					sWebReq.responseCode = i_RequestHandler.responseCode;
					sWebReq.SetStatus(ENetStatus.Error);
				}
				m_NetStatus	= ENetStatus.None;
				yield break;
			}
			
			// Success path. The body is decoded the same way as in the error branch.
			string responseText2 = "";
			var byteArray2 = i_RequestHandler.Request.downloadHandler.data;
			if (byteArray2 == null)
			{
				responseText2 = i_RequestHandler.Request.downloadHandler.text;
			}
			else
			{
				responseText2 = _GetResponseBinary(byteArray2);
			}

			// An empty body or a bare "{}" counts as no payload. Only m_ResponseFuncEmpty runs,
			// and the common header is not applied.
			if( responseText2 != "" && responseText2 != "{}" )
			{
				JsonNode		jsonResponse = null;
				try
				{
					jsonResponse = JsonNode.Parse(responseText2);
				}
				catch(Exception)
				{
				}
				// A body that is not valid JSON fails silently: the request becomes Error with no
				// dialog, and no callback runs.
				if(jsonResponse == null)
				{
					if(sWebReq != null)
					{
						sWebReq.SetStatus(ENetStatus.Error);
					}
					m_NetStatus	= ENetStatus.None;
					yield break;
				}
				// The common header is applied before the callbacks, so they see the updated
				// m_CommonInfo, download paths and badge counts.
				_CommonHeaderResponse(jsonResponse);
				if(sWebReq != null)
				{
					// Both callbacks run whenever each is set; the text variant also receives the
					// raw response string.
					sWebReq.m_ResponseFunc?.Invoke(jsonResponse);
					sWebReq.m_ResponseFuncText?.Invoke(jsonResponse, responseText2);
				}
			}
			else
			{
				if(sWebReq != null)
				{
					sWebReq.m_ResponseFuncEmpty?.Invoke();
				}
			}

			// Done is set only after the callbacks return, so anything waiting for Done sees their
			// effects already applied.
			if(sWebReq != null)
			{
				sWebReq.SetStatus(ENetStatus.Done);
			}
			m_NetStatus	= ENetStatus.None;
		}

		/// <summary>
		/// Shows the error (or the fragment overflow scene), waits for a choice, then acts on it.
		/// The do/while repeats only when a store page was opened, which shows the same dialog
		/// again.
		/// </summary>
		private IEnumerator	ErrorDialog(WebRequest.CompleteParam i_CompParam, string i_ErrorStr, string i_ErrorTitle, int informationLevel, string errorCode, ENetworkErrorBahaviour button1 = ENetworkErrorBahaviour.Ok, ENetworkErrorBahaviour button2 = ENetworkErrorBahaviour.None, string url = "")
		{
			ENetworkErrorBahaviour result = ENetworkErrorBahaviour.None;
			bool loop = false;
			do
			{
				loop = false;

				// Error code QUE_401 replaces the dialog with the fragment overflow scene. The
				// loop waits until that scene is gone, and NotAction then skips every further
				// action.
				if (errorCode == "QUE_401")
				{
					//フラグメントオーバーフロー発生
					Galvarex.Home.CFragmentOverDialog.SceneSetting();
					yield return new WaitWhile
					(
						() => SelbeDex.CScene.IsExist("FragmentOverDialog")
					);
					result = ENetworkErrorBahaviour.NotAction;

				}
				else
				{
					//エラーが出たので、
					var errorDialog = new CDialog
					(
						CDialog.EType.UserString
						, i_ErrorTitle
						, i_ErrorStr
						, null
						, GetButtonString(button1)
						, GetButtonString(button2)
						, false
					);
					// WaitWhile polls this lambda each frame. Returning false once Button1 or
					// Button2 is selected ends the wait, with result set to that button's
					// behaviour.
					yield return new WaitWhile
					(
						() =>
						{	// ダイアログの終了待ち
							if ( errorDialog.m_SelectBtn == (int)CDialog.EBtnType.Button1 )
							{ // ボタン１の場合はリターンを1に設定
								result = button1;
								return false;
							}
							else if(errorDialog.m_SelectBtn == (int)CDialog.EBtnType.Button2)
							{
								result = button2;
								return false;
							}
							return true;
						}
					);
				}
				

				// Error is set before acting. The Title, PresentBox-by-scene and ReturnTitle paths
				// later reset it to None; Retry and Back leave it as Error.
				m_NetStatus	= ENetStatus.Error;

				switch(result)
				{
				// A fade-out starts only when none is active, and the code waits for it to end. It
				// then switches mode to Title and waits until the mode change stops playing before
				// flagging m_bModeChange.
				case ENetworkErrorBahaviour.Title:
					// タイトルへ戻る
					if(CFade.IsActive() == false)
					{
						CFade.FadeOut(Color.black, 0.5f);
						yield return new WaitWhile
						(
							() => {return CFade.IsEnd() == false;}
						);
					}
					SelbeDex.CScene.SetMode("Title", null, false);
					yield return new WaitWhile
					(
						() => SelbeDex.CScene.IsModeChangePlaying
					);
					m_bModeChange = true;
					m_NetStatus	= ENetStatus.None;
					break;

				// Retry marks the completion parameter for a resend and calls ReqApiConnetSetting;
				// the dialog flow ends here.
				case ENetworkErrorBahaviour.Retry:
					// 再送
					i_CompParam.mRetry	= true;
					ReqApiConnetSetting();
					break;

				// Back takes no further step; the branch only breaks.
				case ENetworkErrorBahaviour.Back:
					// 終了
					if(SelbeDex.CScene.IsExist("Title"))
					{
						//タイトルでの強制戻しは既に行われている
					}
					break;
				
				// When the home instance exists, the code waits one frame and switches the home
				// mode to the present box directly. yield break then ends the coroutine with
				// m_NetStatus still Error. Otherwise it fades out and loads the home scene with
				// the present-box transition.
				case ENetworkErrorBahaviour.PresentBox:
					// 受け取り送信
					if(CHome.m_Instance != null)
					{
						m_bModeChange = true;
						yield return null;
						CHomeMode.SetNextMode(CHomeMode.EMode.PresentBox, CPresentBox.WaitNetworkRequest);
						yield break;
					}

					if(CFade.IsActive() == false)
					{
						CFade.FadeOut(Color.black, 0.5f);
						yield return new WaitWhile
						(
							() => {return CFade.IsEnd() == false;}
						);
					}
					CHome.SceneSetting(CHome.TransType.NetworkErroToPresent);
					yield return new WaitWhile
					(
						() => {return SelbeDex.CScene.IsModeChangePlaying;}
					);
					m_bModeChange = true;
					m_NetStatus	= ENetStatus.None;
					break;
				// These buttons branch on informationLevel read as a PurchaseDialog.EType. Any
				// level not listed, such as a CDialog level with a different value, falls to
				// default and only records the result.
				case ENetworkErrorBahaviour.Ok:
				case ENetworkErrorBahaviour.Close:
				case ENetworkErrorBahaviour.Store:
					switch(informationLevel)
					{
					case (int)Purchase.PurchaseDialog.EType.ReturnTitle:
						if(CFade.IsActive() == false)
						{
							CFade.FadeOut(Color.black, 0.5f);
							yield return new WaitWhile
							(
								() => {return CFade.IsEnd() == false;}
							);
						}
						// ReturnTitle goes to the title through the home scene setting rather than
						// CScene.SetMode, and does not set m_bModeChange.
						CHome.SceneSetting(CHome.TransType.Title);
						yield return new WaitWhile
						(
							() => {return SelbeDex.CScene.IsModeChangePlaying;}
						);
						m_NetStatus	= ENetStatus.None;
						break;
					// A store page opens with url, which is empty unless a caller passes one. The
					// status becomes Connecting and loop is set, so the dialog is shown again
					// after the page opens.
					case (int)Purchase.PurchaseDialog.EType.GooglePlayStore:
					case (int)Purchase.PurchaseDialog.EType.AppStore:
						CGameManager.OpenStorePage(url);
						m_NetStatus= ENetStatus.Connecting;
						loop = true;
						 break;

					default:
						m_NetworkErrorBehaviour	= result;
						m_NetStatus	= ENetStatus.Error;
						break;
					}
					break;
				case ENetworkErrorBahaviour.NotAction:
					break;
				// Any other button, for example None, is stored in m_NetworkErrorBehaviour for
				// other code to read.
				default:
					m_NetworkErrorBehaviour	= result;
					break;
				}
			} while (loop == true);

		}

		/// <summary>
		/// m_bDownloadCheck stays true for the whole check, including the wait for the confirmation
		/// dialog, and is cleared at the end on every path.
		/// </summary>
		private IEnumerator	DownloadCheck()
		{
			m_bDownloadCheck = true;

			// データダウンロード
			if( IsDownloadTrans() == true )
			{
				string	master_url = "";
				string	master_folder = "";
				string	master_version = "";

				string	resource_folder = "";
				string	resource_version = "";

				string	sound_folder = "";
				string	sound_version = "";
				
				string	movie_folder = "";
				string	movie_version = "";

		
				// With no saved record, all nine values stay empty strings, so any non-empty
				// server value counts as a change. For example, a saved master_version of ""
				// against a current "3" requires a reload.
				JsonNode	dlver = GetSaveDownloadVersion();
				if( dlver != null )
				{
					master_url = CJsonNodeCtr.GetString(dlver, "master_url");
					master_folder = CJsonNodeCtr.GetString(dlver, "master_folder");
					master_version = CJsonNodeCtr.GetString(dlver, "master_version");
					
					resource_folder = CJsonNodeCtr.GetString(dlver, "resource_folder");
					resource_version = CJsonNodeCtr.GetString(dlver, "resource_version");
					
					sound_folder = CJsonNodeCtr.GetString(dlver, "sound_folder");
					sound_version = CJsonNodeCtr.GetString(dlver, "sound_version");
					
					movie_folder = CJsonNodeCtr.GetString(dlver, "movie_folder");
					movie_version = CJsonNodeCtr.GetString(dlver, "movie_version");
				}
				
				bool is_reload_required = false;
				
				// Only the master URL and each folder and version are compared. The resource,
				// sound and movie URLs and the master MD5 do not trigger a reload.
				if (master_url != m_CommonInfo.m_MasterURL ||
					master_folder != m_CommonInfo.m_MasterFolder ||
					master_version != m_CommonInfo.m_MasterVersion ||
					resource_folder != m_CommonInfo.m_ResourceFolder ||
					resource_version != m_CommonInfo.m_ResourceVersion ||
					sound_folder != m_CommonInfo.m_SoundFolder ||
					sound_version != m_CommonInfo.m_SoundVersion ||
					movie_folder != m_CommonInfo.m_MovieFolder ||
					movie_version != m_CommonInfo.m_MovieVersion)
				{
					is_reload_required = true;
				}

				if(is_reload_required)
				{
					string message = DSystemMessage.GetMessage("M0017_03");
					CDialog dialog = new CDialog(CDialog.EType.Title, CDialog.ETitle.Confirmation, message, null, "", "");
					// The wait lasts while any dialog is open, not just this one, then the code
					// flags a pending data download and returns to the title.
					yield return new WaitWhile
					(
						() => {return CDialogMgr.IsOpen();}
					);

					CShopBilling.m_bHasDataDownload = true;

					SelbeDex.CScene.SetMode("Title", null, false);
				}
			}

			m_bDownloadCheck = false;
		}

		/// <summary>
		/// A download check runs only after the tutorial_dl_start step is cleared and while the
		/// Home scene exists.
		/// </summary>
		private bool	IsDownloadTrans()
		{
			if(CGameWork.IsTutorialClear("tutorial_dl_start") == false)
			{
				return false;
			}

			if(SelbeDex.CScene.IsExist("Home") == true)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Does nothing when no instance exists.
		/// </summary>
		public static void SaveDownloadVersion(bool masterOnly = false)
		{
			m_Instance?._SaveDownloadVersion(masterOnly);
		}

		private void _SaveDownloadVersion(bool masterOnly)
		{
			Dictionary<string, object> save = new Dictionary<string, object>();
			
			// Writes the current master fields and copies the resource, sound and movie fields
			// from the previous record. Asset versions not yet downloaded therefore keep their old
			// saved values. continue_data_version is not written in this branch.
			if(masterOnly)
			{
				save.Add("master_version", m_CommonInfo.m_MasterVersion);
				save.Add("master_url", m_CommonInfo.m_MasterURL);
				save.Add("master_folder", m_CommonInfo.m_MasterFolder);
				save.Add("master_md5", m_CommonInfo.m_MasterMD5);
				

				var dlver = GetSaveDownloadVersion();
				if( dlver != null)
				{
					if (dlver.KeyIsValid("resource_folder")) save["resource_folder"] = dlver["resource_folder"].GetString();
					if (dlver.KeyIsValid("resource_version")) save["resource_version"] = dlver["resource_version"].GetString();
					
					if (dlver.KeyIsValid("sound_folder")) save["sound_folder"] = dlver["sound_folder"].GetString();
					if (dlver.KeyIsValid("sound_version")) save["sound_version"] = dlver["sound_version"].GetString();
					
					if (dlver.KeyIsValid("movie_folder")) save["movie_folder"] = dlver["movie_folder"].GetString();
					if (dlver.KeyIsValid("movie_version")) save["movie_version"] = dlver["movie_version"].GetString();
				}
			}
			else
			{
				// Full write: every value comes from the latest common header, including
				// continue_data_version.
				save.Add("master_version", m_CommonInfo.m_MasterVersion);
				save.Add("master_url", m_CommonInfo.m_MasterURL);
				save.Add("master_folder", m_CommonInfo.m_MasterFolder);
				save.Add("master_md5", m_CommonInfo.m_MasterMD5);
				
				save.Add("resource_folder", m_CommonInfo.m_ResourceFolder);
				save.Add("resource_version", m_CommonInfo.m_ResourceVersion);

				save.Add("sound_folder", m_CommonInfo.m_SoundFolder);
				save.Add("sound_version", m_CommonInfo.m_SoundVersion);

				save.Add("movie_folder", m_CommonInfo.m_MovieFolder);
				save.Add("movie_version", m_CommonInfo.m_MovieVersion);

				save.Add("continue_data_version", m_CommonInfo.m_ContinueDataVersion);
			}


			// The serialized dictionary replaces the whole file, so any key not added above is
			// dropped from the record.
			var json = MiniJSON.Json.Serialize(save);
			CFile.Save(CFile.EAccessType.Persisten, DL_VERSION_FILE, json, true);
		}

		public static JsonNode GetSaveDownloadVersion()
		{
			if( m_Instance != null )
			{
				return m_Instance._GetSaveDownloadVersion();
			}
			return null;
		}

		/// <summary>
		/// Returns null when the file does not exist.
		/// </summary>
		private JsonNode _GetSaveDownloadVersion()
		{
			JsonNode	ret = null;
			if( CFile.IsExist(CFile.EAccessType.Persisten, DL_VERSION_FILE) == true )
			{
				ret = JsonNode.Parse(CFile.Load(CFile.EAccessType.Persisten, DL_VERSION_FILE, true));
			}
			return ret;
		}

		public static void RemoveDownloadVersion(string type = "all")
		{
			m_Instance?._RemoveDownloadVersion(type);
		}

		/// <summary>
		/// "master" clears the master fields and keeps the rest; "download" keeps the master fields
		/// and clears the assets. Any other string, including the default "all", deletes the file.
		/// The first two rewrite nothing when no record exists, and both drop
		/// continue_data_version.
		/// </summary>
		private void _RemoveDownloadVersion(string type)
		{
			Dictionary<string, object> save = new Dictionary<string, object>();

			if (type == "master")
			{
				var dlver = GetSaveDownloadVersion();
				if (dlver != null)
				{
					save.Add("master_version", "");
					save.Add("master_url", "");
					save.Add("master_folder", "");
					save.Add("master_md5", "");
					
					if (dlver.KeyIsValid("resource_folder")) save["resource_folder"] = dlver["resource_folder"].GetString();
					if (dlver.KeyIsValid("resource_version")) save["resource_version"] = dlver["resource_version"].GetString();
					
					if (dlver.KeyIsValid("sound_folder")) save["sound_folder"] = dlver["sound_folder"].GetString();
					if (dlver.KeyIsValid("sound_version")) save["sound_version"] = dlver["sound_version"].GetString();
					
					if (dlver.KeyIsValid("movie_folder")) save["movie_folder"] = dlver["movie_folder"].GetString();
					if (dlver.KeyIsValid("movie_version")) save["movie_version"] = dlver["movie_version"].GetString();

					var json = MiniJSON.Json.Serialize(save);
					CFile.Save(CFile.EAccessType.Persisten, DL_VERSION_FILE, json, true);
				}
			}
			else if (type == "download")
			{
				var dlver = GetSaveDownloadVersion();
				if (dlver != null)
				{
					if (dlver.KeyIsValid("master_version")) save["master_version"] = dlver["master_version"].GetString();
					if (dlver.KeyIsValid("master_url")) save["master_url"] = dlver["master_url"].GetString();
					if (dlver.KeyIsValid("master_folder")) save["master_folder"] = dlver["master_folder"].GetString();
					if (dlver.KeyIsValid("master_md5")) save["master_md5"] = dlver["master_md5"].GetString();
					save.Add("resource_folder", "");
					save.Add("resource_version", "");

					save.Add("sound_folder", "");
					save.Add("sound_version", "");
					
					save.Add("movie_folder", "");
					save.Add("movie_version", "");

					var json = MiniJSON.Json.Serialize(save);
					CFile.Save(CFile.EAccessType.Persisten, DL_VERSION_FILE, json, true);
				}
			}
			else
			{
				CFile.Remove(CFile.EAccessType.Persisten, DL_VERSION_FILE);
			}
		}

		/// <summary>
		/// Applies fields that may appear on any response. Each block runs only when its key is
		/// present, except the side menu badge refresh, which runs every time. Returns true only
		/// when common_info was present.
		/// </summary>
		private bool	_CommonHeaderResponse(JsonNode i_Json)
		{
			bool	isModeWatch = false;
			if( i_Json.IsDictionary()==true && i_Json.KeyIsValid("common_info")==true )
			{
				JsonNode	node = i_Json["common_info"];

				m_CommonInfo.m_Code = CJsonNodeCtr.GetInt(node, "info_code");
				m_CommonInfo.m_Level = CJsonNodeCtr.GetInt(node, "info_level");
				m_CommonInfo.m_Message = CJsonNodeCtr.GetString(node, "info_message");

				m_CommonInfo.m_MasterMD5		= CJsonNodeCtr.GetString(node, "master_md5");
				m_CommonInfo.m_MasterURL		= CJsonNodeCtr.GetString(node, "master_url");
				m_CommonInfo.m_MasterFolder		= CJsonNodeCtr.GetString(node, "master_folder");
				m_CommonInfo.m_MasterVersion		= CJsonNodeCtr.GetString(node, "master_version");

				m_CommonInfo.m_ResourceURL			= CJsonNodeCtr.GetString(node, "resource_url");
				m_CommonInfo.m_ResourceFolder		= CJsonNodeCtr.GetString(node, "resource_folder");
				m_CommonInfo.m_ResourceVersion		= CJsonNodeCtr.GetString(node, "resource_version");

				m_CommonInfo.m_SoundURL		= CJsonNodeCtr.GetString(node, "sound_url");
				m_CommonInfo.m_SoundFolder	= CJsonNodeCtr.GetString(node, "sound_folder");
				m_CommonInfo.m_SoundVersion	= CJsonNodeCtr.GetString(node, "sound_version");

				m_CommonInfo.m_MovieURL		= CJsonNodeCtr.GetString(node, "movie_url");
				m_CommonInfo.m_MovieFolder	= CJsonNodeCtr.GetString(node, "movie_folder");
				m_CommonInfo.m_MovieVersion	= CJsonNodeCtr.GetString(node, "movie_version");

				// The offset is server time minus local time. For example, a server time of
				// 12:00:05 against a local time of 12:00:00 gives +5 seconds.
				DateTime			serverDateTime = CTime.GetDate(CJsonNodeCtr.GetString(node, "date_time"), DateTime.Now );
				m_CommonInfo.m_ServerTimeOffset	= ( serverDateTime - DateTime.Now );

				// continue_data_version is only overwritten when sent, so an older value survives
				// responses that omit it.
				if(node.KeyIsValid("continue_data_version"))
				{
					m_CommonInfo.m_ContinueDataVersion = node["continue_data_version"].GetString();
				}

				// Each base path is the URL plus the folder plus one slash. For example, URL
				// "base/" and folder "f1" give "base/f1/", so the URL must carry its own trailing
				// separator.
				CAssetDownloader.SetNetworkPath(
					CAssetDownloader.DOWNLOAD.TYPE.ASSETBUNDLE,
					m_CommonInfo.m_ResourceURL + m_CommonInfo.m_ResourceFolder + "/");

				CAssetDownloader.SetNetworkPath(
					CAssetDownloader.DOWNLOAD.TYPE.SOUND,
					m_CommonInfo.m_SoundURL + m_CommonInfo.m_SoundFolder + "/");

				CAssetDownloader.SetNetworkPath(
					CAssetDownloader.DOWNLOAD.TYPE.MOVIE,
					m_CommonInfo.m_MovieURL + m_CommonInfo.m_MovieFolder + "/");

				CAssetDownloader.SetNetworkPath(
					CAssetDownloader.DOWNLOAD.TYPE.MASTERDATA,
					m_CommonInfo.m_MasterURL + m_CommonInfo.m_MasterFolder + "/");

				isModeWatch = true;
			}

			// Each entry is read by indexer without key checks, so it is expected to hold all five
			// mission fields.
			if( i_Json.IsDictionary() == true && i_Json.KeyIsValid("mission_notification") == true )
			{
				JsonNode node = i_Json["mission_notification"];
				if(node.IsList())
				{
					for(int i = 0 ; i < node.Count ; i++)
					{
						var mission = node[i];
						CMissionNotifyManager.AddNotify(
							mission["mission_group_id"].GetString(),
							mission["mission_id"].GetString(),
							mission["progress"].GetLong(),
							mission["all"].GetLong(),
							mission["before_progress"].GetLong()
							);
					}
				}

			}

			// A badge count changes only when its key is present; otherwise the previous count is
			// kept.
			if( i_Json.IsDictionary() == true && i_Json.KeyIsValid("friend_num") == true )
			{
				CHome.m_BadgeFriend = i_Json["friend_num"].GetInt();
			}
			if( i_Json.IsDictionary() == true && i_Json.KeyIsValid("mission_num") == true )
			{
				CHome.m_BadgeMission = i_Json["mission_num"].GetInt();
			}

			if( i_Json.IsDictionary() == true && i_Json.KeyIsValid("info_num") == true )
			{
				CHome.m_BadgeNotify = i_Json["info_num"].GetInt();
			}

			if( i_Json.IsDictionary() == true && i_Json.KeyIsValid("present_num") == true )
			{
				CHome.m_BadgePresent = i_Json["present_num"].GetInt();
			}

			//メニュー部に通知
			CHome.UpdateSideMenuBadge();

			//ショップの新着フラグ
			if( i_Json.IsDictionary() == true && i_Json.KeyIsValid("paid_shop_new_count") == true )
			{
				CShops.m_PaidShopNewCount = i_Json["paid_shop_new_count"].GetInt();
			}
			if( i_Json.IsDictionary() == true && i_Json.KeyIsValid("common_shop_new_count") == true )
			{
				CShops.m_CommonShopNewCount = i_Json["common_shop_new_count"].GetInt();
			}


			return isModeWatch;
		}

		public static STACK_WEBREQ	ReqApiEntry()
		{
			if( m_Instance )
			{
				return m_Instance._ReqApiEntry();
			}
			return null;
		}

		/// <summary>
		/// The entry request uses the URL and key suffix of the server selected by m_ServerNo, and
		/// its response stores the returned url in m_EntryURL.
		/// </summary>
		private STACK_WEBREQ	_ReqApiEntry()
		{
			string					url = m_ServerInfo[m_ServerNo].m_Url;
			string					key = m_ServerInfo[m_ServerNo].m_AuthKeySuffix;

			return AddWebRequestEntry(
				this._ReqponseEntry,
				url, 
				key,
				this.ApiConnectComplete,
				null,
				true
			);
		}

		private void	_ReqponseEntry(JsonNode i_Json)
		{
			m_EntryURL	= CJsonNodeCtr.GetString(i_Json, "url");
		}

		public static void	ReqApiStart(string i_Url, string i_AuthKeySuffix )
		{
			if( m_Instance != null )
			{
				m_Instance._ReqApiStart(i_Url, i_AuthKeySuffix);
			}
		}

		/// <summary>
		/// Order matters: old request data is cleared, the web request is initialised with the new
		/// URL and key, the request coroutine starts, and only then is the connection set up.
		/// </summary>
		private void	_ReqApiStart(string i_Url, string i_AuthKeySuffix )
		{
			ReqApiDataClear();

			m_WebRequest.Init( i_Url, i_AuthKeySuffix );
			SelbeDex.CSystem.CoroutineStart(this, StartApiCoroutine() );

			
			ReqApiConnetSetting();
		}

		public static STACK_WEBREQ ReqApiSignUp()
		{
			if( m_Instance )
			{
				return m_Instance._ReqApiSignUp();
			}
			return null;
		}

		private STACK_WEBREQ	_ReqApiSignUp()
		{
			// Sign-up sends the fixed value "initial_set" in the debug parameter.
			WebParam	param = m_WebRequest.CreateParam("/api/player/signup");

			string userId = ""; // ユーザーID

			// 初回値設定用
			userId = "initial_set";

			param["debug"] = userId;

			

			// Encryption runs after every parameter is in place.
			SetEncryptReqParam( ref param);


			return AddWebRequest(
				this._ReqponseSignUp,
				param,
				this.ApiConnectComplete,
				null,
				true
			);

		}

		private void	_ReqponseSignUp(JsonNode i_Json)
		{
			JsonNode		json = i_Json;
			// A response may wrap its payload in a "compress" string, which is decompressed and
			// parsed before any field is read.
			if (i_Json.KeyIsValid("compress"))
			{
				json = JsonNode.Parse(Decompression(i_Json["compress"].GetString()));
			}

			long	signup_id = CJsonNodeCtr.GetLong(json, "player_short_id");
			// The short ID is saved as its decimal string. m_bSinguped is set last, after the
			// account event is sent.
			_SavePlayerID(signup_id.ToString());
			
			// 初回
			AppsFlyerMng.SendMakeAccount();

			m_bSinguped = true;
		}

		public static STACK_WEBREQ	ReqApiPlayerSets(
			string	i_Name, int i_Sex,
			string i_Message, string i_BirthDay, string i_PaymentBirthDay = "", bool i_bErrDialogBackBtn = false)
		{
			if( m_Instance )
			{
				return m_Instance._ReqApiPlayerSets(i_Name, i_Sex,
						i_Message, i_BirthDay, i_PaymentBirthDay, i_bErrDialogBackBtn);
			}
			return null;
		}

		private STACK_WEBREQ	_ReqApiPlayerSets(
			string	i_Name, int i_Sex, string i_Message, string i_BirthDay, string i_PaymentBirthDay, bool i_bErrDialogBackBtn)
		{
			// Name and message have tags stripped before sending. The name from the response is
			// escaped again with TagEscape, while the message is stored as received.
			string escName = CString.TagEscapeRemove(i_Name);
			string escSnsText = CString.TagEscapeRemove(i_Message);
			//名前.性別
			WebParam	param = m_WebRequest.CreateParam("/api/player/sets");
			param["name"] = escName;
			param["sex_id"] = i_Sex;
			param["message"] = escSnsText;
			param["birthday"] = i_BirthDay;
			param["payment_birthday"] = i_PaymentBirthDay;

			SetEncryptReqParam( ref param);

			// Passes the caller's error-dialog back-button flag along with the request.
			return AddWebRequest(
				i_bErrDialogBackBtn,
				this._ReqponsePlayerCommon,
				param,
				this.ApiConnectComplete,
				null,
				true
			);
		}

		/// <summary>
		/// Overwrites CGameWork.m_PlayerData field by field from the response, unwrapping a
		/// "compress" payload first if one is present.
		/// </summary>
		private void	_ReqponsePlayerCommon(JsonNode i_Json)
		{
			JsonNode		json = i_Json;
			if (i_Json.KeyIsValid("compress"))
			{
				json = JsonNode.Parse(Decompression(i_Json["compress"].GetString()));
			}
			// 結果を取り込み
			CPlayerData	pdata = CGameWork.m_PlayerData;
			pdata.m_PlayerID		= CJsonNodeCtr.GetString(json,"player_id");
			pdata.m_PlayerShortID	= CJsonNodeCtr.GetLong(json,"player_short_id");
			pdata.m_Name			= CJsonNodeCtr.GetString(json,"name");

			pdata.m_Name			= CString.TagEscape(pdata.m_Name);

			pdata.m_Sex				= CJsonNodeCtr.GetInt(json,"sex_id");
			pdata.m_RankExp			= CJsonNodeCtr.GetLong(json,"rank_exp");
			pdata.m_Rank			= CJsonNodeCtr.GetInt(json,"rank");
			pdata.m_RankMax			= CJsonNodeCtr.GetInt(json,"rank_max");
			pdata.m_Ap				= CJsonNodeCtr.GetInt(json,"ap");
			pdata.m_ApMax			= CJsonNodeCtr.GetInt(json,"ap_max");
			pdata.m_ApUseDateTime	= CJsonNodeCtr.GetDateTime(json,"ap_use_datetime");
			pdata.m_ApRecoverTime	= CJsonNodeCtr.GetDateTime(json,"ap_recover_time");
			pdata.m_PartyCost		= CJsonNodeCtr.GetInt(json,"party_cost");
			pdata.m_FriendMax		= CJsonNodeCtr.GetInt(json,"friend_max");
			pdata.m_Message			= CJsonNodeCtr.GetString(json,"message");
			pdata.m_BirthDay		= CJsonNodeCtr.GetDateTime(json,"birthday");
			pdata.m_PaymentBirthDay	= CJsonNodeCtr.GetString(json,"payment_birthday");

			pdata.m_LoginContinuousDays	= CJsonNodeCtr.GetInt(json,"login_continuous_days");
			pdata.m_LoginTotalDays = CJsonNodeCtr.GetInt(json, "login_total_days");
			pdata.m_NextLoginBonusDays	= CJsonNodeCtr.GetInt(json,"next_login_bonus_days");

			pdata.m_FragmentMax		= CJsonNodeCtr.GetInt(json,"fragm_max");
			pdata.m_FragmentOverMax = CJsonNodeCtr.GetInt(json,"fragm_over_max");
			
			pdata.m_PaidStones		= CJsonNodeCtr.GetInt(json,"paid_stones");

			pdata.m_ExtraStones		= CJsonNodeCtr.GetInt(json, "extra_stones");

			pdata.m_GameStones		= CJsonNodeCtr.GetInt(json, "game_stones");

			pdata.m_Coins			= CJsonNodeCtr.GetLong(json,"coins");
			pdata.m_FriendPoints	= CJsonNodeCtr.GetLong(json,"friend_points");

			// characters, fragments and overflows are read by indexer without KeyIsValid checks,
			// then hero fragments and items are applied from the same payload.
			CCharacters.Set(json["characters"]);
			CFragments.Set(json["fragments"]);
			CFragments.SetOverflows(json["overflows"]);
			_ResponseSetHeroFragments(json);
			_ResponseSetAllItems(json);
		}
	}
}
