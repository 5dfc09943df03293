/*
 * Shows an HTML file or a URL in an embedded WebView2 control. The form has an optional header
 * title and places a close button and an inquiry link in the header or the footer, as set by
 * properties that must be assigned before Show, because InitializeView reads them during Load. On
 * Load, a WebView2 environment is created with a cache folder under the Windows temp directory
 * while the panels are arranged. Only after that setup finishes is Source set from HtmlPath and
 * the title positioned. Every http/https link is passed to the system browser instead of loading
 * in the view. Text messages posted by the page can close the window, open a configured URL or
 * call OSSettings.DisplayGeolocation. Closing may ask for confirmation, delete the shown file and
 * exit the whole application, depending on CloseConfirm, DelHtmlFlag and closeMode.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace ICTDiagTool
{
    /// <summary>
    /// Webブラウザ表示画面. HTMLファイルを表示できる
    /// </summary>
    public partial class HtmlViewer : Form
    {
        /// <summary>
        /// Webブラウザで読み込みするHTMLファイルのパスを指定する
        /// </summary>
        [DefaultValue("")]
        public string HtmlPath { get; set; }

        /// <summary>
        /// Webブラウザ画面のヘッダータイトル文字列を指定する
        /// </summary>
        [DefaultValue("")]
        public string HeaderTitle
        {
            get
            {
                // There is no backing field: the title lives only in label_title.Text, so this
                // property works only after InitializeComponent, which the constructor calls last.
                return label_title.Text;
            }
            set
            {
                // Setting the title after Load does not show a header that was hidden for an empty
                // title, and it is not re-positioned until the next resize.
                label_title.Text = value;
            }
        }

        /// <summary>
        /// Webブラウザ画面で使用する「閉じる」RoundButton
        /// </summary>
        [DefaultValue(null)]
        public RoundButton CloseButton { get; set; }

        /// <summary>
        /// Webブラウザ画面で使用する「お問い合わせ」LinkLabel
        /// </summary>
        [DefaultValue("")]
        public LinkLabel InquiryLink { get; set; }

        /// <summary>
        /// ヘッダーのタイトルの位置を指定する
        /// </summary>
        [DefaultValue(ContentAlignment.MiddleCenter)]
        public ContentAlignment HeaderAlign { get; set; }

        /// <summary>
        /// Webブラウザ画面で使用する「閉じる」ボタンの位置を指定する
        /// </summary>
        [DefaultValue(ButtonPlace.Top)]
        public ButtonPlace CloseButtonPlace { get; set; }

        /// <summary>
        /// Webブラウザ画面で使用する「お問い合わせ」ボタンの位置を指定する
        /// </summary>
        [DefaultValue(ButtonPlace.Bottom)]
        public ButtonPlace InquiryButtonPlace { get; set; }

        /// <summary>
        /// Webブラウザ画面で使用する「閉じる」ボタンのクローズ動作を設定する
        /// </summary>
        [DefaultValue(CloseMode.WindowClose)]
        public CloseMode closeMode { get; set; }

        /// <summary>
        /// Webブラウザ画面で使用する「お問い合わせ」ボタンで遷移するURL
        /// </summary>
        [DefaultValue("")]
        public string InquiryURL { get; set; }

        /// <summary>
        /// Encodingを使うためWebブラウザ画面で開く一時ファイル削除フラグ
        /// </summary>
        [DefaultValue(true)]
        public bool DelHtmlFlag { get; set; }

        /// <summary>
        /// アプリ終了確認ダイアログ表示を兼用するので、使用側での実装中は抑止フラグ(ログインメニュー開いた時など)
        /// </summary>
        [DefaultValue(true)]
        bool CloseConfirm { get; set; }

        /// <summary>
        /// InitializeView uses this value to choose the panel that receives each control, and the
        /// two values cover every branch there.
        /// </summary>
        public enum ButtonPlace
        {
            Top,
            Bottom
        }

        /// <summary>
        /// 閉じるボタンのクローズ動作を設定する、ウィンドウを閉じる（サブ画面用）、アプリ終了(エラー画面)を選択
        /// </summary>
        public enum CloseMode
        {
            /// <summary>
            /// With AppClose, FormClosing calls Application.Exit after its other checks have
            /// passed, even when HtmlPath is an http/https address.
            /// </summary>
            WindowClose,
            AppClose
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HtmlViewer()
        {
            //RoundButtonを初期化(明示的にイベントハンドラを追加しないとEnter押下時に閉じなくなる)
            CloseButton = new RoundButton();
            // The handler is attached only to this RoundButton instance, so a different button
            // later assigned to CloseButton would not close the form unless the caller wires it
            // up.
            CloseButton.Click += new EventHandler(CloseButton_Click);

            InquiryLink = new LinkLabel();
            InquiryLink.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel_Clicked);

            //初期値設定 (フォームデザイナに表示するため一部重複)
            HeaderAlign = ContentAlignment.MiddleCenter;
            // Starting from an empty string instead of null lets the StartsWith and EndsWith calls
            // in FormClosing run even if no path was ever set.
            HtmlPath = "";
            InquiryURL = "";
            closeMode = CloseMode.WindowClose;
            WindowState = FormWindowState.Maximized;
            // When this is true, FormClosing deletes the local file at HtmlPath, so a caller
            // showing a shared file must set it to false, as the FAQ viewer does.
            DelHtmlFlag = true;
            // While this is true, closing a viewer whose path ends in DiagResult.html asks the
            // user first; CloseApp clears it so that closes requested by the page skip the
            // question.
            CloseConfirm = true;
            InitializeComponent();
        }

        /// <summary>
        /// 指定されたパスのHTMLをブラウザで読み込む
        /// </summary>
        public void LoadHtml()
        {
            //webView2_Contents.Navigateがパスに#を含むと表示できないので、Sourceに変更
            webView2_Contents.Source = new System.Uri(HtmlPath);
        }

        /// <summary>
        /// WebView2コントロールを初期化する
        /// </summary>
        private async Task InitializeWebView2Async()
        {
            // For example, with %windir% set to C:\Windows this becomes
            // C:\Windows\temp\webview2cache, and every viewer uses this same user data folder.
            var webView2CacheFolder = Environment.ExpandEnvironmentVariables(@"%windir%\temp" + @"\webview2cache");
            // A null browser folder makes WebView2 use the installed runtime, and the second
            // argument sets the user data folder.
            var env = await CoreWebView2Environment.CreateAsync(null, webView2CacheFolder, new CoreWebView2EnvironmentOptions());
            // EnsureCoreWebView2Async must finish before CoreWebView2 is used below. Load carries
            // on with the layout while it is pending, and waits for it before the page is set.
            await webView2_Contents.EnsureCoreWebView2Async(env);
            webView2_Contents.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;      // デフォルトのコンテキストメニューを無効
            webView2_Contents.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;   // ブラウザ加速器キーを無効化
            webView2_Contents.CoreWebView2.Settings.IsStatusBarEnabled = false;                 // ステータスバーを表示しない
            // NewWindowRequested exists only on CoreWebView2, so it is subscribed here once that
            // object exists, unlike the two events the designer attaches to the control.
            webView2_Contents.CoreWebView2.NewWindowRequested += webView2_Contents_NewWindowRequested;   // 新しいウィンドウが開かれたときの処理を追加
        }

        /// <summary>
        /// ブラウザ画面ロード完了時の処理
        /// </summary>
        /// <param name="sender">呼出し元コンストラクタ</param>
        /// <param name="e">画面イベント</param>
        private async void HtmlViewer_Load(object sender, EventArgs e)
        {
            //WebView2の初期化
            Task initializeTask = InitializeWebView2Async();

            //デザイン初期化
            InitializeView();

            //HTMLファイルを読み込むのは後回し
            //webView2_Contentsが規定されているParent要素内にある場合に、reasourceに登録されているhtmlを読み込むと「ActiveXControl...」エラーが発生するため。
            // Setting Source before the initialisation ends would start WebView2 with its default
            // environment, and the initialisation above would then fail.
            await initializeTask;
            LoadHtml();
            // Now that the header has its final width, the title is moved from its designer
            // location of (553,16) to the position set by HeaderAlign.
            ResetView();

            if (Owner != null)
            {
                // Only a viewer opened with an owner hides it; the FAQ viewer created by
                // linkLabel_Clicked has none and leaves the screen behind it as it is.
                Owner.Hide();
            }
        }

        /// <summary>
        /// デザイン初期化
        /// </summary>
        private void InitializeView()
        {
            // ヘッダータイトルが空の場合はヘッダーを非表示
            if (HeaderTitle.Length == 0)
            {
                // The header is docked at the top, so hiding it lets the filled content area take
                // its 64 pixels.
                panel_header.Visible = false;
            }
            if (CloseButtonPlace == ButtonPlace.Top)
            {
                panel_header.Controls.Add(CloseButton);
            }
            else if (CloseButtonPlace == ButtonPlace.Bottom)
            {
                panel_footer.Controls.Add(CloseButton);
            }
            if (InquiryButtonPlace == ButtonPlace.Top)
            {
                panel_header.Controls.Add(InquiryLink);
            }
            else if (InquiryButtonPlace == ButtonPlace.Bottom)
            {
                panel_footer.Controls.Add(InquiryLink);
            }
            // The footer is hidden only when neither control was placed in it, so the web content
            // then reaches the bottom edge.
            if (CloseButtonPlace == ButtonPlace.Top && InquiryButtonPlace == ButtonPlace.Top)
            {
                panel_footer.Visible = false;
            }

        }

        /// <summary>
        /// 画面リサイズ時の処理
        /// </summary>
        /// <param name="sender">呼出し元のHtmlViewer</param>
        /// <param name="e">画面イベント</param>
        private void HtmlViewer_SizeChanged(object sender, EventArgs e)
        {
            ResetView();
        }

        /// <summary>
        /// 各コントロールの位置を合わせる
        /// </summary>
        private void ResetView()
        {
            // Only three alignments move the label; any other HeaderAlign value leaves it where it
            // was. Example for centring: a header of 1264x64 and a label of 159x32 give x = 632 -
            // 79 = 553 and y = 32 - 16 = 16.
            if (HeaderAlign == ContentAlignment.MiddleCenter)
            {
                label_title.Location = new System.Drawing.Point(panel_header.Width / 2 - label_title.Width / 2, panel_header.Height / 2 - label_title.Height / 2);
            }
            else if (HeaderAlign == ContentAlignment.TopLeft)
            {
                // The left and right cases still centre the label vertically and only change x,
                // using a 32-pixel margin.
                label_title.Location = new System.Drawing.Point(32, panel_header.Height / 2 - label_title.Height / 2);
            }
            else if (HeaderAlign == ContentAlignment.TopRight)
            {
                // With the same sizes, x = 1264 - 159 - 32 = 1073.
                label_title.Location = new System.Drawing.Point(panel_header.Width - label_title.Width - 32, panel_header.Height / 2 - label_title.Height / 2);
            }
        }

        /// <summary>
        /// お問い合わせのリンクラベルをクリックした時の処理
        /// </summary>
        private void linkLabel_Clicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DPIManager objDpi = new DPIManager();

            // An empty InquiryURL makes a click do nothing, and the link is not marked as visited.
            if (InquiryURL.Length == 0)
            {
                return;
            }
            // リンクラベルは訪問済みの色に変更
            InquiryLink.LinkVisited = true;
            try
            {
                // Any other non-empty value opens the bundled FAQ page in a new viewer; the value
                // of InquiryURL itself is not used on that path.
                if (InquiryURL.StartsWith("http://") || InquiryURL.StartsWith("https://"))
                {
                    //URLの開き方を通常のブラウザに変更
                    Process.Start(new ProcessStartInfo(InquiryURL)
                    {
                        UseShellExecute = true
                    });
                }
                else
                {
                    // A result of -1 means the "-outsideresource" argument is absent, and only
                    // then is the resource copied out; with the argument, the file already at
                    // outPath is shown as it is.
                    int result = Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource");

                    AppSettings appSettings = new AppSettings();
                    appSettings.Load("");

                    // Trimming a trailing backslash stops it from being doubled, for example
                    // C:\App\ becomes C:\App\Resource\FAQ.html.
                    string outPath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Resource\\FAQ.html";
                    if (result == -1)
                    {
                        //デフォルトはHTMLファイルを外部に保存
                        ResourceUtils.CopyResourceFile("", "ICTDiagTool.Properties.Resources.FAQ.html", "");
                    }

                    // Each click opens a new modeless FAQ viewer. Closing it keeps FAQ.html, which
                    // other viewers and the initial screen also show.
                    HtmlViewer htmlView = new HtmlViewer();
                    htmlView.DelHtmlFlag = false;
                    htmlView.HeaderTitle = "よくある質問";
                    htmlView.HtmlPath = outPath;
                    // Both controls go to the footer, so the footer stays visible, and the
                    // non-empty title keeps the header visible.
                    htmlView.CloseButtonPlace = HtmlViewer.ButtonPlace.Bottom;
                    htmlView.CloseButton.Text = "閉じる";
                    // The design sizes of 128x24 and the 16/12 offsets go through ScaleX/ScaleY,
                    // so the button grows with the display scaling.
                    htmlView.CloseButton.Width = objDpi.ScaleX(128);
                    htmlView.CloseButton.Height = objDpi.ScaleY(24);
                    htmlView.CloseButton.Location = new System.Drawing.Point(objDpi.ScaleX(16), objDpi.ScaleY(12));
                    htmlView.CloseButton.EnableBackColor = System.Drawing.Color.Black;
                    htmlView.CloseButton.BackColor = System.Drawing.Color.Black;
                    htmlView.CloseButton.DisableBackColor = System.Drawing.Color.Black;
                    htmlView.CloseButton.ForeColor = System.Drawing.Color.White;
                    htmlView.CloseButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    htmlView.InquiryButtonPlace = HtmlViewer.ButtonPlace.Bottom;
                    htmlView.InquiryLink.Text = "お問い合わせはこちら";
                    htmlView.InquiryLink.AutoSize = true;
                    htmlView.InquiryLink.Width = objDpi.ScaleX(160);
                    htmlView.InquiryLink.Height = objDpi.ScaleY(24);
                    htmlView.InquiryLink.Font = new System.Drawing.Font("Yu Gothic UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
                    // x is computed from the new form's width before it is shown or maximized; the
                    // Right anchor then keeps the link near the right edge as the footer widens.
                    htmlView.InquiryLink.Location = new System.Drawing.Point(htmlView.Width - htmlView.InquiryLink.Width - objDpi.ScaleX(16), objDpi.ScaleY(12));
                    htmlView.InquiryLink.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    htmlView.closeMode = HtmlViewer.CloseMode.WindowClose;
                    // Show returns at once, so each click can add another FAQ window, and the
                    // catch below covers only failures raised before this point, such as starting
                    // the browser or copying the resource.
                    htmlView.Show();
                }
            }
            catch (Exception)
            {
                // Allert表示
                MessageBox.Show("エラーが発生したため、お問い合わせ画面を表示できませんでした。");
            }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            // Cancel tells a ShowDialog caller that the user dismissed the viewer, while closes
            // requested by the page through CloseApp report OK.
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// ブラウザ画面クローズ前の存在確認
        /// </summary>
        /// <param name="sender">HtmlViewer</param>
        /// <param name="e">画面イベント</param>
        private void HtmlViewer_FormClosing(object sender, FormClosingEventArgs e)
        {
            //外部URLを開いた場合(URLパスが渡されてきている)は親画面を操作する
            if (!HtmlPath.StartsWith("http://") && !HtmlPath.StartsWith("https://"))
            {
                //ログイン画面の表示を抑止した場合以外　かつ　終了ボタン　かつ　確認はいいえ
                if (CloseConfirm && HtmlPath.EndsWith("DiagResult.html") && MessageBox.Show("セルフ診断ツールを終了しますか？", "確認", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    // Cancelling returns before the file is deleted and before Application.Exit,
                    // so answering No leaves everything as it was.
                    e.Cancel = true;
                    return;
                }

                //Webブラウザで読み込んだ一時ファイルは削除する
                if (DelHtmlFlag)
                {
                    // File.Delete does not throw for a file that is already gone; this also runs
                    // when CloseApp closes the window.
                    File.Delete(HtmlPath);
                }
            }

            // This check sits outside the local-path branch, so it applies to URLs too, but it is
            // skipped when the confirmation above cancels the close.
            if (closeMode == CloseMode.AppClose)
            {
                //上記以外で、アプリ自体を終了するする場合
                Application.Exit();
            }

        }

        /// <summary>
        /// WebView2コントロールがURLを読み込む時の処理
        /// </summary>
        /// <param name="sender">呼出し元TWebView2</param>
        /// <param name="e">画面イベント</param>
        private void webView2_Contents_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // This also catches the first navigation when HtmlPath itself is an http/https URL, so
            // that page opens in the system browser; file and other schemes continue inside the
            // view.
            if (e.Uri.StartsWith("http://") || e.Uri.StartsWith("https://"))
            {
                try
                {
                    OpenURL(e.Uri);
                    // Cancel is set only after OpenURL succeeds; when the browser cannot start,
                    // the exception skips this line and the page loads inside the view instead.
                    e.Cancel = true;
                }
                catch (Exception ex)
                {
                    // The failure is only written to the console, and the user sees no message.
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// WebView2コントロールが新しいウィンドウを開こうとする時の処理
        /// </summary>
        /// <param name="sender">呼出し元CoreWebView2</param>
        /// <param name="e">画面イベント</param>
        private void webView2_Contents_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            //新しいウィンドウでURLを開こうとした場合は、アプリの外のブラウザでURLを開く
            if (e.Uri.StartsWith("http://") || e.Uri.StartsWith("https://"))
            {
                try
                {
                    OpenURL(e.Uri);
                    // Setting Handled stops WebView2 from opening its own popup; when opening
                    // fails, or for non-http URLs, Handled stays false and WebView2's default
                    // popup behaviour applies.
                    e.Handled = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// アプリを終了する
        /// </summary>
        private delegate void CloseAppDelegate(DialogResult result, int wait);
        /// <summary>
        /// Because this method is async void and is called through Invoke, Invoke returns at the
        /// first await, so the background task does not wait out the delay.
        /// </summary>
        private async void CloseApp(DialogResult result, int wait)
        {
            // メインスレッドを処理を継続するため待機
            if (wait > 0)
            {
                // The wait is given in seconds, so wait=3 closes after 3000 ms while the window
                // goes on working.
                await Task.Delay(wait * 1000);
            }

            // Clearing the flag first means the DiagResult.html confirmation in FormClosing cannot
            // block a close that the page requested.
            CloseConfirm = false;
            DialogResult = result;
            Close();
        }

        /// <summary>
        /// アプリ外のブラウザでURLを開く
        /// </summary>
        private delegate void OpenURLDelegate(string url);
        /// <summary>
        /// The exception is rethrown so that the navigation handlers leave Cancel/Handled unset,
        /// and so that Invoke carries it back to the calling thread.
        /// </summary>
        private void OpenURL(string url)
        {
            try
            {
                //URLの開き方を通常のブラウザに変更
                Process.Start(new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// WebView2コントロールがhrefによるクリック、改ページによる表示の変更を起こす時の処理
        /// </summary>
        /// <param name="sender">呼出し元TWebView2</param>
        /// <param name="e">画面イベント</param>
        private void webView2_Contents_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // The message is matched by exact, case-sensitive comparison, and any text that
            // matches no branch is ignored.
            string msg = e.TryGetWebMessageAsString();

            // Source is the URI of the document that posted the message, and messages with an
            // empty source are ignored.
            if (e.Source.Length > 0)
            {
                // The settings are loaded for every message, but only the two URL branches read
                // them.
                AppSettings appSettings = new AppSettings();
                appSettings.Load("");

                if (String.Compare(msg, "CloseAppMsg") == 0)
                {
                    //アプリを終了
                    // Task: タスク並列ライブラリ（TPL） https://docs.microsoft.com/ja-jp/dotnet/standard/parallel-programming/task-parallel-library-tpl
                    System.Threading.Tasks.Task.Run(() => {
                        // Task.Run moves the work off the event, and Invoke brings the close back
                        // to the UI thread that owns the form.
                        this.Invoke(new CloseAppDelegate(CloseApp), DialogResult.OK, 0);
                    });
                }
                else if (String.Compare(msg, "OpenMyPage") == 0)
                {
                    //Web画面を表示
                    System.Threading.Tasks.Task.Run(() => {
                        // If OpenURL throws, Invoke rethrows the exception on this pool thread,
                        // the CloseApp call is skipped and the window stays open.
                        this.Invoke(new OpenURLDelegate(OpenURL), appSettings.AuthServer);
                        // This runs only after the OpenURL Invoke has returned. CloseApp then
                        // waits 3 seconds before closing, without blocking the UI thread.
                        this.Invoke(new CloseAppDelegate(CloseApp), DialogResult.OK, 3);
                    });
                }
                else if (String.Compare(msg, "OpenUserRegist") == 0)
                {
                    //Web画面を表示
                    System.Threading.Tasks.Task.Run(() => {
                        // This follows the same sequence with UserRegistURL: the browser is opened
                        // first, and the window closes three seconds later only if that succeeded.
                        this.Invoke(new OpenURLDelegate(OpenURL), appSettings.UserRegistURL);
                        this.Invoke(new CloseAppDelegate(CloseApp), DialogResult.OK, 3);
                    });
                }
                else if (String.Compare(msg, "Geolocation") == 0)
                {
                    // 位置情報表示
                    OSSettings.DisplayGeolocation();
                }
            }
        }
    }
}
