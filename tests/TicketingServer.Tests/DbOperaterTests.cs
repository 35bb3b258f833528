/*
 * Checks DbOperater.Extract and Execute against the StandIn server process that the "database"
 * collection shares among its tests. Each test first resets [汎用マスタ] through db.Rows, so no test
 * depends on rows that another test left. The tests check that Extract gives one object[] per row
 * with DBNull for NULL and an empty list when nothing matches. They check that Execute commits
 * only when the affected-row counts add up to the expected total and otherwise returns 0 with
 * nothing kept. They also check that a failing statement throws to the caller and undoes the
 * statements before it.
 */
using System;
using System.Collections.Generic;
using Xunit;

/// <summary>DbOperater against the SQL Server stand-in, through Database and DatabaseOperateSql.</summary>
[Collection("database")]
public class DbOperaterTests
{
    private const string SelectAll = "SELECT [ID], [設定端末], [CodeI] FROM [汎用マスタ] ORDER BY [ID], [設定端末];";
    private readonly StandIn db;

    public DbOperaterTests(StandIn db)
    {
        this.db = db;
    }

    [Fact]
    public void ExtractReturnsOneObjectArrayPerRowWithNulls()
    {
        db.Rows("('PTL00', 'T01', 3)", "('WKU11', 'T01', NULL)");

        List<object> rows = DbOperater.Extract(SelectAll);

        Assert.Equal(2, rows.Count);
        // The integer column comes back as a boxed int, so 3 must be an int literal for the
        // element-wise array comparison to pass.
        Assert.Equal(new object[] { "PTL00", "T01", 3 }, (object[])rows[0]);
        Assert.Equal(new object[] { "WKU11", "T01", DBNull.Value }, (object[])rows[1]);
        Assert.Empty(DbOperater.Extract("SELECT [ID] FROM [汎用マスタ] WHERE [ID] = 'NONE';"));
    }

    [Fact]
    public void ExecuteCommitsWhenTheSummedCountMatches()
    {
        db.Rows("('PTL00', 'T01', 0)", "('PTL00', 'T02', 0)");

        // One UPDATE of two rows and one INSERT: 3 in all.
        int count = DbOperater.Execute(new List<string>
        {
            "UPDATE [汎用マスタ] SET [CodeI] = 2 WHERE [ID] = 'PTL00';",
            "INSERT INTO [汎用マスタ] ([ID], [設定端末], [CodeI]) VALUES ('PTL00', 'T03', 4);"
        }, 3);

        Assert.Equal(3, count);
        Assert.Equal(3, DbOperater.Extract("SELECT [ID] FROM [汎用マスタ] WHERE [CodeI] IN (2, 4);").Count);
    }

    [Fact]
    public void ExecuteRollsBackWhenTheSummedCountDiffers()
    {
        db.Rows("('PTL00', 'T01', 0)");

        // The UPDATE touches the one row and the INSERT adds one, so 2 rows against the expected 3
        // makes Execute roll back and return 0.
        int count = DbOperater.Execute(new List<string>
        {
            "UPDATE [汎用マスタ] SET [CodeI] = 5;",
            "INSERT INTO [汎用マスタ] ([ID], [設定端末], [CodeI]) VALUES ('PTL00', 'T02', 0);"
        }, 3);

        Assert.Equal(0, count);
        // The single row still holding CodeI 0 shows the UPDATE was undone as well as the INSERT.
        Assert.Equal(new object[] { "PTL00", "T01", 0 }, (object[])Assert.Single(DbOperater.Extract(SelectAll)));
    }

    [Fact]
    public void FailingSqlReachesTheCallerAndStoresNothing()
    {
        db.Rows("('PTL00', 'T01', 0)");

        Exception select = Assert.ThrowsAny<Exception>(() => DbOperater.Extract("SELECT [ID] FROM [無いテーブル];"));
        // The server's error text has to reach the exception's message.
        Assert.Contains("無いテーブル", select.Message);

        Assert.ThrowsAny<Exception>(() => DbOperater.Execute(new List<string>
        {
            "INSERT INTO [汎用マスタ] ([ID], [設定端末], [CodeI]) VALUES ('PTL00', 'T02', 0);",
            "INSERT INTO [無いテーブル] ([ID]) VALUES ('X');"
        }));
        // Only the reset row is left, so the first INSERT, which succeeded, was rolled back when
        // the second one failed.
        Assert.Single(DbOperater.Extract(SelectAll));
    }
}
