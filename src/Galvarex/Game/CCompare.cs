/*
 * Turns comparison-sign strings into delegates that compare two longs or two strings, so a
 * condition read as text can be evaluated later. An unrecognised sign, including null, falls back
 * to equality.
 */
namespace Galvarex.Game
{
	// --------------------------------------------------------------------------------------------------
	/// <summary>
	/// 数値比較
	/// </summary>
	public class CCompare
	{
		/// <summary>
		/// Receives the two operands in order, as (left, right). The result is left &lt;op&gt;
		/// right.
		/// </summary>
		public delegate bool Compare(long arg0, long arg1);
		public delegate bool CompareString(string arg0, string arg1);

		/// <summary>
		/// Sign strings are matched exactly and case-sensitively. For example,
		/// GetCompare("less_than")(3, 5) calls CompareLT and gives true.
		/// </summary>
		public static Compare GetCompare(string i_CompareSign)
		{
			if(i_CompareSign == "less_than")
			{
				return new Compare(CompareLT);
			}
			else if(i_CompareSign == "greater_than")
			{
				return new Compare(CompareGT);
			}
			else if(i_CompareSign == "equal")
			{
				return new Compare(CompareEqual);
			}
			else if(i_CompareSign == "not_equal")
			{
				return new Compare(CompareNotEqual);
			}
			else if(i_CompareSign == "greater_equal")
			{
				return new Compare(CompareGE);
			}
			else if(i_CompareSign == "less_equal")
			{
				return new Compare(CompareLE);
			}

			// Any other text, including "", null or a different case, silently becomes an equality
			// test, for example 5 == 5.
			return new Compare(CompareEqual);
		}

		private static bool CompareGT(long i_Value1, long i_Value2)
		{
			return (i_Value1 > i_Value2);
		}

		private static bool CompareLT(long i_Value1, long i_Value2)
		{
			return (i_Value1 < i_Value2);
		}

		private static bool CompareGE(long i_Value1, long i_Value2)
		{
			return (i_Value1 >= i_Value2);
		}

		private static bool CompareLE(long i_Value1, long i_Value2)
		{
			return (i_Value1 <= i_Value2);
		}

		private static bool CompareEqual(long i_Value1, long i_Value2)
		{
			return (i_Value1 == i_Value2);
		}

		private static bool CompareNotEqual(long i_Value1, long i_Value2)
		{
			return (i_Value1 != i_Value2);
		}

		/// <summary>
		/// 文字列比較
		/// </summary>
		public static CompareString GetCompareString(string i_CompareSign)
		{
			// Only equality signs exist for strings. "less_than" and the other ordering signs fall
			// through to CompareEqual.
			if(i_CompareSign == "equal")
			{
				return new CompareString(CompareEqual);
			}
			else if(i_CompareSign == "not_equal")
			{
				return new CompareString(CompareNotEqual);
			}

			return new CompareString(CompareEqual);
		}

		/// <summary>
		/// C# string == compares values ordinally, and two null strings count as equal.
		/// </summary>
		private static bool CompareEqual(string i_Value1, string i_Value2)
		{
			return (i_Value1 == i_Value2);
		}

		private static bool CompareNotEqual(string i_Value1, string i_Value2)
		{
			return (i_Value1 != i_Value2);
		}
	}
	// --------------------------------------------------------------------------------------------------
}
