/*
 * Holds one party's saved setup: its name, the hero fragment it uses, and an array of formation
 * slots, each with owner, character, fragment and support type IDs. Set fills the party from a
 * JSON node, escapes the name and registers each slot's fragment possession ID with CFragments.
 * Copy rebuilds the slots as new objects from another party. An empty name is replaced by a
 * default built from m_Index, so m_Index should be set before the name.
 */
using UnityEngine;
using DG.Tweening;
using SelbeDex.Json;


namespace Galvarex
{
	namespace Game
	{
		//! パーティフォーゲーム
		public class CPartyData
		{
			/// <summary>
			/// 編成内容
			/// </summary>
			public class CFormation
			{
				public bool m_bSupportFriend;

				

				//! ゲスト枠のキャラクターであるか
				public bool IsGuestSupport()
				{
					// ゲストのキャラクター
					if ( m_OwnerID != CGameWork.m_PlayerData.m_PlayerID )
					{
						// Any slot whose owner ID differs from the current player's ID counts as a
						// guest slot.
						return true;
					}

					return false;
				}

				//! キャラが編成されてるか
				public bool IsCharaExist()
				{
					// Only the exact empty string means no character; a null ID would count as
					// filled.
					return m_ChrPossID != "";// true:編成済 false:なし
				}

				//! 所持紋章が編成されてるか
				public bool IsFragmentExist()
				{
					return m_FrgPossID != "";// true:編成済 false:なし
				}


				public string m_OwnerID = "";		// 所有者ユーザID
				public string m_ChrPossID = "";		// キャラ所持ID
				public string m_FrgPossID = "";		// 紋章所持ID
				public string m_SupportType = "";	// サポータータイプ
			}

			public int m_Index;                 //! 管理番号　0～4
			private string name;                //! パーティ名
			public string m_HeroFragmentID;     //! 使用英雄ID

			//--- フォーメーション情報
			public CFormation[] m_Formation;

			//! パーティ名のプロパティ
			public string m_Name
			{
				get { return name; }
				set
				{
					// Only "" triggers the default name; null is stored unchanged.
					if( value == "" )
					{
						name = GetDefaultPatyName();
						return;
					}

					name = value;
				}
			}
			
			//! デフォルトのパーティ名を取得
			public string GetDefaultPatyName()
			{
				// For example, m_Index 0 gives "パーティ1" and m_Index 4 gives "パーティ5".
				return string.Format("{0}{1}", "パーティ", ( m_Index + 1 ) );
			}


			//! このデータが使用する主人公紋章の情報を返す
			public CHeroFragment m_HeroFragment
			{
				// This is searched again on every read by matching the possession ID.
				get { return CGameWork.m_HeroFragments.Find( a => a.m_PossessionID == m_HeroFragmentID ); }
			}


			//--------------------------------------------------
			/// <summary>
			/// データをセットする。
			/// </summary>
			/// <param name="i_Json">データのJSONノード</param>
			//--------------------------------------------------
			public void Set( JsonNode i_Json )
			{
				// The name goes through the property, so an empty "name" value becomes the default
				// name before it is escaped.
				m_Name = SelbeDex.CJsonNodeCtr.GetString( i_Json, "name" );

				// タグのエスケープ
				m_Name = SelbeDex.CString.TagEscape(m_Name);

				m_HeroFragmentID = SelbeDex.CJsonNodeCtr.GetString( i_Json, "hero_fragm" );

				// Without a "formation" key, the previous m_Formation array is kept.
				if( i_Json.KeyIsValid( "formation" ) )
				{
					JsonNode formation = i_Json[ "formation" ];
					int num = formation.GetListCount();
					m_Formation = new CFormation[ num ];

					for( int i = 0; i < num; ++i )
					{
						m_Formation[ i ] = new CFormation();

						m_Formation[ i ].m_OwnerID		= SelbeDex.CJsonNodeCtr.GetString( formation[ i ], "owner_id" );

						m_Formation[ i ].m_ChrPossID	= SelbeDex.CJsonNodeCtr.GetString( formation[ i ], "chr_poss_id" );
						m_Formation[ i ].m_FrgPossID	= SelbeDex.CJsonNodeCtr.GetString( formation[ i ], "frg_poss_id" );
						// Every slot is registered here, including slots whose fragment ID is
						// empty.
						CFragments.AddEquipPossID( m_Formation[ i ].m_FrgPossID );

						m_Formation[ i ].m_SupportType	= SelbeDex.CJsonNodeCtr.GetString( formation[ i ], "support_type" );
					}
				}
			}

			//--------------------------------------------------
			/// <summary>
			/// データをコピー
			/// </summary>
			/// <param name="i_CopyData"></param>
			//--------------------------------------------------
			public void Copy( CPartyData i_CopyData )
			{
				// m_Index is not copied, so the copy keeps its own index for any later default
				// name.
				m_Name = i_CopyData.m_Name;
				m_HeroFragmentID = i_CopyData.m_HeroFragmentID;

				// The source must have a formation array, because a null array throws here.
				int num = i_CopyData.m_Formation.Length;
				m_Formation = new CFormation[ num ];

				for( int i = 0; i < num; ++i )
				{
					m_Formation[ i ] = new CFormation();

					m_Formation[ i ].m_OwnerID = i_CopyData.m_Formation[ i ].m_OwnerID;

					m_Formation[ i ].m_ChrPossID = i_CopyData.m_Formation[ i ].m_ChrPossID;
					m_Formation[ i ].m_FrgPossID = i_CopyData.m_Formation[ i ].m_FrgPossID;

					m_Formation[ i ].m_SupportType = i_CopyData.m_Formation[ i ].m_SupportType;
				}
			
			}
		}
	}
}
