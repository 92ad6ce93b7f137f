/*
 * Tests the home screens' rules on their own. These cover sorting of fragment and character lists,
 * and the filter dialog's type, rarity, release and fragment-type checks. They also cover support
 * slot indices, gacha rate tables built from master data plus a server answer, fragment
 * enhancement previews, and the material cost the enhancement screen computes. Master data is
 * loaded from short JSON literals whose single quotes are swapped for double quotes. The cost test
 * reaches private fields by reflection so it can drive a single frame of material selection.
 */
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
		/// <summary>
		/// Wraps a parameter carrying a book ID, level, exp and optional HP in a sortable fragment;
		/// every other field stays at its default.
		/// </summary>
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

			// Level descending puts f2 (30) first, then f4 (20), then the two level-10 pieces,
			// with f3 (exp 50) ahead of f1 (exp 5).
			list.Sort(CSortDialog.Method.Level, CSortOrderButton.Order.Descend);
			Assert.Equal(new[] { "f2", "f4", "f3", "f1" }, Books(list));
			// each element learns its place
			Assert.Equal(new[] { 0, 1, 2, 3 }, list.Select(f => f.Index).ToArray());

			// Ascending reverses the whole key, exp tie-break included: f1 (exp 5) now comes
			// before f3 (exp 50).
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
			// b2 has the highest HP (300), so it goes last in ascending order. The three at 100
			// order by book ID, b0 before b1, and the two b1 copies put exp 99 before exp 10.
			Assert.Equal(new[] { "b0/0", "b1/99", "b1/10", "b2/0" }, list.Select(f => f.m_Param.m_Data.m_sBookID + "/" + f.m_Param.m_Exp).ToArray());
		}

		[Fact]
		public void CharacterTypeFilterKeepsOnlyTheChosenTypes()
		{
			string[] types = { "type_braver", "type_shooter", "type_mystic", "type_extend", "type_phantom" };

			// FilterType is a flag set: Braver | Mystic matches either of those types and rejects
			// the other three.
			var flag = CFriendFilter.FilterType.Braver | CFriendFilter.FilterType.Mystic;
			Assert.Equal(new[] { "type_braver", "type_mystic" },
				types.Where(t => CFilterDialog.IsMatchCharacterType(flag, t)).ToArray());

			// no filter: everything, and the dialog reports no filter set
			Assert.All(types, t => Assert.True(CFilterDialog.IsMatchCharacterType(CFriendFilter.FilterType.None, t)));
			// With every argument empty, IsSetFilter reports false. Changing only the type flag in
			// the second call makes it true.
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
			// Crusher's slot maps back to Crusher, so ToIndex and IndexToFilter round-trip for
			// that type.
			Assert.Equal(CFriendFilter.FilterType.Crusher, CFriendFilter.IndexToFilter(CFriendFilter.ToIndex(CFriendFilter.FilterType.Crusher)));
			Assert.True(CFriendFilter.CheckEx("type_phantom"));
			Assert.False(CFriendFilter.CheckEx("type_ignite"));
		}

		[Fact]
		public void FragmentReleaseAndTypeFilters()
		{
			int[] rebuilds = { 0, 1, 2, 3, 4 };
			var two_and_four = CFilterDialog.FragmentReleaseFlag.F2 | CFilterDialog.FragmentReleaseFlag.F4;
			// F2 | F4 lets through only the rebuild counts 2 and 4, while NONE lets all five
			// through.
			Assert.Equal(new[] { 2, 4 }, rebuilds.Where(r => CFilterDialog.IsMatchFragmentRelease(two_and_four, r)).ToArray());
			Assert.Equal(rebuilds, rebuilds.Where(r => CFilterDialog.IsMatchFragmentRelease(CFilterDialog.FragmentReleaseFlag.NONE, r)).ToArray());

			Assert.True(CFilterDialog.IsMatchFragmentType(CFilterDialog.FragmentTypeFlag.NORMAL, true));
			Assert.False(CFilterDialog.IsMatchFragmentType(CFilterDialog.FragmentTypeFlag.NORMAL, false));
			Assert.True(CFilterDialog.IsMatchFragmentType(CFilterDialog.FragmentTypeFlag.OTHER, false));
		}
	}
}

namespace Galvarex.Tests.Home
{
	[Collection("Engine")]
	public class GachaProbabilityTest
	{
		private static SelbeDex.Json.JsonNode J(string s) => SelbeDex.Json.JsonNode.Parse(s.Replace('\'', '"'));

		[Fact]
		public void RatesListRarestFirstAndCategoryRatesAddUpPerRarity()
		{
			// Rarity names are star strings, and the rate table reports the star count as the
			// rarity number: 5 for fr5 and 3 for fr3.
			DFragmentRarity.m_Instance.Initialize(J("[{'id':'fr3','rarity_name':'***'},{'id':'fr5','rarity_name':'*****'}]"));
			DFragment.m_Instance.Initialize(J("[{'id':'f1','fragm_rarity':'fr3'},{'id':'f2','fragm_rarity':'fr5'},{'id':'f3','fragm_rarity':'fr3'}]"));
			DGachaCommonItem.m_Instance.Initialize(J("[{'id':'pool5','category':'fr5','item_id_table':[{'item_id':'f2','weight':1}]},"
				+ "{'id':'pool3a','category':'fr3','item_id_table':[{'item_id':'f3','weight':1},{'item_id':'f1','weight':1}]},"
				+ "{'id':'pool3b','category':'fr3','item_id_table':[]}]"));
			// The category probabilities are in ten-thousandths: 300 / 10000 = 0.03 for the 5-star
			// pool, and (6000 + 3700) / 10000 = 0.97 for the two 3-star pools together, even
			// though pool3b is empty.
			DGachaCommon.m_Instance.Initialize(J("[{'id':'g1','cat_slct_table':[{'cat_slct':'pool3a','cat_prob':6000},{'cat_slct':'pool5','cat_prob':300},{'cat_slct':'pool3b','cat_prob':3700}]}]"));
			CGachaProbability.mGachaCommonID = "g1";

			// The answer's percentages are kept as the server's text; the ordering and the rarity
			// come from master data.
			CGachaProbability.SetGachaOddResult(J("{'common':{'normal':{'fragment':[{'id':'f1','prob':'30%'},{'id':'f2','prob':'3%'},{'id':'f3','prob':'30%'}]}}}"));

			// f3 comes before f1 because pool3a lists it first, even though the answer lists f1
			// first.
			var common = CGachaProbability.mCommon;
			// rarest first; equal rarity in the order of their pool's item list; the server's text kept
			Assert.Equal(new[] { "f2", "f3", "f1" }, common.mFragments.Select(u => u.mName).ToArray());
			Assert.Equal(new[] { "3%", "30%", "30%" }, common.mFragments.Select(u => u.mRatio).ToArray());
			Assert.Equal(new[] { 5, 3, 3 }, common.mFragments.Select(u => u.mRarity).ToArray());
			// category rates per rarity, ★5 first, the two ★3 pools added up
			Assert.Equal(new[] { 5, 3 }, common.mCategoryFragmentRatio.Select(c => c.mRarity).ToArray());
			Assert.Equal(0.03f, common.mCategoryFragmentRatio[0].mRatio, 4);
			Assert.Equal(0.97f, common.mCategoryFragmentRatio[1].mRatio, 4);
			// no confirmed-draw table in the answer: that tab stays empty
			Assert.Equal(0, CGachaProbability.mConfirm.Count);
		}
	}
}

namespace Galvarex.Tests.Home
{
	[Collection("Engine")]
	public class FragmentEnhancementTest
	{
		private static SelbeDex.Json.JsonNode J(string s) => SelbeDex.Json.JsonNode.Parse(s.Replace('\'', '"'));

		/// <summary>
		/// Loads a rarity with caps 10 and 20, plus an exp table where reaching level L needs entry
		/// L − 1 (level 3 needs 30). It also loads a fragment whose stats run from a min to a max.
		/// It then places one owned level-1 copy at release 0, with a release maximum of 1, as the
		/// only entry in the enhancement list.
		/// </summary>
		private static CEnhancementFragments.CParameter Setup()
		{
			DFragmentRarity.m_Instance.Initialize(J("[{'id':'fr3','rarity_name':'***','fr_max_level_table':[10,20]}]"));
			DFragmentExp.m_Instance.Initialize(J("[{'id':'e1','fragm_exp_table':[0,10,30,60,100,150,210,280,360,450,550,660,780,910,1050,1200,1360,1530,1710,1900,2100]}]"));
			DFragment.m_Instance.Initialize(J("[{'id':'f1','fragm_rarity':'fr3','exp_id':'e1','hp_min':100,'hp_max':290,'phy_atk_min':10,'phy_atk_max':48,"
				+ "'phy_def_min':10,'phy_def_max':10,'spe_atk_min':0,'spe_atk_max':19,'spe_def_min':5,'spe_def_max':24}]"));
			var frag = new CFragments.CParameter()
			{
				m_Data = DFragment.GetData("f1"), m_PossessionID = "p1", m_Lv = 1, m_Exp = 0, m_Release = 0, m_ReleaseMax = 1, m_LvMax = 20,
			};
			CEnhancementFragments.m_lstParam.Clear();
			CEnhancementFragments.m_lstParam.Add(new CEnhancementFragments.CParameter(frag));
			return CEnhancementFragments.m_lstParam[0];
		}

		[Fact]
		public void MaterialExperienceRaisesLevelAndStatsOfThePreview()
		{
			var before = Setup();
			// The preview is keyed as fragment_possession (f1_p1) and adds 35 exp with 0 releases.
			// 35 passes the 30 needed for level 3 but falls short of the 60 for level 4.
			CEnhancementFragments.MakeAfter("f1_p1", 35, 0);

			// HP is 100 + (290 − 100) × (3 − 1) / (20 − 1) = 120. The others follow the same line,
			// for example attack 10 + 38 × 2 / 19 = 14 and the last stat 5 + 19 × 2 / 19 = 7.
			var after = CEnhancementFragments.m_AfterParam;
			Assert.Equal(3, after.m_Fragment.m_Lv);
			Assert.Equal(35L, after.m_Fragment.m_Exp);
			// stats rise evenly from min at level 1 to max at the last release's cap (20)
			Assert.Equal(new[] { 120, 14, 10, 2, 7 }, after.GetParam());
			// the owned piece itself is untouched until the server answers
			Assert.Equal(1, before.m_Fragment.m_Lv);
		}

		[Fact]
		public void LevelStopsAtTheCapOfTheReleaseAndSurplusIsDropped()
		{
			Setup();
			// 10000 exp overshoots. With no release the cap is 10, and exp is cut to 450, the
			// table entry for level 10.
			CEnhancementFragments.MakeAfter("f1_p1", 10000, 0);
			Assert.Equal(10, CEnhancementFragments.m_AfterParam.m_Fragment.m_Lv);
			Assert.Equal(450L, CEnhancementFragments.m_AfterParam.m_Fragment.m_Exp);

			// one release (limit break) lifts the cap to the next entry; releases past the max are clamped
			CEnhancementFragments.MakeAfter("f1_p1", 10000, 3);
			// Asking for 3 releases with a maximum of 1 clamps to 1. The cap then becomes 20, and
			// HP reaches its max of 290.
			Assert.Equal(1, CEnhancementFragments.m_AfterParam.m_Fragment.m_Release);
			Assert.Equal(20, CEnhancementFragments.m_AfterParam.m_Fragment.m_Lv);
			Assert.Equal(290, CEnhancementFragments.m_AfterParam.GetParam()[0]);
		}
	}
}

namespace Galvarex.Tests.Home
{
	[Collection("Engine")]
	public class CharacterSortTest
	{
		private static SelbeDex.Json.JsonNode J(string s) => SelbeDex.Json.JsonNode.Parse(s.Replace('\'', '"'));

		/// <summary>
		/// Builds a character whose setting ID is s_ plus the book ID, so the setting's name_sort
		/// is found. SetSortParams then fills the sort keys the list compares.
		/// </summary>
		private static GalvarexSortableChatracter Chara(string book, string rarity, long exp)
		{
			var p = new CCharacters.CParameter("no_such_chara", 0)
			{
				m_Data = new DCharacterData() { m_sBookID = book, m_sCharaSetID = new[] { "s_" + book } },
				m_strRarityID = rarity,
				m_Exp = exp,
			};
			var c = new GalvarexSortableChatracter() { m_Param = p };
			c.SetSortParams();
			return c;
		}

		[Fact]
		public void RarityFilterThenRarestFirstWithTiesByBookIdThenHigherExperience()
		{
			DCharacterRarity.m_Instance.Initialize(J("[{'id':'cr3','rarity':'***'},{'id':'cr4','rarity':'****'},{'id':'cr5','rarity':'*****'}]"));
			DCharacterSetting.m_Instance.Initialize(J("[{'id':'s_c1','name_sort':'a'},{'id':'s_c2','name_sort':'b'},{'id':'s_c3','name_sort':'c'},{'id':'s_c4','name_sort':'d'}]"));
			var all = new[] { Chara("c2", "cr4", 10), Chara("c1", "cr3", 0), Chara("c3", "cr5", 0), Chara("c2", "cr4", 90), Chara("c4", "cr4", 0) };

			// as the character select screen does: keep what passes the rarity filter, then sort
			var list = new GalvarexSortbleList<GalvarexSortableChatracter>();
			// R4 | R5 drops c1 (cr3), leaving four characters to sort.
			list.AddRange(all.Where(c => CFilterDialog.IsMatchRarity(CFilterDialog.RarityFlag.R4 | CFilterDialog.RarityFlag.R5, c.m_Param.m_strRarityID)));
			list.Sort(CSortDialog.Method.Rarity, CSortOrderButton.Order.Descend);

			// ★5 first; ★4 ties by book ID ascending, copies of one book by experience, highest first
			Assert.Equal(new[] { "c3/0", "c2/90", "c2/10", "c4/0" }, list.Select(c => c.m_BookID + "/" + c.m_Param.m_Exp).ToArray());
			Assert.Equal("ａ", all[1].m_Alphabetical);	// the name key is widened to full-width
		}

		[Fact]
		public void HiddenLibraryEntriesGoLastAndKeepTheSortBetweenThem()
		{
			// The enabled entry b2 leads. The two hidden entries follow it, b3 before b1, even
			// though b1 has the lower rarity.
			CharacterLibraryData E(string book, int rarity, CLibraryBase.ContentState state) => new CharacterLibraryData() { mBookID = book, mRarity = rarity, mState = state };
			var list = new CharacterLibraryDataList() { E("b3", 3, CLibraryBase.ContentState.Hide), E("b2", 2, CLibraryBase.ContentState.Enable), E("b1", 1, CLibraryBase.ContentState.Hide) };
			list.Sort(CSortDialog.Method.Rarity, CSortOrderButton.Order.Ascend);
			Assert.Equal(new[] { "b2", "b3", "b1" }, list.Select(e => e.mBookID).ToArray());
		}

		[Fact]
		public void CharactersWithoutASpecialSkillTieOnItsLevelAndFallToBookId()
		{
			DCharacterRarity.m_Instance.Initialize(J("[{'id':'cr4','rarity':'****'}]"));
			DCharacterSetting.m_Instance.Initialize(J("[{'id':'s_c1','name_sort':'a'},{'id':'s_c2','name_sort':'b'}]"));
			var list = new GalvarexSortbleList<GalvarexSortableChatracter>() { Chara("c2", "cr4", 0), Chara("c1", "cr4", 0) };
			// Neither character has special skill data, so their skill levels tie. Book ID then
			// decides, ascending, even though the sort is descending.
			list.Sort(CSortDialog.Method.SpecialSkillLevel, CSortOrderButton.Order.Descend);
			Assert.Equal(new[] { "c1", "c2" }, list.Select(c => c.m_BookID).ToArray());
		}
	}
}

namespace Galvarex.Tests.Home
{
	[Collection("Engine")]
	public class FragmentEnhancementCostTest
	{
		private static SelbeDex.Json.JsonNode J(string s) => SelbeDex.Json.JsonNode.Parse(s.Replace('\'', '"'));

		/// <summary>
		/// Writes a private instance field. When that field is an enum, the value is given as a
		/// member name and parsed, which lets the test set modes and results by string.
		/// </summary>
		private static void Set(object o, string name, object value)
		{
			var f = o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			f.SetValue(o, f.FieldType.IsEnum ? System.Enum.Parse(f.FieldType, (string)value) : value);
		}

		// The picker closes with OK on these materials; the screen's next frame prices them.
		private static long Pick(CFragmentEnhancement screen, params string[] ids)
		{
			// Unique IDs take the fragment_possession form, for example f2_p2. The selected list
			// is replaced outright, so each call prices only its own materials.
			var picker = (CFragmentMaterialSelect)screen.GetType().GetField("m_MaterialSelect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(screen);
			Set(picker, "m_lstSelected", ids.Select(id => new CFragmentMaterialSelect.INFO() { m_strUniqueID = id }).ToList());
			Set(picker, "m_Result", "OK");
			Set(screen, "m_Mode", "SELECT_MATERIAL");
			UnityEngine.Engine.Frame();
			return (long)screen.GetType().GetField("m_Cost", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(screen);
		}

		[Fact]
		public void CostIsRarityBasePlusLevelRateTimesMaterialsAndTheHighestSameKindSetsIt()
		{
			UnityEngine.Engine.Reset();
			// fr3 has a base of 100 with a rate of 5 per level, and fr4 a base of 300 with a rate
			// of 20. Only the target's rarity enters the cost.
			DFragmentRarity.m_Instance.Initialize(J("[{'id':'fr3','fr_max_level_table':[10,20],'basic_exp':100,'rein_cost_lv_com':5},"
				+ "{'id':'fr4','fr_max_level_table':[10,20],'basic_exp':300,'rein_cost_lv_com':20}]"));
			DFragmentExp.m_Instance.Initialize(J("[{'id':'e1','fragm_exp_table':[0,10,30,60,100,150,210,280,360,450,550]}]"));
			DFragment.m_Instance.Initialize(J("[{'id':'f1','fragm_rarity':'fr3','exp_id':'e1'},{'id':'f2','fragm_rarity':'fr4','exp_id':'e1'}]"));
			CFragments.m_ListParam.Clear();
			// Target f1_p1 is at level 5. It is joined by two fr4 copies at level 1 and another f1
			// at level 8, which exercises the same-kind rule.
			foreach (var (id, poss, lv) in new[] { ("f1", "p1", 5), ("f2", "p2", 1), ("f2", "p3", 1), ("f1", "p4", 8) })
			{
				CFragments.m_ListParam.Add(new CFragments.CParameter() { m_Data = DFragment.GetData(id), m_PossessionID = poss, m_Lv = lv, m_ReleaseMax = 1, m_LvMax = 20 });
			}
			// the screen finds its canvases among the scene's roots
			foreach (var name in new[] { "Canvas", "CanvasList", "Canvas_Dialog" })
			{
				// Instantiate appends a suffix to the object's name, so each canvas is renamed
				// back to the name the screen looks for.
				UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<UnityEngine.GameObject>(name)).name = name;
			}
			var screen = new UnityEngine.GameObject("FragmentEnhancement").AddComponent<CFragmentEnhancement>();
			// Start stops at the picker's blank icon template (no child to strip), after the picker and
			// panels are in place but before the params are built and the screen marks itself started.
			UnityEngine.Engine.RunFrames(2);
			// Because Start stops early, the parameter list, the started flag and the target
			// selection are all set by hand.
			CEnhancementFragments.Set();
			Set(screen, "m_bStartEnd", true);
			// The fr4 materials' own base of 300 and rate of 20 never appear in the first price.
			// In the second, f1_p4's level 8 replaces the target's 5 for both units.
			Set(screen, "m_strSelectID", "f1_p1");

			// other kinds: the target's own rarity and level, (100 + 5 × 5) × 2
			Assert.Equal(250L, Pick(screen, "f2_p2", "f2_p3"));
			// a same-kind material above the target's level prices by its level instead: (100 + 8 × 5) × 2
			Assert.Equal(280L, Pick(screen, "f2_p2", "f1_p4"));
		}
	}
}
