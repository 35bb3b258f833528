// Stand-in for SQL Server, which cannot be had on these machines. It answers the SqlClient of
// Mono in TDS 7.4 (pre-login without encryption, login, SQL batches, transaction begin, commit
// and rollback) and hands the SQL to SQLite, each client connection on its own SQLite connection.
// Usage: SqlServerStandIn [port (1433)] [database file (ticketing.db)] [schema script ...]
// The schema scripts run only when the database file is new; each batch run is printed.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

/// <summary>
/// Speaks SQL Server's TDS protocol to clients on loopback and runs their SQL in SQLite, one thread
/// and one SQLite connection per client. Each message read gets exactly one reply.
/// </summary>
static class Program
{
    /// <summary>Latin1_General_CI_AS: nvarchar travels as UTF-16, so any collation does.</summary>
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    static int Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        string file = args.Length > 1 ? args[1] : "ticketing.db";
        string connectionString = new SqliteConnectionStringBuilder { DataSource = file }.ToString();

        if (!File.Exists(file))
        {
            using (var db = new SqliteConnection(connectionString))
            {
                db.Open();
                foreach (string script in args.Skip(2))
                {
                    foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        if (batch.Trim().Length == 0)
                        {
                            continue;
                        }
                        Console.WriteLine(batch.Trim());
                        using (SqliteCommand command = db.CreateCommand())
                        {
                            command.CommandText = batch;
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in: port {port}, database {file}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client, connectionString)) { IsBackground = true }.Start();
        }
    }

    /// <summary>Answers one client connection until it closes.</summary>
    static void Serve(TcpClient client, string connectionString)
    {
        using (client)
        using (var db = new SqliteConnection(connectionString))
        {
            db.Open();
            NetworkStream stream = client.GetStream();
            SqliteTransaction transaction = null;
            long descriptor = 0;
            try
            {
                while (ReadMessage(stream, out byte type, out byte[] payload))
                {
                    var reply = new MemoryStream();
                    var w = new BinaryWriter(reply);
                    try
                    {
                        switch (type)
                        {
                            case 0x12:
                                PreLogin(w);
                                break;
                            case 0x10:
                                // Login ignores the client's payload, so any user name and
                                // password are accepted, unlike SQL Server, which authenticates
                                // them.
                                Login(w);
                                break;
                            case 0x01:
                                Batch(db, transaction, Encoding.Unicode.GetString(payload, BitConverter.ToInt32(payload, 0), payload.Length - BitConverter.ToInt32(payload, 0)), w);
                                break;
                            case 0x0E:
                                transaction = TransactionRequest(db, transaction, BitConverter.ToUInt16(payload, BitConverter.ToInt32(payload, 0)), ref descriptor, w);
                                break;
                            default:
                                throw new NotSupportedException($"packet type 0x{type:X2} is not served");
                        }
                    }
                    catch (Exception e) when (e is SqliteException || e is InvalidOperationException || e is NotSupportedException)
                    {
                        Console.WriteLine("error: " + e.Message);
                        Error(w, e.Message);
                        Done(w, 0x0002, 0);
                    }
                    Send(stream, reply.ToArray());
                }
            }
            catch (IOException)
            {
            }
            // Disposing a transaction still pending rolls it back.
            transaction?.Dispose();
        }
    }

    /// <summary>Reads one message, joining its packets until the one marked last.</summary>
    static bool ReadMessage(Stream stream, out byte type, out byte[] payload)
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        payload = null;
        do
        {
            if (!ReadFully(stream, header, 8))
            {
                return false;
            }
            type = header[0];
            byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFully(stream, body, body.Length))
            {
                return false;
            }
            message.Write(body, 0, body.Length);
        } while ((header[1] & 0x01) == 0);
        payload = message.ToArray();
        return true;
    }

    static bool ReadFully(Stream stream, byte[] buffer, int count)
    {
        for (int read = 0, n; read < count; read += n)
        {
            if ((n = stream.Read(buffer, read, count - read)) == 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>Sends a reply in packets of the 4096 bytes agreed at login.</summary>
    static void Send(Stream stream, byte[] data)
    {
        const int room = 4096 - 8;
        byte id = 1;
        int offset = 0;
        do
        {
            int size = Math.Min(room, data.Length - offset);
            bool last = offset + size == data.Length;
            int length = size + 8;
            stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)(length >> 8), (byte)length, 0, 0, id++, 0 }, 0, 8);
            stream.Write(data, offset, size);
            offset += size;
        } while (offset < data.Length);
        stream.Flush();
    }

    static void PreLogin(BinaryWriter w)
    {
        // Option entries: token, offset and length (both big-endian), then 0xFF, then the data.
        byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int token = 0; token < options.Length; token++)
        {
            w.Write(new byte[] { (byte)token, (byte)(offset >> 8), (byte)offset, 0, (byte)options[token].Length });
            offset += options[token].Length;
        }
        w.Write((byte)0xFF);
        foreach (byte[] option in options)
        {
            w.Write(option);
        }
    }

    static void Login(BinaryWriter w)
    {
        EnvChange(w, 1, BVarChar("master"), BVarChar("master"));
        EnvChange(w, 4, BVarChar("4096"), BVarChar("4096"));
        EnvChange(w, 7, BVarByte(Collation), BVarByte(new byte[0]));

        byte[] program = BVarChar("SQL Server stand-in");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + program.Length + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.Write(program);
        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        Done(w, 0x0000, 0);
    }

    /// <summary>Runs a SQL batch in SQLite and writes its result sets and row count.</summary>
    static void Batch(SqliteConnection db, SqliteTransaction transaction, string sql, BinaryWriter w)
    {
        Console.WriteLine(sql);
        using (SqliteCommand command = db.CreateCommand())
        {
            command.CommandText = sql;
            command.Transaction = transaction;
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount > 0)
                    {
                        ResultSet(reader, w);
                    }
                } while (reader.NextResult());
                // This stub ends the whole batch with a single DONE whose count is
                // RecordsAffected, which SQLite totals over all statements, whereas SQL Server
                // sends a DONE for each statement.
                Done(w, (ushort)(reader.RecordsAffected >= 0 ? 0x0010 : 0x0000), Math.Max(reader.RecordsAffected, 0));
            }
        }
    }

    /// <summary>Columns declared as an integer type go as int, all others as nvarchar.</summary>
    static void ResultSet(SqliteDataReader reader, BinaryWriter w)
    {
        bool[] isInt = new bool[reader.FieldCount];
        w.Write((byte)0x81);
        w.Write((ushort)reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            // Any declared type containing INT, bigint included, goes as a 4-byte int and every
            // other column as nvarchar, unlike SQL Server, which describes each column by its own
            // type.
            isInt[i] = reader.GetDataTypeName(i).ToUpperInvariant().Contains("INT");
            w.Write(0u);
            w.Write((ushort)0x0001);
            if (isInt[i])
            {
                w.Write(new byte[] { 0x26, 4 });
            }
            else
            {
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(Collation);
            }
            w.Write(BVarChar(reader.GetName(i)));
        }

        long rows = 0;
        while (reader.Read())
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (reader.IsDBNull(i))
                {
                    if (isInt[i])
                    {
                        w.Write((byte)0);
                    }
                    else
                    {
                        w.Write((ushort)0xFFFF);
                    }
                }
                else if (isInt[i])
                {
                    w.Write((byte)4);
                    w.Write(reader.GetInt32(i));
                }
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(reader.GetString(i));
                    w.Write((ushort)text.Length);
                    w.Write(text);
                }
            }
            rows++;
        }
        Done(w, 0x0011, rows);
    }

    /// <summary>Begins (5), commits (7) or rolls back (8) the connection's transaction.</summary>
    static SqliteTransaction TransactionRequest(SqliteConnection db, SqliteTransaction transaction, ushort request, ref long descriptor, BinaryWriter w)
    {
        byte[] current = BitConverter.GetBytes(descriptor);
        switch (request)
        {
            case 5:
                Console.WriteLine("BEGIN TRANSACTION");
                transaction = db.BeginTransaction();
                EnvChange(w, 8, BVarByte(BitConverter.GetBytes(++descriptor)), BVarByte(new byte[0]));
                break;
            case 7:
            case 8:
                if (transaction == null)
                {
                    throw new InvalidOperationException("no transaction is open");
                }
                Console.WriteLine(request == 7 ? "COMMIT" : "ROLLBACK");
                if (request == 7)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                transaction.Dispose();
                transaction = null;
                EnvChange(w, (byte)(request == 7 ? 9 : 10), BVarByte(new byte[0]), BVarByte(current));
                break;
            default:
                throw new NotSupportedException($"transaction request {request} is not served");
        }
        Done(w, 0x0000, 0);
        return transaction;
    }

    static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static void Error(BinaryWriter w, string message)
    {
        byte[] server = BVarChar("standin");
        byte[] procedure = BVarChar("");
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + server.Length + procedure.Length + 4));
        // Every failure carries the same fixed number, state and class, unlike SQL Server, which
        // reports each error's own values.
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        w.Write(server);
        w.Write(procedure);
        w.Write(0);
    }

    static void Done(BinaryWriter w, ushort status, long rowCount)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write((ushort)0);
        w.Write((ulong)rowCount);
    }

    /// <summary>A character count, then the text in UTF-16LE.</summary>
    static byte[] BVarChar(string text)
    {
        return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
    }

    /// <summary>A byte count, then the bytes.</summary>
    static byte[] BVarByte(byte[] bytes)
    {
        return new[] { (byte)bytes.Length }.Concat(bytes).ToArray();
    }
}
