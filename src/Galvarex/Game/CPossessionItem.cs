/*
 * Pairs an owned item's master data with its count. Items without an expiry keep
 * DateTime.MaxValue.
 */
using System;
using SelbeDex;
using Galvarex.MD;

namespace Galvarex.Game
{
	public class CPossessionItem
	{
		public	DItemSettingData m_Data;		// アイテムマスターデータ/Item_Settings.格納.
		public	long			m_Count;		// 所持数.
		public	bool			m_HasExpirationDate = false; // 期限仕様があるかどうか.
		public	DateTime		m_ExpirationDate = DateTime.MaxValue; // アイテムの有効期限.
	}
}
