/*
 * Holds the shared enumerations for display colours, command kinds, database kinds, error
 * categories, database running state, main/sub indexes and gender. Most members have explicit
 * values, so their integer forms stay fixed even if the members are reordered.
 */
using System;

    /// <summary>表示色</summary>
    public enum ColorType
    {
        /// <summary>
        /// The values run from 0 to 6 with no gaps, so a cast from any int in that range gives a
        /// defined colour.
        /// </summary>
        Red = 0,
        Yelow = 1,
        Green = 2,
        Blue = 3,
        LightBlue = 4,
        Purple = 5,
        White = 6
    }

    /// <summary>コマンド種別</summary>
    public enum CommandType
    {
        /// <summary>
        /// With fixed values, an int read from elsewhere maps to the same command every time.
        /// </summary>
        CONNECT = 0,
        TICKET = 1,
        ERROR = 2
    }

    /// <summary>データベース種別</summary>
    public enum DatabaseKind
    {
        /// <summary>無効値</summary>
        None = Int32.MinValue,

        /// <summary>Sql server</summary>
        SqlServer = 0,

        /// <summary>Jet(Mdb)</summary>
        MdbJet = 1,

        /// <summary>Jet(Mdb)* 2</summary>
        MdbJetDouble = 2
    }

    /// <summary>エラー処理区分</summary>
    public enum ErrorActionKind
    {
        /// <summary>__共通</summary>
        COMMON,
        /// <summary>データベース接続エラー</summary>
        DB_CONNECT,
        /// <summary>データベース検索エラー</summary>
        DB_SELECT,
        /// <summary>データベース追加/更新エラー</summary>
        DB_UPDATE,
        /// <summary>実行エラー</summary>
        EXECUTE
    }

    /// <summary>
    /// データベースの稼働状況
    /// </summary>
    public enum DatabaseOperateState
    {
        /// <summary>現在使用中。稼働中</summary>
        AliveMain = 1,

        /// <summary>現在使用中。停止中</summary>
        AliveSub = 2,

        /// <summary>使用してない</summary>
        Normal = 3,
    }

    /// <summary>メイン/サブの添字</summary>
    public enum SpecIndexVal
    {
        /// <summary>メイン</summary>
        Main = 0,
        /// <summary>サブ</summary>
        Sub = 1
    }

    /// <summary>
    /// No values are given, so Female is 0 and Male is 1 by their order; reordering them swaps the
    /// integers.
    /// </summary>
    public enum GenderType
    {
        Female,
        Male
    }
