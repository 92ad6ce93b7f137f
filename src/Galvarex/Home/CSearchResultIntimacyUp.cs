/*
 * Shows one character's intimacy increase. Open fills the before and after values, collects the
 * rewards of every intimacy level crossed plus a secret-memo line, and restarts two state machines
 * that Update advances together. m_InfoMode shows the reward list and, after two seconds, waits
 * for a touch. m_Mode plays the character animations, waits for the CAdv scene, then needs that
 * touch to play the closing clip. IsEnd becomes true once the clip and the scene have both
 * stopped, and the owner then calls Close.
 */
using UnityEngine;
using Obdanor.Feature;
using TMPro;
using Galvarex.Adv;
using Galvarex.Game;
using CParameter = Galvarex.Game.CCharacters.CParameter;

namespace Galvarex.Home
{
	/// <summary>
	/// 探索結果処理クラス.
	/// </summary>
	public class CSearchResultIntimacyUp : MonoBehaviour
	{
		/// <summary>モード.</summary>
		private enum MODE
		{
			NONE,	// なし.
			IN,		// 掲示
			STAY,	// 一定時間表示
			OUT,	// 待ち（ダイアログとか）
			END,	// 表示終了
		};
		private MODE m_Mode = MODE.NONE;
		private MODE m_CharMode = MODE.NONE;
		private MODE m_InfoMode = MODE.NONE;

		/// <summary>アニメーション</summary>
		private SelbeDex.CAnimation m_Anm = null;
		private Animator m_AnmInfo = null;
		private SelbeDex.CInput m_Input = null;
		private int m_RewardCount = 0;
		/// <summary>タッチするとＥＮＤになるテキスト</summary>
		private GameObject m_TouchText = null;

		/// <summary>
		/// One reward row: reward data with its count, or, with null data, a memo text.
		/// param.m_Intimacy indexes the 11-entry suffix table, so it must be 0 to 10: 0 adds no
		/// suffix and 3 adds "③". The name comes from the heroine setting when m_Heroine is
		/// nonzero.
		/// </summary>
		public class CRewardInfo
		{
			public Galvarex.MD.DItemRewardData m_Data = null;
			public int m_Count = 0;
			public string m_strMsg = null;

			public CRewardInfo(Galvarex.MD.DItemRewardData reward, int count, CParameter param = null)
			{
				m_Data = reward;
				m_Count = count;
				if(param != null)
				{
					var index = new string[]{"", "①","②","③","④","⑤","⑥","⑦","⑧","⑨","⑩"}[param.m_Intimacy];
					var name = param.m_Heroine != 0 ? param.m_HeroineSettingData.m_sName : param.m_SettingData.m_sName;
					m_strMsg = name + "の秘密メモ" + index;
				}
			}
		}

		private System.Collections.Generic.List<CRewardInfo> m_lstRewardInfo = new System.Collections.Generic.List<CRewardInfo>();

		private CParameter m_Param = null;

		private string m_strChrID = null;

		private uint m_Time = 0;

		private bool m_bEnd = false;
		/// <summary>終了したか.</summary>
		public bool IsEnd() { return m_bEnd; }

		/// <summary>
		/// Object_Search_Act supplies the touch prompt; the three reward panels are emptied so no
		/// stale rows show before the first Open.
		/// </summary>
		public void Init(Transform Object_Search_Act)
		{
			m_TouchText = Object_Search_Act.Find("Text_Touch").gameObject;
			m_Anm = CSearch.m_Instance.GetAnm();
			m_AnmInfo = transform.Find("Information").gameObject.GetComponent<Animator>();
			SetRewardInfoUI(transform.Find("Information/Information02"), null);
			SetRewardInfoUI(transform.Find("Information/Information03"), null);
			SetRewardInfoUI(transform.Find("Information/Information04"), null);
		}

		public void Open(CParameter before_param, CParameter after_param)
		{
			gameObject.SetActive(true);
			m_TouchText.SetActive(false);

			transform.Find("Characters/single/Image_Chara").gameObject.SetActive(false);
			CAdv.SceneSettingCharaEnhance(0, after_param, CGameVoice.Category.intimacy, null, after_param.m_Intimacy);

			// 表示更新.
			var infomation1 = transform.Find("Information/Information01");
			infomation1.Find("Text_Basic").gameObject.GetComponent<TextMeshProUGUI>().text = before_param.m_Intimacy.ToString();
			infomation1.Find("Text_After").gameObject.GetComponent<TextMeshProUGUI>().text = after_param.m_Intimacy.ToString();

			m_lstRewardInfo.Clear();
			// Reward groups are listed per intimacy level, with entry i-1 holding level i.
			// Example: before 2 and after 4 read entries 2 and 3, the groups for levels 3 and 4;
			// nothing is read when intimacy did not rise. Groups or rewards missing from the data
			// are skipped.
			string [] str_rewards = before_param.m_Heroine != 0 ? before_param.m_HeroineData.m_sIntReward : before_param.m_Data.m_sIntReward;
			for(int i = before_param.m_Intimacy + 1; i <= after_param.m_Intimacy; i++)
			{
				var setting = MD.DItemRewardGroup.GetData(str_rewards[i - 1]);
				if(setting != null)
				{
					for(int j = 0; j < setting.m_Reward.Length; j++)
					{
						var reward = setting.m_Reward[j];
						var reward_item = MD.DItemReward.GetData(reward.m_sID);
						if(reward_item != null)
							m_lstRewardInfo.Add(new CRewardInfo(reward_item, reward.m_iMax, null));
					}
				}
			}

			// A memo row is added when the flavor list reaches the new level, e.g. level 3 with
			// three flavors.
			if(after_param.m_Intimacy <= after_param.m_lstFlavor.Count)
			{
				m_lstRewardInfo.Add(new CRewardInfo(null, 0, after_param));
			}
			// Rows are only hidden here; Update's IN step fills Information02 later.
			SetRewardInfoUI(transform.Find("Information/Information02"), null);
			SetRewardInfoUI(transform.Find("Information/Information03"), null);
			SetRewardInfoUI(transform.Find("Information/Information04"), null);

			m_Param = after_param;
			CSound.PlaySE(10007);

			// Both machines restart from IN, so each Open drives one full pass.
			m_InfoMode = m_Mode = m_CharMode = MODE.IN;
			m_bEnd = false;
		}

		public void Close()
		{
			gameObject.SetActive(false);
			m_TouchText.SetActive(false);
		}

		private void Start()
		{
			m_Input = new SelbeDex.CInput();
			// 親愛度表示をCanvasを設定して前面に表示.
			var canvas = transform.Find("Information").gameObject.AddComponent<Canvas>();
			// The added Canvas gets its sorting one frame later through OneFrame; the check skips
			// this if the canvas was destroyed in between.
			StartCoroutine(OneFrame(() =>
			{
				if (canvas)
				{
					canvas.overrideSorting = true;
					CCanvasOrder.SetPriority(canvas, CCanvasOrder.EPriority.Home_Menu_Base);
				}
			}));
		}

		private System.Collections.IEnumerator OneFrame(System.Action callback)
		{
			yield return null;
			callback();
		}

		private void Update()
		{
			switch(m_InfoMode)
			{
				case MODE.IN:
					// Information02 shows every collected reward at once, or is hidden when there
					// are none; Information03 and 04 stay empty.
					m_RewardCount = 0;
					if(m_RewardCount < m_lstRewardInfo.Count)
					{
						transform.Find("Information/Information02").gameObject.SetActive(true);
						SetRewardInfoUI(transform.Find("Information/Information02"));
						m_RewardCount++;
					}
					else
					{
						transform.Find("Information/Information02").gameObject.SetActive(false);
					}
					m_AnmInfo.SetTrigger("In");
					m_Time = SelbeDex.CTime.GetTimeMillis();
					m_InfoMode = MODE.STAY;
					break;
				case MODE.STAY:
					// Touches in the first two seconds are ignored.
					if(SelbeDex.CTime.GetTimeMillis() - m_Time >= 2000)
					{
						if(m_Input.IsTouchStart())
						{
							m_InfoMode = MODE.END;
						}
					}
					break;
				case MODE.OUT:
					break;
				case MODE.END:
					break;
			}

			// Runs after the info switch, so a touch that moves m_InfoMode to END in this frame is
			// also tested by the OUT case in the same frame.
			switch(m_Mode)
			{
			case MODE.IN:
				m_Anm.PlayIndex(9);
				m_Mode = MODE.STAY;
				break;
			case MODE.STAY:
				if (!m_Anm.IsPlaying())
				{
					// The closing loop starts once the entry clip has stopped and either no CAdv
					// scene is playing or its enhance part has ended.
					if(!CAdv.IsPlaying() || CAdv.IsEnhanceAdvEnd())
					{
						m_TouchText.SetActive(true);
						m_Anm.PlayIndex(10);
						m_Mode = MODE.OUT;
					}
				}
				break;
			case MODE.OUT:
				// Needs the reward list finished and a touch; a running scene is told to end so
				// END can wait for both.
				if(m_InfoMode == MODE.END && m_Input.IsTouchStart())
				{
					m_Anm.PlayIndex(11);
					if(CAdv.IsPlaying())
					{
						CAdv.SetEnd(10);
					}
					m_Mode = MODE.END;
				}
				break;

			case MODE.END:
				if(!m_Anm.IsPlaying() && !CAdv.IsPlaying())
				{
					m_bEnd = true;
				}
				break;
			}
		}

		/// <summary>
		/// Hides every row, then fills one per reward, cloning the first row when rows run short;
		/// null data makes a memo row, and other reward types leave their row shown as it was.
		/// </summary>
		void SetRewardInfoUI(Transform t)
		{
			var layout1 = t.Find("Layout_01");
			foreach(Transform child in layout1)
			{
				child.gameObject.SetActive(false);
			}

			var child_o = layout1.GetChild(0).gameObject;
			var child_count = layout1.childCount;
			for(int i = 0; i < m_lstRewardInfo.Count; i++)
			{
				var child = (i < child_count ? layout1.GetChild(i) : Instantiate<GameObject>(child_o, layout1).transform );
				child.gameObject.SetActive(true);
				var info = m_lstRewardInfo[i];
				if(info.m_Data == null)
				{
					SetFlaverUI(child, info.m_strMsg);
				}
				else
				if(info.m_Data.m_eRewardType == MD.DItemRewardData.RewardType.Item || info.m_Data.m_eRewardType == MD.DItemRewardData.RewardType.IllusionStone)
				{
					SetRewardItemUI(child, info);
				}
				else
				if(info.m_Data.m_eRewardType == MD.DItemRewardData.RewardType.ParameterBonus)
				{
					SetRewardParameterUI(child, info);
				}
			}
		}

		/// <summary>
		/// The icon file and bundle type come from the reward data; the name gets the count
		/// appended, so a count of 3 adds " ×3".
		/// </summary>
		void SetRewardItemUI(Transform t, CRewardInfo info)
		{
			// アイテムアイコン設定.
			SelbeDex.UtDefine.EAssetBundleType ic;
			string str_filename = info.m_Data.GetIconFilename(out ic);
			
			var icon = t.Find("Icon_Item").gameObject;
			icon.SetActive(true);
			icon.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate(str_filename, ic, 0.5f, 0.5f, 1);
			
			// アイテム名前設定.
			string type_name = "";
			string str_name;
			{
				str_name = info.m_Data.GetNameAndDetail(out type_name, true);
			}

			// アイテムの名前 xNUM.
			str_name += string.Format(" ×{0}", info.m_Count);

			var text_itemname = t.Find("Text_ItemName").gameObject;
			text_itemname.SetActive(true);
			text_itemname.GetComponent<TextMeshProUGUI>().text = str_name;

			t.Find("Text_Acquisition").gameObject.SetActive(true);
		}

		void SetRewardParameterUI(Transform t, CRewardInfo info)
		{
			t.Find("Icon_Item").gameObject.SetActive(false);
			var setting = MD.DItemCharaAddParam.GetData(info.m_Data.m_sParmBonus);
			// Parameter bonuses show the bonus description and amount, with no icon or acquisition
			// label.
			var text = "　" + setting.m_sInfo + " +" + SelbeDex.CString.ChangeCommaNumber(setting.m_iQty);
			var text_itemname = t.Find("Text_ItemName").gameObject;
			text_itemname.SetActive(true);
			text_itemname.GetComponent<TextMeshProUGUI>().text = text;
			t.Find("Text_Acquisition").gameObject.SetActive(false);
		}

		void SetFlaverUI(Transform t, string str_msg)
		{	
			t.Find("Icon_Item").gameObject.SetActive(false);
			var text_itemname = t.Find("Text_ItemName").gameObject;
			text_itemname.SetActive(true);
			text_itemname.GetComponent<TextMeshProUGUI>().text = "　" + str_msg;
			t.Find("Text_Acquisition").gameObject.SetActive(true);
		}

		/// <summary>
		/// This overload hides every row and fills none.
		/// </summary>
		void SetRewardInfoUI(Transform t, CRewardInfo reward_info)
		{
			var layout1 = t.Find("Layout_01");
			foreach(Transform child in layout1)
			{
				child.gameObject.SetActive(false);
			}
		}
	}
}
