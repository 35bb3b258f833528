/*
 * Checks what the built program does with lamp rows at start. Every terminal named under WKU11 or
 * WKZ11 gets one PTL00 row, with CodeI 0 unless one already exists. An unreachable database is
 * logged, and no window opens.
 */
using System.Linq;
using Xunit;

/// <summary>Program.Main's lamp rows at start, through the built program.</summary>
[Collection("database")]
public class StartupTests
{
    private const string LampRows = "SELECT [設定端末], [CodeI] FROM [汎用マスタ] WHERE [ID] = 'PTL00' ORDER BY [設定端末];";
    private readonly StandIn db;

    public StartupTests(StandIn db)
    {
        this.db = db;
    }

    [Fact]
    public void StartGivesEachTerminalOneLampRowOnce()
    {
        // T01 appears twice and T03 already has a PTL00 row with 5, while T04 is only under XXX00.
        db.Rows("('WKU11', 'T01', NULL)", "('WKZ11', 'T01', NULL)", "('WKZ11', 'T02', NULL)",
                "('WKU11', 'T03', NULL)", "('PTL00', 'T03', 5)", "('XXX00', 'T04', NULL)");
        // T04 gets no lamp row, and T03 keeps its 5.
        object[][] expected = { new object[] { "T01", 0 }, new object[] { "T02", 0 }, new object[] { "T03", 5 } };

        for (int start = 1; start <= 2; start++)
        {
            using (var program = new BuiltProgram())
            {
                // The window loads only after the lamp rows are in: it connects the dispenser.
                program.Child.WaitFor("Ba7n.ModeSetting m_Mode=1");
                Assert.Equal(expected, DbOperater.Extract(LampRows).Cast<object[]>().ToArray());
                // The first start inserts just T01 and T02, so there are 2 INSERTs; the second
                // start finds the rows present and inserts none.
                Assert.Equal(start == 1 ? 2 : 0, program.Log.Split('\n').Count(l => l.Contains("SQL >>> INSERT")));
            }
        }
    }

    [Fact]
    public void UnreachableDatabaseIsLoggedAndNoWindowOpens()
    {
        using (var program = new BuiltProgram(Wait.FreePort()))
        {
            Assert.True(Wait.Until(() => program.Log.Contains("<DB操作>"), 60), program.Log);
            // No Ba7n line from the child means the dispenser was never connected, so the window
            // never loaded.
            Assert.DoesNotContain(program.Child.Lines, l => l.StartsWith("Ba7n."));
        }
    }
}
