/*
 * Turns m_Text into TextMesh Pro markup and wraps it by hand. TextBuild scans the text one
 * character at a time. It expands <ruby=reading>base</ruby>, <string=key> and <strfunc={key::arg}>
 * tags and passes other tags through. Text enters a current-line buffer through AddString, which
 * measures the line against the RectTransform width. Completed lines and a newline move into the
 * whole-text buffer through AddStringAll, with line-start and line-end prohibition rules applied.
 * TMP's own word wrapping is kept off, so only these inserted newlines break lines, and the
 * finished string is assigned to the TMP component once per build.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;


namespace Obdanor.Feature
{
	[AddComponentMenu("Obdanor/TextMeshProExtension"), DisallowMultipleComponent, ExecuteInEditMode]
	public class CTextMeshProExtension : MonoBehaviour
	{
		#region タグ文字
		const string RubyTag = "ruby";										//	ルビの処理判定のタグ
		const string RubyStartTagCheckStr = "ruby=";						//	開始のタグの判定文字列
		const string RubyEndTagCheckStr = "/ruby";							//	最終のタグの判定文字列
		const string InsertStringTag = "string";
		const string InsertStringStartTagCheckStr = "string=";
		const string FuncStrTag = "strfunc";
		const string FuncStrStartTagCheckStr = "strfunc=";
		#endregion

		#region 本文
		[TextArea(3, 10), Tooltip("入力テキスト")]
		[SerializeField]
		private string
			m_Text;
		#endregion

		#region ルビの縦にスペース固定
		[Tooltip("ルビの縦スペース固定(ルビによってテキストの位置の縦の自動調整を行わない)")]
		[SerializeField]
		public bool
			m_RubyHeightSpaceFix;
		#endregion

		#region アラインの中央寄せと右寄せの時に文字位置調整
		[Tooltip("アラインの中央寄せと右寄せの時に\nルビの方が短い文のルビで行が終わると表示位置がずれるので調整する。\n無理やり1文字追加するので後でなんか解決策がないか考えたい")]
		[SerializeField]
		public bool
			m_AlignAdjust;
		#endregion

		/// <summary>
		/// Set in Awake; when neither TMP component exists, Update and TextBuild do nothing.
		/// </summary>
		private TMP_Text m_TMPro;
		/// <summary>
		/// 初期化済みか
		/// </summary>
		private bool m_bFirstBuild;
		// 文字列を取得する関数の戻り値
		private string m_FuncStringReturn;
		#region パラメータ類
		/// <summary>
		/// Read when TextBuild starts, so resizing the rect does not re-wrap until the next build.
		/// </summary>
		private float m_RectWidth;										//	描画する場所のサイズ
		// 全体の文字列
		private StringBuilder m_AllStringBuilder;
		// 次の改行を無視するか
		private bool m_bNextCrlfNg;
		// 現在の行の文字列
		private StringBuilder m_LineStringBuilder;
		#endregion

		#region パブリック関数
		/// <summary>
		/// Stores the text and rebuilds markup and wrapping immediately.
		/// </summary>
		public void SetText( string i_Text )
		{
			m_Text = i_Text;
			TextBuild();
		}
		/// <summary>
		/// Shows the text raw, with no tag expansion, ruby or manual wrapping; needs Awake to have
		/// found a TMP component.
		/// </summary>
		public void SetTextOnly( string i_Text )
		{
			m_Text = i_Text;
			m_TMPro.text = m_Text;
		}
		public string GetText()
		{
			return m_Text;
		}
		public string GetTMPText()
		{
			return m_TMPro.text;
		}
		#region 挿入文字列
		// 挿入文字列を追加する
		//		i_Key		挿入したい場合使うキー(入力時の"["と"]"に入れる)
		//		i_Value		実際に挿入される文字列
		public void AddInsertString( string i_Key, string i_Value )
		{
			CTMPInsertStr Str = new CTMPInsertStr();
			Str.m_Key = i_Key;
			Str.m_Value = i_Value;
			m_InsertStrList.Add( Str );
		}
		// 挿入文字列を取得する
		//		i_Key		挿入したい場合使うキー(入力時の"["と"]"に入れる)
		public string GetInsertString( string i_Key )
		{
			// Returns the first entry with the key, or null; a later duplicate key is never
			// returned.
			CTMPInsertStr ObjRet = m_InsertStrList.Find( a => a.m_Key == i_Key );
			if( ObjRet == null )
			{
				return null;
			}

			return ObjRet.m_Value;
		}
		#endregion
		#region 文字列取得
		// 文字列を取得する関数の設定
		//		i_Key		使用するキー(入力時の"["と"]"に入れる)
		//		i_Func		文字列を設定する実行する関数
		public void AddFuncString( string i_Key, UnityAction<string, CTextMeshProExtension> i_Func )
		{
			// Each call wraps the listener in its own event; TextBuild invokes only the first
			// entry whose key matches.
			CTMPFuncStr FuncStr = new CTMPFuncStr();
			FuncStr.m_Key = i_Key;
			FuncStr.m_Call = new CTMPEventFuncString();
			FuncStr.m_Call.AddListener(i_Func);
			m_FuncStrList.Add( FuncStr );
		}
		// 文字列を取得する関数の文字列を設定する(AddFuncStringで設定した関数内で使用する)
		//		i_Str		文字列を設定する
		public void SetFuncStringReturn( string i_Str )
		{
			// Read right after a strfunc listener is invoked and never cleared, so a listener that
			// does not call this repeats the previous value.
			m_FuncStringReturn = i_Str;
		}
		#endregion
		// 文字列のサイズを取得する
		public Vector2 GetStringVectorSize( string i_Str )
		{
			// Every width decision goes through this, so m_StringSizeCalc above 1 makes lines
			// break earlier and below 1 later.
			return m_TMPro.GetPreferredValues( i_Str ) * m_StringSizeCalc;
		}
		#endregion

		#region 自動改行関係
		[Tooltip("自動改行を行うか")]
		[SerializeField]
		private bool
			m_AutoLineBreak = true;
		[Tooltip("禁則処理を行うか\nOFFの場合以降の禁則処理のパラメータは無効となる")]
		[SerializeField]
		public bool
			m_ProhibitionUse = true;
		[Tooltip("行頭禁則文字")]
		[SerializeField]
		public string
			m_ProCharHead = ",)]｝、〕〉》」』】〙〗〟’”｠»ゝゞーァィゥェォッャュョヮヵヶぁぃぅぇぉっゃゅょゎゕゖㇰㇱㇲㇳㇴㇵㇶㇷㇸㇹㇷ゚ㇺㇻㇼㇽㇾㇿ々〻‐゠–〜～?!‼⁇⁈⁉・:;/。.";
		[Tooltip("行末禁則文字")]
		[SerializeField]
		public string
			m_ProCharTail = "([｛〔〈《「『［【〘〖〝‘“｟«";
		#endregion

		#region ルビ関係
		[Tooltip("ルビを使うか")]
		[SerializeField]
		public bool
			m_RubyUse = true;
		[Tooltip("ルビの拡大率")]
		[Range(1, 100)]
		[SerializeField]
		private int
			m_RubyScale = 50;
		#endregion

		#region 挿入する文字列
		[Tooltip("挿入文字列の設定")]
		[SerializeField]
		private List<CTMPInsertStr>
			m_InsertStrList = new List<CTMPInsertStr>();
		#endregion

		#region 文字列を取得して関数を呼ぶ
		[Tooltip("文字列を取得する関数の設定")]
		[SerializeField]
		private List<CTMPFuncStr>
			m_FuncStrList = new List<CTMPFuncStr>();
		#endregion

		#region 文字列サイズ計算用
		[Tooltip("文字列サイズの計算用。基本1.0とする")]
		[SerializeField]
		private float
			m_StringSizeCalc = 1;
		#endregion

		#region 処理管理用
		protected void Awake()
		{
			m_TMPro = GetComponent<TextMeshProUGUI>();
			if( m_TMPro == null )
			{
				m_TMPro = GetComponent<TextMeshPro>();
				if( m_TMPro == null )
				{
					// どちらでもなかった
					return;
				}
			}

			// Word wrapping stays off here and in Update because TextBuild inserts every line
			// break itself.
			m_TMPro.enableWordWrapping = false;
			TextBuild();
		}
		protected void Update()
		{
			if( m_TMPro == null )
			{
				return;
			}
			if( m_TMPro.enableWordWrapping )
			{
				m_TMPro.enableWordWrapping = false;
			}

			// Retries each frame until a build completes, for example while m_Text is still null.
			if( m_bFirstBuild == false )
			{
				TextBuild();
			}
		}
		/// <summary>
		/// テキストを組み立てる
		/// </summary>
		private void TextBuild()
		{
			if( m_TMPro == null || m_Text == null )
			{
				return;
			}
			// rect.width gives the drawn width for any anchor setting.
			m_RectWidth = GetComponent<RectTransform>().rect.width;

			// 表示テキスト作成
			m_AllStringBuilder = new StringBuilder();
			m_LineStringBuilder = new StringBuilder();

			// 実際に文字列を確認していく
			StringBuilder RubyStringBuilder = null;
			string str = "";
			bool bWorkRuby = false;
			if( m_RubyHeightSpaceFix )
			{
				// With the height fix on, the first line starts with a zero-width space raised 1em
				// at ruby size, so every line reserves ruby height; AddStringAll adds the same
				// after each later newline.
				AddString( string.Format( "<voffset=1em><size={0}%>\u200B</size></voffset>", m_RubyScale ), false, true );
			}
			string strAdd;
			for( int i = 0; i < m_Text.Length; i++ )
			{
				string c_str = m_Text.Substring( i, 1 );

				// タグの検索
				if( c_str == "<" )
				{
					// 一番近いタグを捜す
					int tag_end = m_Text.IndexOf( ">", i );
					// A '>' preceded by a backslash is skipped, so \> can sit inside a tag; with
					// no unescaped '>' left, '<' is a plain character.
					while( tag_end != -1 )
					{
						if( tag_end == 0 )
						{
							break;
						}

						// \で回避しているか
						if( m_Text.Substring( tag_end - 1, 1 ) == @"\" )
						{
							// 「\>」だったら続きを捜す
							tag_end = m_Text.IndexOf( ">", tag_end + 1 );
						}
						else
						{
							break;
						}
					}
					if( tag_end != -1 )
					{
						// 文字が存在したらそれがタグかどうか確認
						var tag = m_Text.Substring( i + 1, tag_end - (i + 1) );

						// ルビの開始かどうか
						if( tag.StartsWith( RubyStartTagCheckStr ) )
						{
							// 開始文字ならステータスを切り替える
							if( m_RubyUse )
							{
								// The reading after 'ruby=' waits in str while the base collects
								// until the closing tag.
								bWorkRuby = true;
								int start_tag_str_size = RubyStartTagCheckStr.Length;
								RubyStringBuilder = new StringBuilder();
								str = tag.Substring( start_tag_str_size, tag.Length - start_tag_str_size );
								i += tag.Length + 1;
							}
							else
							{
								// Only '<' is emitted here; the rest of the tag then flows through
								// as ordinary characters.
								AddString( c_str, true, false );
							}
						}
						else if( tag.StartsWith( RubyEndTagCheckStr ) )
						{
							// 終了文字ならステータスを切り替える
							if( m_RubyUse )
							{
								// A closing tag with no opening one has no builder and an empty
								// reading, so SetRuby emits nothing.
								SetRuby( RubyStringBuilder == null ? "" : RubyStringBuilder.ToString(), str );
								str = "";
								bWorkRuby = false;
								i += tag.Length + 1;
							}
							else
							{
								AddString( c_str, true, false );
							}
						}
						else if( tag.StartsWith( InsertStringStartTagCheckStr ) )
						{
							// string開始文字なら挿入文字列のキーを取り出す
							int insert_str_start_tag_size = InsertStringStartTagCheckStr.Length;
							string find_insert_string_key = tag.Substring( insert_str_start_tag_size, tag.Length - insert_str_start_tag_size );

							// キーがあるか検索
							bool is_find_key = false;
							foreach( var insert_str in m_InsertStrList )
							{
								if( insert_str.m_Key == find_insert_string_key )
								{
									// Inserted values wrap character by character like ordinary
									// text; null counts as empty.
									AddString( insert_str.m_Value == null ? "" : insert_str.m_Value, true );
									is_find_key = true;
									break;
								}
							}

							if( is_find_key )
							{
								// 見つかったら文字列を削除する
								i += tag.Length + 1;
							}
							else
							{
								// 見つからなかったらタグを文字列として追加
								AddTagAsString( tag );
								i += tag.Length + 1;
							}
						}
						else if( tag.StartsWith( FuncStrStartTagCheckStr ) )
						{
							// strfunc開始文字なら開始する
							int func_str_start_tag_size = FuncStrStartTagCheckStr.Length;
							// The argument must split into exactly two parts, key and value;
							// otherwise the tag stays as literal text.
							List<string> StrFuncArgList = CTmpeString.GetParamArg( tag.Substring( func_str_start_tag_size, tag.Length - func_str_start_tag_size ) );

							// 引数が2つあるか
							if( StrFuncArgList.Count == 2 )
							{
								bool is_find_key = false;
								foreach( var Func_str in m_FuncStrList )
								{
									if( Func_str.m_Key == StrFuncArgList[0] )
									{
										// The listener is expected to call SetFuncStringReturn;
										// that result then wraps character by character.
										Func_str.m_Call.Invoke( StrFuncArgList[1], this );
										AddString( m_FuncStringReturn, true, false );
										is_find_key = true;
										break;
									}
								}

								if( is_find_key )
								{
									// 見つかったら文字列を削除する
									i += tag.Length + 1;
								}
								else
								{
									// 見つからなかったらタグを文字列として追加
									AddTagAsString( tag );
									i += tag.Length + 1;
								}
							}
							else
							{
								// 見つからなかったらタグを文字列として追加
								AddTagAsString( tag );
								i += tag.Length + 1;
							}
						}
						else
						{
							// タグだが知らない文字だったら
							if( bWorkRuby )
							{
								// ルビの対象部分ならタグのまま残す
								RubyStringBuilder.Append( "<" );
								RubyStringBuilder.Append( tag );
								RubyStringBuilder.Append( ">" );
							}
							else
							{
								// Tags this parser does not know, such as TMP's own, are copied
								// whole.
								AddTagAsString( tag );
							}
							i += tag.Length + 1;
						}
					}
					else
					{
						// タグじゃないただの文字だったら
						// ルビ設定だったら
						if( bWorkRuby )
						{
							// しっかりと追加
							RubyStringBuilder.Append( c_str );
						}
						else
						{
							// 「<」を配置する
							AddString( c_str, true );
						}
					}
				}
				else
				{
					// While a ruby group is open, plain characters go into the base, not the line.
					if( bWorkRuby )
					{
						RubyStringBuilder.Append( c_str );
					}
					else
					{
						AddString( c_str, true );
					}
				}
			}

			// 保留させていた分を表示しておく
			if( bWorkRuby )
			{
				// A ruby group never closed is still rendered.
				SetRuby( RubyStringBuilder.ToString(), str );
			}

			// 最後の文の空白エリア分を発行する
			strAdd = CheckAlignAdjust( m_LineStringBuilder.ToString() );
			// The last line is flushed without a trailing newline.
			AddStringAll( strAdd );

			// 文字列を代入する
			m_TMPro.text = m_AllStringBuilder.ToString();
			m_AllStringBuilder = null;
			//	初期化完了フラグON
			m_bFirstBuild = true;
		}
		// タグを文字として出力する
		private void AddTagAsString( string i_AddStr )
		{
			// Pieces are added with i_LineBreak false, so the tag is appended whole and never
			// measured by itself.
			AddString( "<", false );
			AddString( i_AddStr, false );
			AddString( ">", false );
		}
		// 文字列を追加処理
		private void AddString( string i_AddStr, bool i_LineBreak = true, bool i_BatchAdd = false )
		{
			// 自動改行をONにし、尚且つ改行チェック処理を行うか
			if( m_AutoLineBreak & i_LineBreak )
			{
				// 一括で追加するか
				if( i_BatchAdd )
				{
					// 追加した結果文字が大きくなるかどうか確認する
					if( GetStringVectorSize( m_LineStringBuilder.ToString() + i_AddStr ).x > m_RectWidth )
					{
						// エラー防止修正値処理を行う
						string CheckedStr = CheckAlignAdjust( m_LineStringBuilder.ToString() );
						// はみ出るので改行
						CheckedStr += "\n";
						// Batch mode breaks before the whole chunk rather than inside it, so a
						// ruby base is never split; the chunk starts the new line.
						AddStringAll( CheckedStr );
						m_LineStringBuilder.Clear();
					}
					// 文字列を追加する
					m_LineStringBuilder.Append( i_AddStr );
				}
				else
				{
					// Each character is measured together with the line so far. On overflow, a
					// line-start prohibited character stays on the current line. A line ending in
					// a line-end prohibited character carries that character to the next line.
					// Otherwise the line breaks before the new character. For example, '彼は「'
					// followed by an overflowing 'あ' becomes '彼は' and a new line '「あ'.
					for( int i = i_AddStr.Length, z = 0; z < i; z++ )
					{
						string CheckStr = i_AddStr.Substring( z, 1 );
						// 追加した結果文字が大きくなるかどうか確認する
						if( GetStringVectorSize( m_LineStringBuilder.ToString() + CheckStr ).x > m_RectWidth )
						{
							// はみ出るので現在の状態を更新してから改行するが、行頭禁則文字だったらそちらで処理済み
							if( CheckProhibitionHead( CheckStr ) == false )
							{
								// 末尾が分離禁止文字か
								if( CheckProhibitionTail() )
								{
									// 行末禁則文字と一緒に次の行へ
									m_LineStringBuilder.Append( CheckStr );
								}
								else
								{
									// 分離禁止文字ではない
									// エラー防止修正値処理を行う
									string CheckedStr = CheckAlignAdjust( m_LineStringBuilder.ToString() );
									// 通常の改行処理
									CheckedStr += "\n";
									AddStringAll( CheckedStr );
									m_LineStringBuilder.Clear();
									m_LineStringBuilder.Append( CheckStr );
								}
							}
						}
						else
						{
							// 文字列を追加する
							m_LineStringBuilder.Append( CheckStr );
						}
					}
				}
			}
			else
			{
				// 自動改行をしないのでただの文字列追加処理を行う
				m_LineStringBuilder.Append( i_AddStr );
			}
		}
		// 文字列を追加処理(そのまま追加する)
		private void AddStringAsItIs( string i_AddStr )
		{
			// Used for ruby markup, which must be kept intact rather than measured piece by piece.
			m_LineStringBuilder.Append( i_AddStr );
		}
		// 文字列を追加処理
		private void AddStringAll( string i_AddStr )
		{
			// ルビの縦に空白をいれるか
			if( m_RubyHeightSpaceFix )
			{
				// Each newline gets the same raised zero-width spacer as the start of the text.
				i_AddStr = i_AddStr.Replace( "\n", string.Format( "\n<voffset=1em><size={0}%>\u200B</size></voffset>", m_RubyScale ) );
			}

			// After a line-start prohibition break, the next flush drops one leading \n or \r\n so
			// no empty line follows; the flag clears whatever that string holds.
			if( m_bNextCrlfNg )
			{
				// 行頭禁則で改行禁止がONの場合は改行を無視する
				int len = i_AddStr.Length;
				if( len >= 1 && i_AddStr.Substring( 0, 1 ) == "\n" )
				{
					// 文字が足りないとき防止
					if( len >= 2 )
					{
						m_AllStringBuilder.Append( i_AddStr.Substring( 1, len - 1 ) );
					}
				}
				else if( len >= 2 && i_AddStr.Substring( 0, 2 ) == "\r\n" )
				{
					// 文字が足りないとき防止
					if( len >= 3 )
					{
						m_AllStringBuilder.Append( i_AddStr.Substring( 2, len - 2 ) );
					}
				}
				else
				{
					// 改行対象がない
					m_AllStringBuilder.Append( i_AddStr );
				}
				m_bNextCrlfNg = false;
			}
			else
			{
				// 通常処理
				m_AllStringBuilder.Append( i_AddStr );
			}
		}
		// ルビ
		private void SetRuby( string i_Mes, string i_Rhonetic )
		{
			// An empty base or reading drops the whole group, base included.
			if( i_Mes == "" || i_Rhonetic == "" )
			{
				return;
			}

			// 停止地点を記憶
			int ruby_before_pos = m_LineStringBuilder.Length;

			// ルビ文字
			string RhoneticSharp = i_Rhonetic.Replace( @"\", "" );
			// Backslashes are stripped first, so an escaped \> in the reading shows as '>'.
			float font_size = m_TMPro.fontSize;
			int ruby_scale = m_RubyScale;
			float ruby_size_rate = ruby_scale / 100f;
			float mestr_size_one = GetStringVectorSize( i_Mes ).x;			// 通常の文字列
			int mestr_size_len = i_Mes.Length;								// 通常の文字列
			// Ruby width is its normal-size width times the ruby scale.
			float rbstr_size_one = GetStringVectorSize( RhoneticSharp ).x * ruby_size_rate;		// ルビ文字
			int rbstr_size_len = RhoneticSharp.Length;							// ルビ文字

			// ルビ文字が短い
			if( mestr_size_one >= rbstr_size_one )
			{
				// Base wider or equal: the base goes in as one unbreakable chunk, then the reading
				// is raised and spread over it.
				AddString( i_Mes, true, true );
				AddStringAsItIs( "<voffset=1em>" );
				//	空きスペースの長さを求める(小さい方)
				int ShortStrCount = 0;			// 短い文字列のスペースが存在する場所
				// Counts visible ruby characters; an <alpha=...> tag counts as none.
				for( int i = 0; i < (rbstr_size_len); i++ )
				{
					// 色設定ならタグを飛ばして1文字とする
					if( RhoneticSharp.Substring( i ).StartsWith( "<alpha=" ) )
					{
						// 閉じタグの位置を捜す
						int tag_end = RhoneticSharp.IndexOf( ">", i );
						if( tag_end != -1 )
						{
							//	「>」の次から表示可能なのでそこに移しておく
							i = tag_end;
							continue;
						}
					}
					ShortStrCount += 1;
				}

				// 現在の空きスペースを求める
				// 計算は「((文字列の大きい方のサイズ-文字列の小さい方のサイズ)/(空きスペースの場所+1))-表示文字列サイズ」    初めと終わりにも入れるので+2し、
				//		間隔が分かるため-1しなければならないから+1で

				// スペースの割合を求める
				float RelativeSpaceRate = (((mestr_size_one - rbstr_size_one) / (ShortStrCount + 1)) - mestr_size_one) / font_size;
				//	0に限りなく近かったら0にしておく
				const float RelativeSpaceRateOffsetMax = 0.001f;
				const float RelativeSpaceRateOffsetMin = -0.001f;
				if( RelativeSpaceRate < RelativeSpaceRateOffsetMax && RelativeSpaceRate > RelativeSpaceRateOffsetMin )
				{
					RelativeSpaceRate = 0;
				}

				// This space moves back by the base width and forward one gap, where gap = (base -
				// ruby) / (count + 1). With base 100, ruby 40, two ruby characters and font size
				// 50, the gap is 20 and the space is (20 - 100) / 50 = -1.6em.
				AddStringAsItIs( string.Format( CultureInfo.InvariantCulture, "<space={0}em>", RelativeSpaceRate ) );

				// ここからルビをいれる
				AddStringAsItIs( string.Format( "<size={0}%>", ruby_scale ) );

				// 文字を設置
				for( int i = 0; i < rbstr_size_len; i++ )
				{
					//	色設定ならタグを飛ばして1文字とする
					if( RhoneticSharp.Substring( i ).StartsWith( "<alpha=" ) )
					{
						// 閉じタグの位置を捜す
						int tag_end = RhoneticSharp.IndexOf( ">", i );
						if( tag_end != -1 )
						{
							// タグ部分を取得
							string GetTag = RhoneticSharp.Substring( i, (tag_end - i) + 1 );
							AddStringAsItIs( GetTag );
							//	「>」の次から表示可能なのでそこに移しておく
							i = tag_end;
							continue;
						}
					}
					string strRhoneticOne = RhoneticSharp.Substring( i, 1 );
					AddStringAsItIs( strRhoneticOne );

					//	空きスペースの割合を求める
					RelativeSpaceRate = (mestr_size_one - rbstr_size_one) / (ShortStrCount + 1);
					// The ruby scale is in the divisor because this space sits inside the <size>
					// tag; in the example 20 / (50 * 0.5) = 0.8em. Back 100, gap 20, ruby 40 and
					// two gaps of 20 sum to zero, so the group ends at the base's right edge.
					RelativeSpaceRate /= font_size * ruby_size_rate;
					//	0に限りなく近かったら0にしておく
					if( RelativeSpaceRate < RelativeSpaceRateOffsetMax && RelativeSpaceRate > RelativeSpaceRateOffsetMin )
					{
						RelativeSpaceRate = 0;
					}
					AddStringAsItIs( string.Format( CultureInfo.InvariantCulture, "<space={0}em>", RelativeSpaceRate ) );
				}
				AddStringAsItIs( "</voffset>" );
				AddStringAsItIs( "</size>" );
			}
			else
			{
				// ルビ文字が長い
				int ShortStrCount = 0;
				// Reading wider: counts visible base characters, then pads the base so it spans
				// the reading width.
				for( int i = 0; i < (mestr_size_len); i++ )
				{
					// 色設定ならタグを飛ばして1文字とする
					if( i_Mes.Substring( i ).StartsWith( "<alpha=" ) )
					{
						// 閉じタグの位置を捜す
						int tag_end = i_Mes.IndexOf( ">", i );
						if( tag_end != -1 )
						{
							//	「>」の次から表示可能なのでそこに移しておく
							i = tag_end;
							continue;
						}
					}
					ShortStrCount += 1;
				}

				// 現在の空きスペースを求める
				float RelativeSpaceRate = 0;
				// With reading 80, base 50, one character and font size 50, the gap is 15, or
				// 0.3em, so 15 + 50 + 15 = 80.
				RelativeSpaceRate = ((rbstr_size_one - mestr_size_one) / (ShortStrCount + 1));
				RelativeSpaceRate /= font_size;
				//	0に限りなく近かったら0にしておく
				const float RelativeSpaceRateOffsetMax = 0.001f;
				const float RelativeSpaceRateOffsetMin = -0.001f;
				if( RelativeSpaceRate < RelativeSpaceRateOffsetMax && RelativeSpaceRate > RelativeSpaceRateOffsetMin )
				{
					RelativeSpaceRate = 0;
				}

				AddStringAsItIs( string.Format( CultureInfo.InvariantCulture, "<space={0}em>", RelativeSpaceRate ) );

				for( int i = 0; i < mestr_size_len; i++ )
				{
					//	色設定ならタグを飛ばして1文字とする
					if( i_Mes.Substring( i ).StartsWith( "<alpha=" ) )
					{
						// 閉じタグの位置を捜す
						int tag_end = i_Mes.IndexOf( ">", i );
						if( tag_end != -1 )
						{
							// タグ部分を取得
							string GetTag = i_Mes.Substring( i, (tag_end - i) + 1 );
							AddStringAsItIs( GetTag );
							//	「>」の次から表示可能なのでそこに移しておく
							i = tag_end;
							continue;
						}
					}
					string strMesOne = i_Mes.Substring( i, 1 );
					AddStringAsItIs( strMesOne );

					AddStringAsItIs( string.Format( CultureInfo.InvariantCulture, "<space={0}em>", RelativeSpaceRate ) );
				}

				// 一文字戻す
				RelativeSpaceRate = -rbstr_size_one / font_size;
				// Moves back the full reading width, -80 / 50 = -1.6em in the example, so the
				// raised reading starts above the padded base.
				AddStringAsItIs( string.Format( CultureInfo.InvariantCulture, "<space={0}em>", RelativeSpaceRate ) );


				AddStringAsItIs( "<voffset=1em>" );
				// ここからルビをいれる
				AddStringAsItIs( string.Format( "<size={0}%>", ruby_scale ) );
				// Written in one piece, alpha tags included.
				AddStringAsItIs( RhoneticSharp );
				AddStringAsItIs( "</voffset>" );
				AddStringAsItIs( "</size>" );
			}

			// ルビ文字を配置し終わった段階で1行サイズを超えているか
			if( m_AutoLineBreak && GetStringVectorSize( m_LineStringBuilder.ToString() ).x > m_RectWidth )
			{
				// 超えているなら行末に移動させる
				if( ruby_before_pos > 0 )
				{
					// エラー防止修正値処理を行う
					string CheckStr = CheckAlignAdjust( m_LineStringBuilder.ToString().Substring( 0, ruby_before_pos ) );
					// When the finished group overflows, text before it becomes its own line and
					// the group starts the next. A group at the start of a line stays even if it
					// overflows.
					AddStringAll( CheckStr );
					AddStringAll( "\n" );
				}
				string AfterRuby = m_LineStringBuilder.ToString().Substring( ruby_before_pos );

				m_LineStringBuilder.Clear();
				m_LineStringBuilder.Append( AfterRuby );
			}
		}
		#region 禁則関係
		// 行頭禁則文字
		//		禁則文字を処理したらtrue
		private bool CheckProhibitionHead( string i_AddStr )
		{
			if( m_ProhibitionUse == false )
			{
				return false;
			}

			// 禁則文字列にあるか
			for( int i = m_ProCharHead.Length, z = 0; z < i; z++ )
			{
				string strProhibit = m_ProCharHead.Substring( z, 1 );
				if( i_AddStr == strProhibit )
				{
					// 禁則文字の為一文字前も含め改行して文字をいれる
					AddStringAll( m_LineStringBuilder.ToString() );
					AddStringAll( i_AddStr );
					AddStringAll( "\n" );
					m_bNextCrlfNg = true;
					m_LineStringBuilder.Clear();
					return true;
				}
			}

			return false;
		}

		// 行末禁則文字
		//		禁則文字を処理したらtrue
		private bool CheckProhibitionTail()
		{
			if( m_ProhibitionUse == false )
			{
				return false;
			}
			// 行末検索
			if( m_LineStringBuilder.Length <= 1 )
			{
				return false;
			}

			// 有る場合は現在の行末にある文字かであり、最後の文字は改行対象にしても大丈夫なので
			// そちらの行末のみ経由して改行させる
			string checked_str = m_LineStringBuilder.ToString();
			// Only the last character is checked, and lines of one character are never moved.
			string str_end = checked_str.Substring( m_LineStringBuilder.Length - 1, 1 );
			for( int i = m_ProCharTail.Length, z = 0; z < i; z++ )
			{
				string DelimitationStr = m_ProCharTail.Substring( z, 1 );
				if( str_end == DelimitationStr )
				{
					// 行末だった
					// この時点で改行をすすめている
					// エラー防止修正値処理を行う
					var str = CheckAlignAdjust( checked_str.Substring( 0, m_LineStringBuilder.Length - 1 ) );
					AddStringAll( str );
					// 最後の文字を除外して改行する
					AddStringAll( "\n" );
					m_LineStringBuilder.Clear();
					// そして禁則文字列そのものは末尾で表示したい
					m_LineStringBuilder.Append( str_end );
					return true;
				}
			}

			return false;
		}

		private string CheckAlignAdjust( string i_Str )
		{
			// ルビ付きの指定が真ん中か右寄せで
			// 最後の行で一番短い文章にルビが振られておらず
			// その行の方が他の行より長い場合に文章が途中で途切れる＆改行される
			string Ret = i_Str;
			if( m_AlignAdjust )
			{
				// Every flushed line, the last included, gets this period at 0% size when
				// m_AlignAdjust is on.
				Ret += "<size=0%>.</size>";
			}
			return Ret;
		}
		#endregion
		#endregion
	}
}
