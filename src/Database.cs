/*
 * Routes connection, query, adapter, command and transaction requests either to one SQL Server
 * operation object or to one or both Jet *.mdb operation objects. The choice follows the current
 * kind in mKind and, for the duplexed mdb kind, the alive bits in mOperateState. The kind,
 * connection strings and sub-server options live in the application configuration and are read and
 * saved through ConfigurationManager. Callers create a connection, open it, query, close it, then
 * destroy or dispose. Asking for the sub index on SQL Server can move the instance onto a
 * sub-server mdb, tracked by mIsSubServerMDB until DestroyConnection reverts it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Configuration;
using System.Windows.Forms;
using System.Net.NetworkInformation;

/// <summary>Database クラスの実装</summary>
public class Database
{
    #region ===== 定数宣言 =====

    /// <summary>データベース接続　メインステータス用添字 : メイン用</summary>
    public const int DB_MAIN = 0;

    /// <summary>データベース接続　メインステータス用添字 : サブ用</summary>
    public const int DB_SUB = 1;

    /// <summary>
    /// Third index value, beside DB_MAIN and DB_SUB, that GetConnectionStringMdb and
    /// SaveConnectionStringMdb map to the sub-server mdb connection-string key instead of the main
    /// or sub mdb key.
    /// </summary>
    public const int DB_MDB_SUBSERVER = 2;

    /// <summary>SQL Server のトランザクション　分離レベル</summary>
    /// <remarks>DataAdapter の Update メソッド実行時のトランザクション　分離レベル</remarks>
    public const IsolationLevel SQL_ISOLATIONLEVEL = IsolationLevel.Serializable;

    /// <summary>Jet *.mdb のトランザクション　分離レベル</summary>
    /// <remarks>DataAdapter の Update メソッド実行時のトランザクション　分離レベル</remarks>
    public const IsolationLevel JET_ISOLATIONLEVEL = IsolationLevel.ReadCommitted;

    /// <summary>リトライ回数</summary>
    public const int UPDATE_RETRY_COUNT = 3;

    /// <summary>リトライ間隔　単位:ミリ秒</summary>
    public const int UPDATE_RETRY_SLEEP = 500;

    #endregion

    #region ===== フィールド =====

    ///-------------------------------------------------
    /// <summary>データベース操作クラス(SQL Server)</summary>
    ///-------------------------------------------------
    private DatabaseOperateSql mSql = null;

    ///-------------------------------------------------
    /// <summary>データベース操作クラス(Jet *.mdb)</summary>
    ///-------------------------------------------------
    private DatabaseOperateJet[] mMdb = null;

    ///-------------------------------------------------
    /// <summary>使用しているデータベースの種別</summary>
    ///-------------------------------------------------
    private DatabaseKind mKind = DatabaseKind.None;

    ///-------------------------------------------------
    /// <summary>メインサブ</summary>
    ///-------------------------------------------------
    private int mMainSub = DB_MAIN;

    ///-------------------------------------------------
    /// <summary>SubServerからMDBを使用するかのフラグ</summary>
    ///-------------------------------------------------
    private bool mIsSubServerMDB = false;

    ///-------------------------------------------------
    /// <summary>mdbファイルをローカルに展開した際のパス</summary>
    ///-------------------------------------------------
    private string mMainMdbHddPath = "";

    ///-------------------------------------------------
    /// <summary>mdb設定が記載されているパス</summary>
    ///-------------------------------------------------
    private string mMainMdbPathSetting = "";

    ///-------------------------------------------------
    /// <summary>動作中のセット</summary>
    ///-------------------------------------------------
    private DatabaseOperateState mOperateState = DatabaseOperateState.Normal;

    /// <summary>設定のキー名 : 使用DB種別</summary>
    private const string KEY_DB_KIND = "DbKind";
    /// <summary>設定のキー名 : サブサーバーの使用</summary>
    private const string KEY_USE_SUBSERVER = "UseSubServer";
    /// <summary>設定のキー名 : サブサーバー切替パスワード</summary>
    private const string KEY_SWITCHING_SUB_PWD = "SwitchingSubPWD";
    /// <summary>設定のキー名 : サブサーバー接続中の表示</summary>
    private const string KEY_SUB_CONNECTING_SHOWING = "SubConnectingShowing";
    /// <summary>設定のキー名 : メインmdbファイルの保存パス</summary>
    private const string KEY_MAIN_MDB_SAVE_PATH = "MainMdbSavePath";
    /// <summary>設定のキー名 : サブサーバーで使用するDB種別</summary>
    private const string KEY_SUBSERVER_DB_KIND = "SubServerDbKind";

    /// <summary>設定の値 : SQL Server</summary>
    private const string VALUE_KIND_SQL = "SQL";
    /// <summary>設定の値 : Jet *.mdb</summary>
    private const string VALUE_KIND_JET = "MDB";
    /// <summary>設定の値 : Jet *.mdb 二重化</summary>
    private const string VALUE_KIND_JET_DOUBLE = "MDB_DOUBLE";
    /// <summary>設定の値 : サブサーバーの使用</summary>
    private const string VALUE_USE_SUBSERVER = "USE";

    /// <summary>
    /// Connection-string key names in the configuration. The sub variant is formed by appending
    /// KEY_CONNECT_ADD_SUB, so index DB_SUB reads "ConnectSqlSub" or "ConnectMdbSub". The
    /// sub-server mdb key is a separate name and is not built by appending.
    /// </summary>
    private const string KEY_CONNECT_SQL = "ConnectSql";
    private const string KEY_CONNECT_JET = "ConnectMdb";
    private const string KEY_CONNECT_ADD_SUB = "Sub";
    private const string KEY_CONNECT_SUBSERVER_JET = "ConnectSubserverMdb";
    /// <summary>
    /// SQL Server expression for the current server date and time, wrapped in parentheses by
    /// GetServerNowSql.
    /// </summary>
    private const string SQL_SERVER_NOW = "GETDATE()";
    /// <summary>
    /// Formats GETDATE() with style 111 (year/month/day, no time) and converts it back to datetime,
    /// so the result is the server's date at midnight.
    /// </summary>
    private const string SQL_SERVER_DATE = "CONVERT(datetime,CONVERT(nvarchar,GETDATE(),111),111)";

    #endregion

    #region ===== プロパティ =====

    /// <summary> 使用DB種別の取得</summary>
    public DatabaseKind Kind
    {
        get { return mKind; }
    }

    /// <summary>main,subの取得</summary>
    public int MainSub
    {
        get { return mMainSub; }
    }

    /// <summary>サブサーバー切替可能ならtrue</summary>
    public bool CanChangeToSubServer
    {
        get
        {
            // True only while connected to SQL Server on the main index with the sub-server option
            // enabled. After a switch to the sub-server mdb, Kind is MdbJet and MainSub is DB_SUB,
            // so this becomes false.
            bool result = false;
            if (Kind == DatabaseKind.SqlServer && MainSub == DB_MAIN && GetSettingUseSubServer())
            {
                result = true;
            }
            return result;
        }
    }

    /// <summary>mdbファイルをローカルに展開した際のパス</summary>
    public string MainMdbHddPath
    {
        get { return this.mMainMdbHddPath; }
        set { this.mMainMdbHddPath = value; }
    }

    /// <summary>mdb設定が記載されているパス</summary>
    public string MainMdbPathSetting
    {
        get { return this.mMainMdbPathSetting; }
        set { this.mMainMdbPathSetting = value; }
    }

    /// <summary>
    /// Flags value that the duplexed mdb kind tests with bitwise AND against AliveMain and AliveSub
    /// to decide which of the two mdb copies each call touches. Setting it does not reopen or close
    /// anything by itself.
    /// </summary>
    public DatabaseOperateState OperateState
    {
        get { return mOperateState; }
        set { mOperateState = value; }
    }

    #endregion

    #region ===== イベント =====

    #endregion

    #region ===== メソッド =====

    #region ===== コンストラクタ／デストラクタ =====

    /// <summary>コンストラクタ</summary>
    public Database()
    {
        // Resolves which configuration file the process should read. A resource flag parsed as a
        // bool decides whether the default file is kept. An unparsable or missing flag leaves
        // false, so the application's own file is looked for.
        bool bolUseDefaultConfig = false;
        if (TicketingServer.Properties.Resources.DefaultConfigUse != null)
        {
            if (!bool.TryParse(TicketingServer.Properties.Resources.DefaultConfigUse, out bolUseDefaultConfig))
            {
                bolUseDefaultConfig = false;      // デフォルト値に戻す
            }
        }

        string strOwnConfigPath = string.Empty;
        if (!bolUseDefaultConfig)
        {
            // Tries the primary config file name in the startup folder, then an alternate name. If
            // neither exists the path is cleared and the default configuration stays in effect.
            strOwnConfigPath = Application.StartupPath + "\\Mirenia.exe.config";
            if (!System.IO.File.Exists(strOwnConfigPath))
            {
                // 従来のファイル名も確認してみる
                strOwnConfigPath = Application.StartupPath + "\\MireniaT.exe.config";
                if (!System.IO.File.Exists(strOwnConfigPath))
                {
                    strOwnConfigPath = string.Empty;      // デフォルトに戻す
                }
            }
        }

        // ConfigurationManager reads the file named by the APP_CONFIG_FILE domain data, so this
        // redirect must be in place before settings are first read in the process.
        if (!bolUseDefaultConfig & strOwnConfigPath.Length > 0)
        {
            // 暫定対応 : Configファイル名を切り替えられるようにしておく
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", strOwnConfigPath);
        }

        this.mKind = DatabaseKind.None;

        // Every operation object is created up front, whatever kind is later chosen. Other methods
        // can therefore dereference mSql and both mMdb slots without null checks. The mdb array
        // always has exactly two slots, main and sub.
        this.mSql = new DatabaseOperateSql();
        this.mMdb = new DatabaseOperateJet[2];
        this.mMdb[(int)SpecIndexVal.Main] = new DatabaseOperateJet();
        this.mMdb[(int)SpecIndexVal.Sub] = new DatabaseOperateJet();

        // これらと使用先で差があるっぽいので、初期化時に修正
        this.mSql.Index = (int)SpecIndexVal.Main;
        // Each operation object is told which slot it occupies. The SQL object always takes the
        // main index.
        this.mMdb[(int)SpecIndexVal.Main].Index = (int)SpecIndexVal.Main;
        this.mMdb[(int)SpecIndexVal.Sub].Index = (int)SpecIndexVal.Sub;

    }

    /// <summary>デストラクタ</summary>
    ~Database()
    {
        // Drops the references to the operation objects. It does not dispose them; Dispose does
        // that.
        this.mSql = null;
        this.mMdb[(int)SpecIndexVal.Main] = null;
        this.mMdb[(int)SpecIndexVal.Sub] = null;
        this.mMdb = null;
    }

    #endregion

    #region ===== パブリック・メソッド 【処理結果： abstract関数 相当 】 =====

    /// <summary>接続を閉じる</summary>
    /// <param name="isMdb"></param>
    /// <exception cref="ExceptionDbConnect">データベースへの接続に失敗した場合にスローされる例外</exception>
    public void CloseConnection(bool isMdb = false)
    {
        // Closes using the kind currently held in mKind, which after a sub-server switch is
        // MdbJet.
        CloseConnection(mKind, isMdb);
    }

    /// <summary>接続を閉じる</summary>
    /// <param name="enmKind">データベースの種別</param>
    /// <param name="isMdb"></param>
    /// <exception cref="ExceptionDbConnect">データベースへの接続に失敗した場合にスローされる例外</exception>
    public void CloseConnection(DatabaseKind enmKind, bool isMdb = false)
    {
        // Typed as MessageDialogErrorException so both rethrown dialog exceptions and newly
        // wrapped ExceptionDbConnect instances fit the same variable. The throw happens after the
        // try, so every failure leaves this method as one of these two types.
        MessageDialogErrorException Ex = null;

        try
        {
            switch (enmKind)
            {
                case DatabaseKind.SqlServer:
                    // The SQL path always passes false; isMdb is forwarded only to the mdb
                    // objects.
                    this.mSql.CloseConnection(false);
                    break;
                case DatabaseKind.MdbJet:
                    this.mMdb[(int)SpecIndexVal.Main].CloseConnection(isMdb);
                    break;
                case DatabaseKind.MdbJetDouble:
                    // In the duplexed kind each copy is closed only when its alive bit is set, so
                    // a copy marked dead is left untouched.
                    if ((this.mOperateState & DatabaseOperateState.AliveMain) == DatabaseOperateState.AliveMain)
                    {
                        this.mMdb[(int)SpecIndexVal.Main].CloseConnection(isMdb);
                    }
                    if ((this.mOperateState & DatabaseOperateState.AliveSub) == DatabaseOperateState.AliveSub)
                    {
                        this.mMdb[(int)SpecIndexVal.Sub].CloseConnection(isMdb);
                    }
                    break;
            }
        }
        catch (MessageDialogErrorException ex)
        {
            // Exceptions already in the dialog hierarchy keep their own type and message.
            Ex = ex;
        }
        catch (Exception ex)
        {
            // Any other failure is wrapped so callers only need to catch the dialog exception
            // types.
            Ex = new ExceptionDbConnect(ex.Message, ex);
        }

        if (Ex != null)
        {
            throw Ex;
        }
    }

    /// <summary>データベース・テーブル名を結合したものを処理結果</summary>
    public string ConcatDatabaseName(string strTableName)
    {
        // Qualifies a table name through the active operation object. With no kind set, the name
        // is returned unchanged.
        switch (this.mKind)
        {
            case DatabaseKind.SqlServer:
                return this.mSql.ConcatDatabaseName(strTableName);
            case DatabaseKind.MdbJet:
                return this.mMdb[(int)SpecIndexVal.Main].ConcatDatabaseName(strTableName);
            case DatabaseKind.MdbJetDouble:
                // When the main copy is alive the main object is used; otherwise the sub copy is,
                // even if neither alive bit is set.
                if ((this.mOperateState & DatabaseOperateState.AliveMain) == DatabaseOperateState.AliveMain)
                {
                    return this.mMdb[(int)SpecIndexVal.Main].ConcatDatabaseName(strTableName);
                }
                else
                {
                    return this.mMdb[(int)SpecIndexVal.Sub].ConcatDatabaseName(strTableName);
                }
            default:
                return strTableName;
        }
    }

    /// <summary>データベースへの接続を作成</summary>
    /// <returns></returns>
    public void CreatConnection(int intMainSub = -1)
    {
        DatabaseKind enmKind;

        // The kind comes from the configuration, except after a sub-server switch, when
        // GetSettingDatabaseKind reports MdbJet.
        enmKind = GetSettingDatabaseKind();

        // An absent or unrecognised DbKind setting stops creation here, before any existing
        // connection is destroyed.
        if (enmKind == DatabaseKind.None)
        {
            throw new ExceptionDbConnect("使用するデータベースの種類が指定されていません。");
        }

        // mKind is set before delegating, so the overload below sees and may further change it.
        this.mKind = enmKind;
        CreatConnection(this.mKind, intMainSub);
    }

    /// <summary>データベースへの接続を作成</summary>
    /// <param name="intMainSub">該当箇所があればインデックスを入れる</param>
    /// <param name="enmKind">データベースの種別</param>
    /// <exception cref="ExceptionDbConnect">接続設定が格納されていない場合にスローされる例外</exception>
    /// <exception cref="ExceptionDbConnect">データベースへの接続を作成に失敗した場合にスローされる例外</exception>
    public void CreatConnection(DatabaseKind enmKind, int intMainSub = -1)
    {
        // Any earlier connection of this kind is torn down first. For SqlServer this also resets
        // mMainSub to DB_MAIN, so -1 below then means the main connection string.
        DestroyConnection(enmKind);

        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                bool switchMDB = false;
                // Only an explicit request for the sub index can divert to an mdb, and only when
                // the sub-server kind setting is MDB.
                if (intMainSub == (int)SpecIndexVal.Sub)
                {
                    switchMDB = GetSettingSubServerDbKind() == DatabaseKind.MdbJet;
                }
                // Switching puts the sub-server mdb into the main mdb slot and relabels the
                // instance as MdbJet on DB_SUB. It returns early, so no SQL connection is created
                // and mMainSub keeps DB_SUB. The string is fetched with DB_MDB_SUBSERVER before
                // mIsSubServerMDB is set, which still selects the sub-server key.
                if (switchMDB)
                {
                    this.mMainSub = DB_SUB;
                    this.mKind = DatabaseKind.MdbJet;
                    this.mMdb[(int)SpecIndexVal.Main].CreatConnection(GetConnectionStringMdb(DB_MDB_SUBSERVER));
                    this.mIsSubServerMDB = true;
                    return;
                }
                else
                {
                    // Example: intMainSub = DB_SUB with sub-server kind SQL reads "ConnectSqlSub"
                    // and records DB_SUB. With -1 the just-reset mMainSub (DB_MAIN) picks
                    // "ConnectSql" and mMainSub is left as is.
                    this.mSql.CreatConnection(GetConnectionStringSql(intMainSub));
                    if (intMainSub != -1)
                    {
                        this.mMainSub = intMainSub;
                    }
                }
                break;
            case DatabaseKind.MdbJet:
                this.mMdb[(int)SpecIndexVal.Main].CreatConnection(GetConnectionStringMdb(DB_MAIN));
                break;
            case DatabaseKind.MdbJetDouble:
                // Each copy gets a connection only if its alive bit is set in mOperateState at
                // this moment.
                if ((this.mOperateState & DatabaseOperateState.AliveMain) == DatabaseOperateState.AliveMain)
                {
                    this.mMdb[(int)SpecIndexVal.Main].CreatConnection(GetConnectionStringMdb(DB_MAIN));
                }
                if ((this.mOperateState & DatabaseOperateState.AliveSub) == DatabaseOperateState.AliveSub)
                {
                    this.mMdb[(int)SpecIndexVal.Sub].CreatConnection(GetConnectionStringMdb(DB_SUB));
                }
                break;
        }
    }

    /// <summary>データベースへの接続を作成</summary>
    /// <param name="enmKind">データベースの種別</param>
    /// <param name="strServer">データベース・サーバー名</param>
    /// <param name="intPort">ポート番号</param>
    /// <param name="strDataBase">データベース名</param>
    /// <param name="bolLoginWindows">Windows 認証ログインの可否</param>
    /// <param name="strUser">ユーザー名</param>
    /// <param name="strPassword">パスワード</param>
    /// <exception cref="ExceptionDbConnect">データベースへの接続を作成に失敗した場合にスローされる例外</exception>
    public void CreatConnectionSpecifiedSettings(DatabaseKind enmKind, string strServer, int intPort, string strDataBase, bool bolLoginWindows, string strUser, string strPassword)
    {
        // mKind is overwritten even for kinds other than SqlServer, for which no connection is
        // created after the destroy.
        this.mKind = enmKind;
        DestroyConnection(enmKind);

        if (enmKind == DatabaseKind.SqlServer)
        {
            // ポートを連携する
            if (intPort >= 0)
            {
                // SQL Server takes the port after a comma in the data source. For example, "SRV"
                // with 1433 becomes "SRV,1433". A negative port leaves the server name as given.
                strServer = strServer + "," + intPort.ToString();
            }

            // These settings are used directly and not written to the configuration;
            // SaveConnectionStringSql does that.
            this.mSql.CreatConnection(createSqlConnectionStringBuilder(strServer, strDataBase, bolLoginWindows, strUser, strPassword));
        }
    }

    /// <summary>データベースへの接続を削除</summary>
    /// <exception cref="ExceptionDbConnect">データベースへの接続を削除に失敗した場合にスローされる例外</exception>
    public void DestroyConnection()
    {
        DestroyConnection(this.mKind);
    }

    /// <summary>データベースへの接続を削除</summary>
    /// <exception cref="ExceptionDbConnect">データベースへの接続を削除に失敗した場合にスローされる例外</exception>
    public void DestroyConnection(DatabaseKind enmKind)
    {
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                // Returning to DB_MAIN means a later CreatConnection with -1 targets the main SQL
                // connection string.
                this.mMainSub = DB_MAIN;
                this.mSql.DestroyConnection();
                break;
            case DatabaseKind.MdbJet:
                this.mMdb[(int)SpecIndexVal.Main].DestroyConnection();
                // Destroying the sub-server mdb undoes the switch made in CreatConnection. Kind
                // returns to SqlServer on the main index and the flag is cleared, so kind and
                // connection-string lookups read the configuration normally again.
                if (mIsSubServerMDB)
                {
                    this.mMainSub = DB_MAIN;
                    this.mKind = DatabaseKind.SqlServer;
                    this.mIsSubServerMDB = false;
                }
                break;
            case DatabaseKind.MdbJetDouble:
                this.mMdb[(int)SpecIndexVal.Main].DestroyConnection();
                this.mMdb[(int)SpecIndexVal.Sub].DestroyConnection();
                break;
        }
    }

    /// <summary>リソースを解放</summary>
    public void Dispose()
    {
        // All three operation objects are disposed regardless of which kind was in use, and the
        // kind is reset so kind-dispatched calls fall to their default branches.
        this.mSql.Dispose();
        this.mMdb[(int)SpecIndexVal.Main].Dispose();
        this.mMdb[(int)SpecIndexVal.Sub].Dispose();
        this.mKind = DatabaseKind.None;
    }

    /// <summary>index(0 or 1)で指定された方のステータスが稼動中DBに設定されているならindexを返す。指定された方が稼動中DBでないならもう一方のindexを返す。</summary>
    /// <param name="intIndex">0(main) or 1(sub)</param>
    /// <returns>index</returns>
    /// <remarks>二重化の結果、main→sub →main と動かなくなるので出現するかっこ (dbStatusProxy({0}) == {0} ?{0} : ({1}-{0}))　は削除。</remarks>
    public int GetAliveIndex(int intIndex)
    {
        // Single-database kinds always answer the main index.
        switch (this.mKind)
        {
            case DatabaseKind.SqlServer:
                return (int)SpecIndexVal.Main;
            case DatabaseKind.MdbJet:
                return (int)SpecIndexVal.Main;
            case DatabaseKind.MdbJetDouble:
                // Compares the whole state value rather than testing bits. Only exactly AliveMain
                // or exactly AliveSub redirect; any other state, including Normal, returns the
                // caller's index unchanged.
                switch (this.mOperateState)
                {
                    case DatabaseOperateState.AliveMain:
                        return (int)SpecIndexVal.Main;
                    case DatabaseOperateState.AliveSub:
                        return (int)SpecIndexVal.Sub;
                    default:
                        return intIndex;
                }
            default:
                return (int)SpecIndexVal.Main;
        }
    }

    /// <summary>使用中のデータベースへの接続オブジェクトを取得</summary>
    /// <returns>データベースへの接続オブジェクト</returns>
    public DbConnection GetConnection()
    {
        return GetConnection(this.mKind, (int)SpecIndexVal.Main);
    }

    /// <summary>使用中のデータベースへの接続オブジェクトを取得</summary>
    /// <param name="intIndex">取得する接続の配列添え字</param>
    /// <returns>使用中のデータベースへの接続オブジェクト</returns>
    public DbConnection GetConnection(int intIndex)
    {
        return GetConnection(this.mKind, intIndex);
    }

    /// <summary>データベースへの接続オブジェクトを取得</summary>
    /// <param name="enmKind">あて先データべースの種別</param>
    /// <param name="intIndex">取得する接続の配列添え字</param>
    /// <returns>データベースへの接続オブジェクト</returns>
    public DbConnection GetConnection(DatabaseKind enmKind, int intIndex)
    {
        // SqlServer and MdbJet ignore intIndex and return their single connection.
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                return this.mSql.Connetion;
            case DatabaseKind.MdbJet:
                return this.mMdb[(int)SpecIndexVal.Main].Connetion;
            case DatabaseKind.MdbJetDouble:
                // Duplexed kind: the requested copy is returned if its alive bit is set, else the
                // other copy. Index Main with AliveSub only yields the sub connection.
                switch (intIndex)
                {
                    case (int)SpecIndexVal.Main:
                        if ((this.mOperateState & DatabaseOperateState.AliveMain) == DatabaseOperateState.AliveMain)
                        {
                            return this.mMdb[intIndex].Connetion;
                        }
                        else
                        {
                            return this.mMdb[(int)SpecIndexVal.Sub].Connetion;
                        }
                    case (int)SpecIndexVal.Sub:
                        if ((this.mOperateState & DatabaseOperateState.AliveSub) == DatabaseOperateState.AliveSub)
                        {
                            return this.mMdb[intIndex].Connetion;
                        }
                        else
                        {
                            return this.mMdb[(int)SpecIndexVal.Main].Connetion;
                        }
                }
                // An index that is neither Main nor Sub, or a kind of None, falls through to null.
                break;
        }
        return null;
    }

    /// <summary>使用中のデータベースへの接続文字列構築クラスのインスタンスを取得 (Jet *.mdb の場合)</summary>
    /// <param name="intIndex">取得する接続の配列添え字</param>
    /// <param name="pSetting"></param>
    /// <returns>使用中のデータベースへの接続文字列構築クラスのインスタンス (Jet *.mdb の場合)</returns>
    public OleDbConnectionStringBuilder GetConnectionStringMdb(int intIndex, bool pSetting = false)
    {
        // 接続先のDBを選択
        String mdbKey = KEY_CONNECT_JET;
        // Example of key selection: DB_SUB gives "ConnectMdbSub"; DB_MAIN gives "ConnectMdb";
        // DB_MDB_SUBSERVER gives "ConnectSubserverMdb".
        if (intIndex == DB_SUB)
        {
            mdbKey += KEY_CONNECT_ADD_SUB;
        }
        // After a sub-server switch, a main-index request is redirected to the sub-server key.
        // Passing pSetting = true bypasses that redirect, reading the stored main setting instead.
        if (intIndex == DB_MDB_SUBSERVER || (!pSetting && mIsSubServerMDB && intIndex == DB_MAIN))
        {
            mdbKey = KEY_CONNECT_SUBSERVER_JET;
        }

        // A missing key yields null rather than an exception, handled below.
        ConnectionStringSettings cssConstringSetting = ConfigurationManager.ConnectionStrings[mdbKey]; // App.config から接続パスを取得

        if (cssConstringSetting != null)
        {
            // 端末のパスへ変更
            if (this.MainMdbHddPath != "" && intIndex != (int)SpecIndexVal.Sub && !pSetting)
            {
                return new OleDbConnectionStringBuilder(cssConstringSetting.ConnectionString)
                {
                    DataSource = this.MainMdbHddPath       // App.config から接続パスを取得
                };
            }
            else
            {
                return new OleDbConnectionStringBuilder(cssConstringSetting.ConnectionString);      // App.config から接続パスを取得
            }
        }
        else
        {
            // No stored setting gives an empty builder, so callers get a builder with no data
            // source instead of an exception.
            return new OleDbConnectionStringBuilder();
        }
    }

    /// <summary>使用中のデータベースへの接続文字列構築クラスのインスタンスを取得 (SQL Server の場合)</summary>
    /// <param name="intMainSub">必要なあれば</param>
    /// <returns>使用中のデータベースへの接続文字列構築クラスのインスタンス (SQL Server の場合)</returns>
    public SqlConnectionStringBuilder GetConnectionStringSql(int intMainSub = -1)
    {
        // -1 means use the index currently recorded in mMainSub.
        if (intMainSub == -1)
        {
            intMainSub = this.mMainSub;
        }

        // 接続先のDBを選択
        String sqlKey = KEY_CONNECT_SQL;
        // DB_SUB reads "ConnectSqlSub"; any other value, including DB_MDB_SUBSERVER, reads
        // "ConnectSql".
        if (intMainSub == DB_SUB)
        {
            sqlKey += KEY_CONNECT_ADD_SUB;
        }

        ConnectionStringSettings cssConstringSetting = ConfigurationManager.ConnectionStrings[sqlKey]; // App.config から接続パスを取得

        if (cssConstringSetting != null)
        {
            return new SqlConnectionStringBuilder(cssConstringSetting.ConnectionString);        // App.config から接続パスを取得
        }
        else
        {
            // A missing key yields an empty builder instead of an exception.
            return new SqlConnectionStringBuilder();
        }
    }

    /// <summary>使用中のデータベースへの接続のデータ アダプタを取得</summary>
    /// <param name="strSql">実行するSQL文</param>
    /// <returns>接続のデータアダプタ (SQL Server もしくは Jet *.mdb の場合)</returns>
    public DbDataAdapter[] GetDataAdapter(string strSql)
    {
        return GetDataAdapter(this.mKind, strSql);
    }

    /// <summary>使用中のデータベースへの接続のデータ アダプタを取得</summary>
    /// <param name="enmKind">データベースの種別</param>
    /// <param name="strSql">実行するSQL文</param>
    /// <returns>接続のデータアダプタ (SQL Server もしくは Jet *.mdb の場合)</returns>
    public DbDataAdapter[] GetDataAdapter(DatabaseKind enmKind, string strSql)
    {
        // The returned array has one element for single-database kinds and for a duplexed state
        // with exactly one alive copy. It has two only in other duplexed states. Kind None returns
        // null.
        DbDataAdapter[] darAdapter = null;

        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                darAdapter = new DbDataAdapter[1];
                darAdapter[(int)SpecIndexVal.Main] = this.mSql.GetDataAdapter(strSql);
                break;
            case DatabaseKind.MdbJet:
                darAdapter = new DbDataAdapter[1];
                darAdapter[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].GetDataAdapter(strSql);
                break;
            // With exactly one alive copy, its adapter is placed at the Main slot, so element 0
            // always holds the adapter to use.
            case DatabaseKind.MdbJetDouble:
                switch (this.mOperateState)
                {
                    case DatabaseOperateState.AliveMain:
                        darAdapter = new DbDataAdapter[1];
                        darAdapter[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].GetDataAdapter(strSql);
                        break;
                    case DatabaseOperateState.AliveSub:
                        darAdapter = new DbDataAdapter[1];
                        darAdapter[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Sub].GetDataAdapter(strSql);
                        break;
                    // Any state that is not exactly one alive copy builds adapters for both
                    // copies, Main then Sub, so callers can apply the same statement to each.
                    default:
                        darAdapter = new DbDataAdapter[2];
                        darAdapter[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].GetDataAdapter(strSql);
                        darAdapter[(int)SpecIndexVal.Sub] = this.mMdb[(int)SpecIndexVal.Sub].GetDataAdapter(strSql);
                        break;
                }
                break;
        }
        return darAdapter;
    }

    /// <summary>使用中のデータベースへの接続 コマンドからデータ アダプタを取得</summary>
    /// <param name="cmdCommand">データアダプタに使用するコマンドオブジェクト</param>
    /// <returns>接続のデータアダプタ (SQL Server もしくは Jet *.mdb の場合)</returns>
    public DbDataAdapter[] GetDataAdapter(DbCommand cmdCommand)
    {
        return GetDataAdapter(this.mKind, cmdCommand);
    }

    /// <summary>使用中のデータベースへの接続 コマンドからデータ アダプタを取得</summary>
    /// <param name="enmKind">データベースの種別</param>
    /// <param name="cmdCommand">データアダプタに使用するコマンドオブジェクト</param>
    /// <returns>接続のデータアダプタ (SQL Server もしくは Jet *.mdb の場合)</returns>
    public DbDataAdapter[] GetDataAdapter(DatabaseKind enmKind, DbCommand cmdCommand)
    {
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                // The exact runtime type must match. A subclass of SqlCommand or OleDbCommand is
                // rejected as well. Kind None skips the check.
                if (cmdCommand.GetType() != typeof(SqlCommand))
                {
                    throw new ExceptionDbSelect("指定された種別とコマンドの型が一致しません。" + "(" + DatabaseKind.SqlServer.ToString() + ")");
                }
                break;
            case DatabaseKind.MdbJet:
            case DatabaseKind.MdbJetDouble:
                if (cmdCommand.GetType() != typeof(OleDbCommand))
                {
                    throw new ExceptionDbSelect("指定された種別とコマンドの型が一致しません。" + "(Jet *.mdb)");
                }
                break;
        }
        // Adapter construction follows the same one-or-two element layout as the string overload.
        DbDataAdapter[] darAdapter = null;

        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                darAdapter = new DbDataAdapter[1];
                darAdapter[(int)SpecIndexVal.Main] = this.mSql.GetDataAdapter(cmdCommand);
                break;
            case DatabaseKind.MdbJet:
                darAdapter = new DbDataAdapter[1];
                darAdapter[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].GetDataAdapter(cmdCommand);
                break;
            case DatabaseKind.MdbJetDouble:
                switch (this.mOperateState)
                {
                    case DatabaseOperateState.AliveMain:
                        darAdapter = new DbDataAdapter[1];
                        darAdapter[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].GetDataAdapter(cmdCommand);
                        break;
                    case DatabaseOperateState.AliveSub:
                        darAdapter = new DbDataAdapter[1];
                        darAdapter[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Sub].GetDataAdapter(cmdCommand);
                        break;
                    default:
                        darAdapter = new DbDataAdapter[2];
                        darAdapter[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].GetDataAdapter(cmdCommand);
                        darAdapter[(int)SpecIndexVal.Sub] = this.mMdb[(int)SpecIndexVal.Sub].GetDataAdapter(cmdCommand);
                        break;
                }
                break;
        }
        return darAdapter;
    }

    /// <summary>使用中のデータベースへの接続のデータ コマンドを取得</summary>
    public DbCommand[] GetDataCommand()
    {
        return GetDataCommand(this.mKind);
    }

    /// <summary>使用中のデータベースへの接続のデータ コマンドを取得</summary>
    /// <param name="enmKind">データベースの種別</param>
    public DbCommand[] GetDataCommand(DatabaseKind enmKind)
    {
        // Commands are created from each operation object's connection, so a connection must
        // already exist for every copy included. The array layout matches GetDataAdapter.
        DbCommand[] cmdCommand = null;

        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                cmdCommand = new DbCommand[1];
                cmdCommand[(int)SpecIndexVal.Main] = this.mSql.Connetion.CreateCommand();
                break;
            case DatabaseKind.MdbJet:
                cmdCommand = new DbCommand[1];
                cmdCommand[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].Connetion.CreateCommand();
                break;
            case DatabaseKind.MdbJetDouble:
                switch (this.mOperateState)
                {
                    case DatabaseOperateState.AliveMain:
                        cmdCommand = new DbCommand[1];
                        cmdCommand[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].Connetion.CreateCommand();
                        break;
                    case DatabaseOperateState.AliveSub:
                        cmdCommand = new DbCommand[1];
                        cmdCommand[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Sub].Connetion.CreateCommand();
                        break;
                    default:
                        cmdCommand = new DbCommand[2];
                        cmdCommand[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].Connetion.CreateCommand();
                        cmdCommand[(int)SpecIndexVal.Sub] = this.mMdb[(int)SpecIndexVal.Sub].Connetion.CreateCommand();
                        break;
                }
                break;
        }
        return cmdCommand;
    }

    /// <summary>使用中のデータベースへの接続のデータ テーブルを取得</summary>
    /// <returns>データには接続で実行した結果</returns>
    /// <exception cref="ExceptionDbSelect">検索に失敗が発生した場合にスローされる例外</exception>
    public DataTable GetDataTable(string strSql)
    {
        return GetDataTable(this.mKind, strSql);
    }

    /// <summary>使用中のデータベースへの接続のデータ テーブルを取得</summary>
    /// <param name="enmKind">データベースの種別</param>
    /// <returns>データには接続で実行した結果</returns>
    /// <exception cref="ExceptionDbSelect">検索に失敗が発生した場合にスローされる例外</exception>
    public DataTable GetDataTable(DatabaseKind enmKind, string strSql)
    {
        // Reads come from one copy only, even in the duplexed kind. Writes built from the adapter,
        // command and transaction arrays can reach both copies.
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                return this.mSql.GetDataTable(strSql);
            case DatabaseKind.MdbJet:
                return this.mMdb[(int)SpecIndexVal.Main].GetDataTable(strSql);
            case DatabaseKind.MdbJetDouble:
                // Main is read whenever its alive bit is set; otherwise the sub copy is read.
                if ((this.mOperateState & DatabaseOperateState.AliveMain) == DatabaseOperateState.AliveMain)
                {
                    return this.mMdb[(int)SpecIndexVal.Main].GetDataTable(strSql);
                }
                else
                {
                    return this.mMdb[(int)SpecIndexVal.Sub].GetDataTable(strSql);
                }
            default:
                // Kind None returns null instead of throwing.
                return null;
        }
    }

    /// <summary>使用中のデータベースへの接続 コマンドからデータ テーブルを取得</summary>
    /// <param name="cmdCommand">データテーブルに使用するコマンドオブジェクト</param>
    /// <returns>データには接続で実行した結果</returns>
    /// <exception cref="ExceptionDbSelect">検索に失敗が発生した場合にスローされる例外</exception>
    public DataTable GetDataTable(DbCommand cmdCommand)
    {
        return GetDataTable(this.mKind, cmdCommand);
    }

    /// <summary>使用中のデータベースへの接続 コマンドからデータ テーブルを取得</summary>
    /// <param name="enmKind">データベースの種別</param>
    /// <param name="cmdCommand">データテーブルに使用するコマンドオブジェクト</param>
    /// <returns>データには接続で実行した結果</returns>
    /// <exception cref="ExceptionDbSelect">検索に失敗が発生した場合にスローされる例外</exception>
    public DataTable GetDataTable(DatabaseKind enmKind, DbCommand cmdCommand)
    {
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                // The same exact-type check as GetDataAdapter, raised as ExceptionDbSelect before
                // any query runs.
                if (cmdCommand.GetType() != typeof(SqlCommand))
                {
                    throw new ExceptionDbSelect("指定された種別とコマンドの型が一致しません。" + "(" + DatabaseKind.SqlServer.ToString() + ")");
                }
                break;
            case DatabaseKind.MdbJet:
            case DatabaseKind.MdbJetDouble:
                if (cmdCommand.GetType() != typeof(OleDbCommand))
                {
                    throw new ExceptionDbSelect("指定された種別とコマンドの型が一致しません。" + "(Jet *.mdb)");
                }
                break;
        }
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                return this.mSql.GetDataTable(cmdCommand);
            case DatabaseKind.MdbJet:
                return this.mMdb[(int)SpecIndexVal.Main].GetDataTable(cmdCommand);
            case DatabaseKind.MdbJetDouble:
                if ((this.mOperateState & DatabaseOperateState.AliveMain) == DatabaseOperateState.AliveMain)
                {
                    return this.mMdb[(int)SpecIndexVal.Main].GetDataTable(cmdCommand);
                }
                else
                {
                    return this.mMdb[(int)SpecIndexVal.Sub].GetDataTable(cmdCommand);
                }
            default:
                return null;
        }
    }

    /// <summary>使用中のデータベースへの接続のデータ トランザクションを取得</summary>
    /// <param name="enmLevel">分離レベル</param>
    public DbTransaction[] GetDataTransaction(IsolationLevel enmLevel)
    {
        return GetDataTransaction(this.mKind, enmLevel);
    }

    /// <summary>使用中のデータベースへの接続のデータ トランザクションを取得</summary>
    /// <param name="enmKind">データベースの種別</param>
    /// <param name="enmLevel">分離レベル</param>
    public DbTransaction[] GetDataTransaction(DatabaseKind enmKind, IsolationLevel enmLevel)
    {
        // The array layout matches GetDataAdapter, so transaction element n belongs to the
        // connection behind adapter or command element n.
        DbTransaction[] tsnTransaction = null;
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                tsnTransaction = new DbTransaction[1];
                // The transaction is opened at the fixed level for each kind, SQL_ISOLATIONLEVEL
                // or JET_ISOLATIONLEVEL; the enmLevel argument is not read.
                tsnTransaction[(int)SpecIndexVal.Main] = this.mSql.GetDataTransaction(SQL_ISOLATIONLEVEL);
                break;
            case DatabaseKind.MdbJet:
                tsnTransaction = new DbTransaction[1];
                tsnTransaction[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].GetDataTransaction(JET_ISOLATIONLEVEL);
                break;
            case DatabaseKind.MdbJetDouble:
                switch (this.mOperateState)
                {
                    case DatabaseOperateState.AliveMain:
                        tsnTransaction = new DbTransaction[1];
                        tsnTransaction[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].GetDataTransaction(JET_ISOLATIONLEVEL);
                        break;
                    case DatabaseOperateState.AliveSub:
                        tsnTransaction = new DbTransaction[1];
                        tsnTransaction[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Sub].GetDataTransaction(JET_ISOLATIONLEVEL);
                        break;
                    default:
                        tsnTransaction = new DbTransaction[2];
                        tsnTransaction[(int)SpecIndexVal.Main] = this.mMdb[(int)SpecIndexVal.Main].GetDataTransaction(JET_ISOLATIONLEVEL);
                        tsnTransaction[(int)SpecIndexVal.Sub] = this.mMdb[(int)SpecIndexVal.Sub].GetDataTransaction(JET_ISOLATIONLEVEL);
                        break;
                }
                break;
        }
        return tsnTransaction;
    }

    /// <summary>接続用の設定からパスワードを取得</summary>
    /// <param name="bldBuilder">接続用の設定</param>
    /// <returns>パスワード</returns>
    /// <exception cref="ExceptionCommon">接続設定は、Jetのものでないときにスローされる例外</exception>
    internal string GetMdbPassword(OleDbConnectionStringBuilder bldBuilder)
    {
        // Delegates to a static helper on the Jet operation class; no instance state is involved.
        return DatabaseOperateJet.GetPassword(bldBuilder);
    }

    /// <summary>列のスキーマ名を取得</summary>
    /// <param name="strTableName">
    /// <para>確認する列のあるテーブル名</para>
    /// </param>
    /// <returns>
    /// <para>列のスキーマ名</para>
    /// <para>取得できないときには、string.Empty を戻します</para>
    /// </returns>
    /// <exception cref="ExceptionDbConnect">使用できないデータベース種別が指定されたときにスローされる例外</exception>
    /// <exception cref="ExceptionDbConnect">テーブル名に無効な値が指定されたときにスローされる例外</exception>
    /// <exception cref="ExceptionDbConnect">接続が作成されていないデータベース種別が指定されたときにスローされる例外</exception>
    /// <exception cref="ExceptionDbConnect">データベースの情報取得中にエラーが発生した場合にスローされる例外</exception>
    public string GetSchemaName(string strTableName)
    {
        // The kind comes from the configuration lookup rather than mKind. The two agree except
        // when a caller set mKind directly.
        DatabaseKind enmKind = this.GetSettingDatabaseKind();
        String[] strTableNames = new string[] { strTableName };

        String[] strSchemaNames = this.GetSchemaName(enmKind, strTableNames);
        // On success the shared helper always fills one entry per name, so element 0 is the schema
        // for the single table, or an empty string when it was not found.
        if (strSchemaNames == null)
        {
            return String.Empty;
        }
        else
        {
            return strSchemaNames[0];
        }
    }

    /// <summary>列のスキーマ名を取得</summary>
    /// <param name="strTableNames">
    /// <para>確認するテーブル名の一次元配列</para>
    /// <para>戻り値と対応した値が要素に格納されて戻ります</para>
    /// </param>
    /// <returns>
    /// <para>列のスキーマ名の一次元配列</para>
    /// <para>取得できないときには、要素に string.Empty が格納された配列になります</para>
    /// </returns>
    /// <exception cref="ExceptionDbConnect">使用できないデータベース種別が指定されたときにスローされる例外</exception>
    /// <exception cref="ExceptionDbConnect">テーブル名に無効な値が指定されたときにスローされる例外</exception>
    /// <exception cref="ExceptionDbConnect">接続が作成されていないデータベース種別が指定されたときにスローされる例外</exception>
    /// <exception cref="ExceptionDbConnect">データベースの情報取得中にエラーが発生した場合にスローされる例外</exception>
    public string[] GetSchemaName(string[] strTableNames)
    {
        DatabaseKind enmKind = this.GetSettingDatabaseKind();
        return this.GetSchemaName(enmKind, strTableNames);
    }

    /// <summary>テーブルのスキーマ名を取得</summary>
    /// <param name="enmKind">確認するデータベースの種別</param>
    /// <param name="strTableNames">
    /// <para>確認するテーブル名の一次元配列</para>
    /// <para>戻り値と対応した値が要素に格納されて戻ります</para>
    /// </param>
    /// <returns>
    /// <para>テーブルのスキーマ名の一次元配列</para>
    /// <para>取得できないときには、要素に string.Empty が格納された配列になります</para>
    /// </returns>
    /// <exception cref="ExceptionDbConnect">使用できないデータベース種別が指定されたときにスローされる例外</exception>
    /// <exception cref="ExceptionDbConnect">テーブル名に無効な値が指定されたときにスローされる例外</exception>
    /// <exception cref="ExceptionDbConnect">接続が作成されていないデータベース種別が指定されたときにスローされる例外</exception>
    /// <exception cref="ExceptionDbConnect">データベースの情報取得中にエラーが発生した場合にスローされる例外</exception>
    public string[] GetSchemaName(DatabaseKind enmKind, string[] strTableNames)
    {
        string[] strSchemaNames = null;
        bool[] bolHasTables;
        // Errors come back as a value instead of being thrown inside the helper, so its connection
        // clean-up always runs before this method throws.
        MessageDialogErrorException Ex = this.getDatabaseTableSchema(enmKind, strTableNames, out strSchemaNames, out bolHasTables);
        if (Ex != null)
        {
            throw Ex;
        }

        return strSchemaNames;
    }

    /// <summary>サーバーの現在日時を取得するSQL文を取得</summary>
    public string GetServerDateSql()
    {
        return this.GetServerDateSql(this.mKind);
    }

    /// <summary>サーバーの現在日時を取得するSQL文を取得</summary>
    /// <param name="enmKind">データベースの種別</param>
    public string GetServerDateSql(DatabaseKind enmKind)
    {
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                // Evaluated by the server, so the value is the server's date.
                return "(" + SQL_SERVER_DATE + ")";  // SQL Server における短い日付の型にキャスト
            case DatabaseKind.MdbJet:
            case DatabaseKind.MdbJetDouble:
                // Jet has no shared server clock here, so the literal is built from this machine's
                // current date when the SQL text is generated.
                return "(#" + System.DateTime.Now.ToString("yyyy/MM/dd") + "#)";     // 日付リテラルの書式は yyyy/mm/dd
        }
        return String.Empty;
    }

    /// <summary>サーバーの現在時刻を取得するSQL文を取得</summary>
    public string GetServerNowSql()
    {
        return GetServerNowSql(mKind);
    }

    /// <summary>サーバーの現在時刻を取得するSQL文を取得</summary>
    /// <param name="enmKind">データベースの種別</param>
    public string GetServerNowSql(DatabaseKind enmKind)
    {
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                return "(" + SQL_SERVER_NOW + ")";
            case DatabaseKind.MdbJet:
            case DatabaseKind.MdbJetDouble:
                return "(#" + System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "#)";
        }
        return String.Empty;
    }

    /// <summary>
    /// データベースの設定を行っているならデータベースの種別を取得
    /// </summary>
    /// <param name="pSetting">メインサーバー設定ならfalse.DB設定を取る場合はtrue</param>
    /// <returns>設定されているならデータベースの種別、設定されていないなら DatabaseKind.None</returns>
    public DatabaseKind GetSettingDatabaseKind(bool pSetting = false)
    {
        // After a sub-server switch the instance reports MdbJet regardless of the stored kind.
        // pSetting = true returns the stored value instead.
        if (!pSetting && mIsSubServerMDB)
        {
            return DatabaseKind.MdbJet;
        }

        string strDbKind = ConfigurationManager.AppSettings[KEY_DB_KIND];
        if (strDbKind != null)
        {
            // Matching is case-insensitive: "sql", "Mdb" or "mdb_double" are accepted. Any other
            // text, or a missing key, gives None.
            switch (strDbKind.ToUpper())
            {
                case VALUE_KIND_SQL:
                    return DatabaseKind.SqlServer;
                case VALUE_KIND_JET:
                    return DatabaseKind.MdbJet;
                case VALUE_KIND_JET_DOUBLE:
                    return DatabaseKind.MdbJetDouble;
            }
        }

        return DatabaseKind.None;
    }

    /// <summary>DATE型を指定するSQL値を取得</summary>
    /// <param name="datDate">日付に対応した構造体 DateTime のインスタンス</param>
    /// <returns>
    /// <para>DATE型を指定する任意のデータべース種別向け SQL 値</para>
    /// <para>日付に対応した構造体のインスタンスが必ず格納される必要があるので、無効な値のうち Nothing は指定してはならない</para>
    /// <para>無効な値の場合は、「NULL」を戻す</para>
    /// </returns>
    public string GetSqlDateTimeValue(DateTime datDate)
    {
        // Only the two Jet kinds get Jet literals. SqlServer and None both fall to the SQL Server
        // form, so it also works before a kind is set.
        switch (this.Kind)
        {
            case DatabaseKind.MdbJet:
            case DatabaseKind.MdbJetDouble:
                return this.GetSqlDateTimeValue(datDate, false);
            default:        // 既存コードの場合は、サーバー種別を指定せずに呼び出したい事情がある
                return this.GetSqlDateTimeValue(datDate, true);
        }
    }

    /// <summary>
    /// <para>DATE型を指定するSQL値を取得</para>
    /// <para>※サーバー種別を指定できるようにしたもの </para>
    /// </summary>
    /// <param name="datDate">日付に対応した構造体 DateTime のインスタンス</param>
    /// <param name="isSqlServer">
    /// <para>DBMS が SQLServerならtrue、Jetならfalse</para>
    /// <para>※文字列リテラルかどうかの違い </para>
    /// </param>
    /// <returns>
    /// <para>DATE型を指定するJet *.mdb向け SQL 値</para>
    /// <para>日付に対応した構造体のインスタンスが必ず格納される必要があるので、無効な値のうち Nothing は指定してはならない</para>
    /// <para>無効な値の場合は、「NULL」を戻す</para>
    /// </returns>
    public string GetSqlDateTimeValue(DateTime datDate, bool isSqlServer)
    {
        // DateTime.MinValue stands for "no value" and becomes the SQL keyword NULL, without
        // quotes.
        if (datDate == System.DateTime.MinValue)
        {
            return "NULL";
        }

        if (isSqlServer)
        {
            // The SQL Server form is a quoted string including milliseconds, left for the server
            // to convert.
            return "'" + datDate.ToString("yyyy/MM/dd HH:mm:ss.fff") + "'";
        }
        else
        {
            // The Jet form is a #-delimited date literal and drops milliseconds.
            return "#" + datDate.ToString("yyyy/MM/dd HH:mm:ss") + "#";
        }
    }

    /// <summary>DATE型を指定するSQL値を取得</summary>
    /// <param name="datDate">時刻に対応した構造体のインスタンス (シリアル値と呼ばれる日付と時刻)</param>
    /// <returns>
    /// <para>DATE型を指定する任意のデータべース種別向け SQL 値</para>
    /// <para>無効な値の場合は、「NULL」を戻す</para>
    /// </returns>
    public string GetSqlTimeValue(DateTime datDate)
    {
        return this.GetSqlTimeValue(datDate, false);
    }

    /// <summary>
    /// <para>DATE型を指定するSQL値を取得</para>
    /// <para>※日付部分も対応できるように機能拡張</para>
    /// </summary>
    /// <param name="datDate">時刻に対応した構造体のインスタンス (シリアル値と呼ばれる日付と時刻)</param>
    /// <param name="isOnlyTime">
    /// <para>指定時刻の時間のみを使用する場合は true。以外は false</para>
    /// <para>※時刻のみの場合は、日付部分を0に擬装する </para>
    /// </param>
    /// <returns>
    /// <para>DATE型を指定する任意のデータべース種別向け SQL 値</para>
    /// <para>無効な値の場合は、「NULL」を戻す</para>
    /// </returns>
    public string GetSqlTimeValue(DateTime datDate, bool isOnlyTime)
    {
        // MinValue becomes NULL, as in GetSqlDateTimeValue.
        if (datDate == System.DateTime.MinValue)
        {
            return "NULL";
        }

        string strDate;
        // With isOnlyTime, only the time of day is emitted, so the database supplies its own zero
        // date part.
        if (isOnlyTime)
        {
            strDate = datDate.ToString("HH:mm:ss");             // 時刻のみの場合は、日付部分を0に擬装する
        }
        else
        {
            strDate = datDate.ToString("yyyy/MM/dd HH:mm:ss");
        }

        // Delimiters follow the current Kind: # for either Jet kind, single quotes for everything
        // else including None.
        switch (this.Kind)
        {
            case DatabaseKind.MdbJet:
            case DatabaseKind.MdbJetDouble:
                return "#" + strDate + "#";
            default:
                return "'" + strDate + "'";
        }
    }

    /// <summary>指定した日付を SQL 文向けの日付リテラルを書式化して取得</summary>
    /// <param name="datDate">日付に対応した構造体のインスタンス</param>
    public string GetSqlDayValue(DateTime datDate)
    {
        return this.GetSqlDayValue(datDate, true);
    }

    /// <summary>指定した日付を SQL 文向けの日付リテラルを書式化して取得</summary>
    /// <param name="datDate">日付に対応した構造体のインスタンス (シリアル値と呼ばれる日付と時刻)</param>
    /// <param name="bolMinValueNull">
    /// <para>datDate が DateTime.MinValue の場合に、戻り値を「NULL」にする場合は true。そうでなければ false</para>
    /// <para>通常は既定値の true にして、NULL値が許容されない項目には false を指定します</para>
    /// </param>
    /// <returns>
    /// <para>DATE型を指定する任意のデータべース種別向け SQL 値</para>
    /// <para>なお、「NULL」を戻した場合には、厳密な意味で日付リテラルではない</para>
    /// </returns>
    public string GetSqlDayValue(DateTime datDate, bool bolMinValueNull)
    {
        // MinValue maps to NULL only when bolMinValueNull is true. With false it is formatted like
        // any other date, for columns that reject NULL.
        if (datDate == System.DateTime.MinValue & bolMinValueNull)
        {
            return "NULL";
        }

        // The time of day is discarded; only year, month and day are written.
        string strDate = datDate.ToString("yyyy/MM/dd");

        switch (this.Kind)
        {
            case DatabaseKind.MdbJet:
            case DatabaseKind.MdbJetDouble:
                return "#" + strDate + "#";
            default:
                return "'" + strDate + "'";
        }
    }

    /// <summary>指定列の文字を大文字化した式単位を取得</summary>
    /// <param name="strItem">大文字化する式単位を示す : 例( "TBL.列名" または "列名" のような列名の指定、または数値/文字列リテラル)</param>
    /// <returns>指定列の文字を大文字化した式単位</returns>
    public string GetUpperSql(string strItem)
    {
        return this.GetUpperSql(strItem, this.mKind);
    }

    /// <summary>指定列の文字を大文字化した式単位を取得</summary>
    /// <param name="strItem">大文字化する式単位を示す : 例( "TBL.列名" または "列名" のような列名の指定、または数値/文字列リテラル)</param>
    /// <param name="enmKind">データベースの種別</param>
    /// <returns>指定列の文字を大文字化した式単位</returns>
    public string GetUpperSql(string strItem, DatabaseKind enmKind)
    {
        // Jet uses StrConv with conversion mode 1 in place of Upper. Kind None yields an empty
        // string, not an expression.
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                return "(Upper(" + strItem + "))";
            case DatabaseKind.MdbJet:
            case DatabaseKind.MdbJetDouble:
                // The item is inserted as raw SQL text, so column names and literals must already
                // be in valid SQL form.
                return "(StrConv(" + strItem + ",1))";
        }
        return String.Empty;
    }

    /// <summary>SQL文に入れるSWITCHまたはCOALESCE文(左から順に、最初に見つけたNULLでない項目に置き換わる)を生成。</summary>
    /// <returns></returns>
    /// <param name="enmKind"></param>
    /// <param name="cols">Nullだった場合に置き換わる項目。既存DB上の項目名または数値等だが、パラメータ(@XXX)等は展開されない。</param>
    /// <remarks></remarks>
    public string QueryCoalesce(DatabaseKind enmKind, params string[] cols)
    {
        // Every column is inserted as raw SQL text. Kind None is treated like SQL Server.
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                return "COALESCE(" + string.Join(", ", cols) + ")";
            case DatabaseKind.MdbJet:
            case DatabaseKind.MdbJetDouble:
                // Builds a Jet Switch of condition/value pairs. Every column except the last is
                // taken only when it is neither NULL nor an empty string, and the last is the
                // unconditional fallback.
                string f = "Switch(";
                // NN is the index of the last column, so the loop covers all but the last. At
                // least one column is required, because cols[NN] is read below.
                int NN = cols.Length - 1;
                for (int n = 0; n <= NN - 1; n++)
                {
                    // 既存コードで "" を入力している箇所が多いため "" も追加しておく
                    f += "Not IsNull(" + cols[n] + ") And " + cols[n] + " <> '', " + cols[n] + ", ";
                }

                // Example: cols {"A","B","0"} gives "Switch(Not IsNull(A) And A <> '', A, Not
                // IsNull(B) And B <> '', B, 1 = 1, 0)". In this Jet form an empty-string A falls
                // through to B; the SQL Server COALESCE skips only NULL.
                f += "1 = 1, " + cols[NN] + ")";
                return f;
            default:
                return "COALESCE(" + string.Join(", ", cols) + ")";
        }
    }

    /// <summary>SQL文に入れるSWITCHまたはCOALESCE。接続情報を使用済みのインスタンスから取得する場合はこちら。</summary>
    /// <returns></returns>
    /// <remarks></remarks>
    public string QueryCoalesce(params string[] cols)
    {
        return QueryCoalesce(Kind, cols);
    }

    /// <summary>
    /// SQl文に条件文CASE WHEN THENを入れる
    /// (左から順に、最初に見つけたTrueに置き換わる)を生成
    /// </summary>
    /// <param name="cond_value">
    /// 条件文、置き換わる値。
    /// SQLServerとAccessの一字一句を合わせるわけではないので注意が必要。
    /// </param>
    public string QueryCaseWhen(params string[] cond_value)
    {
        // Arguments are read as condition, value pairs, and an odd trailing argument is the
        // default. Kinds other than SqlServer and the Jet kinds return an empty string.
        string listSql = "";
        switch (mKind)
        {
            // SQLServer用のSQL文を作成
            case DatabaseKind.SqlServer:
                 // Example: {"a=1","X","a=2","Y","Z"} gives "(CASE WHEN (a=1) THEN (X) WHEN (a=2)
                 // THEN (Y) ELSE (Z) END)".
                 listSql = "(CASE ";
                // 引数を条件文と置き換わる値で繰り返し文を作成する
                for (int i = 0; i <= cond_value.Length - 2; i += 2)
                {
                    listSql = listSql + "WHEN (" + cond_value[i] + ") THEN (" + cond_value[i + 1] + ") ";
                }
                // 引数が奇数だった場合は最後の1つを例外処理としてELSE文を作成する
                if (cond_value.Length % 2 == 1)
                {
                    // With an odd count the last argument becomes the ELSE value. A single
                    // argument gives "(CASE ELSE (Z) END)".
                    listSql = listSql + "ELSE (" + cond_value.Last() + ") ";
                }
                listSql += "END)";
                break;
            // Access用のSQL文を作成
            case DatabaseKind.MdbJet:
            case DatabaseKind.MdbJetDouble:
                // Jet has no CASE expression, so pairs are emitted into Switch, whose first true
                // condition wins.
                listSql = "Switch(";
                for (int i = 0; i <= cond_value.Length - 2; i += 2)
                {
                    // A separator is written only between pairs, never before the first.
                    if (i > 0)
                    {
                        listSql += ", ";
                    }
                    listSql = listSql + "(" + cond_value[i] + "), (" + cond_value[i+1] + ")";
                }
                if (cond_value.Length % 2 == 1)
                {
                    // 引数が偶数だったら、次に出てくる「⇒」で ", " にしているため、末項に「, 」は付帯させない
                    // 引数が奇数で、セット数が1個以上の場合は「, 」を付帯する
                    if (cond_value.Length > 1) 
                    {
                        listSql += ", ";
                    }
                    // 常に (1=1), ( 末尾データ ) を使用する。
                    listSql = listSql + "(1=1), (" + cond_value.Last() + ")";
                }
                // Example: {"a=1","X","Z"} gives "Switch((a=1), (X), (1=1), (Z))", and {"Z"} gives
                // "Switch((1=1), (Z))" because (1=1) is always true.
                listSql += ")";
                break;
        }
        return listSql;
    }

    /// <summary>指定列が存在するかどうかを確認</summary>
    /// <param name="strTableName">確認する列を持つテーブル名</param>
    /// <param name="strColName">確認する列名</param>
    /// <returns>
    /// <para>指定列が存在すれば True、存在しなければ Flase、確認中にエラーが発生した場合は False を戻す</para>
    /// <para>なお、以下の条件で確認できなかった場合は例外がスローされる</para>
    /// <para>1. 使用できないデータベース種別が指定されたときにスローされる例外</para>
    /// <para>2. テーブル名に無効な値が指定されたときにスローされる例外</para>
    /// <para>3. 接続が作成されていないデータベース種別が指定されたときにスローされる例外</para>
    /// <para>4. データベースの情報取得中にエラーが発生した場合にスローされる例外</para>
    /// </returns>
    /// <exception cref="ExceptionCommon">列名またはテーブル名が無効な値の場合にスローされる例外</exception>
    public bool HasColumn(string strTableName, string strColName)
    {
        // The kind comes from the configuration lookup, then a one-element array is checked.
        DatabaseKind enmKind = this.GetSettingDatabaseKind();

        bool[] bolResult = this.HasColumn(enmKind, strTableName, new string[] { strColName });
        if (bolResult == null)
        {
            return false;
        }
        else
        {
            return bolResult[0];
        }
    }

    /// <summary>指定列が存在するかどうかを確認</summary>
    /// <param name="strTableName">確認する列を持つテーブル名</param>
    /// <param name="strColNames">
    /// <para>確認する列名の一次元配列</para>
    /// <para>戻り値と対応した値が要素に格納されて戻ります</para>
    /// </param>
    /// <returns>
    /// <para>指定列が存在すれば True、存在しなければ Flase、確認中にエラーが発生した場合は False を戻す一次元配列</para>
    /// <para>なお、以下の条件で確認できなかった場合は例外がスローされる</para>
    /// <para>1. 使用できないデータベース種別が指定されたときにスローされる例外</para>
    /// <para>2. テーブル名に無効な値が指定されたときにスローされる例外</para>
    /// <para>3. 接続が作成されていないデータベース種別が指定されたときにスローされる例外</para>
    /// <para>4. データベースの情報取得中にエラーが発生した場合にスローされる例外</para>
    /// </returns>
    /// <exception cref="ExceptionCommon">列名またはテーブル名が無効な値の場合にスローされる例外</exception>
    public bool[] HasColumn(string strTableName, string[] strColNames)
    {
        DatabaseKind enmKind = this.GetSettingDatabaseKind();
        return this.HasColumn(enmKind, strTableName, strColNames);
    }

    /// <summary>指定列が存在するかどうかを確認</summary>
    /// <param name="enmKind">確認するデータベースの種別</param>
    /// <param name="strTableName">確認する列を持つテーブル名</param>
    /// <param name="strColNames">
    /// <para>確認する列名の一次元配列</para>
    /// <para>戻り値と対応した値が要素に格納されて戻ります</para>
    /// </param>
    /// <returns>
    /// <para>指定列が存在すれば True、存在しなければ Flase、確認中にエラーが発生した場合は False を戻す一次元配列</para>
    /// <para>なお、以下の条件で確認できなかった場合は例外がスローされる</para>
    /// <para>1. 使用できないデータベース種別が指定されたときにスローされる例外</para>
    /// <para>2. テーブル名に無効な値が指定されたときにスローされる例外</para>
    /// <para>3. 接続が作成されていないデータベース種別が指定されたときにスローされる例外</para>
    /// <para>4. データベースの情報取得中にエラーが発生した場合にスローされる例外</para>
    /// </returns>
    /// <exception cref="ExceptionCommon">列名またはテーブル名が無効な値の場合にスローされる例外</exception>
    public bool[] HasColumn(DatabaseKind enmKind, string strTableName, string[] strColNames)
    {
        // 引数チェック
        if (strColNames == null)
        {
            throw new ExceptionCommon("列名の指定が無効です。");
        }
        if (strColNames.Length < 1)
        {
            throw new ExceptionCommon("列名が指定されていません。");
        }
        if (String.IsNullOrEmpty(strTableName))
        {
            throw new ExceptionCommon("テーブル名が指定されていません。");
        }

        // 変数宣言
        bool[] bolReturns;            // 結果

        // 初期化
        bolReturns = new bool[strColNames.Length];

        // テーブルの列情報の取得
        MessageDialogErrorException Ex = null;
        String strSql = null;
        DataTable dtbTable = null;
        try
        {
            // TOP 1 keeps the probe small; only the column structure of the result is used, not
            // its rows. The table name is inserted as raw SQL text.
            strSql = "SELECT TOP 1 * FROM " + strTableName + ";";
            dtbTable = this.GetDataTable(enmKind, strSql);

            for (int intIndex = 0; intIndex <= strColNames.Length - 1; intIndex++)
            {
                // DataColumnCollection returns null for an unknown name, so each entry is true
                // only when the result set contains that column.
                bolReturns[intIndex] = dtbTable.Columns[strColNames[intIndex]] != null;     // Sub 値が Nothing なら False が格納される
            }
        }
        catch (MessageDialogErrorException ex)
        {
            // A query failure in the dialog hierarchy is kept as thrown. Anything else is wrapped
            // with the SQL text so the failing statement is visible.
            Ex = ex;        // 例外保存
        }
        catch (Exception ex)
        {
            // スキーマの取得に失敗の場合はエラーとしてスローする
            Ex = new ExceptionDbSelect("列の確認中にエラーが発生しました。", ex, strSql);
        }
        finally
        {
            if (dtbTable != null)
            {
                dtbTable.Dispose();
                dtbTable = null;
            }
        }

        // 再スロー
        if (Ex != null)
        {
            // On error the partly filled array is dropped and only the exception leaves the
            // method.
            bolReturns = null;         // 設定済みの値を戻り値にしない
            throw Ex;
        }

        return bolReturns;
    }

    /// <summary>指定されたテーブルが存在するかどうかを確認</summary>
    /// <param name="strTableName">存在有無を確認するテーブル名</param>
    /// <returns>引数で指定されたテーブルが存在するならTrue、存在しないならFalse</returns>
    public bool HasTable(string strTableName)
    {
        // Only table existence is read here; the schema names from the shared helper are
        // discarded.
        DatabaseKind enmKind = this.GetSettingDatabaseKind();

        bool[] bolResult = this.HasTable(enmKind, new string[] { strTableName });
        if (bolResult == null)
        {
            return false;
        }
        else
        {
            return bolResult[0];
        }
    }

    /// <summary>指定されたテーブルが存在するかどうかを確認</summary>
    /// <param name="strTableNames">
    /// <para>確認するテーブル名の一次元配列</para>
    /// <para>戻り値と対応した値が要素に格納されて戻ります</para>
    /// </param>
    /// <returns>
    /// <para>指定されたテーブルが存在すれば True、存在しなければ Flase、確認中にエラーが発生した場合は False を戻す一次元配列</para>
    /// <para>なお、以下の条件で確認できなかった場合は例外がスローされる</para>
    /// <para>1. 使用できないデータベース種別が指定されたときにスローされる例外</para>
    /// <para>2. テーブル名に無効な値が指定されたときにスローされる例外</para>
    /// <para>3. 接続が作成されていないデータベース種別が指定されたときにスローされる例外</para>
    /// <para>4. データベースの情報取得中にエラーが発生した場合にスローされる例外</para>
    /// </returns>
    public bool[] HasTable(string[] strTableNames)
    {
        DatabaseKind enmKind = this.GetSettingDatabaseKind();
        return this.HasTable(enmKind, strTableNames);
    }

    /// <summary>指定されたテーブルが存在するかどうかを確認</summary>
    /// <param name="enmKind">確認するデータベースの種別</param>
    /// <param name="strTableNames">
    /// <para>確認するテーブル名の一次元配列</para>
    /// <para>戻り値と対応した値が要素に格納されて戻ります</para>
    /// </param>
    /// <returns>
    /// <para>指定されたテーブルが存在すれば True、存在しなければ Flase、確認中にエラーが発生した場合は False を戻す一次元配列</para>
    /// <para>なお、以下の条件で確認できなかった場合は例外がスローされる</para>
    /// <para>1. 使用できないデータベース種別が指定されたときにスローされる例外</para>
    /// <para>2. テーブル名に無効な値が指定されたときにスローされる例外</para>
    /// <para>3. 接続が作成されていないデータベース種別が指定されたときにスローされる例外</para>
    /// <para>4. データベースの情報取得中にエラーが発生した場合にスローされる例外</para>
    /// </returns>
    public bool[] HasTable(DatabaseKind enmKind, string[] strTableNames)
    {
        string[] strSchemaNames;
        bool[] bolResults;
        // Errors come back as a value, as in GetSchemaName, and are thrown after the helper has
        // closed any connection it opened.
        MessageDialogErrorException Ex = this.getDatabaseTableSchema(enmKind, strTableNames, out strSchemaNames, out bolResults);
        if (Ex != null)
        {
            throw Ex;
        }

        return bolResults;
    }

    /// <summary>データベースへの接続が作成されているかどうかを確認</summary>
    /// <returns>データベースへの接続が作成されているかどうか</returns>
    public bool IsCreated()
    {
        // Checks the kind from the configuration lookup, not mKind.
        DatabaseKind enmKind = this.GetSettingDatabaseKind();
        return this.IsCreated(enmKind);
    }

    /// <summary>データベースへの接続が作成されているかどうかを確認</summary>
    /// <param name="enmKind">データベースの種別</param>
    /// <returns>データベースへの接続が作成されているかどうか</returns>
    public bool IsCreated(DatabaseKind enmKind)
    {
        // Only tests whether connection objects exist, not whether they are open; IsOpened checks
        // the state.
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                return this.mSql.Connetion != null;
            case DatabaseKind.MdbJet:
                return this.mMdb[(int)SpecIndexVal.Main].Connetion != null;
            case DatabaseKind.MdbJetDouble:
                // Exact state comparison: Normal needs both copies, and AliveMain or AliveSub need
                // just that copy. Any other state value returns false.
                switch (this.mOperateState)
                {
                    case DatabaseOperateState.Normal:
                        return this.mMdb[(int)SpecIndexVal.Main].Connetion != null & this.mMdb[(int)SpecIndexVal.Sub].Connetion != null;
                    case DatabaseOperateState.AliveMain:
                        return this.mMdb[(int)SpecIndexVal.Main].Connetion != null;
                    case DatabaseOperateState.AliveSub:
                        return this.mMdb[(int)SpecIndexVal.Sub].Connetion != null;
                }
                break;
        }
        return false;
    }

    /// <summary>接続が開いているかどうかを確認</summary>
    /// <returns>接続が開いているかどうか</returns>
    public bool IsOpened()
    {
        return this.IsOpened(this.mKind);
    }

    /// <summary>接続が開いているかどうかを確認</summary>
    /// <param name="enmKind">データベースの種別</param>
    /// <returns>接続が開いているかどうか</returns>
    public bool IsOpened(DatabaseKind enmKind)
    {
        // Uses mKind through the parameterless overload. A missing connection falls through to
        // false.
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                if (this.mSql.Connetion != null)
                {
                    // ConnectionState.Closed is zero, so any other state, including Connecting or
                    // Broken, counts as open.
                    return this.mSql.Connetion.State > 0;
                }
                break;
            case DatabaseKind.MdbJet:
                if (this.mMdb[(int)SpecIndexVal.Main].Connetion != null)
                {
                    return this.mMdb[(int)SpecIndexVal.Main].Connetion.State > 0;
                }
                break;
            case DatabaseKind.MdbJetDouble:
                switch (this.mOperateState)
                {
                    case DatabaseOperateState.Normal:
                        if (this.mMdb[(int)SpecIndexVal.Main].Connetion != null & this.mMdb[(int)SpecIndexVal.Sub].Connetion != null)
                        {
                            return this.mMdb[(int)SpecIndexVal.Main].Connetion.State > 0 & this.mMdb[(int)SpecIndexVal.Sub].Connetion.State > 0;
                        }
                        break;
                    case DatabaseOperateState.AliveMain:
                        if (this.mMdb[(int)SpecIndexVal.Main].Connetion != null)
                        {
                            return this.mMdb[(int)SpecIndexVal.Main].Connetion.State > 0;
                        }
                        break;
                    case DatabaseOperateState.AliveSub:
                        if (this.mMdb[(int)SpecIndexVal.Sub].Connetion != null)
                        {
                            return this.mMdb[(int)SpecIndexVal.Sub].Connetion.State > 0;
                        }
                        break;
                }
                break;
        }
        return false;
    }

    /// <summary>データベースの設定を行っているかどうか</summary>
    public bool IsSetting()
    {
        // Only checks that DbKind is present and non-empty; an unrecognised value still counts as
        // set, while GetSettingDatabaseKind would return None for it.
        string strDbKind = ConfigurationManager.AppSettings[KEY_DB_KIND];
        return strDbKind != null && strDbKind.Length > 0;
    }

    /// <summary>SQLが実行できるか</summary>
    public bool IsTable(string strTable)
    {
        // For Sundateテーブル等、そのままの名称でSQLが実行できない場合の対策

        string strSql = "SELECT COUNT(*) FROM " + strTable;
        // Any failure, whatever its cause, gives false: missing table, unusable name or no
        // connection.
        bool bolResult = false;
        try
        {
            // Runs against mKind. The result table is discarded; only whether the query ran
            // matters.
            this.GetDataTable(strSql);
            bolResult = true;
        }
        catch
        {
        }
        return bolResult;
    }

    //for テーブルから実行できないSQLのテーブル名にしたるvew名取得
    public string FromViewToSQL(string strTable)
    {

        // Only the one table name in the switch maps to a derived-table FROM clause, selecting
        // rows of another table filtered by ID. Every other name returns an empty string, meaning
        // no substitute.
        string strFrom = "";

        switch (strTable)
        {
            case "速報集計時刻当日マスタ":
                
                strFrom = "(SELECT * FROM 汎用マスタ WHERE ([ID]='TIM20')) As a";
                break;
            default:
                strFrom = "";
                break;
        }
        return strFrom;

    }
    /// <summary>接続を開く</summary>
    public void OpenConnection(bool isMdb = false)
    {
        // Opens using mKind, the same kind CloseConnection uses.
        OpenConnection(this.mKind, isMdb);
    }

    /// <summary>接続を開く</summary>
    /// <param name="enmKind">データベースの種別</param>
    /// <param name="isMdb"></param>
    /// <exception cref="ExceptionDbConnect">データベースへの接続を作成に失敗した場合にスローされる例外</exception>
    public void OpenConnection(DatabaseKind enmKind, bool isMdb = false)
    {
        MessageDialogErrorException Ex = null;

        try
        {
            // As in CloseConnection, SQL always passes false and the duplexed kind opens only
            // copies whose alive bit is set.
            switch (enmKind)
            {
                case DatabaseKind.SqlServer:
                    this.mSql.OpenConnection(false);
                    break;
                case DatabaseKind.MdbJet:
                    this.mMdb[(int)SpecIndexVal.Main].OpenConnection(isMdb);
                    break;
                case DatabaseKind.MdbJetDouble:
                    if ((this.mOperateState & DatabaseOperateState.AliveMain) == DatabaseOperateState.AliveMain)
                    {
                        this.mMdb[(int)SpecIndexVal.Main].OpenConnection(isMdb);
                    }
                    if ((this.mOperateState & DatabaseOperateState.AliveSub) == DatabaseOperateState.AliveSub)
                    {
                        this.mMdb[(int)SpecIndexVal.Sub].OpenConnection(isMdb);
                    }
                    break;
                // An unsupported kind is not thrown here but stored, so it leaves through the same
                // single throw below.
                default:
                    Ex = new ExceptionDbConnect("使用できないデータベース種別が指定されています。");
                    break;
            }
        }
        catch (MessageDialogErrorException ex)
        {
            Ex = ex;
        }
        catch (Exception ex)
        {
            Ex = new ExceptionDbConnect(ex.Message, ex);
        }

        if (Ex != null)
        {
            throw Ex;
        }
    }

    /// <summary>データベースへの接続に使用する文字列 (Jet *.mdb の場合) を App.config へ保存</summary>
    /// <param name="strDataSourcePath">データベース・ファイルのフルパス</param>
    /// <param name="strDbPassword">データベースの暗号化パスワード</param>
    /// <returns>なし</returns>
    /// <exception cref="ExceptionDbConnect">接続文字列の構築に失敗したときにスローされる例外</exception>
    public void SaveConnectionStringMdb(int intIndex, string strDataSourcePath, string strDbPassword)
    {
        // 変数宣言
        OleDbConnectionStringBuilder bldBuilder;

        // 初期化
        bldBuilder = this.createMdbConnectionStringBuilder(strDataSourcePath, strDbPassword);

        // App.config へ保存
        Configuration cnfAppConfig = null;       // アプリケーション設定

        // Configuration open failures are wrapped in ExceptionCommon. Errors from the save itself
        // propagate unwrapped.
        try
        {
            cnfAppConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }
        catch (Exception ex)
        {
            throw new ExceptionCommon(ex.Message, ex);
        }

        // Key mapping matches GetConnectionStringMdb, without its sub-server redirect: DB_SUB
        // gives the sub key and DB_MDB_SUBSERVER the sub-server key.
        String mdbKey = KEY_CONNECT_JET;
        if (intIndex == DB_SUB)
        {
            mdbKey += KEY_CONNECT_ADD_SUB;
        }
        if (intIndex == DB_MDB_SUBSERVER)
        {
            mdbKey = KEY_CONNECT_SUBSERVER_JET;
        }

        // Removing first makes the following Add a replacement. Removing a missing key is
        // harmless, so the first save works too.
        cnfAppConfig.ConnectionStrings.ConnectionStrings.Remove(mdbKey);

        ConnectionStringSettings cssConstringSetting = new ConnectionStringSettings();       // 接続文字列設定
        cssConstringSetting.Name = mdbKey;               // キー名
        cssConstringSetting.ProviderName = "System.Data.OleDb";   // プロバイダ名
        cssConstringSetting.ConnectionString = bldBuilder.ConnectionString;      // 接続文字列

        cnfAppConfig.ConnectionStrings.ConnectionStrings.Add(cssConstringSetting);

        // Modified mode writes only changed sections. The refresh drops the cached section so the
        // next ConnectionStrings read sees the new value in this process.
        cnfAppConfig.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection("connectionStrings");
    }

    /// <summary>データベースへの接続に使用する文字列 (SQL Server の場合) を App.config へ保存</summary>
    /// <param name="strServer">データベース・サーバー名</param>
    /// <param name="strDataBase">データベース名</param>
    /// <param name="bolLoginWindows">Windows 認証ログインの可否</param>
    /// <param name="strUser">ユーザー名</param>
    /// <param name="strPassword">パスワード</param>
    /// <returns>なし</returns>
    /// <exception cref="ExceptionDbConnect">接続文字列の構築に失敗したときにスローされる例外</exception>
    public void SaveConnectionStringSql(string strServer, string strDataBase, bool bolLoginWindows, string strUser, string strPassword, int intMainSub = (int)SpecIndexVal.Main)
    {
        // 変数宣言
        SqlConnectionStringBuilder bldBuilder;

        // 初期化
        String sqlKey = KEY_CONNECT_SQL;
        // Only DB_SUB selects the sub key; every other value writes the main SQL key.
        if (intMainSub == DB_SUB)
        {
            sqlKey += KEY_CONNECT_ADD_SUB;
        }

        // The same builder as CreatConnectionSpecifiedSettings, with PersistSecurityInfo off and
        // pooling on, but the server name is taken as given with no port appended.
        bldBuilder = this.createSqlConnectionStringBuilder(strServer, strDataBase, bolLoginWindows, strUser, strPassword);

        // App.config へ保存
        Configuration cnfAppConfig = null;       // アプリケーション設定

        try
        {
            cnfAppConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }
        catch (Exception ex)
        {
            throw new ExceptionCommon(ex.Message, ex);
        }

        // Remove then Add replaces any existing entry for this key.
        cnfAppConfig.ConnectionStrings.ConnectionStrings.Remove(sqlKey);

        ConnectionStringSettings cssConstringSetting = new ConnectionStringSettings();       // 接続文字列設定
        cssConstringSetting.Name = sqlKey;               // キー名
        cssConstringSetting.ProviderName = "System.Data.SqlClient";     // プロバイダ名
        cssConstringSetting.ConnectionString = bldBuilder.ConnectionString;      // 接続文字列

        cnfAppConfig.ConnectionStrings.ConnectionStrings.Add(cssConstringSetting);

        cnfAppConfig.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection("connectionStrings");
    }

    /// <summary>データベースの設定を行う</summary>
    /// <param name="enmKind">データベースの種別</param>
    /// <exception cref="ExceptionDbConnect">使用できないデータベース種別が指定されたときにスローされる例外</exception>
    /// <exception cref="ExceptionDbConnect">接続設定の保存に失敗したときにスローされる例外</exception>
    public void SaveSettingDatabaseKind(DatabaseKind enmKind)
    {
        // Maps the kind to the same text GetSettingDatabaseKind parses back. None stays null and
        // is rejected below.
        string strDbKind = null;

        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                strDbKind = VALUE_KIND_SQL;
                break;
            case DatabaseKind.MdbJet:
                strDbKind = VALUE_KIND_JET;
                break;
            case DatabaseKind.MdbJetDouble:
                strDbKind = VALUE_KIND_JET_DOUBLE;
                break;
        }

        // Rejected before the configuration is opened, so nothing is written for None.
        if (strDbKind == null)
        {
            throw new ExceptionCommon("使用できないデータベース種別が指定されています。");
        }

        // App.config へ保存
        Configuration cnfAppConfig = null;       // アプリケーション設定

        try
        {
            cnfAppConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }
        catch (Exception ex)
        {
            throw new ExceptionCommon(ex.Message, ex);
        }

        // Replaces the entry; the refresh below makes it visible to later AppSettings reads.
        cnfAppConfig.AppSettings.Settings.Remove(KEY_DB_KIND);
        cnfAppConfig.AppSettings.Settings.Add(KEY_DB_KIND, strDbKind);

        cnfAppConfig.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection("appSettings");
    }

    /// <summary>
    /// Stores "USE" when enabled and an empty string otherwise; GetSettingUseSubServer treats
    /// anything but "USE" (any case) as off.
    /// </summary>
    public void SaveSettingUseSubServer(bool pUse)
    {
        SaveAppSettings(KEY_USE_SUBSERVER, pUse ? VALUE_USE_SUBSERVER : "");
    }

    /// <summary>
    /// Stored as given; GetSettingSubConnectingShowing returns it, or an empty string when missing.
    /// </summary>
    public void SaveSettingSubConnectingShowing(string pShowing)
    {
        SaveAppSettings(KEY_SUB_CONNECTING_SHOWING, pShowing);
    }


    public void SaveSettingSwitchingSubPWD(string pPWD)
    {
        SaveAppSettings(KEY_SWITCHING_SUB_PWD, pPWD);
    }

    public void SaveSettingMainMdbSavePath(string pPath)
    {
        SaveAppSettings(KEY_MAIN_MDB_SAVE_PATH, pPath);
    }

    /// <summary>
    /// Only SQL and MDB are valid sub-server kinds; any other kind passes a null value to
    /// SaveAppSettings.
    /// </summary>
    public void SaveSettingSubServerDbKind(DatabaseKind pSubServerDbKind)
    {
        string strDbKind = null;
        switch (pSubServerDbKind)
        {
            case DatabaseKind.SqlServer:
                strDbKind = VALUE_KIND_SQL;
                break;
            case DatabaseKind.MdbJet:
                strDbKind = VALUE_KIND_JET;
                break;
        }
        SaveAppSettings(KEY_SUBSERVER_DB_KIND, strDbKind);
    }

    /// <summary>サブサーバーの使用設定取得</summary>
    public bool GetSettingUseSubServer()
    {
        // A missing key becomes an empty string, so absence reads as disabled.
        return (ConfigurationManager.AppSettings[KEY_USE_SUBSERVER] ?? "").ToUpper() == VALUE_USE_SUBSERVER;
    }

    /// <summary>サブサーバー接続中の表示場所 取得</summary>
    public string GetSettingSubConnectingShowing()
    {
        return ConfigurationManager.AppSettings[KEY_SUB_CONNECTING_SHOWING] ?? "";
    }

    /// <summary>サブサーバーへのメインMDBアクセス用パスワード取得</summary>
    public string GetSettingSwitchingSubPWD()
    {
        return ConfigurationManager.AppSettings[KEY_SWITCHING_SUB_PWD] ?? "";
    }

    /// <summary>
    /// Derives a host name from the main SQL connection string's data source for the reachability
    /// check in IsDisconnected.
    /// </summary>
    public string GetSettingServerName()
    {
        string strServer = "";
        string strData = GetConnectionStringSql(DB_MAIN).DataSource;
        // Leading backslashes are trimmed, then everything from the first remaining backslash is
        // cut. For example, "SRV\INST" gives "SRV". A port suffix such as "SRV,1433" has no
        // backslash and is kept whole.
        strData = strData.TrimStart(new char[] { '\\' });
        int intIndex = strData.IndexOf(@"\");

        if (intIndex < 0)
        { strServer = strData; }
        else
        { strServer = strData.Substring(0, intIndex); }

        return strServer;
    }

    public string GetSettingMainMdbSavePath()
    {
        return ConfigurationManager.AppSettings[KEY_MAIN_MDB_SAVE_PATH] ?? "";
    }

    /// <summary>
    /// Case-insensitive like GetSettingDatabaseKind, but only SQL and MDB are recognised; anything
    /// else, or a missing key, gives None.
    /// </summary>
    public DatabaseKind GetSettingSubServerDbKind()
    {
        string strDbKind = ConfigurationManager.AppSettings[KEY_SUBSERVER_DB_KIND];
        DatabaseKind result = DatabaseKind.None;
        if (strDbKind != null)
        {
            switch (strDbKind.ToUpper())
            {
                case VALUE_KIND_SQL:
                    result = DatabaseKind.SqlServer;
                    break;
                case VALUE_KIND_JET:
                    result = DatabaseKind.MdbJet;
                    break;
            }
        }
        return result;
    }

    /// <summary>ホストにpingが届くかどうか</summary>
    /// <param name="pHost"></param>
    /// <returns>送信成功ならtrue</returns>
    public bool Ping(string pHost, ref Exception pEx)
    {
        // Sends one echo with a 3000 ms timeout. Failures do not throw to the caller; the
        // exception is handed back through pEx and the result stays false.
        bool result = false;
        Ping ping = new Ping();
        PingReply reply = null;
        try
        {
            // Any reply status other than Success, such as a timeout, yields false without an
            // exception.
            reply = ping.Send(pHost, 3000);
            if (reply.Status == IPStatus.Success)
            {
                result = true;
            }
        }
        catch (Exception ex)
        {
            // pEx is only assigned on failure, so a caller's earlier value stays when the send
            // succeeds.
            pEx = ex;
        }

        // Repeats the success test after the try; result is already true in that case, so the
        // outcome is unchanged.
        if (reply != null && reply.Status == IPStatus.Success)
        {
            result = true;
        }

        // The Ping object is disposed on every path, since the catch swallows exceptions.
        ping.Dispose();
        ping = null;

        return result;
    }


    /// <summary>切断エラーならtrue</summary>
    /// <param name="pException"></param>
    /// <returns></returns>
    public bool IsDisconnected(Exception pException)
    {
        // Decides whether an error means the main SQL server is lost. It only applies while on SQL
        // Server main with the sub-server option enabled; otherwise it returns false.
        bool result = false;
        if (this.Kind == DatabaseKind.SqlServer && MainSub == DB_MAIN && GetSettingUseSubServer() && pException != null)
        {
            // The innermost exception is examined, so a SqlException wrapped by the dialog
            // exception types is still recognised. The type is compared by simple name only.
            Exception baseEx = pException.GetBaseException();
            if (baseEx.GetType().Name == "SqlException")
            {
                string msg = baseEx.Message;
                // A message containing the transport-level error text counts as disconnected at
                // once.
                if (msg.Contains("トランスポート レベルのエラー"))
                {
                    result = true;
                }
                else if (msg.Contains("タイムアウトに達しました"))
                {
                    // A timeout alone is not enough: the server host from the main connection
                    // string is pinged, and only an unreachable host counts as disconnected.
                    Exception exPing = null;
                    if (!Ping(GetSettingServerName(), ref exPing))
                    {
                        result = true;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>SaveAppSettings</summary>
    public void SaveAppSettings(string pKey, string pValue)
    {
        // App.config へ保存
        Configuration cnfAppConfig = null;       // アプリケーション設定

        // Shared by the sub-server setting savers. Open failures are wrapped in ExceptionCommon,
        // while save errors propagate unwrapped.
        try
        {
            cnfAppConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }
        catch (Exception ex)
        {
            throw new ExceptionCommon(ex.Message, ex);
        }

        // Remove then Add replaces any existing value rather than adding a second value under the
        // same key.
        cnfAppConfig.AppSettings.Settings.Remove(pKey);
        cnfAppConfig.AppSettings.Settings.Add(pKey, pValue);

        // The refresh makes the new value visible to later ConfigurationManager.AppSettings reads
        // in this process.
        cnfAppConfig.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection("appSettings");
    }

    /// <summary>pValueにAppSettings[pKey]の値を格納。取得できなかった場合はfalseを返す。</summary>
    /// <param name="pKey"></param>
    /// <param name="pValue"></param>
    /// <returns></returns>
    public bool GetAppSettings(string pKey, ref string pValue)
    {
        try
        {
            // A missing key sets pValue to null and still returns true; false only comes from an
            // exception while reading.
            pValue = ConfigurationManager.AppSettings[pKey];
        }
        catch
        {
            pValue = "";
            return false;
        }
        return true;
    }
    #endregion

    #region ===== プライベート・メソッド =====

    /// <summary>接続用の設定(SQL Server の場合)の格納クラスの初期化処理</summary>
    /// <param name="strServer">データベース・サーバー名</param>
    /// <param name="strDataBase">データベース名</param>
    /// <param name="bolLoginWindows">Windows 認証ログインの可否</param>
    /// <param name="strUser">ユーザー名</param>
    /// <param name="strPassword">パスワード</param>
    /// <returns>接続用の設定格納クラスのインスタンス</returns>
    private SqlConnectionStringBuilder createSqlConnectionStringBuilder(string strServer, string strDataBase, bool bolLoginWindows, string strUser, string strPassword)
    {
        // PersistSecurityInfo off keeps the password out of the connection string read back after
        // opening. Pooling on lets repeated create/open cycles reuse physical connections. User
        // and password are set even when Windows authentication is chosen.
        return new SqlConnectionStringBuilder()
        {
            DataSource = strServer,                 // Server
            InitialCatalog = strDataBase,           // Database
            IntegratedSecurity = bolLoginWindows,   // Trusted_Connectior
            UserID = strUser,                       // UID
            Password = strPassword,                 // PWD
            PersistSecurityInfo = false,            // Persist Security Info= For Security
            Pooling = true                          // Pooling=［true | false]
        };
    }

    /// <summary>接続用の設定(Jet *.mdb の場合)の格納クラスの初期化処理</summary>
    /// <param name="strDataSourcePath">データベース・ファイルのフルパス</param>
    /// <param name="strDbPassword">データベースの暗号化パスワード</param>
    /// <returns>接続用の設定格納クラスのインスタンス</returns>
    private OleDbConnectionStringBuilder createMdbConnectionStringBuilder(string strDataSourcePath, string strDbPassword)
    {
        // The data source is the full path to the .mdb file.
        OleDbConnectionStringBuilder blder = new OleDbConnectionStringBuilder()
        {
            DataSource = strDataSourcePath           // Data Source
        };

        // The database password entry is only added when a password is given, so unprotected files
        // get no password key.
        if (!String.IsNullOrEmpty(strDbPassword))
        {
            blder.Add("Jet OLEDB:Database Password", strDbPassword);
        }

        // The provider is fixed to Jet 4.0 OLE DB regardless of the input.
        blder.Provider = "Microsoft.Jet.OLEDB.4.0";
        blder.PersistSecurityInfo = false; // Jet Provider= Jet OLEDB:Database Password= Persist Security Info
        return blder;
    }

    /// <summary>テーブルのスキーマ情報を取得</summary>
    /// <param name="enmKind">確認するデータベースの種別</param>
    /// <param name="strTableNames">確認するテーブル名の一次元配列 : 戻り値とインデックス順序対応した値が要素に格納される</param>
    /// <param name="strSchemaNames">テーブルのスキーマ名の一次元配列 : 戻り値とインデックス順序対応した値が要素に格納される</param>
    /// <param name="bolHasTables">テーブルが存在するかどうかの戻り値の一次元配列 : 値とインデックス順序対応した値が要素に格納される</param>
    /// <returns>なし</returns>
    /// <remarks>初期処理で配列の要素数を再確保しなおすので、strTableNames以下の配列は要素数が不正でも強制的に再確保される</remarks>
    private MessageDialogErrorException getDatabaseTableSchema(DatabaseKind enmKind, string[] strTableNames, out string[] strSchemaNames, out bool[] bolHasTables)
    {
        // The out arrays are null until validation passes. Callers throw whenever an error is
        // returned, so they never see partial arrays.
        strSchemaNames = null;
        bolHasTables = null;

        // 引数チェック
        if (enmKind != DatabaseKind.SqlServer & enmKind != DatabaseKind.MdbJet & enmKind != DatabaseKind.MdbJetDouble)
        {
            // Validation failures are returned, not thrown, so the caller decides when to throw.
            return new ExceptionDbConnect("使用できないデータベース種別が指定されています。");
        }
        if (strTableNames == null)
        {
            return new ExceptionDbConnect("確認対象のテーブル名に無効な値が設定されています。");
        }
        if (strTableNames.Length < 1)
        {
            return new ExceptionDbConnect("確認対象のテーブル名が指定されていません。");
        }

        // Requires the connection object to exist but not to be open; opening is handled below.
        if (!this.IsCreated(enmKind))
        {
            return new ExceptionDbConnect("接続が作成されていません。");
        }

        // 変数宣言
        DbConnection cnnConnection = null;        // 使用するデータベースの接続 : IOleDbConnection で rowset にキャストできる場合は rowset が使用できる

        // The connection is chosen the same way as GetDataTable: the duplexed kind uses main when
        // its alive bit is set, otherwise sub.
        switch (enmKind)
        {
            case DatabaseKind.SqlServer:
                cnnConnection = this.mSql.Connetion;
                break;
            case DatabaseKind.MdbJet:
                cnnConnection = this.mMdb[(int)SpecIndexVal.Main].Connetion;
                break;
            case DatabaseKind.MdbJetDouble:
                if ((this.mOperateState & DatabaseOperateState.AliveMain) == DatabaseOperateState.AliveMain)
                {
                    cnnConnection = this.mMdb[(int)SpecIndexVal.Main].Connetion;
                }
                else
                {
                    cnnConnection = this.mMdb[(int)SpecIndexVal.Sub].Connetion;
                }
                break;
        }

        // 初期化
        strSchemaNames = new string[strTableNames.Length];
        // Every table starts as not found with an empty schema, so names with no match keep these
        // defaults.
        bolHasTables = new bool[strTableNames.Length];

        for (int intIndex = 0; intIndex <= strTableNames.Length - 1; intIndex++)
        {
            strSchemaNames[intIndex] = String.Empty;
            bolHasTables[intIndex] = false;
        }

        // スキーマの取得および格納
        MessageDialogErrorException Ex = null;
        // Set only when this method opened the connection itself, so a connection the caller
        // already had open is left open.
        Boolean bolConnClose = false;     // 接続を閉じわすれが発生しないように

        // 接続確認
        if (cnnConnection.State != ConnectionState.Open)
        {
            try
            {
                // OpenConnection wraps every failure in the dialog hierarchy, so this catch
                // receives all open errors, and the schema step is skipped.
                this.OpenConnection(enmKind); bolConnClose = true;
            }
            catch (MessageDialogErrorException ex)
            {
                Ex = ex;        // 異常終了したときのために例外保存
            }
        }

        // The schema query runs only when the connection was already open or opened successfully.
        if (Ex == null)
        {
            DataTable dtbDBTables = null;
            try
            {
                // GetSchema("Tables") returns one row per table with TABLE_NAME and TABLE_SCHEMA
                // columns, read below.
                dtbDBTables = cnnConnection.GetSchema("Tables");             // データベース・テーブル情報を取得

                for (int intIndex = 0; intIndex <= strTableNames.Length - 1; intIndex++)
                {
                    // Single quotes are doubled for the DataTable filter syntax. For example,
                    // O'Hara becomes [TABLE_NAME]='O''Hara'.
                    String strWhere = "[TABLE_NAME]='" + strTableNames[intIndex].Replace("'", "''") + "'";        // テーブル名で絞り込む

                    DataRow[] rowTableRows = null;
                    rowTableRows = dtbDBTables.Select(strWhere);

                    // Any matching row marks the table as present.
                    bolHasTables[intIndex] = rowTableRows.Length != 0;
                    if (bolHasTables[intIndex])
                    {
                        // The schema of the first matching row is used. A DBNull schema, which Jet
                        // can report, leaves the empty string.
                        object oscValue = rowTableRows[0]["TABLE_SCHEMA"];
                        if (!Convert.IsDBNull(oscValue))
                        {
                            strSchemaNames[intIndex] = Convert.ToString(oscValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // スキーマの取得に失敗の場合はエラーとしてスローする
                string strSub = "データベースの情報を取得中にエラーが発生しました。";
                // The message names the engine, "(SqlServer)" or "(Jet *.mdb)", before the
                // provider's own text.
                switch (enmKind)
                {
                    case DatabaseKind.SqlServer:
                        strSub = "(" + DatabaseKind.SqlServer.ToString() + ")";
                        break;
                    case DatabaseKind.MdbJet:
                    case DatabaseKind.MdbJetDouble:
                        strSub = "(Jet *.mdb)";
                        break;
                }
                // Any schema failure, including a failed filter, becomes ExceptionDbSelect with
                // the original as the inner exception.
                Ex = new ExceptionDbSelect(strSub + "\r\n" + ex.Message, ex);
            }
            finally
            {
                if (dtbDBTables != null)
                {
                    dtbDBTables.Dispose();
                }
                dtbDBTables = null;
            }
        }

        // 接続を閉じる
        if (bolConnClose)
        {
            try
            {
                // Closing follows the schema step whether or not it failed, so a connection opened
                // here is not left open.
                this.CloseConnection(enmKind);
            }
            catch (MessageDialogErrorException ex)
            {
                // A close failure is reported only when nothing earlier failed, so the first error
                // is the one the caller sees.
                if (Ex == null) Ex = ex;            // 異常終了したときのために例外保存がされていない場合は保存
            }
        }

        // Null means success, with both out arrays filled; otherwise the first error, for the
        // caller to throw.
        return Ex;
    }


    #endregion

    #endregion
}
