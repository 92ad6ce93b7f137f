/*
 * Draws one floating battle number or status label over a unit and removes itself when its
 * animations end. One of the two SetData overloads must run before Start. It supplies the anchor,
 * which is a unit or a Spine skeleton, along with the value, number style, effect text, font
 * style, icon and flags. Start chooses which child objects to show, assigns the digit, comma and
 * material assets, and places the label. Update can re-place it every frame and destroys it once
 * its animations have passed their end. Pause and Resume toggle both animators.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Galvarex.Game;
using SelbeDex;
using System.Collections.Generic;
using Galvarex.Unit;

namespace Galvarex.Battle.UI
{
	/// <summary>ダメージ演出でつかうコンポーネント</summary>
	public class CBtlUiValue : MonoBehaviour
	{
		/// <summary>演出の種類</summary>
		public enum NumType : int
		{
			/// <summary>なし</summary>
			None = 0,
			/// <summary>物理</summary>
			Physical = 1,
			/// <summary>魔法</summary>
			Special = 2,
			/// <summary>物理，魔法をミックス</summary>
			Multiple = 3,
			/// <summary>HP回復</summary>
			Heal = 4,
		}

		/// <summary>テキストの種類</summary>
		public enum FontType : int
		{
			/// <summary>なし</summary>
			None = 0,
			/// <summary>良い効果</summary>
			Buff = 1,
			/// <summary>良くない効果</summary>
			DeBuff = 2,
			/// <summary>クリティカル</summary>
			Critical = 3,
			/// <summary>レジスト</summary>
			Resist = 4,
			/// <summary>弱点</summary>
			Weak = 5,
			/// <summary>SpUp</summary>
			SpUp = 6,
			/// <summary>状態異常</summary>
			Condition = 7,
			Total	  = 8
		}

		private Animator m_ValueAnimator = null;
		private Animator m_SmashAnimator = null;
		private AbstractUnit m_Unit = null;
		private Spine.Unity.SkeletonAnimation m_SkeletonAnimation = null;
		private long m_Value = 0L;
		private NumType m_NumType = NumType.None;
		private string m_EffectText = null;
		private FontType m_FontType = FontType.None;
		private Sprite m_IconSprite = null;
		private bool m_bCritical = false;
		private bool m_bSmash = false;
		private bool m_bUpdatePos = false;
		/// <summary>
		/// A screen-space offset in pixels added in SetPos. It stays zero unless SetData is asked
		/// for one.
		/// </summary>
		private Vector2 m_PosOffset = new Vector2(0f, 0f);

		public void SetData(AbstractUnit i_Unit, long i_Value, NumType i_NumType, string i_EffectText, FontType i_FontType, Sprite i_IconSprite, bool i_bCritical, bool i_bSmash, bool i_bUpdatePos, bool i_bPosOffset = false)
		{
			this.m_Unit = i_Unit;
			this.m_Value = i_Value;
			this.m_NumType = i_NumType;
			this.m_EffectText = i_EffectText;
			this.m_FontType = i_FontType;
			this.m_bCritical = i_bCritical;
			this.m_bSmash = i_bSmash;
			this.m_IconSprite = i_IconSprite;
			this.m_bUpdatePos = i_bUpdatePos;

			if (i_bPosOffset == true)
			{
				uint l_RangeX = 100;
				uint l_RangeY = 100;
				// Centres each axis on zero by subtracting half the range: a draw of 0 gives -50
				// and a draw of 70 gives 20.
				this.m_PosOffset.x = (int)CGameManager.m_BtlRand.Rand(0, l_RangeX) - (l_RangeX / 2);
				this.m_PosOffset.y = (int)CGameManager.m_BtlRand.Rand(0, l_RangeY) - (l_RangeY / 2);
			}

		}

		/// <summary>
		/// Matches the unit overload, but m_Unit stays null, so SetPos anchors to this skeleton's
		/// center bone instead.
		/// </summary>
		public void SetData(Spine.Unity.SkeletonAnimation i_SkeletonAnimation, long i_Value, NumType i_NumType, string i_EffectText, FontType i_FontType, Sprite i_IconSprite, bool i_bCritical, bool i_bSmash, bool i_bUpdatePos, bool i_bPosOffset = false)
		{
			this.m_SkeletonAnimation = i_SkeletonAnimation;
			this.m_Value = i_Value;
			this.m_NumType = i_NumType;
			this.m_EffectText = i_EffectText;
			this.m_FontType = i_FontType;
			this.m_bCritical = i_bCritical;
			this.m_bSmash = i_bSmash;
			this.m_IconSprite = i_IconSprite;
			this.m_bUpdatePos = i_bUpdatePos;

			if (i_bPosOffset == true)
			{
				uint l_RangeX = 100;
				this.m_PosOffset.x = (int)CGameManager.m_BtlRand.Rand(0, l_RangeX) - (l_RangeX / 2);
				this.m_PosOffset.y = (int)CGameManager.m_BtlRand.Rand(0, l_RangeX) - (l_RangeX / 2);
			}
		}

		/// <summary>初期化</summary>
		void Start()
		{
			string l_FormatStr = "";
			Sprite l_Sprite = null;

			// 数値
			long l_Value = this.m_Value;
			int l_ValueDigs = this.m_Value.ToString().Length;
			int l_NumDigs = 0;

			Transform _ObjRoot = this.gameObject.transform.Find("obj/ValueInfoText_Top");
			Transform _ObjText = this.gameObject.transform.Find("obj/ValueInfoText_Bottom");
			Transform _ObjNum = this.gameObject.transform.Find("obj/ValueDamage");

			Transform _TextInfoTop = this.gameObject.transform.Find("obj/ValueInfoText_Top/Text_Info_Top");
			Transform _TextInfoBottom = this.gameObject.transform.Find("obj/ValueInfoText_Bottom/Text_Info_Bottom");
			Transform _NumDamage = null;
			// Weak hits use their own digit group, and the other group is hidden below. Later
			// checks of whether a number is showing go through the group picked here.
			if (this.m_FontType == FontType.Weak)
			{
				_NumDamage = this.gameObject.transform.Find("obj/ValueDamage/Dmg_Value_Weak");
			}
			else
			{
				_NumDamage = this.gameObject.transform.Find("obj/ValueDamage/Dmg_Value");
			}

			Transform _IconSmash = this.gameObject.transform.Find("obj/ValueInfoText_Top/Icon_Smash");
			Transform _TextAbnorma = this.gameObject.transform.Find("obj/ValueDamage/Text_Abnormal");
			Transform _TextInfoCenter = this.gameObject.transform.Find("obj/ValueDamage/Text_Info_Center");

			this.m_ValueAnimator = this.gameObject.GetComponent<Animator>();
			this.m_ValueAnimator.speed = CBattle.m_BtlSpeed;
			// Starts the in animation at time zero and evaluates it at once, so its first pose
			// applies before the first rendered frame.
			this.m_ValueAnimator.Play("btl_layout_value_damage_all_in", 0, 0f);
			this.m_ValueAnimator.Update(0f);

			this.m_SmashAnimator = this.gameObject.transform.Find("obj/ValueInfoText_Top/Icon_Smash/Object").GetComponent<Animator>();
			this.m_SmashAnimator.speed = CBattle.m_BtlSpeed;

			// With no number type the digit group stays hidden. The effect text then goes to the
			// centre or abnormal slot instead of the top or bottom lines.
			if (this.m_NumType == NumType.None)
			{
				_NumDamage.gameObject.SetActive(false);
			}
			else
			{
				_NumDamage.gameObject.SetActive(true);
				_TextAbnorma.gameObject.SetActive(false);
				_TextInfoCenter.gameObject.SetActive(false);

				// num
				for (int i = 0; ; i++)
				{
					l_FormatStr = string.Format("obj/ValueDamage/Dmg_Value/num_{0}", i + 1);
					if (this.gameObject.transform.Find(l_FormatStr) == null)
					{
						break;
					}
					l_NumDigs++;
				}

				// Every number type except None has a sprite prefix here, and None never reaches
				// this branch.
				Dictionary<NumType, string> dic = new Dictionary<NumType, string>();
				dic.Add(NumType.Physical, "btl_ui_num_direct");
				dic.Add(NumType.Special, "btl_ui_num_magic");
				dic.Add(NumType.Multiple, "btl_ui_num_mixture");
				dic.Add(NumType.Heal, "btl_ui_num_heal");

				if (this.m_FontType == FontType.Weak)
				{
					this.gameObject.transform.Find("obj/ValueDamage/Dmg_Value").gameObject.SetActive(false);
				}
				else
				{
					this.gameObject.transform.Find("obj/ValueDamage/Dmg_Value_Weak").gameObject.SetActive(false);
				}

				// Digits fill from num_1 as the ones place. For 12345 with the heal prefix, num_1
				// gets btl_ui_num_heal_5.png and num_5 gets btl_ui_num_heal_1.png.
				for (int i = 0; i < l_NumDigs; i++)
				{
					l_FormatStr = string.Format("num_{0}", i + 1);

					Transform _tf = _NumDamage.Find(l_FormatStr);
					if (i < l_ValueDigs)
					{
						if (_tf.gameObject.activeSelf == false)
						{
							_tf.gameObject.SetActive(true);
						}

						int num = (int)(l_Value % 10);
						l_Value /= 10;

						l_FormatStr = string.Format("BtlValue/{0}_{1}.png", dic[this.m_NumType], num);
						l_Sprite = CResource.LoadSpriteCreate(l_FormatStr, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f);
						_tf.GetComponent<Image>().sprite = l_Sprite;
					}
					else
					{
						_tf.gameObject.SetActive(false);
					}
				}

				// カンマ
				{
					// One comma per three digits, as in the total display; every comma slot gets
					// its sprite even when hidden.
					int l_CommaCount = (l_ValueDigs - 1) / 3;
					for (int i = 0; ; i++)
					{
						l_FormatStr = string.Format("comma_{0}", i + 1);
						Transform comma = _NumDamage.Find(l_FormatStr);
						if (comma == null)
						{
							break;
						}
						comma.gameObject.SetActive(i < l_CommaCount);

						l_FormatStr = string.Format("BtlValue/{0}_comma.png", dic[this.m_NumType]);
						l_Sprite = CResource.LoadSpriteCreate(l_FormatStr, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f);
						comma.GetComponent<Image>().sprite = l_Sprite;
					}
				}
			}

			// クリティカル
			if (this.m_bCritical == true)
			{
				// A critical hit takes the top line for the fixed CRITICAL text, which pushes any
				// effect text down to the bottom line below.
				_TextInfoTop.gameObject.SetActive(true);
				TextMeshProUGUI t = _TextInfoTop.GetComponent<TextMeshProUGUI>();
				t.text = "CRITICAL";
				var material = CResource.Load<Material>("Value/FOT-NewRodinProN-UB SDF_Critical.mat", UtDefine.EAssetBundleType.Font);
				t.material = material;
			}
			else
			{
				_TextInfoTop.gameObject.SetActive(false);
			}

			// エフェクトテキスト
			if (this.m_EffectText != "" && this.m_FontType != FontType.None)
			{
				// Maps font style to text material; None is excluded by the condition above.
				Dictionary<FontType, string> dic = new Dictionary<FontType, string>();
				dic.Add(FontType.Buff, "Value/FOT-NewRodinProN-UB SDF_InfoText_up.mat");
				dic.Add(FontType.DeBuff, "Value/FOT-NewRodinProN-UB SDF_InfoText_down.mat");
				dic.Add(FontType.Critical, "Value/FOT-NewRodinProN-UB SDF_Critical.mat");
				dic.Add(FontType.Resist, "Value/FOT-NewRodinProN-UB SDF_Resist.mat");
				dic.Add(FontType.Weak, "Value/FOT-NewRodinProN-UB SDF_WEAK.mat");
				dic.Add(FontType.SpUp, "Value/FOT-NewRodinProN-UB SDF_SpUp.mat");
				dic.Add(FontType.Condition, "Value/FOT-NewRodinProN-UB SDF_Abnormal.mat");
				dic.Add(FontType.Total, "Value/FOT-NewRodinProN-UB SDF_TotalWht.mat");
				
				// With a number showing, the text goes on the top line, or on the bottom line when
				// CRITICAL already holds the top. Without a number it goes to the abnormal slot
				// for Condition and to the centre slot otherwise, each with an optional icon.
				if (_NumDamage.gameObject.activeSelf)
				{
					if (_TextInfoTop.gameObject.activeSelf)
					{
						_TextInfoBottom.gameObject.SetActive(true);
						TextMeshProUGUI t = _TextInfoBottom.GetComponent<TextMeshProUGUI>();

						t.text = m_EffectText;

						var material = CResource.Load<Material>(dic[this.m_FontType], UtDefine.EAssetBundleType.Font);
						t.fontMaterial = material;
					}
					else
					{
						_TextInfoTop.gameObject.SetActive(true);
						_TextInfoBottom.gameObject.SetActive(false);
						TextMeshProUGUI t = _TextInfoTop.GetComponent<TextMeshProUGUI>();

						t.text = m_EffectText;

						var material = CResource.Load<Material>(dic[this.m_FontType], UtDefine.EAssetBundleType.Font);
						t.fontMaterial = material;
					}
				}
				else
				{
					_TextInfoTop.gameObject.SetActive(false);
					_TextInfoBottom.gameObject.SetActive(false);

					if (this.m_FontType == FontType.Condition)
					{
						_TextAbnorma.gameObject.SetActive(true);
						_TextInfoCenter.gameObject.SetActive(false);
						TextMeshProUGUI t = _TextAbnorma.GetComponent<TextMeshProUGUI>();

						t.text = m_EffectText;

						var material = CResource.Load<Material>(dic[this.m_FontType], UtDefine.EAssetBundleType.Font);
						t.fontMaterial = material;
						// アイコン
						if(this.m_IconSprite == null)
						{
							// With no icon sprite the icon child is hidden rather than left
							// showing its prefab image.
							_TextAbnorma.Find("Icon_Abnomal").gameObject.SetActive(false);
						}
						else
						{
							_TextAbnorma.Find("Icon_Abnomal").GetComponent<Image>().sprite = this.m_IconSprite;
						}

					}
					else
					{
						_TextInfoCenter.gameObject.SetActive(true);
						_TextAbnorma.gameObject.SetActive(false);
						TextMeshProUGUI t = _TextInfoCenter.GetComponent<TextMeshProUGUI>();

						t.text = m_EffectText;

						var material = CResource.Load<Material>(dic[this.m_FontType], UtDefine.EAssetBundleType.Font);
						t.fontMaterial = material;
						// アイコン
						if (this.m_IconSprite == null)
						{
							_TextInfoCenter.Find("Icon_Info").gameObject.SetActive(false);
						}
						else
						{
							_TextInfoCenter.Find("Icon_Info").GetComponent<Image>().sprite = this.m_IconSprite;
						}
					}
				}
			}
			else
			{
				// Without effect text only the bottom line is hidden; the top line keeps whatever
				// the critical step set.
				_TextInfoBottom.gameObject.SetActive(false);
			}

			// 砕き
			if (this.m_bSmash == true)
			{
				_IconSmash.gameObject.SetActive(true);
			}
			else
			{
				_IconSmash.gameObject.SetActive(false);
			}

			this.SetPos();
		}

		/// <summary>更新</summary>
		void Update()
		{
			// Re-anchoring every frame keeps the label on a unit that moves or a camera that
			// changes.
			if (this.m_bUpdatePos == true)
			{
				this.SetPos();
			}

			AnimatorStateInfo l_SmashState = this.m_SmashAnimator.GetCurrentAnimatorStateInfo(0);
			AnimatorStateInfo l_ValueState = this.m_ValueAnimator.GetCurrentAnimatorStateInfo(0);

			// The smash animation counts toward removal only while its object is active.
			bool l_bSmash =
				this.m_SmashAnimator.gameObject.activeInHierarchy &&
				this.m_SmashAnimator.gameObject.activeSelf;

			// Both animators are read on layer 0. Removal waits for each active one to pass
			// normalizedTime 1: with value at 1.2 and an active smash at 0.8, the object stays.
			if (l_bSmash && l_SmashState.normalizedTime > 1f && l_ValueState.normalizedTime > 1f ||
				!l_bSmash && l_ValueState.normalizedTime > 1f)
			{
				Destroy(this.gameObject);
			}
		}

		public void SetPos()
		{
			Camera camera = null;
			// During a special skill, the skill's own camera is used when it returns one;
			// otherwise the battle map camera is used.
			CSpecialSkill l_Action = CBattle.m_Instance.m_Action.GetNowAction() as CSpecialSkill;
			if (l_Action == null)
			{
				camera = CBattle.m_Instance.m_BtlMap.GetCamera();
			}
			else
			{
				camera = l_Action.GetCamera() ?? CBattle.m_Instance.m_BtlMap.GetCamera();
			}


			// The anchor stays at the world origin if neither a unit nor a skeleton was supplied.
			Vector3 l_TopPosition = new Vector3();
			if (this.m_Unit != null)
			{
				this.m_Unit.GetBonePosition("center", out l_TopPosition);
			}
			else if (this.m_SkeletonAnimation != null)
			{
				l_TopPosition = AbstractUnit.GetBonePosition(this.m_SkeletonAnimation, "center");
			}

			// Raises the anchor 2.5 world units above the center bone before projecting, then adds
			// the pixel offset in screen space.
			l_TopPosition.y += 2.5f;
			Vector2 start;
			Vector3 screenPoint = l_TopPosition;
			screenPoint = camera.WorldToScreenPoint(screenPoint);
			screenPoint.x += m_PosOffset.x;
			screenPoint.y += m_PosOffset.y;

			// Converts the screen point into the battle UI canvas's local space through that
			// canvas's world camera.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(CBattleUI.m_CanvasRectTransform, screenPoint, CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera, out start);
			this.transform.localPosition = start;
		}

		public void Resume()
		{
			this.m_ValueAnimator.enabled = true;
			this.m_SmashAnimator.enabled = true;
		}

		public void Pause()
		{
			// Disabling both animators stops their playback until Resume enables them again.
			this.m_ValueAnimator.enabled = false;
			this.m_SmashAnimator.enabled = false;
		}
	}
}
