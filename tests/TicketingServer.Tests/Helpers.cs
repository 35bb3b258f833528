using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A child process whose output lines are kept for the test to wait on.</summary>
public class Child : IDisposable
{
    private readonly Process process;
    private readonly List<string> lines = new List<string>();

    public Child(string file, string arguments, string folder)
    {
        var info = new ProcessStartInfo(file, arguments)
        {
            WorkingDirectory = folder,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8
        };
        process = new Process { StartInfo = info };
        process.OutputDataReceived += (s, e) => { lock (lines) { if (e.Data != null) lines.Add(e.Data); } };
        process.ErrorDataReceived += (s, e) => { lock (lines) { if (e.Data != null) lines.Add(e.Data); } };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public List<string> Lines
    {
        get { lock (lines) { return lines.ToList(); } }
    }

    /// <summary>Waits for an output line that starts with the text.</summary>
    public void WaitFor(string start, int seconds = 30)
    {
        if (!Wait.Until(() => Lines.Any(l => l.StartsWith(start)), seconds))
        {
            throw new TimeoutException("no line '" + start + "' in:\n" + string.Join("\n", Lines));
        }
    }

    /// <summary>The output lines that start with the text, once there are at least count of them or time is up.</summary>
    public string[] LinesStartingWith(string start, int count)
    {
        Wait.Until(() => Lines.Count(l => l.StartsWith(start)) >= count, 10);
        return Lines.Where(l => l.StartsWith(start)).ToArray();
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            process.Kill();
            process.WaitForExit(5000);
        }
        process.Dispose();
    }
}

public static class Wait
{
    public static bool Until(Func<bool> condition, int seconds)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end)
            {
                return false;
            }
            Thread.Sleep(100);
        }
        return true;
    }

    /// <summary>A TCP port of this machine that nothing listens on now.</summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>The solution's folders, found from this assembly's own: tests/TicketingServer.Tests/bin/(configuration)/net48.</summary>
public static class Built
{
    private static readonly DirectoryInfo output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
    public static readonly string Configuration = output.Parent.Name;
    public static readonly string Root = output.Parent.Parent.Parent.Parent.Parent.FullName;

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "ticketing-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }
}

/// <summary>The SQL Server stand-in on the port that this assembly's App.config names, with a new database file.</summary>
public class StandIn : IDisposable
{
    public const int Port = 14331;
    private readonly string folder = Built.NewFolder();
    private readonly Child child;

    public StandIn()
    {
        string dll = Path.Combine(Built.Root, "stubs", "SqlServerStandIn", "bin", Built.Configuration, "net10.0", "SqlServerStandIn.dll");
        string schema = Path.Combine(Built.Root, "src", "TicketingServer", "Schema.sql");
        child = new Child("dotnet", $"\"{dll}\" {Port} test.db \"{schema}\"", folder);
        child.WaitFor("SQL Server stand-in:");
    }

    /// <summary>Empties the table and puts in the given rows of ([ID], [設定端末], [CodeI]).</summary>
    public void Rows(params string[] values)
    {
        var sqls = new List<string> { "DELETE FROM [汎用マスタ];" };
        sqls.AddRange(values.Select(v => "INSERT INTO [汎用マスタ] ([ID], [設定端末], [CodeI]) VALUES " + v + ";"));
        DbOperater.Execute(sqls);
    }

    public void Dispose()
    {
        child.Dispose();
        Directory.Delete(folder, true);
    }
}

[CollectionDefinition("database")]
public class DatabaseCollection : ICollectionFixture<StandIn>
{
}

/// <summary>
/// The built program, copied to a folder of its own (its log/ goes there) with its config pointed at
/// the test's stand-in and a free terminal port, run under mono on the display the tests run on.
/// </summary>
public class BuiltProgram : IDisposable
{
    public readonly string Folder = Built.NewFolder();
    public readonly int TerminalPort = Wait.FreePort();
    public readonly Child Child;

    public BuiltProgram(int databasePort = StandIn.Port)
    {
        string bin = Path.Combine(Built.Root, "src", "TicketingServer", "bin", Built.Configuration, "net48");
        foreach (string file in Directory.GetFiles(bin))
        {
            File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
        }

        string config = Path.Combine(Folder, "TicketingServer.exe.config");
        File.WriteAllText(config, File.ReadAllText(config)
            .Replace("localhost,1433;", "localhost," + databasePort + ";Connect Timeout=3;")
            .Replace("key=\"ListenPort\" value=\"50000\"", "key=\"ListenPort\" value=\"" + TerminalPort + "\""));

        Child = new Child("mono", "TicketingServer.exe", Folder);
    }

    /// <summary>What the program logged so far.</summary>
    public string Log
    {
        get
        {
            string dir = Path.Combine(Folder, "log");
            return Directory.Exists(dir) ? string.Concat(Directory.GetFiles(dir).Select(File.ReadAllText)) : string.Empty;
        }
    }

    public void Dispose()
    {
        Child.Dispose();
        Directory.Delete(Folder, true);
    }
}

/// <summary>A reception terminal: one JSON command per write, one answer per read.</summary>
public class Terminal : IDisposable
{
    private readonly TcpClient client;

    public Terminal(int port)
    {
        // The window listens once it has loaded, so the first tries may be refused.
        DateTime end = DateTime.Now.AddSeconds(30);
        while (true)
        {
            try
            {
                client = new TcpClient("127.0.0.1", port);
                break;
            }
            catch (SocketException) when (DateTime.Now < end)
            {
                Thread.Sleep(200);
            }
        }
        client.ReceiveTimeout = 10000;
    }

    public void Write(string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        client.GetStream().Write(bytes, 0, bytes.Length);
    }

    public HakkenKunCommand Ask(string json)
    {
        Write(json);
        byte[] buffer = new byte[4096];
        int read = client.GetStream().Read(buffer, 0, buffer.Length);
        return HakkenKunCommand.Unpack(Encoding.UTF8.GetString(buffer, 0, read));
    }

    public void Dispose()
    {
        client.Close();
    }
}
