/*
 * Hosts the tool's start screen in a WebView2 control. It copies embedded HTML pages next to the
 * executable, then uses AngleSharp to fill the top page and the notice page with survey categories
 * and server notices, writes them back and navigates to the top page. Pages talk back with string
 * messages that start the diagnosis, open the results page or open the geolocation settings. C#
 * drives the page through ExecuteScriptAsync calls to showInfo and EnableCssClass. VersionCheck is
 * a public gate that checks connectivity, the information server and the tool version, shows error
 * pages in a DisplayMessageForm and sets SafeMode when the user picks the fallback. The shared
 * serviceInfo feeds the page builders, ShowImportantInfo and the download link.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace ICTDiagTool
{
    public partial class InitialScreenForm : UserControl
    {// ユーザーコントロール「開始画面」クラス

        /// <summary>
        /// Bit values for the Flags output of InternetGetConnectedState. For example, 0x12 is LAN
        /// (2) plus RAS installed (0x10). VersionCheck logs the raw flags in hex rather than
        /// testing these bits.
        /// </summary>
        private const uint INTERNET_CONNECTION_MODEM = 1;
        private const uint INTERNET_CONNECTION_LAN = 2;
        private const uint INTERNET_CONNECTION_PROXY = 4;
        private const uint INTERNET_CONNECTION_MODEM_BUSY = 8;
        private const uint INTERNET_CONNECTION_CONFIGURED = 0x40;
        private const uint INTERNET_CONNECTION_OFFLINE = 0x20;
        private const uint INTERNET_RAS_INSTALLED = 0x10;

        /// <summary>
        /// Built with the default Logger constructor, so only Error and Fatal entries reach the log
        /// file.
        /// </summary>
        private Logger logger;
        /// <summary>
        /// One dialog instance is reused for every error page in VersionCheck, so its DialogResult
        /// and Response carry over between checks.
        /// </summary>
        private DisplayMessageForm displayMessageForm { get; set; }
        /// <summary>
        /// Holds the notices and version data. Both page builders and ShowImportantInfo read
        /// Notice_List from here.
        /// </summary>
        private ServiceInfo serviceInfo { get; set; }
        /// <summary>
        /// Stays true until a call to ShowImportantInfo finds at least one notice marked 重要. After
        /// that, later navigations no longer show notices.
        /// </summary>
        private bool ShowImportantFlag {  get; set; }
        /// <summary>
        /// Cleared by the first CheckGeolocationService call, so the geolocation log file is reset
        /// and written at most once per control instance.
        /// </summary>
        private bool SaveGeolocationSetFlag { get; set; }
#pragma warning disable CS0108 // メンバーが継承されたメンバーを非表示にします。キーワード new がありません
        /// <summary>
        /// 0 means a normal start. VersionCheck sets 1 when the machine is offline and 2 when the
        /// server is unreachable and the user chose the fallback button (Response 2).
        /// </summary>
        [DefaultValue(0)]
        public uint SafeMode { get; set; }
#pragma warning restore CS0108 // メンバーが継承されたメンバーを非表示にします。キーワード new がありません

        // コンストラクタ
        public InitialScreenForm()
        {
            // All state is set before InitializeComponent, because InitializeComponent wires Load
            // and the WebView2 events that read it.
            logger = new Logger();
            SafeMode = 0;
            displayMessageForm = new DisplayMessageForm();
            serviceInfo = new ServiceInfo();
            ShowImportantFlag = true;
            SaveGeolocationSetFlag = true;
            InitializeComponent();
        }

        // WebBrowserの初期化
        private async void InitializeWebView2Async()
        {
            // Holds whichever page path is being checked; it is reused for both pages and the
            // final navigation.
            string htmlpath = "";

            // Every step from creating the environment to navigating sits in one try. A failure
            // anywhere, including a ParseExact error inside the page builders, shows the error box
            // and closes the parent form with Abort.
            try
            {
                // キャッシュの格納先を指定
                string cachepath = Environment.ExpandEnvironmentVariables("%windir%\\temp\\webview2cache");

                // CoreWebView2Environmentを作成
                CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, cachepath, new CoreWebView2EnvironmentOptions());

                // CoreWebView2を初期化
                await webView2_InitialScreen.EnsureCoreWebView2Async(env);

                // 各種設定
                webView2_InitialScreen.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;         // コンテキストメニューを表示するか
                webView2_InitialScreen.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;      // ブラウザアクセラレーターキー(Control+F, Control+R, Control+Mなど)を表示するか
                webView2_InitialScreen.CoreWebView2.Settings.IsStatusBarEnabled = false;                    // 右下のステータスバーを表示するか
                // Attached here rather than in the designer because CoreWebView2 only exists after
                // EnsureCoreWebView2Async completes.
                webView2_InitialScreen.CoreWebView2.NewWindowRequested += new EventHandler<CoreWebView2NewWindowRequestedEventArgs>(webView2_InitialScreen_NewWindowRequested);

                // Webページをホスティング可能な場所に置く
                string[] resourceFileName = {"ICTDiagTool.Properties.Resources.InitialScreen.html",
                                         "ICTDiagTool.Properties.Resources.Information.html",
                                         "ICTDiagTool.Properties.Resources.FAQ.html", 
                                             "ICTDiagTool.Properties.Resources.GeolocationSet.html",
                                             "ICTDiagTool.Properties.Resources.GeolocationOff.html"};
                //外部リソース使用のオプションが無いと、内蔵リソース使用
                if (Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource") == -1)
                {
                    // Without -outsideresource, each embedded page is copied out on every start.
                    // This overwrites pages that were filled in earlier.
                    foreach (string name in resourceFileName)
                    {
                        // A false result from any single copy raises IOException, which aborts
                        // startup through the catch.
                        if (!ResourceUtils.CopyResourceFile("", name, ""))
                        {
                            throw new IOException();
                        }
                    }
                }

                //トップ画面
                htmlpath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Resource\\InitialScreen.html";
                if (File.Exists(htmlpath))
                {
                    // Rewrites InitialScreen.html in place, so the navigation below loads the
                    // filled copy rather than the template.
                    CreateHtml(htmlpath);
                }
                else
                {
                    throw new FileNotFoundException();
                }

                //お知らせ詳細画面
                htmlpath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Resource\\Information.html";
                if (File.Exists(htmlpath))
                {
                    // Builds the notice detail page from the same Notice_List as the top page, so
                    // the two lists match.
                    CreateInfoListHtml(htmlpath);
                }
                else
                {
                    throw new FileNotFoundException();
                }

                //トップ画面
                htmlpath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Resource\\InitialScreen.html";
                if (File.Exists(htmlpath))
                {
                    // Setting Source starts navigation. NavigationCompleted fires when it ends,
                    // and that is where notices and the geolocation warning are applied.
                    webView2_InitialScreen.Source = new Uri(htmlpath);
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("htmlファイルが読み込みできませんでした。\nアプリケーションを終了します。",
                    "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The code that opened the parent form sees DialogResult.Abort and can tell that
                // startup failed.
                this.ParentForm.DialogResult = DialogResult.Abort;
                this.ParentForm.Close();
            }
        }

        // ユーザーコントロールのロード
        private void InitialScreenForm_Load(object sender, EventArgs e)
        {
            // This is async void and is not awaited. It returns at its first await, so TopMost
            // below is set before the page loads; NavigationCompleted clears it later.
            this.InitializeWebView2Async();
            //親画面を最前面に持ってくる
            if (this.ParentForm != null) { 
                this.ParentForm.TopMost = true; 
            }
        }

        // Webブラウザで子Webページからのメッセージを受け取る
        private void webView2_InitialScreen_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Page scripts post plain strings. Each command below must match exactly, including
            // case; unknown strings are ignored.
            string msg = e.TryGetWebMessageAsString();

            // Messages from a sender with an empty source URI are dropped.
            if (e.Source.Length > 0)
            {
                if (string.Compare(msg, "StartDiagnosis") == 0)
                {
                    StartDiagnosis();
                }
                else if (string.Compare(msg, "StartDiagnosisWithCheck") == 0)
                {
                    // The geolocation check only applies on Windows 11 with a Wi-Fi connection.
                    // Every other case starts the diagnosis directly.
                    if (OSSettings.IsWindows11() && OSSettings.IsWifiConnected())
                    {
                        if (!CheckGeolocationService())
                        {
                            string htmlPath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Resource\\InitialScreen.html";
                            // Reloads the top page instead of starting. NavigationCompleted then
                            // runs the check again and switches the page to show the Warning
                            // element.
                            webView2_InitialScreen.Source = new Uri(htmlPath);
                        }
                        else
                        {
                            StartDiagnosis();
                        }
                    }
                    else
                    {
                        StartDiagnosis();
                    }
                }
                else if (string.Compare(msg, "ViewResult") == 0)
                {
                    ViewResult();
                }
                else if (string.Compare(msg, "Geolocation") == 0)
                {
                    OSSettings.DisplayGeolocation();
                }
            }
        }

        // Webブラウザで新しいWindowが開かれる直前に、
        // jacascriptで_blankが参照されているとき。
        private void webView2_InitialScreen_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Only http and https links leave the app. Other schemes fall through to WebView2's
            // default new-window handling.
            if (e.Uri.StartsWith("http://") || e.Uri.StartsWith("https://"))
            {
                try
                {
                    ProcessStartInfo process = new();
                    process.FileName = e.Uri;
                    process.UseShellExecute = true;
                    Process.Start(process);
                    // Handled is set only after Process.Start succeeds. If the browser launch
                    // throws, WebView2 still handles the request itself.
                    e.Handled = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        // 故障診断 開始
        private void StartDiagnosis()
        {
            // The ParentForm cast that follows requires the host form to be a MainForm; any other
            // parent throws InvalidCastException.
            CustomUrlSchemeProc custom = new CustomUrlSchemeProc();
            custom.SetCustomUrlScheme(true);

            ((MainForm)this.ParentForm).ShowSurvey();
        }

        // 判定結果を確認する
        private void ViewResult()
        {
            //保存ファイル名はファイルフォーマットアプリのファイル名から決まっているので、
            //ファイルフォーマットアプリのコマンドラインパラメタのオプションでは、ファイル名を変更できない。
            //そのため、生成ファイル保存ディレクトリは変更する機能はない。そのためデフォルト値:""。
            AppSettings appsettings = new AppSettings();
            // If the settings fail to load, nothing opens and no message is shown.
            if (appsettings.Load(""))
            {
                ProcessStartInfo process = new ProcessStartInfo();
                process.FileName = appsettings.MyPageURL;
                process.UseShellExecute = true;

                Process.Start(process);
            }
        }

        // インターネット接続・サーバー・ツールバージョンのチェック
        public bool VersionCheck()
        {
            // Checks run in a fixed order: earlier Abort, internet connection, server information,
            // then tool version. A true result means the caller may continue, possibly with
            // SafeMode set to 1 or 2 by a fallback choice.
            uint versionCheckResult = 0;
            bool resvalue = false;
            uint flags = 0;
            string resultfilepath = "";

            // Fails straight away if the shared dialog was already left with Abort.
            if (displayMessageForm.DialogResult == DialogResult.Abort)
            {
                MessageBox.Show("htmlファイルが読み込みできませんでした。\nアプリケーションを終了します。",
                    "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // 端末がインターネットに接続しているか確認(32bit/64bit)
            resvalue = InternetGetConnectedState(out flags, 0);
            // The flags are written as eight hex digits; for example, LAN plus RAS gives
            // 0x00000012.
            resultfilepath = string.Format("Internet is {0}, Flags = 0x{1:X8}", resvalue, flags);
            logger.WriteLog(resultfilepath, Logger.LogLevel.Info);
            if (resvalue == false)
            {
                resultfilepath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Resource\\Error_Internet.html";
                displayMessageForm.ShowMessage(resultfilepath);
                displayMessageForm.ShowDialog();
                // Closing the dialog or choosing Response 1 stops startup. Response 2 sets
                // SafeMode 1 and skips the server and version checks. Any other OK response goes
                // on to the server check.
                if (displayMessageForm.DialogResult != DialogResult.OK || displayMessageForm.Response == 1)
                {
                    return false;
                }
                if (displayMessageForm.Response == 2)
                {
                    SafeMode = 1;
                    return true;
                }
            }

            // サーバーから情報を取得できるかチェック
            if (serviceInfo.GetInformation() == false)
            {
                resultfilepath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Resource\\Error_Server.html";
                displayMessageForm.ShowMessage(resultfilepath);
                displayMessageForm.ShowDialog();
                // Same rule as the offline case, except that Response 2 gives SafeMode 2.
                if (displayMessageForm.DialogResult != DialogResult.OK || displayMessageForm.Response == 1)
                {
                    return false;
                }
                if (displayMessageForm.Response == 2)
                {
                    //故障箇所特定モードで起動
                    SafeMode = 2;
                    return true;
                }
            }

            // 実施ツールのバージョンチェック
            versionCheckResult = serviceInfo.CheckVersionInfo();
            // Result codes: 0 means current, 1 means update needed, 2 and 3 both show the service
            // error page. Any other value falls through to true at the end.
            if (versionCheckResult == 0)
            {
                return true;
            }
            else if (versionCheckResult == 1)
            {
                resultfilepath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Resource\\Error_Version.html";
                displayMessageForm.ShowMessage(resultfilepath);
                displayMessageForm.ShowDialog();
                // The download page opens only on Response 2. Either way the method returns false,
                // so an outdated tool never continues.
                if (displayMessageForm.Response == 2)
                {
                    try
                    {
                        // ダウンロードページを起動する
                        ProcessStartInfo process = new();
                        process.FileName = serviceInfo.Tool_Info.Download_Url;
                        process.UseShellExecute = true;
                        Process.Start(process);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("ダウンロードページを表示できませんでした。");
                        logger.WriteLog("Webブラウザが起動できませんでした。", Logger.LogLevel.Error);
                        logger.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                    }
                }
                return false;
            }
            else if (versionCheckResult == 2)
            {
                resultfilepath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Resource\\Error_Service.html";
                displayMessageForm.ShowMessage(resultfilepath);
                displayMessageForm.ShowDialog();
                return false;
            }
            else if (versionCheckResult == 3)
            {
                resultfilepath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Resource\\Error_Service.html";
                displayMessageForm.ShowMessage(resultfilepath);
                displayMessageForm.ShowDialog();
                return false;
            }
            // Reached only for a version result outside 0 to 3.
            return true;
        }

        //重要なお知らせ表示
        public async void ShowImportantInfo()
        {
            // Runs after every navigation. Every notice marked 重要 in one pass is shown, and the
            // flag is only cleared when at least one was found.
            if (ShowImportantFlag)
            {
                foreach (ServiceInfo.Notices val in serviceInfo.Notice_List)
                {
                    if (val.Importance == "重要")
                    {
                        // Serializing the Id makes it a quoted, escaped JavaScript string literal;
                        // for example, an Id of n1 gives showInfo("n1");.
                        string script = $"showInfo({JsonSerializer.Serialize(val.Id)});";
                        await webView2_InitialScreen.CoreWebView2.ExecuteScriptAsync(script);
                        ShowImportantFlag = false;
                    }
                }
            }
        }

        //CSSクラス生成
        public async void CssClassSet(string id, string classname, bool Enable)
        {
            // The id and class name go inside single quotes unescaped, and the bool is lowercased
            // to a JS literal. For example, ("Warning","display_none",false) gives
            // EnableCssClass('Warning','display_none',false);.
            string script = $"EnableCssClass('{id}','{classname}',{Enable.ToString().ToLower()});";
            await webView2_InitialScreen.CoreWebView2.ExecuteScriptAsync(script);
        }



        //テンプレートから画面ソース生成
        private bool CreateHtml(string htmlPath)
        {
            // Rebuilds the top page: it loads the survey, fills CategoryList with one p per
            // category, fills Information with one li per notice, then overwrites htmlPath. Any
            // early false return leaves the file untouched.
            bool ret = false;
            string strHtml = "";
            StringWriter sw = new StringWriter();
            UInt32 cnt = 0;
            HtmlParser parser = new HtmlParser();
            IHtmlDocument document;
            string jsonpath;

            //トップ画面のテンプレート読み込み
            strHtml = System.IO.File.ReadAllText(htmlPath, System.Text.Encoding.UTF8);
            document = parser.ParseDocument(strHtml);

            //アンケートファイルの配信
            SurveyData survey = new SurveyData();

            //外部リソース使用のオプションが無いと、内蔵リソース使用
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource") == -1)
            {
                // The empty path is used with the embedded resources. With -outsideresource, the
                // survey is read from Config\Survey.json beside the executable.
                jsonpath = "";
            }
            else
            {
                jsonpath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Config\\Survey.json";
            }
            // A survey load failure stops the rebuild before any element is touched.
            ret = survey.Load(jsonpath);
            if (ret == false)
            {
                return ret;
            }

            IElement? node = document.GetElementById("CategoryList");
            if (node == null)
            {
                return false;
            }
            // A page made at an earlier start (-outsideresource keeps it) already holds the lists.
            node.InnerHtml = "";

            foreach(var val in survey.Category.Values)
            {
                IElement p_element = document.CreateElement("p");
                p_element.SetAttribute("class", "tools-start-contents-list-item-note-text");
                // Category names are inserted as InnerHtml, so any markup they contain becomes
                // page elements.
                p_element.InnerHtml = val.Name;
                node.AppendChild(p_element);
            }

            //お知らせ一覧
            node = document.GetElementById("Information");
            if (node == null)
            {
                return false;
            }
            node.InnerHtml = "";
            foreach (ServiceInfo.Notices val in serviceInfo.Notice_List)
            {
                IElement li_element = document.CreateElement("li");
                li_element.SetAttribute("class", "common-news-list-item");
                li_element.SetAttribute("data-js-common-news-item", "true");
                // The li id and the data-js-common-news values share the notice Id. For example,
                // Id n1 gives date-n1, title-n1, content-n1 and detail-button-n1, which the page
                // scripts look up.
                li_element.SetAttribute("id", val.Id);

                IElement span_element = document.CreateElement("span");
                span_element.SetAttribute("class", "common-news-list-item-date");
                strHtml = string.Format("date-{0}", val.Id);
                span_element.SetAttribute("data-js-common-news", strHtml);
                // A ten-character value with a hyphen after its first character is parsed as
                // yyyy-MM-dd and shown as yyyy年MM月dd日. Other values are shown as they are, and a
                // value that passes this test but has another shape throws.
                if (val.Date.Length == 10 && val.Date.IndexOf('-') > 0)
                {
                    DateTime date = DateTime.ParseExact(val.Date, "yyyy-MM-dd", null);
                    strHtml = date.ToString("yyyy年MM月dd日");
                }
                else
                {
                    strHtml = val.Date;
                }
                span_element.InnerHtml = strHtml;
                li_element.AppendChild(span_element);

                IElement p_element = document.CreateElement("p");
                p_element.SetAttribute("class", "common-news-list-item-title");
                strHtml = string.Format("title-{0}", val.Id);
                p_element.SetAttribute("data-js-common-news", strHtml);
                // Title and Detail are also inserted as markup, not as text.
                p_element.InnerHtml = val.Title;
                li_element.AppendChild(p_element);

                p_element = document.CreateElement("p");
                p_element.SetAttribute("class", "common-news-list-item-content");
                strHtml = string.Format("content-{0}", val.Id);
                p_element.SetAttribute("data-js-common-news", strHtml);
                p_element.InnerHtml = val.Detail;
                li_element.AppendChild(p_element);


                IElement button_element = document.CreateElement("button");
                button_element.SetAttribute("class", "common-news-list-item-detail-button");
                button_element.SetAttribute("type", "button");
                strHtml = string.Format("detail-button-{0}", val.Id);
                button_element.SetAttribute("data-js-common-news", strHtml);
                button_element.InnerHtml = "詳細を見る";
                li_element.AppendChild(button_element);
                node.AppendChild(li_element);

                cnt++;
            }

            document.ToHtml(sw);

            // The rendered page replaces the template file itself. StreamWriter.WriteLine writes
            // the StringWriter's text followed by a newline.
            StreamWriter outputfile = new StreamWriter(htmlPath, false, System.Text.Encoding.UTF8);
            outputfile.WriteLine(sw);
            outputfile.Close();

            document.Close();

            return true;
        }

        private bool CreateInfoListHtml(string htmlPath)
        {
            // Builds the notice list with the same markup as the top page's list, but it needs no
            // survey and returns false only when the Information element is missing.
            string strHtml = "";
            StringWriter sw = new StringWriter();
            HtmlParser parser = new HtmlParser();
            IHtmlDocument document;

            //お知らせ詳細画面のテンプレート読み込み
            strHtml = System.IO.File.ReadAllText(htmlPath, System.Text.Encoding.UTF8);
            document = parser.ParseDocument(strHtml);

            //お知らせ一覧
            IElement? node = document.GetElementById("Information");
            if (node == null)
            {
                return false;
            }
            // A page made at an earlier start (-outsideresource keeps it) already holds the list.
            node.InnerHtml = "";

            foreach (ServiceInfo.Notices val in serviceInfo.Notice_List)
            {
                IElement li_element = document.CreateElement("li");
                li_element.SetAttribute("class", "common-news-list-item");
                li_element.SetAttribute("data-js-common-news-item", "true");
                li_element.SetAttribute("id", val.Id);

                IElement span_element = document.CreateElement("span");
                span_element.SetAttribute("class", "common-news-list-item-date");
                strHtml = string.Format("date-{0}", val.Id);
                span_element.SetAttribute("data-js-common-news", strHtml);
                // Same date rule as in CreateHtml: a yyyy-MM-dd value becomes yyyy年MM月dd日, and any
                // other value is kept as it is.
                if (val.Date.Length == 10 && val.Date.IndexOf('-') > 0)
                {
                    DateTime date = DateTime.ParseExact(val.Date, "yyyy-MM-dd", null);
                    strHtml = date.ToString("yyyy年MM月dd日");
                }
                else
                {
                    strHtml = val.Date;
                }
                span_element.InnerHtml = strHtml;
                li_element.AppendChild(span_element);

                IElement p_element = document.CreateElement("p");
                p_element.SetAttribute("class", "common-news-list-item-title");
                strHtml = string.Format("title-{0}", val.Id);
                p_element.SetAttribute("data-js-common-news", strHtml);
                p_element.InnerHtml = val.Title;
                li_element.AppendChild(p_element);

                p_element = document.CreateElement("p");
                p_element.SetAttribute("class", "common-news-list-item-content");
                strHtml = string.Format("content-{0}", val.Id);
                p_element.SetAttribute("data-js-common-news", strHtml);
                p_element.InnerHtml = val.Detail;
                li_element.AppendChild(p_element);

                IElement button_element = document.CreateElement("button");
                button_element.SetAttribute("class", "common-news-list-item-detail-button");
                button_element.SetAttribute("type", "button");
                strHtml = string.Format("detail-button-{0}", val.Id);
                button_element.SetAttribute("data-js-common-news", strHtml);
                button_element.InnerHtml = "詳細を見る";
                li_element.AppendChild(button_element);

                node.AppendChild(li_element);
            }

            document.ToHtml(sw);

            // Overwrites Information.html with the filled page.
            StreamWriter outputfile = new StreamWriter(htmlPath, false, System.Text.Encoding.UTF8);
            outputfile.WriteLine(sw);
            outputfile.Close();

            document.Close();

            return true;
        }

        #region "Webブラウザイベント"

        //***Web pageの読み込みが終わった直後
        private void webView2_InitialScreen_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            //重要なお知らせ表示
            ShowImportantInfo();

            //親画面を最前面からとりやめる
            if (this.ParentForm != null) { 
                this.ParentForm.TopMost = false; 
            }

            // The sender is cast to WebView2. Only a successful load of a page whose URI ends in
            // initialscreen.html, in any case, updates the warning.
            if (e.IsSuccess && ((WebView2)sender).Source.ToString().ToLower().EndsWith("initialscreen.html"))
            {
                //トップページが表示されたとき
                if (OSSettings.IsWindows11() && OSSettings.IsWifiConnected())
                {
                    if (!CheckGeolocationService())
                    {
                        // Each branch passes opposite flags for Warning and StartDiag, so exactly
                        // one of the two gets display_none switched on.
                        CssClassSet("Warning", "display_none", false);
                        CssClassSet("StartDiag", "display_none", true);
                    }
                    else
                    {
                        CssClassSet("Warning", "display_none", true);
                        CssClassSet("StartDiag", "display_none", false);
                    }
                }
                else
                {
                    CssClassSet("Warning", "display_none", true);
                    CssClassSet("StartDiag", "display_none", false);
                }
            }
        }
        #endregion

        /// <summary>
        /// Queries the OS geolocation service each time. Only the first call deletes
        /// Log\GeolocationOff.log and, if the service is off, writes a fresh entry there.
        /// </summary>
        public bool CheckGeolocationService()
        {
            bool result = false;
            string filePath = "";
            string logdir = "";
            string logname = "";

            logdir = AppContext.BaseDirectory.TrimEnd('\\') + "\\Log";
            logname = "GeolocationOff.log";
            filePath = logdir + "\\" + logname;

            result = OSSettings.CheckGeolocationService();
            if(SaveGeolocationSetFlag == true)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                if (result == false)
                {
                    Logger log = new Logger(Logger.LogLevel.Info, logdir, logname);
                    log.WriteLog("「位置情報サービス」オフ", Logger.LogLevel.Info);
                }
            }
            // Cleared even when the service is on, so a later switch-off is not logged by this
            // instance.
            SaveGeolocationSetFlag = false;
            return result;
        }

        /// <summary>
        /// Returns true when the system reports a connection and writes the connection bits to
        /// Flags. Reserved is always passed as 0.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out uint Flags, uint Reserved);
    }
}
