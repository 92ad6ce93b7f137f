/*
 * Plays the scripted adventure scene through one live MonoBehaviour instance. Static SceneSetting*
 * methods first store mode flags, the end callback and priority in static fields and CGameWork,
 * then add or switch to the "Adv" scene. On waking, the instance opens the archives its mode
 * needs. Start builds a CScriptSeq from the pack and file held in CGameWork, and Update ticks it
 * until its Main sequence ends. The run then fades out, and EndCoroutine runs once to close busts,
 * stop audio and unload assets before routing by CGameWork.m_AdvNextMode. The static flags outlive
 * each run, so every SceneSetting* variant sets all three mode flags afresh.
 */
using DG.Tweening;
using Galvarex;
using Galvarex.Adv;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.MD;
using Galvarex.Network;
using Obdanor.Script.Engine;
using SelbeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Adv
{
	public class CAdv : MonoBehaviour
	{
		public CAdv()
		{
		}

		/// <summary>
		/// True when Adv replaced the current mode instead of being stacked on it; Awake copies it
		/// from the static m_bSceneAdd.
		/// </summary>
		public bool m_bModeScene
		{
			get;
			set;
		}

		/// <summary>
		/// Prepares a full run: clearing the voice, joining and enhance flags makes IsSimpleAdv
		/// false, and HDR is re-enabled. Start reads CGameWork.m_AdvScriptPack and
		/// m_AdvScriptFileName, which this method does not set, so callers must assign them
		/// beforehand.
		/// </summary>
		public static void SceneSetting(int i_Priority, bool i_bSceneAdd, Action i_AdvEndCallBack = null)
		{
			m_bCharaVoicePlay = false;
			m_bCharaJoiningPlay = false;
			m_IsEnhanceAdv = false;
			m_bCameraHDR = true;
			m_AdvEndCallBack = i_AdvEndCallBack;
			CGameWork.m_AdvPriority = i_Priority;
			if (i_bSceneAdd)
			{
				CScene.AddTask("Adv", null, false);
			}
			else
			{
				CScene.SetMode("Adv", null, false);
			}
			m_bSceneAdd = i_bSceneAdd;
		}

		public static bool IsPlaying()
		{
			return CScene.IsExist("Adv");
		}

		/// <summary>
		/// A run is simple when any of the three light modes is set; simple runs skip the tutorial,
		/// effects and camera archives and the SE_Btl_Mem memory set.
		/// </summary>
		public static bool IsSimpleAdv()
		{
			return m_bCharaVoicePlay || m_bCharaJoiningPlay || m_IsEnhanceAdv;
		}

		/// <summary>
		/// Keeps one live instance: a second component destroys itself before touching any shared
		/// state.
		/// </summary>
		private void Awake()
		{
			if (m_Instance != null)
			{
				Destroy(this);
				return;
			}
			m_Instance = this;
			// The script archive is opened in every mode; the other three only for full runs.
			if (!CAssetBundleMgr.IsOpen("adv_script.arc"))
			{
				CAdvAssetBundle.OpenOtherArc("adv_script.arc");
			}
			if (!IsSimpleAdv())
			{
				if (!CAssetBundleMgr.IsOpen("adv_tutorial.arc"))
				{
					CAdvAssetBundle.OpenOtherArc("adv_tutorial.arc");
				}
				if (!CAssetBundleMgr.IsOpen("adv_effects.arc"))
				{
					CAdvAssetBundle.OpenOtherArc("adv_effects.arc");
				}
				if (!CAssetBundleMgr.IsOpen("camera.arc"))
				{
					CAdvAssetBundle.OpenOtherArc("camera.arc");
				}
			}
			m_bModeScene = !m_bSceneAdd;
			if (!IsSimpleAdv())
			{
				m_AdvSprite.SetActive(true);
				m_Canvas.gameObject.SetActive(true);
				m_SpriteCamera.allowHDR = true;
				if (CSound.IsFileExistSeMemory("SE_Btl_Mem"))
				{
					CSound.LoadSeMemory("SE_Btl_Mem", false);
					return;
				}
			}
			else
			{
				// Voice-only runs leave the sprite layer and canvas untouched; joining and
				// enhancement runs show them.
				if (m_bCharaJoiningPlay || m_IsEnhanceAdv)
				{
					m_AdvSprite.SetActive(true);
					m_Canvas.gameObject.SetActive(true);
				}
			}
		}

		private void OnDestroy()
		{
			CAdvAssetBundle.Close();
			if (m_Instance == this)
			{
				m_Instance = null;
			}
		}

		private void Start()
		{
			// The fade canvas sits 300 above the Adv canvas priority, e.g. priority 100 gives 400.
			CCanvasOrder.SetPriority(m_Canvas, CGameWork.m_AdvPriority);
			CCanvasOrder.SetPriority(m_FadeCanvas, (CCanvasOrder.EPriority)(CGameWork.m_AdvPriority + 300));
			m_ScriptSeq = new CScriptSeq(base.gameObject, CGameWork.m_AdvScriptPack, CGameWork.m_AdvScriptFileName, 256);
			if (m_bCharaVoicePlay)
			{
				// Voice runs hand the category name to the script as string slot 0. Voice and
				// joining runs set m_NoEndProcess, which skips the fade-out and the audio, menu
				// and movie teardown in EndCoroutine.
				m_ScriptSeq.m_Str.Set(0, m_VoiceCategory.ToString());
				_NoEndProcess();
			}
			else
			{
				if (m_bCharaJoiningPlay)
				{
					_NoEndProcess();
				}
			}
			if (!m_bCameraHDR || m_bCharaJoiningPlay)
			{
				_EnableCameraHDR(false);
			}
			// Only a replacing scene fades in here; stacked runs rely on their SceneSetting* call,
			// e.g. SceneSettingCharaJoining starts a 0.5 s fade-in itself.
			if (!m_bSceneAdd)
			{
				CFade.FadeIn(Color.black, 0f);
			}
			m_endCoroutine = null;
			m_Seq = CAdv.ESeq.Play;
		}

		/// <summary>
		/// State machine: Play ticks the script until it leaves the Main sequence type, FadeOut
		/// waits for CFade.IsEnd and calls _SetEnd, and Ending does nothing here because
		/// EndCoroutine takes over.
		/// </summary>
		private void Update()
		{
			ESeq seq = m_Seq;
			if (seq == CAdv.ESeq.Play)
			{
				if (m_ScriptSeq != null)
				{
					m_ScriptSeq.Tick();
					if (!m_ScriptSeq.IsSeq(CScriptSeq.ESeqType.Main))
					{
						// With m_NoEndProcess no fade is started, but the FadeOut state still
						// waits on CFade.IsEnd.
						if (!m_NoEndProcess)
						{
							CFade.FadeOut(Color.black, 0.5f);
						}
						m_Seq = CAdv.ESeq.FadeOut;
					}
				}
				else
				{
					// With no script sequence the run fades out and ends at once.
					CFade.FadeOut(Color.black, 0.5f);
					m_Seq = CAdv.ESeq.FadeOut;
				}
			}
			else
			{
				if (seq != ESeq.FadeOut)
				{
					return;
				}
				else
				{
					if (CFade.IsEnd())
					{
					    _SetEnd(0);
					}
					return;
				}
			}
		}

		public static void SetEnd(int i_BustFadeTime = 0)
		{
			// Ignored when no Adv instance is alive.
			if (m_Instance != null)
			{
				m_Instance._SetEnd(i_BustFadeTime);
			}
		}

		/// <summary>
		/// After the first call, m_Seq is Ending and m_endCoroutine is set, so later calls return
		/// at once; the first caller's bust fade time is the one used. Start clears m_endCoroutine
		/// for a new instance.
		/// </summary>
		private void _SetEnd(int i_BustFadeTime = 0)
		{
			if (m_Seq == CAdv.ESeq.Ending && m_endCoroutine != null)
			{
				return;
			}
			m_BustFadeTime = i_BustFadeTime;
			if (m_endCoroutine == null)
			{
				m_endCoroutine = EndCoroutine();
				base.StartCoroutine(m_endCoroutine);
			}
			m_Seq = CAdv.ESeq.Ending;
		}

		private IEnumerator EndCoroutine()
		{
			// The fade time is counted in sixtieths of a second for the wait, e.g. 30 waits 0.5 s;
			// zero closes the busts with no wait.
			if (m_BustFadeTime != 0)
			{
				CAdvBustMgr.Close(-1, m_BustFadeTime);
				yield return new WaitForSeconds((float)m_BustFadeTime / 60f);
			}
			else
			{
				CAdvBustMgr.Close(-1, 0);
			}
			// This stops all BGM and SE and closes the menu, dialog and movie, so it is skipped
			// for voice and joining runs and whenever NoEndProcess was called.
			if (!m_NoEndProcess)
			{
				CSound.SetVolumeBGM(0, 1f, 0);
				CSound.StopBGM(0);
				CSound.AllStopSE();
				CAdvMenu.SetFastModeEnd();
				CAdvMenu.DialogClose();
				CAdvMovie.Exit();
			}
			CAdvVoice.Stop();
			// SE_Btl_Mem is only loaded by Awake for full runs, so only they unload it.
			if (!IsSimpleAdv())
			{
				CSound.SeUnload("SE_Btl_Mem");
			}
			// Unused assets are released, then half a second passes before the next scene is
			// chosen.
			Resources.UnloadUnusedAssets();
			yield return new WaitForSeconds(0.5f);
			// Routes by CGameWork.m_AdvNextMode: Battle, BtlResult, Library, Home, Remove and
			// RemoveShort each have a branch, and any other value leaves the Adv scene in place.
			if (CGameWork.m_AdvNextMode != CGameWork.EAdvNextMode.Battle)
			{
				if (CGameWork.m_AdvNextMode != CGameWork.EAdvNextMode.BtlResult)
				{
					if (CGameWork.m_AdvNextMode != CGameWork.EAdvNextMode.Library)
					{
						if (CGameWork.m_AdvNextMode != CGameWork.EAdvNextMode.Home)
						{
							if (CGameWork.m_AdvNextMode != CGameWork.EAdvNextMode.Remove)
							{
								// Remove and RemoveShort both call the end callback before
								// deleting the scene, so the callback still sees Adv alive.
								if (CGameWork.m_AdvNextMode == CGameWork.EAdvNextMode.RemoveShort)
								{
									if (m_AdvEndCallBack != null)
									{
										m_AdvEndCallBack();
									}
									CScene.Del("Adv");
								}
							}
							else
							{
								if (m_AdvEndCallBack != null)
								{
									m_AdvEndCallBack();
								}
								CScene.Del("Adv");
							}
						}
						else
						{
							// Home switches the whole mode instead of deleting Adv.
							CScene.SetMode("Home", null, false);
						}
					}
					else
					{
						// Library deletes Adv only when it was stacked, then returns control
						// through CLibrary.OnReturn.
						if (m_bSceneAdd)
						{
							CScene.Del("Adv");
						}
						CLibrary.OnReturn();
					}
				}
				else
				{
					// Matches this run's script file against the three after-battle tutorial
					// entries. The first uncleared match is registered, waiting for any request in
					// flight before and after. A network error ends the coroutine with no scene
					// change; otherwise break stops after one registration.
					foreach (string text in new string[]
					{
						"tutorial_battle01_adv_after",
						"tutorial_battle_adv_after",
						"tutorial_battle02_adv_after"
					})
					{
						DTutorialProgressData tutorial_progress = DTutorialProgress.GetData(text);
						if (tutorial_progress != null && tutorial_progress.m_sAdv + ".bin" == CGameWork.m_AdvScriptFileName)
						{
							if (!CGameWork.IsTutorialClear(tutorial_progress.m_sID))
							{
								yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
								CNetworkRequest.ReqApiTutorialRegister(tutorial_progress.m_sID);
								yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
								if (CNetworkRequest.isStatusError)
								{
									yield break;
								}
								break;
							}
						}
					}
					// When tutorial_battle02_adv_after is clear but tutorial_dl_start is not,
					// continue data is dropped, the download step is registered, and the download
					// start result decides: OK goes to Download, CANCEL to Title, anything else to
					// the after-result scene.
					if (!CGameWork.IsTutorialClear("tutorial_dl_start") && CGameWork.IsTutorialClear("tutorial_battle02_adv_after"))
					{
						CGameWork.RemoveContinueData(false);
						yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
						CNetworkRequest.ReqApiTutorialRegister("tutorial_dl_start");
						yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
						yield return DL.CDownloadData.DownloadStartSeqCoroutine(true, true);
						if (DL.CDownloadData.m_StartSeqResult == DL.CDownloadData.StartSeqResult.OK)
						{
							CScene.SetMode("Download", null, false);
						}
						else
						{
							if (DL.CDownloadData.m_StartSeqResult == DL.CDownloadData.StartSeqResult.CANCEL)
							{
								CScene.SetMode("Title", null, false);
							}
							else
							{
								yield return CAdvAfterResult.SceneSettingCoroutine();
							}
						}
					}
					else
					{
						yield return CAdvAfterResult.SceneSettingCoroutine();
					}
				}
			}
			else
			{
				// A Battle scene already present underneath only needs Adv removed; otherwise the
				// before-battle entries are registered the same way and the mode becomes Battle.
				if (CScene.IsExist("Battle"))
				{
					CScene.Del("Adv");
				}
				else
				{
					foreach (string text2 in new string[]
					{
						"tutorial_battle01_adv_before",
						"tutorial_battle_adv_before",
						"tutorial_battle02_adv_before"
					})
					{
						DTutorialProgressData tutorial_progress = DTutorialProgress.GetData(text2);
						if (tutorial_progress != null && tutorial_progress.m_sAdv + ".bin" == CGameWork.m_AdvScriptFileName)
						{
							if (!CGameWork.IsTutorialClear(tutorial_progress.m_sID))
							{
								yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
								CNetworkRequest.ReqApiTutorialRegister(tutorial_progress.m_sID);
								yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
								if (CNetworkRequest.isStatusError)
								{
									yield break;
								}
								break;
							}
						}
					}
					CScene.SetMode("Battle", null, false);
				}
			}
			yield break;
		}

		public static bool IsAddScene()
		{
			// Reads the static m_bSceneAdd through the live instance.
			return m_Instance._IsAddScene();
		}

		private bool _IsAddScene()
		{
			return m_bSceneAdd;
		}

		public static void NoEndProcess()
		{
			if (m_Instance != null)
			{
				m_Instance._NoEndProcess();
			}
		}

		private void _NoEndProcess()
		{
			m_NoEndProcess = true;
		}

		public static void ResourceLoadCount()
		{
			if (m_Instance != null)
			{
				m_Instance._ResourceLoadCount();
			}
		}

		/// <summary>
		/// Counts resource loads and unloads unused assets once the count passes m_MaxLoadCount:
		/// with 20, calls 1 to 20 only count, the 21st unloads and resets to 0.
		/// </summary>
		private void _ResourceLoadCount()
		{
			int loadCount = m_LoadCount;
			m_LoadCount = loadCount + 1;
			if (m_LoadCount > m_MaxLoadCount)
			{
				Resources.UnloadUnusedAssets();
				m_LoadCount = 0;
			}
		}

		/// <summary>
		/// Joining run for one character. A scene still loading asynchronously makes this call a
		/// no-op; a finished one is deleted first. The character's debut adv ID gives pack and
		/// file. A missing character, pack or file returns before the scene is added, though flags
		/// and callback are already set by then.
		/// </summary>
		public static void SceneSettingCharaJoining(int i_Priority, string i_CharaID, Action i_AdvEndCallBack = null)
		{
			if (CScene.IsExist("Adv"))
			{
				if (CScene.IsAysncLoading("Adv"))
				{
					return;
				}
				CScene.Del("Adv");
			}
			CGameVoice.StopAll();
			m_bCharaVoicePlay = false;
			m_bCharaJoiningPlay = true;
			m_IsEnhanceAdv = false;
			m_bCameraHDR = false;
			CGameWork.m_AdvPriority = i_Priority;
			m_JoiningCharaID = i_CharaID;
			m_AdvEndCallBack = i_AdvEndCallBack;
			DCharacterData data = DCharacter.GetData(i_CharaID);
			if (data == null)
			{
				return;
			}
			string advPackName = CGameWork.GetAdvPackName(data.m_sDebAdvID);
			string advFileName = CGameWork.GetAdvFileName(data.m_sDebAdvID);
			int num = CAssetBundleMgr.Open("adv_chara.arc", false, false, null);
			CGameWork.m_AdvScriptPack = new CPack(advPackName, UtDefine.EAssetBundleType.AdvScript);
			if (CGameWork.m_AdvScriptPack == null)
			{
				return;
			}
			CGameWork.m_AdvScriptFileName = advFileName;
			if (!CGameWork.m_AdvScriptPack.IsFileExist(CGameWork.m_AdvScriptFileName))
			{
				return;
			}
			CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.RemoveShort;
			// The adv_chara.arc handle is closed once the script file is confirmed.
			CAssetBundleMgr.Close(num, false, false, false);
			// With m_isDebugMode the scene is not added; only static state and CGameWork change.
			if (!m_isDebugMode)
			{
				CScene.AddTask("Adv", null, true);
			}
			CFade.FadeIn(Color.black, 0.5f);
			m_bSceneAdd = true;
		}

		/// <summary>
		/// Resolves the character's voice pack IDs and forwards its ID and panel.
		/// </summary>
		public static void SceneSettingCharaPlay(int i_Priority, CCharacters.CParameter i_Character, CGameVoice.Category i_Category, List<ValueTuple<string, string, bool>> i_ConditionData, Action i_AdvEndCallBack = null)
		{
			List<string> voicePackID = CGameVoice.GetVoicePackID(i_Character);
			SceneSettingCharaPlay(i_Priority, i_Character.m_strID, i_Character.m_CharacterPanel, voicePackID, i_Category, i_ConditionData, i_AdvEndCallBack);
		}

		/// <summary>
		/// Voice run: the first voice pack ID plus ".bin" names the script, looked up in
		/// chara.bytes, then tutorial.bytes; i_VoicePackID needs at least one entry. Unlike the
		/// joining and enhancement variants, no fade-in is started here.
		/// </summary>
		public static void SceneSettingCharaPlay(int i_Priority, string i_CharaID, int i_CharaPanel, List<string> i_VoicePackID, CGameVoice.Category i_Category, List<ValueTuple<string, string, bool>> i_ConditionData, Action i_AdvEndCallBack = null)
		{
			if (CScene.IsExist("Adv"))
			{
				if (CScene.IsAysncLoading("Adv"))
				{
					return;
				}
				CScene.Del("Adv");
			}
			CAdvVoice.Stop();
			CGameVoice.StopAll();
			m_bCharaVoicePlay = true;
			m_bCharaJoiningPlay = false;
			m_IsEnhanceAdv = false;
			CGameWork.m_AdvPriority = i_Priority;
			m_VoiceCategory = i_Category;
			m_ConditionData = i_ConditionData;
			m_bVoiceCharaID = i_CharaID;
			m_bVoiceCharaPanel = i_CharaPanel;
			m_bVoicePackID = i_VoicePackID;
			m_AdvEndCallBack = i_AdvEndCallBack;
			int num = CAssetBundleMgr.Open("adv_chara.arc", false, false, null);
			CGameWork.m_AdvScriptPack = new CPack("chara.bytes", UtDefine.EAssetBundleType.AdvScript);
			if (CGameWork.m_AdvScriptPack == null)
			{
				return;
			}
			CGameWork.m_AdvScriptFileName = m_bVoicePackID[0] + ".bin";
			if (!CGameWork.m_AdvScriptPack.IsFileExist(CGameWork.m_AdvScriptFileName))
			{
				CGameWork.m_AdvScriptPack = new CPack("tutorial.bytes", UtDefine.EAssetBundleType.AdvScript);
			}
			if (!CGameWork.m_AdvScriptPack.IsFileExist(CGameWork.m_AdvScriptFileName))
			{
				return;
			}
			CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.RemoveShort;
			CAssetBundleMgr.Close(num, false, false, false);
			if (!m_isDebugMode)
			{
				CScene.AddTask("Adv", null, true);
			}
			m_bSceneAdd = true;
		}

		/// <summary>
		/// Stops the voice, sets the character face for the stored category and ends with no bust
		/// fade.
		/// </summary>
		public static void CharaStop()
		{
			CAdvVoice.Stop();
			CGameVoice.SetCharaFace(m_VoiceCategory, 1);
			SetEnd(0);
		}

		/// <summary>
		/// Always switches the mode to Adv. For the enhancement pack it also sets the enhance flag
		/// and IDs, with a default voice ID when none is given; m_bSceneAdd ends true either way.
		/// </summary>
		public static void SceneSettingDebug(int i_Priority, string i_Category = "", string i_CharaId = "", string i_VoiceId = "")
		{
			m_bCharaVoicePlay = false;
			m_bCharaJoiningPlay = false;
			m_IsEnhanceAdv = false;
			m_bCameraHDR = true;
			m_AdvEndCallBack = null;
			if (i_Category == "enhancement.bytes")
			{
				m_bSceneAdd = true;
				string text = i_VoiceId;
				if (text == "")
				{
					text = "_rfc01_001";
				}
				m_IsEnhanceAdv = true;
				m_EnhanceCharaID = i_CharaId;
				m_EnhanceVoiceID = text;
			}
			CGameWork.m_AdvPriority = i_Priority;
			CScene.SetMode("Adv", null, false);
			m_bSceneAdd = true;
		}

		/// <summary>
		/// One frame of debug controls: the Left Shift speed-up, then the Escape skip.
		/// </summary>
		private void AdvDebugUpdate()
		{
			_ShiftTimeScale();
			_ScriptSkip();
		}

		public static void TimeScale(float scale)
		{
			if (m_Instance != null)
			{
				m_Instance._TimeScale(scale);
			}
		}

		/// <summary>
		/// Time.timeScale is global, so this speeds or slows all Unity time, not only this scene.
		/// </summary>
		private void _TimeScale(float scale)
		{
			CAdvMenu.SetFastModeEnd();
			Time.timeScale = scale;
		}

		public static void EnableScriptTester()
		{
			if (m_Instance != null)
			{
				m_Instance._EnableScriptTester();
			}
		}

		/// <summary>
		/// Loads the tester prefab under this object asynchronously and sets the static debug flag,
		/// which stops later joining, voice and enhancement setups from adding the scene.
		/// </summary>
		private void _EnableScriptTester()
		{
			CResource.LoadPrefabTransAsync("Adv_ScriptTester.prefab", "Adv_ScriptTester", base.transform, UtDefine.EAssetBundleType.UI_Adv);
			m_isDebugMode = true;
		}

		public static void ScriptReload(string file = "")
		{
			if (m_Instance != null)
			{
				m_Instance._ScriptReload(file);
			}
		}

		/// <summary>
		/// With no file the script is re-read from the current pack; with a file that name becomes
		/// the new pack while the script file name is kept. The voice-slot and no-end setup from
		/// Start is then repeated.
		/// </summary>
		private void _ScriptReload(string file = "")
		{
			if (file == "")
			{
				m_ScriptSeq = new CScriptSeq(base.gameObject, CGameWork.m_AdvScriptPack, CGameWork.m_AdvScriptFileName, 256);
			}
			else
			{
				CGameWork.m_AdvScriptPack = new CPack(file, UtDefine.EAssetBundleType.AdvScript);
			}
			m_ScriptSeq = new CScriptSeq(base.gameObject, CGameWork.m_AdvScriptPack, CGameWork.m_AdvScriptFileName, 256);
			if (m_bCharaVoicePlay)
			{
				m_ScriptSeq.m_Str.Set(0, m_VoiceCategory.ToString());
				_NoEndProcess();
			}
			else
			{
				if (m_bCharaJoiningPlay)
				{
					_NoEndProcess();
				}
			}
		}

		/// <summary>
		/// Pressing Left Shift turns on auto mode and 5x speed once per press; releasing restores
		/// 1x and ends auto mode even if it was on before the press.
		/// </summary>
		private void _ShiftTimeScale()
		{
			if (Input.GetKey(KeyCode.LeftShift))
			{
				if (!m_isShiftMode)
				{
					if (!CAdvMenu.IsAutoMode())
					{
						CAdvMenu.SetAutoMode();
					}
					Time.timeScale = 5f;
					m_isShiftMode = true;
				}
				return;
			}
			if (m_isShiftMode)
			{
				Time.timeScale = 1f;
				m_isShiftMode = false;
				if (CAdvMenu.IsAutoMode())
				{
					CAdvMenu.SetAutoModeEnd();
				}
			}
		}

		public static bool IsShiftMode()
		{
			return !(m_Instance == null) && m_Instance._IsShiftMode();
		}

		private bool _IsShiftMode()
		{
			return m_isShiftMode;
		}

		private void _ScriptSkip()
		{
			// Holding Escape repeats the call every frame, which _SetEnd ignores after the first.
			if (!Input.GetKey(KeyCode.Escape))
			{
				return;
			}
			_SetEnd(0);
		}

		/// <summary>
		/// Enhancement run: the script is the character ID plus ".bin" in enhancement.bytes from
		/// adv_script.arc; the voice pack list holds only that ID and the condition list is empty.
		/// </summary>
		public static void SceneSettingCharaEnhance(int i_Priority, CCharacters.CParameter i_Character, CGameVoice.Category i_Category, Action i_AdvEndCallBack = null, int i_MultipleNumber = 0)
		{
			if (CScene.IsExist("Adv"))
			{
				if (CScene.IsAysncLoading("Adv"))
				{
					return;
				}
				CScene.Del("Adv");
			}
			CGameVoice.StopAll();
			m_bCharaVoicePlay = false;
			m_bCharaJoiningPlay = false;
			m_IsEnhanceAdv = true;
			m_bCameraHDR = false;
			CGameWork.m_AdvPriority = i_Priority;
			m_Parameter = i_Character;
			m_EnhanceCharaID = i_Character.m_strID;
			m_bVoicePackID = new List<string>
			{
				m_EnhanceCharaID
			};
			m_VoiceCategory = i_Category;
			m_ConditionData = new List<ValueTuple<string, string, bool>>();
			m_AdvEndCallBack = i_AdvEndCallBack;
			string text = m_EnhanceCharaID + ".bin";
			int num = CAssetBundleMgr.Open("adv_script.arc", false, false, null);
			CGameWork.m_AdvScriptPack = new CPack("enhancement.bytes", UtDefine.EAssetBundleType.AdvScript);
			if (CGameWork.m_AdvScriptPack == null)
			{
				return;
			}
			CGameWork.m_AdvScriptFileName = (text ?? "");
			if (!CGameWork.m_AdvScriptPack.IsFileExist(CGameWork.m_AdvScriptFileName))
			{
				return;
			}
			CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.RemoveShort;
			CAssetBundleMgr.Close(num, false, false, false);
			// Stored before EnhanceSelection, which reads it.
			if (i_MultipleNumber != 0)
			{
				m_EnhanceMultipleNumber = i_MultipleNumber;
			}
			else
			{
				m_EnhanceMultipleNumber = 0;
			}
			EnhanceSelection(i_Character, i_Category);
			CGameVoice.Category category = i_Category;
			// m_EnhanceAdvEnd starts true for level up, skill level up and ex rebuild and false
			// otherwise; SetEnhanceAdvEnd can set it true later.
			if (category != CGameVoice.Category.chara_level_up && category != CGameVoice.Category.skill_level_up && category != CGameVoice.Category.ex_rebuild)
			{
				m_EnhanceAdvEnd = false;
			}
			else
			{
				m_EnhanceAdvEnd = true;
			}
			// The bust phase is the panel plus one, e.g. panel 0 gives phase 1, so GetEnhanceBust
			// returns the character ID followed by "_a01".
			m_EnhanceCharaRebuildPhase = i_Character.m_CharacterPanel + 1;
			if (!m_isDebugMode)
			{
				CScene.AddTask("Adv", null, true);
			}
			CFade.FadeIn(Color.black, 0.5f);
			m_bSceneAdd = true;
		}

		/// <summary>
		/// Picks the voice suffix for the category. Random.Range(0, 2) on ints returns 0 or 1, so
		/// level up picks one of two. Rebuild appends the character's value to a fixed prefix, e.g.
		/// m_Rebuild 3 gives "_rfc04_003". Unlisted categories get an empty ID.
		/// </summary>
		private static void EnhanceSelection(CCharacters.CParameter i_Character, CGameVoice.Category i_Category)
		{
			switch (i_Category)
			{
			case CGameVoice.Category.chara_level_up:
				m_EnhanceVoiceID = ((UnityEngine.Random.Range(0, 2) == 0) ? "_rfc01_001" : "_rfc01_002");
				return;
			case CGameVoice.Category.chara_level_max:
				m_EnhanceVoiceID = "_rfc02_001";
				return;
			case CGameVoice.Category.skill_level_up:
				if (m_EnhanceMultipleNumber == 1)
				{
					m_EnhanceVoiceID = "_rfc03_002";
					return;
				}
				m_EnhanceVoiceID = "_rfc03_001";
				return;
			case CGameVoice.Category.rebuild:
			case CGameVoice.Category.heroine_rebuild_at_result:
				m_EnhanceVoiceID = "_rfc04_00" + i_Character.m_Rebuild;
				return;
			case CGameVoice.Category.ex_rebuild:
				m_EnhanceVoiceID = "_rfc05_001";
				return;
			case CGameVoice.Category.intimacy:
				// Below 10 the intimacy value is appended, exactly 10 uses a fixed suffix, and
				// above 10 the ID is empty.
				if (m_EnhanceMultipleNumber < 10)
				{
					m_EnhanceVoiceID = "_rfc06_00" + i_Character.m_Intimacy;
					return;
				}
				if (m_EnhanceMultipleNumber == 10)
				{
					m_EnhanceVoiceID = "_rfc06_010";
					return;
				}
				m_EnhanceVoiceID = "";
				return;
			}
			m_EnhanceVoiceID = "";
		}

		public static void SetEnhanceAdvEnd()
		{
			m_EnhanceAdvEnd = true;
		}

		public static bool IsEnhanceAdvEnd()
		{
			return m_EnhanceAdvEnd;
		}

		public static string GetEnhanceBust()
		{
			return m_EnhanceCharaID + "_a0" + m_EnhanceCharaRebuildPhase;
		}

		/// <summary>
		/// Unlike the other setups, an existing Adv scene is deleted even while loading. A missing
		/// tutorial entry returns before any pack is set; otherwise next mode Remove deletes the
		/// scene at the end.
		/// </summary>
		public static void SceneSettingTutorial(int i_Priority, string i_TutorailID)
		{
			if (CScene.IsExist("Adv"))
			{
				CScene.Del("Adv");
			}
			m_bCharaVoicePlay = false;
			m_bCharaJoiningPlay = false;
			m_IsEnhanceAdv = false;
			m_bCameraHDR = false;
			DTutorialData data = DTutorial.GetData(i_TutorailID);
			if (data == null)
			{
				return;
			}
			CGameWork.m_AdvPriority = i_Priority;
			int num = CAssetBundleMgr.Open("adv_tutorial.arc", false, false, null);
			CGameWork.m_AdvScriptPack = new CPack("tutorial.bytes", UtDefine.EAssetBundleType.AdvScript);
			CGameWork.m_AdvScriptFileName = data.m_sAdvFile + ".bin";
			CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.Remove;
			CAssetBundleMgr.Close(num, false, false, false);
			CScene.AddTask("Adv", null, true);
			m_bSceneAdd = true;
		}

		public static void EnableCameraHDR(bool _flag)
		{
			m_Instance._EnableCameraHDR(_flag);
		}

		private void _EnableCameraHDR(bool _flag)
		{
			m_SpriteCamera.allowHDR = _flag;
		}

		private const string SCENE_NAME = "Adv";

		private CScriptSeq m_ScriptSeq;

		[SerializeField]
		private Canvas m_Canvas;

		[SerializeField]
		private Canvas m_FadeCanvas;

		[SerializeField]
		private GameObject m_MapObj;

		[SerializeField]
		private Camera m_AdvCamera;

		[SerializeField]
		private Camera m_SpriteCamera;

		[SerializeField]
		private GameObject m_AdvSprite;

		/// <summary>
		/// Starts at Play, the enum default, and Start sets it to Play again.
		/// </summary>
		private CAdv.ESeq m_Seq;

		/// <summary>
		/// Set per instance by _NoEndProcess and not cleared in this class.
		/// </summary>
		private bool m_NoEndProcess;

		/// <summary>
		/// Static, so it carries over between runs until a setup call replaces it; EndCoroutine
		/// calls it only for Remove and RemoveShort.
		/// </summary>
		public static Action m_AdvEndCallBack;

		private int m_BustFadeTime;

		private static CAdv m_Instance = null;

		private int m_LoadCount;

		private readonly int m_MaxLoadCount = 20;

		/// <summary>
		/// Static so the setup call's choice reaches Awake, Start and EndCoroutine of the next
		/// instance.
		/// </summary>
		private static bool m_bSceneAdd = false;

		/// <summary>
		/// Non-null once EndCoroutine has started; together with m_Seq it keeps _SetEnd from
		/// starting it twice.
		/// </summary>
		private IEnumerator m_endCoroutine;

		public static string m_JoiningCharaID;

		public static string m_bVoiceCharaID;

		public static int m_bVoiceCharaPanel;

		public static List<string> m_bVoicePackID;

		public static CGameVoice.Category m_VoiceCategory;

		public static List<ValueTuple<string, string, bool>> m_ConditionData;

		public static bool m_isDebugMode;

		private bool m_isShiftMode;

		public static bool m_bCharaJoiningPlay = false;

		public static bool m_bCharaVoicePlay = false;

		private static bool m_bCameraHDR = true;

		public static bool m_IsEnhanceAdv;

		public static CCharacters.CParameter m_Parameter;

		public static string m_EnhanceCharaID;

		public static string m_EnhanceVoiceID;

		public static int m_EnhanceMultipleNumber = 0;

		/// <summary>
		/// Starts true; enhancement setups reset it according to the category.
		/// </summary>
		public static bool m_EnhanceAdvEnd = true;

		public static int m_EnhanceCharaRebuildPhase = 1;

		private enum ESeq
		{
			Play,
			FadeOut,
			Ending
		}
	}
}
