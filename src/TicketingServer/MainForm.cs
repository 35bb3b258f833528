/*
 * Shows the reception terminals registered in the database in a grid and, on their commands over
 * TCP, issues tickets through the dispenser (Koufuki). MainForm_Load fills items and the grid rows
 * at the same indices, connects the dispenser, then starts the listener and the 100 ms timer. Each
 * tick runs on the UI thread: it accepts waiting clients, polls every session, drops the ones that
 * failed or closed, processes the commands that Receive queued, and replies on the command's own
 * session. It then redraws the rows flagged IsChanged. The sessions map gives null for a session
 * until its CONNECT names a registered terminal.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace TicketingServer
{
    /// <summary>
    /// 端末の一覧を表示し、端末からのコマンドを受けて発券する画面
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// 設定のキー名 : 端末を待ち受けるポート番号
        /// </summary>
        private const string KEY_LISTEN_PORT = "ListenPort";

        /// <summary>
        /// 端末の一覧（Dgvの行と同じ並び）
        /// </summary>
        private readonly List<DgvItem> items = new List<DgvItem>();

        /// <summary>
        /// 接続中のセッションと、CONNECT済みならその端末
        /// </summary>
        private readonly Dictionary<TcpSession, DgvItem> sessions = new Dictionary<TcpSession, DgvItem>();

        /// <summary>
        /// 処理待ちキュー
        /// </summary>
        private readonly Queue<CommandQueue> queue = new Queue<CommandQueue>();

        /// <summary>
        /// 端末の接続を待ち受けるリスナー
        /// </summary>
        private TcpListener listener;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            // Application.Run is given no form, so the form shows itself.
            this.Show();
        }

        /// <summary>
        /// 端末の読込み、交付機の接続、待ち受けの開始
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Rows come back as [設定端末] then [CodeI], sorted by terminal code, so the grid shows
            // terminals in that order.
            List<object> list = DbOperater.Extract("SELECT [設定端末], [CodeI] FROM [汎用マスタ] WHERE [ID] = 'PTL00' ORDER BY [設定端末] ASC;");
            foreach (object l in list)
            {
                object[] record = (object[])l;
                // A NULL CodeI arrives as DBNull, which the as int? cast turns into null, so color
                // code 0 is used; [設定端末] must not be NULL, because the string cast fails on
                // DBNull.
                items.Add(new DgvItem { Name = (string)record[0], Color = MyUtil.Int2ColorType(record[1] as int? ?? 0), IP = string.Empty });
                // Rows.Add returns the new row's index, which equals the item's index in items
                // because rows are added only here.
                ShowRow(dgvTerminal.Rows.Add());
            }

            // A failed connection only shows a message and the server still listens; later TICKET
            // commands then get ERROR whenever Koufuki.Ticket returns false.
            if (!Koufuki.Connect())
            {
                lblStatus.Text = "交付機に接続できませんでした。";
            }

            // int.Parse throws when the ListenPort key is missing or not a number, and then
            // neither the listener nor the timer starts.
            listener = new TcpListener(IPAddress.Any, int.Parse(ConfigurationManager.AppSettings[KEY_LISTEN_PORT]));
            listener.Start();
            // The timer starts last, so no tick can reach listener.Pending while listener is still
            // null.
            timer.Start();
        }

        /// <summary>
        /// 交付機を切断し、セッションと待ち受けを閉じて終了する
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stopping the timer first keeps any later tick from using the closed sessions or the
            // stopped listener.
            timer.Stop();
            Koufuki.Disconnect();

            foreach (TcpSession session in sessions.Keys)
            {
                session.Close();
                session.Dispose();
            }
            sessions.Clear();

            // listener stays null when Load threw before creating it.
            if (listener != null)
            {
                listener.Stop();
            }

            // The message loop was started with no form, so closing this form alone does not end
            // it.
            Application.Exit();
        }

        /// <summary>
        /// 接続の受付、セッションのチェック、コマンドの処理、変更された行の再描画
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Pending is true only while AcceptTcpClient can return at once, so the tick never
            // blocks; each new session starts mapped to null.
            while (listener.Pending())
            {
                sessions.Add(new TcpSession(listener.AcceptTcpClient(), Receive), null);
            }

            // ToList takes a copy because dropped sessions are removed from the dictionary inside
            // this loop.
            foreach (TcpSession session in sessions.Keys.ToList())
            {
                bool broken = false;
                try
                {
                    session.Poll();
                }
                catch (JsonException ex)
                {
                    // Data that is not valid JSON is only logged, and the session stays open.
                    MyLogger.Logging("発券君", "受信", "コマンドではありません：" + ex.Message);
                }
                catch (Exception ex)
                {
                    // A connection that fails to read is dropped like a closed one.
                    MyLogger.Logging("発券君", "受信", ex.Message);
                    broken = true;
                }

                // When the session had CONNECTed, its terminal's IP is blanked and flagged, so the
                // redraw loop below shows the loss in this same tick.
                if (broken || session.closed)
                {
                    DgvItem item = sessions[session];
                    if (item != null)
                    {
                        item.IP = string.Empty;
                        item.IsChanged = true;
                    }
                    sessions.Remove(session);
                    session.Dispose();
                }
            }

            while (queue.Count > 0)
            {
                CommandQueue command = queue.Dequeue();
                // A session dropped above has nobody to answer.
                if (!sessions.ContainsKey(command.Session))
                {
                    continue;
                }

                try
                {
                    // Each failure is logged and the loop moves on, so one failing reply does not
                    // hold back the rest of the queue.
                    Process(command);
                }
                catch (Exception ex)
                {
                    MyLogger.Logging("発券君", "送信", ex.Message);
                }
            }

            // Index i is also the grid row, because Load appended items and rows together.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].IsChanged)
                {
                    ShowRow(i);
                    items[i].IsChanged = false;
                }
            }
        }

        /// <summary>
        /// 受信したコマンドを処理待ちキューに格納する
        /// </summary>
        private void Receive(TcpSession session, HakkenKunCommand cmd)
        {
            if (cmd == null)
            {
                MyLogger.Logging("発券君", "受信", "コマンドではない受信データを破棄しました。");
                return;
            }

            // The session travels with the command, so the reply goes back on the connection that
            // sent it; Color is left unset here, and the TICKET case fills it in.
            queue.Enqueue(new CommandQueue(session)
            {
                Type = cmd.Type,
                ID = cmd.ID,
                Name = cmd.Name,
                Gender = cmd.Gender,
                MeiboID = cmd.MeiboID,
                Message = cmd.Message
            });
        }

        /// <summary>
        /// コマンドを処理して、端末に応答する
        /// </summary>
        private void Process(CommandQueue command)
        {
            DgvItem item;

            switch (command.Type)
            {
                case CommandType.CONNECT:
                    // Name holds the terminal's code.
                    item = items.Find(i => i.Name == command.Name);
                    // With an unknown code, the session keeps its earlier mapping, which is null
                    // if it never CONNECTed.
                    if (item == null)
                    {
                        Reply(command, CommandType.ERROR, "登録されていない端末です：" + command.Name);
                        break;
                    }
                    // Several sessions may map to the same terminal; the IP shown is the one from
                    // the last CONNECT, and closing any of those sessions blanks it.
                    sessions[command.Session] = item;
                    item.IP = command.Session.GetClientIPAddress().ToString();
                    item.IsChanged = true;
                    Reply(command, CommandType.CONNECT, string.Empty);
                    break;

                case CommandType.TICKET:
                    // The indexer cannot throw, because the tick skipped commands whose session it
                    // had removed; a null value means no CONNECT yet.
                    item = sessions[command.Session];
                    if (item == null)
                    {
                        Reply(command, CommandType.ERROR, "接続されていない端末です。");
                        break;
                    }
                    // The color comes from the terminal's master row, not from the command.
                    command.Color = item.Color;
                    if (!Koufuki.Ticket(command.Gender))
                    {
                        Reply(command, CommandType.ERROR, "交付機で発券できませんでした。");
                        break;
                    }
                    // The reply is sent before the label and the log are updated; if Send throws,
                    // the tick logs the error and both of those are skipped, though the dispenser
                    // has already issued the ticket.
                    Reply(command, CommandType.TICKET, string.Empty);
                    lblTicket.Text = MyUtil.GetGenderName(command.Gender);
                    lblTicket.BackColor = MyUtil.GetColorObject(command.Color);
                    MyLogger.Logging("発券君", "発券", item.Name + " " + lblTicket.Text + " " + command.MeiboID);
                    break;

                // A terminal's ERROR gets no answer, and any other type is dropped without a
                // reply.
                case CommandType.ERROR:
                    MyLogger.Logging("発券君", "端末エラー", command.Message);
                    break;
            }
        }

        /// <summary>
        /// 同じIDで端末に応答する
        /// </summary>
        private void Reply(CommandQueue command, CommandType type, string message)
        {
            // Echoing the command's ID lets the terminal pair this answer with its request.
            command.Session.Send(new HakkenKunCommand { Type = type, ID = command.ID, Message = message });
        }

        /// <summary>
        /// 1行を端末の内容で描画する
        /// </summary>
        private void ShowRow(int index)
        {
            DgvItem item = items[index];
            DataGridViewRow row = dgvTerminal.Rows[index];

            row.Cells[colName.Index].Value = item.Name;
            row.Cells[colColor.Index].Style.BackColor = MyUtil.GetColorObject(item.Color);
            // Setting the selection color too keeps the terminal's color visible while its row is
            // selected.
            row.Cells[colColor.Index].Style.SelectionBackColor = MyUtil.GetColorObject(item.Color);
            row.Cells[colIP.Index].Value = item.IP;
        }
    }
}
