using System;
using System.Data.Common;
using System.Data;


    /// <summary>
    /// データベース操作用の汎用なインターフェースです。
    /// </summary>
    public interface IDatabaseOperate
    {
        /// <summary>
        /// [読込み用]接続文字列ビルダを取得します。
        /// </summary>
        DbConnectionStringBuilder ConnectionString { get; }

        /// <summary>
        /// 識別番号を取得/設定します。
        /// (パス切替えに使用する）
        /// </summary>
        int Index { get; set; } 

        /// <summary>
        /// データベースへの接続を閉じます
        /// </summary>
        void CloseConnection(bool isMdb = false);

        /// <summary>テーブル名の先頭にデータベース名を付けます。</summary>
        /// <param name="strTableName">テーブル名</param>
        /// <returns>データベース名 + テーブル名</returns>
        string ConcatDatabaseName(string strTableName);

        /// <summary>
        /// コネクションの作成します。
        /// このメソッドにパスを引き渡す場合は、ファイル名のみを引き渡すようにしてください。
        /// </summary>
        void CreatConnection(DbConnectionStringBuilder bldBuilder);

        /// <summary>
        /// コネクションを削除します。
        /// </summary>
        void DestroyConnection();

        /// <summary>
        /// リソースを破棄する
        /// </summary>
        void Dispose();

        /// <summary>
        /// 新しいDataAdapterを取得します。Sql文使用
        /// </summary>
        System.Data.Common.DbDataAdapter GetDataAdapter(string strSql);

        /// <summary>
        /// 指定したDbCommandを使った新しいDataAdapterを取得します。Command使用
        /// </summary>
        System.Data.Common.DbDataAdapter GetDataAdapter(DbCommand cmdCommand);

        /// <summary>
        /// 指定したSql文を使った新しいDBCommandを取得します。
        /// </summary>
        System.Data.Common.DbCommand GetDataCommand(string strSql);

        /// <summary>
        /// 指定したSql文を使って、検索を行います。
        /// </summary>
        DataTable GetDataTable(string strSql);

        /// <summary>
        /// 指定したDbCommandを使って、検索を行います。
        /// </summary>
        DataTable GetDataTable(System.Data.Common.DbCommand cmdCommand);

        /// <summary>
        /// トランザクションを取得します。
        /// </summary>
        System.Data.Common.DbTransaction GetDataTransaction(IsolationLevel enmLevel);

        /// <summary>
        /// データベースへの接続を開きます
        /// 引数・・・主にMDBを開える時に使用します。
        /// </summary>
        void OpenConnection(bool isMdb = false);
    }
