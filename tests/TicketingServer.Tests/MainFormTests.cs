/*
 * Runs the built program and acts as a terminal over TCP, sending JSON commands and checking the
 * answers, the dispenser child's output and the program log. Each test seeds two known terminals,
 * T01 and T02, as lamp rows before it starts.
 */
using System.Linq;
using Xunit;

/// <summary>MainForm, through the built program, with the test acting as a terminal over TCP.</summary>
[Collection("database")]
public class MainFormTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so these rows are seeded before every test; the shared
    /// "database" collection keeps these tests from running alongside StartupTests.
    /// </summary>
    public MainFormTests(StandIn db)
    {
        db.Rows("('PTL00', 'T01', 2)", "('PTL00', 'T02', 0)");
    }

    [Fact]
    public void ConnectIsAnsweredWithTheSameId()
    {
        using (var program = new BuiltProgram())
        using (var terminal = new Terminal(program.TerminalPort))
        {
            // Type 0 is CONNECT, and the answer echoes the request's ID so the terminal can match
            // it.
            HakkenKunCommand answer = terminal.Ask("{\"Type\":0,\"ID\":\"c1\",\"Name\":\"T02\"}");

            Assert.Equal(CommandType.CONNECT, answer.Type);
            Assert.Equal("c1", answer.ID);
        }
    }

    [Fact]
    public void TicketTellsTheDispenserTheGender()
    {
        using (var program = new BuiltProgram())
        using (var terminal = new Terminal(program.TerminalPort))
        {
            terminal.Ask("{\"Type\":0,\"ID\":\"c1\",\"Name\":\"T01\"}");

            // Gender 0 is Female and 1 is Male; each TICKET needs a prior CONNECT in the same
            // session.
            HakkenKunCommand female = terminal.Ask("{\"Type\":1,\"ID\":\"t1\",\"Gender\":0,\"MeiboID\":\"M1\"}");
            HakkenKunCommand male = terminal.Ask("{\"Type\":1,\"ID\":\"t2\",\"Gender\":1,\"MeiboID\":\"M2\"}");

            Assert.Equal(new[] { CommandType.TICKET, CommandType.TICKET }, new[] { female.Type, male.Type });
            Assert.Equal(new[] { "t1", "t2" }, new[] { female.ID, male.ID });
            // Each ticket reaches the dispenser as one Action line, in the order asked: female
            // gives 0x04, male gives 0x02.
            Assert.Equal(new[] { "Ba7n.Action m_Action=0x04", "Ba7n.Action m_Action=0x02" },
                         program.Child.LinesStartingWith("Ba7n.Action", 2));
            Assert.Contains("<発券> T01 女 M1", program.Log);
        }
    }

    [Fact]
    public void UnknownTerminalsAndTextAreRefusedAndTheServerGoesOn()
    {
        using (var program = new BuiltProgram())
        using (var terminal = new Terminal(program.TerminalPort))
        {
            // T99 has no lamp row, so CONNECT is refused with an ERROR naming it, under the same
            // ID.
            HakkenKunCommand unknown = terminal.Ask("{\"Type\":0,\"ID\":\"c1\",\"Name\":\"T99\"}");
            Assert.Equal(CommandType.ERROR, unknown.Type);
            Assert.Equal("c1", unknown.ID);
            Assert.Contains("T99", unknown.Message);

            // After the failed CONNECT the session has no terminal, so this TICKET is refused too.
            HakkenKunCommand notConnected = terminal.Ask("{\"Type\":1,\"ID\":\"t1\",\"Gender\":0}");
            Assert.Equal(CommandType.ERROR, notConnected.Type);
            Assert.Equal("t1", notConnected.ID);

            // Write, not Ask, sends the text because the test reads no answer to it; instead it
            // waits until the receive entry appears in the log.
            terminal.Write("not a command");
            Assert.True(Wait.Until(() => program.Log.Contains("<受信>"), 10));

            // The same session goes on: the refused TICKET never reached the dispenser.
            Assert.Equal(CommandType.CONNECT, terminal.Ask("{\"Type\":0,\"ID\":\"c2\",\"Name\":\"T02\"}").Type);
            Assert.Equal(CommandType.TICKET, terminal.Ask("{\"Type\":1,\"ID\":\"t2\",\"Gender\":1}").Type);
            // Only one Action line is expected, the 0x02 from t2, which shows that t1 produced
            // none.
            Assert.Equal(new[] { "Ba7n.Action m_Action=0x02" }, program.Child.LinesStartingWith("Ba7n.Action", 1));
        }
    }
}
