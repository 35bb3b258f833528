/*
 * Implements the same IDatabaseOperate contract over a SqlConnection, with the connection and
 * builder as shared state and CreatConnection required before command, adapter, table or
 * transaction calls, which otherwise throw ExceptionDbConnect. Unlike the Jet class,
 * OpenConnection and CloseConnection ignore isMdb, GetDataTable makes a single fill attempt with
 * no retry, and GetDataTransaction does not open the connection itself. ConcatDatabaseName turns
 * the builder's server, database and credentials into an ODBC connect string placed in brackets
 * before the table name. Wrapped errors carry the SqlServer footer and the instance's index.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;


/// <summary>
/// SqlServerデータベースに対する操作クラス
/// </summary>
internal class DatabaseOperateSql : IDatabaseOperate
{
    #region 定数

    /// <summary>
    /// エラーメッセージに追記する文字列
    /// </summary>
    internal const string ERROR_FOOTER = "(SqlServer)";

    #endregion 定数

    /// <summary>
    /// SqlServerデータベースへの接続オブジェクト
    /// </summary>
    internal SqlConnection      Connetion;

    /// <summary>
    /// SqlServerデータベースへの接続情報
    /// </summary>
    private SqlConnectionStringBuilder  mConnectionString;

    /// <summary>
    /// データベースのインデックス番号
    /// </summary>
    private int                         mIndex;

    /// <summary>
    /// 標準コンストラクタ
    /// </summary>
    internal DatabaseOperateSql()
    {
        // mConnectionString stays null too, so the builder getter returns a fresh empty builder
        // until CreatConnection runs.
        Connetion           = null;
    }

    #region IDatabaseOperate メンバ

    /// <summary>
    /// 接続情報
    /// </summary>
    public DbConnectionStringBuilder ConnectionString {
        get {
            if ( mConnectionString == null ) {
                return new SqlConnectionStringBuilder();
            }
            return mConnectionString;
        }
    }

    /// <summary>
    /// データベースのインデックス番号
    /// </summary>
    public int Index {
        get { return mIndex; }
        set { mIndex = value; }
    }

    /// <summary>
    /// 指定されたデータベースへの接続を閉じます。
    /// </summary>
    /// <param name="isMdb">使用しません</param>
    public void CloseConnection(bool isMdb = false)
    {
        // A missing or already closed connection makes the call a no-op rather than an error.
        if ( Connetion == null ) {
            return;
        }

        if ( Connetion.State == ConnectionState.Closed  ) {
            return;
        }

        try {
            Connetion.Close();
        }
        catch(Exception exError) {
            // Close failures are rethrown with the SqlServer footer and this instance's index.
            throw new ExceptionDbConnect(exError.Message + DatabaseOperateSql.ERROR_FOOTER, exError, mIndex);
        }
    }

    /// <summary>
    /// テーブルが存在するデータベース名を構築して返します。
    /// </summary>
    /// <param name="strTableName">結合するテーブル名も含めた名称</param>
    /// <returns>構築されたデータベース名、テーブル名</returns>
    public string ConcatDatabaseName(string strTableName)
    {
        string  strSQLTableName = strTableName;

        // Without a stored builder or a data source the bare table name is returned.
        if ( mConnectionString != null  &&  ! string.IsNullOrEmpty(mConnectionString.DataSource) ) {
            string  strSQLServer        = mConnectionString.DataSource;
            string  strSQLDbName        = mConnectionString.InitialCatalog;
            string  strUserID           = mConnectionString.UserID;
            string  strPassword         = mConnectionString.Password;
            string  strDBConenctOption  = "ODBC;DRIVER=SQL Server;";

            if ( !string.IsNullOrEmpty(strSQLServer) ) {
                strDBConenctOption = strDBConenctOption + "SERVER=" + strSQLServer + ";";
            }

            if ( !string.IsNullOrEmpty(strSQLDbName) ) {
                strDBConenctOption = strDBConenctOption + "DATABASE=" + strSQLDbName + ";";
            }

            // Integrated security adds Trusted_Connection and skips UID and PWD entirely.
            if ( mConnectionString.IntegratedSecurity ) {
                strDBConenctOption = strDBConenctOption + "Trusted_Connection=Yes;";
            }
            else {
                if ( !string.IsNullOrEmpty(strUserID) ) {
                    strDBConenctOption = strDBConenctOption + "UID=" + strUserID + ";";
                }
                if ( !string.IsNullOrEmpty(strPassword) ) {
                    strDBConenctOption = strDBConenctOption + "PWD=" + strPassword + ";";
                }
            }

            // Example: server S, database D, user u, password p and table T give "[ODBC;DRIVER=SQL
            // Server;SERVER=S;DATABASE=D;UID=u;PWD=p;].T".
            strSQLTableName = "[" + strDBConenctOption + "]." + strSQLTableName;
        }

        return strSQLTableName;
    }

    /// <summary>
    /// 指定の情報でデータベースへの接続情報を作成します。
    /// </summary>
    /// <param name="bldBuilder">データベースへの接続情報</param>
    public void CreatConnection(DbConnectionStringBuilder bldBuilder)
    {
        // Any earlier connection and its pool are released before the new one is stored.
        this.DestroyConnection();

        Connetion           = new SqlConnection(bldBuilder.ConnectionString);
        // The cast throws for a builder that is not a SqlConnectionStringBuilder, after the new
        // connection has already been assigned.
        mConnectionString   = (SqlConnectionStringBuilder)bldBuilder;
    }

    /// <summary>
    /// データベースへの接続情報を削除します。
    /// </summary>
    public void DestroyConnection()
    {
        if ( Connetion != null ) {
            try {
                // Only a connection that is not already closed is closed first.
                if ( Connetion.State != ConnectionState.Closed ) {
                    Connetion.Close();
                }
            }
            finally {
                // ClearPool and Dispose run even if Close throws; Connetion is reset to null only
                // when the finally block completes and no exception leaves the try.
                SqlConnection.ClearPool(Connetion);
                Connetion.Dispose();
            }

            Connetion   = null;
        }
    }

    /// <summary>
    /// このインスタンスで使用しているすべてのリソースを解放します。
    /// </summary>
    public void Dispose()
    {
        this.DestroyConnection();
    }

    /// <summary>
    /// データベースへアクセスするDataAdapterオブジェクトを取得します。
    /// </summary>
    /// <param name="strSql">Sql文</param>
    /// <returns>DataAdapterオブジェクト</returns>
    public DbDataAdapter GetDataAdapter(string strSql)
    {
        SqlCommand      cmdCommand  = (SqlCommand)this.GetDataCommand(strSql);
        SqlDataAdapter  adpAdapter  = (SqlDataAdapter)this.GetDataAdapter(cmdCommand);

        // The command is disposed once the adapter has been built around it.
        cmdCommand.Dispose();
        cmdCommand  = null;
        return adpAdapter;
    }

    /// <summary>
    /// データベースへアクセスするDataAdapterオブジェクトを取得します。
    /// </summary>
    /// <param name="cmdCommand">Sql文を作成したCommandオブジェクト</param>
    /// <returns>DataAdapterオブジェクト</returns>
    public DbDataAdapter GetDataAdapter(DbCommand cmdCommand)
    {
        if (Connetion == null)
        {
            // An adapter needs a stored connection even though it only wraps the given command.
            throw new ExceptionDbConnect("接続が作成されていません。" + DatabaseOperateSql.ERROR_FOOTER, mIndex);
        }

        SqlDataAdapter      adpAdapter  = null;
        ExceptionDbConnect  exError     = null;

        try
        {
            // A constructor failure is held and rethrown below as ExceptionDbConnect with the
            // footer.
            adpAdapter  = new SqlDataAdapter((SqlCommand)cmdCommand);
        }
        catch(Exception ex)
        {
            exError = new ExceptionDbConnect(ex.Message + DatabaseOperateSql.ERROR_FOOTER, ex, mIndex);

            if ( adpAdapter != null ) {
                adpAdapter.Dispose();
                adpAdapter = null;
            }
        }

        if ( exError != null ) {
            throw exError;
        }

        return adpAdapter;
    }

    /// <summary>
    /// データベースへアクセスするCommandオブジェクトを取得します。
    /// </summary>
    /// <param name="strSql">Sql文</param>
    /// <returns>Commandオブジェクト</returns>
    public DbCommand GetDataCommand(string strSql)
    {
        if ( Connetion == null  ) {
            throw new ExceptionDbConnect("接続が作成されていません。" + DatabaseOperateSql.ERROR_FOOTER, mIndex);
        }

        // The command is bound to the stored connection without opening it.
        SqlCommand  cmdCommand  = Connetion.CreateCommand();
        cmdCommand.CommandText  = strSql;
        return          cmdCommand;
    }

    /// <summary>
    /// データベースへアクセスするDataTableオブジェクトを取得します。
    /// </summary>
    /// <param name="strSql">Sql文</param>
    /// <returns>DataTableオブジェクト</returns>
    public DataTable GetDataTable(string strSql)
    {
        // With no connection GetDataCommand throws before the try, so nothing needs disposing.
        SqlCommand  cmdCommand  = (SqlCommand)this.GetDataCommand(strSql);
        DataTable   dtbTable    = null;

        try {
            dtbTable    = this.GetDataTable(cmdCommand);
        }
        finally {
            cmdCommand.Dispose();
            cmdCommand  = null;
        }
        return dtbTable;
    }

    /// <summary>
    /// データベースへアクセスするDataTableオブジェクトを取得します。
    /// </summary>
    /// <param name="cmdCommand">Sql文を作成したCommandオブジェクト</param>
    /// <returns>DataTableオブジェクト</returns>
    public DataTable GetDataTable(DbCommand cmdCommand)
    {
        if (Connetion == null) {
            throw new ExceptionDbConnect("接続が作成されていません。" + DatabaseOperateSql.ERROR_FOOTER, mIndex);
        }

        DataTable           dtbTable    = null;
        SqlDataAdapter      adpAdapter  = null;
        ExceptionDbSelect   erSelect    = null;

        // One attempt only: any failure, including an InvalidCastException from a non-Sql command,
        // becomes ExceptionDbSelect.
        try {
            adpAdapter = new SqlDataAdapter((SqlCommand)cmdCommand);
            dtbTable = new DataTable();
            adpAdapter.Fill(dtbTable);
        }
        catch(Exception exError) {
            // The provider message is kept and the SqlServer footer is appended.
            erSelect = new ExceptionDbSelect(exError.Message + DatabaseOperateSql.ERROR_FOOTER, exError, mIndex);

            if ( dtbTable != null ) {
                dtbTable.Dispose();
                // A partly filled table is discarded, so the caller gets rows or an exception,
                // never both.
                dtbTable = null;
            }
        }
        finally{
            // The adapter is disposed on success and on failure alike.
            if ( adpAdapter != null ) {
                adpAdapter.Dispose();
                adpAdapter = null;
            }
        }

        if ( erSelect != null ) {
            throw erSelect;
        }

        return dtbTable;
    }

    /// <summary>
    /// データベースへアクセスするTransactionオブジェクトを取得します。
    /// </summary>
    /// <param name="enmLevel">トランザクションロック</param>
    /// <returns>Transactionオブジェクト</returns>
    public DbTransaction GetDataTransaction(IsolationLevel enmLevel)
    {
        if ( Connetion == null ) {
            throw new ExceptionDbConnect("接続が作成されていません。" + DatabaseOperateSql.ERROR_FOOTER, mIndex);
        }

        SqlTransaction      trnTransaction  = null;
        ExceptionDbUpdate   erUpdate        = null;

        try {
            // The connection must already be open; BeginTransaction on a closed SqlConnection
            // fails and is rethrown as ExceptionDbUpdate.
            trnTransaction  = Connetion.BeginTransaction(enmLevel);
        }
        catch(Exception exError) {
            erUpdate    = new ExceptionDbUpdate(exError.Message + DatabaseOperateSql.ERROR_FOOTER, exError, mIndex);

            if ( trnTransaction != null ) {
                trnTransaction.Dispose();
                trnTransaction  = null;
            }
        }

        if ( erUpdate != null ) {
            throw erUpdate;
        }

        return              trnTransaction;
    }

    /// <summary>
    /// 指定したデータベースへの新しい接続を開きます。
    /// </summary>
    /// <param name="isMdb">使用しません</param>
    public void OpenConnection(bool isMdb = false)
    {
        if ( Connetion == null ) {
            throw new ExceptionDbConnect("有効な接続が作成されていません。" + DatabaseOperateSql.ERROR_FOOTER, mIndex);
        }

        // An open connection is left alone, so repeated calls are harmless.
        if ( Connetion.State == ConnectionState.Open ) {
            return;
        }

        try {
            // A connection in neither Open nor Closed state is closed first so that Open starts
            // from Closed.
            if ( Connetion.State != ConnectionState.Closed ) {
                Connetion.Close();
            }

            Connetion.Open();
        }
        catch(Exception exError) {
            // Unlike the Jet class, the provider message and inner exception are kept here.
            throw new ExceptionDbConnect(exError.Message + DatabaseOperateSql.ERROR_FOOTER, exError, mIndex);
        }
    }

    #endregion
}
