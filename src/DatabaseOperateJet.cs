/*
 * Wraps one OLE DB connection to a Jet .mdb file behind IDatabaseOperate, with the connection and
 * its builder shared by every other member. CreatConnection must run first: it tears down any
 * earlier connection, then stores a new OleDbConnection and its builder, and the command, adapter,
 * table and transaction methods throw ExceptionDbConnect while no connection exists. Reads flow
 * GetDataTable(string) → GetDataCommand → GetDataTable(DbCommand), which fills a DataTable,
 * retries on the native codes grouped in its first case and maps the other failures to
 * ExceptionDbSelect with fixed messages. OpenConnection and CloseConnection act only when the
 * caller passes isMdb true, while DestroyConnection and Dispose release the connection regardless.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;


/// <summary>
/// Jetデータベースに対する操作クラス
/// </summary>
public class DatabaseOperateJet : IDatabaseOperate
{
    #region 定数

    /// <summary>
    /// エラーメッセージに追記する文字列
    /// </summary>
    internal const string ERROR_FOOTER                      = "(Jet *.mdb)";
    /// <summary>
    /// データベースがロックされている
    /// </summary>
    internal const int NATIVE_ERR_MDBLOCKED                 = -544083682;
    /// <summary>
    /// データベースがブロークンしている
    /// </summary>
    internal const int NATIVE_ERR_MDBBLOKEN                 = -67306500;
    /// <summary>
    /// データベースがビジー
    /// </summary>
    internal const int NATIVE_ERR_MDBBUSY                   = -67044352;
    /// <summary>
    /// データベースがロック
    /// </summary>
    internal const int NATIVE_ERR_MDBLOCK                   = -72156238;
    /// <summary>
    /// データベースが破損
    /// </summary>
    internal const int NATIVE_ERR_MDBBREAK                  = -536544438;
    /// <summary>
    /// データベースが破損
    /// </summary>
    internal const int NATIVE_ERR_MDBBREAK2                 = -78972086;
    /// <summary>
    /// データベースに対して管理者権限がない
    /// </summary>
    internal const int NATIVE_ERR_MDBADMIN                  = -536937472;
    /// <summary>
    /// データベースファイルが見つからない、データベースファイルは破損していないがロックがかかっている
    /// </summary>
    internal const int NATIVE_ERR_MDBUNKNOWN                = -536544260;
    /// <summary>
    /// データベースファイルが見つからない、データベースファイルは破損していないがロックがかかっている
    /// </summary>
    internal const int NATIVE_ERR_MDBUNKNOWN2               = -534578963;
    /// <summary>
    /// データベースファイルが見つからない
    /// </summary>
    internal const int NATIVE_ERR_MDBREMOVE                 = -534774783;
    /// <summary>
    /// テーブルが見つからない
    /// </summary>
    internal const int NATIVE_ERR_MDBTABLEUNKNOWN           = -524420377;
    /// <summary>
    /// ネットワーク切断
    /// </summary>
    internal const int NATIVE_ERR_NETWORK                   = -66913278;
    /// <summary>
    /// データベースファイルがロックされている
    /// </summary>
    internal const int NATIVE_ERR_ACCDBACTIVE               = -69338147;
    /// <summary>
    /// データベースファイルが書き込み不許可
    /// </summary>
    internal const int NATIVE_ERR_ACCDBWRITE                = -198839259;
    /// <summary>
    /// データベースファイルが見つからない
    /// </summary>
    internal const int NATIVE_ERR_ACCDBSERCH                = -534643712;
    /// <summary>
    /// データベースファイルに対して強制終了が許可されていない
    /// </summary>
    internal const int NATIVE_ERR_ACCDBADMIN                = -579929088;
    /// <summary>
    /// 一意制約違反
    /// </summary>
    internal const int NATIVE_ERR_VIOLATE_UNIQ_CONSTRAINT   = -105121349;

    /// <summary>
    /// ファイルの拡張子名
    /// </summary>
    internal const string FILE_EXT  = "mdb";

    #endregion 定数

    /// <summary>
    /// Jetデータベースへの接続オブジェクト
    /// </summary>
    internal OleDbConnection Connetion;

    /// <summary>
    /// Jetデータベースへの接続情報
    /// </summary>
    private OleDbConnectionStringBuilder        mConnectionString;

    /// <summary>
    /// データベースのインデックス番号
    /// </summary>
    private int                                 mIndex;

    /// <summary>
    /// 標準コンストラクタ
    /// </summary>
    internal DatabaseOperateJet()
    {
        // Both start null, so the ConnectionString getter hands out a fresh empty builder and the
        // connection checks throw until CreatConnection runs; mIndex stays 0 until the Index
        // setter is used.
        Connetion           = null;
        mConnectionString   = null;
    }

    /// <summary>
    /// 接続情報のデータベースパスワードを返します。
    /// </summary>
    /// <param name="bldBuilder">接続情報</param>
    /// <returns>データベースのパスワード文字列</returns>
    internal static string GetPassword(OleDbConnectionStringBuilder bldBuilder)
    {
        object  objPassword;

        // When the builder has no password key the method returns an empty string, which
        // ConcatDatabaseName reads as no password.
        if ( bldBuilder.TryGetValue("Jet OLEDB:Database Password", out objPassword) ) {
            return Convert.ToString(objPassword);
        }

        return string.Empty;
    }

    #region IDatabaseOperate メンバ

    /// <summary>
    /// データベースのインデックス番号
    /// </summary>
    public int Index {
        get { return mIndex; }
        set { mIndex = value; }
    }

    /// <summary>
    /// 接続情報
    /// </summary>
    public DbConnectionStringBuilder ConnectionString {
        get { 
            if ( mConnectionString == null ) {
                // Before CreatConnection a new empty builder is made on each call, so changes made
                // to it are not kept by this instance.
                return new OleDbConnectionStringBuilder();
            }
            return mConnectionString; 
        }
    }

    /// <summary>
    /// 指定されたデータベースへの接続を閉じます。
    /// </summary>
    /// <param name="isMdb">MDBファイルの場合は true（false の場合は何もしない）</param>
    public void CloseConnection(bool isMdb = false)
    {
        // With the default false the call returns without touching the connection, so callers must
        // pass true to close a Jet file.
        if ( ! isMdb )
            return;

        if ( Connetion == null )
            return;

        if ( Connetion.State == ConnectionState.Closed )
            return;

        try {
            Connetion.Close();
        }
        catch(Exception exError) {
            // A failing Close is rethrown with the Jet footer appended and this instance's index
            // attached.
            throw new ExceptionDbConnect(exError.Message + DatabaseOperateJet.ERROR_FOOTER, exError, mIndex);
        }
    }

    /// <summary>
    /// データソースが設定されている場合、データベース名とテーブル名を結合して返します。
    /// </summary>
    /// <param name="strTableName">結合するテーブル名</param>
    /// <returns>データソースが設定されている場合は連結されたデータベース名とテーブル名、それ以外はテーブル名</returns>
    public string ConcatDatabaseName(string strTableName)
    {
        string  strSQLTableName = strTableName;

        // Without a stored builder or a data source the bare table name comes back unchanged.
        if ( mConnectionString != null  &&  ! string.IsNullOrEmpty(mConnectionString.DataSource) ) {
            string  strDataSource   = mConnectionString.DataSource;
            string  strPassword     = DatabaseOperateJet.GetPassword(mConnectionString);

            if ( string.IsNullOrEmpty(strPassword) ) {
                // Example: data source C:\a.mdb and table T give "[C:\a.mdb].T".
                strSQLTableName = "[" + strDataSource + "]." + strSQLTableName;
            }
            else {
                // With password p the same inputs give "[C:\a.mdb;PWD=p].T", so the password
                // travels inside the SQL text.
                strSQLTableName = "[" + strDataSource + ";PWD=" + strPassword + "]." + strSQLTableName;
            }
        }

        return strSQLTableName;
    }

    /// <summary>
    /// 指定の情報でデータベースへの接続情報を作成します。
    /// </summary>
    /// <param name="bldBuilder">データベースへの接続情報</param>
    public void CreatConnection(DbConnectionStringBuilder bldBuilder)
    {
        // Any previous connection is closed and disposed first, so the instance never holds more
        // than one.
        this.DestroyConnection();

        Connetion           = new OleDbConnection(bldBuilder.ConnectionString);
        // The cast throws InvalidCastException for a builder that is not an
        // OleDbConnectionStringBuilder, and by then the new connection has already been assigned.
        mConnectionString   = (OleDbConnectionStringBuilder)bldBuilder;
    }

    /// <summary>
    /// データベースへの接続情報を削除します。
    /// </summary>
    public void DestroyConnection()
    {
        if ( Connetion != null ) {
            try {
                if ( Connetion.State != System.Data.ConnectionState.Closed ) {
                    Connetion.Close();
                    // The OLE DB object pool is released only when the connection was not already
                    // closed.
                    OleDbConnection.ReleaseObjectPool();
                }
            }
            finally {
                // Dispose and the reset to null run even if Close throws, so afterwards every
                // method sees no connection.
                Connetion.Dispose();
                Connetion   = null;
            }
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
        // The adapter keeps the command as its select command, so the command stays undisposed
        // here.
        OleDbCommand    cmdCommand  = (OleDbCommand)this.GetDataCommand(strSql);
        OleDbDataAdapter    adpAdapter  = (OleDbDataAdapter)this.GetDataAdapter(cmdCommand);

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
        // Even though the adapter only wraps the passed command, a stored connection is still
        // required.
        if (Connetion == null) {
            throw new ExceptionDbConnect("接続が作成されていません。" + DatabaseOperateJet.ERROR_FOOTER, mIndex);
        }

        OleDbDataAdapter    adpAdapter  = null;
        ExceptionDbConnect  exError     = null;

        try {
            // A failure while building the adapter is held and rethrown after the catch as
            // ExceptionDbConnect with the Jet footer.
            adpAdapter = new OleDbDataAdapter((OleDbCommand)cmdCommand);
        }
        catch (Exception ex) {
            exError = new ExceptionDbConnect(ex.Message + DatabaseOperateJet.ERROR_FOOTER, ex, mIndex);

            if (adpAdapter != null) {
                adpAdapter.Dispose();
                adpAdapter = null;
            }
        }

        if (exError != null) {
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
            throw new ExceptionDbConnect("接続が作成されていません。" + DatabaseOperateJet.ERROR_FOOTER, mIndex);
        }

		// The command is bound to the stored connection but does not open it; OpenConnection, or
		// an adapter Fill on a closed connection, does that.
		OleDbCommand    cmdCommand  = Connetion.CreateCommand();
        cmdCommand.CommandText  = strSql;
        return              cmdCommand;
    }

    /// <summary>
    /// データベースへアクセスするDataTableオブジェクトを取得します。
    /// </summary>
    /// <param name="strSql">Sql文</param>
    /// <returns>DataTableオブジェクト</returns>
    public DataTable GetDataTable(string strSql)
    {
        // If no connection exists GetDataCommand throws here, before the try, so there is no
        // command to dispose.
        OleDbCommand    cmdCommand  = (OleDbCommand)this.GetDataCommand(strSql);
        DataTable       dtbTable    = null;

        try {
            dtbTable    = this.GetDataTable(cmdCommand);
        }
        finally {
            // The command is disposed whether the table was filled or the read failed.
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
            // Unlike the other connection checks in this class, this message has no footer
            // appended.
            throw new ExceptionDbConnect("接続が作成されていません。", mIndex);
        }

        DataTable           dtbTable    = null;
        OleDbDataAdapter    adpAdapter  = null;
        ExceptionDbSelect   erSelect    = null;

        // cnt counts failed attempts and each pass builds a new adapter and table. Example: if
        // Database.UPDATE_RETRY_COUNT were 3, failures at cnt 0, 1 and 2 each sleep and retry, and
        // a failure at cnt 3 ends the loop, so at most four fills run.
        for (int cnt = 0; true; ++cnt) {
            try {
                adpAdapter = new OleDbDataAdapter((OleDbCommand)cmdCommand);
                dtbTable = new DataTable();
                // Fill opens a closed connection for the read and closes it again afterwards.
                adpAdapter.Fill(dtbTable);
                break;
            }
            catch (OleDbException ex) {
                // Only the native code of the first OleDbError in the collection chooses the
                // handling.
                switch (ex.Errors[0].NativeError)
                {
                    // 強制終了が許可されていないか、データベースファイルがロックされている可能性があるため500[msec]待つ
                    case NATIVE_ERR_ACCDBADMIN:
                    case NATIVE_ERR_MDBLOCKED:
                    case NATIVE_ERR_MDBADMIN:
                    case NATIVE_ERR_MDBUNKNOWN:
                    case NATIVE_ERR_ACCDBSERCH:
                    case NATIVE_ERR_ACCDBACTIVE:
                    case NATIVE_ERR_MDBBLOKEN:
                    case NATIVE_ERR_MDBBUSY:
                        // While retries remain the loop sleeps and tries again; once they run out
                        // the provider's own message is kept in the ExceptionDbSelect.
                        if (Database.UPDATE_RETRY_COUNT > cnt) {
                            // 500[msec]待つ
                            System.Threading.Thread.Sleep(Database.UPDATE_RETRY_SLEEP);
                            // continue still runs the finally block, so the failed attempt's
                            // adapter is disposed before the next attempt.
                            continue;
                        } else {
                            erSelect = new ExceptionDbSelect(ex.Message, ex, mIndex);
                            if (dtbTable != null) {
                                dtbTable.Dispose();
                                dtbTable = null;
                            }
                        }
                        break;

                    case NATIVE_ERR_MDBBREAK:
                    case NATIVE_ERR_MDBBREAK2:
                        // These codes are never retried; the provider text is replaced by a fixed
                        // message while the OleDbException stays as the inner exception.
                        erSelect = new ExceptionDbSelect("データベースに障害が発生しました。↓速やかに全てのシステムを終了してください。", ex, mIndex);
                        break;

                    case NATIVE_ERR_NETWORK:
                    case NATIVE_ERR_MDBTABLEUNKNOWN:
                        // Network and missing-table codes get a fixed restart message and are not
                        // retried.
                        erSelect = new ExceptionDbSelect("システムの状態を確認して、再起動してください。", ex, mIndex);
                        break;

                    case NATIVE_ERR_MDBREMOVE:
                    case NATIVE_ERR_MDBUNKNOWN2:
                        // This wording matches the message OpenConnection uses when opening fails.
                        erSelect = new ExceptionDbSelect("指定の選挙台帳が見つかりませんでした。", ex, mIndex);
                        break;

                    default:
                        // Unknown codes append the number to the provider text, e.g. message "X"
                        // with code -1 gives "X-1".
                        erSelect = new ExceptionDbSelect(ex.Message + ex.Errors[0].NativeError, ex, mIndex);
                        break;
                }

                // A table left from the failed attempt is dropped, so a failure never returns
                // partial rows.
                if ( dtbTable != null ) {
                    dtbTable.Dispose();
                    dtbTable = null;
                }

                // Any OleDb error not sent back by continue ends the loop here.
                break;
            }
            catch(Exception exError) {
                // Non-OleDb exceptions, such as a failed cast of a command that is not an
                // OleDbCommand, are wrapped at once and never retried.
                erSelect = new ExceptionDbSelect(exError.Message, exError, mIndex);

                if ( dtbTable != null ) {
                    dtbTable.Dispose();
                    dtbTable    = null;
                }

                break;
            }
            finally{
                // Runs on every path, including continue, so each attempt's adapter is disposed.
                if ( adpAdapter != null ) {
                    adpAdapter.Dispose();
                    adpAdapter = null;
                }
            }
        }

        // The error is thrown only after the loop and the finally blocks have finished.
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
            throw new ExceptionDbConnect("接続が作成されていません。" + DatabaseOperateJet.ERROR_FOOTER, mIndex);
        }

        // Spins until the connection reports Open, calling Open only when it is Closed; an
        // exception from Open propagates unwrapped.
        while(true){
            if ( this.Connetion.State == System.Data.ConnectionState.Open ) {
                break;
            }

            if ( this.Connetion.State == System.Data.ConnectionState.Closed ) {
                this.Connetion.Open();
            }
        }

        OleDbTransaction    trnTransaction  = null;
        ExceptionDbUpdate   erUpdate        = null;

        try {
            // Unlike GetDataTable, a failure here gets no footer and is wrapped as
            // ExceptionDbUpdate.
            trnTransaction  = Connetion.BeginTransaction(enmLevel);
        }
        catch(Exception exError) {
            erUpdate    = new ExceptionDbUpdate(exError.Message, exError, mIndex);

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
    /// <param name="isMdb">MDBファイルの場合は true（false の場合は何もしない）</param>
    public void OpenConnection(bool isMdb = false)
    {
        if ( !isMdb ) {
            // MDBファイル以外の場合は、何もしない。
            return;
        }

        if ( Connetion == null ) {
            throw new ExceptionDbConnect("有効な接続が作成されていません。" + DatabaseOperateJet.ERROR_FOOTER, mIndex);
        }

        // An already open connection is left as it is, so repeated calls are harmless.
        if ( Connetion.State == ConnectionState.Open ) {
            return;
        }

        try {
            // A connection in neither Open nor Closed state is closed first so that Open can start
            // from Closed.
            if ( Connetion.State != ConnectionState.Closed ) {
                Connetion.Close();
            }

            Connetion.Open();
        }
        catch(Exception ) {
            // Every open failure is replaced by one fixed message and the original exception is
            // not attached.
            throw new ExceptionDbConnect("指定の選挙台帳が見つかりませんでした。", mIndex);
        }
    }

    #endregion

    /// <summary>
    /// ファイルの拡張子名を返します
    /// </summary>
    /// <param name="withPeriod">ピリオドを含める</param>
    /// <returns>ピリオドを含めず拡張子のみの場合は"mdb",ピリオドを含めた拡張子の場合は".mdb"</returns>
    public static string SavingExt(bool withPeriod = true)
    {
        // The extension comes from FILE_EXT, so changing that constant changes both forms.
        string text = FILE_EXT;
        if (withPeriod)
            text = "." + text;

        return text;
    }
}
