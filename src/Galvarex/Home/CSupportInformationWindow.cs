/*
 * Shows a support result window with two views that _SwitchView toggles: a support summary of
 * count, gained and held friend points, and a per-type breakdown of points. Init registers the
 * buttons and maps each type key to its point text. Open fills both views, highlights every type
 * that ties for the highest points, and ends on the summary view. Closing, either plainly or
 * through the organization button, leads to OnEnd, which destroys the window and then runs the
 * follow-up screens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Obdanor.Feature;
using SelbeDex;
using DG.Tweening;
using Galvarex.Game;
using Galvarex.MD;
using TMPro;

namespace Galvarex.Home
{
	public class CSupportInformationWindow : DetailWindowBase
	{
		public override void Init()
		{
			mOnSupportSettings = false;
			// The OK button closes the window without opening support settings.
			mButtonControl.AddButton("close", transform.Find("window/Btn/button_ok").gameObject, delegate (CButton b) { _OnClose(true); } );
			mTypeToNode = new Dictionary<string, TMP_Text>();
			mDetailView = transform.Find("window/Content_Details_Point");
			mSupportView = transform.Find("window/Content_Friend_Point");
			mToDetailButton = transform.Find("window/Btn/button_type_info");
			mToSupportButton = transform.Find("window/Btn/button_support_organization");
			// The info button toggles the view, and the organization button closes the window with
			// the support-settings flag set.
			mButtonControl.AddButton("switch", mToDetailButton.gameObject, _SwitchView);
			mButtonControl.AddButton("switch", mToSupportButton.gameObject, _OnOrganization);
			// Keys must match those in SupportDescription.mEachTypePoints, since Open looks points
			// up by them.
			mTypeToNode["type_all"] = mDetailView.Find("All/Text_Type/Num_Point").gameObject.GetComponent<TMP_Text>();
			mTypeToNode["type_braver"] = mDetailView.Find("Braver/Text_Type/Num_Point").gameObject.GetComponent<TMP_Text>();
			mTypeToNode["type_shooter"] = mDetailView.Find("Shooter/Text_Type/Num_Point").gameObject.GetComponent<TMP_Text>();
			mTypeToNode["type_penetrator"] = mDetailView.Find("Penetrator/Text_Type/Num_Point").gameObject.GetComponent<TMP_Text>();
			mTypeToNode["type_mystic"] = mDetailView.Find("Mystic/Text_Type/Num_Point").gameObject.GetComponent<TMP_Text>();
			mTypeToNode["type_strider"] = mDetailView.Find("Strider/Text_Type/Num_Point").gameObject.GetComponent<TMP_Text>();
			mTypeToNode["type_crusher"] = mDetailView.Find("Crusher/Text_Type/Num_Point").gameObject.GetComponent<TMP_Text>();
			mTypeToNode["type_trickstar"] = mDetailView.Find("Trickster/Text_Type/Num_Point").gameObject.GetComponent<TMP_Text>();
			mTypeToNode["type_ignite"] = mDetailView.Find("Ignite/Text_Type/Num_Point").gameObject.GetComponent<TMP_Text>();
			mTypeToNode["type_extend"] = mDetailView.Find("Ex/Text_Type/Num_Point").gameObject.GetComponent<TMP_Text>();
		}

		public override void OnEnd()
		{
			Destroy(gameObject);
			// Set only by _OnOrganization, so support settings open only when the window was
			// closed that way.
			if (mOnSupportSettings)
			{
				CHomeSupportSet.SceneSetting();
			}
			CMissionNotifyManager.Active();
			if (CEventRemoveNotification.HasRemoveCharacter())
			{
				CEventRemoveNotification.Open();
			}
		}

		public void Open(SupportDescription supportDesc)
		{
			Transform transform = mSupportView.Find("Support_Count/Text_Title/Num_Count");
			transform.gameObject.GetComponent<TMP_Text>().text = SelbeDex.CString.ChangeCommaNumberL(supportDesc.mSupportCount);
			Transform transform2 = mSupportView.Find("Get_Point_Count/Text_Title/Num_Point");
			transform2.gameObject.GetComponent<TMP_Text>().text = Galvarex.MD.DSystemMessage.Format(SysMesColoredPoint, new object[] { SelbeDex.CString.ChangeCommaNumberL(supportDesc.mTakenFriendPoint) });
			Transform transform3 = mSupportView.Find("Possess_Point_Count/Text_Title/Num_Point");
			transform3.gameObject.GetComponent<TMP_Text>().text = SelbeDex.CString.ChangeCommaNumberL(supportDesc.mCurrentFriendPoint) + " pt";
			Transform transform4 = mSupportView.Find("Text_Attention");
			// The null-conditional skips the attention text when the node is absent.
			transform4?.gameObject.SetActive(supportDesc.mIsClipped);
			List<KeyValuePair<string, long>> values = new List<KeyValuePair<string, long>>();
			HashSet<string> set = new HashSet<string>();
			foreach (KeyValuePair<string, long> value in supportDesc.mEachTypePoints)
			{
				values.Add(value);
			}
			// Sorting descending puts the highest points first. The set then gathers every key
			// tied with it: braver 30, mystic 30 and shooter 10 highlight braver and mystic.
			values.Sort((KeyValuePair<string, long> a, KeyValuePair<string, long> b) =>
			{
				return b.Value.CompareTo(a.Value);
			});
			set.Add(values[0].Key);
			for (int i = 1; i < values.Count; i++)
			{
				if (values[i].Value == values[0].Value)
				{
					set.Add(values[i].Key);
				}
			}
			foreach (KeyValuePair<string, TMP_Text> value2 in mTypeToNode)
			{
				long value3 = 0L;
				// Types missing from the description show 0.
				supportDesc.mEachTypePoints.TryGetValue(value2.Key, out value3);
				if (set.Contains(value2.Key))
				{
					// Highlighted types tint the parent label and use the colored system message;
					// the rest use white and plain " pt" text.
					value2.Value.transform.parent.gameObject.GetComponent<TMP_Text>().color = new Color(0f, 253f / 255f, 254f / 255f);
					value2.Value.text = Galvarex.MD.DSystemMessage.Format(SysMesColoredPoint, new object[] { SelbeDex.CString.ChangeCommaNumberL(value3) });
				}
				else
				{
					value2.Value.transform.parent.gameObject.GetComponent<TMP_Text>().color = Color.white;
					value2.Value.text = SelbeDex.CString.ChangeCommaNumberL(value3) + " pt";
				}
			}
			// Setting Detail first makes _SwitchView flip to Simple, so the window opens on the
			// support summary.
			mMode = Mode.Detail;
			_SwitchView();
		}

		private void _SwitchView(CButton btn = null)
		{
			// Detail shows the breakdown and the organization button; Simple shows the summary and
			// the info button.
			mMode = (mMode == Mode.Detail) ? Mode.Simple : Mode.Detail;
			mDetailView.gameObject.SetActive(mMode == Mode.Detail);
			mSupportView.gameObject.SetActive(mMode != Mode.Detail);
			mToDetailButton.gameObject.SetActive(mMode != Mode.Detail);
			mToSupportButton.gameObject.SetActive(mMode == Mode.Detail);
		}

		private void _OnOrganization(CButton btn)
		{
			// Marks that OnEnd should open support settings after the window closes.
			mOnSupportSettings = true;
			_OnClose(true);
		}

		private const string SysMesColoredPoint = "M0010_06";
		private Dictionary<string, TMP_Text> mTypeToNode;
		private Mode mMode;
		private Transform mToDetailButton;
		private Transform mToSupportButton;
		private Transform mDetailView;
		private Transform mSupportView;
		private bool mOnSupportSettings;

		private enum Mode
		{
			Simple = 0,
			Detail = 1
		}
	}
}
