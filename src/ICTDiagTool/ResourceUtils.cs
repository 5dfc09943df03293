/*
 * Extracts embedded manifest resources to folders on disk, builds the diagnosis result page from
 * an HTML template, and draws a pill-shaped WinForms button. CopyResourceFileAll filters the
 * assembly's resource names by prefix and hands each one to CopyResourceFile, which turns the
 * dotted name into a folder path and writes the file. CreateHtml loads the survey and diagnosis
 * definitions and the template, either built in or from the Config and Resource folders when the
 * -outsideresource switch is given. It then fills one template section per category through
 * GetChartData and CreateResultItem and writes DiagResult.html into SavePath. DeleteHtml and
 * DeleteResource remove those outputs, so SavePath must be set before CreateHtml or DeleteHtml
 * does anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using File = System.IO.File;
using Path = System.IO.Path;

namespace ICTDiagTool
{
    public class ResourceUtils
    {
        /// <summary>
        /// 指定したリソースファイルを全て取得
        /// </summary>
        /// <param name="resourceName">"Hoge.Resources."</param>
        /// <param name="targetFolder">"C:\Fuga\hoge"</param>
        /// <returns>
        /// true=正常
        /// false=異常
        /// </returns>
        public static bool CopyResourceFileAll(string resourceName, string targetFolder)
        {
            // Every embedded resource name in the running assembly; only those under the prefix
            // are used below.
            string[] resourceFileNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            bool bRtn = true;

            // An empty prefix falls back to the project's default resource namespace.
            if (resourceName.Length == 0)
            {
                resourceName = "ICTDiagTool.Properties.Resources.";
            }

            if (targetFolder.Length == 0)
            {
                // Trimming the trailing backslash of the base directory keeps exactly one
                // separator before "Resource".
                targetFolder = AppContext.BaseDirectory.TrimEnd('\\') + @"\Resource";
            }
            // The top folder is created up front, so it exists even when no resource matches the
            // prefix.
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }

            try
            {
                foreach (string resourcePath in resourceFileNames)
                {
                    if (!resourcePath.StartsWith(resourceName))
                    {
                        continue;
                    }
                    // HTML resources are not extracted; CreateHtml reads its template straight
                    // from the assembly unless -outsideresource is given.
                    if (resourcePath.EndsWith(".html") == true)
                    {
                        // 除外
                        continue;
                    }
                    // A failed item does not stop the loop: the remaining resources are still
                    // copied and the method reports false at the end.
                    if (!CopyResourceFile(resourceName, resourcePath, targetFolder))
                    {
                        bRtn = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping the loop is logged and turns the result into false.
                Logger log = new();
                log.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                bRtn = false;
            }
            return bRtn;
        }

        /// <summary>
        /// Writes one resource to disk: text types (.css, .js, .html, .csv) are reread and written
        /// as UTF-8 text, image types are copied byte for byte, and any other extension writes
        /// nothing yet still returns true. It returns false when the resource lies outside the
        /// prefix or when any step throws.
        /// </summary>
        public static bool CopyResourceFile(string resourceName, string resourcePath, string targetFolder)
        {
            bool bRtn = false;
            int pos = -1;
            string fileName = "";
            string filePath = "";
            Stream? resourceStream = null;
            StreamReader? resourceText = null;
            BinaryWriter? resourceData = null;
            byte[]? buff = null;

            if (resourceName.Length == 0)
            {
                resourceName = "ICTDiagTool.Properties.Resources.";
            }
            // The prefix must end with a dot so that the slice below starts at the first name
            // segment, e.g. prefix "ICTDiagTool.Properties.Resources" and resource
            // "ICTDiagTool.Properties.Resources.css.site.css" give "css.site.css".
            if (!resourceName.EndsWith('.'))
            {
                resourceName += ".";
            }

            if (targetFolder.Length == 0)
            {
                targetFolder = AppContext.BaseDirectory.TrimEnd('\\') + @"\Resource";
            }

            try
            {
                if (!resourcePath.StartsWith(resourceName))
                {
                    return false;
                }
                pos = resourceName.Length;
                // fileName is the part of the resource name after the prefix.
                fileName = resourcePath[pos..];
                // Every dot after the prefix becomes a folder separator, so "css.site.css" maps to
                // css\site\css; the extension is restored by turning the last separator back into a
                // dot.
                filePath = targetFolder + @"\" + fileName.Replace('.', '\\');
                // Both LastIndexOf calls read the unchanged filePath, so the dot goes exactly
                // where the last separator was removed. E.g. target "C:\App\Resource" and
                // "images.common.icon.svg" give "C:\App\Resource\images\common\icon\svg", then
                // "C:\App\Resource\images\common\icon.svg". A name such as "lib.a.min.js" ends up
                // as lib\a\min.js.
                filePath = filePath.Remove(filePath.LastIndexOf('\\'), 1).Insert(filePath.LastIndexOf('\\'), ".");

                // Text resources are decoded by StreamReader and rewritten with Encoding.UTF8,
                // which writes a byte order mark; WriteLine also adds a trailing line break.
                if ((fileName.EndsWith(".css")) 
                 || (fileName.EndsWith(".js")) 
                 || (fileName.EndsWith(".html"))
                 || (fileName.EndsWith(".csv")))
                {
                    // Creates every folder derived from the dotted name; folders that already
                    // exist are left as they are.
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    // GetManifestResourceStream returns null for an unknown name, and the
                    // StreamReader constructor then throws, which the catch below turns into
                    // false.
                    resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath);
                    resourceText = new(resourceStream);
                    using StreamWriter sw = new(filePath, false, Encoding.UTF8);
                    sw.WriteLine(resourceText.ReadToEnd());
                    // These explicit Close calls and the ones in finally may both run; closing an
                    // already closed reader or stream has no further effect.
                    sw.Close();
                    resourceText.Close();
                    if (resourceStream != null)
                    {
                        resourceStream.Close();
                    }
                }
                else if ((fileName.EndsWith(".svg"))
                      || (fileName.EndsWith(".jpg"))
                      || (fileName.EndsWith(".jpeg"))
                      || (fileName.EndsWith(".png")))
                {

                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath);
                    BinaryReader br = new(resourceStream);
                    resourceData = new(new FileStream(filePath, FileMode.Create));
                    buff = new byte[br.BaseStream.Length];
                    br.Read(buff, 0, buff.Length);
                    resourceData.Write(buff);
                    resourceData.Close();
                    br.Close();
                    if (resourceStream != null)
                    {
                        resourceStream.Close();
                    }
                }

                // Also reached for extensions in neither list, where no file is written.
                bRtn = true;
            }
            catch (Exception ex)
            {
                Logger log = new();
                log.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                bRtn = false;
            }
            finally
            {
                // Releases whatever is still open when an exception interrupted one of the
                // branches above.
                resourceData?.Close();
                resourceText?.Close();
                resourceStream?.Close();
            }
            return bRtn;
        }

        /// <summary>
        /// 展開したリソースフォルダを削除
        /// </summary>
        /// <returns>
        /// true=正常
        /// false=異常
        /// </returns>
        public static bool DeleteResource()
        {
            string targetFolder = "";
            bool bRtn = false;

            // The same folder that CopyResourceFileAll uses by default.
            targetFolder = AppContext.BaseDirectory.TrimEnd('\\') + @"\Resource";
            // With -outsideresource the folder holds the pages that the user put there.
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource") != -1)
            {
                return true;
            }

            try
            {
                // Recursive delete of the whole folder. Any failure, including a folder that does
                // not exist, is not logged and only yields false.
                Directory.Delete(targetFolder, true);
                bRtn = true;
            }
            catch (Exception)
            {
                bRtn = false;
            }
            return bRtn;
        }
    }

    public class ResultHtml
    {
        /// <summary>
        /// One evaluated item for a category: type is "questionnaire" or "automatic", label is the
        /// logic title and value is the one-letter rank. A list of these is serialized to JSON for
        /// the radar chart and also rendered as result rows.
        /// </summary>
        public struct ChartData
        {
            public string type { get; set; }
            public string label { get; set; }
            public string value { get; set; }
            /// <summary>
            /// Starting every property at "" means items made with new() never carry null strings
            /// into the JSON or the markup.
            /// </summary>
            public ChartData()
            {
                type = "";
                label = "";
                value = "";
            }
        };
        private Logger logger;
        /// <summary>
        /// 結果HTMLファイル保存パス
        /// </summary>
        public string SavePath { get; set; }
        public string InquiryURL { get; set; }
        public bool HasCValue { get; set; }
        public ResultHtml()
        {
            logger = new Logger();
            SavePath = "";
            InquiryURL = "";
            HasCValue = false;
        }

        /// <summary>
        /// 診断出力結果HTML作成
        /// </summary>
        public bool CreateHtml(TransferData transferData, uint SafeMode)
        {
            // Builds DiagResult.html in SavePath: it loads the definitions, parses the template,
            // fills each category section with its name, radar data, score and result rows, sets
            // the summary message and icon, and saves the page. It returns false when SavePath is
            // empty or when any step throws; failed definition loads are only logged.
            bool bResult = false;
            int i;
            string jsonData = "";
            string htmlStrSrc = "";
            string strCategoryName = "";
            string cPath = "";
            string htmlPath = "";
            uint score = 0;
            uint fullmarks = 0;
            bool hasCValue = false;
            IElement? htmlElement;
            IElement? itemElement = null;
            IElement? diagElement = null;
            IHtmlDocument? htmlDoc;
            IHtmlCollection<IElement> ListElm;
            StringWriter wtr = new();
            HtmlParser pr = new();
            SurveyData surveyData = new();
            DiagnosisProc diagnosisProc = new();
            // -1 when the -outsideresource switch is absent; in that case an empty path is passed
            // to each Load call below, otherwise the matching file in the Config folder is used.
            int retSwitch = Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource");
            string configPath = "";
            List<ChartData> chartDatas = new();

            AppSettings appSetting = new();
            if (retSwitch == -1)
            {
                configPath = "";
            }
            else
            {
                configPath = AppContext.BaseDirectory.TrimEnd('\\') + @"\Config\Config.json";
            }
            appSetting.Load(configPath);

            // Checked after the settings load; an empty SavePath returns false without any log
            // entry.
            if (SavePath.Length == 0)
            {
                return false;
            }
            htmlPath = SavePath + @"\DiagResult.html";

            try
            {
                if (retSwitch == -1)
                {
                    configPath = "";
                }
                else
                {
                    configPath = AppContext.BaseDirectory.TrimEnd('\\') + @"\Config\Survey.json";
                }
                // A failed load is logged but generation goes on, so the page may come out with
                // missing categories or rows.
                bResult = surveyData.Load(configPath);
                if (bResult == false)
                {
                    logger.WriteLog("アンケート外部ファイルが読み込みできませんでした。\n" +
                                    "診断結果HTMLが正しく生成されない可能性があります。", Logger.LogLevel.Error);
                }
                if (retSwitch == -1)
                {
                    configPath = "";
                }
                else
                {
                    configPath = AppContext.BaseDirectory.TrimEnd('\\') + @"\Config\Diagnosis.json";
                }
                bResult = diagnosisProc.Load(configPath);
                if (bResult == false)
                {
                    logger.WriteLog("診断ロジック外部ファイルが読み込みできませんでした。\n" +
                                    "診断結果HTMLが正しく生成されない可能性があります。", Logger.LogLevel.Error);
                }

                // データベースの各データを参照しやすいように作る 基本的にこれを使う
                diagnosisProc.diagDataRef.SetDiagData(transferData.Data);
                diagnosisProc.diagDataRef.SetSurveyData(transferData.Data.SurveyAnswer);

                // Without the switch the template comes from the assembly, with it from the
                // Resource folder next to the executable.
                if (retSwitch == -1)
                {
                    // resources内のHTMLテンプレートを読み込む
                    Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ICTDiagTool.Properties.Resources.DiagResultTemplate.html");
                    StreamReader resourceText = new(resourceStream);
                    htmlStrSrc = resourceText.ReadToEnd();
                    resourceText.Close();
                    if (resourceStream != null)
                    {
                        resourceStream.Close();
                    }
                }
                else
                {
                    // view内にあるHTMLテンプレートを読み込む
                    htmlStrSrc = File.ReadAllText(AppContext.BaseDirectory.TrimEnd('\\') + @"\Resource\DiagResultTemplate.html", Encoding.UTF8);
                }

                htmlDoc = pr.ParseDocument(htmlStrSrc);
                // Any nonzero SafeMode disables the action and result buttons by adding an empty
                // disabled attribute.
                if (SafeMode != 0)
                {
                    // ボタンを使用不可にする
                    ListElm = htmlDoc.GetElementsByClassName("analysis-simple-actions-button");
                    foreach (IElement Elm in ListElm)
                    {
                        Elm.SetAttribute("disabled", "");
                    }
                    ListElm = htmlDoc.GetElementsByClassName("analysis-simple-result-button");
                    foreach (IElement Elm in ListElm)
                    {
                        Elm.SetAttribute("disabled", "");
                    }
                }

                // 評価軸項目
                i = 1;
                // Categories are matched to the template by position: the n-th category in
                // iteration order fills the element with id "result-category-n". The counter also
                // advances when an id is missing, so later categories keep their positions.
                foreach (var Topic in surveyData.Category)
                {
                    strCategoryName = string.Format("result-category-{0}", i);
                    htmlElement = htmlDoc.GetElementById(strCategoryName);
                    if (htmlElement != null)
                    {
                        // 評価軸アイコンと名称
                        ListElm = htmlElement.GetElementsByClassName("analysis-simple-result-title-icon");
                        // Each class lookup inside a section is changed only when it finds exactly
                        // one element; zero or several matches leave the template untouched.
                        if (ListElm.Length == 1)
                        {
                            ListElm[0].SetAttribute("alt", Topic.Value.Name);
                        }
                        ListElm = htmlElement.GetElementsByClassName("analysis-simple-result-title");
                        if (ListElm.Length == 1)
                        {
                            ListElm[0].InnerHtml += Topic.Value.Name;
                        }

                        // 評価軸レーダーチャート
                        chartDatas = GetChartData(transferData, diagnosisProc, Topic.Key);
                        jsonData = JsonParser.GetJSON(chartDatas);
                        ListElm = htmlElement.GetElementsByClassName("common-radar-graph");
                        if (ListElm.Length == 1)
                        {
                            ListElm[0].SetAttribute("data-js-radar-graph-data", jsonData);
                        }

                        // 評価軸得点
                        score = transferData.Data.DiagnosisResult.GetScore(Topic.Key, ref fullmarks);
                        ListElm = htmlElement.GetElementsByClassName("common-score-value");
                        if (ListElm.Length == 1)
                        {
                            jsonData = score.ToString();
                            ListElm[0].InnerHtml = jsonData;
                        }
                        ListElm = htmlElement.GetElementsByClassName("common-score-unit");
                        if (ListElm.Length == 1)
                        {
                            jsonData = string.Format("点/{0}点中", fullmarks);
                            ListElm[0].InnerHtml = jsonData;
                        }

                        // 評価結果配置場所
                        ListElm = htmlElement.GetElementsByClassName("result-section-survey");
                        if (ListElm.Length == 1)
                        {
                            // Survey rows are placed in the first results container of the survey
                            // section, and automatic rows in that of the diagnosis section.
                            itemElement = ListElm[0].GetElementsByClassName("analysis-simple-result-items")[0];
                        }
                        ListElm = htmlElement.GetElementsByClassName("result-section-diag");
                        if (ListElm.Length == 1)
                        {
                            diagElement = ListElm[0].GetElementsByClassName("analysis-simple-result-items")[0];
                        }

                        // 評価結果項目
                        foreach (ChartData cData in chartDatas)
                        {
                            // <div class="result-wrapper">を含むdivを複数格納する
                            jsonData = CreateResultItem(cData);
                            // Type names are compared case-insensitively; an item of any other
                            // type, or one whose section has no container, is not rendered.
                            if ((itemElement != null) && (string.Compare(cData.type, "questionnaire", true) == 0))
                            {
                                itemElement.InnerHtml += jsonData;
                            }
                            else if ((diagElement != null) && (string.Compare(cData.type, "automatic", true) == 0))
                            {
                                diagElement.InnerHtml += jsonData;
                            }
                            else
                            {
                                // nop
                            }

                            // A "C" rank in any category switches the summary to the improvement
                            // warning below.
                            if (cData.value == "C")
                            {
                                hasCValue = true;
                            }
                        }

                        // 評価結果クリア
                        chartDatas.Clear();
                    }
                    i++;
                }

                // 出力メッセージの変更・注意ボタンと上限ボタンアイコンの変更
                htmlElement = htmlDoc.GetElementById("result-message");
                // result-message must exist in the template; if it is missing, this call throws
                // and the catch turns the whole run into false.
                ListElm = htmlElement.GetElementsByClassName("analysis-simple-highlighted-text");
                if (ListElm.Length == 1)
                {
                    // The message is picked in order: SafeMode 1, SafeMode 2, any C rank, then the
                    // blue information style. Other nonzero SafeMode values disable the buttons
                    // but get the normal messages.
                    if (SafeMode == 1)
                    {
                        ListElm[0].InnerHtml = "セーフモードで起動中です。詳細な診断結果を確認するには、インターネット環境に接続の上、再実行をお願いします。";
                    }
                    else if (SafeMode == 2)
                    {
                        ListElm[0].InnerHtml = "セーフモードで起動中です。詳細な診断結果を確認するには、しばらく時間を空けてから再実行をお願いします。";
                    }
                    else if (hasCValue)
                    {
                        ListElm[0].InnerHtml = "改善が必要な項目（C評価）があります。マイページで診断結果の解説とアドバイスを確認してください。";
                    }
                    else
                    {
                        htmlElement.SetAttribute("style", "border: 1px solid #0078D4;");
                        ListElm[0].SetAttribute("style", "color: #0078D4;");
                        ListElm[0].InnerHtml = "マイページで診断結果やアドバイスを確認してください。";
                    }
                }
                ListElm = htmlElement.GetElementsByClassName("analysis-simple-highlighted-icon");
                if (ListElm.Length == 1)
                {
                    // The warning icon goes with every message except the blue information one.
                    if ((SafeMode == 1) || (SafeMode == 2) || (hasCValue))
                    {
                        ListElm[0].SetAttribute("src", "./images/common/icon_warning.svg");
                    }
                    else
                    {
                        ListElm[0].SetAttribute("src", "./images/common/icon_information.svg");
                    }
                }

                // The whole document is serialized, then written as UTF-8 to DiagResult.html,
                // replacing any earlier file.
                htmlDoc.ToHtml(wtr);
                using StreamWriter sw = new(htmlPath, false, Encoding.UTF8);
                sw.WriteLine(wtr);
                sw.Close();

                bResult = true;
            }
            catch (Exception ex)
            {
                logger.WriteLog("診断結果HTMLの生成でエラーが発生しました。", Logger.LogLevel.Error);
                logger.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// 診断出力結果削除
        /// </summary>
        public void DeleteHtml()
        {
            // With -outsideresource the pages in SavePath are the user's own and stay.
            string[] resourceFileNames = Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource") == -1 ? Assembly.GetExecutingAssembly().GetManifestResourceNames() : [];
            // Removing this prefix maps "ICTDiagTool.Properties.Resources.x" straight to
            // SavePath\x, with no dot-to-folder mapping as in CopyResourceFile.
            string resourceName = "ICTDiagTool.Properties.Resources.";
            string fileName = "";
            int pos = -1;

            if (SavePath.Length == 0)
            {
                return;
            }

            // The result page written by CreateHtml is deleted with them.
            foreach (string resourcePath in resourceFileNames.Append(resourceName + "DiagResult.html"))
            {
                // Only names under the project prefix are deleted.
                if (!resourcePath.StartsWith(resourceName))
                {
                    continue;
                }
                pos = resourceName.Length;
                fileName = resourcePath[pos..];
                try
                {
                    // File.Delete does not treat a missing file as an error; other failures are
                    // logged as warnings and the loop goes on with the next name.
                    File.Delete(SavePath + @"\" + fileName);
                }
                catch (Exception ex)
                {
                    logger.WriteLog(ex.ToString(), Logger.LogLevel.Warn);
                }
            }

            return;
        }

        /// <summary>
        /// Collects chart items for one category: a result belongs to it when its id, rounded down
        /// to the hundred, equals Category, so category keys are multiples of 100. Results without
        /// a logic entry of the same id are skipped, and the order follows the stored results.
        /// </summary>
        public List<ChartData> GetChartData(TransferData transferData, DiagnosisProc diagnosisProc, uint Category)
        {
            int diagLogicIndex = 0;
            List<ChartData> chartDatas = new();
            foreach (var result in transferData.Data.DiagnosisResult.results)
            {
                // Integer division drops the last two digits, e.g. id 305 gives 305 / 100 * 100 =
                // 300 and matches category 300.
                if (result.id / 100 * 100 == Category)
                {
                    ChartData chart = new();
                    diagLogicIndex = diagnosisProc.Logics.FindIndex(n => n.Id == result.id);

                    if (diagLogicIndex >= 0)
                    {
                        // "survey" (any case) marks a questionnaire item; "diag" and every other
                        // classification count as automatic.
                        if (string.Compare(diagnosisProc.Logics[diagLogicIndex].Classification, "survey", true) == 0)
                        {
                            chart.type = "questionnaire";
                        }
                        else if (string.Compare(diagnosisProc.Logics[diagLogicIndex].Classification, "diag", true) == 0)
                        {
                            chart.type = "automatic";
                        }
                        else
                        {
                            chart.type = "automatic";
                        }

                        chart.label = diagnosisProc.Logics[diagLogicIndex].Title;
                        // Only the first character is kept as the rank, e.g. "B2" becomes "B"; an
                        // empty evaluation stays empty.
                        if (result.evaluation.Length > 1)
                        {
                            chart.value = result.evaluation.Substring(0, 1);
                        }
                        else
                        {
                            chart.value = result.evaluation;
                        }
                        // "X" is shown as "-".
                        if (chart.value == "X")
                        {
                            chart.value = "-";
                        }
                        chartDatas.Add(chart);
                    }
                }
            }
            return chartDatas;
        }
        private static string[] pcInfoItem = { "コンピューター名", "PC機種名／型番", "PCメーカー", "CPU", "メモリー" };
        private static string[] osInfoItem = { "OS名", "バージョン", "ビルド番号", "ドメイン参加", "グループ名／ドメイン名" };
        private static string[] adapterInfoItem = { "アダプタ名", "トポロジー", "IPアドレス(v4)", "IPアドレス(v6)", "インターフェースインデックス", "インターフェースメトリック", "サブネットマスク", "デフォルトゲートウェイ", "MACアドレス", "DHCP", "DHCPサーバー", "DNSサーバー", "リンク速度(bps)", "SSID", "無線の種類", "認証方式", "暗号方式", "インターネット速度" };
        private static string[] policyInfoItem = { "パスワード最小文字数の監査", "パスワードの最小文字数の制限を緩和する", "パスワードの長さ", "パスワードの変更禁止期間", "パスワードの有効期間", "パスワードの履歴を記録する", "暗号化を元に戻せる状態でパスワードを保存する", "複雑さの要件を満たす必要があるパスワード" };
        /// <summary>
        /// Formats one result row: {0} fills data-rank, {1} the title and {2} the rank text. Since
        /// ChartData is a struct, the change to "@" below affects only this copy and not the
        /// caller's list.
        /// </summary>
        private string CreateResultItem(ChartData chartData)
        {
            string html =
"<div class=\"common-result\" data-rank=\"{0}\">\r\n" +
"  <div class=\"common-result-content\">\r\n" +
"   <span class=\"common-result-title\">{1}</span>\r\n" +
"  </div>\r\n" +
"  <div class=\"common-result-rank-container\">\r\n" +
"   <div class=\"common-result-rank-wrapper\">\r\n" +
"     <span class=\"common-result-rank\">{2}</span>\r\n" +
"     <img class=\"common-result-icon\" alt=\"⚠\" src=\"./images/common/icon_warning.svg\" />\r\n" +
"   </div>\r\n" +
"  </div>\r\n" +
"</div>\r\n\r\n";

            // An "@" rank gets data-rank "-" and the text "ログインして確認" in place of a letter.
            if (chartData.value == "@")
            {
                // Web参照のみの結果はログインして確認と表示する
                chartData.value = "-";
                html = string.Format(html, chartData.value, chartData.label, "ログインして確認");
            }
            else
            {
                html = string.Format(html, chartData.value, chartData.label, chartData.value);
            }
            return html;
        }
    }

    /// <summary>
    /// A Button drawn as a pill whose colours follow its enabled state through the properties
    /// below.
    /// </summary>
    public class RoundButton : Button
    {
        private Color enableBackColor_;
        private Color enableForeColor_;
        private Color disableBackColor_;

        /// <summary>
        /// ボタン使用可能状態の背景色
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Color EnableBackColor {
            get { return this.enableBackColor_; }
            // Each colour setter reapplies the colours at once, so a change shows without waiting
            // for the enabled state to change.
            set { this.enableBackColor_ = value; this.ReviewButtonColor(); }
        }

        /// <summary>
        /// ボタン使用可能状態の文字色
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Color EnableForeColor {
            get { return this.enableForeColor_; }
            set { this.enableForeColor_ = value; this.ReviewButtonColor(); }
        }

        /// <summary>
        /// ボタン使用不可状態の背景色
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Color DisableBackColor {
            get { return this.disableBackColor_; }
            set { this.disableBackColor_ = value; this.ReviewButtonColor(); }
        }

        [DefaultValue(true)]
        public bool EnableButton {
            // Wraps Enabled; setting Enabled directly changes the state but not the colours,
            // because only these setters call ReviewButtonColor.
            get { return base.Enabled; }
            set { base.Enabled = value; this.ReviewButtonColor(); }
        }

        /// <summary>
        /// Only the fields are set here; BackColor and ForeColor stay unchanged until one of the
        /// property setters runs.
        /// </summary>
        public RoundButton()
        {
            // 背景色：標準色－ハイパーリンク
            this.enableBackColor_ = SystemColors.HotTrack;

            // 文字色：白色
            this.enableForeColor_ = System.Drawing.Color.White;

            // 背景色：標準色－暗い灰色
            this.disableBackColor_ = System.Drawing.Color.DimGray;

            return;
        }

        /// <summary>
        /// OnPaintイベント処理
        /// </summary>
        /// <param name="pevent"></param>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            // Rebuilds the clipping region from the current client size on every paint, so the
            // shape follows resizing.
            float X = 0f;
            float Y = 0f;
            float W = this.ClientSize.Width;
            float H = this.ClientSize.Height;

            using System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            pevent.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            path.StartFigure();
            // Two half circles of diameter H are joined by the straight top and bottom edges that
            // CloseFigure adds. E.g. W=120 and H=40 put the left arc box at x 2 to 42 and the
            // right one at 78 to 118, leaving 2 pixels free on each side.
            path.AddArc(X + 2, Y, H, H, 90, 180);
            path.AddArc(W - H - 2, Y, H, H, 270, 180);
            path.CloseFigure();
            // The new Region is assigned before the old one is disposed, so the control never
            // holds a disposed region; disposing frees the previous native handle on each repaint.
            Region? oldRegion = this.Region;
            this.Region = new Region(path);
            oldRegion?.Dispose();

            base.OnPaint(pevent);

            return;
        }

        /// <summary>
        /// ボタンの配色見直し
        /// </summary>
        private void ReviewButtonColor()
        {
            // Base Enabled decides which colour set is used; a disabled button keeps its current
            // ForeColor.
            if (this.Enabled == true)
            {
                // ボタン使用可能
                this.BackColor = this.enableBackColor_;
                this.ForeColor = this.enableForeColor_;
                this.FlatAppearance.BorderColor = this.enableBackColor_;
            }
            else
            {
                // ボタン使用不可
                this.BackColor = this.disableBackColor_;
                this.FlatAppearance.BorderColor = this.disableBackColor_;
            }

            return;
        }
    }
}
