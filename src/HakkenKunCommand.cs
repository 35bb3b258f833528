/*
 * Defines the command message that TcpSession exchanges as JSON through Newtonsoft.Json; Pack
 * serializes a command and Unpack rebuilds one, and each prints a JsonSerializationException's
 * message to the console and returns null in that case, while other JSON exceptions are not
 * caught. Each constructed instance gets a random 10-character ID of digits and lowercase letters;
 * when Unpack builds one, an ID present in the JSON overwrites the generated value.
 */
using Newtonsoft.Json;

/// <summary>
/// 発券君のコマンドデータクラス
/// </summary>
public class HakkenKunCommand
{
    /// <summary>
    /// The 36 characters from which each ID position is drawn.
    /// </summary>
    private const string ID_CHARS   = "0123456789abcdefghijklmnopqrstuvwxyz";
    private const int    ID_LENGTH  = 10;

    /// <summary>
    /// A single Random shared by all instances, which is why GenerateID locks on it.
    /// </summary>
    private static readonly System.Random random = new System.Random();

    /// <summary>
    /// コマンドの種類
    /// </summary>
    [JsonProperty("Type")]
    public CommandType Type { set; get; }

    /// <summary>
    /// コマンドのID
    /// </summary>
    [JsonProperty("ID")]
    public string ID { set; get; } = string.Empty;

    /// <summary>
    /// 氏名（発券データが格納されている）
    /// </summary>
    [JsonProperty("Name")]
    public string Name { set; get; } = string.Empty;

    /// <summary>
    /// 性別
    /// </summary>
    [JsonProperty("Gender")]
    public GenderType Gender { set; get; }

    /// <summary>
    /// 名簿ID（発券データが格納されている）
    /// </summary>
    [JsonProperty("MeiboID")]
    public string MeiboID { set; get; } = string.Empty;

    /// <summary>
    /// メッセージ（エラーコマンドはエラーメッセージが格納されている）
    /// </summary>
    [JsonProperty("Message")]
    public string Message { set; get; } = string.Empty;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public HakkenKunCommand()
    {
        // Runs for every new command, including those Json.NET creates before it fills in the
        // properties.
        this.ID = this.GenerateID(ID_LENGTH);
    }

    /// <summary>
    /// JSON文字列にシリアライズする
    /// </summary>
    /// <param name="cmd">HakkenKunCommand</param>
    /// <returns>JSONにパック後の文字列</returns>
    public static string Pack(HakkenKunCommand cmd)
    {
        string pack;

        try {
            // Formatting.None keeps the JSON on one line with no indentation.
            pack = JsonConvert.SerializeObject(cmd, Formatting.None);
        }
        catch (JsonSerializationException ex) {
            System.Console.WriteLine(ex.Message);
            pack = null;
        }

        return pack;
    }

    /// <summary>
    /// JSON文字列からデシリアライズする
    /// </summary>
    /// <param name="str">JSON文字列</param>
    /// <returns>HakkenKunCommand</returns>
    public static HakkenKunCommand Unpack(string str)
    {
        HakkenKunCommand unpack;

        try {
            // A missing JSON property keeps its default, so ID stays the generated value and the
            // strings stay empty.
            unpack = JsonConvert.DeserializeObject<HakkenKunCommand>(str);
        }
        catch (JsonSerializationException ex) {
            System.Console.WriteLine(ex.Message);
            unpack = null;
        }

        return unpack;
    }

    /// <summary>
    /// ランダムなIDの作成
    /// </summary>
    /// <param name="length">IDの長さ</param>
    /// <returns>生成したID</returns>
    public string GenerateID(int length)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder(length);

        // System.Random is not safe for concurrent use, so all draws for one ID happen under the
        // lock.
        lock (random) {
            for (int i = 0; i < length; i++) {
                // Next(36) returns 0 to 35, so every index is valid; with length 10 there are
                // 36^10 possible IDs.
                int pos    = random.Next(ID_CHARS.Length);
                char chOne = ID_CHARS[pos];
                builder.Append(chOne);
            }
        }

        return builder.ToString();
    }
}
