/*
 * Runs a full-screen viewer for character or fragment illustrations, with pinch zoom, drag panning
 * and cycling between images. A SceneSetting method stores the request in static fields and queues
 * the scene. Start copies that request, loads the viewer prefabs, builds m_ImageInfo with one
 * entry and sprite per distinct image, closes the bundles it opened, registers buttons and calls
 * SetIllust. SetIllust shows the entry at m_DrawIndex with a fresh CRectOperation; Update applies
 * its movement in Full mode, and the buttons toggle the screen type or step the index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SelbeDex;
using Obdanor.Feature;


namespace Galvarex.Home
{
	/// <summary>
	/// イラスト画像拡大画面
	/// </summary>
	public class CHomeIllust : Galvarex.Game.CAssetBundleCollectorMonoBehaviour
	{
		public enum EType
		{
			Chara,                      // キャラ
			Fragment,                   // フラグメント
		}

		public enum EDrawType
		{
			All,
			Gift,
			Fragment
		}
		
		public enum EScreen
		{
			Full,
			Switch
		}

		/// <summary>
		/// One displayable image: its draw type, image ID and rebuild level, the object that shows
		/// it, and the anchored position and scale it had when found, which SetIllust restores each
		/// time the image is shown.
		/// </summary>
		private class CImageInfo
		{
			public EDrawType		m_DrawType;
			public string			m_ImageID;
			public int				m_RebuildLv;
			public Transform		m_Trans;
			public RectTransform	m_RectTrans;
			public Image			m_Image;
			public Vector2			m_InitAncPos;
			public Vector2			m_InitScale;
		}

		private const float		SCALE_MIN		= 1.0f;
		private const float		SCALE_MAX		= 1.5f;

		private const string	BackBtnKey = "BackBtnKey";
		private const string	ScreenFilterBtnKey = "ScreenFilterBtnKey";
		private const string	SwipeLeftBtnKey = "SwipeLeftBtnKey";
		private const string	SwipeRightBtnKey = "SwipeRightBtnKey";

		[SerializeField]
		private Transform			m_Canvas;

		private RectTransform		m_CanvasRT;

		[SerializeField]
		private CSafeArea			m_SafeArea;

		private Transform			m_IllustTrans;
		private Transform			m_ImageTrans;

		private CRectOperation		m_RectOpe;
		private float				m_StartImgScale;
		private Vector2				m_StartPos;

		private List<CImageInfo>	m_ImageInfo = new List<CImageInfo>();

		/// <summary>
		/// Index into m_ImageInfo of the visible image; the swipe buttons wrap it within
		/// 0..Count-1.
		/// </summary>
		private int					m_DrawIndex;
		private EType				m_DataType;
		private string				m_DataID;
		private int					m_RebuildLv;
		private Galvarex.Game.CCharacters.CParameter	m_CharaParam;
		/// <summary>
		/// Never assigned in Start, so it begins at the enum default Full; until the first filter
		/// tap SetScreen has not run, and the back button, swipe cursor and pinch icon keep their
		/// prefab states.
		/// </summary>
		private EScreen				m_ScreenType;

		private GameObject			m_BackBtnObj;
		private GameObject			m_SwipeObj;
		private GameObject			m_PinchIconObj;
		
		private Obdanor.Feature.CButtonCtr	m_BtnCtr = new Obdanor.Feature.CButtonCtr();

		//------------------------------------------------------------------------------
		// [Public]
		//------------------------------------------------------------------------------

		private static EType						m_NewType;
		/// <summary>
		/// Written by the SceneSetting methods and copied in Start, so a setting call has to come
		/// before the queued scene starts.
		/// </summary>
		private static string					m_NewID;
		private static Galvarex.Game.CCharacters.CParameter		m_NewCharaParam;
		private static int						m_NewRebuildLv;

		public static void SceneSettingChara(Galvarex.Game.CCharacters.CParameter i_CharaParam)
		{
			m_NewType       = EType.Chara;
			m_NewID         = "";
			m_NewCharaParam = i_CharaParam;
			// The ID stays empty because Start takes it from the parameter instead.
			m_NewRebuildLv  = i_CharaParam.m_Rebuild;
			CScene.AddTask("HomeIllustTask");
		}

		public static void SceneSettingChara(string i_ChrID, int i_RebuildLv)
		{
			m_NewType       = EType.Chara;
			m_NewID         = i_ChrID;
			m_NewCharaParam = null;
			m_NewRebuildLv  = i_RebuildLv;
			CScene.AddTask("HomeIllustTask");
		}

		public static void SceneSettingFragment(string i_FrgID)
		{
			// Leaves m_NewRebuildLv as it was; only the chara path in Start reads it.
			m_NewType       = EType.Fragment;
			m_NewID         = i_FrgID;
			m_NewCharaParam = null;
			CScene.AddTask("HomeIllustTask");
		}
		
		//------------------------------------------------------------------------------

		void Start()
		{
			UnityEngine.Transform l_Trans = null;
			string		l_AssetBundleName				= null;

			// 画像の拡大更新
			Galvarex.Game.CCanvasOrder.SetPriority(m_Canvas, Galvarex.Game.CCanvasOrder.EPriority.Home_Illust);

			m_CanvasRT	= m_Canvas.GetComponent<RectTransform>();

			m_DataType          = m_NewType;
			m_DataID            = m_NewID;
			m_CharaParam        = m_NewCharaParam;
			m_RebuildLv			= m_NewRebuildLv;

			//--------------------------------------------------------------

			m_ImageTrans	= CResource.LoadPrefabTrans("Expansion_Image.prefab", "Expansion_Image", m_Canvas.transform, UtDefine.EAssetBundleType.UI_Common);
			// At sibling index 0 the enlarged image draws behind the canvas's later children,
			// while the viewer UI goes under the safe area.
			m_ImageTrans.SetSiblingIndex(0);

			Transform	l_IllustTransParent		= m_ImageTrans.Find("Image");

			// イラスト画像拡大画面UI
			m_IllustTrans					= CResource.LoadPrefabTrans("Object_Expansion_Image.prefab", "Object_Expansion_Image", m_SafeArea.transform, UtDefine.EAssetBundleType.UI_Common);
			m_BackBtnObj					= m_IllustTrans.Find("Object_Btn_Back").gameObject;
			m_SwipeObj						= m_IllustTrans.Find("Cursor_Swipe_Vertical").gameObject;
			m_PinchIconObj					= m_IllustTrans.Find("Object_Icon_Pinch/Icon_Pinch").gameObject;

			// Handles of the bundles this method opens, closed again once every sprite is created.
			var l_BurdleAssetBundle			= new List<int>();

			//--------------------------------------------------------------

			m_DrawIndex							= 0;
			// Chara requests build one entry per distinct image up to the rebuild level; fragment
			// requests build a single entry.
			if(m_DataType == EType.Chara){
				//------------------------------------------------------------------------

				// charaParamが無い場合
				if( m_CharaParam == null				// ガチャ画面
				||	m_CharaParam.m_Heroine == 0 ){		// 通常表示
				
					// charaParamが無い場合は所持していないのでリストにない
					if( m_CharaParam != null ){
						m_DataID					= m_CharaParam.m_Data.m_sID;
					}

					Galvarex.MD.DCharacterData	l_ChrData				= Galvarex.MD.DCharacter.GetData(m_DataID);
					GameObject				l_FastChrObj			= null;
					// Covers levels 0 through m_RebuildLv inclusive: with m_RebuildLv 2 it visits
					// 0, 1 and 2 and reads that many m_sCharaSetID entries.
					for(int l_BreakLv = 0; l_BreakLv < m_RebuildLv + 1; l_BreakLv ++ ) {
						// 指定のブレイク数以下の画像すべて読み込み
						l_AssetBundleName			= Galvarex.Game.CGameWork.GetCharaAssetBundleName( Galvarex.Game.CGameDefine.ECharaAssetBundle.Illust, m_DataID, l_BreakLv );
						// Only bundles not already open are opened and recorded, so bundles opened
						// elsewhere stay open after the close loop.
						if(!CAssetBundleMgr.IsOpen(l_AssetBundleName)) {
							l_BurdleAssetBundle.Add(CAssetBundleMgr.Open(l_AssetBundleName, false, false, null));
						}

						Galvarex.MD.DCharacterSettingData	l_ChrStData		= Galvarex.MD.DCharacterSetting.GetData(l_ChrData.m_sCharaSetID[l_BreakLv]);

						// すでに使われている画像IDかどうか確認
						bool					l_IsAlreadyUsed			= false;
						
						foreach(var l_ImageInfo in m_ImageInfo) {
							if(l_ImageInfo.m_ImageID == l_ChrStData.m_sCharaImg) {
								l_IsAlreadyUsed = true;
								break;
							}
						}

						// When several levels share an image ID only the lowest level gets an
						// entry, so the image count can be smaller than m_RebuildLv + 1.
						if(!l_IsAlreadyUsed) {
							CImageInfo	l_NewImageInfo	= new CImageInfo();
							l_NewImageInfo.m_ImageID	= l_ChrStData.m_sCharaImg;
							l_NewImageInfo.m_RebuildLv	= l_BreakLv;
							// IDs ending in "g" use the single Chara_Gift object; other IDs use
							// Chara_All_Step for the first one and a clone of it for each later
							// one, so each gets its own object.
							if(!l_NewImageInfo.m_ImageID.EndsWith("g")) {
								l_NewImageInfo.m_DrawType = EDrawType.All;
								// 1枚目の基礎イラストのstep以外を通常とは違う処理で描画
								if(l_FastChrObj) {
									GameObject	l_NewImageObj	= CGameObjCtr.Clone(l_FastChrObj, l_IllustTransParent);
									l_NewImageInfo.m_Trans		= l_NewImageObj.transform;
								} else {
									l_FastChrObj				= l_IllustTransParent.Find("Chara_All_Step").gameObject;
									l_NewImageInfo.m_Trans		= l_FastChrObj.transform;
								}
							} else {
								l_NewImageInfo.m_DrawType		= EDrawType.Gift;
								l_NewImageInfo.m_Trans			= l_IllustTransParent.Find("Chara_Gift");
							}
							l_NewImageInfo.m_RectTrans			= l_NewImageInfo.m_Trans.GetComponent<RectTransform>();
							l_NewImageInfo.m_Image				= l_NewImageInfo.m_Trans.GetComponent<Image>();
							l_NewImageInfo.m_InitAncPos			= l_NewImageInfo.m_RectTrans.anchoredPosition;
							l_NewImageInfo.m_InitScale			= l_NewImageInfo.m_RectTrans.localScale;

							m_ImageInfo.Add(l_NewImageInfo);
						}
					}

					// Starts on the owned character's thumbnail index, or on the first image when
					// there is no parameter.
					m_DrawIndex					= m_CharaParam != null ? m_CharaParam.m_CharacterThumbnail : 0;
					for(int i = 0; i < m_ImageInfo.Count; i ++) {
						// Sprites load once the list is complete, each by its own rebuild level,
						// while the bundles opened above are still open.
						l_AssetBundleName		= Galvarex.Game.CGameWork.GetCharaIllustFileName( Galvarex.Game.CGameDefine.EIllust.SceneIllust , m_DataID, m_ImageInfo[i].m_RebuildLv);
						m_ImageInfo[i].m_Image.sprite = CResource.LoadSpriteCreate(l_AssetBundleName , UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1.0f);
					}
					
					//------------------------------------------------------------------------
				} else {
					//------------------------------------------------------------------------ 

					Galvarex.MD.DHeroineData	l_ChrData				= m_CharaParam.m_HeroineData;
					// Same scheme as the branch above, but it reads the heroine setting table and
					// the parameter's m_strID.
					GameObject				l_FastChrObj			= null;
					for(int l_BreakLv = 0; l_BreakLv < m_RebuildLv + 1; l_BreakLv ++ ) {
						// 指定のブレイク数以下の画像すべて読み込み
						l_AssetBundleName			= Galvarex.Game.CGameWork.GetCharaAssetBundleName( Galvarex.Game.CGameDefine.ECharaAssetBundle.Illust, m_CharaParam.m_strID, l_BreakLv );
						if(!CAssetBundleMgr.IsOpen(l_AssetBundleName)) {
							l_BurdleAssetBundle.Add(CAssetBundleMgr.Open(l_AssetBundleName, false, false, null));
						}

						Galvarex.MD.DHeroineSettingData	l_ChrStData		= Galvarex.MD.DHeroineSetting.GetData(l_ChrData.m_sHeroineSetID[l_BreakLv]);

						// すでに使われている画像IDかどうか確認
						bool					l_IsAlreadyUsed			= false;

						foreach(var l_ImageInfo in m_ImageInfo) {
							if(l_ImageInfo.m_ImageID == l_ChrStData.m_sCharaImg) {
								l_IsAlreadyUsed = true;
								break;
							}
						}

						if(!l_IsAlreadyUsed) {
							CImageInfo	l_NewImageInfo	= new CImageInfo();
							l_NewImageInfo.m_ImageID	= l_ChrStData.m_sCharaImg;
							l_NewImageInfo.m_RebuildLv	= l_BreakLv;
							if(!l_NewImageInfo.m_ImageID.EndsWith("g")) {
								l_NewImageInfo.m_DrawType = EDrawType.All;
								// 1枚目の基礎イラストのstep以外を通常とは違う処理で描画
								if(l_FastChrObj) {
									GameObject	l_NewImageObj	= CGameObjCtr.Clone(l_FastChrObj, l_IllustTransParent);
									l_NewImageInfo.m_Trans		= l_NewImageObj.transform;
								} else {
									l_FastChrObj				= l_IllustTransParent.Find("Chara_All_Step").gameObject;
									l_NewImageInfo.m_Trans		= l_FastChrObj.transform;
								}
								m_DrawIndex						= m_ImageInfo.Count;
							} else {
								l_NewImageInfo.m_DrawType		= EDrawType.Gift;
								l_NewImageInfo.m_Trans			= l_IllustTransParent.Find("Chara_Gift");
							}
							l_NewImageInfo.m_RectTrans			= l_NewImageInfo.m_Trans.GetComponent<RectTransform>();
							l_NewImageInfo.m_Image				= l_NewImageInfo.m_Trans.GetComponent<Image>();
							l_NewImageInfo.m_InitAncPos			= l_NewImageInfo.m_RectTrans.anchoredPosition;
							l_NewImageInfo.m_InitScale			= l_NewImageInfo.m_RectTrans.localScale;

							m_ImageInfo.Add(l_NewImageInfo);
						}
					}
					

					m_DrawIndex					= m_CharaParam.m_CharacterThumbnail;
					for(int i = 0; i < m_ImageInfo.Count; i ++) {
						l_AssetBundleName		= Galvarex.Game.CGameWork.GetCharaIllustFileName( Galvarex.Game.CGameDefine.EIllust.SceneIllust , m_CharaParam.m_strID, m_ImageInfo[i].m_RebuildLv);
						m_ImageInfo[i].m_Image.sprite = CResource.LoadSpriteCreate(l_AssetBundleName , UtDefine.EAssetBundleType.UI_Charcter_Icon, 0.5f, 0.5f, 1.0f);
					}
					
					//------------------------------------------------------------------------ charaParam.Nonnull
				} // Heroine==0
			} else {
				// Fragments get one entry on the Fragment object; its sprite path uses m_NewID,
				// which holds the same ID that was copied into m_DataID.
				Galvarex.MD.DFragmentData		l_FrgData		= Galvarex.MD.DFragment.GetData(m_DataID);

				CImageInfo	l_ImageInfo			= new CImageInfo();

				l_ImageInfo.m_DrawType			= EDrawType.Fragment;
				l_ImageInfo.m_Trans				= l_IllustTransParent.Find("Fragment");
				l_ImageInfo.m_RectTrans			= l_ImageInfo.m_Trans.GetComponent<RectTransform>();
				l_ImageInfo.m_Image				= l_ImageInfo.m_Trans.GetComponent<Image>();
				l_ImageInfo.m_InitAncPos		= l_ImageInfo.m_RectTrans.anchoredPosition;
				l_ImageInfo.m_InitScale			= l_ImageInfo.m_RectTrans.localScale;

				OpenFragmentImageAssetBundle(Galvarex.MD.DFragment.GetData(m_NewID));

				l_ImageInfo.m_Image.sprite		= CResource.LoadSpriteCreate(m_NewID + "/" + m_NewID + "_detail.png", UtDefine.EAssetBundleType.Fragment, 0.5f, 0.5f, 1.0f);

				m_ImageInfo.Add(l_ImageInfo);
			}

			// All sprites exist by now, so the bundles recorded above are closed.
			foreach(var l_Bundle in l_BurdleAssetBundle) {
				CAssetBundleMgr.Close(l_Bundle, false, false, false);
			}
			
			m_BtnCtr.Initialize(m_Canvas.GetComponent<RectTransform>());

			l_Trans = m_IllustTrans.Find("Switch_Filter_Btn");
			// Tapping the image or pressing the Android back key toggles between the Full and
			// Switch screens.
			m_BtnCtr.AddButton(ScreenFilterBtnKey, l_Trans.gameObject, _PushButton).SetAndroidBackKey(() => { _PushBackFilter(); });

			// 基礎イラスト戻るボタン
			l_Trans = m_IllustTrans.Find("Object_Btn_Back/Btn_Back_Vertical");
			m_BtnCtr.AddButton(BackBtnKey, l_Trans.gameObject, _PushButton).SetAndroidBackKey(() => { _PushBackKey(); });

			// スワイプボタン
			l_Trans = m_IllustTrans.Find("Cursor_Swipe_Vertical/Right");
			// The Right cursor is registered under SwipeLeftBtnKey, which advances the index, and
			// the Left cursor under SwipeRightBtnKey, which steps it back.
			m_BtnCtr.AddButton(SwipeLeftBtnKey, l_Trans.gameObject, _PushButton);
			l_Trans = m_IllustTrans.Find("Cursor_Swipe_Vertical/Left");
			m_BtnCtr.AddButton(SwipeRightBtnKey, l_Trans.gameObject, _PushButton);
		
			SetIllust();
		}

		void SetIllust()
		{
			// Shows only the entry at m_DrawIndex and hides the rest; each call replaces
			// m_RectOpe, so zoom and pan restart from the initial position and scale.
			for(int i = 0; i < m_ImageInfo.Count; i ++) {
				if(m_DrawIndex == i) {
					// 描画するイラスト
					m_ImageInfo[i].m_Trans.gameObject.SetActive(true);
					m_ImageInfo[i].m_RectTrans.anchoredPosition = m_ImageInfo[i].m_InitAncPos;
					m_ImageInfo[i].m_RectTrans.localScale = m_ImageInfo[i].m_InitScale;
					m_StartImgScale		= m_ImageInfo[i].m_RectTrans.localScale.x;
					m_StartPos			= m_ImageInfo[i].m_RectTrans.anchoredPosition;
					m_RectOpe			= new CRectOperation();
					if(m_ImageInfo[i].m_Image.sprite) {
						// Height and width are passed swapped, scaled and reduced by 10: a 1024 by
						// 2048 texture at scale 1 gives (2038, 1014). Without a sprite Initialize
						// is skipped, but the callback is still set.
						m_RectOpe.Initialize(this, m_CanvasRT, m_SafeArea,
							new Vector2(m_ImageInfo[i].m_Image.sprite.texture.height * m_StartImgScale - 10f,
							m_ImageInfo[i].m_Image.sprite.texture.width * m_StartImgScale - 10f),
							SCALE_MIN, SCALE_MAX, 0, true);
					}
					m_RectOpe.SetPinchActCallBack(()=>{
						// The pinch scale multiplies the start scale: a start of 0.8 and a pinch
						// of 1.5 give 1.2, applied to both x and y.
						float	l_NowScale = m_RectOpe.GetScale() * m_StartImgScale;
						m_ImageInfo[m_DrawIndex].m_RectTrans.localScale = new Vector3(l_NowScale, l_NowScale, 1.0f);
					});
				} else {
					// 未描画
					m_ImageInfo[i].m_Trans.gameObject.SetActive(false);
				}
			}
		}

		void SetScreen()
		{
			if(m_ScreenType == EScreen.Full) {
				m_BackBtnObj.SetActive(false);
				m_PinchIconObj.SetActive(true);
				// With a single image the swipe cursor keeps its prefab state.
				if(1 < m_ImageInfo.Count) {
					m_SwipeObj.SetActive(false);
				}
			} else {
				m_BackBtnObj.SetActive(true);
				m_PinchIconObj.SetActive(false);
				if(1 < m_ImageInfo.Count) {
					m_SwipeObj.SetActive(true);
				}
			}
		}

		void Update()
		{
			m_BtnCtr.Update();
			if(m_ScreenType == EScreen.Full) {
				// Applied only in Full mode; the move vector is used with axes swapped and x
				// negated, matching the swapped size in SetIllust, so a move of (10, 20) shifts
				// the image by (+20, -10).
				m_RectOpe.Update();
				Vector2		l_MoveVec = m_RectOpe.GetMovePosition();
				m_ImageInfo[m_DrawIndex].m_RectTrans.anchoredPosition	= new Vector2(m_StartPos.x + l_MoveVec.y, m_StartPos.y - l_MoveVec.x);
			}
		}

		void _PushBackKey()
		{
			CScene.Del("HomeIllustTask");
		}

		void _PushBackFilter()
		{
			// 画像クリック
			if(m_ScreenType == EScreen.Full) {
				// 拡大中
				if(m_RectOpe.GetTouchCount() <= 1) {
					// 動かしていなかったら
					m_ScreenType = EScreen.Switch;
					// Reached only when at most one touch is counted, so a tap during a
					// multi-touch pinch stays in Full.
					SetScreen();
					Galvarex.Game.CSound.PlaySE(10000);
				}
			} else {
				// 通常時
				m_ScreenType = EScreen.Full;
				SetScreen();
			}
		}

		private void  _PushButton(CButton i_Btn)
		{
			if(i_Btn.m_Key == BackBtnKey) {
				_PushBackKey();
				Galvarex.Game.CSound.PlaySE(10001);
			}
			// 画面クリック
			if(i_Btn.m_Key == ScreenFilterBtnKey) {
				_PushBackFilter();
			}
			// 右方向
			if(i_Btn.m_Key == SwipeRightBtnKey) {
				// Wraps below zero to the last image: with 3 images, index 0 becomes 2.
				--m_DrawIndex;
				if(m_DrawIndex < 0) {
					m_DrawIndex = m_ImageInfo.Count - 1;
				}
				SetIllust();
				Galvarex.Game.CSound.PlaySE(10000);
			}
			// 左方向
			if(i_Btn.m_Key == SwipeLeftBtnKey) {
				++m_DrawIndex;
				// The modulo wraps past the end: with 3 images, index 2 becomes 0.
				m_DrawIndex = m_DrawIndex % m_ImageInfo.Count;
				SetIllust();
				Galvarex.Game.CSound.PlaySE(10000);
			}
		}
	}
}
