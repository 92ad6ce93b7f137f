/*
 * Shows a read-only skill detail window for a gacha pickup, reusing the battle skill confirmation
 * prefabs. The static Open picks a prefab by the skill's genre, attaches this component and fills
 * the labels, icon and level through Init, then starts the in animation. While the window is open,
 * Update passes input to the button controller. Pressing OK plays the out animation, and once it
 * has stopped Update invokes the callback and destroys the window.
 */
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

using AnimatorState = UnityEngine.AnimatorStateInfo;

namespace Galvarex.Home
{
	/// <summary>
    /// ガチャピックアップ専用
	/// </summary>
	public class CGachaPickupSkillInfo : MonoBehaviour {

		/// <summary>
		/// Only the OK button is registered with this controller, and it is polled from Update only
		/// while the window is open.
		/// </summary>
		Obdanor.Feature.CButtonCtr mButtonControl;
		SelbeDex.CAnimation mAnimation;

		enum Sequence
		{
			Open,
			Close,
			Closed,
		}
		/// <summary>
		/// Open lets button input through, Close waits for the out animation to finish, and Closed
		/// makes Update do nothing while the object is being destroyed.
		/// </summary>
		Sequence mSequence;

		/// <summary>
		/// Invoked exactly once, either at once from Open when no window could be created or when
		/// the close animation ends.
		/// </summary>
		System.Action mOnEnd;

		static public void Open( Transform root, Galvarex.MD.ISkillUISupport skill, System.Action onEnd )
		{
			GameObject obj = null;
			switch( skill.Genre )
			{
			case "ss":
				obj = SelbeDex.CResource.LoadPrefab( "SkillChoice/Window_SpecialConfirmation.prefab", "skill", root, SelbeDex.UtDefine.EAssetBundleType.UI_Battle );
				break;

			case "rs":
				obj = SelbeDex.CResource.LoadPrefab( "SkillChoice/Window_SkillConfirmationRotation.prefab", "skill", root, SelbeDex.UtDefine.EAssetBundleType.UI_Battle );
				break;

			case "as":
				obj = SelbeDex.CResource.LoadPrefab( "SkillChoice/Window_SkillConfirmationActive.prefab", "skill", root, SelbeDex.UtDefine.EAssetBundleType.UI_Battle );
				break;

			case "sus":
				obj = SelbeDex.CResource.LoadPrefab( "SkillChoice/Window_SkillConfirmationSupport.prefab", "skill", root, SelbeDex.UtDefine.EAssetBundleType.UI_Battle );
				break;
			}

			// A genre other than the four cases leaves obj null, so the caller's callback still
			// runs and nothing is shown.
			if( obj == null )
			{
				onEnd?.Invoke();
				return;
			}
			// Init runs right after AddComponent, so every field is set before this component's
			// first Update.
			var scr = obj.AddComponent<CGachaPickupSkillInfo>();
			scr.Init( skill, onEnd );
			// バトル用のスクリプトを無効にしておく
			var script = obj.GetComponent<Galvarex.Battle.UI.CBtlUiSkillConfirm>();
			// The prefab's battle confirm component is turned off so that only this component
			// drives the window.
			if ( script )
			{
				script.enabled = false;
			}
		}
		
		/// <summary>
		/// 初期化
		/// </summary>
		void Init( Galvarex.MD.ISkillUISupport skill, System.Action onEnd )
		{
			mOnEnd = onEnd;

			mButtonControl = new Obdanor.Feature.CButtonCtr();
			// The window must sit under a Canvas in root's hierarchy, whose RectTransform is what
			// the button controller is built from.
			mButtonControl.Initialize(gameObject.GetComponentInParent<Canvas>().transform as RectTransform);

			mAnimation = new SelbeDex.CAnimation(GetComponent<Animator>(), false);
			mAnimation.SetInOut( "com_window_dialog_act_in", "com_window_dialog_act_out" );

			// スキル名
			var ctmp = transform.Find("window/window/Text_Title").GetComponent<Obdanor.Feature.CTextMeshProExtension>();
			// With the extension component the reading is attached as ruby markup, so a name "A"
			// with reading "a" becomes "<ruby=a>A</ruby>"; a plain TextMeshPro label only gets the
			// name.
			if( ctmp )
			{
				if( string.IsNullOrEmpty( skill.NameRuby ) )
				{
					ctmp.SetText( skill.Name );
				}
				else
				{
					ctmp.SetText( $"<ruby={skill.NameRuby}>{skill.Name}</ruby>" );
				}
			}
			else
			{
				transform.Find("window/window/Text_Title").GetComponent<TextMeshProUGUI>().text = skill.Name;
			}

			// The "ss" prefab keeps its details text directly under Information_Skill, while the
			// other genres keep it under Enhancedicon.
			if( skill.Genre == "ss" )
			{
				var ttmp = transform.Find("window/window/Information_Skill/text_details").GetComponent<TextMeshProUGUI>();
				ttmp.text = skill.Info;
			}
			else
			{
				// 洗練の場合は、洗練解除のアニメーションが終わったあと直接書き換える場合があるのでレイアウトを合わせておく
				var ttmp = transform.Find("window/window/Information_Skill/Enhancedicon/text_details").GetComponent<TextMeshProUGUI>();
				ttmp.text = skill.Info;
				// Forced to white so the text matches the layout used when it is rewritten after
				// the refinement-removal animation.
				ttmp.color = Color.white;
			}

			switch( skill.Genre )
			{
			case "as":
				transform.Find("window/window/Information_Skill/Icon_Ac_144x144/Base/Image_Icon").GetComponent<Image>().sprite =
					SelbeDex.CResource.LoadSpriteCreate( $"Skill/{skill.Icon}.png",
						SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
				break;
			case "sus":
				transform.Find("window/window/Information_Skill/Icon_Su_144x144/Base/Image_Icon").GetComponent<Image>().sprite =
					SelbeDex.CResource.LoadSpriteCreate( $"Skill/{skill.Icon}.png",
						SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
				break;
			case "ss":
				transform.Find("window/window/Information_Skill/Icon_Sp_144x144/Base/Image_Icon").GetComponent<Image>().sprite =
					SelbeDex.CResource.LoadSpriteCreate( $"Skill/{skill.Icon}.png",
						SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
				break;
			case "rs":
				transform.Find("window/window/Information_Skill/Icon_Ro_144x144/Base/Image_Icon").GetComponent<Image>().sprite =
					SelbeDex.CResource.LoadSpriteCreate( $"Skill/{skill.Icon}.png",
						SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon );
				break;
			}

			// The other genres show cool time and charge time and hide the remaining-count fields,
			// while "ss" shows its Sp as a percentage (Sp 50 gives "50%") only when that node
			// exists. Every genre shows a fixed "Lv.1".
			if( skill.Genre != "ss" )
			{
				transform.Find("window/window/Information_Skill/count/text_num_cooltime").GetComponent<TextMeshProUGUI>().text = $"{skill.CoolTime}";
				transform.Find("window/window/Information_Skill/count/text_num_chargetime").GetComponent<TextMeshProUGUI>().text = $"{skill.ChargeTime}";
				// 残段数
				transform.Find("window/window/Information_Skill/count/text_num_remaining").gameObject.SetActive( false );
				transform.Find("window/window/Information_Skill/count/text_sub_remaining").gameObject.SetActive( false );

				// レベル
				transform.Find("window/window/Information_Skill/Text_Lv").GetComponent<TextMeshProUGUI>().text = "Lv.1";
			}
			else
			{
				var obj = transform.Find("window/window/Information_Skill/window_sab/Text_Sp_Charge/number_remaining");
				if( obj )
				{
					obj.GetComponent<TextMeshProUGUI>().text = $"{skill.Sp}%";
				}
				// レベル
				transform.Find("window/window/Information_Skill/Text_Lv_White").GetComponent<TextMeshProUGUI>().text = "Lv.1";
				transform.Find("window/window/Information_Skill/Text_Lv").gameObject.SetActive(false);
			}

			// 洗練
			transform.Find("window/window/Information_Skill/Enhancedicon/Enhanced")?.gameObject.SetActive(false);
			transform.Find("window/window/Text_Title/Enhancedicon/Enhanced")?.gameObject.SetActive(false);

			transform.Find("window/window/Information_Skill/Enhancedicon/Unstrengthened")?.gameObject.SetActive(false);
			transform.Find("window/window/Text_Title/Enhancedicon/Unstrengthened")?.gameObject.SetActive(false);

			// ボタンを無効化
			var buttons = transform.Find("window/window/Information_Skill").gameObject.GetComponentsInChildren<Button>();
			// Buttons inside the info panel are disabled and cancel is hidden, which leaves OK as
			// the only way to close the window.
			foreach( var b in buttons )
			{
				b.enabled = false;
			}
			transform.Find("window/window/Btn/button_cancel").gameObject.SetActive(false);

			// オープン
			mButtonControl.AddButton( "ok", transform.Find("window/window/Btn/button_ok").gameObject, _OnOk );
			mAnimation.PlayIn();
			
			mSequence = Sequence.Open;
		}

		/// <summary>
		/// OKボタン
		/// </summary>
		void _OnOk( Obdanor.Feature.CButton button )
		{
			// The out animation is only started here. Update completes the close once IsPlaying
			// turns false.
			Galvarex.Game.CSound.PlaySE( 10000, false );

			mAnimation.PlayOut();
			mSequence = Sequence.Close;
		}

		void Update()
		{
			switch( mSequence )
			{
			case Sequence.Open:
				mButtonControl?.Update();
				break;
			case Sequence.Close:
				if( !mAnimation.IsPlaying() )
				{
					mOnEnd?.Invoke();
					mSequence = Sequence.Closed;
					// The callback runs before Destroy, while the window object still exists.
					Destroy( gameObject );
				}
				break;
			}
		}
	}
}
