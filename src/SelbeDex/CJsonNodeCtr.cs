/*
 * Static helpers that read typed values and arrays from a JsonNode by key, plus a printer that
 * turns a node tree back into indented JSON text. When the key is not valid, the getters return 0,
 * false, "", an empty array or white instead of reading. List getters take the child count and
 * then call the matching typed getter on each element by index. Percent getters treat stored
 * integers as fixed-point with 10000 per unit, and the date and color getters parse strings. The
 * printer recurses through _SettingMold and uses the static depth counter m_NodeLv, which all
 * calls share, to indent each level.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelbeDex.Json;

namespace SelbeDex
{
	public class CJsonNodeCtr
	{
		/// <summary>
		/// Current nesting depth while printing; each level adds four spaces of indentation.
		/// </summary>
		public static int m_NodeLv = 0;

		static bool m_OutLog = true;

		public static void SetOutLog( bool i_On )
		{
			m_OutLog = i_On;
		}

		/// <summary>
		/// リスト数を取得
		/// </summary>
		public static int GetListCount( JsonNode i_JsonNode, string i_Key )
		{
			// Returns 0 when the key is not valid; otherwise returns the child node's own count.
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				return i_JsonNode[i_Key].GetListCount();
			}
			return 0;
		}

		/// <summary>
		/// リスト数を取得
		/// </summary>
		public static int GetListCount( JsonNode i_JsonNode )
		{
			return i_JsonNode.GetListCount();
		}

		/// <summary>
		/// 文字列取得
		/// </summary>
		public static string GetString( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				return i_JsonNode[i_Key].GetString();
			}
			return "";
		}

		/// <summary>
		/// 文字列リスト取得
		/// </summary>
		public static string[] GetStringList( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				JsonNode t_JsonNode = i_JsonNode[i_Key];
				int t_Count = t_JsonNode.GetListCount();
				// An empty list returns the shared Array.Empty instance, so every empty result is
				// the same object.
				string[] t_Values = t_Count == 0 ? Array.Empty<string>() : new string[t_Count];
				for ( int i = 0; i < t_Count; i++ )
				{
					t_Values[i] = t_JsonNode[i].GetString();
				}
				return t_Values;
			}
			else
			{
				return Array.Empty<string>();
			}
		}

		/// <summary>
		/// 文字列取得(表記ゆれ対策)
		/// <para>このメソッドは数値表記でエラーになり文字列で記述されてしまうGameDataの表記ゆれ対策になっています。</para>
		/// <para>Stringを指定していてもIntで記述されていた場合は文字列としてコンバートします。</para>
		/// </summary>
		public static string GetStringMultiType( JsonNode i_JsonNode, string i_Key )
		{
			// String values are returned as-is, and integer values are formatted (123 becomes
			// "123"). Any other type, or a missing key, gives "".
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				// 文字列の場合
				if ( i_JsonNode[i_Key].IsString() == true )
				{
					return i_JsonNode[i_Key].GetString();
				}
				// 数値の場合
				else if ( i_JsonNode[i_Key].IsLong() == true )
				{
					return i_JsonNode[i_Key].GetLong().ToString();
				}
			}
			return "";
		}

		/// <summary>
		/// 数値取得
		/// </summary>
		public static int GetInt( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				return i_JsonNode[i_Key].GetInt();
			}
			return 0;
		}

		/// <summary>
		/// 数値リスト取得
		/// </summary>
		public static int[] GetIntList( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				JsonNode t_JsonNode = i_JsonNode[i_Key];
				int t_Count = t_JsonNode.GetListCount();
				int[] t_Values = t_Count == 0 ? Array.Empty<int>() : new int[t_Count];
				for ( int i = 0; i < t_Count; i++ )
				{
					t_Values[i] = t_JsonNode[i].GetInt();
				}
				return t_Values;
			}
			else
			{
				return Array.Empty<int>();
			}
		}

		/// <summary>
		/// Long取得
		/// </summary>
		public static long GetLong( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				return i_JsonNode[i_Key].GetLong();
			}
			return 0;
		}

		/// <summary>
		/// Longリスト取得
		/// </summary>
		public static long[] GetLongList( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				JsonNode t_JsonNode = i_JsonNode[i_Key];
				int t_Count = t_JsonNode.GetListCount();
				long[] t_Values = t_Count == 0 ? Array.Empty<long>() : new long[t_Count];
				for ( int i = 0; i < t_Count; i++ )
				{
					t_Values[i] = t_JsonNode[i].GetLong();
				}
				return t_Values;
			}
			else
			{
				return Array.Empty<long>();
			}
		}

		/// <summary>
		/// 浮動小数取得
		/// </summary>
		public static float GetFloat( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				return i_JsonNode[i_Key].GetFloat();
			}
			return 0.0f;
		}

		/// <summary>
		/// 浮動小数リスト取得
		/// </summary>
		public static float[] GetFloatList( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				JsonNode t_JsonNode = i_JsonNode[i_Key];
				int t_Count = t_JsonNode.GetListCount();
				float[] t_Values = t_Count == 0 ? Array.Empty<float>() : new float[t_Count];
				for ( int i = 0; i < t_Count; i++ )
				{
					t_Values[i] = t_JsonNode[i].GetFloat();
				}
				return t_Values;
			}
			else
			{
				return Array.Empty<float>();
			}
		}

		/// <summary>
		/// 倍精度浮動小数読み込み
		/// </summary>
		public static double GetDouble( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				return i_JsonNode[i_Key].GetDouble();
			}
			return 0.0;
		}

		/// <summary>
		/// 倍精度浮動小数リスト読み込み
		/// </summary>
		public static double[] GetDoubleList( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				JsonNode t_JsonNode = i_JsonNode[i_Key];
				int t_Count = t_JsonNode.GetListCount();
				double[] t_Values = t_Count == 0 ? Array.Empty<double>() : new double[t_Count];
				for ( int i = 0; i < t_Count; i++ )
				{
					t_Values[i] = t_JsonNode[i].GetDouble();
				}
				return t_Values;
			}
			else
			{
				return Array.Empty<double>();
			}
		}

		/// <summary>
		/// 値(%)取得
		/// </summary>
		public static float GetPercent( JsonNode i_JsonNode, string i_Key )
		{
			// Divides the stored integer by 10000: 2500 becomes 0.25 and 10000 becomes 1.0. A
			// missing key gives 0.
			return (float)( GetInt( i_JsonNode, i_Key ) / 10000.0f );
		}

		/// <summary>
		/// 値(%)取得
		/// </summary>
		public static float[] GetPercentList( JsonNode i_JsonNode, string i_Key )
		{
			// Applies the same 1/10000 scaling to each element; a missing or empty list gives an
			// empty array.
			int[] t_Values = GetIntList( i_JsonNode, i_Key );
			int t_Count = t_Values.Length;
			float[] t_Result = t_Count == 0 ? Array.Empty<float>() : new float[t_Count];
			for ( int i = 0; i < t_Count; i++ )
			{
				t_Result[i] = (float)( t_Values[i] / 10000.0f );
			}
			return t_Result;
		}

		/// <summary>
		/// ブール値取得
		/// </summary>
		public static bool GetBool( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				return i_JsonNode[i_Key].GetBool();
			}
			return false;
		}

		/// <summary>
		/// ブール値リスト取得
		/// </summary>
		public static bool[] GetBoolList( JsonNode i_JsonNode, string i_Key )
		{
			if ( i_JsonNode.KeyIsValid( i_Key ) == true )
			{
				JsonNode t_JsonNode = i_JsonNode[i_Key];
				int t_Count = t_JsonNode.GetListCount();
				bool[] t_Values = t_Count == 0 ? Array.Empty<bool>() : new bool[t_Count];
				for ( int i = 0; i < t_Count; i++ )
				{
					t_Values[i] = t_JsonNode[i].GetBool();
				}
				return t_Values;
			}
			else
			{
				return Array.Empty<bool>();
			}
		}

		/// <summary>
		/// 日付取得
		/// </summary>
		public static DateTime GetDateTime( JsonNode i_JsonNode, string i_Key )
		{
			// A missing key passes "" on to CTime.TryGetDate. Its success flag is ignored, so the
			// result is whatever it writes to the out argument, which overwrites the MinValue
			// initializer.
			string t_str = GetString( i_JsonNode, i_Key );
			DateTime t_DateTime = DateTime.MinValue;
			CTime.TryGetDate( t_str, out t_DateTime );
			return t_DateTime;
		}

		/// <summary>
		/// 日付リスト取得
		/// </summary>
		public static DateTime[] GetDateTimeList( JsonNode i_JsonNode, string i_Key )
		{
			string[] t_Values = GetStringList( i_JsonNode, i_Key );
			int t_Count = t_Values.Length;
			DateTime[] t_Result = t_Count == 0 ? Array.Empty<DateTime>() : new DateTime[t_Count];
			for ( int i = 0; i < t_Values.Length; i++ )
			{
				string t_val = t_Values[i];
				DateTime t_DateTime = DateTime.MinValue;
				CTime.TryGetDate( t_val, out t_DateTime );
				t_Result[i] = t_DateTime;
			}
			return t_Result;
		}

		/// <summary>
		/// 色取得
		/// </summary>
		public static Color GetColor( JsonNode i_JsonNode, string i_Key )
		{
			// White is the fallback for a missing, wrong-length or non-'#' string. Alpha always
			// stays at 1.
			Color c = Color.white;
			string hex = GetString( i_JsonNode, i_Key );
			//「#」＋RGBの６桁(16進数表記)で指定
			//先頭の01文字目は必ず「#」
			//01文字目から02文字目までがＲ
			//03文字目から04文字目までがＧ
			//05文字目から06文字目までがＢ
			//0～9までの数字と、aからfまでの英数を各色255段階で指定
			//使ってよい文字列は0～9、a～f、A～F
			//■●■の桁構成
			//0x00～0xFFの範囲。この範囲外の値はエラーになる
			if ( hex != null && hex.Length == 7 && hex[0] == '#' )
			{
				// All six digits are checked before conversion so Convert.ToInt32 only ever sees
				// hex characters; one bad character returns white. For example, "#FF8000" gives
				// r=1.0, g=128/255≈0.502 and b=0.
				for ( int i = 1; i < 7; i++ )
				{
					if ( ( hex[i] < '0' || '9' < hex[i] ) )
					{
						if ( ( hex[i] < 'a' || 'f' < hex[i] ) )
						{
							if ( ( hex[i] < 'A' || 'F' < hex[i] ) )
							{
								return c;
							}
						}
					}
				}
				c.r = Convert.ToInt32( hex.Substring( 1, 2 ), 16 ) / 255.0f;
				c.g = Convert.ToInt32( hex.Substring( 3, 2 ), 16 ) / 255.0f;
				c.b = Convert.ToInt32( hex.Substring( 5, 2 ), 16 ) / 255.0f;
			}
			return c;
		}

		/// <summary>
		/// 色取得
		/// </summary>
		public static Color[] GetColorList( JsonNode i_JsonNode, string i_Key )
		{
			string[] values = GetStringList( i_JsonNode, i_Key );
			int count = values.Length;
			Color[] result = count == 0 ? Array.Empty<Color>() : new Color[count];
			for ( int i = 0; i < values.Length; i++ )
			{
				string hex = values[i];
				Color c = Color.white;
				bool f_Error = false;
				// Each element starts as white, and a malformed entry stays white without
				// affecting the other entries.
				result[i] = c;
				//「#」＋RGBの６桁(16進数表記)で指定
				//先頭の01文字目は必ず「#」
				//01文字目から02文字目までがＲ
				//03文字目から04文字目までがＧ
				//05文字目から06文字目までがＢ
				//0～9までの数字と、aからfまでの英数を各色255段階で指定
				//使ってよい文字列は0～9、a～f、A～F
				//■●■の桁構成
				//0x00～0xFFの範囲。この範囲外の値はエラーになる
				if ( hex != null && hex.Length == 7 && hex[0] == '#' )
				{
					for ( int j = 1; j < 7; j++ )
					{
						if ( ( hex[j] < '0' || '9' < hex[j] ) )
						{
							if ( ( hex[j] < 'a' || 'f' < hex[j] ) )
							{
								if ( ( hex[j] < 'A' || 'F' < hex[j] ) )
								{
									f_Error = true;
									result[i] = c;
									break;
								}
							}
						}
					}
					if ( ( f_Error == false ) )
					{
						c.r = Convert.ToInt32( hex.Substring( 1, 2 ), 16 ) / 255.0f;
						c.g = Convert.ToInt32( hex.Substring( 3, 2 ), 16 ) / 255.0f;
						c.b = Convert.ToInt32( hex.Substring( 5, 2 ), 16 ) / 255.0f;
						result[i] = c;
					}
				}
			}
			return result;
		}

		/// <summary>
		///   ノードから整形済みJSON文字列を作成
		/// </summary>
		public static string CreateNodeToJsonFileString( JsonNode i_JsonNode )
		{
			// Resetting the depth makes each call start at column zero. The root is passed as
			// last, so it gets no trailing comma.
			m_NodeLv = 0;
			StringBuilder t_Txt = new StringBuilder();

			_SettingMold( t_Txt, i_JsonNode, null, false, true );

			return t_Txt.ToString();
		}

		/// <summary>
		/// 整形された文字列を作る
		/// </summary>
		static void _SettingMold( StringBuilder i_Txt, JsonNode i_JsonNode, string i_Key = null, bool i_bDictionary = false, bool i_bEnd = false )
		{
			// 整形処理
			bool t_Spece = true;	// スペース挿入フラグ
			// ディクショナリ(Key付き)
			if ( i_bDictionary )
			{
				// The key goes through JsonNode serialization so it is quoted and escaped as JSON.
				// The value then follows on the same line without indentation.
				_AddText( i_Txt, string.Format( "{0}:", new JsonNode( i_Key ).Serialize() ), true );
				t_Spece = ( false );
			}

			// リストの場合
			int t_Count, i;
			if ( i_JsonNode.IsList() )
			{
				_AddText( i_Txt, "[\n", t_Spece );
				m_NodeLv++;
				// Each child is told whether it is last, which decides whether it ends with a
				// comma. For example, the root list [1,2] prints "[", then "    1,", then "    2",
				// then "]".
				for ( t_Count = i_JsonNode.Count, i = 0; i < t_Count; i++ )
				{
					_SettingMold( i_Txt, i_JsonNode[i], null, false, ( i == t_Count - 1 ) );
				}
				m_NodeLv--;
				if ( !i_bEnd )
				{
					_AddText( i_Txt, "],\n", true );
				}
				else
				{
					_AddText( i_Txt, "]\n", true );
				}
			}
			// 文字列
			else if ( i_JsonNode.IsString() )
			{
				// Scalars end with a comma unless they are the last item in their container.
				_AddText( i_Txt, string.Format( "{0}{1}\n", i_JsonNode.Serialize(), ( i_bEnd ? "" : "," ) ), t_Spece );
			}
			// 数値(long)
			else if ( i_JsonNode.IsLong() )
			{
				_AddText( i_Txt, string.Format( "{0}{1}\n", i_JsonNode.Serialize(), ( i_bEnd ? "" : "," ) ), t_Spece );
			}
			// 数値(bool)
			else if ( i_JsonNode.IsBool() )
			{
				// Booleans are written as the literals true and false instead of going through
				// Serialize.
				_AddText( i_Txt, string.Format( "{0}{1}\n", ( i_JsonNode.GetBool() ? "true" : "false" ), ( i_bEnd ? "" : "," ) ), t_Spece );
			}
			// 数値(double)
			else if ( i_JsonNode.IsDouble() )
			{
				_AddText( i_Txt, string.Format( "{0}{1}\n", i_JsonNode.Serialize(), ( i_bEnd ? "" : "," ) ), t_Spece );
			}
			else
			{
				// Any node that is neither a list nor a known scalar is printed as an object, with
				// keys in GetKeys order. Keys are printed only when this node reports
				// IsDictionary; otherwise only the values appear.
				_AddText( i_Txt, "{\n", t_Spece );
				m_NodeLv++;
				List<string> t_Keys = i_JsonNode.GetKeys();
				for ( i = 0; i < t_Keys.Count; i++ )
				{
					_SettingMold( i_Txt, i_JsonNode[t_Keys[i]], t_Keys[i], i_JsonNode.IsDictionary(), ( i == t_Keys.Count - 1 ) );
				}
				m_NodeLv--;
				if ( !i_bEnd )
				{
					_AddText( i_Txt, "},\n", true );
				}
				else
				{
					_AddText( i_Txt, "}\n", true );
				}
			}
		}

		/// <summary>
		/// テキストを追加
		/// </summary>
		static void _AddText( StringBuilder i_Txt, string i_AddString, bool i_bSpece = true )
		{
			// スペースを先頭に挿入
			if ( i_bSpece )
			{
				// Indentation is four spaces per depth level and is added only when i_bSpece is
				// true.
				for ( int i = 0; i < m_NodeLv; i++ )
				{
					i_Txt.Append( "    " );
				}
			}

			// テキスト追加
			i_Txt.Append( i_AddString );
		}
	}
}
