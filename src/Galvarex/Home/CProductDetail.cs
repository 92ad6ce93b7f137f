/*
 * Fills one book detail panel from DOpusBookRegistrationData: the title comes from the opus
 * category, the body from the introduction text, and author and illustrator names from their
 * master tables. With is2Line each name list fills the child texts of a two-line layout; otherwise
 * only the first author and illustrator IDs are shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Galvarex.MD;
using Galvarex.Game;
using Galvarex.Network;
using JsonNode = SelbeDex.Json.JsonNode;

namespace Galvarex.Home
{
	/// 書籍図鑑
	public class CProductDetail : MonoBehaviour
	{
		private DOpusBookRegistrationData mData;


		public void Init(DOpusBookRegistrationData data, bool is2Line)
		{
			mData = data;
			transform.Find("Base_Title_Detail_1/Detail_Line01/Text_TitleName").gameObject.GetComponent<TMP_Text>().text = DOpusCategory.GetData(data.m_sOpusCategoryID).m_sOpusCategory;
			transform.Find("Base_Title_Detail_1/Scroll View/Viewport/Text_TitleDetail").gameObject.GetComponent<TMP_Text>().text = data.m_sOpusIntroduction;
			if(is2Line) {
				List<string> authorList = new List<string>();
				foreach(var item in data.m_sAuthorIDs) {
					// Empty IDs are skipped; a lookup that throws still adds an empty name, so
					// there is one slot per non-empty ID.
					if(!String.IsNullOrEmpty(item)) {
						string name = "";
						try {
							name = DAuthour.GetData(item).m_sAuthor;
						} catch(Exception) { }
						authorList.Add(name);
					}
				}
				// Pads at the front, so a single name lands in the second slot: {"X"} becomes {"",
				// "X"}.
				while(authorList.Count < 2) {
					authorList.Insert(0, "");
				}
				List<string> illustrationList = new List<string>();
				foreach(var item in data.m_sIllustratorIDs) {
					if(!String.IsNullOrEmpty(item)) {
						string name = "";
						try {
							name = DIllustrator.GetData(item).m_sIllName;
						} catch(Exception) { }
						illustrationList.Add(name);
					}
				}
				while(illustrationList.Count < 2) {
					illustrationList.Insert(0, "");
				}

				var authorText = transform.Find("Base_Title_Detail_1/Detail_Line02_1/Text_Author");
				// Each child text takes the name at its own index.
				for(int i = 0; i < authorText.childCount; ++i) {
					// The names looked up from the master data for each ID are shown here.
					authorText.GetChild(i).gameObject.GetComponent<TMP_Text>().text = authorList[i];
				}
				var illustratorText = transform.Find("Base_Title_Detail_1/Detail_Line02_1/Text_Illustrator");
				for(int i = 0; i < illustratorText.childCount; ++i) {
					illustratorText.GetChild(i).gameObject.GetComponent<TMP_Text>().text = illustrationList[i];
				}
			} else {
				string authorName = "";
				// A lookup failure, including an empty ID array, leaves the name empty.
				try {
					authorName = DAuthour.GetData(data.m_sAuthorIDs[0]).m_sAuthor;
				} catch(Exception) { }
				transform.Find("Base_Title_Detail_1/Detail_Line02_1/Text_Author/Text_AuthorName").gameObject.GetComponent<TMP_Text>().text = authorName;
				string illustrator = "";
				try {
					illustrator = DIllustrator.GetData(data.m_sIllustratorIDs[0]).m_sIllName;
				} catch(Exception) { }
				transform.Find("Base_Title_Detail_1/Detail_Line02_2/Text_Illustrator/Text_IllustratorName").gameObject.GetComponent<TMP_Text>().text = illustrator;
			}
		}
	}
}
