namespace Obdanor.Script.Engine
{
#region コマンド以外
    /// <summary>
    /// スクリプトの変数のカテゴリ
    /// </summary>
    public enum ENumber64Disc
    {
        Number  = 0,            // 数値
        Param,                  // パラメータ編集
        StringAddr,             // 文字列アドレス
        /// <summary>
        /// Skips values 3 to 6; StringBuffer is set to 0x07 directly, so new entries must not take
        /// that value.
        /// </summary>
        StringBuffer = 0x07,    // 文字列配列
    };

    /// <summary>
    /// スクリプトの変数の型
    /// </summary>
    public enum ENumber64Mold
    {
        Int         = 0,    // 整数
        Float,              // 少数
        Bool,               // ブール
        String,             // 文字列
        /// <summary>
        /// StringBuffer and Void are set to 0x1E and 0x1F, above the first four types.
        /// </summary>
        StringBuffer = 0x1E,// 文字列配列
        Void = 0x1F,        // なし
    };
#endregion    

#region コマンド系
    /// <summary>
    /// スクリプトデータ書き出し時の情報
    /// </summary>
    public enum EScriptHeaderFlag
    {
        FileName = 0,       // ファイル名
        Time,               // 書き出し時刻
        FileNo,             // ファイル番号
        Compress,           // 圧縮タイプ
        /// <summary>
        /// The value saved here is one of the EScriptSecurity types.
        /// </summary>
        Security,           // セキュリティ対策
        UseFile,            // 使用ファイル
        CommandLineInfo,    // コマンドラインの引数
    };

    /// <summary>
    /// セキュリティ対策のタイプ
    /// </summary>
    public enum EScriptSecurity
    {
        None = 0,       // 何もしない
        Original,       // 独自対策
        OriginalKeyLv1, // 独自キー１
        OriginalKeyLv2, // 独自キー２
    };

    /// <summary>
    /// スクリプトの浮動小数点書式のタイプ
    /// </summary>
    public enum EScriptFpFormatType
    {
        Auto = 0,   // ビルドターゲットで指定したタイプを自動的に採用
        Local,      // DSPローカルの型
        /// <summary>
        /// _Max equals the number of real types, here 2; add new types before it.
        /// </summary>
        _Max,
    };

    /// <summary>
    /// スクリプトの圧縮タイプ
    /// </summary>
    public enum EScriptCompress
    {
        None = 0,   // 圧縮しない
        Zlib,       // zlib
        Snappy,     // snappy
        Lz4,        // lz4
    }

    /// <summary>
    /// スクリプトデータのタイプ
    /// </summary>
    public enum EScriptDataType
    {
        Null    = -1,   // データなし
        /// <summary>
        /// _Max is 0, so there are no data types yet; Null is -1 to mark no data.
        /// </summary>
        _Max    = 0,    // データの最大数
    }

    /// <summary>
    /// 文字列代入のタイプ
    /// </summary>
    public enum EScriptStrSetType
    {
        Set = 0,        // 代入
        Add,            // 追加
    }

    /// <summary>
    /// 値の代入タイプ
    /// </summary>
    public enum EScriptValSetType
    {
        Set = 0,        // 代入
        Add,            // 足し算
        Sub,            // 引き算
        Mul,            // 掛け算
        /// <summary>
        /// Dev is the division setting; Mod gives the remainder.
        /// </summary>
        Dev,            // 割り算
        Mod,            // 剰余
    }
#endregion    
}
