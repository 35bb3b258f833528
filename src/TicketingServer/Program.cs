/*
 * Makes sure only one copy of the program runs, by holding a named system-wide mutex. It then
 * writes a start line to the log and adds a 'PTL00' row for every terminal code that has a 'WKU11'
 * or 'WKZ11' row in the general master table but no 'PTL00' row yet. Only after that does it start
 * the Windows Forms message loop. If the database step fails, a message is shown and the program
 * exits before any form is created. The finally block releases the mutex only if this process owns
 * it, and closes the handle in every case.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TicketingServer
{
    /// <summary>
    /// 1つのDgvに表示するコントロールのオブジェクト
    /// </summary>
    public class DgvItem
    {
        /// <summary>
        /// 名前
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 色
        /// </summary>
        public ColorType Color { get; set; }

        /// <summary>
        /// IP
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 色等が変更になったフラグ
        /// </summary>
        public bool IsChanged { get; set; }
    }

    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            string mutexName = "HakkenKun";
            // 二重起動防止
            System.Threading.Mutex mutex = new System.Threading.Mutex(false, mutexName);
            bool hasHandle = false;
            try
            {
                try
                {
                    // A zero timeout tests for ownership without blocking, so a second instance
                    // gets false straight away instead of waiting.
                    hasHandle = mutex.WaitOne(0, false);
                }
                catch (System.Threading.AbandonedMutexException)
                {
                    // An abandoned mutex means an earlier holder ended without releasing it; the
                    // wait still gives ownership to this process, so it counts as acquired.
                    hasHandle = true;
                }

                // ミューテックスを獲得できなかった場合は終了する
                if (!hasHandle)
                {
                    System.Windows.Forms.MessageBox.Show("既に起動しています。");
                    // Returning here still runs the finally block, which closes the handle but
                    // does not release it, because hasHandle is false.
                    return;
                }

                // 起動ログ
                string startLog = string.Format("---------- 発券君 起動 {0:yyyy/MM/dd HH:mm:ss} ----------", DateTime.Now);
                MyLogger.CreateDirectory();
                MyLogger.Append(startLog);

                // 端末番号に対して、パトランプ番号が設定されていない場合、DBに登録する
                try
                {
                    // DISTINCT returns each terminal code once, so no terminal gets two inserted
                    // rows; each returned row is an object array whose first column is the code.
                    List<object> list = DbOperater.Extract("SELECT DISTINCT [設定端末] FROM [汎用マスタ] WHERE ([ID]='WKU11' OR [ID]='WKZ11') AND [設定端末] NOT IN (SELECT [設定端末] FROM [汎用マスタ] WHERE [ID] = 'PTL00') ORDER BY [設定端末] ASC;");
                    if (list.Count > 0)
                    {
                        List<string> sqlList = new List<string>();
                        foreach (object l in list)
                        {
                            string terCode = (string)((object[])l)[0];
                            // Doubling quotes keeps the code inside its SQL literal, for example
                            // O'X becomes O''X; a null code joins as an empty string, giving ''.
                            string safeTerCode = terCode == null ? terCode : terCode.Replace("'", "''");
                            string sql = "INSERT INTO [汎用マスタ] ([ID], [設定端末], [CodeI]) VALUES ('PTL00', '" + safeTerCode + "', 0);";

                            sqlList.Add(sql);
                        }

                        // All the INSERT statements are passed in one call, together with their
                        // count.
                        DbOperater.Execute(sqlList, sqlList.Count);
                    }
                }
                catch(Exception er)
                {
                    MyLogger.Logging("発券君", "DB操作", er.Message);
                    System.Windows.Forms.MessageBox.Show("データベースの初期化に失敗しました。\n" + er.Message);

                    // Returning leaves the message loop unstarted; the finally block still frees
                    // the mutex.
                    return;
                }

                // フォームの呼び出し
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                new MainForm();
                // Run is called without a form, so closing a window does not end the loop; it
                // keeps running until Application.Exit or ExitThread is called.
                Application.Run();
            }
            finally
            {
                if(hasHandle)
                {
                    mutex.ReleaseMutex();
                }
                mutex.Close();
            }

        }
    }
}
