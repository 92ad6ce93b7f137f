/*
 * Drives the event point screen, a two-tab menu that switches between the achievement milestones
 * and the exchange shop. Start resolves one base node and one scroll view per mode, runs the
 * shared init and builds the tabs. It then loops: it waits out any network connection, shows the
 * current mode, initializes its content, and updates it every frame until a tab change or view
 * mode change sets mUpdate. It then hides the content and unloads unused assets before rebuilding.
 * Item and tab callbacks are routed by mMode.
 */
using System.Collections;
using System.Collections.Generic;
using SelbeDex;
using Galvarex.Home;
using Galvarex.MD;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Galvarex.Network;
using System;

namespace Galvarex.Game {
public class CEventPoint : CEventMenu{
	/// <summary>
	/// These values double as indices into mPointNodes and mScrollViews and match the tab indices
	/// handled in OnTab, so their order must stay in step.
	/// </summary>
	private enum Mode{
		Achievement,
		Exchange
	}

	private Mode mMode;
	private Transform[] mPointNodes;         // 配下あるモードの基本ノード
	private Transform[] mScrollViews;        // 配下あるモードのスクロールビューノード
	//
	private CAchievementList mAchievementList;
	private CEventExchangeItemList mExchangeList;

	private IEnumerator Start(){
		mUpdate = false;
		mMode = Mode.Achievement;

		// 配下取得
		int tabCount = Enum.GetNames(typeof(Mode)).Length;
		mPointNodes = new Transform[tabCount];
		mScrollViews = new Transform[tabCount];
		{ // Set/Get refs
			mPointNodes[0] = transform.Find("Window_Achievement_Pt");
			mPointNodes[1] = transform.Find("Window_Possess_Item");

			mScrollViews[0] = transform.Find("List_Event_Shop/Base/Scroll View_Achievement_Pt");
			mScrollViews[1] = transform.Find("List_Event_Shop/Base/Scroll View_Exchange");
		}
		yield return CommonInit();

		//タブ
		CreateTabGroup(transform.Find("List_Event_Shop/Base/Tab_List_Category"), tabCount, (int)mMode);
		for(int i = 0;i < tabCount;i++){
			SetTabBadge(i, 0);
		}

		DispContent(false);

		// Resetting mUpdate here lets the inner loop run until the next tab or view mode change.
		while( true ){
			mUpdate = false;

			// 通信接続待ち
		 	yield return new WaitWhile(() =>CNetworkRequest.isStatusConnecting );
		 	DispContent(true);

			// コンテンツ初期化
			ContentInit();

			while( !mUpdate ){
				ContentUpdate();

				yield return null;
			}
			DispContent(false);
			// Each rebuild unloads assets left unreferenced by the previous content.
			Resources.UnloadUnusedAssets();
		}
	}

	private void Update(){
		mButtonControl?.Update();
	}

	public override void OnItemBase(int index){
		switch(mMode){
			case Mode.Achievement:		OnBaseAchievement(index);	break;
			case Mode.Exchange:			OnBaseExchange(index); 		break;
		}
	}

	/// <summary>
	/// Only the exchange mode has a detail action; in achievement mode the call does nothing.
	/// </summary>
	public override void OnItemDetail(int index){
		switch(mMode){
			case Mode.Exchange:			OnDetailExchange(index);	break;
		}
	}

	public override void OnTab(int index){
		switch( index ){
			case 0:	mMode = Mode.Achievement;	break;
			case 1:	mMode = Mode.Exchange;		break;
		}
		mUpdate = true;
	}

	/// <summary>
	/// Hides both modes' nodes first, so only the current mode's pair can be visible; passing false
	/// hides everything.
	/// </summary>
	public override void DispContent(bool sw) {
		mPointNodes[0].gameObject.SetActive(false);
		mPointNodes[1].gameObject.SetActive(false);

		mScrollViews[0].gameObject.SetActive(false);
		mScrollViews[1].gameObject.SetActive(false);

		if (sw == true) {
			mPointNodes[(int)mMode].gameObject.SetActive(true);

			mScrollViews[(int)mMode].gameObject.SetActive(true);
		}
	}

	// コンテンツ初期化
	private void ContentInit() {
		switch(mMode){
			case Mode.Achievement:
				ContentInitAchievement(
					mScrollViews[0],
					mPointNodes[0],
					mAchievementList,
					_OnViewModeChange
				);
				break;
			case Mode.Exchange:
				ContentInitExchange(
					mScrollViews[1],
					mPointNodes[1],
					mExchangeList,
					""
				);
				break;
		}
	}

	// コンテンツ更新
	private void ContentUpdate(){
		switch( mMode ){
			case Mode.Achievement: 	ContentUpdateAchievement(mScrollViews[0]); 	        break;
			case Mode.Exchange: 	ContentUpdateExchange(mScrollViews[1]);				break;
		}
	}

	private void _OnViewModeChange() {
		mUpdate = true;
	}
}
}// namespace Galvarex.Game
