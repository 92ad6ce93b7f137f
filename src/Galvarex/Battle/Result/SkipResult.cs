/*
 * Shows a scrolling window of per-battle results for skipped battles: experience and coin gained,
 * plus sorted reward drops for each battle. Parameter.Init turns the server JSON into ResultUnit
 * entries. BattleResult then calls SetGameObject, which attaches this component, and polls IsEnd.
 * Start clones panels to match the result count and fills them in. Update waits for the open
 * animation, then auto-scrolls a long list from top to bottom while the OK button reads as skip.
 * On a scrolling list the first press only stops the scroll, and a later press plays the close
 * animation and ends at Closed.
 */
using System;
using System.Collections.Generic;
using Galvarex;
using Galvarex.Game;
using Galvarex.MD;
using Obdanor;
using Obdanor.Feature;
using SelbeDex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SelbeDex.Json;

using Text = TMPro.TMP_Text;
using Inters = System.ValueTuple<Galvarex.MD.DItemRewardData, long>;
using static Galvarex.MD.DItemRewardData;
using static SelbeDex.CString;

namespace Galvarex.Battle.Result
{
	/// <summary>
	/// スキップリザルト
	/// </summary>
	public class SkipResult : MonoBehaviour
	{

		/// <summary>
		/// Carries parsed results between BattleResult and the window. Init must run before
		/// SetGameObject, because Start reads mResult, and IsEnd works only after SetGameObject has
		/// set mUpdateTask.
		/// </summary>
		public class Parameter : BattleResult.ISequenceParameter
		{
			public List<ResultUnit> mResult;

			public SkipResult mUpdateTask;

			BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence ()
			{
				return BattleResult.Sequence.SkipResult;
			}

			string BattleResult.ISequenceParameter.GetPrefab ()
			{
				return "Window_Dialg_Drop_Reward_Result.prefab";
			}

			void BattleResult.ISequenceParameter.SetGameObject ( BattleResult instance , GameObject go )
			{
				// Unity calls Start on a later frame, so Initialize runs first and mParam is
				// already set when Start builds the panels.
				mUpdateTask = go.AddComponent<SkipResult>();
				mUpdateTask.Initialize( instance , this );
			}

			bool BattleResult.ISequenceParameter.IsEnd ()
			{
				return mUpdateTask.IsEnd();
			}


			//--- プライベート. --------------------.

			//データが存在するかどうか.
			public bool IsExist()
			{
				// False both for a list that was never built and for one that Init built from JSON
				// with no results or an empty list.
				return mResult!=null && mResult.Count>0;
			}

			//ドロップデータを生成する.
			List<Drop> _CreateDrop(JsonNode json)
			{
				// Builds drops for one reward entry's objects list. If any object names a reward
				// ID missing from DItemReward, or one flagged m_bLoseFlag, the whole entry yields
				// null and drops already built for it are discarded. Objects without an id are
				// skipped. Count defaults to 1 when number is absent, and drops with count 0 are
				// left out.
				List<Drop> drops = new List<Drop>();
				if( json.KeyIsValid("objects") )
				{
					JsonNode objects = json["objects"];
					for( int midx=0; midx<objects.Count; midx++ )
					{
						Drop drop = new Drop();
						JsonNode m = objects[midx];

						if( m.KeyIsValid("id") )
						{
							string i_ItemRewardDataID = m["id"].GetString();

							drop.item = DItemReward.GetData(i_ItemRewardDataID);

							if(drop.item == null)
							{
								//DItemRewardDataが存在しない.
								return null;
							}

							if(drop.item.m_bLoseFlag)
							{
								return null;
							}

							if( m.KeyIsValid("number") )
							{
								drop.count = m["number"].GetLong();
							}

							//被ったら+何個.
							if( m.KeyIsValid("addition") )
							{
								drop.addition = m["addition"].GetLong();
							}

							// A missing addition key and an addition of 0 both end up as -1, the
							// field's default, before the value reaches SetOpenReward.
							if(drop.addition == 0)
							{
								drop.addition = -1;//Old API.
							}

							if(drop.count != 0)
							{
								drops.Add(drop);
							}
						}
					}
				}
				return drops;
			}

			//結果を作成する.
			public void Init(JsonNode json)
			{
				// Replaced on every call, so a second Init discards earlier results. Without a
				// results list it stays empty and IsExist returns false.
				mResult = new List<ResultUnit>();

				if( json.KeyIsValid("results") )
				{
					if( json["results"].IsList())
					{
						JsonNode results = json["results"];

						for( int listidx=0; listidx<results.Count; listidx++ )
						{
							JsonNode result = results[listidx];

							ResultUnit unit = new ResultUnit();
							// Gains are after minus before: rank_exp before 1200 and after 1450
							// give mExp 250, and the coin gain is computed the same way.
							unit.mExp = result["rank_exp"]["after"].GetLong() - result["rank_exp"]["before"].GetLong();
							unit.mOp  = result["coin"]["after"].GetLong()     - result["coin"]["before"].GetLong();

							// Drops from the three reward lists are merged into one list per
							// battle before sorting. An entry for which _CreateDrop returns null
							// adds nothing.
							JsonNode objlist = result["drops_reward"];
							for( int i=0; i<objlist.Count; i++ )
							{
								List<Drop> drops = _CreateDrop(objlist[i]);
								if(drops != null)
								{
									unit.mDrops.AddRange(drops);
								}
							}

							objlist = result["first_clear_reward"];
							for( int i=0; i<objlist.Count; i++ )
							{
								List<Drop> drops = _CreateDrop(objlist[i]);
								if(drops != null)
								{
									unit.mDrops.AddRange(drops);
								}
							}

							objlist = result["common_clear_reward"];
							for( int i=0; i<objlist.Count; i++ )
							{
								List<Drop> drops = _CreateDrop(objlist[i]);
								if(drops != null)
								{
									unit.mDrops.AddRange(drops);
								}
							}

							// Uses Drop's CompareTo, so the display order comes from sort rank and
							// chest number, not from the server's order.
							unit.mDrops.Sort();

							//結果に格納.
							mResult.Add(unit);
						}
					}
				}
			}

			//ドロップ情報.
			//リザルトの報酬はItem型.
			//敵からのドロップはDrop型.
			//あまりいいやり方ではない.
			public class Drop : System.IComparable
			{
				public DItemRewardData item;
				public long count = 1;
				public long addition = -1;

				/// <summary>
				/// Orders by GetResultSortRank ascending. On equal rank the chest number from
				/// GetTreasureChestFilename decides, higher first (b_id minus a_id). On an equal
				/// number the reward IDs are compared as strings. Example: ranks 2 and 5 return -3,
				/// so the rank 2 drop comes first.
				/// </summary>
				int IComparable.CompareTo(object _other)
				{
					Drop other = _other as Drop;
					
					int a = item.GetResultSortRank();
					int b = other.item.GetResultSortRank();

					if(a == b)
					{
						int a_id;
						item.GetTreasureChestFilename(out a_id);

						int b_id;
						other.item.GetTreasureChestFilename(out b_id);

						if(a_id == b_id)
						{
							return item.m_sID.CompareTo(other.item.m_sID);
						}
						else 
						{
							return b_id - a_id;
						}
					}
					else 
					{
						return a - b;
					}
				}
			}

			/// <summary>
			/// One battle's result: rank experience gain, coin gain and the sorted drops. mDrops
			/// starts empty so Init can append to it directly.
			/// </summary>
			public class ResultUnit
			{
				public long mExp;
				public long mOp;
				public List<Drop> mDrops = new List<Drop>();
			}
		}





		enum Sequence
		{
			Open,
			Scroll,
			Idle,
			Close,
			Closed,
		}

		/// <summary>
		/// Starts at Open, the enum's default value, and moves to Idle once the open animation
		/// ends. The second OK press moves it to Close, and the out animation ending moves it to
		/// Closed. The auto-scroll runs as a coroutine during Idle.
		/// </summary>
		private Sequence mSequence;
		private BattleResult mBattleResult;
		private Parameter  mParam;

		private CAnimation mAnimation;
		private CButtonCtr mButtonControl;


		//一気にスキップしないように.
		private bool mScrollStop = false;
		private ScrollRect mScrollRect;
		private CButton mOkButton;


		public void Initialize( BattleResult parent , Parameter param )
		{
			mBattleResult = parent;

			mParam = param;
		}


		public bool IsEnd()
		{
			return mSequence == Sequence.Closed;
		}



		//--- MonoBehavior.

		private void Awake()
		{

		}


		private void Start()
		{
			mAnimation = new CAnimation(GetComponent<Animator>());
			mAnimation.SetInOut("com_window_dialog_act_in","com_window_dialog_act_out");
			mAnimation.PlayIn();

			CSound.PlaySE(CSnddef.SE_OPEN);


			//----
			mButtonControl = new CButtonCtr();
			mButtonControl.Initialize(mBattleResult.mCanvas as RectTransform);

			//----
			Transform root = transform.Find("window/Base/Scroll View/Viewport/Content");

			// Clones the first panel as a template until there is one panel per result. With fewer
			// results than panels, add is negative, nothing is cloned and the extra panels are
			// hidden below. At least one panel must exist under Content.
			int add = mParam.mResult.Count - root.childCount;

			for( int i=0; i<add; i++ )
			{
				Instantiate( root.GetChild(0).gameObject , root );
			}

			//---
			for( int i=0; i<mParam.mResult.Count; i++ )
			{
				_InitPanel(root.GetChild(i) , i , mParam.mResult[i] );
			}

			//---
			for( int i=mParam.mResult.Count; i<root.childCount; i++ )
			{
				root.GetChild(i).gameObject.SetActive(false);
			}

			//---
			transform.Find("window/Base/Scroll View/Viewport/Mask")?.gameObject.SetActive(false);


			//--


			mOkButton = mButtonControl.AddButton(
				"onClose",
				transform.Find("window/Base/Button/Btn_Ok").gameObject,
				_OnClose,
				null , null , null , null , null
			);



			//---
			//リザルトのボタンを封印.
			mBattleResult.SwitchTouchToNext(false);

			//ワインドアップ.
			CSound.PlaySE(CSnddef.SE_OPEN);

			//---
			mScrollRect = transform.Find("window/Base/Scroll View").GetComponent<ScrollRect>();


			//---
			mSequence = Sequence.Open;
		}


		private void Update()
		{
			switch( mSequence )
			{
			case Sequence.Open:
				if( !mAnimation.IsPlaying() )
				{
					// Chooses between auto-scroll and no scroll by height. A 400-high view with
					// 900-high content scrolls. Content of 400 or less shows the OK button at once
					// and marks the scroll as already stopped.
					float scroll_size_y = (mScrollRect.transform as RectTransform).sizeDelta.y;
					float content_size_y = (transform.Find("window/Base/Scroll View/Viewport/Content") as RectTransform).sizeDelta.y;

					if(scroll_size_y < content_size_y)
					{
						//ロングリザルト.
						mScrollStop = false;
						StartCoroutine(_ScrollView());
					}
					else 
					{
						//ショートリザルト.
						mScrollStop = true;
						mOkButton.m_GameObj.SetActive(true);
					}

					mSequence = Sequence.Idle;
				}

				break;

			case Sequence.Idle:
				// The button controller is updated only in Idle, not while the open or close
				// animation plays.
				mButtonControl.Update();
				break;

			case Sequence.Close:
				if( !mAnimation.IsPlaying() )
				{
					// IsEnd turns true here, which lets BattleResult move past this sequence.
					mSequence = Sequence.Closed;
				}
				break;

			case Sequence.Scroll:
				break;
			}
		}


		//閉じる。
		private void _OnClose( CButton btn )
		{
			// mScrollStop is false only while the auto-scroll coroutine runs. A press then only
			// sets it, and the coroutine stops on its next frame, snaps to the bottom and relabels
			// the button, so only the following press closes the window.
			if(!mScrollStop)
			{
				//SE.
				CSound.PlaySE(CSnddef.SE_SELECT);

				mScrollStop = true;
				return;
			}

			//戦闘リザルト決定.
			CSound.PlaySE(CSnddef.SE_OK);

			//---
			mSequence = Sequence.Close;

			mAnimation.PlayOut();
		}



		//リザルトでの表示で使用した描画専用の関数.
		private void _InitPanel( Transform root , int index , Parameter.ResultUnit result )
		{
			//バトルNの表示.
			GameObject battle_num = root.Find("Info/Text_Title").gameObject;
			// Panels are numbered from 1: index 0 shows Battle 1.
			battle_num.GetComponent<Text>().text = string.Format("Battle {0}", index+1);

			//経験値の表示.
			GameObject exp_num = root.Find("Info/Text_PlayerEXP/Text_PlayerEXP_Num").gameObject;
			exp_num.GetComponent<Text>().text = "+"+ChangeCommaNumberL(result.mExp);

			//OPの表示.
			GameObject op_num = root.Find("Info/Icon_Coin/Text_OP_Num").gameObject;
			op_num.GetComponent<Text>().text = "+"+ChangeCommaNumberL(result.mOp);


			//----
			//ドロップ品の表示.
			//報酬総数の表示
			Transform comp_root = root.Find("Reward_Item_List");

			// Same template cloning as the panel list: the first reward slot is copied until there
			// is one slot per drop, and unused slots are hidden after the loop.
			int add = result.mDrops.Count - comp_root.childCount;

			for( int i=0; i<add; i++ )
			{
				Instantiate( comp_root.GetChild(0).gameObject , comp_root );
			}

			//---
			for( int i=0; i<result.mDrops.Count; i++ )
			{
				// Each slot's first child gets the item and count as a tuple plus the addition
				// value, which is -1 when the server sent none.
				mBattleResult.SetOpenReward(comp_root.GetChild(i).GetChild(0), new Inters(result.mDrops[i].item, result.mDrops[i].count), result.mDrops[i].addition);

				//---
				string name;
				bool invalid = ""==result.mDrops[i].item.GetNameAndDetail(out name,false);//打ち込みでPTアイテムを生成する人がいたのでDropの段階でフィルター..元CreateDrop.Add()

				//---------------
				Transform image = comp_root.GetChild(i).GetChild(0).Find("Image");//何でネストしていがるんだ..
				if (image!=null)
				{
					// The Image's Button is enabled and registered with the item as its parameter,
					// which _OnItemDetail reads back to pick the detail window.
					image.GetComponent<Button>().enabled = true;
					mButtonControl.AddButton("itemDetail", image.gameObject, _OnItemDetail, null , null , null , null , null).SetParamObject(result.mDrops[i].item);
				}
			}
			for( int i=result.mDrops.Count; i<comp_root.childCount; i++ )
			{
				comp_root.GetChild(i).gameObject.SetActive(false);
			}
		}


		//ボタンの文字を変更する.
		private void _SetButtonFace(string str)
		{
			// Passing true includes inactive children, so the labels change even while the button
			// is hidden.
			var texts = mOkButton.m_GameObj.GetComponentsInChildren<Text>(true);
				foreach( Text text in texts )
				{
					text.text = str;
				}
		}



		//アイテム詳細.
		private void _OnItemDetail( CButton btn )
		{
			// Returns early when the pressed button carries no DItemRewardData.
			DItemRewardData data = btn.GetParamObject() as DItemRewardData;
			if(data == null)
			{
				return;
			}

			//ボタンを押した場合の詳細ウインドウの出現.
			int sortingOrder = gameObject.GetComponentInParent<Canvas>().sortingOrder;

			switch(data.m_eRewardType)
			{
			case RewardType.Item:
				CSound.PlaySE(CSnddef.SE_OK);
				StartCoroutine(CItemDetailWindow.Open(DItemSetting.GetData(data.m_sItemID), mBattleResult.mResultContents));
				break;
			case RewardType.IllusionStone:
				CSound.PlaySE(CSnddef.SE_OK);
				StartCoroutine(CItemDetailWindow.Open(DItemIllusionStone.GetData(data.m_sIllsStnID), mBattleResult.mResultContents));
				break;
			case RewardType.Fragment:
				CSound.PlaySE(CSnddef.SE_OK);
				Galvarex.Home.CFragmentDetail.SetPriority(sortingOrder + 1);
				Galvarex.Home.CFragmentDetail.SetFragment(DFragment.GetData(data.m_sFragmentID));
				Galvarex.Home.CFragmentDetail.SceneSettingFromBattle(null, null);//外観概念違うから
				break;
			// Parameter bonuses and characters open no window and play no sound.
			case RewardType.ParameterBonus://パラメータとキャラはない.
				break;
			case RewardType.Character:
				break;
			}
		}



		//スクロールビュー.
		private IEnumerator _ScrollView()
		{
			// Vertical dragging stays off while the coroutine drives normalizedPosition. The step
			// v starts at 1/120 and grows by 1/1200 each frame, so after k frames p equals (10k +
			// k(k-1)/2)/1200. That first reaches 1 at k = 41, where 410 + 820 = 1230.
			mScrollRect.vertical = false;

			_SetButtonFace("スキップ");

			//---
			mOkButton.m_GameObj.SetActive(true);

			//---
			float p = 0.0f;
			float v = 1.0f / 120.0f;

			while(p < 1.0f)
			{
				if(mScrollStop)
				{
					break;
				}

				p += v;
				v += 1.0f / 1200.0f;
				// y runs from 1 at the top to 0 at the bottom as p grows.
				mScrollRect.normalizedPosition = new UnityEngine.Vector2(0.0f,1.0f-p);

				yield return null;
			}

			// Reached both when the scroll is stopped and when it finishes. The flag makes the
			// next OK press close the window, and the position is forced to the bottom because p
			// may overshoot 1 or the loop may break early.
			mScrollStop = true;

			mScrollRect.normalizedPosition = new UnityEngine.Vector2(0.0f,0.0f);
			mScrollRect.vertical = true;


			//----
			_SetButtonFace("O　K");
		}
	}
}
