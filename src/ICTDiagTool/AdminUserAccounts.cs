/*
 * Holds a list of IP address, user name and password entries read from a JSON file; Load replaces
 * the list only when parsing succeeds.
 */
namespace ICTDiagTool;

public class AdminUserAccounts
{
    /// <summary>
    /// Built from the application base directory, with any trailing backslash removed, plus
    /// Config\LogonInfo.json, so exactly one separator comes before Config.
    /// </summary>
    public static readonly string JSON_PATH = AppContext.BaseDirectory.TrimEnd('\\') + "\\Config\\LogonInfo.json";
    /// <summary>
    /// ログオン情報格納用リスト
    /// </summary>
    public List<LogonData> logonData { get; set; }
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public AdminUserAccounts()
    {
        logonData = new List<LogonData>();
    }
    
    /// <summary>
    /// JSONファイルからログオン情報をロードするための関数
    /// </summary>
    /// <param name="Path"></param>
    /// <returns>ファイルが見つからない場合はfalseを返却</returns>
    public bool Load(string Path)
    {
        AdminUserAccounts temporary = new AdminUserAccounts();
        if (Path.Length == 0)
        {
            Path = JSON_PATH;
        }
        // Parsing goes into a separate instance, so on failure the current logonData list is left
        // as it was and false is returned.
        if (!JsonParser.Load<AdminUserAccounts>(ref temporary, Path))
        {
            return false;
        }
        logonData = temporary.logonData;
        return true;
    }
    
    /// <summary>
    /// ログオン情報構造体
    /// </summary>
    public struct LogonData
    {
        /// <summary>
        /// IPアドレス(192.168.0.112など)
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// ユーザー名(Administratorなど)
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// パスワード
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LogonData()
        {
            IPAddress = "";
            UserName = "";
            Password = "";
        }
    }
}
