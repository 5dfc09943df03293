/*
 * Links this tool to a server through a custom URL scheme. RecvDataFromServer turns the launch
 * argument into a JSON URL and downloads server data into serverCoopInfo. SendDataToServer merges
 * that data into the saved collected data, recomputes result 205, saves, uploads and opens the
 * result page. SendDataToServer uses serverCoopInfo as it stands, so it expects an earlier
 * RecvDataFromServer call on the same instance. SetCustomUrlScheme writes or removes the registry
 * key behind the scheme.
 */
using System.Diagnostics;
using System.Web;
using Microsoft.Win32;

namespace ICTDiagTool;

public class CustomUrlSchemeProc
{
    public string rnd { get; set; }
    public ServerCoopInfo serverCoopInfo { get; set; }
    private Logger logger { get; set; }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public CustomUrlSchemeProc()
    {
        rnd = "";
        serverCoopInfo = new ServerCoopInfo();
        logger = new Logger();
    }
    /// <summary>
    /// カスタムURLスキームの引数からJSONファイルのURLを作成して、
    /// サーバーからJSONファイルをダウンロードする。
    /// </summary>
    /// <param name="CustomUrlArg"></param>
    /// <returns></returns>
    public bool RecvDataFromServer(string CustomUrlArg)
    {
        bool ret = false;
        string arg = "";
        string jsonurl = "";
        int StartIndex = -1;
        AppSettings appsetting = new AppSettings();
        logger.WriteLog("カスタムURLスキーム引数 = " + CustomUrlArg, Logger.LogLevel.Info);
        // The JSON URL prefix comes from the embedded settings. If they fail to load, nothing else
        // is tried and false is returned.
        if(appsetting.Load(""))
        {
            jsonurl = appsetting.CoopJsonURL;
        }
        else
        {
            logger.WriteLog("設定ファイルからJSONファイルのURLが取得できませんでした。", Logger.LogLevel.Error);
            return false;
        }
        /* ict-shindan:// */
        if (CustomUrlArg.StartsWith("ict-shindan://"))
        {
            arg = HttpUtility.UrlDecode(CustomUrlArg);
            arg = arg.Trim('/');
            arg = arg.Trim();
            StartIndex = arg.IndexOf("rnd=");
            if (StartIndex != -1)
            {
                rnd = arg.Substring(StartIndex + 4).Trim();
                // An empty rnd returns false with no log entry, and so does an argument without
                // the scheme prefix.
                if(rnd.Length > 0)
                {
                    jsonurl = jsonurl + rnd + ".json";
                    // The async download runs on the thread pool, and Result blocks until it
                    // finishes. An exception from it surfaces from this method as an
                    // AggregateException.
                    ret = Task.Run(async () => await serverCoopInfo.GetServerCoopInfo(jsonurl)).Result;
                    if(!ret)
                    {
                        logger.WriteLog("サーバーからJSONファイルがダウンロードできませんでした。", Logger.LogLevel.Error);
                    }
                }
            }
            else
            {
                logger.WriteLog("カスタムURLスキームの引数からJSONファイル名が取得できませんでした。", Logger.LogLevel.Error);
            }
        }
        return ret;
    }
    /// <summary>
    /// 取得した情報をマージして、サーバーに送信する。
    /// </summary>
    /// <returns></returns>
    public bool SendDataToServer()
    {
        bool ret = false;
        TransferData logdata = new TransferData();
        if (!logdata.Load(""))
        {
            logger.WriteLog("診断結果データ(CollectedData.json)が読み込みできませんでした。", Logger.LogLevel.Error);
            return false;
        }
        /* メール漏洩情報をマージ */
        logdata.Data.SecurityInfo.hibpErrorFlg = serverCoopInfo.hibpErrorFlg;
        logdata.Data.SecurityInfo.MailLeak = serverCoopInfo.hibp;
        string DiagnosisJson = "";
        // When -outsideresource is among the command-line arguments, Diagnosis.json is read from
        // the Config folder beside the executable. Otherwise Load receives an empty path.
        int index = Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource");
        DiagnosisProc diagnosisProc = new DiagnosisProc();
        if (index == -1)
        {
            DiagnosisJson = "";
        }
        else
        {
            DiagnosisJson = AppContext.BaseDirectory.TrimEnd('\\') + "\\Config\\Diagnosis.json";
        }
        ret = diagnosisProc.Load(DiagnosisJson);
        // The diagnosis data is filled whether or not Load succeeded; only the id 205 result
        // depends on ret.
        diagnosisProc.diagDataRef.SetDiagData(logdata.Data);
        if (ret)
        {
            /* メール漏洩診断結果を更新 */
            index = logdata.Data.DiagnosisResult.results.FindIndex(result => result.id == 205);
            // FindIndex finds only the first result with id 205, so only that entry is removed
            // before the new one is appended.
            if (index >= 0)
            {
                var item = logdata.Data.DiagnosisResult.results[index];
                logdata.Data.DiagnosisResult.results.Remove(item);
            }
            var leakResult = new DiagnosisResult.DiagnosisData();
            leakResult.id = 205;
            leakResult.evaluation = diagnosisProc.Diagnose(205);
            // An evaluation of "@" from Diagnose is stored as "-"; any other value is kept as it
            // is.
            if (leakResult.evaluation == "@")
            {
                leakResult.evaluation = "-";
            }
            leakResult.appendix = "";
            logdata.Data.DiagnosisResult.results.Add(leakResult);
        }
        /* JSONファイルの保存 */
        if (!logdata.Save(""))
        {
            logger.WriteLog("診断結果データ(CollectedData.json)にメール漏洩情報が追加できませんでした。", Logger.LogLevel.Error);
            return false;
        }
        /* JSONファイルを送信 */
        ret = Task.Run(async () => await logdata.Send("", serverCoopInfo.presigned)).Result;
        if (ret)
        {
            string ResultURL = "";
            AppSettings appsetting = new AppSettings();
            appsetting.Load("");
            // CoopResultURL is a format string: {0} receives uid and {1} receives timestamp.
            ResultURL = String.Format(appsetting.CoopResultURL, serverCoopInfo.uid, serverCoopInfo.timestamp);
            /* Webブラウザで表示 */
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = ResultURL,
                    UseShellExecute = true
                });
            }
            catch (Exception e1)
            {
                ret = false;
                logger.WriteLog("Webブラウザが起動できませんでした。", Logger.LogLevel.Error);
                logger.WriteLog(e1.ToString(), Logger.LogLevel.Error);
            }
        }
        else
        {
            logger.WriteLog("サーバーに診断結果を送信できませんでした。", Logger.LogLevel.Error);
        }
        return ret;
    }

    /// <summary>
    /// カスタムURLスキームのレジストリ登録(管理者権限必要)
    /// </summary>
    /// <param name="enable">true　:　URL スキームを有効にする</param>
    /// <remarks>true時は、実行ファイルへのパスを実行ファイルから取得する</remarks>
    public bool SetCustomUrlScheme(bool enable)
    {
        bool retBool = true;
        string message = "";
        string com = "";
        try
        {
            
            if (enable)
            {

                using RegistryKey regkey = Registry.ClassesRoot.CreateSubKey("ict-shindan");
                regkey.SetValue("URL Protocol", "");
                using RegistryKey regkey2 = regkey.CreateSubKey(@"shell\open\command");
                // The command quotes the current executable path and adds %1, so the launched URL
                // reaches the program as a command-line argument.
                com = string.Format("\"{0}\" %1", Environment.ProcessPath);
                regkey2.SetValue(null, com);
            }
            else
            {
                // The key is opened only to check that it exists, and it is closed before
                // DeleteSubKeyTree. Disabling a scheme that is not registered succeeds without any
                // change.
                RegistryKey? regkey = Registry.ClassesRoot.OpenSubKey("ict-shindan");
                if(regkey != null)
                {
                    regkey.Close();
                    Registry.ClassesRoot.DeleteSubKeyTree("ict-shindan");
                }
            }
        }
        catch (Exception e1)
        {
            if(enable)
            {
                message = "カスタムURLスキームの設定をONにできませんでした。";
            }
            else
            {
                message = "カスタムURLスキームの設定をOFFにできませんでした。";
            }
            logger.WriteLog(message, Logger.LogLevel.Error);
            logger.WriteLog(e1.ToString(), Logger.LogLevel.Error);
            retBool = false;
        }
        return retBool;
    }
}
