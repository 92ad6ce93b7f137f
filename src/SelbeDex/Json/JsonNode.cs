/*
 * Parse copies a System.Text.Json document into nested Dictionary, List and scalar values and then
 * disposes the document, so every node works on those plain objects. Each access to a child makes
 * a new wrapper, and every setter unwraps JsonNode arguments, so the stored tree holds raw values
 * rather than nodes. The typed getters convert loosely using the invariant culture, and a null
 * value gives 0, false or null. Serialize writes the tree back as compact JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SelbeDex.Json
{
	/// <summary>
	/// JSON の木。値は Dictionary&lt;string, object&gt;（オブジェクト）、List&lt;object&gt; や配列（リスト）、
	/// string、long、double、bool、null のいずれかを包む。子ノードは同じ値を包むので、
	/// 子への変更は親にも見える。
	/// </summary>
	public class JsonNode : IEnumerable<JsonNode>
	{
		object m_Value;

		public JsonNode( object i_Value )
		{
			// Passing a node shares its value instead of nesting it, so new JsonNode(node) is a
			// second view of the same dictionary or list.
			m_Value = i_Value is JsonNode t_Node ? t_Node.m_Value : i_Value;
		}

		/// <summary>包んでいる値</summary>
		public object Value { get { return m_Value; } }

		/// <summary>
		/// JSON 文字列を解析する。空文字や null は null を返す。不正な JSON は例外を投げる
		/// （i_OutLog が true ならログにも出す）。
		/// </summary>
		public static JsonNode Parse( string i_Json, bool i_OutLog = true )
		{
			if ( string.IsNullOrEmpty( i_Json ) )
			{
				return null;
			}
			try
			{
				// Trailing commas and comments are accepted; other malformed input raises
				// JsonException. The document may be disposed here because _ToObject has already
				// copied every value out of it.
				using ( JsonDocument t_Doc = JsonDocument.Parse( i_Json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip } ) )
				{
					return new JsonNode( _ToObject( t_Doc.RootElement ) );
				}
			}
			catch ( JsonException e )
			{
				if ( i_OutLog )
				{
					UnityEngine.Debug.LogError( "JsonNode.Parse: " + e.Message );
				}
				throw;
			}
		}

		static object _ToObject( JsonElement i_Element )
		{
			switch ( i_Element.ValueKind )
			{
				case JsonValueKind.Object:
				{
					var t_Dic = new Dictionary<string, object>();
					foreach ( JsonProperty t_Prop in i_Element.EnumerateObject() )
					{
						// A key repeated in one object keeps its last value, because the indexer
						// overwrites the earlier one.
						t_Dic[t_Prop.Name] = _ToObject( t_Prop.Value );
					}
					return t_Dic;
				}
				case JsonValueKind.Array:
				{
					var t_List = new List<object>();
					foreach ( JsonElement t_Item in i_Element.EnumerateArray() )
					{
						t_List.Add( _ToObject( t_Item ) );
					}
					return t_List;
				}
				case JsonValueKind.String:
					return i_Element.GetString();
				case JsonValueKind.Number:
				{
					long t_Long;
					// Whole numbers that fit in a long stay long and anything else becomes double:
					// 42 gives long 42, while 1.5 and 9223372036854775808 give doubles.
					if ( i_Element.TryGetInt64( out t_Long ) )
					{
						return t_Long;
					}
					return i_Element.GetDouble();
				}
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		//---------------------------------------------------------------- 子ノード

		public JsonNode this[string i_Key]
		{
			get
			{
				// 無いキーは null（KeyIsValid で確かめてから読む）
				IDictionary t_Dic = m_Value as IDictionary;
				// A missing key, a null key and a non-object node all give null, so a chain such
				// as node["a"]["b"] throws NullReferenceException when "a" is absent.
				if ( t_Dic == null || i_Key == null || !t_Dic.Contains( i_Key ) )
				{
					return null;
				}
				// A key that is present with a JSON null value returns a node whose IsNull is
				// true, not null itself; that is how the two cases are told apart.
				return new JsonNode( t_Dic[i_Key] );
			}
			set { Set( i_Key, value ); }
		}

		public JsonNode this[int i_Index]
		{
			get
			{
				IList t_List = m_Value as IList;
				if ( t_List == null )
				{
					// Unlike the string indexer, this throws for non-lists. An out-of-range index
					// gets the list's or array's own exception.
					throw new InvalidOperationException( "JsonNode: not a list" );
				}
				return new JsonNode( t_List[i_Index] );
			}
			set
			{
				IList t_List = m_Value as IList;
				if ( t_List == null )
				{
					throw new InvalidOperationException( "JsonNode: not a list" );
				}
				t_List[i_Index] = _Unwrap( value );
			}
		}

		/// <summary>リストなら要素数、オブジェクトならキー数、それ以外は 0</summary>
		public int Count
		{
			get
			{
				if ( m_Value is string ) return 0;
				ICollection t_Col = m_Value as ICollection;
				return t_Col != null ? t_Col.Count : 0;
			}
		}

		public bool KeyIsValid( string i_Key )
		{
			IDictionary t_Dic = m_Value as IDictionary;
			return t_Dic != null && i_Key != null && t_Dic.Contains( i_Key );
		}

		public int GetListCount()
		{
			IList t_List = m_Value as IList;
			return t_List != null ? t_List.Count : 0;
		}

		public List<string> GetKeys()
		{
			var t_Keys = new List<string>();
			IDictionary t_Dic = m_Value as IDictionary;
			if ( t_Dic != null )
			{
				foreach ( object t_Key in t_Dic.Keys )
				{
					t_Keys.Add( t_Key.ToString() );
				}
			}
			return t_Keys;
		}

		/// <summary>
		/// An object yields only its values, without keys; pair them using GetKeys and the string
		/// indexer. Strings and other scalars yield nothing.
		/// </summary>
		public IEnumerator<JsonNode> GetEnumerator()
		{
			IDictionary t_Dic = m_Value as IDictionary;
			if ( t_Dic != null )
			{
				foreach ( object t_Val in t_Dic.Values )
				{
					yield return new JsonNode( t_Val );
				}
				yield break;
			}
			IList t_List = m_Value as IList;
			if ( t_List != null )
			{
				foreach ( object t_Val in t_List )
				{
					yield return new JsonNode( t_Val );
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		//---------------------------------------------------------------- 値の設定

		static object _Unwrap( object i_Value )
		{
			return i_Value is JsonNode t_Node ? t_Node.m_Value : i_Value;
		}

		/// <summary>オブジェクトのキーに値（JsonNode なら包んでいる値）を設定する</summary>
		public void Set( string i_Key, object i_Value )
		{
			IDictionary t_Dic = m_Value as IDictionary;
			// Only a null node may become an object. The new dictionary lives in this wrapper
			// alone, so a parent that held null at this key does not see it.
			if ( t_Dic == null )
			{
				if ( m_Value != null )
				{
					throw new InvalidOperationException( "JsonNode: not an object" );
				}
				t_Dic = new Dictionary<string, object>();
				m_Value = t_Dic;
			}
			t_Dic[i_Key] = _Unwrap( i_Value );
		}

		/// <summary>リストの末尾に値を追加する</summary>
		public void Add( object i_Value )
		{
			IList t_List = m_Value as IList;
			// A fixed-size array, such as one passed to the constructor, is copied into a new List
			// before appending: [1,2] becomes List {1,2} and then gets 3. As in the null case,
			// only this wrapper's value is replaced, so other holders of the old array keep it
			// unchanged.
			if ( t_List == null || t_List.IsFixedSize )
			{
				var t_New = new List<object>();
				if ( t_List != null )
				{
					foreach ( object t_Val in t_List ) t_New.Add( t_Val );
				}
				else if ( m_Value != null )
				{
					throw new InvalidOperationException( "JsonNode: not a list" );
				}
				t_List = t_New;
				m_Value = t_New;
			}
			t_List.Add( _Unwrap( i_Value ) );
		}

		public bool Remove( string i_Key )
		{
			IDictionary t_Dic = m_Value as IDictionary;
			if ( t_Dic == null || !t_Dic.Contains( i_Key ) )
			{
				return false;
			}
			t_Dic.Remove( i_Key );
			return true;
		}

		//---------------------------------------------------------------- 型判定

		public bool IsNull() { return m_Value == null; }
		public bool IsDictionary() { return m_Value is IDictionary; }
		public bool IsList() { return m_Value is IList && !( m_Value is string ); }
		public bool IsString() { return m_Value is string; }
		public bool IsBool() { return m_Value is bool; }
		/// <summary>
		/// True for every integral CLR type, since Set and Add may store int or byte while Parse
		/// only makes long. IsInt is the same test and does not check the int range.
		/// </summary>
		public bool IsLong()
		{
			return m_Value is long || m_Value is int || m_Value is short || m_Value is byte
				|| m_Value is sbyte || m_Value is ushort || m_Value is uint || m_Value is ulong;
		}
		public bool IsInt() { return IsLong(); }
		public bool IsDouble() { return m_Value is double || m_Value is float || m_Value is decimal; }
		public bool IsFloat() { return IsDouble(); }
		public bool IsNumber() { return IsLong() || IsDouble(); }

		//---------------------------------------------------------------- 値の取得

		public string GetString()
		{
			if ( m_Value == null ) return null;
			if ( m_Value is string t_Str ) return t_Str;
			if ( m_Value is bool t_Bool ) return t_Bool ? "true" : "false";
			// Numbers come out in invariant form, so 1.5 gives "1.5" in any locale; objects and
			// lists come out as their JSON text.
			if ( m_Value is IFormattable t_Fmt ) return t_Fmt.ToString( null, CultureInfo.InvariantCulture );
			if ( m_Value is IDictionary || m_Value is IList ) return Serialize();
			return m_Value.ToString();
		}

		public long GetLong()
		{
			if ( m_Value == null ) return 0;
			if ( m_Value is string t_Str )
			{
				long t_Long;
				// Strings are first parsed as integers, then as floating values truncated toward
				// zero: "12" gives 12, "3.9" gives 3, "-3.9" gives -3, and "abc" gives 0.
				if ( long.TryParse( t_Str, NumberStyles.Integer, CultureInfo.InvariantCulture, out t_Long ) ) return t_Long;
				double t_Dbl;
				if ( double.TryParse( t_Str, NumberStyles.Float, CultureInfo.InvariantCulture, out t_Dbl ) ) return (long)t_Dbl;
				return 0;
			}
			if ( m_Value is bool t_Bool ) return t_Bool ? 1 : 0;
			if ( m_Value is double t_D ) return (long)t_D;
			if ( m_Value is float t_F ) return (long)t_F;
			// Other types go through Convert: a decimal is rounded to the nearest integer (2.5m
			// gives 2), while a dictionary or list throws InvalidCastException.
			return Convert.ToInt64( m_Value, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// In the default unchecked context the cast keeps only the low 32 bits, so 4294967297
		/// gives 1.
		/// </summary>
		public int GetInt() { return (int)GetLong(); }

		public double GetDouble()
		{
			if ( m_Value == null ) return 0.0;
			if ( m_Value is string t_Str )
			{
				double t_Dbl;
				return double.TryParse( t_Str, NumberStyles.Float, CultureInfo.InvariantCulture, out t_Dbl ) ? t_Dbl : 0.0;
			}
			if ( m_Value is bool t_Bool ) return t_Bool ? 1.0 : 0.0;
			// As in GetLong, a dictionary or list throws InvalidCastException here.
			return Convert.ToDouble( m_Value, CultureInfo.InvariantCulture );
		}

		public float GetFloat() { return (float)GetDouble(); }

		public bool GetBool()
		{
			if ( m_Value is bool t_Bool ) return t_Bool;
			// Only these three exact spellings count, so "TRUE" or "yes" gives false; any nonzero
			// number, such as 0.5 or -1, is true.
			if ( m_Value is string t_Str ) return t_Str == "true" || t_Str == "True" || t_Str == "1";
			if ( IsNumber() ) return GetDouble() != 0.0;
			return false;
		}

		//---------------------------------------------------------------- キー指定の取得（無ければ既定値）

		public string GetString( string i_Key ) { return CJsonNodeCtr.GetString( this, i_Key ); }
		public int GetInt( string i_Key ) { return CJsonNodeCtr.GetInt( this, i_Key ); }
		public long GetLong( string i_Key ) { return CJsonNodeCtr.GetLong( this, i_Key ); }
		public float GetFloat( string i_Key ) { return CJsonNodeCtr.GetFloat( this, i_Key ); }
		public double GetDouble( string i_Key ) { return CJsonNodeCtr.GetDouble( this, i_Key ); }
		public bool GetBool( string i_Key ) { return CJsonNodeCtr.GetBool( this, i_Key ); }
		public int GetListCount( string i_Key ) { return CJsonNodeCtr.GetListCount( this, i_Key ); }
		public DateTime GetDateTime( string i_Key ) { return CJsonNodeCtr.GetDateTime( this, i_Key ); }

		/// <summary>包んでいる値を T として取り出す（数値は T の型に変換する）</summary>
		public T Get<T>()
		{
			// An exact type match returns at once, as Get<long>() does on a parsed 5. For that
			// value Get<int>() converts to 5 and Get<string>() gives "5", and a null value gives
			// default(T). Other types are cast directly and throw InvalidCastException on a
			// mismatch, for example Get<List<string>>() on a parsed array.
			if ( m_Value is T t_Val ) return t_Val;
			if ( m_Value == null ) return default( T );
			Type t_Type = typeof( T );
			if ( t_Type == typeof( string ) ) return (T)(object)GetString();
			if ( t_Type.IsPrimitive || t_Type == typeof( decimal ) )
			{
				// Convert.ChangeType also parses strings and maps bools, so Get<int>() gives 12
				// for "12" and 1 for true.
				return (T)Convert.ChangeType( m_Value, t_Type, CultureInfo.InvariantCulture );
			}
			if ( t_Type.IsEnum )
			{
				return (T)Enum.ToObject( t_Type, GetLong() );
			}
			return (T)m_Value;
		}

		//---------------------------------------------------------------- 文字列化

		/// <summary>1 行の JSON 文字列にする</summary>
		public string Serialize()
		{
			var t_Sb = new StringBuilder();
			_Write( t_Sb, m_Value );
			return t_Sb.ToString();
		}

		public override string ToString()
		{
			return Serialize();
		}

		/// <summary>
		/// Branch order matters. string is tested before IEnumerable so it is not written as an
		/// array of characters, and IDictionary is tested before IEnumerable so objects keep their
		/// keys.
		/// </summary>
		static void _Write( StringBuilder i_Sb, object i_Value )
		{
			if ( i_Value == null )
			{
				i_Sb.Append( "null" );
			}
			else if ( i_Value is JsonNode t_Node )
			{
				_Write( i_Sb, t_Node.m_Value );
			}
			else if ( i_Value is string t_Str )
			{
				_WriteString( i_Sb, t_Str );
			}
			else if ( i_Value is bool t_Bool )
			{
				i_Sb.Append( t_Bool ? "true" : "false" );
			}
			else if ( i_Value is IDictionary t_Dic )
			{
				i_Sb.Append( '{' );
				bool t_First = true;
				foreach ( DictionaryEntry t_Entry in t_Dic )
				{
					if ( !t_First ) i_Sb.Append( ',' );
					t_First = false;
					_WriteString( i_Sb, t_Entry.Key.ToString() );
					i_Sb.Append( ':' );
					_Write( i_Sb, t_Entry.Value );
				}
				i_Sb.Append( '}' );
			}
			else if ( i_Value is IEnumerable t_List )
			{
				i_Sb.Append( '[' );
				bool t_First = true;
				foreach ( object t_Item in t_List )
				{
					if ( !t_First ) i_Sb.Append( ',' );
					t_First = false;
					_Write( i_Sb, t_Item );
				}
				i_Sb.Append( ']' );
			}
			else if ( i_Value is double t_Dbl )
			{
				i_Sb.Append( t_Dbl.ToString( "R", CultureInfo.InvariantCulture ) );
			}
			else if ( i_Value is float t_Flt )
			{
				// The float is widened first, so 0.1f is written as 0.10000000149011612.
				i_Sb.Append( ( (double)t_Flt ).ToString( "R", CultureInfo.InvariantCulture ) );
			}
			else if ( i_Value is Enum )
			{
				// Enums are written as their underlying number, not their name.
				i_Sb.Append( Convert.ToInt64( i_Value, CultureInfo.InvariantCulture ) );
			}
			else if ( i_Value is IFormattable t_Fmt )
			{
				i_Sb.Append( t_Fmt.ToString( null, CultureInfo.InvariantCulture ) );
			}
			else
			{
				_WriteString( i_Sb, i_Value.ToString() );
			}
		}

		static void _WriteString( StringBuilder i_Sb, string i_Str )
		{
			i_Sb.Append( '"' );
			foreach ( char c in i_Str )
			{
				switch ( c )
				{
					case '"': i_Sb.Append( "\\\"" ); break;
					case '\\': i_Sb.Append( "\\\\" ); break;
					case '\b': i_Sb.Append( "\\b" ); break;
					case '\f': i_Sb.Append( "\\f" ); break;
					case '\n': i_Sb.Append( "\\n" ); break;
					case '\r': i_Sb.Append( "\\r" ); break;
					case '\t': i_Sb.Append( "\\t" ); break;
					default:
						if ( c < ' ' )
						{
							i_Sb.Append( "\\u" ).Append( ( (int)c ).ToString( "x4" ) );
						}
						else
						{
							i_Sb.Append( c );
						}
						break;
				}
			}
			i_Sb.Append( '"' );
		}
	}
}
