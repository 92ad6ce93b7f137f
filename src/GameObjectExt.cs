/*
 * Extension methods for GameObject that walk a transform hierarchy depth first. The layer and
 * color setters change the object itself and then, unless told not to, recurse into every child
 * with the same arguments, so the whole subtree is covered. The color setters touch whichever of
 * Image, TextMeshProUGUI, TextMeshPro, Text and SpriteRenderer the object has, and skip the
 * missing ones. The path helper walks upward to build a slash-separated name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Spine.Unity;

public static class GameObjectExt 
{
	// ----- public method ------

	/// <summary>
	/// gameObjectの子のlayerをlayerNoにセット.
	/// </summary>
	/// <param name="gameObject">GameObject.</param>
	/// <param name="layerNo">Layer no.</param>
	/// <param name="needSetChildrens">子のGameObjectもセットする時はtrue.</param>
	public static void SetLayer( this GameObject gameObject, int layerNo, bool needSetChildrens = true )
	{
		// A null object ends the call quietly, and a child's gameObject is never null, so the
		// recursion continues through the whole subtree.
		if( gameObject == null ) return;

		gameObject.layer = layerNo;

		if( needSetChildrens == false ) return;

		foreach( Transform child in gameObject.transform )
		{
			// needSetChildrens is true on this path, so descendants at any depth are set too.
			SetLayer( child.gameObject, layerNo, needSetChildrens );
		}
	}

	/// <summary>
	/// 色指定.
	/// </summary>
	/// <param name="i_Color">Color.</param>
	/// <param name="needSetChildrens">子のGameObjectもセットする時はtrue.</param>
	/// <param name="i_ExceptObj">除外リスト.</param>
	public static void SetColor(this GameObject gameObject, Color i_Color, bool needSetChildrens = true, List<GameObject> i_ExceptObj = null)
	{
		if( gameObject == null ) return;

		// 除外リスト入りか？
		if( i_ExceptObj != null && i_ExceptObj.Contains(gameObject)) {
			// An excluded object returns before its children are visited, so its whole subtree
			// keeps its colors.
			return;
		}

		// Image
		var image = gameObject.transform.GetComponent<Image>();
		// Each component type is checked on its own, so an object holding several of them has all
		// of them recolored.
		if ( image ){
			image.color = i_Color;
		}

		// TMP
		var tmpUI = gameObject.transform.GetComponent<TextMeshProUGUI>();
		if ( tmpUI ) {
			tmpUI.color = i_Color;
		}

		var tmp3d = gameObject.transform.GetComponent<TextMeshPro>();
		if ( tmp3d ){
			tmp3d.color = i_Color;
		}

		// Text
		var text = gameObject.transform.GetComponent<Text>();
		if ( text ){
			text.color = i_Color;
		}

		// SpriteRenderer
		var sprite = gameObject.transform.GetComponent<SpriteRenderer>();
		if ( sprite ){
			sprite.color = i_Color;
		}

		if (needSetChildrens == false ) return;

		foreach ( Transform child in gameObject.transform )
		{
			SetColor ( child.gameObject, i_Color, needSetChildrens, i_ExceptObj );
		}
	}

	/// <summary>
	/// 透過.
	/// </summary>
	/// <param name="i_Alpha">アルファ値.</param>
	/// <param name="needSetChildrens">子のGameObjectもセットする時はtrue.</param>
	public static void SetColorAlpha(this GameObject gameObject, float i_Alpha, bool needSetChildrens = true)
	{
		if( gameObject == null ) return;

		// Image
		var image = gameObject.transform.GetComponent<Image>();
		if ( image ){
			// Only alpha changes and each component keeps its own RGB; for example, white at alpha
			// 1 with i_Alpha 0.5 becomes (1,1,1,0.5).
			var color = image.color;
			color.a = i_Alpha;
			image.color = color;
		}

		// TMP
		var tmpUI = gameObject.transform.GetComponent<TextMeshProUGUI>();
		if ( tmpUI ) {
			var color = tmpUI.color;
			color.a = i_Alpha;
			tmpUI.color = color;
		}
		var tmp3d = gameObject.transform.GetComponent<TextMeshPro>();
		if ( tmp3d ){
			var color = tmp3d.color;
			color.a = i_Alpha;
			tmp3d.color = color;
		}

		// Text
		var text = gameObject.transform.GetComponent<Text>();
		if ( text ){
			var color = text.color;
			color.a = i_Alpha;
			text.color = color;
		}

		// SpriteRenderer
		var sprite = gameObject.transform.GetComponent<SpriteRenderer>();
		if ( sprite ){
			var color = sprite.color;
			color.a = i_Alpha;
			sprite.color = color;
		}

		if (needSetChildrens == false ) return;

		// There is no exclusion list here, so every descendant gets the alpha.
		foreach ( Transform child in gameObject.transform )
		{
			SetColorAlpha( child.gameObject, i_Alpha, needSetChildrens );
		}
	}

	/// <summary>
	/// ゲームオブジェクトのパス取得.
	/// </summary>
	/// <returns>パス.</returns>
	public static string GetHierarchyPath(this GameObject gameObject)
	{
		// Prepends each ancestor's name up to the root; for Button under Panel under Canvas the
		// result is Canvas/Panel/Button.
		var name = gameObject.name;
		Transform t = gameObject.transform.parent;
		while (t != null)
		{
			name = t.name + "/" + name;
			t = t.parent;
		}

		return name;
	}
}
