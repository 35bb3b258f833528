/*
 * Wraps one accepted TcpClient and its NetworkStream, reading JSON commands from it and writing
 * replies, for a caller that drives it by calling Poll. Each Poll reads the buffered data through
 * TryParseCommand, passes each batch whose read returned data, with this session, to the
 * receiveProcess delegate given at construction, and then closes the session once the socket reads
 * as ready with no bytes waiting. Send writes one packed command as UTF-8; Close logs, closes the
 * stream and client and sets closed; Dispose releases the same objects and drops the delegate.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;


/// <summary>
/// TcpSessionクラス
/// </summary>
public class TcpSession : IDisposable
{
    /// <summary>
    /// TcpClientオブジェクト
    /// </summary>
    private TcpClient                    client;
    /// <summary>
    /// NetworkStreamオブジェクト
    /// </summary>
    private NetworkStream                stream;
    /// <summary>
    /// 処理待ちキューにデータを格納する外部デリゲート
    /// </summary>
    private Action<TcpSession, HakkenKunCommand> receiveProcess;
    /// <summary>
    /// 切断フラグ
    /// </summary>
    public bool closed { get; private set; }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="client">TcpClient</param>
    /// <param name="receiveProcess">コマンドを処理待ちキューにデータを格納する外部デリゲート</param>
    public TcpSession(TcpClient client, Action<TcpSession, HakkenKunCommand> receiveProcess)
    {
        this.client = client;
        // GetStream needs a connected client, so the session must be built from an accepted
        // connection.
        this.stream = client.GetStream();
        this.receiveProcess = receiveProcess;

        Console.WriteLine($"New Session : {this.GetClientIPAddress()}");
    }

    /// <summary>
    /// 定期的なセッションのチェック
    /// </summary>
    public void Poll()
    {
        if (client.Connected) {
            // Each pass reads one batch; the loop repeats while bytes remain buffered.
            while (client.Available > 0) {
                if (TryParseCommand(out HakkenKunCommand cmd)) {
                    // コマンドを処理待ちキューに格納する
                    receiveProcess(this, cmd);
                }
            }
            // Socket.Poll waits up to 1000 microseconds; ready to read with nothing available
            // means the peer has shut the connection.
            if (client.Client.Poll(1000, SelectMode.SelectRead) && (client.Client.Available == 0)) {
                // TCPセッションを終了する
                Close();
            }
        }
    }

    /// <summary>
    /// コマンドを発信する
    /// </summary>
    /// <param name="cmd">送信するコマンド</param>
    public void Send(HakkenKunCommand cmd)
    {
        // The JSON goes out with no delimiter, in a single Write followed by Flush.
        string pack = HakkenKunCommand.Pack(cmd);
        byte[] buff = Encoding.UTF8.GetBytes(pack);

        stream.Write(buff, 0, buff.Length);
        stream.Flush();
    }

    /// <summary>
    /// 切断する
    /// </summary>
    public void Close()
    {
        Console.WriteLine($"Close Session : {this.GetClientIPAddress()}");

        stream.Close();
        client.Close();
        // The flag is set only after the stream and client have closed without throwing.
        closed = true;
    }

    /// <summary>
    /// IPアドレスを取得する
    /// </summary>
    /// <returns>接続先IPアドレス</returns>
    public IPAddress GetClientIPAddress()
    {
        // Reads the remote endpoint from the underlying socket; Close logs it before closing.
        return ((IPEndPoint)client.Client.RemoteEndPoint).Address;
    }

    /// <summary>
    /// A batch is whatever bytes arrive until DataAvailable turns false, decoded as one UTF-8
    /// string and parsed as one command. Example: 600 bytes waiting are read as 256, 256 and 88.
    /// </summary>
    private bool TryParseCommand(out HakkenKunCommand cmd)
    {
        bool isRead = true;
        string str  = null;

        using (MemoryStream mem = new MemoryStream()) {
            byte[] buff = new byte[256];
            int    read = 0;
            do {
                read = stream.Read(buff, 0, buff.Length);
                // A zero-length read means the peer closed; the method returns false, but cmd is
                // still parsed from whatever was read before.
                if (read == 0) {
                    isRead = false;
                    break;
                }
                mem.Write(buff, 0, read);
            } while (stream.DataAvailable);
            // GetBuffer can be longer than the data written, so only mem.Length bytes are decoded.
            str = Encoding.UTF8.GetString(mem.GetBuffer(), 0, (int)mem.Length);
        }

        cmd = HakkenKunCommand.Unpack(str);
        return isRead;
    }

    #region IDisposable Support
    /// <summary>
    /// Makes a second Dispose call a no-op.
    /// </summary>
    private bool disposedValue = false; // 重複する呼び出しを検出するには

    /// <summary>
    /// 後始末
    /// </summary>
    /// <param name="disposing">マネージオブジェクトの破棄</param>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                if (this.stream != null)
                    this.stream.Dispose();
                if (this.client != null)
                    this.client.Dispose();
            }

            // The delegate is cleared on both paths, so no command is passed on after disposal.
            this.receiveProcess = null;

            disposedValue = true;
        }
    }

    /// <summary>
    /// このインスタンスで使用されているすべてのリソースを解放します
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        // Nothing needs finalizing once the resources have been released here.
        GC.SuppressFinalize(this);
    }
    #endregion IDisposable
}
