/*
 * Holds the server endpoint, the URLs, the computer-name switch and the scan thread count. Load
 * fills them from a JSON source through JsonParser, and a failed load leaves every current value
 * unchanged.
 */
namespace ICTDiagTool;

public class AppSettings
{

    /// <summary>
    /// 認証サーバーのエンドポイントを格納
    /// </summary>
    public string AuthServer { get; set; }
    /// <summary>
    /// コンピュータ名を取得するかを設定(最初はfalse)
    /// </summary>
    public bool GetComputerName { get; set; }

    /// <summary>
    ///　ネットスキャンのスレッド数
    /// 0か不正な値だったら50台で実施
    /// </summary>
    public int SendArpThreadNum { get; set; }

    /// <summary>
    /// 情報提供へのURL
    /// </summary>
    public string InformationURL { get; set; }
    
    /// <summary>
    /// 速度計測かURL
    /// </summary>
    public string SpeedCheckURL { get; set; }

    /// <summary>
    /// ユーザ情報登録画面へのURL
    /// </summary>
    public string UserRegistURL { get; set; }

    /// <summary>
    /// 診断結果画面へのURL
    /// </summary>
    public string CoopResultURL { get; set; }
    /// <summary>
    /// 診断結果JSONファイルのURL
    /// </summary>
    public string CoopJsonURL { get; set; }
    /// <summary>
    /// マイページへのURL
    /// </summary>
    public string MyPageURL { get; set; }
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public AppSettings()
    {
        AuthServer = "";
        GetComputerName = false;
        // Starts at 50. Load copies the parsed value as it is, so this class never checks the
        // range of this value.
        SendArpThreadNum = 50;
        InformationURL = "";
        SpeedCheckURL = "";
        UserRegistURL = "";
        CoopResultURL = "";
        CoopJsonURL = "";
        MyPageURL = "";
    }



    public bool Load(string Path)
    {

        AppSettings l_temp = new AppSettings();
        // 引数が空なら、埋め込みリソースの設定ファイルを使用する
        if (Path.Length == 0)
        {
            // The substitute is a dotted resource name, not a file path, and JsonParser.Load
            // receives it in place of a path.
            Path = "ICTDiagTool.Properties.Config.Config.json";
        }
        // ロード実行
        if (!JsonParser.Load<AppSettings>(ref l_temp, Path))
        {
            // ロード実行に失敗したとき
            return false;
        }
        // Fields are copied one by one, and only after a successful parse. A property added to
        // this class needs a matching line here, or Load will never set it.
        AuthServer = l_temp.AuthServer;
        GetComputerName = l_temp.GetComputerName;
        SendArpThreadNum = l_temp.SendArpThreadNum;
        InformationURL = l_temp.InformationURL;
        SpeedCheckURL = l_temp.SpeedCheckURL;
        UserRegistURL = l_temp.UserRegistURL;
        CoopResultURL = l_temp.CoopResultURL;
        CoopJsonURL = l_temp.CoopJsonURL;
        MyPageURL = l_temp.MyPageURL;

        return true;
    }
}
