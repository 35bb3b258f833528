using System;


/// <summary>
/// 共通エラー
/// </summary>
/// <remarks>
/// 画面の上段にメッセージを表示するようなエラー発生時に使用します。
/// </remarks>
public class ExceptionCommon : MessageDialogErrorException
{
    #region コンストラクタ

    /// <summary>
    /// エラーメッセージのみ設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    public ExceptionCommon(string strMessage)
        : base(strMessage)
    {
    }

    /// <summary>
    /// エラーメッセージとラッピングするエラー情報を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="expError">ラッピングするエラー情報</param>
    public ExceptionCommon(string strMessage, Exception expError)
        : base(strMessage, expError)
    {
    }

    /// <summary>
    /// エラーメッセージとラッピングするエラー情報とエラーが発生したSQL文を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="expError">ラッピングするエラー情報</param>
    /// <param name="strSQL">エラーが発生したSQL文</param>
    public ExceptionCommon(string strMessage, Exception expError, string strSQL)
        : base(strMessage, expError, strSQL)
    {
    }

    /// <summary>
    /// エラーメッセージと、データベースのインデックス番号を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="intDatabaseIndex">データベースのインデックス番号</param>
    public ExceptionCommon(string strMessage, int intDatabaseIndex)
        : base(strMessage, intDatabaseIndex)
    {
    }

    /// <summary>
    /// エラーメッセージと、データベースのインデックス番号とラッピングするエラー情報を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="expError">ラッピングするエラー情報</param>
    /// <param name="intDatabaseIndex">データベースのインデックス番号</param>
    public ExceptionCommon(string strMessage, Exception expError, int intDatabaseIndex) 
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
    public ExceptionCommon(string strMessage, Exception expError, string strSQL, int intDatabaseIndex)
        : base(strMessage, expError, strSQL, intDatabaseIndex)
    {
    }

    #endregion コンストラクタ

    /// <summary>
    /// エラーの種別
    /// </summary>
    /// <returns>ErrorActionKind.COMMON を返却します。</returns>
    public override ErrorActionKind ActionKind
    {
        get
        {
            // Callers use this kind to pick how the error is handled.
            return ErrorActionKind.COMMON;
        }
    }

}
