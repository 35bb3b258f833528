/*
 * Abstract base for the message-dialog exceptions, holding the SQL text and database index beside
 * the message, with the subclasses shown supplying only ActionKind. The overloads that take an
 * index first run the matching shorter constructor and then overwrite the index. When no index is
 * given, int.MinValue marks it unset and the SQL text defaults to empty, except that wrapping
 * another MessageDialogErrorException copies that exception's SQL text and index.
 */
using System;



/// <summary>
/// メッセージを表示するエラー
/// </summary>
/// <remarks>
/// メッセージダイアログを表示してエラー情報を表示する際に使用します。
/// </remarks>
public abstract class MessageDialogErrorException : Exception
{
    private string  mSqlString;
    private int     mDatabaseIndex;

    #region コンストラクタ 

    /// <summary>
    /// エラーメッセージのみ設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    public MessageDialogErrorException(string strMessage)
        : base(strMessage)
    {
        mSqlString          = string.Empty;
        // int.MinValue stands for an index that was never given.
        mDatabaseIndex      = int.MinValue;
    }

    /// <summary>
    /// エラーメッセージとラッピングするエラー情報を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="expError">ラッピングするエラー情報</param>
    public MessageDialogErrorException(string strMessage, Exception expError) 
        : base(strMessage, expError)
    {
        // Wrapping one of these exceptions carries its SQL text and index up into the new one.
        MessageDialogErrorException exDialog    = expError as MessageDialogErrorException;

        if ( exDialog != null ) {
            mSqlString      = exDialog.SqlString;
            mDatabaseIndex  = exDialog.DatabaseIndex;
        }
        else {
            mSqlString      = string.Empty;
            mDatabaseIndex  = int.MinValue;
        }
    }

    /// <summary>
    /// エラーメッセージとラッピングするエラー情報とエラーが発生したSQL文を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="expError">ラッピングするエラー情報</param>
    /// <param name="strSQL">エラーが発生したSQL文</param>
    public MessageDialogErrorException(string strMessage, Exception expError, string strSQL)
        : base(strMessage, expError)
    {
        // With explicit SQL text, nothing is copied from the wrapped exception and the index
        // starts unset.
        mSqlString      = strSQL;
        mDatabaseIndex  = int.MinValue;
    }

    /// <summary>
    /// エラーメッセージと、データベースのインデックス番号を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="intDatabaseIndex">データベースのインデックス番号</param>
    public MessageDialogErrorException(string strMessage, int intDatabaseIndex)
        : this(strMessage)
    {
        // Example: (msg, 3) first runs the message-only constructor, leaving index MinValue, then
        // sets it to 3.
        mDatabaseIndex = intDatabaseIndex;
    }

    /// <summary>
    /// エラーメッセージと、データベースのインデックス番号とラッピングするエラー情報を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="expError">ラッピングするエラー情報</param>
    /// <param name="intDatabaseIndex">データベースのインデックス番号</param>
    public MessageDialogErrorException(string strMessage, Exception expError, int intDatabaseIndex) 
        : this(strMessage, expError)
    {
        // The given index replaces any index copied from the wrapped exception.
        mDatabaseIndex = intDatabaseIndex;
    }

    /// <summary>
    /// エラーメッセージと、データベースのインデックス番号とラッピングするエラー情報とエラーが発生したSQL文を設定するコンストラクタ
    /// </summary>
    /// <param name="strMessage">エラーメッセージ</param>
    /// <param name="expError">ラッピングするエラー情報</param>
    /// <param name="strSQL">エラーが発生したSQL文</param>
    /// <param name="intDatabaseIndex">データベースのインデックス番号</param>
    public MessageDialogErrorException(string strMessage, Exception expError, string strSQL, int intDatabaseIndex)
        : this(strMessage, expError, strSQL)
    {
        // The SQL text comes from the three-argument constructor and only the index is added here.
        mDatabaseIndex = intDatabaseIndex;
    } 

    #endregion コンストラクタ

    #region プロパティ

    /// <summary>
    /// エラーの種別
    /// </summary>
    /// <returns>エラーの種別を取得します。</returns>
    public abstract ErrorActionKind ActionKind
    {
        get;
    }

    /// <summary>
    /// データベースのインデックス番号
    /// </summary>
    public int DatabaseIndex {
        get { return mDatabaseIndex; }
        // The index can still change after construction, while SqlString stays read-only.
        set { mDatabaseIndex = value; }
    }

    /// <summary>
    /// エラーが発生したSQL文
    /// </summary>
    public string SqlString {
        get { return mSqlString; }
    }

    #endregion プロパティ

}
