/*
 * Keeps a static list of wrappers around the fragments in Game.CFragments.m_ListParam for the
 * enhancement list screen, and computes previews of an enhancement. Set builds the wrappers, and
 * Sort, Filter, SetSelectNumber and SetEventFlag reorder or flag them in place. MakeAfter copies
 * one wrapper into m_AfterParam, adds release and then experience to it, and recomputes its stats.
 * Once a result is present in Game.CGameWork.m_FragmentReinforce, AfterToNow writes it back into
 * both lists and MakeResultParam fills per-level stat arrays. Delete removes entries from both
 * lists together, and all of this state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using Galvarex.MD;

namespace Galvarex.Home {
	/// <summary>
	/// 装備強化用City Memoryリストを所持するクラス
	/// </summary>
	public class CEnhancementFragments {

		/// <summary>
		/// Per-fragment wrapper holding the copied fragment data plus screen state such as
		/// selection, lock, visibility and event marks; the level, experience and stat methods all
		/// read and write the private copy in m_Fragment.
		/// </summary>
		public class CParameter {
			public Game.CFragments.CParameter m_Fragment;
			public List<DSkillSettingData> m_lstSkillData;
			public DFragmentRarityData m_RarityData;
			public bool m_bLock;
			public int m_PrtcFlag;
			public bool m_bNew;
			public string m_strUniqueID;
			public bool m_bSelect;
			/// <summary>
			/// Position in m_lstParam when Set built the list; Sort reorders the list without
			/// changing it, so it keeps the load order and serves as the last tiebreaker in every
			/// comparer.
			/// </summary>
			public int	m_Index;
			/// <summary>
			/// Visibility flag written by Filter; Filter hides or shows entries this way and never
			/// removes them from the list.
			/// </summary>
			public bool m_bDisp;
			/// <summary>
			/// Selection order; -1 means not selected, SetSelectNumber writes 1-based positions and
			/// Sort writes the 0-based position from its lst_selected argument.
			/// </summary>
			public int m_SelectNumber;
			public bool m_bSelectable;
			public bool m_bEvent;
			public bool m_bCampaign;

			public CParameter ( Game.CFragments.CParameter fragment ) {
				// A new object is created here and filled field by field in Set, so level,
				// experience and stat changes on this wrapper are not written into the source
				// object's fields.
				m_Fragment = new Game.CFragments.CParameter ();
				m_lstSkillData = new List<DSkillSettingData> ();
				Set ( fragment );
				// The rarity record, lock flag and unique ID are derived only here; a later call
				// to Set refreshes m_Fragment but leaves these three values as they were.
				m_RarityData = DFragmentRarity.GetData ( m_Fragment.m_Data.m_sRarity );
				m_bLock = (m_Fragment.m_PrtcFlag == 1);
				m_bNew = false;
				// Unique ID is the data ID, an underscore and the possession ID, e.g. data ID F001
				// with possession ID 12 gives F001_12; the static lookups, Delete and
				// SetSelectNumber all match on this string.
				m_strUniqueID = m_Fragment.m_Data.m_sID + "_" + m_Fragment.m_PossessionID;
				m_bSelect = false;
				m_bDisp = true;
				m_SelectNumber = -1;
				m_bSelectable = true;
			}

			/// <summary>
			/// Overwrites every listed field of the private copy from the given fragment;
			/// AfterToNow uses it to load a server result into an existing wrapper while keeping
			/// the wrapper's screen state.
			/// </summary>
			public void Set(Game.CFragments.CParameter fragment) {
				m_Fragment.m_ID = fragment.m_ID;
				m_Fragment.m_FragmDate = fragment.m_FragmDate;
				m_Fragment.m_FragmEquip = fragment.m_FragmEquip;
				m_Fragment.m_SupportEquip = fragment.m_SupportEquip;
				m_Fragment.m_Data = fragment.m_Data;
				m_Fragment.m_RarityData = fragment.m_RarityData;
				m_Fragment.m_PossessionID = fragment.m_PossessionID;
				m_Fragment.m_Exp = fragment.m_Exp;
				m_Fragment.m_Release = fragment.m_Release;
				m_Fragment.m_ReleaseMax = fragment.m_ReleaseMax;
				m_Fragment.m_Lv = fragment.m_Lv;
				m_Fragment.m_LvMax = fragment.m_LvMax;
				m_Fragment.m_Hp = fragment.m_Hp;
				m_Fragment.m_PhyAtk = fragment.m_PhyAtk;
				m_Fragment.m_PhyDef = fragment.m_PhyDef;
				m_Fragment.m_SpeAtk = fragment.m_SpeAtk;
				m_Fragment.m_SpeDef = fragment.m_SpeDef;
				m_Fragment.m_RfmtFlag = fragment.m_RfmtFlag;
				m_Fragment.m_PrtcFlag = fragment.m_PrtcFlag;
				m_Fragment.m_Skills = fragment.m_Skills;
			}

			/// <summary>
			/// 現在のMEMORYがレベルの限界値に達しているか
			/// </summary>
			/// <returns></returns>
			public bool IsLevelLimit () {
				// Compares against the cap for the current release, not the absolute cap, so this
				// can be true while further releases would raise the limit.
				return ( m_Fragment.m_Lv == GetLevelLimit () );
			}

			/// <summary>
			/// 指定したリリース値でのFragmentのレベルの最大値を取得します
			/// </summary>
			/// <param name="b_release_max">Whether it is to get the value of the maximum value of the release</param>
			/// <returns>Maximum level value</returns>
			public int GetLevelLimit ( bool b_release_max = false ) {
				// m_iMaxLevel holds one level cap per release step: with {20,30,40}, release 1
				// gives 30, and b_release_max selects the last entry, 40, whatever the current
				// release.
				var rarity = DFragmentRarity.GetData ( m_Fragment.m_Data.m_sRarity );
				int release = b_release_max ? rarity.m_iMaxLevel.Length - 1 : m_Fragment.m_Release;
				return rarity.m_iMaxLevel [release];
			}

			/// <summary>
			/// Releaseを加算する
			/// </summary>
			/// <param name="add_release">number to add</param>
			public void AddRelease ( int add_release ) {
				// Adds release and clamps it to m_ReleaseMax: release 2 with max 3 plus 4 gives 6,
				// which is cut back to 3.
				m_Fragment.m_Release += add_release;
				if ( m_Fragment.m_ReleaseMax < m_Fragment.m_Release ) {
					m_Fragment.m_Release = m_Fragment.m_ReleaseMax;
				}
			}

			/// <summary>
			/// MEMORYがMAXに達しているか
			/// </summary>
			/// <returns></returns>
			public bool IsFragmentMax () {
				// True only when both release and level sit exactly at their stored maximums;
				// reaching the level cap of a lower release is not enough.
				return m_Fragment.m_Release == m_Fragment.m_ReleaseMax && m_Fragment.m_Lv == m_Fragment.m_LvMax;
			}
			/// <summary>
			/// The experience table is indexed from level 1, so entry Lv-1 is the total needed to
			/// reach the current level.
			/// </summary>
			public long GetNowLevelExp () {
				var expData = DFragmentExp.GetData ( m_Fragment.m_Data.m_sExpID );
				return expData.m_lFragmExp [ ( m_Fragment.m_Lv - 1 ) ];
			}
			public long GetNextLevelExp () {
				var expData = DFragmentExp.GetData ( m_Fragment.m_Data.m_sExpID );
				// Entry Lv is the total needed for the next level; past the end of the table this
				// returns 0.
				if ( m_Fragment.m_Lv < expData.m_lFragmExp.Length ) {
					return expData.m_lFragmExp [ m_Fragment.m_Lv ];
				} else {
					return 0;
				}
			}

			/// <summary>
			/// 経験値を加算する
			/// </summary>
			/// <param name="add_exp">number to add</param>
			public void AddExp ( long add_exp ) {
				// Experience is a running total compared against the cumulative table: with table
				// {0,100,250,450}, level 1 and 50 exp, adding 220 gives 270, which passes 100 and
				// 250 to reach level 3 and stops before 450. With a level limit of 3, exp is then
				// reset to 250, the threshold of the capped level, so surplus experience is
				// discarded.
				m_Fragment.m_Exp += add_exp;
				// The limit depends on the current release, so callers that raise release must do
				// so before calling this.
				int limit_lv = GetLevelLimit ();
				long nowExp = GetNowLevelExp ();
				long next = GetNextLevelExp ();
				while ( next <= m_Fragment.m_Exp ) {
					if ( m_Fragment.m_Lv < limit_lv ) {
						m_Fragment.m_Lv++;
					}
					if ( m_Fragment.m_Lv == limit_lv ) {
						m_Fragment.m_Exp = GetNowLevelExp ();
						break;
					}
					nowExp = GetNowLevelExp ();
					next=GetNextLevelExp() ;
				}
			}

			/// <summary>
			/// FragmentのHP、物理攻撃力、物理防御力、特殊攻撃力、特殊防御力のパラメータ値を算出する
			/// </summary>
			/// <param name="b_flag">trueだとパラメータ設定しない(算出のみ)、falseだと設定する</param>
			/// <param name="level">算出するレベル(-1なら現在のレベル)</param>
			/// <returns>算出したパラメータの配列</returns>
			public int[] CalcParam ( bool b_flag = false, int level = -1 ) {
				// Level -1 means use the current level; any other value is evaluated as given
				// without changing m_Lv.
				int cur_lv = ( level == -1 ) ? m_Fragment.m_Lv : level;
				float[] min = GetParamMinF ();
				float[] max = GetParamMaxF ();
				// The absolute cap, taken from the last release step, marks the level at which the
				// data's maximum stats apply.
				float parameter_max = (float)GetLevelLimit ( true );
				float parameter = (float)cur_lv;
				float[] add = new float[min.Length];
				// Stats rise linearly from the min at level 1 to the max at the absolute cap: min
				// 100, max 1000, cap 50 and level 25 give 100 + 900/49*24 = 540.8, stored as 540
				// because the int cast truncates.
				for ( int i = 0; i < min.Length; ++i ) {
					//乗算だと値が大きくなったときに徐々に差が大きくなるので、加算にする
					add [ i ] = min [ i ] + (( max [ i ] - min [ i ] ) / (parameter_max-1) * (parameter-1));
				}
				// When b_flag is false, the five results are also stored on the copy in the order
				// HP, physical attack, physical defence, special attack, special defence; when it
				// is true they are only returned.
				if ( b_flag != true ) {
					m_Fragment.m_Hp = (int)add [ 0 ];
					m_Fragment.m_PhyAtk = (int)add [ 1 ];
					m_Fragment.m_PhyDef = (int)add [ 2 ];
					m_Fragment.m_SpeAtk = (int)add [ 3 ];
					m_Fragment.m_SpeDef = (int)add [ 4 ];
				}
				return new int[] {
					(int)add[0],
					(int)add[1],
					(int)add[2],
					(int)add[3],
					(int)add[4]
				};
			}

			/// <summary>
			/// パラメータ値の最大値を取得
			/// </summary>
			/// <returns>パラメータ値の最大配列</returns>
			public int[] GetParamMax () {
				// Same five-stat order as CalcParam and GetParam, so the arrays from these methods
				// can be compared index by index.
				return new int[] {
					m_Fragment.m_Data.m_iHpMax ,
					m_Fragment.m_Data.m_iPhyAtkMax ,
					m_Fragment.m_Data.m_iPhyDefMax ,
					m_Fragment.m_Data.m_iSpeAtkMax ,
					m_Fragment.m_Data.m_iSpeDefMax
				};
			}
			/// <summary>
			/// Float form of the maximums, used as the end point of the CalcParam interpolation.
			/// </summary>
			public float[] GetParamMaxF() {
				return new float[] {
					(float)m_Fragment.m_Data.m_iHpMax ,
					(float)m_Fragment.m_Data.m_iPhyAtkMax ,
					(float)m_Fragment.m_Data.m_iPhyDefMax ,
					(float)m_Fragment.m_Data.m_iSpeAtkMax ,
					(float)m_Fragment.m_Data.m_iSpeDefMax
				};
			}

			/// <summary>
			/// パラメータ値の最小値を取得
			/// </summary>
			/// <returns></returns>
			public int[] GetParamMin () {
				return new int[] {
					m_Fragment.m_Data.m_iHpMin ,
					m_Fragment.m_Data.m_iPhyAtkMin ,
					m_Fragment.m_Data.m_iPhyDefMin ,
					m_Fragment.m_Data.m_iSpeAtkMin ,
					m_Fragment.m_Data.m_iSpeDefMin
				};
			}
			/// <summary>
			/// Float form of the minimums, used as the level-1 starting point in CalcParam.
			/// </summary>
			public float[] GetParamMinF() {
				return new float[] {
					(float)m_Fragment.m_Data.m_iHpMin ,
					(float)m_Fragment.m_Data.m_iPhyAtkMin ,
					(float)m_Fragment.m_Data.m_iPhyDefMin ,
					(float)m_Fragment.m_Data.m_iSpeAtkMin ,
					(float)m_Fragment.m_Data.m_iSpeDefMin
				};
			}

			/// <summary>
			/// パラメータ値を取得
			/// </summary>
			/// <returns>パラメータ値を配列で返します</returns>
			public int[] GetParam () {
				// Returns the stored stats, which only change through Set or through CalcParam
				// called with b_flag false.
				return new int[] {
					m_Fragment.m_Hp ,
					m_Fragment.m_PhyAtk ,
					m_Fragment.m_PhyDef ,
					m_Fragment.m_SpeAtk ,
					m_Fragment.m_SpeDef
				};
			}

			/// <summary>
			/// Rebuilds the skill list from the data's skill group IDs: empty IDs are skipped,
			/// every level entry of each group is looked up, and lookups that return null are
			/// dropped, so the list keeps group order and then level order.
			/// </summary>
			public void SetSkillData () {
				m_lstSkillData.Clear ();
				for ( int i = 0; i < m_Fragment.m_Data.m_sFsID.Length; ++i ) {
					string group_id = m_Fragment.m_Data.m_sFsID [ i ];
					if ( "" == group_id ) {
						continue;
					}
					var group = DSkillFragmentLevelGroup.GetData ( group_id );
					for ( int j = 0; j < group.m_Lv.Length; ++j ) {
						var skill_data = DSkillSetting.GetData ( group.m_Lv [ j ].m_sID );
						if ( skill_data != null ) {
							m_lstSkillData.Add ( skill_data );
						}
					}
				}
			}
		}

		/// <summary>
		/// ここにあるパラメータをEnhancementListSceneで使用する
		/// </summary>
		public static List<CParameter> m_lstParam = new List<CParameter> ();
		/// <summary>
		/// 設置前のリメンブノートを1個だけ持ってている
		/// </summary>
		public static CParameter m_AfterParam = null;

		/// <summary>
		/// One stat array per level from the pre-enhancement level to the post-enhancement level,
		/// filled by MakeResultParam.
		/// </summary>
		public static List<int []> m_lstResultParam = new List<int []> ();

		/// <summary>
		/// Scratch buckets used only inside Sort to split the list before it is reassembled; each
		/// is cleared at the start of every call.
		/// </summary>
		private static List<CParameter> m_lstSort = new List<CParameter> ();
		private static List<CParameter> m_lstLimitBreak = new List<CParameter> ();
		private static List<CParameter> m_lstSelected = new List<CParameter> ();
		/// <summary>
		/// Records the last sort method passed to Sort; it is written here but not read in this
		/// class.
		/// </summary>
		private static CSortDialog.Method m_SortType;

		/// <summary>
		/// リメンブノート情報一覧を取得
		/// </summary>
		/// <returns>リメンブノート情報一覧</returns>
		public static List<CParameter> GetList () {
			// Returns the live list itself, so callers see later changes from Sort, Filter and
			// Delete.
			return m_lstParam;
		}

		/// <summary>
		/// リメンブノート情報一覧を全部削除
		/// </summary>
		public static void Clear () {
			m_lstParam.Clear ();
		}

		/// <summary>
		/// リメンブノート情報一覧を所持リメンブノート等々から流し込む
		/// </summary>
		public static void Set () {
			// Rebuilds the wrappers from scratch, which drops any sort order, filter flags,
			// selection and event marks set on the old ones.
			m_lstParam.Clear ();
			foreach ( var fragment in Game.CFragments.m_ListParam ) {
				var param = new CParameter ( fragment );
				// Each wrapper gets its load position as m_Index, so every index in the list is
				// distinct.
				param.m_Index = m_lstParam.Count;
				m_lstParam.Add ( param );
			}
		}

		/// <summary>
		/// City MemoryのユニークなユーザーIDを使用してパラメータを取得する
		/// </summary>
		/// <param name="str_unique_id"> City MemoryのユニークなユーザーID</param>
		/// <returns>City Memoryの情報パラメータ</returns>
		public static CParameter GetParam ( string str_unique_id ) {
			// Linear search that returns the first wrapper with a matching unique ID, or null if
			// none matches.
			foreach ( var param in m_lstParam ) {
				if ( param.m_strUniqueID == str_unique_id ) {
					return param;
				}
			}
			return null;
		}

		/// <summary>
		/// インデックス値でパラメーターを取得
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public static CParameter GetParam ( int index ) {
			// Indexes the current list order, which changes after Sort, and throws when the index
			// is out of range.
			return m_lstParam [ index ];
		}

		/// <summary>
		/// CityMemoryを組み込ませたときの演算後のCityMemoryのパラメータを算出する
		/// </summary>
		/// <param name="str_unique_id">材料の方のCity MemoryのユニークID</param>
		/// <param name="add_exp">練度値</param>
		/// <param name="limit_break">リリース値</param>
		public static void MakeAfter ( string str_unique_id, long add_exp, int limit_break ) {
			// If the ID is not found, m_AfterParam keeps whatever the previous call left there.
			var param = GetParam ( str_unique_id );

			if ( param == null ) {
				return;
			}
			//増減差分計算用の変数
			m_AfterParam = new CParameter ( param.m_Fragment );
			//「リリース値」を加算する
			m_AfterParam.AddRelease ( limit_break );
			//「練度値」を加算する
			m_AfterParam.AddExp ( add_exp );
			// Release is added before experience so that AddExp caps the level at the raised
			// release limit; false stores the recomputed stats on the preview, which works on its
			// own copy and leaves the list entry unchanged.
			m_AfterParam.CalcParam ( false, -1 );
		}

		public static void MakeAfter ( int index, long add_exp, int limit_break ) {
			// Converts a list position into a unique ID, so the position refers to the current
			// sorted order.
			MakeAfter ( m_lstParam [ index ].m_strUniqueID, add_exp, limit_break );
		}

		/// <summary>
		/// Returns early when no preview was made. Otherwise it needs
		/// Game.CGameWork.m_FragmentReinforce.m_After to hold the enhanced fragment.
		/// </summary>
		public static void AfterToNow () {
			if(m_AfterParam == null ) {
				return;
			}
			// Replaces the game list entry with the same possession ID by the m_After object, then
			// stops at the first match.
			for ( int i = 0; i < Game.CFragments.m_ListParam.Count; ++i ) {
				var frag = Game.CFragments.m_ListParam [ i ];
				if ( frag.m_PossessionID == Game.CGameWork.m_FragmentReinforce.m_After.m_PossessionID ) {
					frag = Game.CGameWork.m_FragmentReinforce.m_After;
					Game.CFragments.m_ListParam [ i ] = frag;
					break;
				}
			}
			for ( int i = 0; i < m_lstParam.Count; ++i ) {
				var param = m_lstParam [ i ];
				// The wrapper is found by the preview's unique ID, which is the same as its
				// source's ID because the preview was built from that source's data and possession
				// ID.
				if ( m_AfterParam.m_strUniqueID == param.m_strUniqueID ) {
					param.Set ( Game.CGameWork.m_FragmentReinforce.m_After );
					// The updated fragment is marked selected, so it stays selected on the list
					// screen.
					param.m_bSelect = true;
					m_lstParam [ i ] = param;
					break;
				}
			}
		}


		/// <summary>
		/// 演算前のCityMemoryのパラメータとレベルの最大値の演算したCityMemoryのパラメータを算出する
		/// </summary>
		public static void MakeResultParam () {
			// Reads the before and after fragments from the reinforce result; both must be set
			// before this is called.
			Game.CFragments.CParameter before = Game.CGameWork.m_FragmentReinforce.m_Before;
			Game.CFragments.CParameter after = Game.CGameWork.m_FragmentReinforce.m_After;

			CParameter param = new CParameter ( before );
			m_lstResultParam.Clear ();
			// Before level 3 and after level 5 give three arrays for levels 3, 4 and 5, with index
			// 0 being the pre-enhancement level; if after is below before, the list stays empty.
			// The true flag leaves the temporary wrapper's stats untouched.
			for ( int i = before.m_Lv; i <= after.m_Lv; ++i ) {
				m_lstResultParam.Add ( param.CalcParam ( true, i ) );
			}
		}

		/// <summary>
		/// Removes the first wrapper with this ID and the first game list entry with the same
		/// possession ID, keeping both lists in step; an unknown ID changes nothing.
		/// </summary>
		public static void Delete ( string str_unique_id ) {
			for ( int i = 0; i < m_lstParam.Count; ++i ) {
				if ( m_lstParam [ i ].m_strUniqueID == str_unique_id ) {
					for ( int j = 0; j < Game.CFragments.m_ListParam.Count; ++j ) {
						if ( Game.CFragments.m_ListParam [ j ].m_PossessionID == m_lstParam [ i ].m_Fragment.m_PossessionID ) {
							Game.CFragments.m_ListParam.RemoveAt ( j );
							break;
						}
					}
					m_lstParam.RemoveAt ( i );
					break;
				}
			}
		}

		/// <summary>
		/// Applies the same removal to each ID in turn; IDs that are not found are skipped.
		/// </summary>
		public static void Delete ( List<string> lst_unique_id ) {
			foreach ( var unique_id in lst_unique_id ) {
				for ( int i = 0; i < m_lstParam.Count; ++i ) {
					if ( m_lstParam [ i ].m_strUniqueID == unique_id ) {
						for ( int j = 0; j < Game.CFragments.m_ListParam.Count; ++j ) {
							if ( Game.CFragments.m_ListParam [ j ].m_PossessionID == m_lstParam [ i ].m_Fragment.m_PossessionID ) {
								Game.CFragments.m_ListParam.RemoveAt ( j );
								break;
							}
						}
						m_lstParam.RemoveAt ( i );
						break;
					}
				}
			}
		}

		/// <summary>
		/// All wrappers are reset to -1 first, then given 1-based positions: for ["A_1","B_2"] A
		/// gets 1, B gets 2 and every other wrapper -1; a repeated ID ends with its later position.
		/// </summary>
		public static void SetSelectNumber ( List<string> lst_select ) {
			foreach ( var param in m_lstParam ) {
				param.m_SelectNumber = -1;
			};

			for ( int i = 0; i < lst_select.Count; ++i ) {
				foreach ( var param in m_lstParam ) {
					if ( lst_select [ i ] == param.m_strUniqueID ) {
						param.m_SelectNumber = i + 1;
						break;
					}
				}
			}
		}

		/// <summary>
		/// ソートを実行する
		/// </summary>
		/// <param name="type">ソートの種類</param>
		/// <param name="order">昇順か降順か</param>
		public static void Sort ( CSortDialog.Method type, CSortOrderButton.Order order, string str_id = null, List<CFragmentMaterialSelect.INFO> lst_selected = null ) {
			// Splits the list into three groups and rebuilds it as: selected entries in selection
			// order, then entries whose fragment ID equals str_id in their existing order, then
			// the rest sorted by the chosen method.
			m_SortType = type;
			m_lstSort.Clear ();
			m_lstLimitBreak.Clear ();
			m_lstSelected.Clear ();
			foreach ( var param in m_lstParam ) {
				bool b_set = false;
				if ( lst_selected != null ) {
					var find = lst_selected.Find ( a => a.m_strUniqueID == param.m_strUniqueID );
					// The match is confirmed by comparing IDs, and the entry's 0-based position in
					// lst_selected becomes the selection number used to order the selected group.
					if ( find.m_strUniqueID == param.m_strUniqueID ) {
						param.m_SelectNumber = lst_selected.IndexOf ( find );
						m_lstSelected.Add ( param );
						b_set = true;
					}
				}
				if ( !b_set ) {
					if ( str_id != null && param.m_Fragment.m_ID == str_id ) {
						m_lstLimitBreak.Add ( param );
					} else {
						m_lstSort.Add ( param );
					}
				}
			}
			m_lstSelected.Sort ( ( a, b ) => a.m_SelectNumber - b.m_SelectNumber );
			// A method not listed here leaves the remaining group in its current order.
			switch ( type ) {
			case CSortDialog.Method.Level:
				if(order == CSortOrderButton.Order.Descend ) {
					m_lstSort.Sort ( CompareLevelD );
				} else {
					m_lstSort.Sort ( CompareLevelU );
				}
				break;
			case CSortDialog.Method.Rarity:
				if ( order == CSortOrderButton.Order.Descend ) {
					m_lstSort.Sort ( CompareRarityD );
				} else {
					m_lstSort.Sort ( CompareRarityU );
				}
				break;
			case CSortDialog.Method.Get:
				if ( order == CSortOrderButton.Order.Descend ) {
					m_lstSort.Sort ( CompareGetD );
				} else {
					m_lstSort.Sort ( CompareGetU );
				}
				break;
			case CSortDialog.Method.Hp:
				if ( order == CSortOrderButton.Order.Descend ) {
					m_lstSort.Sort ( CompareHpD );
				} else {
					m_lstSort.Sort ( CompareHpU );
				}
				break;
			case CSortDialog.Method.PhysicalAttack:
				if ( order == CSortOrderButton.Order.Descend ) {
					m_lstSort.Sort ( ComparePhyAtkD );
				} else {
					m_lstSort.Sort ( ComparePhyAtkU );
				}
				break;
			case CSortDialog.Method.PhysicalDefence:
				if ( order == CSortOrderButton.Order.Descend ) {
					m_lstSort.Sort ( ComparePhyDefD );
				} else {
					m_lstSort.Sort ( ComparePhyDefU );
				}
				break;
			case CSortDialog.Method.SpecialAttack:
				if ( order == CSortOrderButton.Order.Descend ) {
					m_lstSort.Sort ( CompareSpeAtkD );
				} else {
					m_lstSort.Sort ( CompareSpeAtkU );
				}
				break;
			case CSortDialog.Method.SpecialDefence:
				if ( order == CSortOrderButton.Order.Descend ) {
					m_lstSort.Sort ( CompareSpeDefD );
				} else {
					m_lstSort.Sort ( CompareSpeDefU );
				}
				break;
			}
			// The three groups are written back into the same list object, so references held by
			// callers see the new order.
			m_lstParam.Clear ();
			foreach ( var param in m_lstSelected ) {
				m_lstParam.Add ( param );
			}
			foreach ( var lb in m_lstLimitBreak ) {
				m_lstParam.Add ( lb );
			}
			foreach ( var param in m_lstSort ) {
				m_lstParam.Add ( param );
			}
		}
		/// <summary>
		/// Level sorts break ties on experience before book ID, while every other comparer uses
		/// book ID first and then experience.
		/// </summary>
		private static int CompareLevelD ( CParameter a, CParameter b ) {
			int ret = b.m_Fragment.m_Lv - a.m_Fragment.m_Lv;
			if ( ret != 0 ) return ret;

			// Experience is a long, so the difference is cast to int to fit the comparer's return
			// type.
			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			return CompareIndexD ( a, b );
		}
		private static int CompareLevelU ( CParameter a, CParameter b ) {
			int ret = a.m_Fragment.m_Lv - b.m_Fragment.m_Lv;
			if ( ret != 0 ) return ret;

			ret = (int)( a.m_Fragment.m_Exp - b.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			return CompareIndexU ( a, b );
		}
		private static int CompareRarityD ( CParameter a, CParameter b ) {
			// Rarity is ranked by the length of the rarity name string, not by a separate rank
			// value.
			int ret = b.m_RarityData.m_sRarityName.Length - a.m_RarityData.m_sRarityName.Length;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			// Experience runs from higher to lower as a tiebreaker in both directions of this
			// sort.
			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexD ( a, b );
		}
		private static int CompareRarityU ( CParameter a, CParameter b ) {
			int ret = a.m_RarityData.m_sRarityName.Length - b.m_RarityData.m_sRarityName.Length;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexU ( a, b );
		}

		private static int CompareGetD(CParameter a, CParameter b ) {
			// Descending puts larger m_FragmDate values first.
			int ret = b.m_Fragment.m_FragmDate.CompareTo ( a.m_Fragment.m_FragmDate );
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexD ( a, b );
		}
		private static int CompareGetU(CParameter a, CParameter b ) {
			int ret = a.m_Fragment.m_FragmDate.CompareTo ( b.m_Fragment.m_FragmDate );
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexU ( a, b );
		}

		private static int CompareHpD(CParameter a, CParameter b ) {
			// Descending comparers subtract a from b so that larger stats come first; the matching
			// U comparers subtract b from a.
			int ret = b.m_Fragment.m_Hp - a.m_Fragment.m_Hp;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexD ( a, b );
		}
		private static int CompareHpU( CParameter a, CParameter b ) {
			int ret = a.m_Fragment.m_Hp - b.m_Fragment.m_Hp;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexU ( a, b );
		}


		private static int ComparePhyAtkD(CParameter a, CParameter b ) {
			int ret = b.m_Fragment.m_PhyAtk - a.m_Fragment.m_PhyAtk;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexD ( a, b );
		}
		private static int ComparePhyAtkU(CParameter a, CParameter b ) {
			int ret = a.m_Fragment.m_PhyAtk - b.m_Fragment.m_PhyAtk;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexU ( a, b );
		}

		private static int ComparePhyDefD(CParameter a, CParameter b ) {
			int ret = b.m_Fragment.m_PhyDef - a.m_Fragment.m_PhyDef;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexD ( a, b );
		}
		private static int ComparePhyDefU(CParameter a, CParameter b ) {
			int ret = a.m_Fragment.m_PhyDef - b.m_Fragment.m_PhyDef;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexU ( a, b );
		}

		private static int CompareSpeAtkD(CParameter a, CParameter b ) {
			int ret = b.m_Fragment.m_SpeAtk - a.m_Fragment.m_SpeAtk;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexD ( a, b );
		}
		private static int CompareSpeAtkU(CParameter a, CParameter b ) {
			int ret = a.m_Fragment.m_SpeAtk - b.m_Fragment.m_SpeAtk;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexU ( a, b );
		}

		private static int CompareSpeDefD(CParameter a, CParameter b ) {
			int ret = b.m_Fragment.m_SpeDef - a.m_Fragment.m_SpeDef;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexD ( a, b );
		}
		private static int CompareSpeDefU(CParameter a, CParameter b ) {
			int ret = a.m_Fragment.m_SpeDef - b.m_Fragment.m_SpeDef;
			if ( ret != 0 ) return ret;

			ret = a.m_Fragment.m_Data.m_sBookID.CompareTo ( b.m_Fragment.m_Data.m_sBookID );
			if ( ret != 0 ) return ret;

			ret = (int)( b.m_Fragment.m_Exp - a.m_Fragment.m_Exp );
			if ( ret != 0 ) return ret;

			return CompareIndexU ( a, b );
		}

		/// <summary>
		/// 最後のソート
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		private static int CompareIndexD ( CParameter a, CParameter b ) {
			// Final tiebreak on the distinct load index gives equal-key entries a fixed order; D
			// puts later-loaded entries first and U earlier ones.
			return b.m_Index - a.m_Index;
		}
		private static int CompareIndexU ( CParameter a, CParameter b ) {
			return a.m_Index - b.m_Index;
		}

		/// <summary>
		/// 絞り込みを実行する
		/// </summary>
		/// <param name="rarity">レアリティフラグ</param>
		/// <param name="opus_category">作品カテゴリID</param>
		/// <param name="fragm_release">獲得リリース数によるフラグ</param>
		/// <param name="fragm_type">フラグメント種類によるフラグ</param>
		public static void Filter ( CFilterDialog.RarityFlag rarity, HashSet<string> opus_category = null, CFilterDialog.FragmentReleaseFlag fragm_release = CFilterDialog.FragmentReleaseFlag.NONE, CFilterDialog.FragmentTypeFlag fragm_type = CFilterDialog.FragmentTypeFlag.NONE ) {
			// Each entry is hidden first and shown again only if it passes every active condition;
			// a continue leaves it hidden.
			for ( int i = 0; i < m_lstParam.Count; ++i ) {
				var param = m_lstParam [ i ];
				param.m_bDisp = false;

				// A null or empty category set means no category condition; otherwise the entry's
				// category must equal one in the set.
				if ( opus_category != null && 0 < opus_category.Count ) {
					bool match = false;
					foreach ( var cat in opus_category ) {
						if ( param.m_Fragment.m_Data.m_sOpusCatID == cat ) {
							match = true;
						}
					}
					if ( match != true ) {
						continue;
					}
				}

				if ( rarity != CFilterDialog.RarityFlag.NONE ) {
					// Rank is turned into a bit: rank 3 gives 1 << 2 = 4, which must be set in the
					// rarity flags. A rank of 0 or below hides the entry whenever a rarity filter
					// is active.
					int rank = param.m_RarityData.GetRank () - 1;
					if ( rank < 0 ) {
						continue;
					}
					var rarity_flag = (CFilterDialog.RarityFlag)( 1 << rank );
					if ( ( rarity & rarity_flag ) == 0 ) {
						continue;
					}
				}

				// NONE means no condition for release or type; otherwise the CFilterDialog helpers
				// decide the match.
				if ( fragm_release == CFilterDialog.FragmentReleaseFlag.NONE || CFilterDialog.IsMatchFragmentRelease ( fragm_release, param.m_Fragment.m_Release ) ) {
					if ( fragm_type == CFilterDialog.FragmentTypeFlag.NONE || CFilterDialog.IsMatchFragmentType ( fragm_type, param.m_Fragment.m_Data.m_bRfmtFlag ) ) {
						param.m_bDisp = true;
					}
				}
				m_lstParam [ i ] = param;
			}
		}

		/// <summary>
		/// Clears all event marks first, then follows each event to its mother record, bonus groups
		/// and bonus skills, skipping lookups that return null. Every wrapper whose fragment ID
		/// equals a bonus skill's fragment ID is marked, so all owned copies of that fragment are
		/// flagged.
		/// </summary>
		public static void SetEventFlag ( List<DEventData> lst_event ) {

			ClearEventFlag ();

			foreach ( var event_data in lst_event ) {
				var mother = DEventMother.GetData ( event_data.m_MotherID );
				if ( mother!=null) {
					foreach ( var group_id in mother.m_sBonusGroupID ) {
						var group = DEventBonusSkillGroup.GetData ( group_id );
						if ( group != null ) {
							foreach ( var skill_id in group.m_sBonusSkillID ) {
								var skill = DEventBonusSkill.GetData ( skill_id );
								if ( skill != null ) {
									foreach ( var frag in m_lstParam ) {
										if ( frag.m_Fragment.m_ID == skill.m_sFragmentID ) {
											frag.m_bEvent = true;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Resets the event mark on every wrapper; SetEventFlag calls this before setting new
		/// marks.
		/// </summary>
		public static void ClearEventFlag () {

			foreach ( var frag in m_lstParam ) {
				frag.m_bEvent = false;
			}
		}
	}
}
