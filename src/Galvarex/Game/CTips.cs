/*
 * Fills one static list of tips either from a server JSON response or from local master data
 * filtered for the player, and callers read the list afterwards; each fill clears the list first.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.Game
{	
	public class CTips
	{
		public static List<CData> m_DataList = new List<CData>();

		public class CData
		{
			public string m_SelectDispType;
			public string m_Title;
			public string m_Text;
			public string m_Image;
        }

		/// <summary>
		/// Reads Count elements of the tips array, copying four string fields per tip.
		/// </summary>
		public static void SetNetworkData( JsonNode i_Json )
		{
			m_DataList.Clear();
			int Count = SelbeDex.CJsonNodeCtr.GetListCount( i_Json, "tips" );
			JsonNode Array = i_Json[ "tips" ];
			for( int i = 0; i < Count; i++ )
			{
				JsonNode Node = Array[ i ];
				CTips.CData Data = new CData();
				Data.m_SelectDispType = SelbeDex.CJsonNodeCtr.GetString( Node, "slct_disp_type" );
				Data.m_Title = SelbeDex.CJsonNodeCtr.GetString( Node, "tips_title" );
				Data.m_Text = SelbeDex.CJsonNodeCtr.GetString( Node, "tips_text" );
				Data.m_Image = SelbeDex.CJsonNodeCtr.GetString( Node, "tips_img" );
				m_DataList.Add( Data );
			}
		}

		/// <summary>
		/// Keeps only txt tips whose rank bounds and date window fit the current player and server
		/// time. It returns m_DataList itself, so the result changes on the next fill.
		/// </summary>
		public static List<CData> SetLocalData( MD.DGeneralTips.Timing i_Timing )
		{
			List<MD.DGeneralTipsData> DataList = MD.DGeneralTips.GetDataList( i_Timing );
			m_DataList.Clear();
			foreach( MD.DGeneralTipsData i_Data in DataList )
			{
				CTips.CData Data = new CData();
				if( i_Data.m_sSelectDispType == "txt" )
				{
					// A bound of 0 means no limit on that side; with min 10 and max 0, rank 12
					// passes.
					if( i_Data.m_iApplyHeroRankMin == 0 || Game.CGameWork.m_PlayerData.m_Rank >= i_Data.m_iApplyHeroRankMin )
					{
						if( i_Data.m_iApplyHeroRankMax == 0 || Game.CGameWork.m_PlayerData.m_Rank <= i_Data.m_iApplyHeroRankMax )
						{
							System.DateTime StartDate = SelbeDex.CTime.GetDate( i_Data.m_sApplyStartDate );
							System.DateTime EndDate = SelbeDex.CTime.GetDate( i_Data.m_sApplyEndDate );
							// The start date is inclusive and the end date exclusive.
							if( Network.CNetworkRequest.serverTime >= StartDate && Network.CNetworkRequest.serverTime < EndDate )
							{
								Data.m_SelectDispType = i_Data.m_sSelectDispType;
								Data.m_Title = i_Data.m_sTipsTitle;
								Data.m_Text = i_Data.m_sTipsText;
								Data.m_Image = null;
								m_DataList.Add( Data );
							}
						}
					}
				}
			}
			return m_DataList;
		}
	}
}
