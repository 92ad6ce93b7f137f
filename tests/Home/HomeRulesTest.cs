using System.Collections.Generic;
using System.Linq;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.MD;
using Xunit;

namespace Galvarex.Tests.Home
{
	public class HomeRulesTest
	{
		private static GalvarexSortableFragment Fragment(string book, int lv, long exp, int hp = 0)
		{
			var p = new CFragments.CParameter();
			p.m_Data	= new DFragmentData() { m_sBookID = book };
			p.m_Lv		= lv;
			p.m_Exp		= exp;
			p.m_Hp		= hp;
			return new GalvarexSortableFragment() { m_Param = p };
		}

		private static string[] Books(GalvarexSortbleList<GalvarexSortableFragment> list)
		{
			return list.Select(f => f.m_Param.m_Data.m_sBookID).ToArray();
		}

		[Fact]
		public void FragmentsSortByLevelThenExperienceInTheChosenOrder()
		{
			var list = new GalvarexSortbleList<GalvarexSortableFragment>()
			{
				Fragment("f1", 10, 5), Fragment("f2", 30, 0), Fragment("f3", 10, 50), Fragment("f4", 20, 0),
			};

			list.Sort(CSortDialog.Method.Level, CSortOrderButton.Order.Descend);
			Assert.Equal(new[] { "f2", "f4", "f3", "f1" }, Books(list));
			// each element learns its place
			Assert.Equal(new[] { 0, 1, 2, 3 }, list.Select(f => f.Index).ToArray());

			list.Sort(CSortDialog.Method.Level, CSortOrderButton.Order.Ascend);
			Assert.Equal(new[] { "f1", "f3", "f4", "f2" }, Books(list));
		}

		[Fact]
		public void FragmentsWithEqualStatFallToBookIdThenHigherExperience()
		{
			var list = new GalvarexSortbleList<GalvarexSortableFragment>()
			{
				Fragment("b1", 1, 10, 100), Fragment("b1", 1, 99, 100), Fragment("b0", 1, 0, 100), Fragment("b2", 1, 0, 300),
			};

			// Hp ties fall to the book ID, and copies of one book to experience, highest first
			// whatever the order.
			list.Sort(CSortDialog.Method.Hp, CSortOrderButton.Order.Ascend);
			Assert.Equal(new[] { "b0/0", "b1/99", "b1/10", "b2/0" }, list.Select(f => f.m_Param.m_Data.m_sBookID + "/" + f.m_Param.m_Exp).ToArray());
		}

		[Fact]
		public void CharacterTypeFilterKeepsOnlyTheChosenTypes()
		{
			string[] types = { "type_braver", "type_shooter", "type_mystic", "type_extend", "type_phantom" };

			var flag = CFriendFilter.FilterType.Braver | CFriendFilter.FilterType.Mystic;
			Assert.Equal(new[] { "type_braver", "type_mystic" },
				types.Where(t => CFilterDialog.IsMatchCharacterType(flag, t)).ToArray());

			// no filter: everything, and the dialog reports no filter set
			Assert.All(types, t => Assert.True(CFilterDialog.IsMatchCharacterType(CFriendFilter.FilterType.None, t)));
			Assert.False(CFilterDialog.IsSetFilter(CFilterDialog.RarityFlag.NONE, CFriendFilter.FilterType.None,
				CFilterDialog.ParameterFlag.NONE, CFilterDialog.AttackCategoryFlag.NONE, new HashSet<string>(),
				CFilterDialog.FragmentReleaseFlag.NONE, CFilterDialog.FragmentTypeFlag.NONE));
			Assert.True(CFilterDialog.IsSetFilter(CFilterDialog.RarityFlag.NONE, flag,
				CFilterDialog.ParameterFlag.NONE, CFilterDialog.AttackCategoryFlag.NONE, new HashSet<string>(),
				CFilterDialog.FragmentReleaseFlag.NONE, CFilterDialog.FragmentTypeFlag.NONE));

			// an unknown type only passes when there is no filter
			Assert.False(CFilterDialog.IsMatchCharacterType(flag, "type_unknown"));
		}

		[Fact]
		public void SupportTypeSlotsAndExtraTypes()
		{
			// support slots: 0 all, 1..9 braver..extend; the extra types share the extend slot
			Assert.Equal(0, CFriendFilter.ToIndex(CFriendFilter.FilterType.All));
			Assert.Equal(4, CFriendFilter.ToIndex(CFriendFilter.FilterType.Mystic));
			Assert.Equal(9, CFriendFilter.ToIndex(CFriendFilter.FilterType.Extend));
			Assert.Equal(CFriendFilter.FilterType.Crusher, CFriendFilter.IndexToFilter(CFriendFilter.ToIndex(CFriendFilter.FilterType.Crusher)));
			Assert.True(CFriendFilter.CheckEx("type_phantom"));
			Assert.False(CFriendFilter.CheckEx("type_ignite"));
		}

		[Fact]
		public void FragmentReleaseAndTypeFilters()
		{
			int[] rebuilds = { 0, 1, 2, 3, 4 };
			var two_and_four = CFilterDialog.FragmentReleaseFlag.F2 | CFilterDialog.FragmentReleaseFlag.F4;
			Assert.Equal(new[] { 2, 4 }, rebuilds.Where(r => CFilterDialog.IsMatchFragmentRelease(two_and_four, r)).ToArray());
			Assert.Equal(rebuilds, rebuilds.Where(r => CFilterDialog.IsMatchFragmentRelease(CFilterDialog.FragmentReleaseFlag.NONE, r)).ToArray());

			Assert.True(CFilterDialog.IsMatchFragmentType(CFilterDialog.FragmentTypeFlag.NORMAL, true));
			Assert.False(CFilterDialog.IsMatchFragmentType(CFilterDialog.FragmentTypeFlag.NORMAL, false));
			Assert.True(CFilterDialog.IsMatchFragmentType(CFilterDialog.FragmentTypeFlag.OTHER, false));
		}
	}
}
