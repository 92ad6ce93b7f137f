/*
 * Parses strfunc arguments: GetParamArg trims spaces with LrSpaceDelete, requires surrounding
 * braces and splits the inside on '::'.
 */
using System;
using System.Collections.Generic;

namespace Obdanor.Feature
{
	public class CTmpeString
	{
		//	{}の間にある引数を抜き出す
		//		i_Str		「{string::string2::,,...}」で入る
		// 戻り値は引数分だけ帰る(引数がない場合は空のリストが帰る)
		public static List<string> GetParamArg( string i_Str )
		{
			List<string> WorkRet = new List<string>();

			// 左右の空白を削除する
			string LRSpaceDelete = LrSpaceDelete( i_Str );
			int str_len = LRSpaceDelete.Length;
			// Without both braces the result is empty. Parts are not trimmed one by one: '{ name
			// :: 42 }' gives 'name ' and ' 42', and '{}' gives one empty string.
			if( str_len >= 2 && (LRSpaceDelete[ 0 ] == '{') && (LRSpaceDelete[ str_len - 1 ] == '}') )
			{
				//	{}の範囲が分かるので、その間の文字を求める(「{}」のみのった場合は求めない)
				string GetParamRange = LrSpaceDelete( LRSpaceDelete.Substring( 1, str_len - 2 ) );

				// aStringを「::」で分割して返す
				int str_len_check = GetParamRange.Length;
				int start_pos = 0;

				// 引数内に「::」しか存在しない場合が有る為runフラグを設ける
				int seq_index = 0;
				while( true )
				{
					// 型名フラグ
					bool flg = false;

					// 「::」の位置を求める
					seq_index = GetParamRange.IndexOf( "::", start_pos );

					// 目的の文字がなかったら
					if( seq_index == -1 )
					{
						// 目的の文字がなかったので
						seq_index = str_len_check;
						// The last part runs to the end, so n separators yield n + 1 parts and a
						// trailing '::' adds an empty part.
						flg = true;
					}

					// 型範囲切り出す前の予防処理
					int checked_end_pos = seq_index;

					// 引数の種類と名前の部分を
					string TempParamStr = GetParamRange.Substring( start_pos, checked_end_pos - start_pos );

					// リストに追加する
					WorkRet.Add( TempParamStr );

					// 終わっていたら終了する
					if( flg )
					{
						break;
					}

					// :が見つかった次からのアドレスを求める
					start_pos = seq_index + 2;
				}
			}

			return WorkRet;
		}
		// 左右の空白を削除する
		//		i_Str		基の文字列
		public static string LrSpaceDelete( string i_Str )
		{
			// Trims only ' ', not tabs or newlines; a string of only spaces comes back unchanged,
			// and empty gives empty.
			int str_len = i_Str.Length;
			int left_pos = 0;				// 左側の開始位置
			int right_pos = str_len - 1;	// 右側の終了位置
			int range;

			// 左側検索
			for( int i = 0; i < str_len; i++ )
			{
				if( i_Str[ i ] != ' ' )
				{
					left_pos = i;
					break;
				}
			}
			// 右側検索
			for( int i = str_len - 1; i >= 0; i-- )
			{
				if( i_Str[ i ] != ' ' )
				{
					right_pos = i;
					break;
				}
			}

			//	文字位置の差を求めておく(左右の配置を求める)
			range = right_pos - left_pos + 1;

			// 切り抜いた範囲の文字を求める
			return i_Str.Substring( left_pos, range );
		}
	}
}
