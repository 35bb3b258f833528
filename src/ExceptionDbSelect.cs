using System;

/// <summary>
/// DB参照エラー
/// </summary>
/// <remarks>
/// SelectSQLの実行時にエラーが発生したときに使用します。例：SQL文が不正など
/// </remarks>
public class ExceptionDbSelect : MessageDialogErrorException
{
    #region コンストラクタ

    /// <summary>
    /// エラーメッセージのみ設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    public ExceptionDbSelect(string strMessage)
        : base(strMessage)
    {
    }

    /// <summary>
    /// エラーメッセージとラッピングするエラー情報を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="expError">ラッピングするエラー情報</param>
    public ExceptionDbSelect(string strMessage, Exception expError)
        : base(strMessage, expError)
    {
    }

    /// <summary>
    /// エラーメッセージとラッピングするエラー情報とエラーが発生したSQL文を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="expError">ラッピングするエラー情報</param>
    /// <param name="strSQL">エラーが発生したSQL文</param>
    public ExceptionDbSelect(string strMessage, Exception expError, string strSQL)
        : base(strMessage, expError, strSQL)
    {
    }

    /// <summary>
    /// エラーメッセージと、データベースのインデックス番号を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="intDatabaseIndex">データベースのインデックス番号</param>
    public ExceptionDbSelect(string strMessage, int intDatabaseIndex)
        : base(strMessage, intDatabaseIndex)
    {
    }

    /// <summary>
    /// エラーメッセージと、データベースのインデックス番号とラッピングするエラー情報を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="expError">ラッピングするエラー情報</param>
    /// <param name="intDatabaseIndex">データベースのインデックス番号</param>
    public ExceptionDbSelect(string strMessage, Exception expError, int intDatabaseIndex) 
        : base(strMessage, expError, intDatabaseIndex)
    {
    }

    /// <summary>
    /// エラーメッセージと、データベースのインデックス番号とラッピングするエラー情報とエラーが発生したSQL文を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="expError">ラッピングするエラー情報</param>
    /// <param name="strSQL">エラーが発生したSQL文</param>
    /// <param name="intDatabaseIndex">データベースのインデックス番号</param>
    public ExceptionDbSelect(string strMessage, Exception expError, string strSQL, int intDatabaseIndex)
        : base(strMessage, expError, strSQL, intDatabaseIndex)
    {
    }

    #endregion コンストラクタ

    /// <summary>
    /// エラーの種別
    /// </summary>
    /// <returns>ErrorActionKind.DB_SELECT を返却します。</returns>
    public override ErrorActionKind ActionKind
    {
        get
        {
            // Marks the error as a failure while reading data.
            return ErrorActionKind.DB_SELECT;
        }
    }

}
