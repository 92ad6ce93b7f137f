namespace Galvarex.Game
{
	//! ゲット予定マップ情報
	public class CWorldMapData
	{
		/// <summary>
		/// マップタイプ
		/// </summary>
		public enum EType
		{
			/// <summary>
			/// Values 0 and 1 are the numeric form of the type.
			/// </summary>
			Normal = 0,
			Event = 1
		}

		//! マップタイプ
		public CWorldMapData.EType m_Type
		{
			get;
			set;
		}
	}
}
