/*
 * Shows one character portrait sprite in an adventure scene and animates its fades, moves, shakes,
 * colour and material changes. An Open variant builds a parent object with a child image object,
 * loads the sprite from the character's archive, places it at a preset slot or at given
 * coordinates, and starts a fade-in. Fades run on frame-count counters that advance only when
 * Update is called, while moves, scales and colour tweens run through DOTween. Update also applies
 * the shake offset to the child and steps a state machine with four states: Main, Close,
 * DissolveIn and DissolvePlay. Close fades out, destroys the objects and sets m_bDelete for the
 * owner.
 */
using UnityEngine;
using Galvarex.Game;
using DG.Tweening;

namespace Galvarex.Adv
{
	public class CAdvBust
	{
		/// <summary>
		/// X offsets indexed in EPos order: Left -600, Center 0, Right 600, CenterLeft -450,
		/// CenterRight 450.
		/// </summary>
		private readonly int[] PosAdjust = new int[] { -600, 0, 600, -450, 450 };
		private enum EPos
		{
			Left,
			Center,
			Right,
			CenterLeft,
			CenterRight,
			/// <summary>
			/// Max is the slot count; slot indexes at or above it, or below zero, are replaced by
			/// 0.
			/// </summary>
			Max,
		};

		/// <summary>
		/// m_Alpha drives the main image alpha and m_DissolveAlpha the dissolve overlay; both move
		/// over frame counts, which the DOTween calls elsewhere turn into seconds by dividing by
		/// 60.
		/// </summary>
		private SelbeDex.CPos1Move m_Alpha = new SelbeDex.CPos1Move();
		private SelbeDex.CPos1Move m_DissolveAlpha = new SelbeDex.CPos1Move();

		private const float Zpos = -10.0f;

		private GameObject m_BustObj = null;
		private GameObject m_BustImgObj = null;
		private Transform m_BustTrans = null;
		private Transform m_BustImgTrans = null;
		/// <summary>
		/// Last alpha written in Main, so the colour is only rewritten when the counter value
		/// changes.
		/// </summary>
		private float m_PrevAlpha = 1.0f;

		private enum ESeq
		{
			Main = 0,	// メイン
			Close,		// 閉じる途中
			DissolveIn, //ディゾルブイン
			DissolvePlay, //ディゾルブ再生中
		}

		private ESeq m_Seq = ESeq.Main;

		public SpriteRenderer m_BustImg { get; private set; }
		private int Priority = 0;
		//ディゾルブデータ
		private Vector3 m_Position = new Vector3();
		private int m_DissolveTime = 0;
		private GameObject m_DissolveObj = null;
		private SpriteRenderer m_DissolveSpriteRenderer = null;
		private bool m_isShake	= false;
		private bool m_isLoop	= false;
		private int m_Strong	= 0;
		/// <summary>
		/// Frames of shake left; SetPosition lowers it by one per Update call unless the shake
		/// loops.
		/// </summary>
		private int m_Wait		= 60;
		private enum EDir
		{
			Random = 0,
			Side,
			Vertical,
		}
		private EDir m_Dir	= EDir.Random;
		private Vector2 m_BeforeShakePos;

		public int m_Index { get; private set; }
		public bool m_bDelete { get; private set; }
		public bool m_bClosing { get; private set; }

        /// <summary>
        /// The setter applies only in the Main state; during a close or dissolve, assignments are
        /// ignored and the sorting order is left unchanged.
        /// </summary>
        public int m_Priority
        {
            get
            {
                return Priority;
            }
            set
            {
                if (m_Seq == ESeq.Main)
                {
                    Priority = value;
                    m_BustImg.sortingOrder = Priority;
                }
            }
        }
		public bool m_bTeleComPlay { get; private set; }
		public bool m_bFaceShadowPlay { get; private set; }
		public bool m_isLockColor { get; private set; }
		public SpriteRenderer m_ShadowRenderer { get; private set; }
		private GameObject m_ShadowObj;

		public string m_bustName { get; private set; }
		public string m_Face { get; private set; }
		public int m_CastPosX { get; private set; }
		public int m_CastPosY { get; private set; }

		/// <summary>
		/// Opens at a preset slot. A face containing "_" is used as is; any other face is parsed as
		/// an integer and zero-padded, so "3" loads name/name_bustup03.png, and a non-numeric face
		/// throws in int.Parse.
		/// </summary>
		public void Open(Transform i_Parent, int i_Index, string i_BustName, string i_Face, int i_Pos, int i_FadeTime)
		{
			m_Index		= i_Index;
			m_bustName	= i_BustName;
			m_Face		= i_Face;

			m_BustObj = SelbeDex.CGameObjCtr.Create(	i_Parent, "Bustup", SelbeDex.UtDefine.ELayer.AdvSprite);
			m_BustImgObj = SelbeDex.CGameObjCtr.Create(m_BustObj.transform, "BustupImage", SelbeDex.UtDefine.ELayer.AdvSprite);
			m_BustTrans = m_BustObj.transform;
			m_BustImgTrans = m_BustImgObj.transform;

			m_BustImg = m_BustImgObj.AddComponent<SpriteRenderer>();
			m_BustImg.sortingLayerName = "AdvCharacter";
			//アセットバンドル読み込み
			CAdvAssetBundle.OpenBustArc(i_BustName + "_illust.arc");

			if (i_Face.Contains("_"))
			{
				m_BustImg.sprite = SelbeDex.CResource.LoadSpriteCreate(i_BustName + "/" + i_BustName + "_bustup" + i_Face + ".png", SelbeDex.UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1.0f);
			}
			else
			{
				m_BustImg.sprite = SelbeDex.CResource.LoadSpriteCreate(i_BustName + "/" + i_BustName + "_bustup" + string.Format("{0:00}", int.Parse(i_Face)) + ".png", SelbeDex.UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1.0f);
			}
			//位置をセット
			if (i_Pos < 0 || i_Pos >= (int)EPos.Max)
			{
				// An out-of-range slot such as 7 or -1 falls back to Left (x = -600).
				i_Pos = 0;
			}
			m_BustTrans.localPosition = new Vector3(PosAdjust[i_Pos], 0.0f, Zpos);
			// m_Position keeps the last target position; Move uses it to compute the midpoint for
			// the two-stage custom ease.
			m_Position = m_BustTrans.localPosition;

			m_CastPosX = PosAdjust[i_Pos];
			m_CastPosY = 0;

			//フェード設定
			if (i_FadeTime == 0)
			{
				SetAlpha(1.0f);
				m_PrevAlpha = 1.0f;
			}
			else
			{
				SetAlpha(0.0f);
				m_Alpha.Move(1.0f, i_FadeTime, SelbeDex.CCounter.EType.Linear);
				m_PrevAlpha = 0.0f;
			}
		}

		/// <summary>
		/// Same as the slot version, but the coordinates are used unclamped, and Y can be non-zero.
		/// </summary>
		public void Open(Transform i_Parent, int i_Index, string i_BustName, string i_Face, int i_Pos_X, int i_Pos_Y, int i_FadeTime)
		{
			m_Index = i_Index;
			m_bustName = i_BustName;
			m_Face = i_Face;
			m_CastPosX = i_Pos_X;
			m_CastPosY = i_Pos_Y;

			m_BustObj = SelbeDex.CGameObjCtr.Create(i_Parent, "Bustup", SelbeDex.UtDefine.ELayer.AdvSprite);
			m_BustImgObj = SelbeDex.CGameObjCtr.Create(m_BustObj.transform, "BustupImage", SelbeDex.UtDefine.ELayer.AdvSprite);
			m_BustTrans = m_BustObj.transform;
			m_BustImgTrans = m_BustImgObj.transform;

			m_BustImg = m_BustImgObj.AddComponent<SpriteRenderer>();
			m_BustImg.sortingLayerName = "AdvCharacter";
			//アセットバンドル読み込み
			CAdvAssetBundle.OpenBustArc(i_BustName + "_illust.arc");

			if (i_Face.Contains("_"))
			{
				m_BustImg.sprite = SelbeDex.CResource.LoadSpriteCreate(i_BustName + "/" + i_BustName + "_bustup" + i_Face + ".png", SelbeDex.UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1.0f);
			}
			else
			{
				m_BustImg.sprite = SelbeDex.CResource.LoadSpriteCreate(i_BustName + "/" + i_BustName + "_bustup" + string.Format("{0:00}", int.Parse(i_Face)) + ".png", SelbeDex.UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1.0f);
			}

			//位置をセット
			m_BustTrans.localPosition = new Vector3(i_Pos_X, i_Pos_Y, Zpos);
			m_Position = m_BustTrans.localPosition;

			//フェード設定
			if (i_FadeTime == 0)
			{
				SetAlpha(1.0f);
				m_PrevAlpha = 1.0f;
			}
			else
			{
				SetAlpha(0.0f);
				m_Alpha.Move(1.0f, i_FadeTime, SelbeDex.CCounter.EType.Linear);
				m_PrevAlpha = 0.0f;
			}
		}
		//ディゾルブ再生
		public void DissolveOpen(Transform i_Parent, int i_Index, string i_BustName, string i_Face, int i_Pos, int i_FadeTime, int i_DissolveTime)
		{
			// m_Face is not set here. The image starts black and fully transparent, and SetAlpha
			// keeps that black while the fade raises alpha; the dissolve overlay takes over once
			// the fade ends.
			m_Index		= i_Index;
			m_bustName	= i_BustName;
			m_BustObj = SelbeDex.CGameObjCtr.Create(i_Parent, "Bustup", SelbeDex.UtDefine.ELayer.AdvSprite);
			m_BustImgObj = SelbeDex.CGameObjCtr.Create(m_BustObj.transform, "BustupImage", SelbeDex.UtDefine.ELayer.AdvSprite);
			m_BustTrans = m_BustObj.transform;
			m_BustImgTrans = m_BustImgObj.transform;

			m_BustImg = m_BustImgObj.AddComponent<SpriteRenderer>();
			m_BustImg.sortingLayerName = "AdvCharacter";
			//アセットバンドル読み込み
			CAdvAssetBundle.OpenBustArc(i_BustName + "_illust.arc");

			if (i_Face.Contains("_"))
			{
				m_BustImg.sprite = SelbeDex.CResource.LoadSpriteCreate(i_BustName + "/" + i_BustName + "_bustup" + i_Face + ".png", SelbeDex.UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1.0f);
			}
			else
			{
				m_BustImg.sprite = SelbeDex.CResource.LoadSpriteCreate(i_BustName + "/" + i_BustName + "_bustup" + string.Format("{0:00}", int.Parse(i_Face)) + ".png", SelbeDex.UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1.0f);
			}
			//位置をセット
			if (i_Pos < 0 || i_Pos >= (int)EPos.Max)
			{
				i_Pos = 0;
			}
			m_BustTrans.localPosition = new Vector3(PosAdjust[i_Pos], 0.0f, Zpos);
			m_Position = m_BustTrans.localPosition;

			m_CastPosX = PosAdjust[i_Pos];
			m_CastPosY = 0;

			//イメージを黒に塗りつぶしておく
			m_BustImg.color = new Color(0f, 0f,0f, 0f);


			//ディゾルブ用時間セット
			m_DissolveTime = i_DissolveTime;

			//フェード設定
			if (i_FadeTime == 0)
			{
				SetAlpha(1.0f);
				m_PrevAlpha = 1.0f;
			}
			else
			{
				SetAlpha(0.0f);
				m_Alpha.Move(1.0f, i_FadeTime, SelbeDex.CCounter.EType.Linear);
				m_PrevAlpha = 0.0f;
			}

			// Setting DissolveIn makes Update skip the Main branch, so m_Priority assignments are
			// ignored until the dissolve finishes.
			m_Seq = ESeq.DissolveIn;
		}

		// 表情差分を重ねる
		public void FaceShadowOpen(Transform i_Parent, int i_Index, string i_BustName, string i_Face, int i_Pos, int i_FadeTime)
		{
			// Opens like the slot version, then stacks a face-shadow copy on the image; m_Face is
			// not set here.
			m_Index = i_Index;
			m_bustName = i_BustName;
			m_BustObj = SelbeDex.CGameObjCtr.Create(i_Parent, "Bustup", SelbeDex.UtDefine.ELayer.AdvSprite);
			m_BustImgObj = SelbeDex.CGameObjCtr.Create(m_BustObj.transform, "BustupImage", SelbeDex.UtDefine.ELayer.AdvSprite);
			m_BustTrans = m_BustObj.transform;
			m_BustImgTrans = m_BustImgObj.transform;

			m_BustImg = m_BustImgObj.AddComponent<SpriteRenderer>();
			m_BustImg.sortingLayerName = "AdvCharacter";
			//アセットバンドル読み込み
			CAdvAssetBundle.OpenBustArc(i_BustName + "_illust.arc");
			//メイン画像読み込み
			if (i_Face.Contains("_"))
			{
				m_BustImg.sprite = SelbeDex.CResource.LoadSpriteCreate(i_BustName + "/" + i_BustName + "_bustup" + i_Face + ".png", SelbeDex.UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1.0f);
			}
			else
			{
				m_BustImg.sprite = SelbeDex.CResource.LoadSpriteCreate(i_BustName + "/" + i_BustName + "_bustup" + string.Format("{0:00}", int.Parse(i_Face)) + ".png", SelbeDex.UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1.0f);
			}
			// This call must follow the sprite load, because the shadow is an Instantiate copy of
			// the image object and takes its sprite from it.
			SetFaceShadow(0.0f);

			//位置をセット
			if (i_Pos < 0 || i_Pos >= (int)EPos.Max)
			{
				i_Pos = 0;
			}
			m_BustTrans.localPosition = new Vector3(PosAdjust[i_Pos], 0.0f, Zpos);
			m_Position = m_BustTrans.localPosition;

			m_CastPosX = PosAdjust[i_Pos];
			m_CastPosY = 0;

			//フェード設定
			if (i_FadeTime == 0)
			{
				SetAlpha(1.0f);
				m_PrevAlpha = 1.0f;
			}
			else
			{
				SetAlpha(0.0f);
				m_Alpha.Move(1.0f, i_FadeTime, SelbeDex.CCounter.EType.Linear);
				m_PrevAlpha = 0.0f;
			}
		}

		/// <summary>
		/// The copy is a child of the image object, so it follows the shake offset and scale. z =
		/// -1 places it in front, and Update keeps its sorting order one above the image.
		/// </summary>
		public void SetFaceShadow(float i_FadeTime)
		{
			m_bFaceShadowPlay = true;
			m_ShadowObj = GameObject.Instantiate(m_BustImgObj, m_BustImgObj.transform);
			m_ShadowObj.transform.localPosition = new Vector3(0f, 0f, -1f);
			m_ShadowRenderer = m_ShadowObj.GetComponent<SpriteRenderer>();
			m_ShadowRenderer.material = Resources.Load<Material>("Adv_FaceShadow");
			m_ShadowRenderer.color = new Color(1f, 1f, 1f, 1f);
		}

		/// <summary>
		/// Writes both shader gradient values at once; the shadow must already exist, or
		/// m_ShadowRenderer is null here.
		/// </summary>
		public void FaceShadowFade(float a1, float a2, float time)
		{
            m_ShadowRenderer.material.SetFloat("_GradientAlpha1", a1);
            m_ShadowRenderer.material.SetFloat("_GradientAlpha2", a2);
        }

		/// <summary>
		/// A fade time of 0 or 1 destroys the objects immediately. Otherwise alpha falls to 0 over
		/// that many frames, and the shadow tweens to clear over i_FadeTime/60 seconds (30 frames
		/// gives 0.5 s).
		/// </summary>
		public void Close(int i_FadeTime)
		{
			if (i_FadeTime == 0 || i_FadeTime == 1)
			{
				Finish();
			}
			else
			{
				m_Alpha.Move(0.0f, i_FadeTime, SelbeDex.CCounter.EType.Linear);
				
				if (m_ShadowRenderer)
				{
					m_ShadowRenderer.DOColor(new Color(0f, 0f, 0f, 0f), i_FadeTime / 60.0f).SetEase(Ease.InExpo);
				}
				m_Seq = ESeq.Close;
				m_bClosing = true;
			}
		}

		public void Move(int i_PosX, int i_PosY, int i_FadeTime, Ease i_EaseType)
		{
			m_CastPosX = i_PosX;
			m_CastPosY = i_PosY;

			m_BustTrans = m_BustObj.transform;
			// Kills any running move on the parent without completing it, so the new move starts
			// from wherever the portrait currently is.
			DOTween.Kill(m_BustTrans, false);
			// The custom ease splits the move in two halves: OutSine to the midpoint, then InSine
			// to the target. For example, -600 to 600 over 60 frames goes to x = 0 in 0.5 s, then
			// to 600 after a 0.5 s delay.
			if (i_EaseType == Ease.INTERNAL_Custom)
			{
				m_BustTrans.DOMove(new Vector3((i_PosX + m_Position.x) / 2, (i_PosY + m_Position.y) / 2, Zpos), i_FadeTime / 60.0f / 2).SetEase(Ease.OutSine);
				m_BustTrans.DOMove(new Vector3(i_PosX, i_PosY, Zpos), i_FadeTime / 60.0f / 2).SetEase(Ease.InSine).SetDelay(i_FadeTime / 60.0f / 2);
			}
			else
			{
				m_BustTrans.DOMove(new Vector3(i_PosX, i_PosY, Zpos), i_FadeTime / 60.0f).SetEase(i_EaseType);
			}

			// Recorded right away rather than when the tween ends, so a second Move computes its
			// midpoint from this target.
			m_Position = new Vector3(i_PosX, i_PosY, Zpos);
		}

		/// <summary>
		/// Slot version of Move: the slot is clamped the same way as in Open, and Y is always 0.
		/// </summary>
		public void Move(int i_Pos, int i_FadeTime, Ease i_EaseType)
		{
			if (i_Pos < 0 || i_Pos >= (int)EPos.Max)
			{
				i_Pos = 0;
			}
			m_CastPosX = PosAdjust[i_Pos];
			m_CastPosY = 0;

			m_BustTrans = m_BustObj.transform;
			DOTween.Kill(m_BustTrans, false);
			if (i_EaseType == Ease.INTERNAL_Custom)
			{
				m_BustTrans.DOMove(new Vector3((PosAdjust[i_Pos] + m_Position.x) / 2, 0.0f, Zpos), i_FadeTime / 60.0f / 2).SetEase(Ease.OutSine);
				m_BustTrans.DOMove(new Vector3(PosAdjust[i_Pos], 0.0f, Zpos), i_FadeTime / 60.0f / 2).SetEase(Ease.InSine).SetDelay(i_FadeTime / 60.0f / 2);
			}
			else
			{
				m_BustTrans.DOMove(new Vector3(PosAdjust[i_Pos], 0.0f, Zpos), i_FadeTime / 60.0f).SetEase(i_EaseType);
			}

			m_Position = new Vector3(PosAdjust[i_Pos], 0.0f, Zpos);
		}

		/// <summary>
		/// i_Time -1 stops the shake, 0 shakes until stopped, and a positive value shakes for that
		/// many frames. i_Dir 0 shakes both axes, 1 only X, 2 only Y; any other value leaves both
		/// offsets at 0.
		/// </summary>
		public void Shake(int i_Strong, int i_Time, int i_Dir)
		{
			if (i_Time == -1)
			{
				m_isShake = false;
				return;
			}

			m_Wait		= i_Time;
			m_Strong	= i_Strong;
			m_Dir		= (EDir)i_Dir;
			m_isShake	= true;
			m_isLoop	= false;

			if (i_Time == 0)
			{
				m_isLoop = true;
			}
		}

		/// <summary>
		/// Destroying the parent also takes the image and shadow children, which are nested under
		/// it; the dissolve overlay sits under the parent's parent, so it is destroyed separately.
		/// </summary>
		private void Finish()
		{
			if (m_DissolveObj)
			{
				SelbeDex.CGameObjCtr.Destory(m_DissolveObj);
			}
			SelbeDex.CGameObjCtr.Destory(m_BustObj);
			m_bDelete = true;
		}

		/// <summary>
		/// Runs in this order: advance the fade counter, apply the shake offset, then handle the
		/// current state.
		/// </summary>
		public void Update()
		{
			m_Alpha.Update();
			SetPosition();

			switch (m_Seq)
			{
			case ESeq.Main:
				float pos = m_Alpha.GetPos();
				if (pos != m_PrevAlpha)
				{
					SetAlpha(pos);
					m_PrevAlpha = pos;
				}

                // Keeps the shadow drawn one sorting order above the image whenever the priority
                // changes.
                if (m_ShadowObj && m_ShadowRenderer.sortingOrder != m_Priority + 1) m_ShadowRenderer.sortingOrder = m_Priority + 1;
				
				break;
			case ESeq.Close:
				// The close completes only when both the alpha counter and the shadow's colour
				// tween have stopped.
				if (m_Alpha.IsMove() == false)
				{
					if(m_ShadowRenderer)
					{
						if (DOTween.IsTweening(m_ShadowRenderer) == false)
						{
							Finish();
						}
					}
					else
					{
						Finish();
					}
					
				}
				else
				{
					SetAlpha(m_Alpha.GetPos());
				}
				if (m_Priority != 0)
				{
					m_Priority = 0;
				}
				break;
			case ESeq.DissolveIn:
				//フェード中の場合
				float pos2 = m_Alpha.GetPos();
				// Alpha is applied every frame, with RGB still black from DissolveOpen.
				SetAlpha(pos2);
				m_PrevAlpha = pos2;

				//ディゾルブ終了
				if (m_Alpha.IsMove() == false)
				{
					//再生用オブジェクト生成
					m_DissolveObj = SelbeDex.CGameObjCtr.Clone(m_BustImgObj, m_BustObj.transform.parent);
					// The overlay is a clone of the image placed under the portrait's parent,
					// drawn one sorting order above the image.
					m_DissolveSpriteRenderer = m_DissolveObj.GetComponent<SpriteRenderer>();
					m_DissolveSpriteRenderer.material = SelbeDex.CResource.Load<Material>("AssetData_adv/adv_dissolve/Dissolve_blue_dot02.mat", SelbeDex.UtDefine.EAssetBundleType.Effect);
					m_DissolveSpriteRenderer.sortingOrder = m_BustImg.sortingOrder + 1;

					// The overlay alpha runs from 1 to 0 over m_DissolveTime frames.
					m_DissolveAlpha.Init(1.0f);
					m_DissolveAlpha.Move(0.0f, m_DissolveTime, SelbeDex.CCounter.EType.Linear);

					// The image below turns opaque white, so as the black overlay clears, the
					// full-colour portrait shows through.
					m_BustImg.color = Color.white;

					m_Seq = ESeq.DissolvePlay;
				}

				break;
			case ESeq.DissolvePlay:
				//フェード中の場合
				m_DissolveAlpha.Update();

				m_DissolveSpriteRenderer.color = new Color(0f, 0f, 0f, m_DissolveAlpha.GetPos());

				// When the overlay counter stops, the overlay is destroyed and the portrait
				// returns to Main.
				if (m_DissolveAlpha.IsMove() == false)
				{
					SelbeDex.CGameObjCtr.Destory(m_DissolveObj);
					m_Seq = ESeq.Main;
				}

				break;
			}

			// With the telecom material on, the material's _Color alpha also follows the fade
			// counter.
			if (m_bTeleComPlay == true)
			{
				Color col = m_BustImg.material.GetColor("_Color");
				m_BustImg.material.SetColor("_Color", new Color(col.r, col.g, col.b, m_Alpha.GetPos()));
			}
		}

		/// <summary>
		/// Changes only alpha and keeps RGB; it does nothing while a SetColor lock is active.
		/// </summary>
		void SetAlpha(float i_Alpha)
		{
			if (m_BustImg)
			{
				if(!m_isLockColor)
				m_BustImg.color = new Color(m_BustImg.color.r, m_BustImg.color.g, m_BustImg.color.b, i_Alpha);
			}
		}

		/// <summary>
		/// Changes only RGB and keeps alpha; it is also blocked by the colour lock.
		/// </summary>
		void SetColor(float i_R, float i_G, float i_B)
		{
			if (m_BustImg)
			{
				if (!m_isLockColor)
					m_BustImg.color = new Color(i_R, i_G, i_B, m_BustImg.color.a);
			}
		}

		// 画像色を変える
		public void SetColor(float _r, float _g, float _b, float _a, float _duration)
		{
			// Takes components on a 0–255 scale (128 becomes about 0.502) and tweens to them. The
			// lock stops fades and filters from overriding the colour until SetColorReset.
			if (m_BustImg)
            {
                m_isLockColor = true;
				DOTween.Kill(m_BustImg);
				m_BustImg.DOColor(new Color(_r/255.0f, _g / 255.0f, _b / 255.0f, _a / 255.0f), _duration);
			}
		}

		/// <summary>
		/// Same lock, but with components on a 0–1 scale, applied at once.
		/// </summary>
		public void SetColor(float _r, float _g, float _b, float _a)
		{
			if (m_BustImg)
			{
                m_isLockColor = true;
				m_BustImg.color = new Color(_r, _g, _b, _a);
			}
		}

		/// <summary>
		/// Removes the lock and reapplies the current fade alpha; the RGB set under the lock stays.
		/// </summary>
		public void SetColorReset()
        {
			m_isLockColor = false;
			float a = m_Alpha.GetPos();
			SetAlpha(a);
			m_PrevAlpha = a;
		}

		//スケール変更
		public void SetScale(float _scale, float _duration, Ease _ease = Ease.OutCirc)
		{
			// Scales the child image rather than the parent, after killing any earlier scale
			// tween, so the position tweens on the parent are unaffected.
			if (m_BustImgTrans)
			{
				DOTween.Kill(m_BustImgTrans);
				m_BustImgTrans.DOScale(_scale, _duration).SetEase(_ease);
			}
		}

		/// <summary>
		/// Current shake offset, applied to the child image's local position.
		/// </summary>
		public Vector2 m_Pos = Vector2.zero;
		/// <summary>
		/// A non-zero stage quake takes priority over this portrait's own shake, and the shake
		/// countdown pauses while the quake runs. When neither is active, the offset is reset once
		/// to zero.
		/// </summary>
		void SetPosition()
		{
			Vector2 vec = CAdvQuake.GetPos();
			//ステージ用の揺れが有効の場合
			if (vec != new Vector2(0, 0))
			{
				m_Pos.x = vec.x;
				m_Pos.y = vec.y;

				m_BustImgTrans.localPosition = new Vector3(0f + m_Pos.x, 0f + m_Pos.y, 0f);
			}
			//単体セットによる
			else if (m_isShake == true)
			{
				if (m_Dir == EDir.Random || m_Dir == EDir.Side)
				{
					// The draw is shifted down by the strength to centre it on zero; strength 5
					// draws Rand(10) and subtracts 5.
					m_Pos.x = CGameManager.m_SysRand.Rand((uint)(m_Strong * 2)) - m_Strong;
				}
				else
				{
					m_Pos.x = 0f;
				}

				if (m_Dir == EDir.Random || m_Dir == EDir.Vertical)
				{
					m_Pos.y = CGameManager.m_SysRand.Rand((uint)(m_Strong * 2)) - m_Strong;
				}
				else
				{
					m_Pos.y = 0f;
				}
				
				m_BustImgTrans.localPosition = new Vector3(0f + m_Pos.x, 0f + m_Pos.y, 0f);

				if (m_isLoop == false)
				{
					m_Wait--;
					if (m_Wait <= 0)
					{
						m_isShake = false;
					}
				}
			}
			else
			{
				if (m_Pos != new Vector2(0, 0))
				{
					m_Pos.Set(0f, 0f);
					m_BustImgTrans.localPosition = new Vector3(0f + m_Pos.x, 0f + m_Pos.y, 0f);
				}
			}
		}

		/// <summary>
		/// On multiplies the RGB down to half; off restores white. Alpha is untouched, and the call
		/// has no effect while the colour lock is active.
		/// </summary>
		public void SetFilter(bool i_bOn)
		{
			if (i_bOn == true)
			{
				SetColor(0.5f, 0.5f, 0.5f);
			}
			else
			{
				SetColor(1.0f, 1.0f, 1.0f);
			}
		}

		/// <summary>
		/// Turning the effect off sets the image's material to null.
		/// </summary>
		public void SetTeleCom(bool i_On)
		{
			m_bTeleComPlay = i_On;
			if (m_bTeleComPlay == true)
			{
				m_BustImg.material = SelbeDex.CResource.Load<Material>("AssetData_adv/adv_telecom/Adv_Telecom.mat", SelbeDex.UtDefine.EAssetBundleType.Effect);
			}
			else
			{
				m_BustImg.material = null;
			}
		}

		/// <summary>
		/// Passing false leaves the current material in place.
		/// </summary>
		public void SetMonochrome(bool i_On)
		{
			if (i_On == true)
			{
				m_BustImg.material = Resources.Load<Material>("Adv_Monochrome");
			}
		}

		/// <summary>
		/// The name is a path relative to AssetData_adv in the Effect bundle.
		/// </summary>
		public void SetMaterial(string i_MaterialName)
		{
			m_BustImg.material = SelbeDex.CResource.Load<Material>("AssetData_adv/" + i_MaterialName, SelbeDex.UtDefine.EAssetBundleType.Effect);
		}
		public void SetMaterial(Material _material)
        {
			m_BustImg.material = _material;
        }

		public Material GetMaterial()
		{
			return m_BustImg.material;
		}
	}
}
