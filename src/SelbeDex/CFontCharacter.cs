/*
 * Keeps a static set of the characters a font can show, filled from a text resource, and uses it
 * to test strings or single characters and to swap out any character not in the set. Initialize
 * must run first: until then the set is empty and every character except '\r', '\n' and '\0'
 * counts as missing. Those three control characters pass every test and are copied through
 * unchanged, so line breaks survive replacement.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static SelbeDex.UtDefine;
using UnityEngine;
using UnityEngine.UI;

namespace SelbeDex
{
    /// <summary>
    /// フォント上表示できる文字
    /// </summary>
    public class CFontCharacter
    {

        /// ====================================================================================================
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="i_FileName"></param>
        public static void Initialize(string i_FileName)
        {

            string tmpText = CResource.LoadText(i_FileName, EAssetBundleType.None);

            // When the resource cannot be loaded, the method returns early and leaves the set as
            // it was, so the two marks below are not added either.
            if (tmpText == null)
            {
                return;
            }

            char[] tmpChars = tmpText.ToCharArray();
            foreach (char tmpChar in tmpChars)
            {
                // Each character adds to the existing set without clearing it, so calling
                // Initialize again with another file widens the set. Repeated characters in the
                // file are ignored because a HashSet keeps one copy.
                m_HashCodeList.Add(tmpChar);
            }

            m_HashCodeList.Add('゙');   // 濁点
            m_HashCodeList.Add('゚');   // 半濁点
        }

        /// ====================================================================================================
        /// <summary>
        /// 文字列 表示できるかどうか
        /// </summary>
        /// <param name="i_Str"></param>
        /// <returns>true:表示可能 false:表示できない"改行コード"はtrueが返る</returns>
        public static bool Exist(string i_Str)
        {

            // Checks are made per UTF-16 char, so a character outside the Basic Multilingual Plane
            // is tested as two surrogate halves. An empty string returns true, and a null string
            // throws here.
            char[] tmpChars = i_Str.ToCharArray();

            for (int i = 0; i < tmpChars.Length; i++)
            {
                if (tmpChars[i] != '\r' && tmpChars[i] != '\n' && tmpChars[i] != '\0' && !m_HashCodeList.Contains(tmpChars[i]))
                {
                    // Stops at the first unknown character, so the rest of the string is not
                    // examined.
                    return false;
                }
            }

            return true;
        }

        /// ====================================================================================================
        /// <summary>
        /// 文字
        /// </summary>
        /// <param name="i_Char"></param>
        /// <returns></returns>
        public static bool Exist(char i_Char)
        {
            // 改行コード
            if (i_Char == '\r' || i_Char == '\n' || i_Char == '\0')
            {
                return true;
            }

            // なし
            if (!m_HashCodeList.Contains(i_Char))
            {
                return false;
            }

            // ある
            return true;
        }

        /// ====================================================================================================
        /// <summary>
        /// 文字列 表示できない文字を変換
        /// </summary>
        /// <param name="i_Str"></param>
        /// <param name="i_ChangeMoji"></param>
        /// <returns></returns>
        public static string ReplaceNotExistChar(string i_Str, string i_ChangeMoji = "■")
        {
            StringBuilder tmpSBuilder = new StringBuilder();

            char[] tmpChars = i_Str.ToCharArray();

            for (int i = 0; i < tmpChars.Length; i++)
            {
                // 改行 '\0' は除外
                if (tmpChars[i] == '\r' || tmpChars[i] == '\n' || tmpChars[i] == '\0')
                {
                    tmpSBuilder.Append(tmpChars[i]);
                    continue;
                }

                if (!m_HashCodeList.Contains(tmpChars[i]))
                {
                    // The whole replacement string is appended, so the output length can differ
                    // from the input. For example, with only 'A' known, "A\nZ" becomes "A\n■".
                    tmpSBuilder.Append(i_ChangeMoji);
                }
                else
                {
                    tmpSBuilder.Append(tmpChars[i]);
                }
            }

            return tmpSBuilder.ToString();
        }

        /// ====================================================================================================
        /// <summary>
        /// 文字 表示できない文字を変換
        /// </summary>
        /// <param name="i_Char"></param>
        /// <param name="i_ChangeMoji"></param>
        /// <returns></returns>
        public static char ReplaceNotExistChar(char i_Char, char i_ChangeMoji = '■')
        {
            char tmpChar = i_Char;

            // 改行 '\0' は除外
            if (tmpChar == '\r' || tmpChar == '\n' || tmpChar == '\0')
            {
                // Line breaks and '\0' come back unchanged, as in the string overload.
                return tmpChar;
            }

            if (!m_HashCodeList.Contains(tmpChar))
            {
                tmpChar = i_ChangeMoji;
            }

            return tmpChar;
        }

        /// ====================================================================================================
        /// ---private---

        private static HashSet<char> m_HashCodeList = new HashSet<char>();
    }
}
