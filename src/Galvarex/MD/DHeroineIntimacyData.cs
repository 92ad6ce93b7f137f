/*
 * Declares a row type pairing a heroine ID with a list of intimacy relation condition strings.
 */
using Network;
using UnityEngine;

namespace Galvarex.MD
{
      public class DHeroineIntimacyData : CMasterDataBase
	{
		//ヒロインID
		public string m_sHeroineID;
		//ヒロイン親密度リレーション条件テーブル
		public string[] m_sHeroineIntRelCond;
    }
}
