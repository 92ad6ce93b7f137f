/*
 * Gives the script file header flags names under CScriptCmdDef by taking each value straight from
 * EScriptHeaderFlag, so a cast between the two enums keeps the same number.
 */
namespace Obdanor.Script.Engine
{
    /// <summary>
    /// スクリプトコマンドの定義
    /// </summary>
    public class CScriptCmdDef
    {
        /// <summary>
        /// ファイルヘッダのフラグ（ビット番号）。並びは EScriptHeaderFlag と同じ。
        /// </summary>
        public enum E_FLAG
        {
            /// <summary>
            /// Each member copies its number from EScriptHeaderFlag; renumbering that enum
            /// renumbers these too.
            /// </summary>
            FILENAME            = EScriptHeaderFlag.FileName,           // ファイル名
            TIME                = EScriptHeaderFlag.Time,               // 書き出し時刻
            FILE_NO             = EScriptHeaderFlag.FileNo,             // ファイル番号
            COMPRESS            = EScriptHeaderFlag.Compress,           // 圧縮タイプ
            SECURITY            = EScriptHeaderFlag.Security,           // セキュリティ対策
            USE_FILE_NAME       = EScriptHeaderFlag.UseFile,            // 使用ファイル
            COMMAND_LINE_INFO   = EScriptHeaderFlag.CommandLineInfo,    // コマンドラインの引数
        }
    }
}
