/*
 * Writes timestamped log lines to a per-day file in a "log" folder under the current working
 * directory. Logging formats a line with CreateStringLogFormat and hands it to Append, which
 * builds the file name from today's date and appends the line plus a newline. CreateDirectory must
 * create the folder first; otherwise appending fails, and Append reports the error on the console
 * instead of throwing.
 */
using System;
using System.IO;

/// <summary>
/// ロガー
/// </summary>
public static class MyLogger
{
    /// <summary>
    /// ログのディレクトリ名
    /// </summary>
    static readonly string logDirName = "log";
    /// <summary>
    /// ログの先頭のタイムスタンプのフォーマット
    /// </summary>
    static readonly string timestampFormat = "yyyy/MM/dd HH:mm:ss";

    /// <summary>
    /// ログを出力するディレクトリを作成する
    /// </summary>
    public static void CreateDirectory()
    {
        string dirPath = Path.Combine(Environment.CurrentDirectory, logDirName);

        if (!Directory.Exists(dirPath))
        {
            Directory.CreateDirectory(dirPath);
        }
    }
    /// <summary>
    /// ログを文字列で生成する
    /// </summary>
    /// <param name="name">プログラム名</param>
    /// <param name="type">ログ種類：システム、入力、表示、ネットワークなど</param>
    /// <param name="message">メッセージ</param>
    public static string CreateStringLogFormat(string name, string type, string message)
    {
        string timestamp = DateTime.Now.ToString(timestampFormat);

        // Produces "[timestamp][name] <type> message", so name "App", type "DB" and message "ok"
        // give "[...][App] <DB> ok".
        return
            $"[{timestamp}][{name}] <{type}> {message}";
    }
    /// <summary>
    /// ログ出力
    /// </summary>
    /// <param name="name">プログラム名</param>
    /// <param name="type">ログ種類：システム、入力、表示、ネットワークなど</param>
    /// <param name="message">メッセージ</param>
    public static void Logging(string name, string type, string message)
    {
        Append(CreateStringLogFormat(name, type, message));
    }
    /// <summary>
    /// ログファイルにメッセージを追記する
    /// </summary>
    /// <param name="message">追記するメッセージ</param>
    public static void Append(string message)
    {
        // Each day gets its own yyyyMMdd.log file, so lines written after midnight go into a new
        // file.
        string filename = DateTime.Now.ToString("yyyyMMdd") + ".log";
        string fullpath = Path.Combine(Environment.CurrentDirectory, logDirName, filename);

        try
        {
            File.AppendAllText(fullpath, message + Environment.NewLine);
        }
        catch (Exception e)
        {
            // Failures are printed to the console and swallowed, so a logging error does not reach
            // the caller.
            Console.WriteLine("MyLogger.Append : " + e.Message);
        }
    }
}
