namespace Galvarex.Home
{
	/// <summary>
	/// Character type filter shared by the support, friend and filter dialog screens.
	/// The value is a set of type flags; None (= All) means no filter, so every type matches.
	/// The support slots are indexed 0 = all, 1..9 = braver..extend (ToIndex / IndexToFilter).
	/// </summary>
	public class CFriendFilter
	{
		[System.Flags]
		public enum FilterType
		{
			None		= 0,
			All			= None,
			Braver		= 1 << 0,
			Shooter		= 1 << 1,
			Penetrator	= 1 << 2,
			Mystic		= 1 << 3,
			Strider		= 1 << 4,
			Crusher		= 1 << 5,
			Trickstar	= 1 << 6,
			Ignite		= 1 << 7,
			// Extend and every type after it are the extra types ("type_extra").
			Extend		= 1 << 8,
			Variable	= 1 << 9,
			Reaper		= 1 << 10,
			Twinkle		= 1 << 11,
			Phantom		= 1 << 12,
			Neutral		= 1 << 13,

			// Names of the filter dialog buttons (Btn_Type_1..13), in button order.
			Brave		= Braver,
			Pure		= Braver,
			Inoccent	= Shooter,
			Americana	= Penetrator,
			Fairytale	= Strider,
			Idol		= Crusher,
			Variete		= Trickstar,
			Trickish	= Ignite,
			Signer		= Extend,
			ZanShou		= Variable,
			LesBlancs	= Reaper,
			TinyAndbig	= Twinkle,
			Bubble		= Phantom,
		}

		// Support slot order: the index into CFriendData.mSupportSettings / CHomeSupportSet formations.
		private static readonly FilterType[] m_IndexTypes =
		{
			FilterType.All, FilterType.Braver, FilterType.Shooter, FilterType.Penetrator, FilterType.Mystic,
			FilterType.Strider, FilterType.Crusher, FilterType.Trickstar, FilterType.Ignite, FilterType.Extend,
		};

		private static readonly System.Collections.Generic.Dictionary<FilterType, string> m_TypeIDs = new System.Collections.Generic.Dictionary<FilterType, string>()
		{
			{ FilterType.All,			"type_all" },
			{ FilterType.Braver,		"type_braver" },
			{ FilterType.Shooter,		"type_shooter" },
			{ FilterType.Penetrator,	"type_penetrator" },
			{ FilterType.Mystic,		"type_mystic" },
			{ FilterType.Strider,		"type_strider" },
			{ FilterType.Crusher,		"type_crusher" },
			{ FilterType.Trickstar,		"type_trickstar" },
			{ FilterType.Ignite,		"type_ignite" },
			{ FilterType.Extend,		"type_extend" },
			{ FilterType.Variable,		"type_variable" },
			{ FilterType.Reaper,		"type_reaper" },
			{ FilterType.Twinkle,		"type_twinkle" },
			{ FilterType.Phantom,		"type_phantom" },
			{ FilterType.Neutral,		"type_neutral" },
		};

		public FilterType Value = FilterType.All;

		public void SetFlag(FilterType i_Type)
		{
			Value = i_Type;
		}

		/// <summary>
		/// True when i_Type is in the set; no filter (None) matches every type.
		/// </summary>
		public bool HasFlag(FilterType i_Type)
		{
			return Value == FilterType.None || (Value & i_Type) != 0;
		}

		/// <summary>
		/// Support slot index of a type: All = 0, Braver = 1 ... Extend = 9; extra types use the Extend slot.
		/// </summary>
		public static int ToIndex(FilterType i_Type)
		{
			if (i_Type >= FilterType.Extend)
			{
				return m_IndexTypes.Length - 1;
			}
			int idx = System.Array.IndexOf(m_IndexTypes, i_Type);
			return idx < 0 ? 0 : idx;
		}

		public static FilterType IndexToFilter(int i_Index)
		{
			if (i_Index < 0 || i_Index >= m_IndexTypes.Length)
			{
				return FilterType.All;
			}
			return m_IndexTypes[i_Index];
		}

		/// <summary>
		/// Type id of the master data ("type_braver", ...); "" for a combination of flags.
		/// </summary>
		public static string ToString(FilterType i_Type)
		{
			string id;
			return m_TypeIDs.TryGetValue(i_Type, out id) ? id : "";
		}

		/// <summary>
		/// Flag of a type id; an unknown id gives None.
		/// </summary>
		public static FilterType FromString(string i_TypeID)
		{
			foreach (var pair in m_TypeIDs)
			{
				if (pair.Value == i_TypeID)
				{
					return pair.Key;
				}
			}
			return FilterType.None;
		}

		/// <summary>
		/// True for the extra types, shown under the Extend (Ex) button.
		/// </summary>
		public static bool CheckEx(string i_TypeID)
		{
			return FromString(i_TypeID) >= FilterType.Extend;
		}
	}
}
