/*
 * Runs SQL through the Database helper. Extract opens a connection, runs one query and copies
 * every row into an object array. Execute binds each command to its transaction, runs all
 * statements on every command, then commits or rolls back all of them depending on the total of
 * affected rows. Both methods pass any exception up to the caller and end in ConnectDispose, which
 * closes and releases the connection, transactions and commands even after a failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

/// <summary>
/// SQLによるDB操作を統括するクラス
/// </summary>
public class DbOperater
{
    /// <summary>
    /// Returns one object[] per row, holding the row's column values in column order; a query that
    /// yields no rows returns an empty list.
    /// </summary>
    public static List<object> Extract(String sql)
    {
        Database database = new Database();
        DbCommand[] commands = null;
        List<object> ret = new List<object>();

        try
        {
            database.CreatConnection();
            database.OpenConnection(database.GetSettingDatabaseKind() == DatabaseKind.MdbJet);
            commands = database.GetDataCommand();

            // Only the first command runs the query, but every command returned here is still
            // disposed in the finally block.
            var command = commands[0];
            command.CommandText = sql;

            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var record = new object[reader.FieldCount];
                    for (int i = 0; i < record.Length; i++)
                    {
                        record[i] = reader.GetValue(i);
                    }

                    ret.Add(record);
                }
            }
        }
        catch (Exception e)
        {
            // 呼び出し元でハンドリングする
            throw e;
        }
        finally
        {
            // No transactions are opened for a read, so null is passed and ConnectDispose skips
            // that step.
            ConnectDispose(database, null, commands);
        }

        return ret;
    }
    /// <summary>
    /// 指定したINSERT, UPDATE, DELETE文を実行する
    /// </summary>
    /// <param name="sqls">SQL文リスト</param>
    /// <param name="expectCount">0）更新件数をハンドリングしない。n（自然数））影響を受けた行数の合計とnが不一致だったらロールバック</param>
    /// <returns>影響を受けた行数</returns>
    public static int Execute(List<string> sqls, int expectCount = 0)
    {
        // commited accumulates ExecuteNonQuery results across all commands and statements, and is
        // the value returned.
        Database database = new Database();
        DbTransaction[] transactions = null;
        DbCommand[] commands = null;
        int commited = 0;

        try
        {
            database.CreatConnection();
            database.OpenConnection(database.GetSettingDatabaseKind() == DatabaseKind.MdbJet);
            transactions = database.GetDataTransaction(IsolationLevel.Unspecified);
            commands = database.GetDataCommand();

            // Pairs commands and transactions by index, so commands must have at least as many
            // entries as transactions.
            for (int i = 0; i < transactions.Length; i++)
            {
                commands[i].Transaction = transactions[i];
            }

            foreach (var command in commands)
            {
                // Every statement runs on every command, so two commands and three statements mean
                // six executions, and all their affected rows add into commited.
                foreach (var sql in sqls)
                {
                    command.CommandText = sql;
                    commited += command.ExecuteNonQuery();
                    MyLogger.Logging("発券君", "DB", "SQL >>> " + command.CommandText);
                }
            }

            // An expectCount of 0 accepts any total; otherwise the total must match exactly. For
            // example, expectCount 2 commits when the totals are 1+1 and rolls back when they are
            // 1+2.
            bool condition = (expectCount == 0 || expectCount == commited);

            foreach (var command in commands)
            {
                if (condition)
                {
                    command.Transaction.Commit();
                    MyLogger.Logging("発券君", "DB", "データベース更新：成功");
                }
                else
                {
                    command.Transaction.Rollback();
                    // After a rollback the method returns 0, not the number of rows the statements
                    // touched.
                    commited = 0;
                    MyLogger.Logging("発券君", "DB", "データベース更新：失敗");
                }
            }
        }
        catch (Exception e)
        {
            // 呼び出し元でハンドリングする
            throw e;
        }
        finally
        {
            // Runs on success and failure alike, so the connection is released even when a
            // statement throws.
            ConnectDispose(database, transactions, commands);
        }

        return commited;
    }
    /// <summary>
    /// Closes the connection only if it is open, then disposes the Database, then every transaction
    /// and command that was obtained; null arrays are skipped, as happens when setup throws before
    /// they are assigned.
    /// </summary>
    private static void ConnectDispose(Database db, DbTransaction[] transactions, DbCommand[] commands)
    {
        if (db.IsOpened())
        {
            db.CloseConnection();
        }

        db.Dispose();

        if (transactions != null)
        {
            foreach (var transaction in transactions)
            {
                transaction.Dispose();
            }
        }

        if (commands != null)
        {
            foreach (var command in commands)
            {
                command.Dispose();
            }
        }
    }
}
