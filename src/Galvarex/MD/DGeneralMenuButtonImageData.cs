/*
 * Holds one menu button image record: a string for each home-menu button image, a gacha button
 * text, a default flag, and a display start and end date pair kept as strings.
 */
using UnityEngine;

namespace Galvarex.MD
{
	public class DGeneralMenuButtonImageData : CMasterDataBase
	{
		public string m_sMenuImg;

		public string m_sInfoImg;

		public string m_sPresentImg;

		public string m_sMissionImg;

		public string m_sFriendImg;

		public string m_sHomeImg;

		public string m_sPartyImg;

		public string m_sStrengthenImg;

		public string m_sQuestImg;

		public string m_sGachaImg;

		public string m_sGachaText;

		public string m_sShopImg;

		public string m_sSearchImg;

		public bool m_bDefaltFlag;

		public string m_sDispStartDate;

		public string m_sDispEndDate;
	}
}
