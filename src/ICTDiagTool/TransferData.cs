/*
 * Holds what is sent after a diagnosis: the terms-of-use version read from the embedded ToS.html,
 * and a bundle of collected results kept in value-type structs. The constructor fixes the default
 * JSON path next to the executable and reads the terms version. Save and Load pass the whole
 * object to JsonParser, and Send uploads a written file with HTTP PUT, logging and retrying on
 * failure. Save, Load and Send each fall back to the shared JSON_PATH when given an empty path, so
 * a file written by Save can be sent by Send without naming it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;

namespace ICTDiagTool
{
    public class TransferData
    {
        /// <summary>
        /// This is a struct, so AppInfo hands out copies. To change TosVer, copy the value, change
        /// it and assign the whole value back.
        /// </summary>
        public struct AppInformation
        {
            public string TosVer { get; set; }

            public AppInformation()
            {
                TosVer = "";
            }
        };

        /// <summary>
        /// This is also a struct, so the compiler rejects Data.PcInfo = x through the property.
        /// Read Data into a local, set the member there and assign it back to Data. The
        /// parameterless constructor creates each of the seven members with new.
        /// </summary>
        public struct CollectedData
        {
            private PCInfo pcInfo;
            private NetworkAdapterInfo netAdapter;
            private NetworkArpInfo networkArp;
            private InternetSpeedCheck speedCheck;
            private SecurityInfo securityInfo;
            private SurveyAnswer surveyAnswer;
            private DiagnosisResult diagnosisResult;

            public PCInfo PcInfo
            {
                get { return pcInfo; }
                set { pcInfo = value; }
            }

            public NetworkAdapterInfo NetAdapter
            {
                get { return netAdapter; }
                set { netAdapter = value; }
            }

            public NetworkArpInfo NetworkArp
            {
                get { return networkArp; }
                set { networkArp = value; }
            }

            public InternetSpeedCheck SpeedCheck
            {
                get { return speedCheck; }
                set { speedCheck = value; }
            }

            public SecurityInfo SecurityInfo
            {
                get { return securityInfo; }
                set { securityInfo = value; }
            }

            public SurveyAnswer SurveyAnswer
            {
                get { return surveyAnswer; }
                set { surveyAnswer = value; }
            }

            public DiagnosisResult DiagnosisResult
            {
                get { return diagnosisResult; }
                set { diagnosisResult = value; }
            }

            public CollectedData()
            {
                pcInfo = new PCInfo();
                netAdapter = new NetworkAdapterInfo();
                networkArp = new NetworkArpInfo();
                speedCheck = new InternetSpeedCheck();
                securityInfo = new SecurityInfo();
                surveyAnswer = new SurveyAnswer();
                diagnosisResult = new DiagnosisResult();
            }
        }

        public AppInformation AppInfo { get; set; }
        public CollectedData Data { get; set; }

        /// <summary>
        /// Milliseconds, passed to Thread.Sleep after each failed send attempt.
        /// </summary>
        private static int WaitSec = 5000;
        /// <summary>
        /// Total number of PUT attempts, not extra retries: with 2, one failure is followed by one
        /// more try.
        /// </summary>
        private static int RetryNum = 2;

        /// <summary>
        /// Static, and rewritten by every constructor call, including the temporary instance that
        /// Load creates.
        /// </summary>
        public static string JSON_PATH;

        public TransferData()
        {
            AppInfo = new AppInformation();
            Data = new CollectedData();
            JSON_PATH = System.Environment.GetCommandLineArgs()[0];
            // Cuts argv[0] at its last backslash: C:\Tool\ICTDiagTool.exe becomes
            // C:\Tool\Log\CollectedData.json.
            JSON_PATH = JSON_PATH.Substring(0, JSON_PATH.LastIndexOf('\\')) + @"\Log\CollectedData.json";
            GetTosVer();
        }

        /// <summary>
        /// Reads only the first line of the embedded ToS.html and keeps the text between its first
        /// two double quotes. With fewer than two quotes, TosVer stays empty. A missing resource
        /// makes StreamReader throw, and the catch also turns that into an empty version.
        /// </summary>
        public void GetTosVer()
        {
            AppInformation info = new AppInformation();
            int Pos;

            try
            {
                // 規約ファイルの先頭行を読み込む
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ICTDiagTool.Properties.Resources.ToS.html");
                StreamReader reader = new StreamReader(stream);
                string verline = reader.ReadLine();
                reader.Close();
                if (stream != null)
                {
                    stream.Close();
                }

                // 先頭行の引用符で囲まれた文字列をバージョンとして取得
                Pos = verline.IndexOf('"');
                if (Pos != -1)
                {
                    // Example: for the line <!-- "2.1" -->, the text after the first quote is 2.1"
                    // -->, and cutting at the next quote leaves 2.1.
                    verline = verline.Substring(Pos+1, verline.Length - (Pos + 1));
                    Pos = verline.IndexOf('"');
                    if (Pos != -1)
                    {
                        verline = verline.Substring(0, Pos);
                        info.TosVer = verline;
                    }
                }
            }
            catch
            {
                info.TosVer = "";
            }
            // Replaces AppInfo as a whole, since AppInformation is copied by value.
            AppInfo = info;

            return;
        }

        // 送信データをJSONに保存
        public bool Save(string Path)
        {
            string JsonPath = Path;
            // An empty Path selects JSON_PATH; a null Path throws at .Length.
            if (Path.Length == 0)
            {
                JsonPath = JSON_PATH;
            }

            // Jsonファイル保存フォルダの作成を試みる
            try
            {
                // Creates the folder part of the path, for example C:\Tool\Log. A failure is
                // ignored, and JsonParser.Save's result reports whether the write worked.
                System.IO.Directory.CreateDirectory(JsonPath.Substring(0, JsonPath.LastIndexOf('\\')));
            }
            catch (System.Exception)
            {
                // 作成できない場合は諦める
            }

            // Ver 2.0.0 JSONをオブジェクト自体から作成し変更
            if (JsonParser.Save(this, JsonPath) == false)
            {
                return false;
            }

            return true;
        }

        // JSONから送信データをロード
        public bool Load(string Path)
        {
            string JsonPath = Path;
            if (JsonPath.Length == 0)
            {
                JsonPath = JSON_PATH;
            }

            // Deserializes into a fresh instance, so a failed load leaves this object's AppInfo
            // and Data unchanged. Constructing it also resets JSON_PATH and reads the terms
            // version, but the loaded AppInfo replaces that.
            TransferData data = new TransferData();

            // Ver 2.0.0 JSONのデシリアライズ
            if (JsonParser.Load(ref data, JsonPath) == false)
            {
                return false;
            }

            AppInfo = data.AppInfo;
            Data    = data.Data;
            
            return true;
        }

        // JSONファイルの送信
        public async Task<bool> Send(string Path, string URL)
        {
            string jsonpath = Path;
            string Msg = "";
            bool Ret = false;
            using HttpClient client          = new HttpClient();
            int Count = 0;
            Logger logger = new Logger();


            if (Path.Length == 0)
            {
                jsonpath = JSON_PATH;
            }

            // The loop ends on the first 200 OK response or after RetryNum failures. Any other
            // status, including other 2xx codes, counts as a failure.
            while (Count < RetryNum)
            {
                try
                {
                    using StreamContent stream       = new StreamContent(new FileStream(jsonpath, FileMode.Open, FileAccess.Read));
                    // The file is reopened on every attempt, and the content with its stream is
                    // disposed at the end of each try block.
                    HttpResponseMessage response     = await client.PutAsync(URL, stream);
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Count++;
                        Msg = string.Format("診断結果データを送信できませんでした [試行回数:{0}/{1}]", Count, RetryNum);
                        logger.WriteLog(Msg, Logger.LogLevel.Warn);
                        Msg = string.Format("StatusCode = {0}", response.StatusCode);
                        logger.WriteLog(Msg, Logger.LogLevel.Warn);
                        // Pauses WaitSec ms by blocking the current thread before the loop checks
                        // the count again.
                        System.Threading.Thread.Sleep(WaitSec);
                    }
                    else
                    {
                        Ret = true;
                        break;
                    }
                }
                catch (System.Exception e)
                {
                    // Exceptions, such as a missing file or a network error, count as attempts the
                    // same way as a bad status.
                    Count++;
                    Msg = string.Format("診断結果データの送信で例外が発生しました [試行回数:{0}/{1}]", Count, RetryNum);
                    logger.WriteLog(Msg, Logger.LogLevel.Warn);
                    logger.WriteLog(e.ToString(), Logger.LogLevel.Warn);
                    System.Threading.Thread.Sleep(WaitSec);
                }
            }
            // True only if some attempt got 200 OK; otherwise the reasons appear only in the log.
            return Ret;
        }
    }
}
