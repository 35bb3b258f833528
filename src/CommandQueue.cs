/// <summary>
/// HakkenKunCommandのコマンド情報を元に、
/// プログラム内で受け渡しがしやすいように整理したクラス
/// </summary>
public class CommandQueue
{
    /// <summary>
    /// コマンドの種類
    /// </summary>
    public CommandType Type { set; get; }

    /// <summary>
    /// コマンドのID
    /// </summary>
    public string ID { set; get; } = string.Empty;

    /// <summary>
    /// 氏名（発券データが格納されている）
    /// </summary>
    public string Name { set; get; } = string.Empty;

    /// <summary>
    /// 性別
    /// </summary>
    public GenderType Gender { set; get; }

    /// <summary>
    /// 名簿ID（発券データが格納されている）
    /// </summary>
    public string MeiboID { set; get; } = string.Empty;

    /// <summary>
    /// メッセージ（エラーコマンドはエラーメッセージが格納されている）
    /// </summary>
    public string Message { set; get; } = string.Empty;

    /// <summary>
    /// Not set from HakkenKunCommand, so it holds whatever a caller assigns.
    /// </summary>
    public ColorType Color { set; get; }

    /// <summary>
    /// TcpSessionオブジェクト
    /// </summary>
    public TcpSession Session { set; get; } = null;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="session">TcpSession</param>
    public CommandQueue(TcpSession session)
    {
        // Keeps the source session, so the reply can go back to the same client.
        this.Session = session;
    }
}
